using System;
using System.Linq;
using Cocos2D;
using Xunit;
using static SuperAsqr.Tests.App;

namespace SuperAsqr.Tests
{
	public class LevelTests
	{
		internal static HeroSprite Hero
		{
			get { return GameState.Players.Values.Single(); }
		}

		/// <summary>
		/// The program on a phone whose saved progress has reached the level (and whatever the setup
		/// saves), started again, and the level chosen in the menus: its Ready screen, awaiting a tap.
		/// </summary>
		internal static App StartLevel(int level, Action setup = null)
		{
			App app = App.Start();
			if (level > 1 || setup != null)
			{
				GameState.CurrentLevel = GameState.HighestLevel = level;
				setup?.Invoke();
				GameState.SaveSettings();
				app = app.Restart();
			}
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Play));
			if (level > 1)
			{
				app.TapButton(Sentence(SentenceDefinitions.Start));
			}
			WaitForReady(app);
			return app;
		}

		internal static void WaitForReady(App app)
		{
			app.RunUntil(() => Shows(app, "Text_Ready_English.png"));
			app.Run(1f);
		}

		internal static void TapToStart(App app)
		{
			app.Tap(new CCPoint(540, 1400));
			app.Run(1.5f);
		}

		internal static bool Shows(App app, string frame)
		{
			return Sprites(app, frame).Any();
		}

		internal static CCSprite[] Sprites(App app, string frame)
		{
			return App.Nodes(app.Scene).OfType<CCSprite>().Where(sprite => sprite.DisplayFrame?.Name == frame && App.IsVisible(sprite)).ToArray();
		}

		/// <summary>
		/// A finger put down in the middle and moved by (dx, dy), held there for the seconds, lifted.
		/// </summary>
		internal static void Drag(App app, float dx, float dy, float seconds)
		{
			CCDirector.SharedDirector.TouchDispatcher.TouchBegan(new CCPoint(540, 900));
			app.Run(App.Frame);
			CCDirector.SharedDirector.TouchDispatcher.TouchMoved(new CCPoint(540 + dx, 900 + dy));
			app.Run(seconds);
			CCDirector.SharedDirector.TouchDispatcher.TouchEnded(new CCPoint(540 + dx, 900 + dy));
			app.Run(App.Frame);
		}

		/// <summary>
		/// A finger put down and dragged each frame towards where the hero should go, so that the hero
		/// heads for each map cell in turn (column, row from the top) and stops there; ends early when
		/// the hero is gone.
		/// </summary>
		internal static void SteerThrough(App app, int mapHeight, params int[] cells)
		{
			CCPoint centre = new CCPoint(540, 900);
			CCDirector.SharedDirector.TouchDispatcher.TouchBegan(centre);
			for (int i = 0; i < cells.Length; i += 2)
			{
				CCPoint target = new CCPoint(cells[i] * 64 + 32, (mapHeight - 1 - cells[i + 1]) * 64 + 32);
				for (float t = 0; t < 5 && Hero.Visible && (target - Hero.Position).Length > 4; t += App.Frame)
				{
					CCPoint way = target - Hero.Position;
					CCDirector.SharedDirector.TouchDispatcher.TouchMoved(centre + way / way.Length * Math.Min(48, 16 + way.Length));
					app.Run(App.Frame);
				}
			}
			CCDirector.SharedDirector.TouchDispatcher.TouchEnded(centre);
			app.Run(App.Frame);
		}

		/// <summary>
		/// Level 1 is a room with the goal straight above the hero: up to it, then the results.
		/// </summary>
		internal static void CompleteLevel1(App app)
		{
			TapToStart(app);
			SteerThrough(app, 12, 4, 2);
			app.RunUntil(() => app.FindButton(Sentence(SentenceDefinitions.NextLevel)) != null);
			app.Run(1f);
		}

		private static byte[] TopBarStars(App app)
		{
			return Sprites(app, "Star_Medium.png").OrderBy(star => star.Tag).Select(star => star.Opacity).ToArray();
		}

		internal static void TapPause(App app)
		{
			CCMenuItem pause = App.Nodes(app.Scene).OfType<CCMenuItemSprite>().Single(App.IsVisible);
			app.Tap(pause.ConvertToWorldSpace(new CCPoint(pause.ContentSize.Width / 2, pause.ContentSize.Height / 2)));
			app.Run(1f);
		}

		[Fact]
		public void PlayOpensLevelOneAtReadyAndATapStartsIt()
		{
			using (App app = App.Start())
			{
				app.OpenMainMenu();
				app.TapButton(Sentence(SentenceDefinitions.Play));
				WaitForReady(app);
				Assert.IsType<GameScene>(app.Scene);
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 1", app.VisibleTexts());
				Assert.Contains("0/3", app.VisibleTexts());
				Assert.False(Hero.Visible);

				TapToStart(app);
				Assert.False(Shows(app, "Text_Ready_English.png"));
				Assert.True(Hero.Visible);
				Assert.Equal(new CCPoint(4 * 64 + 32, 2 * 64 + 32), Hero.Position);
			}
		}

		[Fact]
		public void DraggingSteersWallsBlockAndOrbsCountAndLightTheStars()
		{
			using (App app = StartLevel(1))
			{
				TapToStart(app);
				Drag(app, 0, -200, 1f);
				float bottom = Hero.Position.Y;
				Assert.InRange(bottom, 64 + 16, 2 * 64);
				Drag(app, 0, -200, 0.5f);
				Assert.Equal(bottom, Hero.Position.Y);

				Drag(app, 200, 0, 0.2f);
				Assert.True(Hero.Position.X > 4 * 64 + 32);
				Assert.Equal(new byte[] { 64, 64, 64 }, TopBarStars(app));

				// Back under the orbs, then up through the first one.
				SteerThrough(app, 12, 4, 8, 4, 6);
				Assert.Contains("1/3", app.VisibleTexts());
				Assert.Equal(new byte[] { 255, 64, 64 }, TopBarStars(app));
				SteerThrough(app, 12, 4, 4);
				Assert.Contains("2/3", app.VisibleTexts());
				Assert.Equal(new byte[] { 255, 255, 64 }, TopBarStars(app));

				// A slope flipped both ways (solid above its long side) pushes a hero coming up from below it to the left.
				KTMXLayer fore = TvBoxTests.Field<KTMXLayer>(app, "MyLevelForeLayer");
				fore.SetTileAt(new CCPoint(6, 3), 0xC0000000 | Tiles.Border_Gray_Half);
				fore.GetTileSpriteAt(new CCPoint(6, 3)).PhysicsEditorName = "Triangle-XY";
				Hero.Position = new CCPoint(6 * 64 + 48, 6 * 64 + 32);
				Drag(app, 0, 200, 1f);
				Assert.True(Hero.PositionX < 6 * 64 + 48);
			}
		}

		[Fact]
		public void TheGoalShowsResultsRetryReplaysAndNextLevelGoesOn()
		{
			using (App app = StartLevel(1))
			{
				CompleteLevel1(app);
				Assert.True(Shows(app, "Text_Completed_English.png"));
				Assert.Equal(3, Sprites(app, "Star_Big.png").Length);
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.Retry)));
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.MainMenu)));
				Assert.Contains(Microsoft.AppCenter.Analytics.Analytics.TrackedEvents, e => e.Name == "Level Completed" && e.Properties["LevelNo"] == "1");

				app.TapButton(Sentence(SentenceDefinitions.Retry), 0.1f);
				WaitForReady(app);
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 1", app.VisibleTexts());
				Assert.Contains("0/3", app.VisibleTexts());

				CompleteLevel1(app);
				app.TapButton(Sentence(SentenceDefinitions.NextLevel), 0.1f);
				WaitForReady(app);
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 2", app.VisibleTexts());
				TapToStart(app);
				Assert.True(Hero.Visible);
			}
		}

		[Fact]
		public void StarsOrbsAndTheNextLevelAreSavedAndTheLevelMenuOffersIt()
		{
			App app = StartLevel(1);
			CompleteLevel1(app);
			app.TapButton(Sentence(SentenceDefinitions.MainMenu));
			Assert.IsType<MenuScene>(app.Scene);

			app = app.Restart();
			Assert.Equal(2, GameState.HighestLevel);
			Assert.Equal(3, CCUserDefault.SharedUserDefault.GetIntegerForKey("Level1Stars"));
			Assert.Equal(3, GameState.GetTotalOrbCount());
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Play));
			Assert.Contains("02", app.VisibleTexts());
			Assert.Null(app.FindButton("+"));
			app.TapButton(Sentence(SentenceDefinitions.Start));
			WaitForReady(app);
			Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 2", app.VisibleTexts());
			app.Dispose();
		}

		[Fact]
		public void StarsCountTheShareOfOrbsCollected()
		{
			using (App app = StartLevel(1))
			{
				TapToStart(app);
				// Two orbs, then round the last one to the goal.
				SteerThrough(app, 12, 4, 5, 6, 5, 6, 2, 4, 2);
				app.RunUntil(() => app.FindButton(Sentence(SentenceDefinitions.NextLevel)) != null);
				app.Run(1f);
				Assert.Contains("2/3", app.VisibleTexts());
				Assert.Equal(new byte[] { 255, 255, 64 }, TopBarStars(app));
				Assert.Equal(2, Sprites(app, "Star_Big.png").Length);
				Assert.Equal(2, CCUserDefault.SharedUserDefault.GetIntegerForKey("Level1Stars"));
				Assert.Equal(2, GameState.GetTotalOrbCount());
			}
		}

		/// <summary>
		/// Lava (a red block) two cells above the start; an armed mine, passed when first touched and
		/// deadly once the hero has gone and comes back; a rock going round the room next door.
		/// </summary>
		[Theory]
		[InlineData(24, 22, new[] { 1, 18 })]
		[InlineData(22, 22, new[] { 5, 20, 5, 19, 3, 20, 5, 19 })]
		[InlineData(50, 37, new[] { 4, 35 })]
		public void DyingRestartsTheLevel(int level, int mapHeight, int[] cells)
		{
			using (App app = StartLevel(level))
			{
				CCPoint start = Hero.Position;
				TapToStart(app);
				SteerThrough(app, mapHeight, cells.Take(cells.Length - 2).ToArray());
				Assert.True(Hero.Visible);
				SteerThrough(app, mapHeight, cells.Skip(cells.Length - 2).ToArray());
				app.RunUntil(() => !Hero.Visible, 5f);

				WaitForReady(app);
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : " + level, app.VisibleTexts());
				Assert.Equal(start, Hero.Position);
				TapToStart(app);
				Assert.True(Hero.Visible);
			}
		}

		[Fact]
		public void PauseResumesSetsTheSavedSensitivityAndExitsOnYes()
		{
			App app = StartLevel(1);
			TapToStart(app);
			TapPause(app);
			Assert.Contains(Sentence(SentenceDefinitions.PausedCaption), app.VisibleTexts());
			CCPoint position = Hero.Position;
			Drag(app, 0, 200, 0.5f);
			Assert.Equal(position, Hero.Position);

			app.TapButton(Sentence(SentenceDefinitions.TouchSensitivity), 0.5f);
			Assert.Contains(Sentence(SentenceDefinitions.Sensitivity) + " : 5", app.VisibleTexts());
			for (int i = 0; i < 6; i++)
			{
				app.TapButton("+", 0.2f);
			}
			Assert.Contains(Sentence(SentenceDefinitions.Sensitivity) + " : 10", app.VisibleTexts());
			app.TapButton(Sentence(SentenceDefinitions.Ok), 0.5f);
			Assert.Equal(10, GameState.TouchSensitivity);
			app.TapButton(Sentence(SentenceDefinitions.Resume), 0.5f);
			Assert.DoesNotContain(Sentence(SentenceDefinitions.PausedCaption), app.VisibleTexts());
			Drag(app, 0, 200, 0.5f);
			Assert.True(Hero.Position.Y > position.Y);

			TapPause(app);
			app.TapButton(Sentence(SentenceDefinitions.Exit), 0.5f);
			app.TapButton(Sentence(SentenceDefinitions.No), 0.5f);
			Assert.Contains(Sentence(SentenceDefinitions.PausedCaption), app.VisibleTexts());
			app.TapButton(Sentence(SentenceDefinitions.Exit), 0.5f);
			app.TapButton(Sentence(SentenceDefinitions.Yes));
			Assert.IsType<MenuScene>(app.Scene);

			app = app.Restart();
			Assert.Equal(10, GameState.TouchSensitivity);
			app.Dispose();
		}

		[Fact]
		public void AfterLevelHundredNextLevelShowsToBeContinuedAndItsMenuButton()
		{
			using (App app = StartLevel(100))
			{
				TapToStart(app);
				// The goal of level 100 is far into the maze: the hero is put on it.
				Hero.Position = new CCPoint(2 * 64 + 32, (45 - 40) * 64 + 32);
				app.RunUntil(() => app.FindButton(Sentence(SentenceDefinitions.NextLevel)) != null);
				app.Run(1f);
				app.TapButton(Sentence(SentenceDefinitions.NextLevel), 3f);
				Assert.Contains("To be Continued..", app.VisibleTexts());
				Assert.False(TvBoxTests.Field<CCLayerColor>(app, "MyTopFadeLayer").Visible);
				app.TapButton("Menu");
				Assert.IsType<MenuScene>(app.Scene);
			}
		}

		/// <summary>
		/// The stick follows the finger's side of its centre: drawn back from full deflection but still
		/// to the right, the hero keeps going right.
		/// </summary>
		[Fact]
		public void AFingerEasedBackKeepsTheHeroGoingItsWay()
		{
			using (App app = StartLevel(1))
			{
				TapToStart(app);
				CCDirector.SharedDirector.TouchDispatcher.TouchBegan(new CCPoint(540, 900));
				CCDirector.SharedDirector.TouchDispatcher.TouchMoved(new CCPoint(740, 900));
				app.Run(0.1f);
				float x = Hero.Position.X;
				// The stick's centre followed the finger to 96 (two units) left of it: 680 is 36 right.
				CCDirector.SharedDirector.TouchDispatcher.TouchMoved(new CCPoint(680, 900));
				app.Run(0.25f);
				Assert.True(Hero.Position.X > x + 30, "hero at " + Hero.Position.X + ", was at " + x);
				CCDirector.SharedDirector.TouchDispatcher.TouchEnded(new CCPoint(680, 900));
			}
		}

		[Fact]
		public void TheDecalSelectedInTheStoreIsWornInGame()
		{
			using (App app = StartLevel(1, () =>
			{
				GameState.PurchasedStoreItemIds.Add("S_1");
				GameState.CurrentDecalId = "S_1";
			}))
			{
				TapToStart(app);
				CCSprite decal = Hero.GetChildByTag(HeroSprite.DecalTag) as CCSprite;
				Assert.Equal("Skull_1.png", decal?.DisplayFrame.Name);
				Assert.True(App.IsVisible(decal));
				Assert.Equal(255, decal.Opacity);
			}
		}

		[Fact]
		public void TileLookupsCountRowsFromTheTopAndKeepFlipsApart()
		{
			using (App app = App.Start())
			{
				KTMXMap map = new KTMXMap();
				map.InitWithTMXFile("Level1.tmx", "LevelSheet.png");
				KTMXLayer fore = map.Layers["Fore"];
				Assert.Equal(Tiles.Hero, fore.GetTileAt(new CCPoint(4, 9)));
				Assert.Equal(new CCPoint(4 * 64 + 32, 2 * 64 + 32), fore.GetTileSpriteAt(new CCPoint(4, 9)).Position);
				Assert.Equal(Tiles.Energy_Orb, fore.GetTileAt(new CCPoint(4, 3)));
				Assert.Equal(4u, map.Layers["Back"].GetTileAt(new CCPoint(4, 2)));
				Assert.Equal(Tiles.Border_Gray, fore.GetTileAt(new CCPoint(8, 11)));
				Assert.Equal(0u, fore.GetTileAt(new CCPoint(9, 11)));
				Assert.Equal(0u, fore.GetTileAt(new CCPoint(-1, 0)));

				fore.SetTileAt(new CCPoint(4, 3), 0);
				Assert.Null(fore.GetTileSpriteAt(new CCPoint(4, 3)));
				// Tiled's diagonal and horizontal flips: a speed-up turned to the right.
				fore.SetTileAt(new CCPoint(2, 2), 0xA0000000 | Tiles.Speed_Up);
				Assert.Equal(Tiles.Speed_Up, fore.GetTileAt(new CCPoint(2, 2)));
				Assert.Equal(90, fore.GetTileSpriteAt(new CCPoint(2, 2)).Rotation);
			}
		}
	}
}
