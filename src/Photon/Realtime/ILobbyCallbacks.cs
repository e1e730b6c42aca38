namespace Photon.Realtime
{
	using System.Collections.Generic;

	/// <summary>
	/// Callback interface for all "game lobby" related events.
	/// </summary>
	public interface ILobbyCallbacks
	{
		/// <summary>
		/// Called on entering a lobby on the Master Server. The actual room-list updates will call OnRoomListUpdate.
		/// </summary>
		void OnJoinedLobby();

		/// <summary>Called after leaving a lobby.</summary>
		void OnLeftLobby();


		/// <summary>
		/// Called for any update of the room-listing while in a lobby on the Master Server or when joining a lobby.
		/// </summary>
		/// <param name="roomList">The list of available rooms in the current lobby.</param>
		void OnRoomListUpdate(List<RoomInfo> roomList);


		/// <summary>Called when the Master Server sends an update for the lobby statistics.</summary>
		/// <param name="lobbyStatistics">The statistics for every lobby.</param>
		void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics);
    }
}
