// Stand-in for the Photon client and server: the server, a process of its own (the launcher's --photon-server)
// that the first program on this machine to find nobody serving the address starts (PhotonWire.cs), reached by
// every client over a socket. It keeps the rooms and their members and sends each member what it receives; it
// ends once nobody has been connected for IdleSeconds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	internal static class PhotonServer
	{
		internal const byte OpJoinRandom = 225, OpJoin = 226, OpCreate = 227;
		internal const short NoRandomMatchFound = 32760, GameDoesNotExist = 32758, GameFull = 32765, GameClosed = 32764, GameIdAlreadyExists = 32766;

		/// <summary>Guards the rooms and their members; every request is handled with it held.</summary>
		private static readonly object Lock = new object();
		private static readonly List<ServerRoom> MyRooms = new List<ServerRoom>();
		private const int IdleSeconds = 10;
		private static int MyPeerCount;

		private sealed class ServerRoom
		{
			public string Name;
			public byte MaxPlayers;
			public bool IsOpen = true;
			public bool IsVisible;
			public Hashtable Properties;
			public int MasterClientId;
			public int NextActorNumber = 1;
			public readonly List<Peer> Members = new List<Peer>();

			public bool CanEnter
			{
				get { return IsOpen && (MaxPlayers == 0 || Members.Count < MaxPlayers); }
			}
		}

		/// <summary>A connected client.</summary>
		private sealed class Peer
		{
			public Stream Stream;
			public ServerRoom Room;
			public int ActorNumber = -1;
			public string NickName;

			public void Send(params object[] message)
			{
				try
				{
					PhotonWire.Write(Stream, message);
				}
				catch (IOException)
				{
					// Gone: its receiving thread takes it out of its room.
				}
			}
		}

		/// <summary>Serves the address until idle; returns at once when it can't be bound (another server has it).</summary>
		internal static void Run()
		{
			TcpListener listener = new TcpListener(Dns.GetHostAddresses(PhotonWire.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), PhotonWire.Port);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				return;
			}
			new Thread(ExitWhenIdle) { IsBackground = true, Name = "Photon server idle" }.Start();
			while (true)
			{
				TcpClient connection = listener.AcceptTcpClient();
				connection.NoDelay = true;
				Peer peer = new Peer { Stream = connection.GetStream() };
				lock (Lock)
				{
					MyPeerCount++;
				}
				new Thread(() => Receive(connection, peer)) { IsBackground = true, Name = "Photon server peer" }.Start();
			}
		}

		private static void ExitWhenIdle()
		{
			for (int idle = 0; idle < IdleSeconds; idle = MyPeerCount == 0 ? idle + 1 : 0)
			{
				Thread.Sleep(1000);
			}
			Environment.Exit(0);
		}

		/// <summary>Handles the client's requests in order until it disconnects, then takes it out of its room.</summary>
		private static void Receive(TcpClient connection, Peer peer)
		{
			BinaryReader reader = new BinaryReader(peer.Stream);
			try
			{
				while (true)
				{
					object[] request = PhotonWire.Read(reader);
					lock (Lock)
					{
						Handle(peer, request);
					}
				}
			}
			catch (IOException)
			{
			}
			lock (Lock)
			{
				Exit(peer);
				MyPeerCount--;
			}
			connection.Dispose();
		}

		private static void Handle(Peer peer, object[] request)
		{
			string operation = (string)request[0];
			if (operation == "Leave")
			{
				Exit(peer);
				peer.Send("Left");
			}
			else if (operation == "Open" && peer.Room != null)
			{
				peer.Room.IsOpen = (bool)request[1];
			}
			else if (operation == "Event" && peer.Room != null)
			{
				RaiseEvent(peer, (byte)request[1], request[2], (ReceiverGroup)request[3]);
			}
			else if (peer.Room == null)
			{
				peer.NickName = (string)request[1];
				if (operation == "JoinRandom")
				{
					ServerRoom room = FindRandom((byte)request[2], (Hashtable)request[3]);
					if (room == null)
					{
						peer.Send("Response", OpJoinRandom, (int)NoRandomMatchFound);
					}
					else
					{
						Enter(peer, room, OpJoinRandom);
					}
				}
				else if (operation == "Join")
				{
					ServerRoom room = MyRooms.FirstOrDefault(r => r.Name == (string)request[2]);
					short error = room == null ? GameDoesNotExist : !room.IsOpen ? GameClosed : !room.CanEnter ? GameFull : (short)0;
					if (error != 0)
					{
						peer.Send("Response", OpJoin, (int)error);
					}
					else
					{
						Enter(peer, room, OpJoin);
					}
				}
				else if (operation == "Create")
				{
					string name = (string)request[2];
					if (name != null && MyRooms.Any(r => r.Name == name))
					{
						peer.Send("Response", OpCreate, (int)GameIdAlreadyExists);
					}
					else
					{
						ServerRoom room = new ServerRoom { Name = name ?? Guid.NewGuid().ToString(), MaxPlayers = (byte)request[3], IsVisible = (bool)request[4], Properties = (Hashtable)request[5] };
						MyRooms.Add(room);
						Enter(peer, room, OpCreate);
					}
				}
			}
		}

		private static ServerRoom FindRandom(byte expectedMaxPlayers, Hashtable expectedProperties)
		{
			return MyRooms.FirstOrDefault(r => r.IsVisible && r.CanEnter
				&& (expectedMaxPlayers == 0 || expectedMaxPlayers == r.MaxPlayers)
				&& (expectedProperties == null || expectedProperties.Keys.Cast<object>()
					.All(k => r.Properties != null && Equals(r.Properties[k], expectedProperties[k]))));
		}

		/// <summary>Adds the client as the next actor: it gets the room, the response and its own Join, the others a Join.</summary>
		private static void Enter(Peer peer, ServerRoom room, byte operationCode)
		{
			int actor = room.NextActorNumber++;
			peer.Room = room;
			peer.ActorNumber = actor;
			room.Members.Add(peer);
			if (room.Members.Count == 1)
			{
				room.MasterClientId = actor;
			}
			peer.Send("Room", room.Name, room.MaxPlayers, room.IsOpen, room.MasterClientId,
				room.Members.Select(m => (object)m.ActorNumber).ToArray(), room.Members.Select(m => (object)m.NickName).ToArray(), actor);
			peer.Send("Response", operationCode, 0);
			foreach (Peer member in room.Members)
			{
				member.Send("Join", actor, peer.NickName);
			}
		}

		/// <summary>Removes the client from its room; the others get a Leave with the master client after it.</summary>
		private static void Exit(Peer peer)
		{
			ServerRoom room = peer.Room;
			if (room == null)
			{
				return;
			}
			int actor = peer.ActorNumber;
			room.Members.Remove(peer);
			peer.Room = null;
			peer.ActorNumber = -1;
			if (room.Members.Count == 0)
			{
				MyRooms.Remove(room);
				return;
			}
			if (room.MasterClientId == actor)
			{
				room.MasterClientId = room.Members.Min(m => m.ActorNumber);
			}
			foreach (Peer member in room.Members)
			{
				member.Send("Leave", actor, room.MasterClientId);
			}
		}

		private static void RaiseEvent(Peer sender, byte code, object content, ReceiverGroup receivers)
		{
			foreach (Peer member in sender.Room.Members)
			{
				if (receivers == ReceiverGroup.All
					|| (receivers == ReceiverGroup.Others && member != sender)
					|| (receivers == ReceiverGroup.MasterClient && member.ActorNumber == sender.Room.MasterClientId))
				{
					member.Send("Event", code, sender.ActorNumber, content);
				}
			}
		}
	}
}
