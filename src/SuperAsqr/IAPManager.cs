/*
 * Handles in-app purchases through Plugin.InAppBilling from one shared instance. Each public
 * operation runs on a thread-pool task that connects to the billing service, does its work and
 * disconnects in a finally block, so the methods return before any result exists. Init loads
 * product details and earlier purchases into Products and PreviousPurchases; PurchaseProduct
 * records the requested id and whether the purchase succeeded, consumes it, then tells a running
 * MenuScene through ProcessInAppPurchaseResult. RestorePurchases optionally reloads earlier
 * purchases and turns matching product ids into GameState flags, saving settings only when a flag
 * changes.
 */
using System;
using Plugin.InAppBilling;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cocos2D;

namespace SuperAsqr
{
	public class IAPManager
	{
		/// <summary>
		/// The ids whose store details Init asks for; Products holds only those the store returns.
		/// </summary>
		private readonly string[] MyIAPIds = new string[] 
		{"iap_sasqr_removeads","iap_sasqr_orbs1000","iap_sasqr_orbs3500","iap_sasqr_orbs6000","iap_sasqr_orbs13500","iap_sasqr_orbs30000"};

		private List<InAppBillingProduct> PProducts;
		public List<InAppBillingProduct> Products
		{ get { return this.PProducts; } }

		private bool PPurchased;
		public bool Purchased
		{ get { return this.PPurchased; } }

		private string PProductId = string.Empty;
		public string ProductId
		{ get { return this.PProductId; } }

		private static IAPManager PIAPManager;
		public static IAPManager Instance
		{ get { return PIAPManager; } }

		private List<InAppBillingPurchase> PPreviousPurchases;
		public List<InAppBillingPurchase> PreviousPurchases
		{ get { return PPreviousPurchases; } }

		static IAPManager()
		{
			PIAPManager = new IAPManager();
		}

		public IAPManager()
		{
			this.PProducts = new List<InAppBillingProduct>();
			this.PPreviousPurchases = new List<InAppBillingPurchase>();
		}

		public void Init()
		{
			Task.Run(async () =>
			{
				// Lists are cleared first so that calling Init again replaces their contents
				// instead of appending duplicates.
				this.PProducts.Clear();
				this.PPreviousPurchases.Clear();

				var billing = CrossInAppBilling.Current;

				try
				{
					var connected = await billing.ConnectAsync();
					// When the connection fails both lists stay empty and no error is reported.
					if (connected)
					{
						var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, this.MyIAPIds);
						this.PProducts.AddRange(items);

						var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
						this.PPreviousPurchases.AddRange(purchases);
					}
				}
				finally
				{
					// Disconnect runs even if a billing call throws; the exception is not caught
					// here and ends the task after this step.
					await billing.DisconnectAsync();
				}
			});
		}

		public void PurchaseProduct(string productId)
		{
			Task.Run(async () =>
			{
				// Reset before connecting, so a failed or cancelled attempt leaves Purchased false
				// with ProductId naming the attempted product.
				this.PPurchased = false;
				this.PProductId = productId;

				var billing = CrossInAppBilling.Current;

				try
				{
					var connected = await billing.ConnectAsync();
					if (connected)
					{
						var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);

						if (purchase != null)
						{
							if (purchase.State == PurchaseState.Purchased)
								PPurchased = true;
						}

						if (purchase != null)
						{
							if (purchase.State == PurchaseState.Purchased)
							{
								// Consuming the purchase lets the same product be bought again.
								var consume = await billing.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
							}
						}
					}
				}
				finally
				{
					await billing.DisconnectAsync();

					// Scheduled in finally, so the menu is told even when connecting fails or a
					// call throws; a delay of 0 runs it on the scheduler's next tick.
					if (CCDirector.SharedDirector.RunningScene is MenuScene)
					{
						(CCDirector.SharedDirector.RunningScene as MenuScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as MenuScene).ProcessInAppPurchaseResult, 0f);
					}
				}
			});
		}

		public void RestorePurchases(bool refresh)
		{
			// Without refresh, only the purchases cached by the last Init or refresh are applied,
			// with no store call.
			if (refresh)
			{
				Task.Run(async () =>
				{
					PPreviousPurchases.Clear();

					var billing = CrossInAppBilling.Current;

					try
					{
						var connected = await billing.ConnectAsync();
						if (connected)
						{
							var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
							this.PPreviousPurchases.AddRange(purchases);
						}
					}
					finally
					{
						await billing.DisconnectAsync();
					}

					// Runs after the refreshed list is loaded and the connection closed, then
					// notifies the menu through ProcessInAppRestore.
					ProcessPreviousPurchasesList();

					if (CCDirector.SharedDirector.RunningScene is MenuScene)
					{
						(CCDirector.SharedDirector.RunningScene as MenuScene).ScheduleOnce((CCDirector.SharedDirector.RunningScene as MenuScene).ProcessInAppRestore, 0f);
					}
				});
			}
			else
			{
				ProcessPreviousPurchasesList();
			}
		}

		private void ProcessPreviousPurchasesList()
		{
			// Set only when a flag actually changes, so settings are saved at most once per call
			// and not at all when nothing new is found.
			bool MyRefresh = false;

			foreach (var MyPurchase in PPreviousPurchases)
			{
				if (!GameState.RemoveAds && MyPurchase.ProductId == "iap_ssqr_removeads")
				{
					GameState.RemoveAds = true;
					MyRefresh = true;
				}

				else if (!GameState.PreOrdered && MyPurchase.ProductId == "iap_ssqr_poelife")
				{
					GameState.PreOrdered = true;
					MyRefresh = true;
				}
			}

			if (MyRefresh)
			{
				GameState.SaveSettings();
			}
		}
	}
}
