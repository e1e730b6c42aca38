using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Cocos2D;
using Xunit;
using static SuperAsqr.Tests.App;

namespace SuperAsqr.Tests
{
	/// <summary>
	/// The game-pad flavour on the TV box, played from the keyboard pads.
	/// </summary>
	public class TvBoxTests
	{
		// SDL scan codes of the keyboard pads.
		private const int A = 40, B = 42, X = 44, Start = 19, Right = 79, Left = 80, Down = 81, Up = 82;
		private const int A2 = 9, X2 = 21, Right2 = 7, Left2 = 4, Down2 = 22, Up2 = 26;

		private static string Focused()
		{
			return MenuManager.CurrentItem?.MenuItem == null ? null : App.ButtonText(MenuManager.CurrentItem.MenuItem);
		}

		/// <summary>
		/// A private field of the running scene (its state, its spawned things).
		/// </summary>
		internal static T Field<T>(App app, string name)
		{
			return (T)app.Scene.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(app.Scene);
		}

		private static GameStates State(App app)
		{
			return Field<GameStates>(app, "MyGameState");
		}

		/// <summary>
		/// The TV box from the start to the main menu: A on the given pad at the title.
		/// </summary>
		private static App StartAtMainMenu(int pads = 2, int a = A)
		{
			App app = App.Start(DeviceKind.TvBox, null, pads);
			app.RunUntil(() => app.Scene is MenuScene);
			app.Run(5f);
			app.PressKey(a);
			app.Run(1f);
			return app;
		}

		/// <summary>
		/// Moves the focus with the keys, then presses A and lets the menus move.
		/// </summary>
		private static void Choose(App app, int a, params int[] moves)
		{
			foreach (int key in moves)
			{
				app.PressKey(key);
			}
			app.PressKey(a);
			app.Run(1.5f);
		}

		/// <summary>
		/// From the title to a running single-player survival game, all on the pad whose A and left keys are given.
		/// </summary>
		private static App StartSurvival(int a = A, int left = Left)
		{
			App app = StartAtMainMenu(2, a);
			Choose(app, a);
			Choose(app, a);
			Choose(app, a, left);
			app.RunUntil(() => app.Scene is GameScene && State(app) == GameStates.TapToStart);
			app.PressKey(a);
			app.RunUntil(() => State(app) == GameStates.InGame);
			return app;
		}

		/// <summary>
		/// Main menu -> Local MultiPlayer -> Race (or Survival) -> Start.
		/// </summary>
		private static App StartLocal(bool survival)
		{
			App app = StartAtMainMenu();
			Choose(app, A);
			Choose(app, A, Right);
			Choose(app, A, survival ? new[] { Right } : new int[0]);
			app.Run(0.5f);
			Assert.Contains("Ready to Start..", app.VisibleTexts());
			Assert.Equal(Sentence(SentenceDefinitions.Start), Focused());
			app.PressKey(A);
			app.RunUntil(() => app.Scene is GameScene && State(app) == GameStates.InGame);
			return app;
		}

		/// <summary>
		/// The hero's pad is held a tenth of a second toward the nearest enemy, along the longer way.
		/// </summary>
		private static void Chase(App app, HeroSprite hero, int up, int down, int left, int right)
		{
			List<KTileSprite> enemies = Field<List<KTileSprite>>(app, "MyEnemies");
			if (enemies.Count == 0)
			{
				app.Run(0.1f);
				return;
			}
			CCPoint target = enemies.OrderBy(enemy => CCPoint.Distance(enemy.Position, hero.Position)).First().Position;
			float dx = target.X - hero.PositionX, dy = target.Y - hero.PositionY;
			app.HoldKeys(0.1f, Math.Abs(dx) > Math.Abs(dy) ? (dx > 0 ? right : left) : (dy > 0 ? up : down));
		}

		private static int TilesInFore(App app, uint tileNo)
		{
			return App.Nodes(Field<KTMXLayer>(app, "MyLevelForeLayer")).OfType<KTileSprite>().Count(tile => tile.TileNo == tileNo);
		}

