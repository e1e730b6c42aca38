using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Cocos2D;
using SuperAsqr_Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperAsqr.Tests
{
	/// <summary>
	/// The program as the launcher starts it (MainActivity, Game1, AppDelegate), driven frame by frame
	/// instead of by Game.Run, with its saved settings in a file of the test's own.
	/// </summary>
	public sealed class App : IDisposable
	{
		public const float Frame = 1f / 60f;

		public static string Sentence(SentenceDefinitions sentence)
		{
			return Translation.Sentences[sentence];
		}

		static App()
		{
			// The tests' own Photon server, on a free port, apart from any copy of the program running here.
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			Environment.SetEnvironmentVariable("SUPERASQR_PHOTON_SERVER", "localhost:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port);
			probe.Stop();
		}

		public Game1 Game { get; private set; }
		public AppDelegate Delegate { get; private set; }
		public string SettingsFile { get; private set; }

		/// <summary>
		/// Runs before each frame that Run, RunUntil and PressKey drive (a second player's client
		/// can be serviced here, as another device would be).
		/// </summary>
		public event Action EachFrame;

		/// <summary>
		/// Starts the program on the device; a TV box has gamePads of its keyboard pads connected.
		/// </summary>
		public static App Start(DeviceKind device = DeviceKind.Phone, string settingsFile = null, int gamePads = 2)
		{
			App app = new App();
			NewPhone();
			Device.Kind = device;
			Device.GamePadCount = gamePads;
			app.SettingsFile = settingsFile ?? Path.Combine(Path.GetTempPath(), "SuperAsqr.Tests." + Guid.NewGuid().ToString("N") + ".xml");
			CCUserDefault.FilePath = app.SettingsFile;
			CCDirector.SharedDirector.Reset();

			if (device == DeviceKind.TvBox)
			{
				VirtualGamePads.Start();
			}
			DeviceKeys.Start();

			// What MainActivity.OnCreate does, but for Game.Run.
			MainActivity activity = new MainActivity();
			OnlineManager.GooglePlayHelper = new GooglePlay.Services.Helpers.GameHelper(activity);
			app.Game = activity.CreateGame();
			app.Delegate = app.Game.Components.OfType<AppDelegate>().Single();
			app.Delegate.InitInstance();
			app.Delegate.ApplicationDidFinishLaunching();
			return app;
		}

		/// <summary>
		/// What a new process on a new phone has: no permission granted, and the game's settings at the
		/// defaults of its static constructors (which run once a process).
		/// </summary>
		private static void NewPhone()
		{
			typeof(Device).GetField("MyGrantedPermissions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new HashSet<string>());
			typeof(Device).GetField("MyClockOffset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, TimeSpan.Zero);
			NotificationManager.Posted.Clear();
			GameState.PlayMusic = true;
			GameState.PlaySound = true;
			GameState.CurrentMusicNo = 0;
			GameState.CurrentLevel = 1;
			GameState.HighestLevel = 1;
			GameState.GameType = GameTypes.SinglePlayer;
			GameState.SinglePlayerType = SinglePlayerTypes.Levels;
			GameState.MultiPlayerType = MultiPlayerTypes.Race;
			GameState.PurchasedStoreItemIds.Clear();
			GameState.PurchasedOrbs = 0;
			GameState.SpentOrbs = 0;
			GameState.OfferWallOrbs = 0;
			GameState.CurrentDecalId = string.Empty;
			GameState.TouchSensitivity = 5;
			GameState.Language = Languages.English;
			GameState.RemoveAds = false;
			GameState.Challenge = Challenges.None;
			GameState.ChallengeData = string.Empty;
			GameState.ChallengeCounter = 0;
			GameState.CompletedChallenges = 0;
			GameState.Players.Clear();
			MenuManager.PrimaryPlayerIndex = Microsoft.Xna.Framework.PlayerIndex.One;
			MenuManager.Clear();
		}

		/// <summary>
		/// Starts the program again on the same device and settings file, as after closing it.
		/// </summary>
		public App Restart()
		{
			Dispose();
			return Start(Device.Kind, SettingsFile, Device.GamePadCount);
		}

		public CCScene Scene
		{
			get { return CCDirector.SharedDirector.RunningScene; }
		}

		public void Run(float seconds)
		{
			for (float t = 0; t < seconds; t += Frame)
			{
				Step();
			}
		}

		/// <summary>
		/// One frame. On the TV box MonoGame's own event loop runs first (it finds and reads the game
		/// pads), and the pads' keyboard thread gets a few real milliseconds.
		/// </summary>
		private void Step()
		{
			EachFrame?.Invoke();
			if (Device.Kind == DeviceKind.TvBox)
			{
				System.Threading.Thread.Sleep(4);
				PumpSdl();
			}
			CCDirector.SharedDirector.MainLoop(Frame);
		}

		private void PumpSdl()
		{
			object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Game);
			platform.GetType().GetMethod("SdlRunLoop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(platform, null);
		}

		[System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
		private static extern int SDL_PushEvent(byte[] sdlEvent);

		/// <summary>
		/// A key goes down and, after the seconds held, up again, as SDL reports it (SDL scan codes: 40
		/// Enter = A, 42 Backspace = B, 79-82 the arrows of the TV box's pads; 62 F5, 63 F6 of the device).
		/// </summary>
		public void PressKey(int scanCode, float holdSeconds = 0.1f)
		{
			HoldKeys(holdSeconds, scanCode);
			Run(0.5f);
		}

		/// <summary>
		/// Keys of the TV box's keyboard pads are held down together for the game seconds given, then
		/// let go.
		/// </summary>
		public void HoldKeys(float seconds, params int[] scanCodes)
		{
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			PushKeys(0x300, scanCodes);
			Run(seconds);
			PushKeys(0x301, scanCodes);
			// The pads keep a tapped key down for 100 ms of real time, which can be many quick frames
			// here (long enough for a held direction to repeat). The pads see the key go up, and the
			// rest of that time passes before the next frame.
			PumpSdl();
			System.Threading.Thread.Sleep(Math.Max(0, 130 - (int)clock.ElapsedMilliseconds));
		}

		private static void PushKeys(int type, int[] scanCodes)
		{
			foreach (int scanCode in scanCodes)
			{
				byte[] sdlEvent = new byte[56];
				BitConverter.GetBytes(type).CopyTo(sdlEvent, 0);
				BitConverter.GetBytes(scanCode).CopyTo(sdlEvent, 16);
				sdlEvent[12] = (byte)(type == 0x300 ? 1 : 0);
				SDL_PushEvent(sdlEvent);
			}
		}

		/// <summary>
		/// Runs frames until the condition holds; fails once both the game time given and some seconds
		/// of real time have passed. Each frame gives other threads (message boxes, billing, downloads)
		/// a moment.
		/// </summary>
		public void RunUntil(Func<bool> condition, float maxSeconds = 10f)
		{
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			for (float t = 0; !condition(); t += Frame)
			{
				Assert.False(t >= maxSeconds && clock.Elapsed.TotalSeconds >= 10, "condition not met within " + maxSeconds + " s");
				Step();
				System.Threading.Thread.Sleep(1);
			}
		}

		public void Tap(CCPoint location)
		{
			CCDirector.SharedDirector.TouchDispatcher.TouchBegan(location);
			CCDirector.SharedDirector.MainLoop(Frame);
			CCDirector.SharedDirector.TouchDispatcher.TouchEnded(location);
			CCDirector.SharedDirector.MainLoop(Frame);
		}

		/// <summary>
		/// Taps the middle of the visible button (or dialog button) whose label reads the text, then lets
		/// the menus move.
		/// </summary>
		public void TapButton(string text, float settleSeconds = 1.5f)
		{
			CCMenuItem item = FindButton(text);
			Assert.True(item != null, "no visible button \"" + text + "\" among: " + string.Join(", ", VisibleButtons()));
			Tap(item.ConvertToWorldSpace(new CCPoint(item.ContentSize.Width / 2f, item.ContentSize.Height / 2f)));
			Run(settleSeconds);
		}

		public CCMenuItem FindButton(string text)
		{
			return Nodes(Dialog).Concat(Nodes(Scene)).OfType<CCMenuItem>().FirstOrDefault(item => IsVisible(item) && ButtonText(item) == text);
		}

		/// <summary>
		/// The message box on top of the scene, if one shows.
		/// </summary>
		public CCNode Dialog
		{
			get { return CCDirector.SharedDirector.NotificationNode; }
		}

		public static string ButtonText(CCMenuItem item)
		{
			return Nodes(item).OfType<CCLabelBMFont>().FirstOrDefault()?.Text;
		}

		public IEnumerable<string> VisibleButtons()
		{
			return Nodes(Dialog).Concat(Nodes(Scene)).OfType<CCMenuItem>().Where(IsVisible).Select(ButtonText);
		}

		public IEnumerable<string> VisibleTexts()
		{
			return Nodes(Dialog).Concat(Nodes(Scene)).OfType<CCLabelBMFont>().Where(IsVisible).Select(label => label.Text);
		}

		public static IEnumerable<CCNode> Nodes(CCNode root)
		{
			if (root == null)
			{
				yield break;
			}
			yield return root;
			for (int i = 0; i < root.ChildrenCount; i++)
			{
				foreach (CCNode node in Nodes(root.Children[i]))
				{
					yield return node;
				}
			}
		}

		public static bool IsVisible(CCNode node)
		{
			for (; node != null; node = node.Parent)
			{
				if (!node.Visible)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// From the title to the main menu, as a user does it: wait for the title, tap.
		/// </summary>
		public void OpenMainMenu()
		{
			RunUntil(() => Scene is MenuScene, 10f);
			Run(5f);
			Tap(new CCPoint(540, 900));
			RunUntil(() => FindButton(Translation.Sentences[SentenceDefinitions.Play]) != null);
			Run(1f);
		}

		public void Dispose()
		{
			// The program's connection to the Photon stand-in's server ends with it.
			KMultiPlayer.Disconnect();
			CCDirector.SharedDirector.Reset();
			Game?.Dispose();
			Game = null;
			// The pads' thread ends with SDL.
			System.Threading.Thread.Sleep(50);
		}
	}
}
