/*
 * Buys gems in the shop with a store plugin that the tests drive: Store sets whether payment is
 * possible and which products are offered. ShopLayout fills the shop scene with a list, an item
 * template and a history, and gives the age-check scene a button with title and info texts. The
 * tests cover a device without payment, a store that goes away before the tap, and a full purchase
 * through the age gate, nonce and receipt check, ending with the history.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Store = jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity;

namespace Game.Tests.Shops
{
	public class GemShopTests : ShopsTest
	{
		void ShopLayout()
		{
			Fill["ShopGem"] = root =>
			{
				var shop = root.GetComponent<ShopGem>();
				var list = new GameObject("List").transform;
				list.SetParent(root.transform, false);
				// The four objects are moved under a new List object.
				foreach (var f in new[] { "itemBase", "stoneInfoObject", "useRuleObject", "tokuteishouObject" }) Get<GameObject>(shop, f).transform.SetParent(list, false);
				Get<GameObject>(shop, "itemBase").AddComponent<ShopItemButton>();
				var history = Get<ShopGemHistory>(shop, "gemHistory");
				Get<GameObject>(history, "baseNode").AddComponent<ShopGemHistoryItem>();
				history.gameObject.SetActive(true);
			};
			Fill["CheckAge"] = root =>
			{
				var clone = Get<GameObject>(root.GetComponent<CheckAge>(), "cloneObject");
				var button = new GameObject("Button");
				button.transform.SetParent(clone.transform, false);
				button.AddComponent<Button>();
				// Gives the clone object a button with Title and Info texts, which the test later
				// matches by text.
				foreach (var n in new[] { "Title", "Info" }) new GameObject(n).AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
			};
		}

		[Fact]
		public void Unpaid_TheShopSaysBuyingIsUnavailable_AndClosesWithoutAnyBillingRequest()
		{
			ShopLayout();
			Open<ShopGem>("ShopGem");
			Press("Purchases are not available on this device.", "OK");
			Until(() => UnityPlayer.Host.Scenes.Contains("unload ShopGem"));
			// No billing command is sent and no bought gems are added.
			Assert.DoesNotContain(Sent, c => c.StartsWith("billing."));
			Assert.Equal(0, Player.StoneBuy);
		}

		[Fact]
		public void StoreGoneBeforeTheTap_OneTapRegistersOnce_ThenSaysTheStoreCannotOpen()
		{
			Store.SetCanMakePayment(true);
			// The price is given in millionths, so 120,000,000 shows as 120 JPY.
			Store.OfferProduct("gem_100", "100 gems", "100 gems", 120_000_000, "JPY");
			ShopLayout();
			Open<ShopGem>("ShopGem");
			var item = Find<ShopItemButton>(b => b.name == "gem_100");
			// Waits until GetPurchases has been sent twice.
			Until(() => Count("billing.GetPurchases") == 2);
			// With the age already on record, the tap goes from the price question straight to the
			// store check, which now fails.
			Player.Age = 20;
			Store.SetCanMakePayment(false);
			Click(item.button);
			Press("Buy 100 gems for 120 JPY?", "Yes");
			Press("Purchases are not available on this device.", "OK");
			Until(() => UnityPlayer.Host.Scenes.Contains("unload ShopGem"));
			// The tap still registered exactly once.
			Assert.Equal(1, Count("billing.Regist"));
		}

		[Fact]
		public void StoreAllowedByTheTest_AgeGateThenNonceAndReceiptCheck_GrantsTheGemsOnce()
		{
			Store.SetCanMakePayment(true);
			Store.OfferProduct("gem_100", "100 gems", "100 gems", 120_000_000, "JPY");
			Store.OfferProduct("gem_550", "550 gems", "550 gems", 600_000_000, "JPY");
			ShopLayout();
			Open<ShopGem>("ShopGem");
			Request("billing.GetPurchases");
			var item = Find<ShopItemButton>(b => b.name == "gem_100");
			Until(() => Sent.Count(c => c == "billing.GetPurchases") == 2);
			Assert.Contains("120 JPY", item.itemPrice.text);
			Click(item.button);
			Press("Buy 100 gems for 120 JPY?", "Yes");
			Request("billing.Regist");
			var age = Find<CheckAge>();
			EngineLoop.Run(3);
			// Picks the button whose texts say 20 or over.
			var adult = age.GetComponentsInChildren<Button>(true).First(b => b.name == "Button" && Texts(b).Contains("20 or over"));
			Click(adult);
			Press("Is 20 or over(no limit) right?", "Yes");
			Request("billing.SetUserAge");
			Assert.Equal(20, Player.Age);
			Request("billing.Complete");
			// Complete adds 100 bought gems.
			Assert.Equal(100, Player.StoneBuy);
			Press("You bought 100 gems.", "OK");
			Assert.Empty(Store.Owned);
			// Regist is sent again after the age is set, then Complete follows, in that order.
			Assert.Equal(new[] { "billing.Regist", "billing.SetUserAge", "billing.Regist", "billing.Complete" }, Sent.Where(c => c == "billing.Regist" || c == "billing.SetUserAge" || c == "billing.Complete"));
			// Every nonce in the player's record is marked used.
			Assert.All(Player.Nonces.Values, n => Assert.True((bool)n["used"]));

			Click(Get<Button>(Object.FindObjectOfType<ShopGem>(), "buyHistory"));
			Request("billing.GetChargeHistory");
			EngineLoop.Run(2);
			// Only rows active in the hierarchy count, which leaves exactly one entry: the +100
			// purchase.
			var rows = Object.FindObjectsOfType<ShopGemHistoryItem>().Where(r => r.gameObject.activeInHierarchy).ToArray();
			Assert.Single(rows);
			Assert.Contains("+100 gems", Texts(rows[0]));
		}
	}
}
