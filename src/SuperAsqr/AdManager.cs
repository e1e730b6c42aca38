/*
 * Wraps the ironSource mediation SDK in one shared instance that shows interstitials, rewarded
 * videos, offerwalls and a banner, and reacts to the SDK's callbacks. Init registers this object
 * as the interstitial, rewarded video and offerwall listener, starts the SDK, preloads an
 * interstitial and queues banner creation on the UI thread. The Show methods start an ad and log
 * an App Center event, and the SDK later calls the listener methods below. Opening callbacks pause
 * the Cocos2D director for interstitials and offerwalls and, outside local play, start a
 * background OnlineManager.UpdateMultiplayer thread; closing callbacks resume the director and
 * clear OnlineManager.UpdateMultiplayerFlag. Rewards travel through General.IsRewarded and
 * General.AdReward, and RewardedAdLocation, set by ShowVideo, picks which scene handler runs after
 * a video closes.
 */
using System;
using System.Threading;
using Cocos2D;
using Com.Ironsource.Mediationsdk;
using Com.Ironsource.Mediationsdk.Config;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using Com.Ironsource.Mediationsdk.Utils;
using Microsoft.AppCenter.Analytics;
using SuperAsqr_Android;
using Xamarin.Essentials;

namespace SuperAsqr
{
	public partial class AdManager: Java.Lang.Object, IInterstitialListener, IRewardedVideoListener, IOfferwallListener, IBannerListener
	{
		/// <summary>
		/// Created once by the static constructor; every caller reaches the same object through
		/// Instance, so listener registration and RewardedAdLocation are shared app-wide.
		/// </summary>
		private static AdManager PAdManager;
		private Android.Widget.RelativeLayout MyBannerLayout;
		private IronSourceBannerLayout MyBanner;
		public static AdManager Instance
		{ get { return PAdManager; } }

		public float Counter { get; set; }
		public int LevelCounter { get; set; }
		public RewardedAdLocations RewardedAdLocation { get; set; }

		static AdManager()
		{
			PAdManager = new AdManager();
		}

		public AdManager()
		{
			// Default location, so a video closed before any ShowVideo call is routed to the
			// shield offer.
			this.RewardedAdLocation = RewardedAdLocations.ShieldOpportunity;
		}

		public void Init()
		{
			ConfigFile.GetConfigFile().SetPluginData("Xamarin", IronSourceUtils.SDKVersion, "11.02.0");

			// Listeners are set before IronSource.Init so that callbacks raised during startup
			// already reach this object.
			IronSource.SetInterstitialListener(this);
			IronSource.SetRewardedVideoListener(this);
			IronSource.SetOfferwallListener(this);

			IronSource.Init(MainActivity.Instance, "YOUR_IRONSOURCE_APP_KEY");
			// Preloads the first interstitial so HasInterstitial can turn true;
			// OnInterstitialAdClosed loads the next one after each showing.
			IronSource.LoadInterstitial();
			// The banner touches Android views, so its creation is posted to the main thread
			// rather than run on the caller's thread.
			MainThread.BeginInvokeOnMainThread(() => CreateBanner());

			ResetCounter();
		}

