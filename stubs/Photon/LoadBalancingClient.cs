// Stand-in for the Photon client and server: the client. Operations go straight to the in-process server
// (PhotonServer.cs); state changes, responses and events are queued and raised only from Service(), on the
// thread that calls it.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	public class LoadBalancingPeer
	{
		/// <summary>Operations reach the in-process server at once, so nothing is ever left to send.</summary>
		public bool SendOutgoingCommands()
		{
			return false;
		}
	}

	public class LoadBalancingClient
	{
		// Server side, guarded by PhotonServer.Lock.
		internal PhotonServer.ServerRoom ServerRoom;
		internal int ServerActorNumber = -1;
		internal string ServerNickName;
		private bool MyServerConnected;
		private readonly Queue<Action> MyIncoming = new Queue<Action>();

		public LoadBalancingClient(ConnectionProtocol protocol)
		{
			LoadBalancingPeer = new LoadBalancingPeer();
			LocalPlayer = new Player(-1, null, true);
			State = ClientState.PeerCreated;
		}

		public event Action<EventData> EventReceived;
		public event Action<OperationResponse> OpResponseReceived;
		public event Action<ClientState, ClientState> StateChanged;

		public LoadBalancingPeer LoadBalancingPeer { get; private set; }

		public ClientState State { get; private set; }

		/// <summary>Null outside a room.</summary>
		public Room CurrentRoom { get; private set; }

		/// <summary>ActorNumber is -1 outside a room.</summary>
		public Player LocalPlayer { get; private set; }

		public string NickName
		{
			get { return LocalPlayer.NickName; }
			set { LocalPlayer.NickName = value; }
		}

		#region Operations
		/// <summary>Queues ConnectingToMasterServer and ConnectedToMasterServer; false when already connected.</summary>
		public bool ConnectUsingSettings(AppSettings settings)
		{
			lock (PhotonServer.Lock)
			{
				if (MyServerConnected)
				{
					return false;
				}
				MyServerConnected = true;
				Post(() => SetState(ClientState.ConnectingToMasterServer));
				Post(() => SetState(ClientState.ConnectedToMasterServer));
				return true;
			}
		}

		/// <summary>Leaves the room at once, drops everything not yet delivered and queues Disconnecting, Disconnected.</summary>
		public void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByClientLogic)
		{
			lock (PhotonServer.Lock)
			{
				if (!MyServerConnected)
				{
					return;
				}
				PhotonServer.Exit(this);
				MyServerConnected = false;
				MyIncoming.Clear();
				Post(() => SetState(ClientState.Disconnecting));
				Post(() =>
				{
					ClearRoom();
					SetState(ClientState.Disconnected);
				});
			}
		}

		/// <summary>Raises what had arrived when it was called: state changes, responses and events, in order.</summary>
		public void Service()
		{
			int count;
			lock (PhotonServer.Lock)
			{
				count = MyIncoming.Count;
			}
			while (count-- > 0)
			{
				Action next;
				lock (PhotonServer.Lock)
				{
					if (MyIncoming.Count == 0)
					{
						return;
					}
					next = MyIncoming.Dequeue();
				}
				next();
			}
		}

		/// <summary>Joins an open visible room with space, else answers 225 / 32760.</summary>
		public bool OpJoinRandomRoom(OpJoinRandomRoomParams opJoinRandomRoomParams)
		{
			lock (PhotonServer.Lock)
			{
				if (!OnMasterServer())
				{
					return false;
				}
				var room = PhotonServer.FindRandom(opJoinRandomRoomParams);
				if (room == null)
				{
					Post(() => Respond(PhotonServer.OpJoinRandom, PhotonServer.NoRandomMatchFound));
				}
				else
				{
					PhotonServer.Enter(this, room, PhotonServer.OpJoinRandom);
				}
				return true;
			}
		}

		public bool OpJoinRoom(EnterRoomParams enterRoomParams)
		{
			lock (PhotonServer.Lock)
			{
				if (!OnMasterServer())
				{
					return false;
				}
				var room = PhotonServer.Find(enterRoomParams.RoomName);
				short error = room == null ? PhotonServer.GameDoesNotExist : !room.IsOpen ? PhotonServer.GameClosed : !room.CanEnter ? PhotonServer.GameFull : (short)0;
				if (error != 0)
				{
					Post(() => Respond(PhotonServer.OpJoin, error));
				}
				else
				{
					PhotonServer.Enter(this, room, PhotonServer.OpJoin);
				}
				return true;
			}
		}

		/// <summary>Creates a room (named by the server when no name is given) with this client as actor 1 and master.</summary>
		public bool OpCreateRoom(EnterRoomParams enterRoomParams)
		{
			lock (PhotonServer.Lock)
			{
				if (!OnMasterServer())
				{
					return false;
				}
				if (enterRoomParams.RoomName != null && PhotonServer.Find(enterRoomParams.RoomName) != null)
				{
					Post(() => Respond(PhotonServer.OpCreate, PhotonServer.GameIdAlreadyExists));
				}
				else
				{
					PhotonServer.Enter(this, PhotonServer.Create(enterRoomParams.RoomName, enterRoomParams.RoomOptions), PhotonServer.OpCreate);
				}
				return true;
			}
		}

		/// <summary>Leaves at once; queues Leaving, ConnectingToMasterServer, ConnectedToMasterServer.</summary>
		public bool OpLeaveRoom(bool becomeInactive, bool sendAuthCookie = false)
		{
			lock (PhotonServer.Lock)
			{
				if (ServerRoom == null)
				{
					return false;
				}
				PhotonServer.Exit(this);
				Post(() => SetState(ClientState.Leaving));
				Post(() =>
				{
					ClearRoom();
					SetState(ClientState.ConnectingToMasterServer);
				});
				Post(() => SetState(ClientState.ConnectedToMasterServer));
				return true;
			}
		}

		/// <summary>Sends to the others (default), to all or to the master client: Code = eventCode,
		/// Parameters[254] = sender's actor number, Parameters[245] = a copy of the content.</summary>
		public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			lock (PhotonServer.Lock)
			{
				if (ServerRoom == null)
				{
					return false;
				}
				PhotonServer.RaiseEvent(this, eventCode, customEventContent, raiseEventOptions == null ? ReceiverGroup.Others : raiseEventOptions.Receivers);
				return true;
			}
		}
		#endregion

		#region Delivery (queued by the server, run in Service on this client's thread)
		internal void Post(Action action)
		{
			MyIncoming.Enqueue(action);
		}

		private bool OnMasterServer()
		{
			return MyServerConnected && ServerRoom == null;
		}

		internal void SetState(ClientState state)
		{
			var old = State;
			if (old == state)
			{
				return;
			}
			State = state;
			StateChanged?.Invoke(old, state);
		}

		internal void Respond(byte operationCode, short returnCode)
		{
			OpResponseReceived?.Invoke(new OperationResponse { OperationCode = operationCode, ReturnCode = returnCode });
		}

		internal void Deliver(EventData data)
		{
			EventReceived?.Invoke(data);
		}

		internal void ShowRoom(PhotonServer.ServerRoom serverRoom, string name, byte maxPlayers, bool isOpen, int master,
			KeyValuePair<int, string>[] players, int localActorNumber)
		{
			var room = new Room { MyServerRoom = serverRoom, Name = name, MaxPlayers = maxPlayers, MasterClientId = master };
			foreach (var entry in players)
			{
				if (entry.Key == localActorNumber)
				{
					LocalPlayer.ActorNumber = entry.Key;
					LocalPlayer.NickName = entry.Value;
					room.AddPlayer(LocalPlayer);
				}
				else
				{
					room.AddPlayer(new Player(entry.Key, entry.Value, false));
				}
			}
			room.SetOpenLocally(isOpen);
			CurrentRoom = room;
			SetState(ClientState.Joined);
		}

		internal void AddRemotePlayer(int actorNumber, string nickName)
		{
			CurrentRoom?.AddPlayer(new Player(actorNumber, nickName, false));
		}

		internal void RemovePlayer(int actorNumber, int master)
		{
			if (CurrentRoom != null)
			{
				CurrentRoom.Players.Remove(actorNumber);
				CurrentRoom.MasterClientId = master;
			}
		}

		private void ClearRoom()
		{
			CurrentRoom = null;
			LocalPlayer.MyRoom = null;
			LocalPlayer.ActorNumber = -1;
		}
		#endregion
	}
}
