/*
 * Drives the game through the App harness to test the store. Each test opens the store, taps
 * buttons by their localized sentence text and answers the dialogs that follow. It then checks the
 * orb count, purchased item ids, the chosen decal and RemoveAds in GameState. Billing goes through
 * CrossInAppBilling.Current: a pack is credited only after GrantNextPurchase named its product,
 * and otherwise the store must come back usable with nothing changed. Restart is used to show that
 * the results survive a relaunch.
 */
using System.Linq;
using Cocos2D;
using Plugin.InAppBilling;
using Xunit;
using static SuperAsqr.Tests.App;

namespace SuperAsqr.Tests
{
	public class StoreTests
	{
		/// <summary>
		/// The program with the given orbs bought before, in its store's category.
		/// </summary>
		private static App OpenStore(int purchasedOrbs, SentenceDefinitions category)
		{
			// The orbs are saved and the app restarted, so the store reads them back from saved
			// settings as a fresh launch would.
			App app = App.Start();
			GameState.PurchasedOrbs = purchasedOrbs;
			GameState.SaveSettings();
			app = app.Restart();
			app.OpenMainMenu();
			app.TapButton(Sentence(SentenceDefinitions.Store));
			app.TapButton(Sentence(category));
			return app;
		}

		private static void AnswerDialog(App app, SentenceDefinitions caption, SentenceDefinitions button)
		{
			// Waits for the dialog and checks its caption before answering. It then waits for the
			// dialog to close and runs 0.2 s more so frames settle before the caller asserts.
			app.RunUntil(() => app.Dialog != null);
			Assert.Contains(Sentence(caption), app.VisibleTexts());
			app.TapButton(Sentence(button), 0.1f);
			app.RunUntil(() => app.Dialog == null);
			app.Run(0.2f);
		}

		/// <summary>
		/// The store is usable: no "Processing" overlay, and its buttons answer.
		/// </summary>
		private static void AssertStoreUsable(App app)
		{
			// The overlay text is the Processing sentence plus "...", the same string
			// IAPManagerBusy looks for.
			Assert.DoesNotContain(Sentence(SentenceDefinitions.Processing) + "...", app.VisibleTexts());
			// Every visible menu item must be enabled. An empty set passes.
			Assert.All(App.Nodes(app.Scene).OfType<AsqrMenuItem>().Where(App.IsVisible), item => Assert.True(item.Enabled));
		}

		[Fact]
		public void DecalsAreBrowsedBoughtWithEnoughOrbsAndSelectedAndStaySo()
		{
			// 1200 orbs pay for Skull 1 at 1000 and leave 200, which is too few for Skull 2.
			App app = OpenStore(1200, SentenceDefinitions.Decals);
			Assert.Contains("None", app.VisibleTexts());
			// The list starts at "None", so there is no "<" yet. Two steps right and one back
			// leave the second entry, Skull 1, on screen.
			Assert.Null(app.FindButton("<"));
			app.TapButton(">", 0.3f);
			app.TapButton(">", 0.3f);
			app.TapButton("<", 0.3f);
			Assert.Contains("Skull 1", app.VisibleTexts());
			Assert.Contains("1000 Orbs", app.VisibleTexts());

			app.TapButton(Sentence(SentenceDefinitions.Buy), 0.1f);
			AnswerDialog(app, SentenceDefinitions.PurchaseConfirmationCaption, SentenceDefinitions.No);
			// Answering No keeps all 1200 orbs.
			Assert.Equal(1200, GameState.GetTotalOrbCount());

			app.TapButton(Sentence(SentenceDefinitions.Buy), 0.1f);
			AnswerDialog(app, SentenceDefinitions.PurchaseConfirmationCaption, SentenceDefinitions.Yes);
			// The purchase completes over several frames, so the test polls until 1200 - 1000 =
			// 200 remain.
			app.RunUntil(() => GameState.GetTotalOrbCount() == 200);
			Assert.Contains("S_1", GameState.PurchasedStoreItemIds);

			app.TapButton(Sentence(SentenceDefinitions.Select), 0.3f);
			Assert.Equal("S_1", GameState.CurrentDecalId);

			// Skull 2 costs as much again: too few orbs now.
			app.TapButton(">", 0.3f);
			app.TapButton(Sentence(SentenceDefinitions.Buy), 0.1f);
			AnswerDialog(app, SentenceDefinitions.NotEnoughPowerOrbsCaption, SentenceDefinitions.Ok);
			Assert.DoesNotContain("S_2", GameState.PurchasedStoreItemIds);
			Assert.Equal(200, GameState.GetTotalOrbCount());

			// After a relaunch, the purchase, the selection and the remaining orbs are read back
			// from saved settings.
			app = app.Restart();
			Assert.Equal("S_1", GameState.CurrentDecalId);
			Assert.Contains("S_1", GameState.PurchasedStoreItemIds);
			Assert.Equal(200, GameState.GetTotalOrbCount());
			app.Dispose();
		}

