/*
 * Wraps a single Photon Realtime LoadBalancingClient behind static members for connecting, joining
 * or creating rooms, and raising events. The static constructor creates the client over UDP and
 * hooks its event, operation response and state change handlers. These handlers copy details into
 * static properties such as State, PlayerNo, IsHost and the LastEvent values, then pass the call
 * on to the optional Callback. Callers set AppId, UserName and MaxPlayers, call Connect, and call
 * Update every frame so the client is serviced and its handlers fire. Once connected, they join or
 * create a room and call SendData.
 */
using ConnectionProtocol = ExitGames.Client.Photon.ConnectionProtocol;
using ReceiverGroup = Photon.Realtime.ReceiverGroup;

namespace SuperAsqr
{
    public static class KMultiPlayer
    {
        /// <summary>
        /// Backing field of Callback. All three handlers skip passing calls on while it is null.
        /// </summary>
        private static IMultiPlayerCallback PCallback;
        /// <summary>
        /// Private and created only in the static constructor, so outside a room Players returns
        /// this empty dictionary rather than null.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, Photon.Realtime.Player> PPlayers;
        private static Photon.Realtime.LoadBalancingClient MyClient;
        /// <summary>
        /// Counters that make Update and UpdateOutgoingCommands act only on every second call.
        /// </summary>
        private static int MyUpdateCallCount;
        private static int MyUpdateOutgoingCommandsCallCount;
        public static string AppId
        {
            get;
            set;
        }

        public static string AppVersion
        {
            get;
            set;
        }

        public static byte MaxPlayers
        {
            get;
            set;
        }

        public static string MessageSeparator
        {
            get;
            set;
        }

        public static string UserName
        {
            get;
            set;
        }

        public static string RoomName
        {
            get;
            set;
        }

        public static Photon.Realtime.ClientState State
        {
            get;
            set;
        }

        public static IMultiPlayerCallback Callback
        {
            get
            {
                return PCallback;
            }
            set
            {
                PCallback = value;
            }
        }

        public static System.Collections.Generic.Dictionary<int, Photon.Realtime.Player> Players
        {
            get
            {
                // Inside a room, the room's own player table, keyed by actor number, is returned
                // directly.
                if (MyClient.CurrentRoom == null)
                {
                    return PPlayers;
                }
                return MyClient.CurrentRoom.Players;
            }
        }

        public static void SetCurrentRoomOpen(bool open)
        {
            // Requires the client to be in a room, because CurrentRoom is used without a null
            // check.
            MyClient.CurrentRoom.IsOpen = open;
        }

        public static int PlayerNo
        {
            get;
            set;
        }

        public static bool IsHost
        {
            get;
            set;
        }

        public static int LastEventPlayerNo
        {
            get;
            set;
        }

        public static byte LastEventCode
        {
            get;
            set;
        }

        public static ExitGames.Client.Photon.Hashtable LastEventData
        {
            get;
            set;
        }

        static KMultiPlayer()
        {
            KMultiPlayer.PCallback = null;
            KMultiPlayer.PPlayers = new System.Collections.Generic.Dictionary<int, Photon.Realtime.Player>();
            KMultiPlayer.MyClient = null;
            KMultiPlayer.MyUpdateCallCount = 0;
            KMultiPlayer.RoomName = string.Empty;
            KMultiPlayer.AppId = "YOUR_PHOTON_APP_ID";
            KMultiPlayer.AppVersion = "1.0";
            KMultiPlayer.MaxPlayers = 4;
            KMultiPlayer.MessageSeparator = "%*";
            KMultiPlayer.MyClient = new Photon.Realtime.LoadBalancingClient(ConnectionProtocol.Udp);
            KMultiPlayer.MyClient.EventReceived += new System.Action<ExitGames.Client.Photon.EventData>(MyClient_EventReceived);
            KMultiPlayer.MyClient.OpResponseReceived += new System.Action<ExitGames.Client.Photon.OperationResponse>(MyClient_OpResponseReceived);
            KMultiPlayer.MyClient.StateChanged += new System.Action<Photon.Realtime.ClientState, Photon.Realtime.ClientState>(MyClient_StateChanged);
            KMultiPlayer.State = Photon.Realtime.ClientState.Disconnected;
        }

