using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SuperAsqr;

namespace SuperAsqr_Android
{
	public class MainActivity : Activity
	{
		public static MainActivity Instance
		{
			get;
			private set;
		}

		public MainActivity()
		{
			Instance = this;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			CreateGame().Run();
		}

		/// <summary>
		/// The start-up work of the app, then its game, which OnCreate runs.
		/// </summary>
		internal Game1 CreateGame()
		{
			AdManager.Instance.Init();

			// The news feed's address and this app's id in it come from settings.
			NewsManager.AppId = Environment.GetEnvironmentVariable("SUPERASQR_APP_ID") ?? "SuperAsqr";
			NewsManager.AdDataURL = Environment.GetEnvironmentVariable("SUPERASQR_NEWS_URL") ?? new Uri(Path.Combine(AppContext.BaseDirectory, "News", "Ads.xml")).AbsoluteUri;
			NewsManager.LoadLocalData();
			NewsManager.Start();

			// Started by a tapped notification: handled once the game runs.
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => CreateNotificationFromIntent(Intent));

			return new Game1();
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			CreateNotificationFromIntent(intent);
		}

		/// <summary>
		/// An intent from a tapped notification carries its title, message, id and data.
		/// </summary>
		private void CreateNotificationFromIntent(Intent intent)
		{
			if (intent?.GetStringExtra(AndroidNotificationManager.TitleKey) != null)
			{
				AndroidNotificationManager.Instance?.ReceiveNotification(intent.GetStringExtra(AndroidNotificationManager.TitleKey), intent.GetStringExtra(AndroidNotificationManager.MessageKey),
					intent.GetIntExtra(AndroidNotificationManager.IdKey, 0), intent.GetStringExtra(AndroidNotificationManager.DataKey));
			}
		}

		/// <summary>
		/// The display size in pixels, portrait.
		/// </summary>
		public void GetDisplaySize(out int width, out int height)
		{
			width = Resources.DisplayMetrics.WidthPixels;
			height = Resources.DisplayMetrics.HeightPixels;
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// 9999 is the accounts permission that OnlineManager.SignInUser asks for.
			if (requestCode == 9999 && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
			{
				OnlineManager.SignInUser();
			}
		}
	}
}
