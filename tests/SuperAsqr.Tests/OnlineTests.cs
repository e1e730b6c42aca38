using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Cocos2D;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Xunit;

namespace SuperAsqr.Tests
{
	/// <summary>
	/// The other player: a second Photon client in this process, serviced every frame of the app and
	/// answering as the other game would: its ready signal (98) a second after the start signal (1),
	/// the time its race level takes to load; as the host, the countdown start (99) once the other is
	/// ready.
	/// </summary>
	public sealed class Rival : IDisposable
	{
		public readonly LoadBalancingClient Client = new LoadBalancingClient(ConnectionProtocol.Udp);
		public readonly List<EventData> Events = new List<EventData>();
		private readonly App MyApp;
		private float MyReadyIn = -1f;

		public Rival(App app, string name = "Rival")
		{
			MyApp = app;
			Client.NickName = name;
			Client.StateChanged += (from, to) =>
			{
				if (to == ClientState.ConnectedToMasterServer)
				{
					Client.OpJoinRandomRoom(new OpJoinRandomRoomParams { ExpectedMaxPlayers = 4 });
				}
			};
			Client.OpResponseReceived += response =>
			{
				if (response.OperationCode == 225 && response.ReturnCode == 32760)
				{
					Client.OpCreateRoom(new EnterRoomParams { RoomOptions = new RoomOptions { MaxPlayers = 4 } });
				}
			};
			Client.EventReceived += e =>
			{
				Events.Add(e);
				MyReadyIn = e.Code == 1 ? 1f : MyReadyIn;
				if (e.Code == 98 && IsHost)
				{
					Send(99, true, "D", true);
				}
			};
			app.EachFrame += Frame;
			Client.ConnectUsingSettings(new AppSettings());
		}

		public int Actor
		{
			get { return Client.LocalPlayer.ActorNumber; }
		}

		public bool IsHost
		{
			get { return Client.CurrentRoom.MasterClientId == Actor; }
		}

		private void Frame()
		{
			Client.Service();
			if (MyReadyIn >= 0f && (MyReadyIn -= App.Frame) < 0f && !IsHost)
			{
				Send(98, false, "D", true);
			}
		}

		/// <summary>
		/// Raises an event to the others or to all, with the payload given as key, value, key, value...
		/// </summary>
		public void Send(byte code, bool toAll, params object[] payload)
		{
			Hashtable data = new Hashtable();
			for (int i = 0; i < payload.Length; i += 2)
			{
				data.Add(payload[i], payload[i + 1]);
			}
			Client.OpRaiseEvent(code, data, new RaiseEventOptions { Receivers = toAll ? ReceiverGroup.All : ReceiverGroup.Others }, SendOptions.SendReliable);
		}

		/// <summary>
		/// The payloads of the events of that code raised by the others.
		/// </summary>
		public List<Hashtable> Received(byte code)
		{
			return Events.Where(e => e.Code == code && (int)e.Parameters[254] != Actor).Select(e => e.Parameters.ContainsKey(245) ? (Hashtable)e.Parameters[245] : null).ToList();
		}

		/// <summary>
		/// Takes a bomb and shoots it from its hero (where the game shows it) at another hero, in one frame.
		/// </summary>
		public void ShootAt(HeroSprite from, HeroSprite at)
		{
			CCPoint way = at.Position - from.Position;
			float length = (float)Math.Sqrt(way.X * way.X + way.Y * way.Y);
			Send(5, false, "P", PowerUps.BombPowerUp);
			Send(8, false, "X", from.PositionX, "Y", from.PositionY, "SX", way.X / length, "SY", way.Y / length);
		}

		public void Dispose()
		{
			MyApp.EachFrame -= Frame;
			Client.Disconnect();
		}
	}

	public class OnlineTests
	{
		private const int Enter = 40, Backspace = 42, Space = 44, Right = 79, Down = 81;

		/// <summary>
		/// The TV box from the title to Online MultiPlayer and the mode (Race or Survival), with the pad;
		/// a rival given comes first.
		/// </summary>
		private static App StartOnline(string mode, Func<App, Rival> first = null)
		{
			App app = App.Start(DeviceKind.TvBox);
			first?.Invoke(app);
			OpenOnline(app, mode);
			return app;
		}