        public static void Connect(string roomName = null)
        {
            // Reset here until the StateChanged handler sets them on reaching Joined.
            KMultiPlayer.PlayerNo = -1;
            KMultiPlayer.IsHost = false;
            // With no name given, a new GUID string is used. It is sent only by CreateRoom for a
            // hidden room, and Joined replaces it with the room's actual name.
            KMultiPlayer.RoomName = ((roomName == null) ? System.Guid.NewGuid().ToString() : roomName);
            Photon.Realtime.AppSettings appSettings = new Photon.Realtime.AppSettings();
            appSettings.AppIdRealtime = KMultiPlayer.AppId;
            appSettings.AppVersion = AppVersion;
            appSettings.UseNameServer = true;
            appSettings.Protocol = ConnectionProtocol.Udp;
            KMultiPlayer.MyClient.NickName = KMultiPlayer.UserName;
            KMultiPlayer.MyClient.ConnectUsingSettings(appSettings);
            // Set at once so callers see progress before the first state change arrives.
            // StateChanged overwrites it from then on.
            KMultiPlayer.State = Photon.Realtime.ClientState.ConnectingToNameServer;
        }

        public static void Disconnect()
        {
            KMultiPlayer.MyClient.Disconnect(Photon.Realtime.DisconnectCause.DisconnectByClientLogic);
        }

        /// <summary>
        /// Services the client only on every second call. UpdateOutgoingCommands counts its own
        /// calls, so calling both each frame still services the client.
        /// </summary>
        public static void Update()
        {
            KMultiPlayer.MyUpdateCallCount++;
            if (KMultiPlayer.MyUpdateCallCount < 2)
            {
                return;
            }
            KMultiPlayer.MyClient.Service();
            KMultiPlayer.MyUpdateCallCount = 0;
        }

        public static void UpdateOutgoingCommands()
        {
            // Follows the same every-second-call pattern as Update, but only flushes queued
            // outgoing commands and does not dispatch incoming ones.
            KMultiPlayer.MyUpdateOutgoingCommandsCallCount++;
            if (KMultiPlayer.MyUpdateOutgoingCommandsCallCount < 2)
            {
                return;
            }
            if (KMultiPlayer.MyClient != null)
            {
                KMultiPlayer.MyClient.LoadBalancingPeer.SendOutgoingCommands();
            }
            KMultiPlayer.MyUpdateOutgoingCommandsCallCount = 0;
        }

        public static void JoinRandomRoom()
        {
            Photon.Realtime.OpJoinRandomRoomParams opJoinRandomRoomParams = new Photon.Realtime.OpJoinRandomRoomParams();
            opJoinRandomRoomParams.TypedLobby = new Photon.Realtime.TypedLobby();
            // Matches only rooms whose maximum equals MaxPlayers, in the default lobby, with no
            // property filter.
            opJoinRandomRoomParams.ExpectedMaxPlayers = KMultiPlayer.MaxPlayers;
            opJoinRandomRoomParams.ExpectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
            KMultiPlayer.MyClient.OpJoinRandomRoom(opJoinRandomRoomParams);
        }

        public static void JoinRoom(string roomName)
        {
            Photon.Realtime.EnterRoomParams enterRoomParams = new Photon.Realtime.EnterRoomParams();
            enterRoomParams.RoomName = roomName;
            KMultiPlayer.MyClient.OpJoinRoom(enterRoomParams);
        }

        public static void LeaveRoom()
        {
            KMultiPlayer.MyClient.OpLeaveRoom(false, false);
        }

        public static void CreateRoom(bool isVisible = true)
        {
            Photon.Realtime.RoomOptions roomOptions = new Photon.Realtime.RoomOptions();
            roomOptions.MaxPlayers = KMultiPlayer.MaxPlayers;
            roomOptions.IsVisible = isVisible;
            roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
            Photon.Realtime.EnterRoomParams enterRoomParams = new Photon.Realtime.EnterRoomParams();
            enterRoomParams.RoomOptions = roomOptions;
            // A visible room is created with no name, which leaves naming to the server. A hidden
            // room is given RoomName so others can enter it through JoinRoom.
            if (!isVisible)
            {
                enterRoomParams.RoomName = KMultiPlayer.RoomName;
            }
            KMultiPlayer.MyClient.OpCreateRoom(enterRoomParams);
        }

