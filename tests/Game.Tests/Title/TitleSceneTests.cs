using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PolicyKind = GameRequest.Policy.PolicyKind;

namespace Game.Tests.Title
{
	public class TitleSceneTests : TitleTest
	{
		/// <summary>
		/// Filled by ExecScene with the next scene and any resume information.
		/// </summary>
		readonly CoroutineOutParameter<TitleScene.Output> m_Output = new CoroutineOutParameter<TitleScene.Output>();
		bool m_Ended;

		TitleScene Open()
		{
			QmaRequest.Instance.StartCoroutine(Run());
			TitleScene title = null;
			Assert.True(Until(() => (title = Object.FindObjectOfType<TitleScene>()) != null));
			return title;
		}

		System.Collections.IEnumerator Run()
		{
			// Yielding the scene's coroutine makes m_Ended mean the whole title flow has returned.
			yield return TitleScene.ExecScene(m_Output, false, false, false);
			m_Ended = true;
		}

		/// <summary>A player from an earlier launch: signed up, named, terms agreed, tutorial done, bundles downloaded.</summary>
		GameServer.PlayerState Returning()
		{
			// Registers, signs in, names the player and skips the tutorial, then marks the account
			// as registered, the first download as done and the terms revision as the server's. A
			// later game start then needs no sign-up, terms dialog or first download.
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Alice", f, null, null));
			Send(f => GameRequest.Tutorial.Skip(f));
			var account = QmaAccountFile.GetInstance();
			account.is_regist_user = true;
			account.Save();
			var setting = QmaSettingFile.GetInstance();
			setting.downloaded_first_asset = true;
			setting.SetPolicyRev(PolicyKind.Contents, (int)Server.State.PolicyRevisions[(long)PolicyKind.Contents]);
			setting.Save();
			UnityPlayer.Host.Requests.Clear();
			return Server.State.Players.Values.Single();
		}

		/// <summary>A battle interrupted in its quest, started through the game's own requests, with its local file saved under the battle key.</summary>
		string Interrupted()
		{
			var start = Send(f => GameRequest.Dungeon.Start(1, QmaEnums.DungeonDifficulty.Normal, f, null, null));
			Send(f => GameRequest.Dungeon.Create(f, null, null));
			// The key comes from the Start answer and is the one the resume file is encrypted
			// with.
			var key = ((System.Collections.Generic.Dictionary<string, object>)start.Response["result"])["key"].ToString();
			var save = new BattleResumeData();
			save.SetCryptoPass(key);
			save.gameStep = BattleResumeData.GameStep.Start;
			save.startData = new BattleResumeData.StartData { questId = 1 };
			save.SetQuizHistory('o');
			save.SetQuizLog(7, "A");
			save.Save();
			// Only requests made after setup are checked.
			UnityPlayer.Host.Requests.Clear();
			return key;
		}

		[Fact]
		public void GameStart_NewDevice_AgreesSignsUpDownloadsAndAsksForTheTutorial()
		{
			var title = Open();
			// Before sign-in the ID label shows only its prefix.
			Assert.Equal("ID:", Get<Text>(title, "m_PlayerId").text);
			title.OnGameStart();
			Assert.True(Until(() => Object.FindObjectOfType<Confirmation>() != null));
			Assert.True(Until(() => Get<TMPro.TMP_Text>(Object.FindObjectOfType<Confirmation>(), "m_TextConfirmMessage").text == "Please agree to the terms of use."));
			Object.FindObjectOfType<Confirmation>().OnConsent();
			PressNext<AssetDownloadFirst>();
			// Answering Yes here leads to IntoTutorial below, with the player's step at Start.
			Answer("DIALOG_TUTORIAL_SKIP_MESSAGE", "DIALOG_YES");
			Assert.True(Until(() => m_Ended, 30));

			var player = Server.State.Players.Values.Single();
			// The full request order for a new device: server URL, terms check, sign-up, sign-in,
			// naming, user data and tutorial step.
			Assert.Equal(new[] { "data.GetServerURL", "policy.CheckUsePolicy", "account.Regist", "account.SignIn", "user.Regist", "user.GetUserData", "tutorial.SetStep" }, Sent);
			// Scenes are compared from the first load of Title onward.
			Assert.Equal(new[] { "load Title", "load Confirmation", "unload Confirmation", "load AssetDownloadFirst", "unload AssetDownloadFirst", "unload Title" }, UnityPlayer.Host.Scenes.Skip(UnityPlayer.Host.Scenes.IndexOf("load Title")));
			Assert.Equal(("Student", (int)QmaEnums.TutorialStep.Start), (player.Name, player.TutorialStep));
			Assert.Equal(TitleScene.NextScene.IntoTutorial, m_Output.output.nextScene);
			Assert.Equal(Server.ApiUrl, QmaRequest.Instance.SwitchUrl);
			Assert.Equal(player.Ssid, QmaRequest.Instance.GetSession());
			Assert.Equal("ID:" + player.PlayerId, Get<Text>(title, "m_PlayerId").text);
			var account = Fresh(QmaAccountFile.GetInstance);
			Assert.Equal((player.PlayerId.ToString(), player.Token, true), (account.player_id, account.token, account.is_regist_user));
			var setting = Fresh(QmaSettingFile.GetInstance);
			Assert.True(setting.downloaded_first_asset);
			// Agreeing stores terms revision 1 for contents.
			Assert.Equal(1, setting.GetPolicyRev(PolicyKind.Contents));
			Assert.NotNull(setting.GetSaveData("IMAGE_CLEAR_TIMESTAMP"));
			Assert.True(AssetBundleManager.Contains("table"));
			Assert.Equal("Yes", Master.StringAccessor.Get("DIALOG_YES"));
		}