		private static void OpenOnline(App app, string mode)
		{
			app.RunUntil(() => app.Scene is MenuScene);
			app.Run(5f);
			app.PressKey(Enter);
			app.Run(1f);
			app.PressKey(Enter);
			app.Run(1f);
			app.PressKey(Right);
			app.PressKey(Down);
			Assert.Equal("Online MultiPlayer", App.ButtonText(MenuManager.CurrentItem.MenuItem));
			app.PressKey(Enter);
			app.Run(1f);
			if (mode == "Survival")
			{
				app.PressKey(Right);
			}
			Assert.Equal(mode, App.ButtonText(MenuManager.CurrentItem.MenuItem));
			app.PressKey(Enter);
		}

		private static GameStates StateOf(App app)
		{
			return (GameStates)typeof(GameScene).GetField("MyGameState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app.Scene);
		}

		private static void RunUntilRacing(App app)
		{
			app.RunUntil(() => app.Scene is GameScene && StateOf(app) == GameStates.InGame, 20f);
		}

		private static KTileSprite Tile(App app, int x, int y)
		{
			return App.Nodes(app.Scene).OfType<KTileSprite>().First(tile => tile.TileLocation == new CCPoint(x, y));
		}

		[Fact]
		public void AloneTheRaceWaitsForPlayersAndBackLeavesAndDisconnects()
		{
			using (App app = StartOnline("Race"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Connecting.."));
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				Assert.Equal(Photon.Realtime.ClientState.Joined, KMultiPlayer.State);
				Assert.Contains(OnlineManager.GetUserName(), app.VisibleTexts());
				Assert.Equal(3, app.VisibleTexts().Count(text => text == "?"));
				app.Run(10f);
				Assert.Contains("Waiting for Players..", app.VisibleTexts());

				app.PressKey(Backspace);
				app.RunUntil(() => app.FindButton("Race") != null && app.FindButton("Survival") != null);
				Assert.Equal(Photon.Realtime.ClientState.Disconnected, KMultiPlayer.State);
				using (Rival rival = new Rival(app))
				{
					// The room went with the player: the next to come makes a new one.
					app.RunUntil(() => rival.Client.State == Photon.Realtime.ClientState.Joined);
					Assert.Equal(1, rival.Client.CurrentRoom.PlayerCount);
				}
			}
		}

		[Fact]
		public void WithASecondPlayerTheHostsStartAndTheReadyHandshakeBeginTheRace()
		{
			using (App app = StartOnline("Race"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				using (Rival rival = new Rival(app))
				{
					app.RunUntil(() => app.VisibleTexts().Contains("Rival"));
					Assert.Contains(OnlineManager.GetUserName(), app.VisibleTexts());
					Assert.Contains("Starting Game in..5", app.VisibleTexts());
					Assert.True(KMultiPlayer.IsHost);

					// The first in the room is the host: at the end of the countdown its start signal takes both into the race level.
					app.RunUntil(() => app.Scene is GameScene, 8f);
					Assert.Equal(1, (int)rival.Received(1).Single()["L"]);
					Assert.Equal(new[] { OnlineManager.GetUserName(), "Rival" }, GameState.Players.Values.Select(hero => hero.PlayerName));
					Assert.Equal(GameStates.ReadyMoveIn, StateOf(app));

					// The other's ready signal lets the host start the 3-2-1 countdown on both.
					app.RunUntil(() => rival.Received(99).Any());
					app.Run(2f);
					Assert.NotEqual(GameStates.InGame, StateOf(app));
					RunUntilRacing(app);
					Assert.Empty(rival.Received(98));
				}
			}
		}

		[Fact]
		public void InTheRaceMovesPowerUpsShotsMinesAndKnockOutsPassBothWays()
		{
			using (App app = StartOnline("Race"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				using (Rival rival = new Rival(app))
				{
					RunUntilRacing(app);
					HeroSprite me = GameState.Players[KMultiPlayer.PlayerNo], other = GameState.Players[rival.Actor];

					// The race shows three of its power-ups at a time, drawn at random; here the one beside the start.
					KTileSprite powerUp = Tile(app, 12, 32);
					powerUp.StopAllActions();
					powerUp.Visible = true;
					app.PressKey(Right, 0.5f);
					Assert.True((float)rival.Received(2).Last()["X"] > 600f);
					Assert.Equal(me.PowerUp, (PowerUps)rival.Received(5).Single()["P"]);

					// A shield does not shoot: the other's bomb takes it off, and the hero, still beside the power-up, takes another.
					for (int i = 0; i < 10 && me.PowerUp == PowerUps.ShieldPowerUp; i++)
					{
						int taken = rival.Received(5).Count;
						rival.ShootAt(other, me);
						app.RunUntil(() => rival.Received(5).Count > taken);
					}
					PowerUps shooting = me.PowerUp;
					app.PressKey(Space);
					Assert.Single(rival.Received(shooting == PowerUps.BombPowerUp ? (byte)8 : (byte)9));

					// The other takes a bomb and shoots it at this hero in one frame: both take effect, and the hit is told back.
					int hits = rival.Received(3).Count;
					rival.ShootAt(other, me);
					app.Run(App.Frame * 4);
					Assert.Equal(PowerUps.BombPowerUp, other.PowerUp);
					Assert.Equal(2, other.BombCount);
					app.RunUntil(() => rival.Received(3).Count > hits);

					// Mines: this hero drives over one and switches it on; the other's goes on here.
					app.RunUntil(() => me.PowerUp != PowerUps.PostRaceHitPowerUp);
					app.PressKey(Right, 1f);
					Assert.Equal(new[] { 15, 33 }, new[] { (int)rival.Received(6).Single()["X"], (int)rival.Received(6).Single()["Y"] });
					rival.Send(6, false, "X", 15, "Y", 30);
					app.Run(App.Frame * 4);
					Assert.Equal(Tiles.Mine_On, Tile(app, 15, 30).TileNo);

					// The other's hero races ahead: the view follows the leader and leaves this hero behind the border,
					// knocked out; the other is told and the round is the other's.
					rival.Send(2, false, "X", 2272f, "Y", 992f, "R", 0f, "Q", 0f, "W", 0f);
					app.RunUntil(() => app.VisibleTexts().Contains("Rival won.."));
					Assert.Equal(new CCPoint(2272f, 992f), other.Position);
					Assert.Single(rival.Received(4));

					// The other's knock-out told after the round has ended changes nothing.
					rival.Send(4, true, "D", true);
					app.Run(App.Frame * 4);
					Assert.Equal(GameStates.MultiPlayerRaceSessionEnd, StateOf(app));

					// Next round the other is knocked out, and the round is this player's.
					RunUntilRacing(app);
					rival.Send(4, true, "D", true);
					app.RunUntil(() => app.VisibleTexts().Contains(OnlineManager.GetUserName() + " won.."));
					Assert.Equal(new[] { 1f, 1f }, new[] { me.Score, other.Score });
				}
			}
		}

		[Fact]
		public void FiveRoundsWinTheRaceAndBothSidesRankTheSame()
		{
			using (App app = StartOnline("Race"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				using (Rival rival = new Rival(app))
				{
					// The other is knocked out in every round: each round, and then the race, is this player's.
					for (int round = 1; round <= 5; round++)
					{
						RunUntilRacing(app);
						rival.Send(4, true, "D", true);
						app.RunUntil(() => StateOf(app) != GameStates.InGame);
					}
					Assert.Equal(new[] { 5f, 0f }, GameState.Players.Values.Select(hero => hero.Score));
					Assert.Empty(rival.Received(4));

					// The results rank this player first, the other second; the game leaves the room.
					app.RunUntil(() => app.VisibleTexts().Contains(OnlineManager.GetUserName()) && app.VisibleTexts().Contains("2 Rival"));
					Assert.Contains("1", app.VisibleTexts());
					app.RunUntil(() => rival.Received(EventCode.Leave).Any());
					Assert.False(rival.Client.CurrentRoom.Players.ContainsKey(KMultiPlayer.PlayerNo));
				}
			}
		}

		[Fact]
		public void WhenTheOtherLeavesMidRaceAConnectionErrorLeadsBackToTheMenu()
		{
			using (App app = StartOnline("Race"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				using (Rival rival = new Rival(app))
				{
					RunUntilRacing(app);
				}
				app.RunUntil(() => app.VisibleTexts().Contains("Connection Error!"));
				app.PressKey(Enter);
				app.RunUntil(() => app.Scene is MenuScene);
				Assert.Equal(Photon.Realtime.ClientState.Disconnected, KMultiPlayer.State);

				// A new matchmaking starts afresh: alone in a new room, nothing left of the last race starts it.
				OpenOnline(app, "Race");
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				app.Run(8f);
				Assert.Contains("Waiting for Players..", app.VisibleTexts());
				Assert.Equal(1, KMultiPlayer.Players.Count);
			}
		}

		[Fact]
		public void SecondInTheRoomTheGameWaitsForTheHostsStartAndSendsItsReady()
		{
			Rival host = null;
			using (App app = StartOnline("Race", started => host = new Rival(started)))
			using (host)
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Starting Game.."), 12f);
				Assert.False(KMultiPlayer.IsHost);
				Assert.Equal(new[] { "Rival", OnlineManager.GetUserName() }, KMultiPlayer.Players.Values.Select(player => player.NickName));
				app.Run(2f);
				Assert.IsType<MenuScene>(app.Scene);
				Assert.Empty(host.Received(1));

				host.Send(1, true, "L", 1);
				app.RunUntil(() => app.Scene is GameScene);
				app.RunUntil(() => host.Received(98).Any());
				RunUntilRacing(app);
			}
		}

		[Fact]
		public void WhenTheHostLeavesTheLobbyTheCountdownStopsAndTheGameHostsTheNext()
		{
			Rival first = null;
			using (App app = StartOnline("Race", started => first = new Rival(started, "First")))
			using (first)
			{
				app.RunUntil(() => app.VisibleTexts().Contains("First") && app.VisibleTexts().Any(text => text.StartsWith("Starting Game in..")));
				Assert.False(KMultiPlayer.IsHost);
				first.Dispose();
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				Assert.DoesNotContain("First", app.VisibleTexts());
				Assert.True(KMultiPlayer.IsHost);
				app.Run(7f);
				Assert.IsType<MenuScene>(app.Scene);

				using (Rival second = new Rival(app, "Second"))
				{
					app.RunUntil(() => app.Scene is GameScene, 10f);
					Assert.Equal(1, (int)second.Received(1).Single()["L"]);
					RunUntilRacing(app);
				}
			}
		}

		[Fact]
		public void OnlineSurvivalSetsBothHeroesOutAndTheOthersDeathStopsItsHero()
		{
			using (App app = StartOnline("Survival"))
			{
				app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				using (Rival rival = new Rival(app))
				{
					RunUntilRacing(app);
					Assert.Equal(MultiPlayerTypes.MultiSurvival, GameState.MultiPlayerType);
					HeroSprite me = GameState.Players[KMultiPlayer.PlayerNo], other = GameState.Players[rival.Actor];
					Assert.True(me.Visible && other.Visible);
					rival.Send(3, false, "D", true);
					app.RunUntil(() => !other.IsPlaying);
					Assert.True(me.IsPlaying);

					// The local hero runs into an enemy: the results follow.
					app.RunUntil(() =>
					{
						List<KTileSprite> enemies = TvBoxTests.Field<List<KTileSprite>>(app, "MyEnemies");
						me.Position = enemies.Count > 0 ? enemies[0].Position : me.Position;
						return !me.IsPlaying;
					}, 30f);
					app.RunUntil(() => app.VisibleButtons().Count() == 2, 5f);
					Assert.Equal(new[] { "Main Menu", "Retry" }, app.VisibleButtons().OrderBy(text => text));

					// Main Menu leaves the room: going online again finds a lobby.
					app.PressKey(Backspace);
					OpenOnline(app, "Survival");
					app.RunUntil(() => app.VisibleTexts().Contains("Waiting for Players.."));
				}
			}
		}
	}
}