		[Fact]
		public void PowerOrbsFromAnAdNoOfferWallAndAnUnpaidPack()
		{
			using (App app = OpenStore(0, SentenceDefinitions.PowerOrbs))
			{
				app.TapButton(Sentence(SentenceDefinitions.WatchAd), 0.1f);
				app.RunUntil(() => GameState.GetTotalOrbCount() > 0);
				// A watched ad must credit between 4 and 7 orbs and record the "Show
				// RewardedVideo" analytics event.
				Assert.InRange(GameState.GetTotalOrbCount(), 4, 7);
				Assert.True(General.IsRewarded);
				Assert.Contains("Show RewardedVideo", Microsoft.AppCenter.Analytics.Analytics.TrackedEvents.Select(e => e.Name));
				int orbs = GameState.GetTotalOrbCount();

				app.TapButton(">", 0.3f);
				app.TapButton(Sentence(SentenceDefinitions.OffersList), 0.1f);
				AnswerDialog(app, SentenceDefinitions.NoOffersAvailableCaption, SentenceDefinitions.Ok);

				app.TapButton(">", 0.3f);
				Assert.Contains("1000 Orbs", app.VisibleTexts());
				// No purchase was granted, so the pack stays unpaid and the orb count must not
				// change.
				app.TapButton(Sentence(SentenceDefinitions.Buy), 0.1f);
				app.RunUntil(() => !IAPManagerBusy(app));
				Assert.Equal(orbs, GameState.GetTotalOrbCount());
				AssertStoreUsable(app);
			}
		}

		/// <summary>
		/// True while the Processing overlay is shown. Purchase tests wait for it to clear before
		/// asserting.
		/// </summary>
		private static bool IAPManagerBusy(App app)
		{
			return app.VisibleTexts().Contains(Sentence(SentenceDefinitions.Processing) + "...");
		}

		[Fact]
		public void RemoveAdsUnpaidAndRestoreWithNothingToRestoreLeaveTheStoreUsable()
		{
			using (App app = App.Start())
			{
				app.OpenMainMenu();
				app.TapButton(Sentence(SentenceDefinitions.Store));

				app.TapButton(Sentence(SentenceDefinitions.RemoveAds), 0.1f);
				app.RunUntil(() => !IAPManagerBusy(app));
				Assert.False(GameState.RemoveAds);
				Assert.NotNull(app.FindButton(Sentence(SentenceDefinitions.RemoveAds)));
				AssertStoreUsable(app);

				app.TapButton(Sentence(SentenceDefinitions.RestorePurchases), 0.1f);
				AnswerDialog(app, SentenceDefinitions.PurchasesRestoredCaption, SentenceDefinitions.Ok);
				Assert.False(GameState.RemoveAds);
				Assert.Equal(0, GameState.GetTotalOrbCount());
				AssertStoreUsable(app);
			}
		}

		[Fact]
		public void GrantedPurchasesAreCreditedAndKept()
		{
			App app = OpenStore(0, SentenceDefinitions.PowerOrbs);
			app.TapButton(">", 0.3f);
			app.TapButton(">", 0.3f);
			// The grant must come before the Buy tap. Two steps right reach the 1000-orb pack.
			CrossInAppBilling.Current.GrantNextPurchase("iap_sasqr_orbs1000");
			app.TapButton(Sentence(SentenceDefinitions.Buy), 0.1f);
			app.RunUntil(() => !IAPManagerBusy(app));
			Assert.Equal(1000, GameState.GetTotalOrbCount());

			app.TapButton(Sentence(SentenceDefinitions.Back));
			CrossInAppBilling.Current.GrantNextPurchase("iap_sasqr_removeads");
			app.TapButton(Sentence(SentenceDefinitions.RemoveAds), 0.1f);
			app.RunUntil(() => !IAPManagerBusy(app));
			Assert.True(GameState.RemoveAds);
			// Once ads are removed, the RemoveAds button is no longer offered.
			Assert.Null(app.FindButton(Sentence(SentenceDefinitions.RemoveAds)));

			app = app.Restart();
			Assert.True(GameState.RemoveAds);
			Assert.Equal(1000, GameState.GetTotalOrbCount());
			app.Dispose();
		}
	}
}
