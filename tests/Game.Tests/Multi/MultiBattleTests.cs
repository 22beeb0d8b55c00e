using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameServer;
using Xunit;

namespace Game.Tests.Multi
{
	public class MultiBattleTests : Game.Tests.GamePlay.GamePlayTest
	{
		/// <summary>What the scene files hold: the lobby's message text, the chat scene's command page, the unison quiz's UI (as the quiz tutorial's test lays it out).</summary>
		protected override void Loaded(Scene s)
		{
			base.Loaded(s);
			IngameChatTests.ChatContent(s, LoadSceneMode.Additive);
			if (s.name == "GamePlay") Set(s.GetRootGameObjects()[0].GetComponent<BattleUnitComManager>(), "_personalityProb", new[] { 0, 0, 1 });
			if (s.name == "MatchingLobby") Set(s.GetRootGameObjects()[0].GetComponent<MatchingLobby>(), "m_MatchingMessage", new GameObject("message").AddComponent<TextMeshProUGUI>());
			if (s.name == "QuizChoutatou2") GamePlay.QuizTutorialTests.ChoutatouContent(Get<QuizChoutatou2UI>(s.GetRootGameObjects()[0].GetComponent<QuizChoutatou2>(), "m_choutatouUI"));
		}

		static object Room(string property)
		{
			var room = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType().Name == "QmaWsMatchingRoom");
			return room?.GetType().GetProperty(property).GetValue(room);
		}

		static Peer Member(StandInServer server, string name, long chara)
		{
			var peer = new Peer(server, name);
			peer.Player.Characters.Add(new Dictionary<string, object> { ["chara_id"] = chara, ["level"] = 3L, ["hp"] = 500L, ["atk"] = 100L, ["def"] = 50L, ["tec"] = 100L, ["mnd"] = 10L, ["sp_skill_id"] = 1L,
				["deck_pos"] = 1L, ["fragments"] = new List<object>(), ["skill"] = new List<object>(), ["weapon"] = new Dictionary<string, object>(), ["avatar"] = new List<object>() });
			peer.Call("multi.Entry", new Dictionary<string, object> { ["chara_id"] = chara, ["fragments_id"] = 10101L });
			Until(() => peer.Result("topic") != null, 10, false);
			peer.EchoSyncs = true;
			return peer;
		}

		/// <summary>The action a member's client publishes on a right answer: the turn's commands as BattleMultiControl makes them from the party and the monster both clients share.</summary>
		static void AnswerRight(Peer peer, string topic, BattleStdMulti battle)
		{
			var scene = Find<GamePlayScene>();
			int idx = scene.party.GetOriginIndexFromPlayerId(peer.Player.PlayerId.ToString());
			var status = scene.party.GetStatusFromOrigin(idx);
			var control = typeof(BattleStdMulti).Assembly.GetType("BattleMultiControl");
			var var = control.GetMethod("MakeTurnCommand").Invoke(null, new object[] { idx, status.atk, 1f, Enum.Parse(control.GetNestedType("MakeCommandType"), "Collect"), 0u, 0u, 0u, 0u,
				status.CalcEmblemBonus(), scene.playerStatus.maxHp, Find<BattleStdCommon>().CalcPartyDef(), new MemberParamUpData(), Get<object>(battle, "m_EnemyData") });
			peer.Publish(topic, "battle_multi_action", new Dictionary<string, object> { ["id"] = peer.Player.PlayerId.ToString(), ["type"] = "Collect", ["critical"] = false,
				["param_up"] = JsonUtility.ToJson(new MemberParamUpData()), ["skill"] = new ActivationSkillList().Serialize() }, var);
		}

		static Dictionary<string, object> Vars(StandInServer server, string topic)
		{
			lock (server.State) return new Dictionary<string, object>(server.Wamp.Room(topic).Variables);
		}