		public void SetBannerVisibility(bool visible)
		{
			// Runs on the main thread because it changes an Android view; Invisible hides the
			// banner but keeps its layout space.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				MyBannerLayout.Visibility = visible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;

				if (visible)
				{
					// Raises the banner above its sibling views so the game view does not cover
					// it.
					MyBannerLayout.BringToFront();
					Analytics.TrackEvent("Show Banner");
				}
			});
		}

		public bool HasInterstitial
		{ get { return IronSource.IsInterstitialReady; } }

		public bool HasRewardedVideo
		{ get { return IronSource.IsRewardedVideoAvailable; } }

		public bool HasOfferwall
		{ get { return IronSource.IsOfferwallAvailable; } }

		public void ShowInterstitial()
		{
			IronSource.ShowInterstitial();
			Analytics.TrackEvent("Show Interstitial");
		}

		public void ShowVideo(RewardedAdLocations adlocation)
		{
			this.RewardedAdLocation = adlocation;
			// Clears the reward flag before showing, so only an OnRewardedVideoAdRewarded call
			// during this showing can set it true again.
			General.IsRewarded = false;
			General.AdVideoPlayed = true;

			IronSource.ShowRewardedVideo();

			Analytics.TrackEvent("Show RewardedVideo");
		}

		public void ShowOfferwall()
		{
			IronSource.ShowOfferwall();
			Analytics.TrackEvent("Show OfferWall");
		}

		public void ResetCounter()
		{
			this.Counter = 67;
			this.LevelCounter = 0;
		}

		#region IInterstitialListener
		public void OnInterstitialAdClicked()
		{}

		public void OnInterstitialAdClosed()
		{
			// Resume is guarded so a director that OnInterstitialAdOpened did not pause is left
			// alone.
			if (CCDirector.SharedDirector.IsPaused)
				CCDirector.SharedDirector.Resume();			

			if(!GameState.IsLocalPlay())
				OnlineManager.UpdateMultiplayerFlag = false;

			// Loads the next interstitial right away so one is ready for the following level.
			IronSource.LoadInterstitial();

			// After a 0.25 s delay the running GameScene moves on to the next level; in any other
			// scene nothing is scheduled.
			if (CCDirector.SharedDirector.RunningScene is GameScene)
			{
				(CCDirector.SharedDirector.RunningScene as GameScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as GameScene).GotoNextLevel, 0.25f);
			}
		}

		public void OnInterstitialAdLoadFailed(IronSourceError error)
		{}

		public void OnInterstitialAdOpened()
		{
			// Freezes the game while the full-screen ad covers it; OnInterstitialAdClosed resumes
			// it.
			CCDirector.SharedDirector.Pause();

			if (!GameState.IsLocalPlay())
			{
				new Thread(OnlineManager.UpdateMultiplayer).Start();
			}
		}

		public void OnInterstitialAdReady()
		{}

		public void OnInterstitialAdShowFailed(IronSourceError error)
		{}

		public void OnInterstitialAdShowSucceeded()
		{}
	#endregion

	#region IRewardedVideoListener
		public void OnRewardedVideoAdClicked(Placement placement)
		{}

		public void OnRewardedVideoAdClosed()
		{
			// Chooses the follow-up by the location stored in ShowVideo: ShieldOpportunity runs
			// GameScene.MobileRewardShieldOffer and MenuFreeOrbs runs
			// MenuScene.ProcessRewardedVideo, each after 1 s and only if that scene type is
			// running; any other location schedules nothing.
			switch (AdManager.Instance.RewardedAdLocation)
			{
				case RewardedAdLocations.ShieldOpportunity:
				{
					if (CCDirector.SharedDirector.RunningScene is GameScene)
					{
						(CCDirector.SharedDirector.RunningScene as GameScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as GameScene).MobileRewardShieldOffer, 1f);
					}
					break;
				}
				case RewardedAdLocations.MenuFreeOrbs:
				{
					if (CCDirector.SharedDirector.RunningScene is MenuScene)
					{
						(CCDirector.SharedDirector.RunningScene as MenuScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as MenuScene).ProcessRewardedVideo, 1f);
					}
					break;
				}
			}

			// This path resumes the director only if it is paused, since OnRewardedVideoAdOpened
			// does not pause it.
			if (CCDirector.SharedDirector.IsPaused)
				CCDirector.SharedDirector.Resume();

			if (!GameState.IsLocalPlay())
				OnlineManager.UpdateMultiplayerFlag = false;

		}

		public void OnRewardedVideoAdEnded()
		{}

		public void OnRewardedVideoAdOpened()
		{
			if (!GameState.IsLocalPlay())
			{
				new Thread(OnlineManager.UpdateMultiplayer).Start();
			}
		}

		public void OnRewardedVideoAdRewarded(Placement placement)
		{
			General.IsRewarded = true;
			// The amount comes from the placement the SDK rewarded, not from RewardedAdLocation.
			General.AdReward = placement.RewardAmount;
		}

		public void OnRewardedVideoAdShowFailed(IronSourceError error)
		{}

		public void OnRewardedVideoAdStarted()
		{}

		public void OnRewardedVideoAvailabilityChanged(bool available)
		{}
	#endregion

	#region IOfferwallListener
		public void OnGetOfferwallCreditsFailed(IronSourceError error)
		{}

		public bool OnOfferwallAdCredited(int credits, int totalCredits, bool totalCreditsFlag)
		{
			// With totalCreditsFlag set, the SDK reports a running total that replaces the stored
			// orbs; otherwise credits are added. Example: 100 stored, credits 50, flag false gives
			// 150; flag true with totalCredits 300 gives 300.
			if (totalCreditsFlag)
				GameState.OfferWallOrbs = totalCredits;

			if (credits > 0)
			{
				General.IsRewarded = true;
				General.AdReward = credits;

				if (!totalCreditsFlag)
					GameState.OfferWallOrbs += credits;

				// The menu shows the offerwall reward 1 s later, and only when a MenuScene is
				// running.
				if (CCDirector.SharedDirector.RunningScene is MenuScene)
				{
					(CCDirector.SharedDirector.RunningScene as MenuScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as MenuScene).ProcessRewardedOfferWall, 1f);
				}
			}
			return true;
		}

		public void OnOfferwallAvailable(bool isAvailable)
		{}

		public void OnOfferwallClosed()
		{
			if (CCDirector.SharedDirector.IsPaused)
				CCDirector.SharedDirector.Resume();

			if (!GameState.IsLocalPlay())
				OnlineManager.UpdateMultiplayerFlag = false;

			// Asks the SDK for credits earned in the offerwall; they arrive through
			// OnOfferwallAdCredited or OnGetOfferwallCreditsFailed.
			IronSource.GetOfferwallCredits();
		}

		public void OnOfferwallOpened()
		{
			CCDirector.SharedDirector.Pause();

			if (!GameState.IsLocalPlay())
			{
				new Thread(OnlineManager.UpdateMultiplayer).Start();
			}
		}

		public void OnOfferwallShowFailed(IronSourceError error)
		{}
	#endregion

	#region IBannerListener
		public void OnBannerAdClicked()
		{}

		public void OnBannerAdLeftApplication()
		{}

		public void OnBannerAdLoadFailed(IronSourceError error)
		{}

		public void OnBannerAdLoaded()
		{}

		public void OnBannerAdScreenDismissed()
		{}

		public void OnBannerAdScreenPresented()
		{}
	#endregion
	}
}
