// Stand-in for the Java billing activity jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity: answers unpaid (no payment, no products) unless a test offers products and allows payment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace jp.garvetra.android.common.iab
{
	public class IabResult
	{
		public const int Ok = 0, BillingUnavailable = 3, ItemUnavailable = 4, ItemAlreadyOwned = 7, ItemNotOwned = 8;
		public int mResponse;
		public string mMessage;

		public IabResult(int response, string message) { mResponse = response; mMessage = message; }

		public bool isSuccess() { return mResponse == Ok; }

		public bool isFailure() { return !isSuccess(); }
	}

	public class SkuDetails
	{
		public string mItemType = "inapp", mSku, mType = "inapp", mPrice, mTitle, mDescription, mJson, mPriceCurrencyCode;
		public long mPriceAmountMicros;
	}

	public class Purchase
	{
		public string mItemType = "inapp", mOrderId, mPackageName, mSku, mDeveloperPayload, mToken, mOriginalJson, mSignature = "";
		public long mPurchaseTime;
		public int mPurchaseState;
	}

	public class GarvetraIabUnityPlayerActivity : global::android.app.Activity
	{
		static readonly Dictionary<string, SkuDetails> products = new Dictionary<string, SkuDetails>();
		static readonly List<Purchase> owned = new List<Purchase>();
		static bool paymentAllowed;
		static int orders;

		public static IReadOnlyList<Purchase> Owned { get { return owned; } }
		public string PublicKey { get; private set; }
		public bool Debuggable { get; private set; }

		public static void SetCanMakePayment(bool allowed) { paymentAllowed = allowed; }

		public static void OfferProduct(string sku, string title, string description, long priceAmountMicros, string currencyCode)
		{
			string price = (priceAmountMicros / 1000000.0).ToString("0.##", CultureInfo.InvariantCulture) + " " + currencyCode;
			products[sku] = new SkuDetails
			{
				mSku = sku, mTitle = title, mDescription = description, mPrice = price, mPriceAmountMicros = priceAmountMicros, mPriceCurrencyCode = currencyCode,
				mJson = Json("productId", sku, "type", "inapp", "price", price, "price_amount_micros", priceAmountMicros, "price_currency_code", currencyCode, "title", title, "description", description),
			};
		}

		public static void ClearProducts() { products.Clear(); owned.Clear(); }

		public void initializeIAB(string base64EncodedPublicKey, bool debuggable) { PublicKey = base64EncodedPublicKey; Debuggable = debuggable; }

		public bool canMakePayment() { return paymentAllowed; }

		public void getItemDetail(string sku, object listener) { getItemDetails(new[] { sku }, listener); }

		public void getItemDetails(string[] skus, object listener)
		{
			var list = new java.util.ArrayList();
			list.AddRange((skus ?? new string[0]).Where(products.ContainsKey).Select(s => (object)products[s]));
			Answer(listener, "onGetItemDetailsFinished", new IabResult(IabResult.Ok, "OK"), list);
		}

		public void getInventory(object listener)
		{
			var list = new java.util.ArrayList();
			list.AddRange(owned);
			Answer(listener, "onGetInventoryFinished", new IabResult(IabResult.Ok, "OK"), list);
		}

		public void buyItem(string sku, object listener, string developerPayload)
		{
			IabResult r;
			Purchase p = null;
			if (!paymentAllowed) r = new IabResult(IabResult.BillingUnavailable, "Billing unavailable");
			else if (sku == null || !products.ContainsKey(sku)) r = new IabResult(IabResult.ItemUnavailable, "Item unavailable");
			else if (owned.Any(x => x.mSku == sku)) r = new IabResult(IabResult.ItemAlreadyOwned, "Item already owned");
			else
			{
				var id = Type.GetType("UnityEngine.Application, UnityEngine")?.GetProperty("identifier")?.GetValue(null) as string;
				p = new Purchase { mOrderId = "TEST." + (++orders), mPackageName = id, mSku = sku, mDeveloperPayload = developerPayload, mToken = Guid.NewGuid().ToString("N"), mPurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
				p.mOriginalJson = Json("orderId", p.mOrderId, "packageName", p.mPackageName, "productId", sku, "purchaseTime", p.mPurchaseTime, "purchaseState", p.mPurchaseState, "developerPayload", developerPayload, "purchaseToken", p.mToken);
				owned.Add(p);
				r = new IabResult(IabResult.Ok, "OK");
			}
			Answer(listener, "onBuyFinished", r, p);
		}

		public void consumeItem(Purchase purchase, object listener)
		{
			bool had = purchase != null && owned.Remove(purchase);
			Answer(listener, "onConsumeFinished", had ? new IabResult(IabResult.Ok, "OK") : new IabResult(IabResult.ItemNotOwned, "Item not owned"), purchase);
		}

		static void Answer(object listener, string method, params object[] args)
		{
			listener?.GetType().GetMethod("Invoke", new[] { typeof(string), typeof(object[]) })?.Invoke(listener, new object[] { method, args });
		}

		static string Json(params object[] kv)
		{
			var sb = new StringBuilder("{");
			for (int i = 0; i < kv.Length; i += 2)
			{
				if (i > 0) sb.Append(',');
				Str(sb, (string)kv[i]);
				sb.Append(':');
				if (kv[i + 1] is string s) Str(sb, s);
				else if (kv[i + 1] == null) sb.Append("null");
				else sb.Append(Convert.ToString(kv[i + 1], CultureInfo.InvariantCulture));
			}
			return sb.Append('}').ToString();
		}

		static void Str(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			sb.Append('"');
		}
	}
}
