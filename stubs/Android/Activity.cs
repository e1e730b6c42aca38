// Stand-in for Android's Android.App.Activity: the app's screen. The launcher creates it and calls
// OnCreate; permission requests are answered by the user (who grants them) on a later frame, back
// through OnRequestPermissionsResult on the game thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public class Activity : Context
	{
		private readonly Window MyWindow;

		public Activity()
		{
			MyWindow = new Window(this);
			Running = this;
		}

		/// <summary>
		/// The activity on screen, which intents for an activity reach.
		/// </summary>
		internal static Activity Running { get; private set; }

		/// <summary>
		/// The intent that started the activity; null when the launcher started it.
		/// </summary>
		public Intent Intent { get; internal set; }

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		internal void DeliverNewIntent(Intent intent)
		{
			OnNewIntent(intent);
		}

		public Window Window
		{
			get { return MyWindow; }
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		/// <summary>
		/// What Android does to start the activity: the launcher's way in to the protected OnCreate.
		/// </summary>
		internal void PerformCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		/// <summary>
		/// The permission dialog: the user grants every permission asked for. The answer comes on a
		/// later frame, on the game thread, never inside this call.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			string[] asked = (string[])permissions.Clone();
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
			{
				Permission[] results = new Permission[asked.Length];
				for (int i = 0; i < asked.Length; i++)
				{
					Device.GrantPermission(asked[i]);
					results[i] = Permission.Granted;
				}
				OnRequestPermissionsResult(requestCode, asked, results);
			});
		}

		/// <summary>
		/// Android asks for a rationale only after the user has once refused; this user never does.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission)
		{
			return false;
		}

		public void AddContentView(View view, ViewGroup.LayoutParams layoutParams)
		{
			((ViewGroup)MyWindow.DecorView).AddView(view, layoutParams);
		}
	}
}
