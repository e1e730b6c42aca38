namespace Photon.Realtime
{
	using ExitGames.Client.Photon;

    /// <summary>Groups of players an event can be sent to.</summary>
    public enum ReceiverGroup : byte
	{
	    /// <summary>Sends to all other players in the room.</summary>
	    Others = 0,

	    /// <summary>Sends to all players in the room.</summary>
	    All = 1,

	    /// <summary>Sends to the master client only.</summary>
	    MasterClient = 2
    }
}
