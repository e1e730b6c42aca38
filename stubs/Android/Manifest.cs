// Stand-in for Android's Android.Manifest: the names of the permissions the game asks for.
namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string GetAccounts = "android.permission.GET_ACCOUNTS";
		}
	}
}
