// Stand-in for the IronSource ad network SDK (Com.Ironsource.Mediationsdk.IronSource, ISBannerSize,
// IronSourceBannerLayout). After Init an interstitial and a rewarded video are ready. Showing one
// plays a blank ad through the registered listener, one step a frame on the game thread: opened, then
// (the video) rewarded, then closed. The offer wall has no offers: it reports itself unavailable. A
// banner keeps its state (loaded, destroyed, shown through its view tree) and, while shown, is drawn over
// the game as a blank strip of its size.
using System;
using Android.App;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Mediationsdk.Model;
using Com.Ironsource.Mediationsdk.Sdk;
using Xamarin.Essentials;

namespace Com.Ironsource.Mediationsdk
{
	public static class IronSource
	{
		private const int ErrorNoAdsToShow = 509;
		private const int RewardAmount = 1;

		private static bool MyInitialised;
		private static IInterstitialListener MyInterstitialListener;
		private static IRewardedVideoListener MyRewardedVideoListener;
		private static IOfferwallListener MyOfferwallListener;

		public static bool IsInterstitialReady { get; private set; }

		public static bool IsRewardedVideoAvailable { get; private set; }

		public static bool IsOfferwallAvailable
		{
			get { return false; }
		}

		/// <summary>
		/// Not in the SDK: the banner made by the last CreateBanner (null once destroyed), for tests.
		/// </summary>
		public static IronSourceBannerLayout CurrentBanner { get; private set; }

		public static void SetInterstitialListener(IInterstitialListener listener)
		{
			MyInterstitialListener = listener;
		}

		public static void SetRewardedVideoListener(IRewardedVideoListener listener)
		{
			MyRewardedVideoListener = listener;
		}

		public static void SetOfferwallListener(IOfferwallListener listener)
		{
			MyOfferwallListener = listener;
		}

		public static void Init(Activity activity, string appKey)
		{
			MyInitialised = true;
			IsInterstitialReady = true;
			IsRewardedVideoAvailable = true;
			OnLaterFrames(() =>
			{
				MyInterstitialListener?.OnInterstitialAdReady();
				MyRewardedVideoListener?.OnRewardedVideoAvailabilityChanged(true);
				MyOfferwallListener?.OnOfferwallAvailable(false);
			});
		}

		public static void LoadInterstitial()
		{
			if (!MyInitialised)
			{
				OnLaterFrames(() => MyInterstitialListener?.OnInterstitialAdLoadFailed(new IronSourceError(ErrorNoAdsToShow, "Init was not called")));
				return;
			}
			IsInterstitialReady = true;
			OnLaterFrames(() => MyInterstitialListener?.OnInterstitialAdReady());
		}

		public static void ShowInterstitial()
		{
			if (!IsInterstitialReady)
			{
				OnLaterFrames(() => MyInterstitialListener?.OnInterstitialAdShowFailed(new IronSourceError(ErrorNoAdsToShow, "No ads to show")));
				return;
			}
			IsInterstitialReady = false;
			Console.WriteLine("IronSource: showing a blank interstitial");
			OnLaterFrames(
				() =>
				{
					MyInterstitialListener?.OnInterstitialAdOpened();
					MyInterstitialListener?.OnInterstitialAdShowSucceeded();
				},
				() => MyInterstitialListener?.OnInterstitialAdClosed());
		}

		/// <summary>
		/// Another blank video is ready as soon as one has played.
		/// </summary>
		public static void ShowRewardedVideo()
		{
			if (!IsRewardedVideoAvailable)
			{
				OnLaterFrames(() => MyRewardedVideoListener?.OnRewardedVideoAdShowFailed(new IronSourceError(ErrorNoAdsToShow, "No ads to show")));
				return;
			}
			Console.WriteLine("IronSource: showing a blank rewarded video");
			OnLaterFrames(
				() =>
				{
					MyRewardedVideoListener?.OnRewardedVideoAdOpened();
					MyRewardedVideoListener?.OnRewardedVideoAdStarted();
				},
				() =>
				{
					MyRewardedVideoListener?.OnRewardedVideoAdEnded();
					MyRewardedVideoListener?.OnRewardedVideoAdRewarded(new Placement(RewardAmount));
				},
				() => MyRewardedVideoListener?.OnRewardedVideoAdClosed());
		}

		public static void ShowOfferwall()
		{
			OnLaterFrames(() => MyOfferwallListener?.OnOfferwallShowFailed(new IronSourceError(ErrorNoAdsToShow, "Offerwall is not available")));
		}

