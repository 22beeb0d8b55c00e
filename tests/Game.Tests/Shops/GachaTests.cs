using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class GachaTests : ShopsTest
	{
		GachaSelect2 OpenGacha(long gems)
		{
			Player.StoneFree = gems;
			SceneActive("GachaSelect2", "m_gachaInfo");
			var gacha = Open<GachaSelect2>("GachaSelect2");
			Until(() => Object.FindObjectsOfType<GachaDecideButton>().Length == 3);
			return gacha;
		}

		static Button Decide(string cost) => Object.FindObjectsOfType<GachaDecideButton>().Single(b => Texts(b).Contains(cost)).button;

		[Fact]
		public void ListedDraw_ConfirmedAndPaid_PlaysTheProductThenShowsTheResult()
		{
			OpenGacha(600);
			Assert.Contains("gacha.GachaList", Sent);
			Assert.Contains("gacha.GetMarquee", Sent);
			Click(Decide("(500 gems)"));
			var confirm = Press("Summon 10 times for 500 of Gem?", "Yes");
			Assert.Contains("600 → ", confirm);
			Request("gacha.Exec");
			Assert.Equal(100, Player.StoneFree);
			Assert.Equal(10, Player.Fragments.Count);
			var product = Find<GachaProduct>();
			System.Console.WriteLine("cache " + ResponseCacheBase<FragmentsCache>.Instance.List.Count + " stones " + ResponseCacheBase<UserDataCache>.Instance.Get().StoneFree);
			EngineLoop.Run(20);
			Click(product.GetComponentsInChildren<Button>(true).First(b => b.name == "m_buttonSkip"));
			var result = Find<GachaResult>();
			EngineLoop.Run(200);
			System.Console.WriteLine(string.Join(",", UnityPlayer.Host.Scenes));
		}
	}
}