		/// <summary>This player and two websocket peers matched in the lobby for fragment 10101, the fourth place a computer member; the lobby hands over to stage play.</summary>
		(Peer bob, Peer carl) MatchedGame()
		{
			QmaTable.AvatarPartsTable.Load();
			Deck();
			ResponseCacheBase<AlbumCache>.Instance.Parse(new Dictionary<string, object> { ["refresh"] = new List<object> { new Dictionary<string, object> { ["album_id"] = 10101L, ["fragments_id"] = 10101L,
				["get_flag"] = 1L, ["level"] = 0L, ["multi_count"] = 0L, ["max_count"] = 10L, ["bonus_type1"] = 0L, ["bonus_total1"] = 0L, ["bonus_all1"] = 0L, ["bonus_type2"] = 0L, ["bonus_total2"] = 0L, ["bonus_all2"] = 0L, ["get_date"] = "2026-01-01 00:00:00" } } });
			StopOnException = false;
			var param = new MatchingLobby.Parameter();
			param.SetFragmentsChallengeMatching(10101);
			Run(SceneFlowBase.co_scene("MatchingLobby", SceneFlowBase.CoSceneOption.LoadEnd, null, null, param));
			MatchingLobby lobby = null;
			Until(() => (lobby = Find<MatchingLobby>()) != null, 30, false);
			Frames(60);
			Server.State.ComFillSeconds = int.MaxValue;
			lobby.OnConnect();
			Until(() => Room("hostId") as string == Player.PlayerId.ToString(), 30, false);
			var peers = (Member(Server, "Bob", 1), Member(Server, "Carl", 2));
			Server.State.ComFillSeconds = 0;
			Until(() => global::MyPage.nextScene == global::MyPage.NextScene.StagePlay, 60, false);
			return peers;
		}

