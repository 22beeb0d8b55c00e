/*
 * Links the current player to an ID-provider account from the transfer settings window. Each test
 * opens the settings window through the TransitWindow singleton, presses the ID button and waits
 * for transit.GetGarvetraIdURL. It then feeds back a code from the server's provider, sometimes
 * under maintenance or for an ID that already holds other data. An ID held by another player needs
 * a confirmation and a second association request before the link moves over.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class TransitTests : ShopsTest
	{
		static TransitSettingWindow OpenSetting()
		{
			SingletonBehaviour<TransitWindow>.Instance.OpenSetting(null);
			var window = Find<TransitSettingWindow>();
			EngineLoop.Run(2);
			return window;
		}

		[Fact]
		public void IdLink_SignInAtTheProvider_ReturnsToTheAppWithACode_AndTheDataIsLinked()
		{
			com.garvetra.intent.Plugin.ClearInitializeUrl();
			var window = OpenSetting();
			Click(Get<Button>(window, "garvetraIDButton"));
			Request("transit.GetGarvetraIdURL");
			EngineLoop.Run(5);
			var code = GameServer.TransitCommands.SignInAtIdProvider(Server.State, "alice@id");
			// The code belongs to alice@id, so the association links that account.
			com.garvetra.intent.Plugin.SetInitializeUrl("jp.garvetra.qmalf://konamiid?code=" + code);
			Request("transit.AssociateGarvetraId");
			Press("引継ぎ設定が完了しました", "OK");
			Assert.Equal("alice@id", Player.IdAccount);
			Assert.True(ResponseCacheBase<TransitCache>.Instance.CompleteGarvetraId);
			// The game clears the return URL once it has read it.
			Assert.Null(com.garvetra.intent.Plugin.GetInitializeUrl());
		}

		[Fact]
		public void MaintenanceWhileTheLinkStarts_ItsNoticeClosesTheWindow()
		{
			var window = OpenSetting();
			// Maintenance is set before the press, so the URL request itself gets the maintenance
			// response.
			Server.State.Maintenance = new System.Collections.Generic.Dictionary<string, object> { ["title"] = "Maintenance", ["body"] = "Back at 15:00", ["show_char"] = 1L };
			Click(Get<Button>(window, "garvetraIDButton"));
			Request("transit.GetGarvetraIdURL");
			Click(Get<Button>(Find<DialogNon>(), "close"));
			EngineLoop.Run(2);
			// Closing the notice also destroys the settings window, which Unity then reports as
			// null, and no errors are logged.
			Assert.True(window == null);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnIdHoldingOtherData_AsksBeforeMovingIt()
		{
			var other = new GameServer.PlayerState { PlayerId = Server.State.NewId(), Name = "Bob", IdAccount = "bob@id" };
			Server.State.Players[other.PlayerId] = other;
			var window = OpenSetting();
			Click(Get<Button>(window, "garvetraIDButton"));
			Request("transit.GetGarvetraIdURL");
			EngineLoop.Run(5);
			com.garvetra.intent.Plugin.SetInitializeUrl("jp.garvetra.qmalf://konamiid?code=" + GameServer.TransitCommands.SignInAtIdProvider(Server.State, "bob@id"));
			// The first association only reports the other player's data, and "Yes" sends a second
			// request.
			Request("transit.AssociateGarvetraId");
			Press("already holds the data of Bob", "Yes");
			Request("transit.AssociateGarvetraId");
			Press("引継ぎ設定が完了しました", "OK");
			Assert.Equal("bob@id", Player.IdAccount);
			// Moving the link takes it off the other player.
			Assert.Null(other.IdAccount);
		}
	}
}
