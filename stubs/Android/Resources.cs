// Stand-in for Android's Android.Content.Res.Resources and Android.Util.DisplayMetrics: the size of
// the device's display in pixels and its density (from the stand-in Device).
namespace Android.Content.Res
{
	public class Resources
	{
		internal Resources()
		{
		}

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			get { return new Android.Util.DisplayMetrics(Android.App.Device.DisplayWidthPixels, Android.App.Device.DisplayHeightPixels, Android.App.Device.DisplayDensity); }
		}
	}
}

namespace Android.Util
{
	public class DisplayMetrics
	{
		internal DisplayMetrics(int widthPixels, int heightPixels, float density)
		{
			WidthPixels = widthPixels;
			HeightPixels = heightPixels;
			Density = density;
		}

		public int WidthPixels { get; }

		public int HeightPixels { get; }

		/// <summary>
		/// Pixels per dp.
		/// </summary>
		public float Density { get; }
	}
}