		/// <summary>Three players matched in the lobby (two of them clients on the websocket that follow each sync), the fourth place filled with a computer member, the lobby hands
		/// over to stage play; the first room's battle loads in sync (the monster's and the party's HP in the room's variables), Bob answers right and his hit shows, then this player
		/// answers right and the monster falls: the room's variables, computed on the server from each turn's commands, hold the damage and both right answers, the battle ends in a win
		/// and the next room begins. Through the next rooms to the boss room, whose unison quiz is a Choutatou quiz of the fragment's unison difficulty: Bob's and Carl's picks reach it
		/// over the websocket, this player picks the rest up to the norma, the quiz is judged right and fells the boss, this player is the MVP; after the clear the computer member's
		/// line shows over it (the server's answer to the quiz log waits for it, as the clear effect's animation would), the result is sent and the dungeon ended, the server records
		/// no quest clear, and my page is set to open the Dictionary at the fragment's rarity.</summary>
		[Fact]
		public void FourPlayers_MatchThenBattle_ThroughTheRooms_TheUnisonQuizFellsTheBoss_AndTheResultIsSent()
		{
			var (bob, carl) = MatchedGame();
			using var bobPeer = bob;
			using var carlPeer = carl;
			var topic = (string)bob.Result("topic")["topic"];

			Logs.Clear();
			StopOnException = true;
			var played = Run(RootScene.CoStagePlay(false));
			BattleStdMulti battle = null;
			QuizOX quiz = null;
			Until(() => (battle = Find<BattleStdMulti>()) != null && (quiz = Find<QuizOX>()) != null && Get<UnityEngine.UI.Button>(quiz, "btnMaru").enabled, 60);
			var scene = Find<GamePlayScene>();
			var vars = Vars(Server, topic);
			Assert.Equal(new object[] { 100L, 1800L }, new[] { "roomev.enemy_hp_max", "gmply.party_hp" }.Select(k => vars[k]));
			Assert.Equal(1800u, scene.playerStatus.maxHp);

			AnswerRight(bob, topic, battle);
			Until(() => Convert.ToInt64((vars = Vars(Server, topic))["gmply.member_correct_cnt2"]) == 1 && scene.enemyStatus.currentHp == Convert.ToInt64(vars["roomev.enemy_hp"]) && scene.enemyStatus.currentHp > 0);
			Until(() => (quiz = Find<QuizOX>()) != null && Get<UnityEngine.UI.Button>(quiz, "btnMaru").enabled);
			if (Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") quiz.SetMaru(); else quiz.SetBatsu();
			Until(() => battle == null, 60);
			vars = Vars(Server, topic);
			Assert.Equal(new object[] { 0L, 1L, 1L, 0L }, new[] { "roomev.enemy_hp", "gmply.member_correct_cnt1", "gmply.member_correct_cnt2", "gmply.member_correct_cnt3" }.Select(k => vars[k]));
			Assert.Equal(0u, scene.enemyStatus.currentHp);
			Assert.Equal(BattleBase.BattleResult.Clear, BattleBase.battleResult);
			Until(() => scene.roomId == 2);

			while (scene.roomId < 5)
			{
				Until(() => scene.roomId == 5 || (quiz = Find<QuizOX>()) != null && Get<UnityEngine.UI.Button>(quiz, "btnMaru").enabled, 60);
				if (scene.roomId == 5) break;
				if (Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") quiz.SetMaru(); else quiz.SetBatsu();
				Until(() => Find<QuizOX>() == null || scene.roomId == 5, 60);
			}
			QuizChoutatou2 unison = null;
			Until(() => (unison = Find<QuizChoutatou2>()) != null && Get<object>(unison, "step").ToString() == "CHOOSING", 60);
			var node = Get<System.Xml.XmlNode>(unison, "nodeQuiz");
			Assert.Equal(new[] { "18", "101" }, new[] { "type", "difficult" }.Select(k => node.SelectSingleNode(k).InnerText));
			var right = Get<List<QuizChoutatou2Button>>(Get<QuizChoutatou2Scroll>(Get<QuizChoutatou2UI>(unison, "m_choutatouUI"), "m_scrollCurrent"), "m_buttonList").Where(b => b.GetIsCorrect()).ToList();
			Assert.Equal(32, right.Count);
			int pick = 0;
			var picks = new[] { (bob, 3), (carl, 2) };
			int View(Peer p) => scene.party.ConvertIndexOriginToView(scene.party.GetOriginIndexFromPlayerId(p.Player.PlayerId.ToString()));
			foreach (var (peer, n) in picks)
				for (int k = 0; k < n; k++)
					peer.Publish(topic, "quizsel", new Dictionary<string, object> { ["id"] = scene.party.GetOriginIndexFromPlayerId(peer.Player.PlayerId.ToString()), ["index"] = right[pick++].GetButtonID(), ["time"] = 1L });
			Until(() => picks.All(x => unison.GetCorrectCount()[View(x.Item1)] == x.Item2));
			foreach (var b in right.Skip(pick).TakeWhile(b => Get<object>(unison, "step").ToString() == "CHOOSING"))
			{
				b.PushPlayer();
				Frames(1);
			}
			Until(() => QuizBase.bIsQuizEnd);
			Assert.Equal(QuizBase.JUDGE.CORRECT, QuizBase.jJudge);
			Assert.Equal(32 - 12, unison.GetCorrectCount().Sum());

			var said = new System.Threading.ManualResetEventSlim();
			Server.Log += l => { if (l.StartsWith("api quiz.SendLog")) said.Wait(TimeSpan.FromSeconds(10)); };
			int com = scene.party.ConvertIndexOriginToView(3);
			GameObject Balloon() => Find<IngameChat>() is IngameChat chat ? Get<GameObject[]>(chat, "prevChatBallon")[com] : null;
			Until(() => { if (Balloon() != null && Balloon().GetComponentInChildren<UnityEngine.UI.Text>().text == "やったね！") said.Set(); return played(); }, 60);
			Assert.True(said.IsSet);
			Assert.Equal(0u, scene.enemyStatus.currentHp);
			Assert.True(Get<bool>(scene, "m_IsMvp"));
			Assert.Equal(new[] { "quiz.SendLog", "dungeon.Result", "dungeon.End" }, Sent.TakeLast(3));
			Assert.Equal(201L, ((List<object>)((Dictionary<string, object>)((List<object>)Player.Extra["quiz_log"]).Last())["quiz_id"]).Last());
			Assert.Empty(Player.Dungeon);
			Assert.Equal("Dictionary", global::MyPage.sceneArgs.bootSubSceneName);
			Assert.Equal(QmaEnums.Rarity.Normal, ((System.Collections.Hashtable)global::MyPage.sceneArgs.subSceneArg)["rarity"]);
			Assert.Empty(Errors);
		}

		/// <summary>A matched game's first room, its monster felled by this player's right answers: before the next room the client syncs the room's end with the party,
		/// sending the party's HP and clearing the room's event variables on the server.</summary>
		[Fact]
		public void FirstRoomWon_ItsEndIsSyncedWithTheParty_BeforeTheNextRoom()
		{
			var (bob, carl) = MatchedGame();
			using var bobPeer = bob;
			using var carlPeer = carl;
			var ends = new List<string>();
			Server.Log += l => { if (l.StartsWith("ws <- ") && l.Contains("\"id\":\"" + Player.PlayerId + "\",\"name\":\"game_play.room_end\"")) lock (ends) ends.Add(l); };

			Logs.Clear();
			StopOnException = true;
			Run(RootScene.CoStagePlay(false));
			Until(() => Find<BattleStdMulti>() != null, 60);
			var scene = Find<GamePlayScene>();
			QuizOX quiz = null;
			while (scene.roomId < 2)
			{
				Until(() => scene.roomId == 2 || (quiz = Find<QuizOX>()) != null && Get<UnityEngine.UI.Button>(quiz, "btnMaru").enabled, 60);
				if (scene.roomId == 2) break;
				if (Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") quiz.SetMaru(); else quiz.SetBatsu();
				Until(() => Find<QuizOX>() == null || scene.roomId == 2, 60);
			}
			lock (ends)
			{
				var end = Assert.Single(ends);
				Assert.Contains("\"gmply.party_hp\":" + scene.playerStatus.currentHp, end);
				Assert.Contains("\"unsetmatch\":\"roomev.\"", end);
			}
			Assert.Empty(Errors);
		}
	}
}
