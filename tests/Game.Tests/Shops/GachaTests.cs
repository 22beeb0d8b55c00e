/*
 * Plays the gacha through the test server. OpenGacha sets the gems, opens the select scene and
 * waits for its three decide buttons, the marquee request and the end of its dialog coroutine.
 * DrawThroughProduct picks a cost, confirms it, waits for the first entry of the product animation
 * to go away, skips, and returns the result scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class GachaTests : ShopsTest
	{
		void OpenGacha(long gems)
		{
			Gems(gems);
			SceneActive("GachaSelect2", "m_gachaInfo", "m_transParent");
			var gacha = Open<GachaSelect2>("GachaSelect2");
			Until(() => Object.FindObjectsOfType<GachaDecideButton>().Length == 3 && Sent.Contains("gacha.GetMarquee"));
			EngineLoop.Run(10);
			Until(() => Get<System.Collections.IEnumerator>(gacha, "m_coDialog") == null);
		}

		/// <summary>
		/// Single fails the test if no button, or more than one, shows that cost.
		/// </summary>
		static Button Decide(string cost) => Object.FindObjectsOfType<GachaDecideButton>().Single(b => Texts(b).Contains(cost)).button;

		/// <summary>
		/// Searches inactive buttons too, because the result's buttons are checked by their active
		/// state.
		/// </summary>
		static Button Named(Component root, string name) => root.GetComponentsInChildren<Button>(true).First(b => b.name == name);

		GachaResult DrawThroughProduct(string cost, string confirm)
		{
			Click(Decide(cost));
			Press(confirm, "Yes");
			Request("gacha.Exec");
			var product = Find<GachaProduct>();
			// Waits for the wipe before reading the product's list.
			Until(() => ScreenInfo.IsWipeSync());
			var first = Get<System.Collections.Generic.List<GameObject>>(product, "m_GachaNowList")[0];
			Until(() => !first.activeSelf);
			Click(Named(product, "m_buttonSkip"));
			var result = Find<GachaResult>();
			EngineLoop.Run(10);
			return result;
		}

		[Fact]
		public void TenDraw_ConfirmedAndPaid_PlaysTheProductThenShowsTheTenFragments()
		{
			OpenGacha(600);
			var result = DrawThroughProduct("(500 gems)", "Summon 10 times for 500 of Gem?");
			// 600 less 500 leaves 100, and the ten fragments reach both the server and the client
			// cache.
			Assert.Equal(100, Player.StoneFree);
			Assert.Equal(10, Player.Fragments.Count);
			Assert.Equal(10, ResponseCacheBase<FragmentsCache>.Instance.List.Count);
			Assert.Equal(10, result.GetComponentsInChildren<Thumbnail.FragmentsThumbnail>(true).Length);
			Assert.False(Named(result, "m_buttonOnce").gameObject.activeSelf);
			// The scene events after the product loads must be exactly these three, in this order.
			Assert.Equal(new[] { "load GachaProduct", "unload GachaProduct", "load GachaResult" }, UnityPlayer.Host.Scenes.SkipWhile(s => s != "load GachaProduct"));
		}

		[Fact]
		public void DrawAgain_FromTheResult_ConfirmsAndSendsTheSameDrawOnce()
		{
			OpenGacha(120);
			var result = DrawThroughProduct("(50 gems)", "Summon 1 times for 50 of Gem?");
			Assert.Equal(70, Player.StoneFree);
			var again = Named(result, "m_buttonOnce");
			Assert.True(again.gameObject.activeSelf);
			Click(again);
			var text = Press("Summon 1 times for 50 of Gem?", "Yes");
			// The confirm shows the current balance, 70, before its arrow.
			Assert.Contains("70 → ", text);
			Request("gacha.Exec");
			// The second single draw takes 70 less 50 to 20, leaving two fragments and two history
			// entries.
			Assert.Equal(20, Player.StoneFree);
			Assert.Equal(2, Player.Fragments.Count);
			Assert.Equal(2, Player.GachaHistory.Count);
		}

		[Fact]
		public void TooFewGems_LeadsToTheGemShop_WhichIsUnavailableUnpaid_AndNothingIsDrawn()
		{
			OpenGacha(30);
			Click(Decide("(50 gems)"));
			Press("Not enough gems. Go to the gem shop?", "Yes");
			Find<ShopGem>();
			Press("Purchases are not available on this device.", "OK");
			Until(() => UnityPlayer.Host.Scenes.Contains("unload ShopGem"));
			// With 30 gems, below the cost of 50, neither a draw nor a billing request is sent.
			Assert.DoesNotContain("gacha.Exec", Sent);
			Assert.DoesNotContain("billing.GetPurchases", Sent);
			Assert.Equal(30, Player.StoneFree);
			Assert.Empty(Player.Fragments);
		}
	}
}