		[Fact]
		public void SurvivalSpawnsOverTimeCountsTheScoreAndDeathOffersRetryAndMainMenu()
		{
			using (App app = StartSurvival())
			{
				HeroSprite hero = GameState.Players.Values.Single();
				// X fires; it does not start the game again.
				app.HoldKeys(0.2f, X);
				Assert.Equal(GameStates.InGame, State(app));

				// An enemy layer at once, gems from 10 s (their layers are used again), a laser gun at 15 s.
				app.Run(1f);
				Assert.Single(Field<List<KTileSprite>>(app, "MyEnemies"));
				Assert.Equal(0, TilesInFore(app, Tiles.Energy_Orb));
				app.Run(15f);
				Assert.Equal(2, Field<List<KTileSprite>>(app, "MyEnemies").Count);
				Assert.Equal(4, Field<List<KTMXLayer>>(app, "MySurvivalEnemyLayers").Count);
				Assert.True(TilesInFore(app, Tiles.Energy_Orb) > 0);
				Assert.Equal(4, Field<List<KTMXLayer>>(app, "MySurvivalGemLayers").Count);
				Assert.Single(Field<List<KTileSprite>>(app, "MyLaserGuns"));
				Assert.Equal(3, Field<List<KTMXLayer>>(app, "MySurvivalLaserGunLayers").Count);
				Assert.True(hero.Score >= 1500);
				Assert.Contains(((int)hero.Score).ToString(), app.VisibleTexts());

				for (int i = 0; i < 600 && State(app) == GameStates.InGame; i++)
				{
					Chase(app, hero, Up, Down, Left, Right);
				}
				Assert.Equal(GameStates.GameOver, State(app));
				app.Run(2f);
				Assert.Equal(new[] { "Main Menu", "Retry" }, app.VisibleButtons().OrderBy(text => text));
				Assert.Equal("Retry", Focused());

				app.PressKey(A);
				app.RunUntil(() => State(app) == GameStates.TapToStart);
				Assert.Contains("0", app.VisibleTexts());
				Assert.Equal(1, GameState.CurrentLevel);
			}
		}

		/// <summary>
		/// Pad 1 races along RaceLevel1's loop, toward the corner that ends its scroll zone.
		/// </summary>
		private static void Race(App app, HeroSprite hero)
		{
			CCPoint[] corners = { new CCPoint(34, 30), new CCPoint(34, 5), new CCPoint(5, 5), new CCPoint(5, 30) };
			CCPoint corner = corners[Math.Max(0, hero.ScrollZoneIndex)];
			float dx = (corner.X + 0.5f) * 64 - hero.PositionX, dy = (36 - corner.Y - 0.5f) * 64 - hero.PositionY;
			List<int> keys = new List<int>();
			if (Math.Abs(dx) > 16)
			{
				keys.Add(dx > 0 ? Right : Left);
			}
			if (Math.Abs(dy) > 16)
			{
				keys.Add(dy > 0 ? Up : Down);
			}
			app.HoldKeys(0.2f, keys.ToArray());
		}

		[Fact]
		public void LocalRaceWithBothPadsEndsEachRoundWithOneRacerLeftAndRanksTheFirstToFive()
		{
			using (App app = StartLocal(false))
			{
				HeroSprite one = GameState.Players[0], two = GameState.Players[1];
				// Both on the start line (column 8, rows 29 to 35).
				Assert.Equal(8.5f * 64, one.PositionX);
				Assert.Equal(8.5f * 64, two.PositionX);
				Assert.NotEqual(one.PositionY, two.PositionY);
				Assert.InRange(one.PositionY, 64, 7 * 64);
				Assert.InRange(two.PositionY, 64, 7 * 64);

				CCPoint oneAt = one.Position, twoAt = two.Position;
				app.HoldKeys(0.3f, Up2);
				Assert.True(two.PositionY > twoAt.Y);
				Assert.Equal(oneAt, one.Position);

				// Both leave the race area in one frame: the round is a draw, no one scores, and it starts again.
				one.Position = two.Position = new CCPoint(30.5f * 64, (36 - 29.5f) * 64);
				app.Run(App.Frame * 2);
				Assert.Equal(GameStates.MultiPlayerRaceSessionEnd, State(app));
				app.RunUntil(() => State(app) == GameStates.InGame);
				Assert.Equal(new[] { 0f, 0f }, new[] { one.Score, two.Score });
				Assert.True(one.IsRacing && two.IsRacing);

				// Pad 2 stays behind: each round ends when it drops out of view.
				HashSet<string> texts = new HashSet<string>();
				for (int i = 0; i < 500 && State(app) != GameStates.MultiPlayerCompleted; i++)
				{
					if (State(app) == GameStates.InGame)
					{
						Race(app, one);
					}
					else
					{
						app.Run(0.2f);
					}
					texts.UnionWith(app.VisibleTexts());
				}
				Assert.Contains("Player 1 won..", texts);
				Assert.Equal(5, (int)one.Score);
				Assert.Equal(0, (int)two.Score);
				app.Run(2f);
				Assert.Contains("Player 1", app.VisibleTexts());
				Assert.Contains("2 Player 2", app.VisibleTexts());
				Assert.Equal("Main Menu", Focused());
				app.PressKey(A);
				app.RunUntil(() => app.Scene is MenuScene);
			}
		}