		[Fact]
		public void GameStart_TermsRefused_StopsBeforeSignUp_AndTheButtonStartsAgain()
		{
			var title = Open();
			title.OnGameStart();
			Assert.True(Until(() => Object.FindObjectOfType<Confirmation>() != null));
			Object.FindObjectOfType<Confirmation>().OnDoNotConsent();
			// Refusing clears m_bNext and re-enables the start button before any sign-up request
			// is sent.
			Assert.True(Until(() => Get<bool>(title, "m_bNext") == false));
			Assert.True(Get<OnceButton>(title, "m_GameStartBtn").enabled);
			Assert.Equal(new[] { "data.GetServerURL", "policy.CheckUsePolicy" }, Sent);
			Assert.Empty(Server.State.Players);
			title.OnGameStart();
			Assert.True(Until(() => Object.FindObjectOfType<Confirmation>() != null));
			// A second start reuses the server URL already fetched but checks the terms again: one
			// GetServerURL, two CheckUsePolicy.
			Assert.Equal(1, Sent.Count(c => c == "data.GetServerURL"));
			Assert.Equal(2, Sent.Count(c => c == "policy.CheckUsePolicy"));
		}

		[Fact]
		public void GameStart_ReturningPlayer_ResumesTheInterruptedBattle()
		{
			var player = Returning();
			var key = Interrupted();
			var title = Open();
			title.OnGameStart();
			Answer("DIALOG_NET_DOWNLOAD_NOTICE_TITLE", "DIALOG_OK");
			PressNext<AssetDownloadNext>();
			// A returning player gets the download notice, then the resume question once the saved
			// battle is found.
			Answer("DIALOG_BATTLE_RESUME", "DIALOG_YES");
			Assert.True(Until(() => m_Ended, 60));
			Assert.Equal(new[] { "data.GetServerURL", "policy.CheckUsePolicy", "account.SignIn", "user.GetUserData", "dungeon.Resume" }, Sent);
			Assert.Contains("load AssetDownloadNext", UnityPlayer.Host.Scenes);
			Assert.DoesNotContain("load Confirmation", UnityPlayer.Host.Scenes);
			var resume = m_Output.output.resumeInfo;
			// The resume info carries the battle key, quest 1 and Quest step, plus quiz id 7 read
			// from the local file; the server keeps the play.
			Assert.Equal((true, key, 1u, QmaEnums.DungeonResumeStatus.Quest), (resume.isResumption, resume.key, resume.idQuest, resume.resumeStep));
			Assert.Equal(new[] { 7 }, resume.resumeData.quizIdLog);
			Assert.Equal(TitleScene.NextScene.EndTutorial, m_Output.output.nextScene);
			Assert.NotNull(player.Play);
		}

