// Stand-in for Android's Android.OS.Bundle: the saved state handed to Activity.OnCreate. The launcher
// starts the activity fresh, so it hands none.
namespace Android.OS
{
	public sealed class Bundle
	{
	}
}
