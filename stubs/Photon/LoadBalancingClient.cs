// Stand-in for the Photon client and server: the client. Operations are sent at once to the server
// (PhotonServer.cs), which may run in another program; what it answers is queued as it arrives, and state
// changes, responses and events are raised only from Service(), on the thread that calls it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	public class LoadBalancingPeer
	{
		/// <summary>Operations are written to the server at once, so nothing is ever left to send.</summary>
		public bool SendOutgoingCommands()
		{
			return false;
		}
	}

	public class LoadBalancingClient
	{
		/// <summary>Guards the queue, the connection and MyLeaving.</summary>
		private readonly object MyLock = new object();
		private readonly Queue<Action> MyIncoming = new Queue<Action>();
		private TcpClient MyConnection;
		// From a leave until the server's answer, what still arrives from the room is dropped.
		private bool MyLeaving;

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
		/// <summary>Connects to the server (serving it when nobody does): ConnectingToMasterServer, then
		/// ConnectedToMasterServer or, when it can't be reached, Disconnected. False when already connected.</summary>
		public bool ConnectUsingSettings(AppSettings settings)
		{
			if (MyConnection != null)
			{
				return false;
			}
			Post(() => SetState(ClientState.ConnectingToMasterServer));
			TcpClient connection = PhotonWire.Connect();
			if (connection == null)
			{
				Post(() => SetState(ClientState.Disconnected));
				return true;
			}
			lock (MyLock)
			{
				MyConnection = connection;
				MyLeaving = false;
				Post(() => SetState(ClientState.ConnectedToMasterServer));
			}
			new Thread(() => Receive(connection)) { IsBackground = true, Name = "Photon client" }.Start();
			return true;
		}

		/// <summary>Closes the connection (the server takes this client out of its room), drops everything not yet
		/// delivered and queues Disconnecting, Disconnected.</summary>
		public void Disconnect(DisconnectCause cause = DisconnectCause.DisconnectByClientLogic)
		{
			TcpClient connection;
			lock (MyLock)
			{
				connection = MyConnection;
				if (connection == null)
				{
					return;
				}
				MyConnection = null;
				MyIncoming.Clear();
				Post(() => SetState(ClientState.Disconnecting));
				Post(() =>
				{
					ClearRoom();
					SetState(ClientState.Disconnected);
				});
			}
			connection.Dispose();
		}

		/// <summary>Raises what had arrived when it was called: state changes, responses and events, in order.</summary>
		public void Service()
		{
			int count;
			lock (MyLock)
			{
				count = MyIncoming.Count;
			}
			while (count-- > 0)
			{
				Action next;
				lock (MyLock)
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
			return CurrentRoom == null && Send("JoinRandom", NickName, opJoinRandomRoomParams?.ExpectedMaxPlayers ?? (byte)0, opJoinRandomRoomParams?.ExpectedCustomRoomProperties);
		}

		public bool OpJoinRoom(EnterRoomParams enterRoomParams)
		{
			return CurrentRoom == null && Send("Join", NickName, enterRoomParams.RoomName);
		}

		/// <summary>Creates a room (named by the server when no name is given) with this client as actor 1 and master.</summary>
		public bool OpCreateRoom(EnterRoomParams enterRoomParams)
		{
			RoomOptions options = enterRoomParams.RoomOptions ?? new RoomOptions();
			return CurrentRoom == null && Send("Create", NickName, enterRoomParams.RoomName, options.MaxPlayers, options.IsVisible, options.CustomRoomProperties);
		}

		/// <summary>Queues Leaving; once the server has taken this client out, ConnectingToMasterServer, ConnectedToMasterServer.</summary>
		public bool OpLeaveRoom(bool becomeInactive, bool sendAuthCookie = false)
		{
			lock (MyLock)
			{
				if (CurrentRoom == null || !Send("Leave"))
				{
					return false;
				}
				MyLeaving = true;
				Post(() => SetState(ClientState.Leaving));
				return true;
			}
		}

		/// <summary>Sends to the others (default), to all or to the master client: Code = eventCode,
		/// Parameters[254] = sender's actor number, Parameters[245] = the content as sent.</summary>
		public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			return CurrentRoom != null && Send("Event", eventCode, customEventContent, raiseEventOptions == null ? ReceiverGroup.Others : raiseEventOptions.Receivers);
		}

		internal bool Send(params object[] message)
		{
			TcpClient connection = MyConnection;
			if (connection == null)
			{
				return false;
			}
			try
			{
				PhotonWire.Write(connection.GetStream(), message);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
			{
				// The connection is gone: its receiving thread reports it.
			}
			return true;
		}
		#endregion

		#region Delivery (queued as it arrives, run in Service on this client's thread)
		private void Post(Action action)
		{
			lock (MyLock)
			{
				MyIncoming.Enqueue(action);
			}
		}

		/// <summary>Queues what the server sends until the connection ends; a lost server queues Disconnected.</summary>
		private void Receive(TcpClient connection)
		{
			BinaryReader reader = new BinaryReader(connection.GetStream());
			try
			{
				while (true)
				{
					object[] message = PhotonWire.Read(reader);
					lock (MyLock)
					{
						if (MyConnection != connection)
						{
							return;
						}
						if ((string)message[0] == "Left")
						{
							MyLeaving = false;
							Post(() =>
							{
								ClearRoom();
								SetState(ClientState.ConnectingToMasterServer);
							});
							Post(() => SetState(ClientState.ConnectedToMasterServer));
						}
						else if (!MyLeaving)
						{
							Post(() => Handle(message));
						}
					}
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
			}
			lock (MyLock)
			{
				if (MyConnection == connection)
				{
					MyConnection = null;
					Post(() =>
					{
						ClearRoom();
						SetState(ClientState.Disconnected);
					});
				}
			}
			connection.Dispose();
		}

		private void Handle(object[] message)
		{
			switch ((string)message[0])
			{
				case "Room":
					SetState(ClientState.Joining);
					ShowRoom((string)message[1], (byte)message[2], (bool)message[3], (int)message[4], (object[])message[5], (object[])message[6], (int)message[7]);
					break;
				case "Response":
					Respond((byte)message[1], (short)(int)message[2]);
					break;
				case "Join":
					if ((int)message[1] != LocalPlayer.ActorNumber)
					{
						CurrentRoom?.AddPlayer(new Player((int)message[1], (string)message[2], false));
					}
					Deliver(NewEvent(EventCode.Join, (int)message[1], null));
					break;
				case "Leave":
					if (CurrentRoom != null)
					{
						CurrentRoom.Players.Remove((int)message[1]);
						CurrentRoom.MasterClientId = (int)message[2];
					}
					Deliver(NewEvent(EventCode.Leave, (int)message[1], null));
					break;
				case "Event":
					Deliver(NewEvent((byte)message[1], (int)message[2], message[3]));
					break;
			}
		}

		private static EventData NewEvent(byte code, int actorNumber, object content)
		{
			EventData data = new EventData { Code = code };
			data.Parameters[254] = actorNumber;
			if (content != null)
			{
				data.Parameters[245] = content;
			}
			return data;
		}

		private void SetState(ClientState state)
		{
			var old = State;
			if (old == state)
			{
				return;
			}
			State = state;
			StateChanged?.Invoke(old, state);
		}

		private void Respond(byte operationCode, short returnCode)
		{
			OpResponseReceived?.Invoke(new OperationResponse { OperationCode = operationCode, ReturnCode = returnCode });
		}

		private void Deliver(EventData data)
		{
			EventReceived?.Invoke(data);
		}

		private void ShowRoom(string name, byte maxPlayers, bool isOpen, int master, object[] actors, object[] nickNames, int localActorNumber)
		{
			Room room = new Room { MyClient = this, Name = name, MaxPlayers = maxPlayers, MasterClientId = master };
			for (int i = 0; i < actors.Length; i++)
			{
				if ((int)actors[i] == localActorNumber)
				{
					LocalPlayer.ActorNumber = localActorNumber;
					LocalPlayer.NickName = (string)nickNames[i];
					room.AddPlayer(LocalPlayer);
				}
				else
				{
					room.AddPlayer(new Player((int)actors[i], (string)nickNames[i], false));
				}
			}
			room.SetOpenLocally(isOpen);
			CurrentRoom = room;
			SetState(ClientState.Joined);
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