		[Fact]
		public void WhenPadTwoLeadsOverTheLapLineTheRaceGoesOn()
		{
			using (App app = StartLocal(false))
			{
				HeroSprite one = GameState.Players[0], two = GameState.Players[1];
				// Both in the last scroll zone (column 3, row 27), then pad 2's hero over the line into zone 0.
				one.Position = two.Position = new CCPoint(3.5f * 64, (36 - 27.5f) * 64);
				app.Run(App.Frame * 2);
				two.Position = new CCPoint(3.5f * 64, (36 - 29.5f) * 64);
				app.Run(App.Frame * 2);
				Assert.Equal(new[] { 0, 1 }, new[] { one.RaceLap, two.RaceLap });
				Assert.Equal(GameStates.InGame, State(app));

				// Pad 2's hero back up and over the line again (lap 2, last zone), then pad 1's over it (lap 1, zone 0).
				foreach (float row in new[] { 27.5f, 29.5f, 27.5f })
				{
					two.Position = new CCPoint(3.5f * 64, (36 - row) * 64);
					app.Run(App.Frame * 2);
				}
				one.Position = new CCPoint(3.5f * 64, (36 - 29.5f) * 64);
				app.Run(App.Frame * 2);
				Assert.Equal(new[] { 1, 2 }, new[] { one.RaceLap, two.RaceLap });
				// The camera follows pad 2's hero in the column, and pad 1's goes off the screen along the bottom.
				for (float column = 3.5f; one.IsRacing && column < 30; column += 0.25f)
				{
					one.Position = new CCPoint(column * 64, (36 - 29.5f) * 64);
					app.Run(App.Frame * 2);
				}
				Assert.Equal(new[] { false, true }, new[] { one.IsRacing, two.IsRacing });
				app.RunUntil(() => two.Score == 1);
			}
		}

		[Fact]
		public void LocalSurvivalGoesOnUntilBothHeroesAreDeadThenShowsTheResults()
		{
			using (App app = StartLocal(true))
			{
				HeroSprite one = GameState.Players[0], two = GameState.Players[1];
				Assert.NotEqual(one.Position, two.Position);
				for (int i = 0; i < 600 && one.IsPlaying; i++)
				{
					Chase(app, one, Up, Down, Left, Right);
				}
				Assert.False(one.IsPlaying);
				float score = two.Score;
				app.Run(1f);
				Assert.Equal(GameStates.InGame, State(app));
				Assert.True(two.Score > score);
				Assert.Null(app.FindButton("Retry"));

				for (int i = 0; i < 600 && two.IsPlaying; i++)
				{
					Chase(app, two, Up2, Down2, Left2, Right2);
				}
				app.Run(2f);
				Assert.Equal(GameStates.MultiPlayerCompleted, State(app));
				Assert.Equal(new[] { "Main Menu", "Retry" }, app.VisibleButtons().OrderBy(text => text));
			}
		}

		[Fact]
		public void WithOnePadTheLocalLobbyWaitsForPlayersAndOffersOnlyBack()
		{
			using (App app = StartAtMainMenu(1))
			{
				Assert.Equal(1, General.GetAvailableGamePadCount());
				Choose(app, A);
				Choose(app, A, Right);
				Choose(app, A);
				Assert.Contains("Waiting for Players..", app.VisibleTexts());
				Assert.Contains("Player 1", app.VisibleTexts());
				Assert.Equal(3, app.VisibleTexts().Count(text => text == "?"));
				Assert.Equal(new[] { Sentence(SentenceDefinitions.Back) }, app.VisibleButtons());

				app.PressKey(B);
				app.Run(1.5f);
				Assert.Equal("Race", Focused());
			}
		}

