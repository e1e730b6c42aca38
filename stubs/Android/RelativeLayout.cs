// Stand-in for Android's Android.Widget.RelativeLayout: the layout that holds the ad banner.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}
	}
}
