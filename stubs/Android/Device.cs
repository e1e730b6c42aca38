// Stand-in for the phone itself: which of the two stand-in devices this run plays (the phone, or the
// TV box with two game pads, or one, and no touch screen), its display, its features, and the
// permissions the user has granted to the app (none at start), and its clock.
using System;
using System.Collections.Generic;

namespace Android.App
{
	public enum DeviceKind
	{
		/// <summary>
		/// A touch screen (the left mouse button is the finger), no game pad.
		/// </summary>
		Phone,

		/// <summary>
		/// No touch screen; two game pads played from the keyboard.
		/// </summary>
		TvBox
	}

	public static class Device
	{
		public const int DisplayWidthPixels = 720;
		public const int DisplayHeightPixels = 1280;

		/// <summary>
		/// Pixels per dp: xhdpi (320 dpi), as on a 720 x 1280 phone.
		/// </summary>
		public const float DisplayDensity = 2;

		private const string FeatureLeanback = "android.software.leanback";

		private static HashSet<string> MyGrantedPermissions = new HashSet<string>();

		public static DeviceKind Kind { get; set; } = DeviceKind.Phone;

		/// <summary>
		/// How many of the TV box's two keyboard game pads are connected (1 or 2).
		/// </summary>
		public static int GamePadCount { get; set; } = 2;

		private static TimeSpan MyClockOffset;

		/// <summary>
		/// The device's clock, which alarms follow.
		/// </summary>
		internal static DateTimeOffset Now
		{
			get { return DateTimeOffset.Now + MyClockOffset; }
		}

		/// <summary>
		/// Time passes (the user's F5, or a test): the alarms due by then go off.
		/// </summary>
		internal static void AdvanceClock(TimeSpan time)
		{
			MyClockOffset += time;
			AlarmManager.GoOff();
		}

		internal static bool HasFeature(string featureName)
		{
			switch (featureName)
			{
				case Android.Content.PM.PackageManager.FeatureTouchscreen:
					return Kind == DeviceKind.Phone;
				case FeatureLeanback:
					return Kind == DeviceKind.TvBox;
				default:
					return false;
			}
		}

		internal static bool IsPermissionGranted(string permission)
		{
			lock (MyGrantedPermissions)
			{
				return MyGrantedPermissions.Contains(permission);
			}
		}

		internal static void GrantPermission(string permission)
		{
			lock (MyGrantedPermissions)
			{
				MyGrantedPermissions.Add(permission);
			}
		}
	}
}