		[Fact]
		public void StartPausesASinglePlayerGameAndThePadDrivesThePauseDialogs()
		{
			using (App app = StartSurvival())
			{
				HeroSprite hero = GameState.Players.Values.Single();
				app.PressKey(Start);
				Assert.Contains(Sentence(SentenceDefinitions.PausedCaption), app.VisibleTexts());
				Assert.Equal(Sentence(SentenceDefinitions.Resume), Focused());
				float score = hero.Score;
				app.Run(1f);
				Assert.Equal(score, hero.Score);

				// Touch Sensitivity shows its own box (its range picker is not on the pad); OK goes back.
				Choose(app, A, Down);
				Assert.Contains(Sentence(SentenceDefinitions.TouchSensitivityCaption), app.VisibleTexts());
				Assert.Equal(Sentence(SentenceDefinitions.Ok), Focused());
				Choose(app, A);
				Assert.Equal(Sentence(SentenceDefinitions.Resume), Focused());

				app.PressKey(B);
				app.Run(1f);
				Assert.DoesNotContain(Sentence(SentenceDefinitions.PausedCaption), app.VisibleTexts());
				Assert.True(hero.Score > score);

				app.PressKey(Start);
				Choose(app, A, Down, Down);
				Assert.Contains(Sentence(SentenceDefinitions.ExitGameCaption), app.VisibleTexts());
				Assert.Equal(Sentence(SentenceDefinitions.Yes), Focused());
				app.PressKey(A);
				app.RunUntil(() => app.Scene is MenuScene);
			}
		}

		[Fact]
		public void ThePadsAnswerTheGooglePlayDialogAndBClosesItWithoutGoingBack()
		{
			using (App app = StartAtMainMenu())
			{
				Choose(app, A, Left);
				Choose(app, A, Right);
				app.RunUntil(() => app.Dialog != null);
				Assert.True(app.FindButton(Sentence(SentenceDefinitions.Achievements)).IsSelected);
				app.PressKey(Down);
				Assert.True(app.FindButton(Sentence(SentenceDefinitions.LeaderBoards)).IsSelected);
				app.PressKey(Up);

				System.IO.StringWriter shown = new System.IO.StringWriter();
				System.IO.TextWriter console = Console.Out;
				Console.SetOut(shown);
				try
				{
					app.PressKey(A);
					app.RunUntil(() => shown.ToString().Contains("Google Play Games: achievements"));
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Null(app.Dialog);

				app.PressKey(A);
				app.RunUntil(() => app.Dialog != null);
				app.PressKey(B);
				Assert.Null(app.Dialog);
				Assert.Equal("Google Play", Focused());
				app.PressKey(Down);
				Assert.Equal("Credits", Focused());
			}
		}

		[Fact]
		public void PadTwoCanStartSinglePlayerSurvivalAndSteersItsOwnHero()
		{
			using (App app = StartSurvival(A2, Left2))
			{
				HeroSprite hero = GameState.Players[1];
				CCPoint at = hero.Position;
				app.HoldKeys(0.2f, Right);
				Assert.Equal(at, hero.Position);
				app.HoldKeys(0.2f, Right2);
				Assert.True(hero.PositionX > at.X);
			}
		}

		[Fact]
		public void InARaceXFiresTheHeldPowerUpOncePerPressAndAHitRacerIsOnlySlowedDown()
		{
			using (App app = StartLocal(false))
			{
				// Pad 2's racer sits right above pad 1's, which faces up. A power-up tile gives a random
				// one, so the scene's own CreatePowerUp hands out the laser and the bomb.
				HeroSprite one = GameState.Players[0], two = GameState.Players[1];
				System.Reflection.MethodInfo createPowerUp = typeof(GameScene).GetMethod("CreatePowerUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				createPowerUp.Invoke(app.Scene, new object[] { one, PowerUps.LaserPowerUp });
				app.HoldKeys(0.5f, X);
				Assert.Equal(4, one.LaserCount);
				Assert.Equal(PowerUps.PostRaceHitPowerUp, two.PowerUp);
				Assert.Equal(0.5f, two.SlowDownMultiplier);
				Assert.True(two.IsRacing);

				app.Run(2f);
				createPowerUp.Invoke(app.Scene, new object[] { two, PowerUps.BombPowerUp });
				app.PressKey(X2);
				Assert.Equal(2, two.BombCount);
				app.RunUntil(() => one.PowerUp == PowerUps.PostRaceHitPowerUp, 3f);
				Assert.Equal(0.5f, one.SlowDownMultiplier);
				Assert.True(one.IsRacing);
				Assert.Equal(GameStates.InGame, State(app));
			}
		}
	}
}
