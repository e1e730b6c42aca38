// Stand-in for the IronSource SDK's listener interfaces (Com.Ironsource.Mediationsdk.Sdk): what the ad
// network calls back, as AdManager implements them.
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;

namespace Com.Ironsource.Mediationsdk.Sdk
{
	public interface IInterstitialListener
	{
		void OnInterstitialAdClicked();
		void OnInterstitialAdClosed();
		void OnInterstitialAdLoadFailed(IronSourceError error);
		void OnInterstitialAdOpened();
		void OnInterstitialAdReady();
		void OnInterstitialAdShowFailed(IronSourceError error);
		void OnInterstitialAdShowSucceeded();
	}

	public interface IRewardedVideoListener
	{
		void OnRewardedVideoAdClicked(Placement placement);
		void OnRewardedVideoAdClosed();
		void OnRewardedVideoAdEnded();
		void OnRewardedVideoAdOpened();
		void OnRewardedVideoAdRewarded(Placement placement);
		void OnRewardedVideoAdShowFailed(IronSourceError error);
		void OnRewardedVideoAdStarted();
		void OnRewardedVideoAvailabilityChanged(bool available);
	}

	public interface IOfferwallListener
	{
		void OnGetOfferwallCreditsFailed(IronSourceError error);
		bool OnOfferwallAdCredited(int credits, int totalCredits, bool totalCreditsFlag);
		void OnOfferwallAvailable(bool isAvailable);
		void OnOfferwallClosed();
		void OnOfferwallOpened();
		void OnOfferwallShowFailed(IronSourceError error);
	}

	public interface IBannerListener
	{
		void OnBannerAdClicked();
		void OnBannerAdLeftApplication();
		void OnBannerAdLoadFailed(IronSourceError error);
		void OnBannerAdLoaded();
		void OnBannerAdScreenDismissed();
		void OnBannerAdScreenPresented();
	}
}
