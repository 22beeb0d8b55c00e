/*
 * Exchanges goods for magica in the shop against the test server. OpenShop sets the player's
 * magica, syncs user data, opens the scene and returns the node whose param has the given id. The
 * tests then buy an item in a chosen quantity, buy non-item goods after a yes/no question, and try
 * a purchase with too little magica.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class ExchangeShopTests : ShopsTest
	{
		ShopChangeNode OpenShop(long magica, uint itemId)
		{
			Player.Magica = magica;
			Send(f => GameRequest.User.GetUserData(f, null, null));
			SceneActive("ShopChange", "m_transformNodeRoot");
			Open<ShopChange>("ShopChange");
			Request("shop.MerchandiseList");
			// The null-conditional skips nodes that have no param yet.
			return Find<ShopChangeNode>(n => Get<ShopChangeBase.ExchangeParam>(n, "m_param")?.id == itemId);
		}

		[Fact]
		public void ItemBoughtInAChosenQuantity_IsPaidInMagica_AndTheListRefreshes()
		{
			var ticket = OpenShop(1000, 10000);
			Click(Get<Button>(ticket, "m_button"));
			var number = Find<DialogNumberPrefab>();
			Click(Get<Button>(number, "plusButton"));
			Assert.Equal("2", Get<TMPro.TextMeshProUGUI>(number, "countText").text);
			Click(Get<Button>(number, "okButton"));
			Request("shop.Purchase");
			// Two at 100 each take 1,000 magica down to 800, in both the player record and the
			// client cache.
			Assert.Equal(800, Player.Magica);
			Assert.Equal(2L, Player.Items.Single(i => (long)i["item_id"] == 10000)["num"]);
			Assert.Equal(800u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			// A purchase sends the merchandise list again, and the refreshed node shows 3 left.
			Until(() => Sent.Count(c => c == "shop.MerchandiseList") == 2);
			EngineLoop.Run(3);
			Assert.Equal(3, Get<ShopChangeBase.ExchangeParam>(Find<ShopChangeNode>(n => Get<ShopChangeBase.ExchangeParam>(n, "m_param")?.id == 10000), "m_param").remainCount);
		}

		[Fact]
		public void NonItemGoods_AskYesNo_AndASoldOutOneCannotBeTapped()
		{
			var gems = OpenShop(600, 1);
			Click(Get<Button>(gems, "m_button"));
			Press("Exchange for this?", "Yes");
			Request("shop.Purchase");
			// Id 1 costs 500 magica and gives 10 gems, so 600 becomes 100.
			Assert.Equal((100, 10), (Player.Magica, Player.StoneFree));
			Until(() => Sent.Count(c => c == "shop.MerchandiseList") == 2);
			EngineLoop.Run(3);
			var soldOut = Find<ShopChangeNode>(n => Get<ShopChangeBase.ExchangeParam>(n, "m_param")?.id == 1);
			Assert.False(Get<Button>(soldOut, "m_button").interactable);
		}

		[Fact]
		public void TooLittleMagica_LeavesTheButtonWithoutAnAction()
		{
			var ticket = OpenShop(50, 10000);
			// 50 magica cannot pay 100, so the button is off and tapping it opens no quantity
			// dialog.
			Assert.False(Get<Button>(ticket, "m_button").interactable);
			Click(Get<Button>(ticket, "m_button"));
			EngineLoop.Run(3);
			Assert.Null(Object.FindObjectOfType<DialogNumberPrefab>());
		}
	}
}
