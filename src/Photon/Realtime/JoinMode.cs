namespace Photon.Realtime
{
	using ExitGames.Client.Photon;


	/// <summary>
	/// Join modes that can be used in the operation Join to signal if you want to Re-Join or if you want to create a room if it doesn't exist.
	/// </summary>
	public enum JoinMode : byte
	{
		/// <summary>Join the room normally.</summary>
		Default = 0,

		/// <summary>Join the room, or create it if it doesn't exist.</summary>
		CreateIfNotExists = 1,

		/// <summary>Join the room, or re-join if the player was in the room before.</summary>
		JoinOrRejoin = 2,

		/// <summary>Join a room, only if the player was already in it before.</summary>
		RejoinOnly = 3,
	}

	/// <summary>
	/// Internal only, so it is not part of the public API. Values are set explicitly; keep them
	/// when adding members.
	/// </summary>
	internal enum JoinType
	{
		CreateRoom = 0,
		JoinRoom = 1,
		JoinRandomRoom = 2,
		JoinRandomOrCreateRoom = 3,
		JoinOrCreateRoom = 4,
	}

}
