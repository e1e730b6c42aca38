using Android.Views;
using Android.Widget;
using Com.Ironsource.Mediationsdk;
using SuperAsqr_Android;

namespace SuperAsqr
{
	public partial class AdManager
	{
		/// <summary>
		/// Puts the banner in a layout over the game view, hidden until SetBannerVisibility shows it.
		/// </summary>
		private void CreateBanner()
		{
			MyBannerLayout = new RelativeLayout(MainActivity.Instance);
			MyBannerLayout.Visibility = ViewStates.Invisible;

			MyBanner = IronSource.CreateBanner(MainActivity.Instance, ISBannerSize.Banner);
			MyBanner.BannerListener = this;
			MyBannerLayout.AddView(MyBanner, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));

			MainActivity.Instance.AddContentView(MyBannerLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			IronSource.LoadBanner(MyBanner);
		}
	}
}
