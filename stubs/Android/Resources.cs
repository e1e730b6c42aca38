// Stand-in for Android's Android.Content.Res.Resources and Android.Util.DisplayMetrics: the size of
// the device's display in pixels (from the stand-in Device).
namespace Android.Content.Res
{
	public class Resources
	{
		internal Resources()
		{
		}

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			get { return new Android.Util.DisplayMetrics(Android.App.Device.DisplayWidthPixels, Android.App.Device.DisplayHeightPixels); }
		}
	}
}

namespace Android.Util
{
	public class DisplayMetrics
	{
		internal DisplayMetrics(int widthPixels, int heightPixels)
		{
			WidthPixels = widthPixels;
			HeightPixels = heightPixels;
		}

		public int WidthPixels { get; }

		public int HeightPixels { get; }
	}
}
