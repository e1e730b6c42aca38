// Stand-in for Android's Android.Content.PM: the result of a permission check, and the package
// manager that tells which hardware features the device has (from the stand-in Device).
namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	public class PackageManager
	{
		public const string FeatureTouchscreen = "android.hardware.touchscreen";

		internal PackageManager()
		{
		}

		public bool HasSystemFeature(string featureName)
		{
			return Android.App.Device.HasFeature(featureName);
		}
	}
}
