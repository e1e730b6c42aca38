namespace Photon.Realtime
{
	using ExitGames.Client.Photon;


	/// <summary>Defines which type of server the client is connected to.</summary>
	public enum ServerConnection
	{
		/// <summary>The client talks to the Master Server to get a game server or matchmaking done.</summary>
		MasterServer,

		/// <summary>The client talks to a game server which is assigned through the Master Server.</summary>
		GameServer,

		/// <summary>The client talks to the Name Server, an internal step before connecting to a Master Server.</summary>
		NameServer
    }
}
