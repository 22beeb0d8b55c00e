/*
 * Checks the header's AP and gem texts and the AP purchase button, both when the gems are enough
 * and when they fall short.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class HeaderTests : MyPageTest
	{

		static string Text(string field) => Get<TextMeshProUGUI>(Header, field).text;

		/// <summary>
		/// Sets AP and free gems on the server's player and fetches user data so the client cache
		/// matches. It then syncs the header and runs two frames so the texts pick up the new
		/// values.
		/// </summary>
		void Player_(long ap, long gems)
		{
			Player.Ap = ap;
			Player.StoneFree = gems;
			Send(f => GameRequest.User.GetUserData(f, null, null));
			HeaderStatus.SyncUserParameter();
			EngineLoop.Run(2);
		}

		[Fact]
		public void Header_ShowsUserData_RecoverApWithGems_ShowsTheNewValues()
		{
			SignIn();
			Player_(10, 150);
			Assert.Equal(("10", "150"), (Text("staminaText"), Text("m_textGem")));
			var buy = Get<Button>(Header, "m_buttonStaminaBuy");
			Assert.True(buy.interactable);

			Click(buy);
			Press("Use 100 gems", "Yes");
			Press("AP recovered", "OK");
			EngineLoop.Run(2);
			Assert.Equal(1, Count("user.RecoveryAp"));
			// Spending 100 of the 150 gems leaves 50, and staminaTextEx shows 10 with its node
			// active.
			Assert.Equal(("50", "50", "10"), (Text("staminaText"), Text("m_textGem"), Text("staminaTextEx")));
			Assert.True(Get<GameObject>(Header, "staminaExNode").activeSelf);
			Assert.Contains("Mission APを回復する 1/1", Toasts());
			Assert.Empty(Errors);
		}

		[Fact]
		public void Header_ShortOfGems_LeadsToTheGemShop_WithoutRecovering()
		{
			SignIn();
			Player_(10, 30);
			Open<Wanted>("Wanted");
			Click(Get<Button>(Header, "m_buttonStaminaBuy"));
			// Holding 30 gems when 100 are needed gives the "70 more" in the dialog. Yes leads to
			// the ShopGem scene, and no recovery request is sent.
			Assert.Contains("70 more gems", Press("more gems", "Yes"));
			Until(() => UnityPlayer.Host.Scenes.Contains("load ShopGem"));
			Assert.Equal(0, Count("user.RecoveryAp"));
			Assert.Equal("10", Text("staminaText"));
		}
	}
}
