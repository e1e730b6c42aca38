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

		public Game1 Game { get; private set; }
		public AppDelegate Delegate { get; private set; }
		public string SettingsFile { get; private set; }

		public static App Start(DeviceKind device = DeviceKind.Phone, string settingsFile = null)
		{
			App app = new App();
			Device.Kind = device;
			app.SettingsFile = settingsFile ?? Path.Combine(Path.GetTempPath(), "SuperAsqr.Tests." + Guid.NewGuid().ToString("N") + ".xml");
			CCUserDefault.FilePath = app.SettingsFile;
			CCDirector.SharedDirector.Reset();
			// A new process: the game's settings start from their defaults again.
			typeof(GameState).TypeInitializer.Invoke(null, null);

			// What MainActivity.OnCreate does, but for Game.Run.
			new MainActivity();
			AdManager.Instance.Init();
			app.Game = new Game1();
			app.Delegate = app.Game.Components.OfType<AppDelegate>().Single();
			app.Delegate.InitInstance();
			app.Delegate.ApplicationDidFinishLaunching();
			return app;
		}

		/// <summary>
		/// Starts the program again on the same device and settings file, as after closing it.
		/// </summary>
		public App Restart()
		{
			Dispose();
			return Start(Device.Kind, SettingsFile);
		}

		public CCScene Scene
		{
			get { return CCDirector.SharedDirector.RunningScene; }
		}

		public void Run(float seconds)
		{
			for (float t = 0; t < seconds; t += Frame)
			{
				CCDirector.SharedDirector.MainLoop(Frame);
			}
		}

		/// <summary>
		/// Runs frames until the condition holds; fails after the given time.
		/// </summary>
		public void RunUntil(Func<bool> condition, float maxSeconds = 10f)
		{
			for (float t = 0; t < maxSeconds; t += Frame)
			{
				if (condition())
				{
					return;
				}
				CCDirector.SharedDirector.MainLoop(Frame);
			}
			Assert.True(condition(), "condition not met within " + maxSeconds + " s");
		}

		public void Tap(CCPoint location)
		{
			CCDirector.SharedDirector.TouchDispatcher.TouchBegan(location);
			CCDirector.SharedDirector.MainLoop(Frame);
			CCDirector.SharedDirector.TouchDispatcher.TouchEnded(location);
			CCDirector.SharedDirector.MainLoop(Frame);
		}

		/// <summary>
		/// Taps the middle of the visible menu item whose label reads the text, then lets the menus move.
		/// </summary>
		public void TapButton(string text, float settleSeconds = 1.5f)
		{
			AsqrMenuItem item = FindButton(text);
			Assert.True(item != null, "no visible button \"" + text + "\"");
			Tap(item.ConvertToWorldSpace(new CCPoint(item.ContentSize.Width / 2f, item.ContentSize.Height / 2f)));
			Run(settleSeconds);
		}

		public AsqrMenuItem FindButton(string text)
		{
			return Nodes(Scene).OfType<AsqrMenuItem>().FirstOrDefault(item => IsVisible(item) && ButtonText(item) == text);
		}

		public static string ButtonText(AsqrMenuItem item)
		{
			return ((CCLabelBMFont)item.GetChildByName("NormalLayer").GetChildByName("NormalLabel")).Text;
		}

		public IEnumerable<string> VisibleButtons()
		{
			return Nodes(Scene).OfType<AsqrMenuItem>().Where(IsVisible).Select(ButtonText);
		}

		public IEnumerable<string> VisibleTexts()
		{
			return Nodes(Scene).OfType<CCLabelBMFont>().Where(IsVisible).Select(label => label.Text);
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
			CCDirector.SharedDirector.Reset();
			Game?.Dispose();
			Game = null;
		}
	}
}
