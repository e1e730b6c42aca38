// Stand-in for Plugin.InAppBilling (Google Play billing): connects, lists a product for each id asked
// for, holds no purchases, and answers every purchase unpaid (no purchase comes back). Only a test's own
// call to GrantNextPurchase makes the store grant the next purchase of a product, which is then held
// until it is consumed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
	public enum ItemType
	{
		InAppPurchase
	}

	public enum PurchaseState
	{
		Purchased
	}

	public class InAppBillingProduct
	{
		public string ProductId { get; set; }

		public string Name { get; set; }

		public string LocalizedPrice { get; set; }
	}

	public class InAppBillingPurchase
	{
		public string ProductId { get; set; }

		public string PurchaseToken { get; set; }

		public PurchaseState State { get; set; }
	}

	public static class CrossInAppBilling
	{
		private static readonly InAppBillingImplementation MyCurrent = new InAppBillingImplementation();

		public static InAppBillingImplementation Current
		{
			get { return MyCurrent; }
		}
	}

	public class InAppBillingImplementation
	{
		private readonly object MyLock = new object();
		private readonly List<string> MyGrants = new List<string>();
		private readonly List<InAppBillingPurchase> MyHeldPurchases = new List<InAppBillingPurchase>();

		public Task<bool> ConnectAsync()
		{
			return Task.FromResult(true);
		}

		public Task DisconnectAsync()
		{
			return Task.CompletedTask;
		}

		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
		{
			IEnumerable<InAppBillingProduct> products = productIds
				.Select(id => new InAppBillingProduct { ProductId = id, Name = id, LocalizedPrice = "0.99 USD" })
				.ToArray();
			return Task.FromResult(products);
		}

		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
		{
			lock (MyLock)
			{
				return Task.FromResult<IEnumerable<InAppBillingPurchase>>(MyHeldPurchases.ToArray());
			}
		}

		/// <summary>
		/// Null (nothing paid) unless a test granted this product.
		/// </summary>
		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
		{
			lock (MyLock)
			{
				if (!MyGrants.Remove(productId))
				{
					// What the store's own purchase sheet tells the user.
					Console.WriteLine("Google Play billing: " + productId + " was not paid.");
					return Task.FromResult<InAppBillingPurchase>(null);
				}
				InAppBillingPurchase purchase = new InAppBillingPurchase
				{
					ProductId = productId,
					PurchaseToken = Guid.NewGuid().ToString("N"),
					State = PurchaseState.Purchased
				};
				MyHeldPurchases.Add(purchase);
				return Task.FromResult(purchase);
			}
		}

		public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
		{
			lock (MyLock)
			{
				int removed = MyHeldPurchases.RemoveAll(purchase => purchase.ProductId == productId && purchase.PurchaseToken == purchaseToken);
				return Task.FromResult(removed > 0);
			}
		}

		/// <summary>
		/// For tests only (nothing in the program calls it): the next purchase of this product is paid.
		/// </summary>
		public void GrantNextPurchase(string productId)
		{
			lock (MyLock)
			{
				MyGrants.Add(productId);
			}
		}
	}
}
