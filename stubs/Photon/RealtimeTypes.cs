// Stand-in for the Photon client and server: the Photon.Realtime settings, option and room types the game uses.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	public enum ClientState
	{
		PeerCreated,
		ConnectingToNameServer,
		ConnectingToMasterServer,
		ConnectedToMasterServer,
		Joining,
		Joined,
		Leaving,
		Disconnecting,
		Disconnected
	}

	public enum EventCaching : byte
	{
		DoNotCache = 0
	}

	public static class EventCode
	{
		public const byte Join = 255;
		public const byte Leave = 254;
		public const byte PropertiesChanged = 253;
	}

	public class AppSettings
	{
		public string AppIdRealtime;
		public string AppVersion;
		public bool UseNameServer;
		public ConnectionProtocol Protocol;
	}

	public class TypedLobby
	{
	}

	public class OpJoinRandomRoomParams
	{
		public TypedLobby TypedLobby;
		/// <summary>0 matches any room size.</summary>
		public byte ExpectedMaxPlayers;
		public Hashtable ExpectedCustomRoomProperties;
	}

	public class RoomOptions
	{
		/// <summary>0 means no limit.</summary>
		public byte MaxPlayers;
		public bool IsVisible = true;
		public Hashtable CustomRoomProperties;
	}

	public class EnterRoomParams
	{
		public string RoomName;
		public RoomOptions RoomOptions;
	}

	public class RaiseEventOptions
	{
		public ReceiverGroup Receivers = ReceiverGroup.Others;
		public EventCaching CachingOption = EventCaching.DoNotCache;
	}

	public class ErrorInfo
	{
	}

	public class TypedLobbyInfo
	{
	}

	public class RoomInfo
	{
	}

	public class Player
	{
		internal Room MyRoom;

		internal Player(int actorNumber, string nickName, bool isLocal)
		{
			ActorNumber = actorNumber;
			NickName = nickName;
			IsLocal = isLocal;
		}

		public int ActorNumber { get; internal set; }

		public string NickName { get; set; }

		public bool IsLocal { get; private set; }

		public bool IsMasterClient
		{
			get { return MyRoom != null && MyRoom.MasterClientId == ActorNumber; }
		}
	}

	/// <summary>A client's own view of the room it is in; changed only on that client's thread, in Service().</summary>
	public class Room : RoomInfo
	{
		internal LoadBalancingClient MyClient;
		private bool MyIsOpen = true;

		public string Name { get; internal set; }

		/// <summary>Keyed by actor number.</summary>
		public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

		public int MasterClientId { get; internal set; }

		public int PlayerCount
		{
			get { return Players.Count; }
		}

		public byte MaxPlayers { get; internal set; }

		/// <summary>A closed room takes no more players (join random skips it, join by name fails).</summary>
		public bool IsOpen
		{
			get { return MyIsOpen; }
			set
			{
				MyIsOpen = value;
				MyClient.Send("Open", value);
			}
		}

		internal void SetOpenLocally(bool open)
		{
			MyIsOpen = open;
		}

		internal void AddPlayer(Player player)
		{
			player.MyRoom = this;
			Players[player.ActorNumber] = player;
		}
	}
}