        public static void SendData(bool reliable, ExitGames.Client.Photon.Hashtable data, byte eventCode, bool sendAll = false)
        {
            Photon.Realtime.RaiseEventOptions raiseEventOptions = new Photon.Realtime.RaiseEventOptions();
            // Others leaves the sender out and All includes it. Events are not cached, so players
            // who join later do not receive them.
            raiseEventOptions.Receivers = (sendAll ? ReceiverGroup.All : ReceiverGroup.Others);
            raiseEventOptions.CachingOption = Photon.Realtime.EventCaching.DoNotCache;
            KMultiPlayer.MyClient.OpRaiseEvent(eventCode, data, raiseEventOptions, ((reliable ? ExitGames.Client.Photon.SendOptions.SendReliable : ExitGames.Client.Photon.SendOptions.SendUnreliable)));
        }

        private static void MyClient_EventReceived(ExitGames.Client.Photon.EventData eventData)
        {
            // Each LastEvent value is replaced only when its key is present, so an event without
            // key 254 or 245 leaves the earlier value in place.
            if (eventData.Parameters.ContainsKey(254))
            {
                KMultiPlayer.LastEventPlayerNo = (int)eventData.Parameters[254];
            }
            KMultiPlayer.LastEventCode = eventData.Code;
            if (eventData.Parameters.ContainsKey(245))
            {
                KMultiPlayer.LastEventData = (ExitGames.Client.Photon.Hashtable)eventData.Parameters[245];
            }
            // Recomputes IsHost when a Leave event arrives, since the master client can change
            // while in the room.
            if (eventData.Code == Photon.Realtime.EventCode.Leave)
            {
                // Assumes the client is still in a room when a Leave event arrives, because
                // CurrentRoom is read without a check.
                KMultiPlayer.IsHost = (KMultiPlayer.MyClient.CurrentRoom.MasterClientId == KMultiPlayer.PlayerNo);
            }
            if (KMultiPlayer.PCallback != null)
            {
                KMultiPlayer.PCallback.OnMultiPlayerEvent(eventData);
            }
        }

        private static void MyClient_OpResponseReceived(ExitGames.Client.Photon.OperationResponse response)
        {
            // A response with operation code 225 and return code 32760 makes this class create a
            // visible room at once, before the callback hears of the response.
            if (response.OperationCode == 225 && response.ReturnCode == 32760)
            {
                CreateRoom();
            }
            if (KMultiPlayer.PCallback != null)
            {
                KMultiPlayer.PCallback.OnMultiPlayerOpResponse(response);
            }
        }

        private static void MyClient_StateChanged(Photon.Realtime.ClientState oldState, Photon.Realtime.ClientState newState)
        {
            // State is updated before the callback runs, so callback code that reads
            // KMultiPlayer.State sees the new value.
            KMultiPlayer.State = newState;
            switch (newState)
            {
                case Photon.Realtime.ClientState.Joined:
                    // On entering a room, the local actor number becomes PlayerNo, IsHost is set
                    // when that number is the master client's, and RoomName takes the room's
                    // actual name.
                    KMultiPlayer.PlayerNo = KMultiPlayer.MyClient.LocalPlayer.ActorNumber;
                    KMultiPlayer.IsHost = (KMultiPlayer.MyClient.CurrentRoom.MasterClientId == KMultiPlayer.PlayerNo);
                    KMultiPlayer.RoomName = KMultiPlayer.MyClient.CurrentRoom.Name;
                    break;
                case Photon.Realtime.ClientState.Leaving:
                    break;
                default:
                    break;
            }
            if (PCallback != null)
            {
                KMultiPlayer.PCallback.OnMultiPlayerStateChange(oldState, newState);
            }
        }
    }
}
