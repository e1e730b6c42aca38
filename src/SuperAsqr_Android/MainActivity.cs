using Android.App;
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

			AdManager.Instance.Init();

			Game1 game = new Game1();
			game.Run();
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
