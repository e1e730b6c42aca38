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
		public static void UpdateLocalNotifications(bool reschedule)
		{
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
