/*
 * Tests the game's ads and the shield offer by driving the whole program through the App and
 * LevelTests helpers. Each test starts a level, acts as a player would, and checks visible texts,
 * the hero's power-up, the banner's state and the analytics events recorded. Ad counts are
 * compared with a count taken before the action, not with fixed totals.
 */
using System.Linq;
using Com.Ironsource.Mediationsdk;
using Cocos2D;
using Microsoft.AppCenter.Analytics;
using Xunit;
using static SuperAsqr.Tests.App;
using static SuperAsqr.Tests.LevelTests;

namespace SuperAsqr.Tests
{
	public class AdTests
	{
		/// <summary>
		/// Counts the analytics events with this name recorded so far; callers compare it with an
		/// earlier count.
		/// </summary>
		private static int Tracked(string name)
		{
			return Analytics.TrackedEvents.Count(e => e.Name == name);
		}

		private static bool BannerShown
		{
			get { return IronSource.CurrentBanner.IsShown; }
		}

		/// <summary>
		/// Taps the shield button, waits for a dialog and checks by its caption that the dialog is
		/// the shield offer.
		/// </summary>
		private static void OpenShieldOffer(App app)
		{
			app.TapButton(Sentence(SentenceDefinitions.GetShield), 0.1f);
			app.RunUntil(() => app.Dialog != null);
			Assert.Contains(Sentence(SentenceDefinitions.GetShieldCaption), app.VisibleTexts());
		}

		/// <summary>
		/// Level 24 has lava two cells above the start: with the shield the hero goes on.
		/// </summary>
		private static void AssertShieldTakesTheHit(App app)
		{
			Assert.Equal(PowerUps.ShieldPowerUp, Hero.PowerUp);
			Assert.Null(app.FindButton(Sentence(SentenceDefinitions.GetShield)));
			// Steers up into the lava on level 24 (map 22 rows high). Three seconds later the hero
			// must still be visible and no Ready screen shown, so the level did not restart. The
			// power-up must also have changed from the shield, showing the shield was used.
			TapToStart(app);
			SteerThrough(app, 22, 1, 18);
			app.Run(3f);
			Assert.True(Hero.Visible);
			Assert.False(Shows(app, "Text_Ready_English.png"));
			Assert.NotEqual(PowerUps.ShieldPowerUp, Hero.PowerUp);
		}

		[Fact]
		public void TheShieldOfferWatchesAnAdAndTheHeroStartsShielded()
		{
			using (App app = StartLevel(24))
			{
				OpenShieldOffer(app);
				// With no orbs saved, the offer has no button for spending 100 orbs; the
				// sentence's '#' stands for the amount.
				Assert.Null(app.FindButton(Sentence(SentenceDefinitions.SpendXPowerOrbs).Replace("#", "100")));
				app.TapButton(Sentence(SentenceDefinitions.Back), 0.5f);
				Assert.Equal(PowerUps.NoPowerUp, Hero.PowerUp);

				int videos = Tracked("Show RewardedVideo");
				OpenShieldOffer(app);
				// The button label is the sentence with its line break replaced by a space.
				app.TapButton(Sentence(SentenceDefinitions.WatchAd).Replace("\n", " "), 0.1f);
				app.RunUntil(() => Hero.PowerUp == PowerUps.ShieldPowerUp);
				Assert.Equal(videos + 1, Tracked("Show RewardedVideo"));
				Assert.Equal("24", Analytics.TrackedEvents.Last(e => e.Name == "Shield Opportunity").Properties["LevelNo"]);
				AssertShieldTakesTheHit(app);
			}
		}

		[Fact]
		public void WithHundredOrbsTheShieldCanBeBought()
		{
			// 150 orbs are saved before the level starts; buying the shield spends 100.
			App app = StartLevel(24, () => GameState.PurchasedOrbs = 150);
			OpenShieldOffer(app);
			app.TapButton(Sentence(SentenceDefinitions.SpendXPowerOrbs).Replace("#", "100"), 0.1f);
			app.RunUntil(() => Hero.PowerUp == PowerUps.ShieldPowerUp);
			AssertShieldTakesTheHit(app);

			// After a restart the saved total must be 150 - 100 = 50, so the spend was saved.
			app = app.Restart();
			Assert.Equal(50, GameState.GetTotalOrbCount());
			app.Dispose();
		}

		[Fact]
		public void TheBannerShowsBeforeALevelAndHidesInPlayAndInTheMenu()
		{
			using (App app = StartLevel(1))
			{
				Assert.True(BannerShown);
				Assert.Contains(Analytics.TrackedEvents, e => e.Name == "Show Banner");
				TapPause(app);
				app.TapButton(Sentence(SentenceDefinitions.Exit), 0.5f);
				app.TapButton(Sentence(SentenceDefinitions.Yes));
				Assert.IsType<MenuScene>(app.Scene);
				Assert.False(BannerShown);

				app.OpenMainMenu();
				app.TapButton(Sentence(SentenceDefinitions.Play));
				WaitForReady(app);
				Assert.True(BannerShown);
				TapToStart(app);
				Assert.False(BannerShown);
			}
		}

		/// <summary>
		/// Three levels completed (level 1, retried twice) run the level counter out; with Remove Ads
		/// bought, neither banner nor interstitial shows.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AfterThreeLevelsAnInterstitialPlaysThenTheNextLevel(bool removeAds)
		{
			using (App app = StartLevel(1, () => GameState.RemoveAds = removeAds))
			{
				Assert.Equal(!removeAds, BannerShown);
				int shown = Tracked("Show Interstitial");
				// The first pass completes the level already at Ready; the other two retry it
				// first, three completions in all.
				for (int i = 0; i < 3; i++)
				{
					if (i > 0)
					{
						app.TapButton(Sentence(SentenceDefinitions.Retry), 0.1f);
						WaitForReady(app);
					}
					CompleteLevel1(app);
				}
				// Completing levels alone shows no interstitial; it comes with the tap on Next
				// Level.
				Assert.Equal(shown, Tracked("Show Interstitial"));

				app.TapButton(Sentence(SentenceDefinitions.NextLevel), 0.1f);
				if (!removeAds)
				{
					// With ads, the director is paused while the interstitial plays, and the next
					// Ready screen comes after it.
					app.RunUntil(() => CCDirector.SharedDirector.IsPaused);
				}
				WaitForReady(app);
				Assert.Equal(shown + (removeAds ? 0 : 1), Tracked("Show Interstitial"));
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 2", app.VisibleTexts());
				Assert.Equal(!removeAds, BannerShown);
			}
		}

		/// <summary>
		/// The ad timer counts the time in levels: after a long play, one interstitial, then the level.
		/// </summary>
		[Fact]
		public void AfterALongPlayOneInterstitialPlaysThenTheNextLevel()
		{
			using (App app = StartLevel(1))
			{
				int shown = Tracked("Show Interstitial");
				TapToStart(app);
				// One level played for over 300 game seconds, so only the time in play can bring
				// the interstitial.
				app.Run(300f);
				SteerThrough(app, 12, 4, 2);
				app.RunUntil(() => app.FindButton(Sentence(SentenceDefinitions.NextLevel)) != null);
				app.Run(1f);
				app.TapButton(Sentence(SentenceDefinitions.NextLevel), 0.1f);
				WaitForReady(app);
				Assert.Equal(shown + 1, Tracked("Show Interstitial"));
				Assert.Contains(Sentence(SentenceDefinitions.Level) + " : 2", app.VisibleTexts());
			}
		}
	}
}