		[Fact]
		public void GameStart_ResumeDeclinedTwice_SendsTheQuizLogAndRetires()
		{
			var player = Returning();
			Interrupted();
			Open().OnGameStart();
			Answer("DIALOG_NET_DOWNLOAD_NOTICE_TITLE", "DIALOG_OK");
			PressNext<AssetDownloadNext>();
			// No on the first question opens the second; No there asks the first again, and Yes on
			// the second gives the battle up. The quiz log is then sent before retiring, the
			// server keeps history "o", and the local file is deleted.
			Answer("DIALOG_BATTLE_RESUME", "DIALOG_NO");
			Answer("DIALOG_BATTLE_RESUME2", "DIALOG_NO");
			Answer("DIALOG_BATTLE_RESUME", "DIALOG_NO");
			Answer("DIALOG_BATTLE_RESUME2", "DIALOG_YES");
			Assert.True(Until(() => m_Ended, 60));
			Assert.Equal(new[] { "dungeon.Resume", "quiz.SendLog", "dungeon.Retire" }, Sent.SkipWhile(c => c != "dungeon.Resume"));
			Assert.False(m_Output.output.resumeInfo.isResumption);
			Assert.Null(player.Play);
			Assert.Equal("o", player.Extra["quiz_history"]);
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "battle_resume.xml")));
		}

		[Fact]
		public void GameStart_NoInterruptedBattle_GoesOnWithoutAsking()
		{
			Returning();
			Open().OnGameStart();
			Answer("DIALOG_NET_DOWNLOAD_NOTICE_TITLE", "DIALOG_OK");
			PressNext<AssetDownloadNext>();
			Assert.True(Until(() => m_Ended, 60));
			// With no saved battle the Resume request is answered 700, and the flow goes on with
			// no dialog.
			Assert.Equal("700", UnityPlayer.Host.Requests.Single(r => r.command == "dungeon.Resume").resultCode);
			Assert.False(m_Output.output.resumeInfo.isResumption);
			Assert.Null(TopDialog());
		}

		[Fact]
		public void ServerUrl_AnotherApiUrl_IsTakenAndAskedAgain()
		{
			var env = UnityPlayer.Host.Net.Environment;
			// Pointing the request URL at boot makes the server answer with its API URL, which is
			// taken and asked again, so both the environment and SwitchUrl end up on it.
			env.RequestUrl = Server.BaseUrl + "boot";
			Until(Run(TitleScene.CoGetServerUrl()));
			Assert.Equal(new[] { "data.GetServerURL", "data.GetServerURL" }, Sent);
			Assert.Equal((Server.ApiUrl, Server.ApiUrl), (env.RequestUrl, QmaRequest.Instance.SwitchUrl));
		}

		[Fact]
		public void DeleteCache_AfterYes_EmptiesTheBundleFolder()
		{
			var root = AbUtil.GetAssetBundleSavePathRoot();
			Directory.CreateDirectory(Path.Combine(root, "A"));
			File.WriteAllText(Path.Combine(root, "A", "X"), "x");
			File.WriteAllText(Path.Combine(root, "ablist.xml"), "x");
			var title = Open();
			title.OnDeleteCache();
			// No keeps the folder's files.
			Answer("DIALOG_TITLE_DELETE_CACHE", "DIALOG_NO");
			Assert.True(File.Exists(Path.Combine(root, "A", "X")));
			title.OnDeleteCache();
			Assert.Equal("Delete the cache?\nData will be downloaded again.", Message(TopDialog()));
			Answer("DIALOG_TITLE_DELETE_CACHE", "DIALOG_YES");
			// Yes empties the bundle folder, files and subfolders alike, but the folder itself
			// remains.
			Assert.True(Until(() => Directory.GetFileSystemEntries(root).Length == 0));
			Assert.True(Directory.Exists(root));
		}

		[Fact]
		public void VersionUp_And_Maintenance_AnswersOpenTheirDialogs()
		{
			// A minimum version above the app's makes GetServerURL answer 503 with an Update
			// dialog.
			Server.State.MinVersion = "99.0";
			Server.State.UpdateUrl = "market://details";
			var title = Open();
			title.OnGameStart();
			Dialog d = null;
			Assert.True(Until(() => (d = TopDialog()) != null));
			Assert.Equal("Update", Get<TMPro.TextMeshProUGUI>(d, "m_title").text);
			Assert.Equal("Error", Message(d));
			Assert.Equal(("data.GetServerURL", "503"), UnityPlayer.Host.Requests.Single());
			string opened = null;
			// Opening a URL shows up as a log message; the 21 characters of its prefix are cut off
			// to leave the URL.
			Application.LogCallback log = (m, t, ty) => { if (m.StartsWith("Application.OpenURL: ")) opened = m.Substring(21); };
			Application.logMessageReceived += log;
			d.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>() != null).onClick.Invoke();
			Application.logMessageReceived -= log;
			Assert.Equal("market://details", opened);

			// Clearing the version check and setting a maintenance notice gives the same 503, now
			// with the notice's title and body.
			Server.State.MinVersion = null;
			Server.State.Maintenance = new System.Collections.Generic.Dictionary<string, object> { ["title"] = "Maintenance", ["body"] = "Back at 15:00", ["show_char"] = 0L };
			Get<GameObject>(QmaRequest.Instance, "applilinkButton").AddComponent<UnityApplilinkListener>();
			// Cleared so Single sees only the request below.
			UnityPlayer.Host.Requests.Clear();
			GameRequest.Data.GetServerURL(null, null, null);
			Assert.True(Until(() => (d = TopDialog()) != null && Message(d) == "Back at 15:00"));
			Assert.Equal("Maintenance", Get<TMPro.TextMeshProUGUI>(d, "m_title").text);
			Assert.Equal(("data.GetServerURL", "503"), UnityPlayer.Host.Requests.Single());
		}

	}
}
