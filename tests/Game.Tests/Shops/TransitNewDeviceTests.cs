/*
 * Covers taking over an account on a new device from the title screen through the ID provider.
 * SignInWith opens the title once per test and keeps it in m_Title, presses the transfer button
 * and then the ID button, and waits for the provider's web view. It then puts a return URL with
 * the provider's code into the intent plugin, which the game reads and clears. The first test
 * shows that taking over another player's data replaces the saved account and wipes the settings.
 * The second shows that an ID without data stops at an error, and that the device's own ID keeps
 * its settings.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class TransitNewDeviceTests : ShopsTest
	{
		TitleScene m_Title;

		/// <summary>The title's transfer button opens the start window; its ID button opens the provider's page; the provider sends the app back with a code for the account.</summary>
		WebviewManager SignInWith(string account)
		{
			// Clears any URL left from earlier, so the title does not pick up an old code.
			com.garvetra.intent.Plugin.ClearInitializeUrl();
			var webview = SingletonBehaviour<WebviewManager>.Instance;
			if (m_Title == null)
			{
				// When the title scene loads, an Animator is added to its start window object
				// before the scene is used.
				Fill["Title"] = root => Get<TransitStartWindow>(root.GetComponent<TitleScene>(), "m_TransitStartWindow").gameObject.AddComponent<Animator>();
				m_Title = Open<TitleScene>("Title");
				// The probe setting shows later whether the transfer wiped the settings: it is
				// gone after taking over another player and kept for the device's own.
				QmaSettingFile.GetInstance().SetSaveData("probe", "kept");
			}
			EngineLoop.Run(2);
			Click(Get<Button>(m_Title, "m_ObjBtnHikitugi"));
			var start = Find<TransitStartWindow>();
			EngineLoop.Run(2);
			Click(Get<Button>(start, "transitGarvetraIdButton"));
			Until(() => Webviews.Url(webview) != null);
			EngineLoop.Run(5);
			// The server issues the code for the account, and the URL carries it as if the
			// provider had sent the app back.
			com.garvetra.intent.Plugin.SetInitializeUrl("jp.garvetra.qmalf://konamiid?code=" + GameServer.TransitCommands.SignInAtIdProvider(Server.State, account));
			return webview;
		}

		string ShownId => Get<Text>(m_Title, "m_PlayerId").text;

		[Fact]
		public void NewDevice_SignsInWithTheOldId_ConfirmsTheFoundData_AndTakesOverItsAccount()
		{
			var bob = new GameServer.PlayerState { PlayerId = Server.State.NewId(), Name = "Bob", IdAccount = "bob@id", Token = "old" };
			Server.State.Players[bob.PlayerId] = bob;
			var webview = SignInWith("bob@id");
			var confirm = Find<TransitConfirmWindow>(w => w.gameObject.activeInHierarchy);
			Assert.Equal("Bob", Get<TMPro.TextMeshProUGUI>(confirm, "playerName").text);
			// The return URL has been used and cleared, and the provider's web view is closed
			// before the confirmation.
			Assert.Null(com.garvetra.intent.Plugin.GetInitializeUrl());
			Assert.Null(Webviews.Window(webview));
			Click(Get<Button>(confirm, "ok"));
			Press("引継ぎが完了しました", "OK");
			Until(() => ShownId == "ID:" + bob.PlayerId);

			Assert.Null(QmaSettingFile.GetInstance().GetSaveData("probe"));
			// Exactly these three transfer commands were sent, in this order.
			Assert.Equal(new[] { "transit.GetGarvetraIdURL", "transit.ReserveGarvetraId", "transit.CompleteGarvetraId" }, Sent.Where(c => c.StartsWith("transit.")));
			// Resetting the static instance makes the account file read again, so the check sees
			// the saved player and token.
			typeof(QmaAccountFile).GetField("s_Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			Assert.Equal(bob.PlayerId + "/" + bob.Token, QmaAccountFile.GetInstance().player_id + "/" + QmaAccountFile.GetInstance().token);
			// The takeover gives the old player a new token.
			Assert.NotEqual("old", bob.Token);
		}

		[Fact]
		public void AnIdWithoutData_StopsAtAnErrorDialog_AndTheDevicesOwnId_KeepsItsSettings()
		{
			SignInWith("nobody@id");
			Press("Error", "OK");
			EngineLoop.Run(5);
			Assert.DoesNotContain(Object.FindObjectsOfType<TransitConfirmWindow>(), w => w.gameObject.activeInHierarchy);
			// The error stops the flow before the completion request.
			Assert.Equal(0, Sent.Count(c => c == "transit.CompleteGarvetraId"));

			// The device's own player now holds this ID, so the data found is its own.
			Player.IdAccount = "tester@id";
			SignInWith("tester@id");
			Click(Get<Button>(Find<TransitConfirmWindow>(w => w.gameObject.activeInHierarchy), "ok"));
			Press("引継ぎが完了しました", "OK");
			Until(() => Sent.Contains("policy.CheckUsePolicy"));
			Assert.Equal("ID:" + Player.PlayerId, ShownId);
			Assert.Equal("kept", QmaSettingFile.GetInstance().GetSaveData("probe"));
			Assert.Equal(Player.Token, QmaAccountFile.GetInstance().token);
		}
	}
}
