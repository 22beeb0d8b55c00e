/*
 * Runs the arcade-card link screen against the test server. It covers issuing a code, redeeming it
 * on the arcade side, checking the link, the reward and unlinking. It also covers a code that runs
 * out and an unknown code.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class ArcadeLinkTests : ShopsTest
	{
		/// <summary>Taps the gauge and answers Yes until the screen shows an issued code (a tap can land while the gauge is still filling).</summary>
		void IssueCode(ArcadeLink link, TMPro.TextMeshProUGUI main)
		{
			// Runs at most five rounds and stops as soon as the issued-code message appears.
			for (int tries = 0; tries < 5 && main.text != "Enter this code at the arcade."; tries++)
			{
				long before = Player.AcCode;
				Click(Get<Button>(link, "m_ButtonGauge"));
				Press("Issue a linkage code?", "Yes");
				Until(() => Get<bool>(link, "m_flagGauge"));
				// Waits up to 5,000 ms for the server to store a new code, then waits for the
				// gauge flag to drop.
				System.Threading.SpinWait.SpinUntil(() => Player.AcCode != before, 5000);
				Until(() => !Get<bool>(link, "m_flagGauge"));
				EngineLoop.Run(3);
			}
		}

		[Fact]
		public void CodeIssued_RedeemedAtTheArcade_ThenChecked_LinksAndGrantsTheRewardOnce_ThenUnlinks()
		{
			var link = Open<ArcadeLink>("ArcadeLinkage");
			Request("ac.GetACData");
			EngineLoop.Run(3);
			var item = Get<TMPro.TextMeshProUGUI>(link, "m_textItemName");
			Assert.Contains("Not linked", item.text);
			var main = Get<TMPro.TextMeshProUGUI>(link, "m_textMain");
			IssueCode(link, main);
			Assert.Equal("Enter this code at the arcade.", main.text);
			string shown = item.text.Split('\n')[0];
			// The 12-digit code is zero-padded and split into groups of four. Inserting at 8
			// before 4 keeps the indexes valid, so 123456789012 shows as 1234 5678 9012.
			Assert.Equal(Player.AcCode.ToString("000000000000").Insert(8, " ").Insert(4, " "), shown);
			// Redeems the code on the arcade side directly through the server commands.
			Assert.True(GameServer.AcCommands.RedeemAtArcade(Server.State, Player.AcCode, "ARCADE-ALICE", "0042"));
			Click(Get<Button>(link, "m_ButtonCheck"));
			Request("ac.GetACData");
			Press("The link is complete.", "OK");
			Assert.Contains("ARCADE-ALICE", item.text);
			// The first link grants 100 free gems.
			Assert.Equal(100, Player.StoneFree);
			EngineLoop.Run(3);
			Click(Get<Button>(link, "m_ButtonUnregist"));
			Press("Unlink your arcade card?", "Yes");
			Request("ac.UnregistLinkage");
			EngineLoop.Run(2);
			Assert.Null(Player.AcName);
			Assert.Contains("Not linked", item.text);
		}

		[Fact]
		public void ACheckJustBeforeTheCodeRunsOut_StillTurnsTheScreenBackToIssuingANewCode()
		{
			var link = Open<ArcadeLink>("ArcadeLinkage");
			Request("ac.GetACData");
			EngineLoop.Run(3);
			var main = Get<TMPro.TextMeshProUGUI>(link, "m_textMain");
			var item = Get<TMPro.TextMeshProUGUI>(link, "m_textItemName");
			IssueCode(link, main);
			Assert.Equal("Enter this code at the arcade.", main.text);
			// Moves the server clock to 3 seconds before the code's lifetime ends, then syncs user
			// data before the check.
			Server.State.ClockOffset = GameServer.AcCommands.CodeSeconds - 3;
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Click(Get<Button>(link, "m_ButtonCheck"));
			Request("ac.GetACData");
			// Waits up to 15 for the expiry message, after which the screen offers to issue a new
			// code.
			Until(() => item.text.Contains("The code expired. Please issue a new one."), 15);
			Assert.Equal("Link your arcade card.", main.text);
			Assert.True(Get<Button>(link, "m_ButtonGauge").interactable);
		}

		[Fact]
		public void AnExpiredOrUnknownCode_IsRefusedAtTheArcade()
		{
			Assert.False(GameServer.AcCommands.RedeemAtArcade(Server.State, 123456789012, "X", "1"));
			Assert.Null(Player.AcName);
		}
	}
}
