using System;
using System.IO;
using Cocos2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SuperAsqr_Android;

namespace SuperAsqr
{
	/// <summary>
	/// Device flags, layout sizes, menu button construction and small helpers shared by the scenes.
	/// </summary>
	public static class General
	{
		#region Device and layout
		/// <summary>
		/// True on a device with a touch screen; false on a device driven by game pads.
		/// </summary>
		public static bool IsMobile
		{
			get;
			private set;
		}

		public static float ButtonGap
		{
			get;
			private set;
		}

		/// <summary>
		/// One button row: an eighth of the screen height.
		/// </summary>
		public static float MenuButtonHeight
		{
			get;
			private set;
		}

		/// <summary>
		/// Called once the design resolution is set.
		/// </summary>
		public static void Update()
		{
			IsMobile = MainActivity.Instance.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureTouchscreen);

			CCSize screenSize = CCDirector.SharedDirector.WinSize;
			ButtonGap = 5f;
			MenuButtonHeight = (int)(screenSize.Height / 8f);
		}

		/// <summary>
		/// The height of the display cut-out at the top, in design units; 0 when there is none.
		/// </summary>
		public static int GetTopCutOutSize()
		{
			var cutOut = MainActivity.Instance.Window.DecorView.RootWindowInsets?.DisplayCutout;
			if (cutOut == null)
			{
				return 0;
			}

			MainActivity.Instance.GetDisplaySize(out int width, out int height);
			return (int)(cutOut.SafeInsetTop * CCDirector.SharedDirector.WinSize.Height / height);
		}

		public static int GetAvailableGamePadCount()
		{
			int count = 0;

			for (int i = 0; i < 4; i++)
			{
				if (GamePad.GetCapabilities(i).IsConnected)
				{
					count++;
				}
			}

			return count;
		}
		#endregion

		#region Ads
		public static bool IsRewarded
		{
			get;
			set;
		}

		public static int AdReward
		{
			get;
			set;
		}

		public static bool AdVideoPlayed
		{
			get;
			set;
		}
		#endregion

		#region Menus
		/// <summary>
		/// Builds a button and a menu that holds it. The menu's position is the button's bottom-left corner.
		/// </summary>
		public static CCMenu CreateMenu(string caption, ref AsqrMenuItem item, ref CCMenu menu, Action<CCMenuItem> selector, CCSize size, float labelScale)
		{
			CreateButton(caption, ref item, selector, size, labelScale);
			menu = new CCMenu(item);
			return menu;
		}

		/// <summary>
		/// The button holds "NormalLayer" with "NormalLabel" and "SelectedLayer" with "SelectedLabel", as AsqrMenuItem expects.
		/// </summary>
		public static AsqrMenuItem CreateButton(string caption, ref AsqrMenuItem item, Action<CCMenuItem> selector, CCSize size, float labelScale)
		{
			item = new AsqrMenuItem(selector);
			item.AnchorPoint = CCPoint.Zero;
			item.Position = CCPoint.Zero;
			item.ContentSize = size;

			CCLayerColor normalLayer = new CCLayerColor(new CCColor4B(214, 214, 214, 255), size.Width, size.Height);
			normalLayer.Name = "NormalLayer";
			item.AddChild(normalLayer);

			CCLabelBMFont normalLabel = CreateButtonLabel(caption, labelScale, size.Width / 2f, normalLayer.ContentSize.Height / 2f);
			normalLabel.Name = "NormalLabel";
			normalLayer.AddChild(normalLabel);

			CCLayerColor selectedLayer = new CCLayerColor(new CCColor4B(255, 196, 64, 255), size.Width, size.Height - ButtonGap * 2f);
			selectedLayer.Name = "SelectedLayer";
			selectedLayer.Visible = false;
			item.AddChild(selectedLayer);

			CCLabelBMFont selectedLabel = CreateButtonLabel(caption, labelScale, size.Width / 2f, selectedLayer.ContentSize.Height / 2f - ButtonGap);
			selectedLabel.Name = "SelectedLabel";
			selectedLabel.Visible = false;
			selectedLayer.AddChild(selectedLabel);

			return item;
		}

		private static CCLabelBMFont CreateButtonLabel(string caption, float labelScale, float x, float y)
		{
			CCLabelBMFont label = new CCLabelBMFont(caption, "Font.fnt");
			label.AnchorPoint = new CCPoint(0.5f, 0.5f);
			label.HorizontalAlignment = CCTextAlignment.Center;
			label.Scale = labelScale;
			label.Position = new CCPoint(x, y);
			return label;
		}
		#endregion

		#region Notifications
		private const int ReminderNotificationId = 1;
		private const int ChallengeNotificationId = 2;

		private static INotificationManager MyNotificationManager;

		/// <summary>
		/// Schedules a reminder to come back in three days and, unless reminderOnly, a challenge for
		/// tomorrow. A scheduled notification replaces the one of the same id.
		/// </summary>
		public static void UpdateLocalNotifications(bool reminderOnly)
		{
			if (MyNotificationManager == null)
			{
				MyNotificationManager = new AndroidNotificationManager();
				MyNotificationManager.Initialize();
				MyNotificationManager.NotificationReceived += OnNotificationReceived;
			}

			MyNotificationManager.SendNotification(Translation.Sentences[SentenceDefinitions.GeneralNotificationCaption],
				Translation.Sentences[SentenceDefinitions.GeneralNotificationDescription], ReminderNotificationId, string.Empty, DateTime.Now.AddDays(3));

			if (reminderOnly)
			{
				return;
			}

			// The data is "challenge;limit;reward": complete any level up to the highest one reached for
			// a number of orbs, or collect a number of orbs in one level for orbs per collected orb.
			Challenges challenge = CCRandom.Next(2) == 0 ? Challenges.CompleteLevelX : Challenges.CollectXPowerOrbs;
			int limit = challenge == Challenges.CompleteLevelX ? GameState.HighestLevel : 3 + CCRandom.Next(5);
			int reward = challenge == Challenges.CompleteLevelX ? 25 : 2;
			string description = Translation.Sentences[challenge == Challenges.CompleteLevelX ? SentenceDefinitions.CompleteLevelXNotificationDescription :
				SentenceDefinitions.CollectXPowerOrbsNotificationDescription];
			string caption = Translation.Sentences[CCRandom.Next(2) == 0 ? SentenceDefinitions.ChallengeNotificationCaption1 : SentenceDefinitions.ChallengeNotificationCaption2];

			MyNotificationManager.SendNotification(caption, description.Replace("#", limit.ToString()).Replace("$", reward.ToString()), ChallengeNotificationId,
				challenge + ";" + limit + ";" + reward, DateTime.Now.AddDays(1));
		}

		/// <summary>
		/// An opened challenge notification starts its challenge.
		/// </summary>
		private static void OnNotificationReceived(object sender, EventArgs e)
		{
			string data = ((NotificationEventArgs)e).Data;

			if (Enum.TryParse(data.Split(';')[0], out Challenges challenge) && challenge != Challenges.None)
			{
				GameState.Challenge = challenge;
				GameState.ChallengeData = data;
				GameState.ChallengeCounter = 0;
			}
		}
		#endregion

		#region Files
		/// <summary>
		/// Reads a text file of the application package, as UTF-8.
		/// </summary>
		public static string ReadAllFileText(string path)
		{
			using (Stream stream = TitleContainer.OpenStream(path))
			using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}
		#endregion
	}
}
