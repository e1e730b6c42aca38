// Stand-in for AndroidX.Core (AndroidX.Core.Content.ContextCompat, AndroidX.Core.App.ActivityCompat):
// the permission helpers, passed on to the stand-in Context and Activity.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return context.CheckSelfPermission(permission);
		}
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
		{
			return activity.ShouldShowRequestPermissionRationale(permission);
		}

		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			activity.RequestPermissions(permissions, requestCode);
		}
	}
}
