/*
 * Drives the whole game through the App test host and checks the menus end to end: start, splash
 * and title, the main menu, settings, credits, the Google Play dialog, level choice, first-start
 * language and the TV box pad. Each test starts the game, runs simulated time or waits on a
 * condition, and taps, names buttons or presses keys. It then asserts on the scene, the visible
 * texts and buttons, and static state such as GameState, the audio engine, CCDirector and
 * OnlineManager. Tests that change process-wide settings (console output, UI culture) put them
 * back in a finally block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Cocos2D;
using CocosDenshion;
using Xunit;
using static SuperAsqr.Tests.App;

namespace SuperAsqr.Tests
{
	public class MenuTests
	{
		[Fact]
		public void StartShowsSplashThenTitleAndATapOpensTheMainMenu()
		{
			using (App app = App.Start())
			{
				// Two frames are enough for the splash and its caption to be on screen.
				app.Run(App.Frame * 2);
				Assert.IsType<SplashScene>(app.Scene);
				Assert.Contains(Sentence(SentenceDefinitions.Presents), app.VisibleTexts());

				app.RunUntil(() => app.Scene is MenuScene);
				// The extra five seconds on the title show that no buttons appear without a tap.
				app.Run(5f);
				Assert.Empty(app.VisibleButtons());

				app.Tap(new CCPoint(540, 900));
				app.Run(1.5f);
				// Sorting the texts means the check does not depend on where the buttons sit, only
				// on which buttons are shown.
				Assert.Equal(new[] { "Play", "Settings", "Store" }, app.VisibleButtons().OrderBy(text => text));
			}
		}

		[Fact]
		public void MusicAndSoundToggleAndStaySoAfterARestart()
		{
			// Restart hands back a new App that replaces this variable, so the test disposes it by
			// hand at the end instead of using a using block.
			App app = App.Start();
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Settings));

			// Settings labels read "name : state", and tapping one flips its state, so "Music :
			// On" becomes "Music : Off".
			string musicOn = Sentence(SentenceDefinitions.Music) + " : " + Sentence(SentenceDefinitions.On);
			string musicOff = Sentence(SentenceDefinitions.Music) + " : " + Sentence(SentenceDefinitions.Off);
			string soundOff = Sentence(SentenceDefinitions.Sound) + " : " + Sentence(SentenceDefinitions.Off);
			Assert.True(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());

			app.TapButton(musicOn);
			app.TapButton(Sentence(SentenceDefinitions.Sound) + " : " + Sentence(SentenceDefinitions.On));
			Assert.NotNull(app.FindButton(musicOff));
			Assert.NotNull(app.FindButton(soundOff));
			Assert.False(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());

			// After a restart the off flags must be read back from storage, and the music must
			// still be silent on the settings screen.
			app = app.Restart();
			Assert.False(GameState.PlayMusic);
			Assert.False(GameState.PlaySound);
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Settings));
			Assert.NotNull(app.FindButton(musicOff));
			Assert.NotNull(app.FindButton(soundOff));
			Assert.False(CCSimpleAudioEngine.SharedEngine.IsBackgroundMusicPlaying());
			app.Dispose();
		}
	
		[Fact]
		public void CreditsPagesCycleAndATapGoesBackToSettings()
		{
			using (App app = App.Start())
			{
				app.OpenMainMenu();
				app.TapButton(Sentence(SentenceDefinitions.Settings));
				app.TapButton(Sentence(SentenceDefinitions.Credits), 1f);
				// The credits screen has no buttons; a tap anywhere returns to settings.
				Assert.Empty(app.VisibleButtons());

				// The credits lines are joined, then split on lines made of "#" alone, and each
				// page is identified by its first line. For example, "A", "x", "#", "B" gives the
				// pages "A\nx" and "B". With three pages, the test runs 4 s and then 4 more, and
				// expects the first page again.
				string[] pages = string.Join("\n", Translation.CreditsText).Split("\n#\n");
				Assert.Contains(pages[0].Split('\n')[0], app.VisibleTexts());
				app.Run(4f);
				Assert.Contains(pages[1].Split('\n')[0], app.VisibleTexts());
				app.Run(4f * (pages.Length - 2));
				Assert.Contains(pages[0].Split('\n')[0], app.VisibleTexts());

				app.Tap(new CCPoint(540, 900));
				app.Run(1.5f);
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.Credits)));
				Assert.NotNull(app.FindButton("Google Play"));
			}
		}

		[Fact]
		public void GooglePlayAsksForTheAccountThenOffersAchievementsAndLeaderboards()
		{
			using (App app = App.Start())
			{
				app.RunUntil(() => app.Scene is MenuScene);
				Assert.Equal(UserSignInState.SignedOut, OnlineManager.GetUserSignInState());
				Assert.False(OnlineManager.HasAndroidGetAccountsPermission());

				// Opening the main menu signs in: the game asks for the account permission, the user
				// grants it, and the sign-in follows.
				app.OpenMainMenu();
				Assert.True(OnlineManager.HasAndroidGetAccountsPermission());
				Assert.Equal(UserSignInState.SignedIn, OnlineManager.GetUserSignInState());
				app.TapButton(Sentence(SentenceDefinitions.Settings));

				OnlineManager.UnlockAchievement("REACH_LEVEL_5_ACHIEVEMENT_ID");
				// The Google Play views are seen only through what they print, so console output
				// is captured here and restored in finally for the tests that follow.
				System.IO.StringWriter shown = new System.IO.StringWriter();
				System.IO.TextWriter console = System.Console.Out;
				System.Console.SetOut(shown);
				try
				{
					app.TapButton("Google Play");
					// The Google Play dialog pauses the director while it is open.
					app.RunUntil(() => app.Dialog != null);
					Assert.True(CCDirector.SharedDirector.IsPaused);
					app.TapButton(Sentence(SentenceDefinitions.Achievements));
					app.RunUntil(() => shown.ToString().Contains("REACH_LEVEL_5_ACHIEVEMENT_ID"));

					app.TapButton("Google Play");
					app.RunUntil(() => app.Dialog != null);
					app.TapButton(Sentence(SentenceDefinitions.LeaderBoards));
					app.RunUntil(() => shown.ToString().ToLowerInvariant().Contains("leaderboard"));

					// The count of "Google Play Games:" lines is taken before Back, so an
					// unchanged count shows that Back opened nothing.
					int shownCount = Regex.Matches(shown.ToString(), "Google Play Games:").Count;
					app.TapButton("Google Play");
					app.RunUntil(() => app.Dialog != null);
					app.TapButton(Sentence(SentenceDefinitions.Back));
					app.RunUntil(() => !CCDirector.SharedDirector.IsPaused);
					Assert.Equal(shownCount, Regex.Matches(shown.ToString(), "Google Play Games:").Count);
				}
				finally
				{
					System.Console.SetOut(console);
				}
				Assert.Null(app.Dialog);
				Assert.False(CCDirector.SharedDirector.IsPaused);
			}
		}

		[Fact]
		public void LevelMenuStaysWithinTheFirstAndTheHighestLevel()
		{
			App app = App.Start();
			// The highest level is saved before the restart so that the new start reads 3 from
			// storage.
			GameState.HighestLevel = 3;
			GameState.SaveSettings();
			app = app.Restart();
			using (app)
			{
				app.OpenMainMenu();
				app.TapButton(Sentence(SentenceDefinitions.Play));
				Assert.Contains("01", app.VisibleTexts());
				// The level shows as two digits; "-" is missing on the first level and "+" on the
				// highest.
				Assert.Null(app.FindButton("-"));

				app.TapButton("+", 0.5f);
				app.TapButton("+", 0.5f);
				Assert.Contains("03", app.VisibleTexts());
				Assert.Null(app.FindButton("+"));
				app.TapButton("-", 0.5f);
				Assert.Equal(2, GameState.CurrentLevel);

				app.TapButton(Sentence(SentenceDefinitions.Back));
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.Store)));
			}
		}

		[Fact]
		public void FirstStartFollowsTheDeviceLanguage()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentUICulture;
			// A German UI culture on a first start must switch the game to German texts; the
			// culture is restored afterwards for the current thread.
			System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				using (App app = App.Start())
				{
					Assert.Equal(Languages.German, GameState.Language);
					app.OpenMainMenu();
					Assert.NotNull(app.FindButton("Spielen"));
					Assert.NotNull(app.FindButton("Einstellungen"));
				}
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentUICulture = culture;
			}
		}
	
		[Fact]
		public void OnTheTvBoxPadOneDrivesTheMenusAndBOnTheMainMenuQuits()
		{
			// Pad key codes for the TV box. Enter on the title opens the main menu with Play in
			// focus, Left moves to Settings, Backspace leaves settings, and Backspace on the main
			// menu ends the director.
			const int Enter = 40, Backspace = 42, Left = 80;
			using (App app = App.Start(Android.App.DeviceKind.TvBox))
			{
				Assert.False(General.IsMobile);
				app.RunUntil(() => app.Scene is MenuScene);
				app.Run(5f);
				app.PressKey(Enter);
				app.Run(1f);
				Assert.Equal(Sentence(SentenceDefinitions.Play), App.ButtonText(MenuManager.CurrentItem.MenuItem));

				app.PressKey(Left);
				Assert.Equal(Sentence(SentenceDefinitions.Settings), App.ButtonText(MenuManager.CurrentItem.MenuItem));
				app.PressKey(Enter);
				app.Run(1f);
				Assert.NotNull(app.FindButton("Google Play"));

				app.PressKey(Backspace);
				app.Run(1f);
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.Store)));
				Assert.False(CCDirector.SharedDirector.IsEnded);

				app.PressKey(Backspace);
				Assert.True(CCDirector.SharedDirector.IsEnded);
			}
		}
	}
}
