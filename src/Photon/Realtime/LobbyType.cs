namespace Photon.Realtime
{
	using ExitGames.Client.Photon;

	/// <summary>
	/// Enumeration of available Lobby Types. This enum is used in: TypedLobby and OpJoinLobby, etc.
	/// </summary>
	public enum LobbyType : byte
    {
        /// <summary>This lobby type is a good default and is available on all Master Servers.</summary>
        Default = 0,

        /// <summary>
        /// Matchmaking in this lobby type is based on room properties which are defined in
        /// TypedLobby.SqlLobbyFilter.</summary>
        SqlLobby = 2,

        /// <summary>Server-side random matchmaking lobby.</summary>
        /// <remarks>
        /// This lobby does not send lists of games and no room-list updates.
        /// Rooms must be joined directly or created on this lobby.
        /// </remarks>
        AsyncRandomLobby = 3
    }
}