		public static void GetOfferwallCredits()
		{
			OnLaterFrames(() => MyOfferwallListener?.OnGetOfferwallCreditsFailed(new IronSourceError(ErrorNoAdsToShow, "Offerwall is not available")));
		}

		public static IronSourceBannerLayout CreateBanner(Activity activity, ISBannerSize size)
		{
			CurrentBanner = new IronSourceBannerLayout(activity, size);
			Cocos2D.CCApplication.s_pSharedApplication?.Game.Components.Add(new BannerPlaceholder(Cocos2D.CCApplication.s_pSharedApplication.Game, CurrentBanner));
			return CurrentBanner;
		}

		public static void LoadBanner(IronSourceBannerLayout banner)
		{
			if (!MyInitialised || banner.IsDestroyed)
			{
				OnLaterFrames(() => banner.BannerListener?.OnBannerAdLoadFailed(new IronSourceError(ErrorNoAdsToShow, "No ads to show")));
				return;
			}
			OnLaterFrames(() =>
			{
				banner.IsLoaded = true;
				banner.BannerListener?.OnBannerAdLoaded();
			});
		}

		public static void DestroyBanner(IronSourceBannerLayout banner)
		{
			banner.IsDestroyed = true;
			if (CurrentBanner == banner)
			{
				CurrentBanner = null;
			}
		}

		/// <summary>
		/// Runs each step on the game thread, one frame after the other.
		/// </summary>
		private static void OnLaterFrames(params Action[] steps)
		{
			RunStep(steps, 0);
		}

		private static void RunStep(Action[] steps, int index)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				steps[index]();
				if (index + 1 < steps.Length)
				{
					RunStep(steps, index + 1);
				}
			});
		}
	}

	public sealed class ISBannerSize
	{
		public static readonly ISBannerSize Banner = new ISBannerSize(320, 50);
		public static readonly ISBannerSize Large = new ISBannerSize(320, 90);
		public static readonly ISBannerSize Rectangle = new ISBannerSize(300, 250);
		public static readonly ISBannerSize Smart = new ISBannerSize(320, 50);

		private ISBannerSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }
	}

	public class IronSourceBannerLayout : Android.Views.ViewGroup
	{
		internal IronSourceBannerLayout(Activity activity, ISBannerSize size) : base(activity)
		{
			Size = size;
		}

		public ISBannerSize Size { get; }

		public IBannerListener BannerListener { get; set; }

		public bool IsLoaded { get; internal set; }

		public bool IsDestroyed { get; internal set; }

		/// <summary>
		/// On screen: loaded, not destroyed, visible with all its parents, and in the activity's window.
		/// </summary>
		public override bool IsShown
		{
			get { return IsLoaded && !IsDestroyed && base.IsShown; }
		}
	}

	/// <summary>
	/// Draws the banner over the game while it is shown: a blank strip of the banner's size (dp at the display's density,
	/// display pixels scaled to the window) where the game's layout puts it. The banner hangs full width in a layout
	/// that fills the window, with no rule or gravity, so at the top; the ad is centred in its width.
	/// </summary>
	internal sealed class BannerPlaceholder : DrawableGameComponent
	{
		private readonly IronSourceBannerLayout MyBanner;
		private SpriteBatch MyBatch;
		private Texture2D MyPixel;

		public BannerPlaceholder(Game game, IronSourceBannerLayout banner) : base(game)
		{
			MyBanner = banner;
			DrawOrder = 1;
		}

		protected override void LoadContent()
		{
			MyBatch = new SpriteBatch(GraphicsDevice);
			MyPixel = new Texture2D(GraphicsDevice, 1, 1);
			MyPixel.SetData(new[] { Color.White });
		}

		public override void Draw(GameTime gameTime)
		{
			if (!MyBanner.IsShown)
			{
				return;
			}
			Android.Util.DisplayMetrics metrics = MyBanner.Context.Resources.DisplayMetrics;
			int windowWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
			float scale = metrics.Density * windowWidth / metrics.WidthPixels;
			int width = (int)(MyBanner.Size.Width * scale), height = (int)(MyBanner.Size.Height * scale);
			MyBatch.Begin();
			MyBatch.Draw(MyPixel, new Rectangle((windowWidth - width) / 2, 0, width, height), Color.DimGray);
			MyBatch.End();
		}
	}
}
