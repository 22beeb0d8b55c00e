using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Multi
{
	public class MatchingLobbyTests : Game.Tests.Fragments.FragmentsTest
	{
		readonly List<string> errors = new List<string>();

		MatchingLobby Lobby()
		{
			Application.logMessageReceived += (m, st, t) => { if ((t == LogType.Exception || t == LogType.Error) && !st.Contains("SoundPlayer.LoadVoiceDeferred") && !st.Contains("StatusTable.Init")) errors.Add(m + "\n" + st); };
			QmaTable.AvatarPartsTable.Load();
			Deck();
			ResponseCacheBase<AlbumCache>.Instance.Parse(new Dictionary<string, object> { ["refresh"] = new List<object> { new Dictionary<string, object> { ["album_id"] = 10101L, ["fragments_id"] = 10101L,
				["get_flag"] = 1L, ["level"] = 0L, ["multi_count"] = 0L, ["max_count"] = 10L, ["bonus_type1"] = 0L, ["bonus_total1"] = 0L, ["bonus_all1"] = 0L, ["bonus_type2"] = 0L, ["bonus_total2"] = 0L, ["bonus_all2"] = 0L, ["get_date"] = "2026-01-01 00:00:00" } } });
			SceneContent("MatchingLobby", root =>
			{
				var lobby = root.GetComponent<MatchingLobby>();
				Set(lobby, "m_MatchingMessage", new GameObject("message").AddComponent<TextMeshProUGUI>());
				Fill(root);
			});
			var param = new MatchingLobby.Parameter();
			param.SetFragmentsChallengeMatching(10101);
			var found = Open<MatchingLobby>("MatchingLobby", param);
			EngineLoop.Run(60);
			Assert.True(errors.Count == 0, string.Join("\n----\n", errors.Take(3)));
			return found;
		}

		/// <summary>What the scene and prefab files hold in the arrays of their components: one blank object per slot.</summary>
		static new void Fill(GameObject root)
		{
			foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
				for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(Any | System.Reflection.BindingFlags.DeclaredOnly))
					{
						var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
						if (et == null || f.IsStatic || f.GetValue(c) != null || !f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0 || !(typeof(Component).IsAssignableFrom(et) || et == typeof(GameObject))) continue;
						var arr = System.Array.CreateInstance(et, 1);
						var go = new GameObject(f.Name);
						go.transform.SetParent(c.transform, false);
						arr.SetValue(et == typeof(GameObject) ? go : et == typeof(Transform) ? go.transform : go.AddComponent(et == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : et), 0);
						f.SetValue(c, arr);
					}
		}

		List<string> Calls()
		{
			var calls = new List<string>();
			Server.Log += l => { lock (calls) if (l.StartsWith("ws <- [48")) calls.Add(l.Split('"')[1]); };
			return calls;
		}

		static object Room(string property)
		{
			var room = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b.GetType().Name == "QmaWsMatchingRoom");
			return room?.GetType().GetProperty(property).GetValue(room);
		}

		[Fact]
		public void AloneTheHostIsFilledWithComputersAndTheDungeonArrives()
		{
			var lobby = Lobby();
			var calls = Calls();
			lobby.OnConnect();
			Until(() => Room("isRecvCreateDungeon") is true, 60);
			Assert.Equal(new[] { "multi.Disconnect", "multi.Entry", "multi.EntryCheck", "multi.EntryCheck", "multi.StartGame", "multi.CreateDungeon" }, calls);
			Assert.Equal(Player.PlayerId.ToString(), Room("hostId"));
			var deck = (IList<object>)((Dictionary<string, object>)Room("deckData"))["deck_info"];
			var party = GamePlayUtil.MakeDeckMember((System.Collections.IList)deck, true);
			Assert.Equal(new[] { "Tester", "ダミー2", "ダミー3", "ダミー4" }, Enumerable.Range(0, 4).Select(i => party.GetStatusFromView(i).name).OrderBy(n => n));
			Assert.Equal(3L, ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)Room("dungeonData"))["room_info"])["quest_property"])["play_type"]);
			Assert.True(errors.Count == 0, string.Join("\n----\n", errors.Take(3)));
		}
	
		[Fact]
		public void GameStartRequestStartsWithoutWaitingForTheEntryChecks()
		{
			var lobby = Lobby();
			var calls = Calls();
			lobby.OnConnect();
			Until(() => Room("hostId") as string == Player.PlayerId.ToString());
			lobby.OnGameStart();
			Until(() => Room("isRecvCreateDungeon") is true, 60);
			Assert.Equal(new[] { "multi.Disconnect", "multi.Entry", "multi.StartGame", "multi.CreateDungeon" }, calls);
		}

		[Fact]
		public void DisconnectLeavesTheRoomClosesTheSocketAndReturnsToTheEntry()
		{
			var lobby = Lobby();
			var calls = Calls();
			var connect = Get<Button>(lobby, "m_BtnConnect");
			lobby.OnConnect();
			Assert.False(connect.interactable);
			Until(() => Get<Button>(lobby, "m_BtnAbort").interactable);
			Assert.Single(Server.State.MultiRooms);
			lobby.OnDisconnect();
			Until(() => connect.interactable);
			Assert.Equal(new[] { "multi.Disconnect", "multi.Entry", "multi.ExitRoom" }, calls);
			Assert.Empty(Server.State.MultiRooms);
			Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MultiWork").IsValid());
			Assert.Equal(Master.StringAccessor.Get("MATCHING_ENTRY"), Get<TMP_Text>(lobby, "m_MatchingMessage").text);
			Assert.True(errors.Count == 0, string.Join("\n----\n", errors.Take(3)));
		}
	
		[Fact]
		public void MembersJoinAndLeaveThenBothPlayersShareTheDungeon()
		{
			var lobby = Lobby();
			var calls = Calls();
			lobby.OnConnect();
			Until(() => Room("hostId") as string == Player.PlayerId.ToString());
			using var bob = new Peer(Server, "Bob");
			bob.Call("multi.Entry", new Dictionary<string, object> { ["chara_id"] = 2L, ["fragments_id"] = 10101L });
			Until(() => ((List<string>)Room("memberList")).Count == 2);
			bob.Call("multi.ExitRoom");
			Until(() => ((List<string>)Room("memberList")).Count == 1);
			Until(() => calls.Count(c => c == "multi.Disconnect") == 2);
			bob.Call("multi.Entry", new Dictionary<string, object> { ["chara_id"] = 2L, ["fragments_id"] = 10101L });
			Until(() => ((List<string>)Room("memberList")).Count == 2 && bob.Result("topic") != null);
			Assert.Equal(Player.PlayerId.ToString(), bob.Result("host_id")["host_id"]);

			lobby.OnGameStart();
			var topic = (string)bob.Result("topic")["topic"];
			Until(() => Server.State.MultiRooms.Single().Status == 3);
			EngineLoop.Run(30);
			Assert.Null(Room("dungeonData"));
			bob.Publish(topic, "sync", new Dictionary<string, object> { ["id"] = bob.Player.PlayerId.ToString(), ["name"] = "MatchEnd" });
			Until(() => Room("isRecvCreateDungeon") is true, 60);
			var deck = (IList<object>)((Dictionary<string, object>)Room("deckData"))["deck_info"];
			Assert.Equal(new object[] { Player.PlayerId.ToString(), bob.Player.PlayerId.ToString() }, deck.Select(m => ((Dictionary<string, object>)m)["player_id"]));
			Assert.True(errors.Count == 0, string.Join("\n----\n", errors.Take(3)));
		}
	
		[Fact]
		public void RefusedEntryShowsTheServersMessageThenReturnsToTheEntry()
		{
			var lobby = Lobby();
			Server.State.Maintenance = new Dictionary<string, object> { ["title"] = "Maintenance", ["body"] = "closed for repairs" };
			lobby.OnConnect();
			Dialog dialog = null;
			Until(() => (dialog = Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == "closed for repairs"))) != null);
			var connect = Get<Button>(lobby, "m_BtnConnect");
			EngineLoop.Run(200);
			Assert.False(connect.interactable);
			dialog.GetComponentsInChildren<Button>(true).First(b => b.gameObject.activeInHierarchy).onClick.Invoke();
			Until(() => connect.interactable);
			Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName("MultiWork").IsValid());
			Assert.Empty(Server.State.MultiRooms);
		}
	}
}
