// Stand-in for Android's Android.Content.Context: what the app asks of its environment (package
// manager, resources, its permissions, the notification and alarm services).
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
	public class Context
	{
		private readonly PackageManager MyPackageManager = new PackageManager();
		private readonly Resources MyResources = new Resources();

		public PackageManager PackageManager
		{
			get { return MyPackageManager; }
		}

		public Resources Resources
		{
			get { return MyResources; }
		}

		public const string NotificationService = "notification";
		public const string AlarmService = "alarm";

		public object GetSystemService(string name)
		{
			switch (name)
			{
				case NotificationService:
					return new Android.App.NotificationManager();
				case AlarmService:
					return new Android.App.AlarmManager();
				default:
					return null;
			}
		}

		public Permission CheckSelfPermission(string permission)
		{
			return Android.App.Device.IsPermissionGranted(permission) ? Permission.Granted : Permission.Denied;
		}
	}
}
