namespace Photon.Realtime
{
	using System;
	using ExitGames.Client.Photon;

    /// <summary>
    /// Sets which type of properties to use with methods that allow you to chose to use room or actor properties.
    /// </summary>
    [Flags]
    public enum PropertyTypeFlag : byte
    {
        /// <summary>No properties.</summary>
        None = 0x00,

        /// <summary>Set this flag to use the game (room) properties.</summary>
        Game = 0x01,

        /// <summary>Set this flag to use the actor properties.</summary>
        Actor = 0x02,

        /// <summary>Set both flags to use game (room) and actor properties.</summary>
        GameAndActor = Actor | Game,
    }
}
