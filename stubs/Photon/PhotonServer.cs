// Stand-in for the Photon client and server: the in-process server shared by every LoadBalancingClient of
// the process. It keeps the rooms and their members and queues what each client receives; the clients
// deliver their queues on their own threads in Service().
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
	internal static class PhotonServer
	{
		internal const byte OpJoinRandom = 225, OpJoin = 226, OpCreate = 227;
		internal const short NoRandomMatchFound = 32760, GameDoesNotExist = 32758, GameFull = 32765, GameClosed = 32764, GameIdAlreadyExists = 32766;

		/// <summary>Guards the rooms and every client's server-side fields and queue.</summary>
		internal static readonly object Lock = new object();
		private static readonly List<ServerRoom> MyRooms = new List<ServerRoom>();

		internal sealed class ServerRoom
		{
			public string Name;
			public byte MaxPlayers;
			public bool IsOpen = true;
			public bool IsVisible;
			public Hashtable Properties;
			public int MasterClientId;
			public int NextActorNumber = 1;
			public readonly List<LoadBalancingClient> Members = new List<LoadBalancingClient>();

			public bool CanEnter
			{
				get { return IsOpen && (MaxPlayers == 0 || Members.Count < MaxPlayers); }
			}
		}

		// Everything below runs with Lock held.

		internal static ServerRoom FindRandom(OpJoinRandomRoomParams p)
		{
			return MyRooms.FirstOrDefault(r => r.IsVisible && r.CanEnter
				&& (p == null || p.ExpectedMaxPlayers == 0 || p.ExpectedMaxPlayers == r.MaxPlayers)
				&& (p == null || p.ExpectedCustomRoomProperties == null || p.ExpectedCustomRoomProperties.Keys.Cast<object>()
					.All(k => r.Properties != null && Equals(r.Properties[k], p.ExpectedCustomRoomProperties[k]))));
		}

		internal static ServerRoom Find(string name)
		{
			return MyRooms.FirstOrDefault(r => r.Name == name);
		}

		internal static ServerRoom Create(string name, RoomOptions options)
		{
			options = options ?? new RoomOptions();
			var room = new ServerRoom
			{
				Name = name ?? Guid.NewGuid().ToString(),
				MaxPlayers = options.MaxPlayers,
				IsVisible = options.IsVisible,
				Properties = options.CustomRoomProperties == null ? null : new Hashtable(options.CustomRoomProperties)
			};
			MyRooms.Add(room);
			return room;
		}

		/// <summary>Adds the client as the next actor; the joiner gets Joining, Joined, the response and its own
		/// Join event, the others a Join event after their room view has the newcomer.</summary>
		internal static void Enter(LoadBalancingClient client, ServerRoom room, byte operationCode)
		{
			int actor = room.NextActorNumber++;
			string nick = client.LocalPlayer.NickName;
			client.ServerRoom = room;
			client.ServerActorNumber = actor;
			client.ServerNickName = nick;
			room.Members.Add(client);
			if (room.Members.Count == 1)
			{
				room.MasterClientId = actor;
			}

			var players = room.Members.Select(m => new KeyValuePair<int, string>(m.ServerActorNumber, m.ServerNickName)).ToArray();
			string name = room.Name;
			byte maxPlayers = room.MaxPlayers;
			bool isOpen = room.IsOpen;
			int master = room.MasterClientId;
			client.Post(() => client.SetState(ClientState.Joining));
			client.Post(() => client.ShowRoom(room, name, maxPlayers, isOpen, master, players, actor));
			client.Post(() => client.Respond(operationCode, 0));
			foreach (var member in room.Members)
			{
				var receiver = member;
				receiver.Post(() =>
				{
					if (receiver != client)
					{
						receiver.AddRemotePlayer(actor, nick);
					}
					receiver.Deliver(NewEvent(EventCode.Join, actor, null));
				});
			}
		}

		/// <summary>Removes the client from its room; the others drop it from their view, then get a Leave event.</summary>
		internal static void Exit(LoadBalancingClient client)
		{
			var room = client.ServerRoom;
			if (room == null)
			{
				return;
			}
			int actor = client.ServerActorNumber;
			room.Members.Remove(client);
			client.ServerRoom = null;
			client.ServerActorNumber = -1;
			if (room.Members.Count == 0)
			{
				MyRooms.Remove(room);
				return;
			}
			if (room.MasterClientId == actor)
			{
				room.MasterClientId = room.Members.Min(m => m.ServerActorNumber);
			}
			int master = room.MasterClientId;
			foreach (var member in room.Members)
			{
				var receiver = member;
				receiver.Post(() =>
				{
					receiver.RemovePlayer(actor, master);
					receiver.Deliver(NewEvent(EventCode.Leave, actor, null));
				});
			}
		}

		internal static void RaiseEvent(LoadBalancingClient sender, byte code, object content, ReceiverGroup receivers)
		{
			var room = sender.ServerRoom;
			foreach (var member in room.Members)
			{
				bool send = receivers == ReceiverGroup.All
					|| (receivers == ReceiverGroup.Others && member != sender)
					|| (receivers == ReceiverGroup.MasterClient && member.ServerActorNumber == room.MasterClientId);
				if (send)
				{
					var receiver = member;
					// Each receiver gets its own shallow copy, taken now, so later changes by the sender do not reach it.
					object payload = content is System.Collections.Hashtable table ? new Hashtable(table) : content;
					var data = NewEvent(code, sender.ServerActorNumber, payload);
					receiver.Post(() => receiver.Deliver(data));
				}
			}
		}

		private static EventData NewEvent(byte code, int actorNumber, object content)
		{
			var data = new EventData { Code = code };
			data.Parameters[254] = actorNumber;
			if (content != null)
			{
				data.Parameters[245] = content;
			}
			return data;
		}
	}
}
