/*
 * Tests the in-battle chat scene on a matched multiplayer game. Matched() drives the server
 * through entry, game start and dungeon creation on a websocket channel and fills the game control
 * from the event that carries the dungeon; stage play is then started and the tests wait for the
 * chat scene. ChatContent is hooked on sceneLoaded around each test to add the nodes the chat code
 * looks up, and is unhooked in finally so later scene loads stay untouched.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Multi
{
	public class IngameChatTests : Game.Tests.GamePlay.GamePlayTest
	{
		/// <summary>Runs before the base set-up: the power that earlier tests captured would start the power animation on the first reply.</summary>
		readonly object m_Fresh = ForgetPower();
		/// <summary>
		/// Clears TotalPowerCapture's private static "instance" by reflection; it returns null only
		/// so it can be used as a field initializer.
		/// </summary>
		static object ForgetPower() { typeof(TotalPowerCapture).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null); return null; }

		/// <summary>What the lobby hands over once matched (its own hand-over sits behind its "finish"/"go" animator waits).</summary>
		QmaWsGameControl Matched()
		{
			// The deck has to exist before Co enters the room with it.
			Deck();
			bool done = false;
			Run(Co(() => done = true));
			// The flag is set by Co's last step, so waiting for it means the game control is fully
			// filled.
			Until(() => done);
			return Object.FindObjectOfType<QmaWsGameControl>();
		}

		System.Collections.IEnumerator Co(System.Action end)
		{
			// The socket must exist before a channel can be made on it.
			yield return QmaWebsocketObject.CoCreateWebsocket();
			var channel = QmaWsChannelObject.Create(QmaWebsocketObject.GetWebsocketObject(), "matching channel");
			var wsgc = QmaWsGameControl.AddModule(channel);
			Dictionary<string, object> got = null;
			// Only the event carrying "dungeon" also holds the deck and key the control needs.
			channel.eventRouter.AddEventCallback((d, a, kw) => { if (kw.ContainsKey("dungeon")) got = kw; });
			var entry = new CoroutineOutParameter<QmaWsCallControl.CallResult>();
			// Enters as chara 0 for fragment 10101 before the game is started.
			yield return channel.eventRouter.CallEntry((QmaEnums.CharaId)0, 10101, entry);
			foreach (var proc in new[] { "multi.StartGame", "multi.CreateDungeon" })
				yield return new QmaWsCallControl(channel.socket.connection).Call(proc, new System.Collections.Hashtable());
			yield return new WaitUntil(() => got != null);
			wsgc.m_DeckData = got["deck"];
			wsgc.m_DungeonData = got["dungeon"];
			wsgc.m_Key = got["key"].ToString();
			// The seed sits in dungeon.room_info.quest_property.rand_seed; it is read as text and
			// parsed to int.
			wsgc.m_Seed = int.Parse((((Dictionary<string, object>)((Dictionary<string, object>)got["dungeon"])["room_info"])["quest_property"] as Dictionary<string, object>)["rand_seed"].ToString());
			wsgc.party = GamePlayUtil.MakeDeckMember((System.Collections.IList)((Dictionary<string, object>)got["deck"])["deck_info"], true);
			end();
		}

		/// <summary>What the chat scene file holds: the command page template's node layout, the page dots' text.</summary>
		internal static void ChatContent(UnityEngine.SceneManagement.Scene s, UnityEngine.SceneManagement.LoadSceneMode m)
		{
			// The handler sees every loaded scene, so all but IngameChat are left alone.
			if (s.name != "IngameChat") return;
			var chat = s.GetRootGameObjects()[0].GetComponent<IngameChat>();
			// Builds serifNode/Button_command/Image_fuki/serifText under commandNodePage; the test
			// finds the button text by that same path.
			Transform node = new GameObject("serifNode").transform;
			node.SetParent(Get<GameObject>(chat, "commandNodePage").transform, false);
			var button = new GameObject("Button_command", typeof(Button)).transform;
			button.SetParent(node, false);
			var fuki = new GameObject("Image_fuki").transform;
			fuki.SetParent(button, false);
			new GameObject("serifText", typeof(Text)).transform.SetParent(fuki, false);
			// The page dots get a Text component so they have text to write.
			Get<UIPageDot>(chat, "commandPagedot").gameObject.AddComponent<Text>();
		}

		[Fact]
		public void ChatLineGoesOutOnTheTagAndShowsABalloonOverTheSpeaker()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += ChatContent;
			try
			{
				var wsgc = Matched();
				var heard = new List<object>();
				// Records the talk_id of each ingame_chat tag the channel sends, to check what the
				// click published.
				wsgc.channel.eventRouter.AddTagEventCallback("ingame_chat", (t, d, data) => heard.Add(data["talk_id"]));
				Run(RootScene.CoStagePlay(false));
				IngameChat chat = null;
				Until(() => (chat = Find<IngameChat>()) != null && Get<List<Button>>(chat, "buttonList").Count > 0, 60, false);
				var buttons = Get<List<Button>>(chat, "buttonList");
				// Seven command buttons spread over two command pages.
				Assert.Equal(7, buttons.Count);
				Assert.Equal(2u, Get<uint>(chat, "m_CountCommandPage"));
				Assert.Equal("ナイス！", buttons[1].transform.Find("Image_fuki/serifText").GetComponent<Text>().text);

				buttons[1].onClick.Invoke();
				// A click disables every button until the balloon has run its course.
				Assert.All(buttons, b => Assert.False(b.interactable));
				// Balloon slots are indexed by the speaker's view index, found from this client's
				// own member id.
				int view = wsgc.party.GetViewIndexFromPlayerId(wsgc.channel.memberList.myId);
				Until(() => Get<GameObject[]>(chat, "prevChatBallon")[view] != null, 20, false);
				// Button 1 sent talk_id 2, exactly once.
				Assert.Equal(new object[] { 2L }, heard);
				Assert.Equal("ナイス！", Get<GameObject[]>(chat, "prevChatBallon")[view].GetComponentInChildren<Text>().text);
				Until(() => buttons.All(b => b.interactable), 20, false);
				// Unity's == treats a destroyed object as null, so this checks the command page
				// was destroyed.
				Assert.True(Get<GameObject>(chat, "commandNodePage") == null);
			}
			finally { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= ChatContent; }
		}

		/// <summary>Once the battle's voices are set up, a chat line's balloon stays its minimum time (and while its voice plays), then plays its "out" and goes.</summary>
		[Fact]
		public void ABalloonStaysItsTimeThenGoes()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += ChatContent;
			try
			{
				var wsgc = Matched();
				Run(RootScene.CoStagePlay(false));
				IngameChat chat = null;
				// Also waits for the battle voices' play slots, so the balloon is timed with
				// voices set up, as the summary requires.
				Until(() => (chat = Find<IngameChat>()) != null && Find<GamePlayScene>()?.battleVoice.playSlotList != null && Get<List<Button>>(chat, "buttonList").Count > 0, 60);
				var buttons = Get<List<Button>>(chat, "buttonList");
				// A click only counts once all buttons are interactable.
				Until(() => buttons.All(b => b.interactable));
				buttons[1].onClick.Invoke();
				int view = wsgc.party.GetViewIndexFromPlayerId(wsgc.channel.memberList.myId);
				GameObject balloon = null;
				Until(() => (balloon = Get<GameObject[]>(chat, "prevChatBallon")[view]) != null && balloon.GetComponentInChildren<Text>().text == "ナイス！");
				// The time the balloon's text appeared; the gap to its "out" state must reach
				// serifMinTime.
				float shown = Time.time;
				var animator = balloon.GetComponent<Animator>();
				Until(() => animator.GetCurrentAnimatorStateInfo(0).IsName("out"));
				Assert.True(Time.time - shown >= Get<float>(chat, "serifMinTime"));
				// Unity's null check also matches the destroyed balloon.
				Until(() => balloon == null);
			}
			finally { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= ChatContent; }
		}
	}
}
