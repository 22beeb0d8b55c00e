using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Title
{
	public class RequestLayerTests : TitleTest
	{
		[Fact]
		public void TransportFailure_RetriesThenOffersRetry_WhichSucceedsOnceTheServerIsBack()
		{
			// The port is kept so a server restarted on the same port can answer the retry.
			int port = new Uri(Server.BaseUrl).Port;
			Server.Dispose();
			RequestParameter answer = null;
			GameRequest.Data.GetServerURL(p => answer = p, null, null);
			Dialog d = null;
			// The dialog appears only after the layer's own retries have failed, so the wait has a
			// limit of 60.
			Assert.True(Until(() => (d = TopDialog()) != null, 60));
			Assert.StartsWith("Could not connect to the server. (10", Message(d));
			Assert.Null(answer);
			// The restarted server is disposed at the end of the test.
			using var again = GameServer.StandInServer.Start(port: port, socketPort: GameServer.StandInServer.FreePort());
			d.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>().text == "Retry").onClick.Invoke();
			Assert.True(Until(() => answer != null));
			Assert.False(QmaRequest.IsErrorResponse(answer));
			// The retried request carries retry_info equal to RetryInfo, which is non-zero, and
			// unique_id equal to RequestId.
			Assert.Equal(answer.RetryInfo, Convert.ToInt64(answer.Parameter["retry_info"]));
			Assert.NotEqual(0L, answer.RetryInfo);
			Assert.Equal(answer.RequestId, answer.Parameter["unique_id"]);
		}

		[Fact]
		public void ServerErrorCode_OpensTheConnectionFailedDialog_AndOkClosesTheRequest()
		{
			RequestParameter answer = null, closed = null;
			// Without sign-in the server answers 401. The success callback is never called; the
			// third callback gets the request once the dialog is closed.
			GameRequest.User.GetUserData(p => answer = p, null, p => closed = p);
			Dialog d = null;
			Assert.True(Until(() => (d = TopDialog()) != null));
			Assert.Equal("Connection failed", Get<TextMeshProUGUI>(d, "m_title").text);
			Assert.Equal(("user.GetUserData", "401"), UnityPlayer.Host.Requests.Single());
			Assert.Null(answer);
			// The first button with a text child is the dialog's OK.
			d.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>() != null).onClick.Invoke();
			Assert.NotNull(closed);
			Assert.Equal("SES-101", QmaRequest.GetErrorCode(closed));
		}

		[Fact]
		public void ServerTime_FollowsTheAnswersTimestamp()
		{
			// The offset is three days, 259200 seconds. The answer's timestamp and ServerTime.Get
			// must both land within 2 seconds of now plus that, and the next unique_id starts with
			// the local date three days ahead.
			Server.State.ClockOffset = 86400 * 3;
			var answer = Send(f => GameRequest.Data.GetServerURL(f, null, null));
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			Assert.InRange((long)answer.Response["timestamp"] - now, 86400 * 3 - 2, 86400 * 3 + 2);
			Assert.InRange(ServerTime.Get - now, 86400 * 3 - 2, 86400 * 3 + 2);
			var next = Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Assert.StartsWith(DateTime.UtcNow.AddDays(3).ToLocalTime().ToString("yyyyMMdd"), next.Parameter["unique_id"] + "");
		}

		static System.Collections.Generic.Dictionary<string, object> Result(RequestParameter p) => (System.Collections.Generic.Dictionary<string, object>)p.Response["result"];
		static int Count(object list) => ((System.Collections.IList)list).Count;

		[Fact]
		public void ResultKeys_LandInTheirCaches()
		{
			// The caches are emptied so their contents come only from the requests below.
			ResponseCacheBase<SpecialMissionCache>.Clean();
			ResponseCacheBase<AchievementBadgeCache>.Clean();
			ResponseCacheBase<DungeonCache>.Clean();
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Alice", f, null, null));
			// Boot downloads the bundles and loads the tables before the data requests are sent.
			var setup = AbSetup.AddComponentBoot(new UnityEngine.GameObject("setup"), AbSetup.Mode.Network, false, false, false);
			Assert.True(Until(() => setup.end, 60));
			BootScene.LoadTable();
			Send(f => GameRequest.User.SetNotification(false, f, null, null));
			// Clearing the settings singleton rereads the file, so push_on shows what
			// SetNotification saved.
			Set(typeof(QmaSettingFile), "s_Instance", null);
			Assert.False(QmaSettingFile.GetInstance().push_on);

			var missions = Result(Send(f => GameRequest.SpecialMission.GetMissionList(f, null, null)));
			Assert.NotEqual(0, Count(missions["special_mission_list"]));
			// The mission cache holds as many entries as the answer's special_mission_list, which
			// must not be empty.
			Assert.Equal(Count(missions["special_mission_list"]), ResponseCacheBase<SpecialMissionCache>.Instance.List.Count);

			var room = Result(Send(f => GameRequest.User.GetMyRoomUpdateInfo(f, null, null)));
			// One answer fills two caches: badge_num for badges and the refresh list for dungeon
			// stories.
			Assert.Equal((long)((System.Collections.Generic.Dictionary<string, object>)room["achievement_badge"])["badge_num"], ResponseCacheBase<AchievementBadgeCache>.Instance.BadgeNum);
			Assert.Equal(Count(((System.Collections.Generic.Dictionary<string, object>)room["dungeon_story"])["refresh"]), ResponseCacheBase<DungeonCache>.Instance.StoryList.Count);
			Assert.Equal("Alice", ResponseCacheBase<UserDataCache>.Instance.Get().Name);
		}
	}
}
