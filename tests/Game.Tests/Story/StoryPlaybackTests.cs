/*
 * Plays the Story scene end to end through its own UI. Each test opens it with a quest, event or
 * character scenario, waits for the first message, then taps the next button until a given back
 * log size or the end of the script. Open stores the found Story component and a completion
 * predicate. Box, Message and Log read named private fields through Get on every use, so they
 * always show the current state. Checks cover speaker names, message text, back log entries, BGM,
 * display modes, scene unloads and the server's read flag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class StoryPlaybackTests : StoryTest
	{
		global::Story m_Story;
		System.Func<bool> m_Done;

		/// <summary>
		/// Keeps the coroutine's completion predicate in m_Done, then waits until a Story component
		/// exists, since m_Story is null until the scene has loaded.
		/// </summary>
		void Open(global::Story.Args args)
		{
			m_Done = Run(RootScene.co_scene("Story", RootScene.CoSceneOption.SceneEnd, null, null, args));
			Until(() => (m_Story = Object.FindObjectOfType<global::Story>()) != null);
		}

		StoryMessageBox Box => Get<StoryMessageBox>(m_Story, "m_messageBox");
		string Message => Get<Text>(Box, "m_message").text;
		/// <summary>
		/// Holds one node per message shown so far, so its Count is how far the script has
		/// advanced.
		/// </summary>
		List<StoryBackLogNode> Log => Get<List<StoryBackLogNode>>(Get<StoryBackLog>(m_Story, "m_backLog"), "m_logList");

		/// <summary>Taps the message area every few frames until the condition holds.</summary>
		void TapUntil(System.Func<bool> cond)
		{
			int n = 0;
			// Taps only every tenth poll, so the message gets frames between taps instead of a tap
			// on every poll.
			Until(() => { if (++n % 10 == 0) Click(Get<Button>(m_Story, "m_messegeNextButton")); return cond(); });
		}

		[Fact]
		public void QuestScenarioPlaysItsScriptAndLeaves()
		{
			SignIn();
			Open(new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1001) });
			// The first message shows some frames after the scene loads, so tests wait for
			// non-empty text before checking it.
			Until(() => Message != "");
			Assert.Equal("アロエ", Box.GetName());
			Assert.Equal("今日は3問だよ", Message);
			Assert.True(USnd.UsndManager.IsPlayingLabel("BGM_STORY"));
			Assert.NotNull(Get<GameObject>(m_Story, "m_goBgIllustPrefab"));
			TapUntil(() => Log.Count == 2);
			Assert.Equal("よろしくね", Message);
			TapUntil(() => Log.Count == 3);
			// After three messages the back log holds all of them, in script order.
			Assert.Equal(new[] { "今日は3問だよ", "よろしくね", "おしまい" }, Log.Select(l => l.message));
			TapUntil(m_Done);
			// Ending the script unloads the scene and stops its BGM.
			Assert.Contains("unload Story", UnityPlayer.Host.Scenes);
			Assert.False(USnd.UsndManager.IsPlayingLabel("BGM_STORY"));
		}

		/// <summary>
		/// Picks the first button in the top dialog that is active in the hierarchy and has a child
		/// text, inactive children included, equal to the label. First throws if no button matches.
		/// </summary>
		static Button DialogButton(string label) =>
			TopDialog().GetComponentsInChildren<Button>(true).First(b => b.gameObject.activeInHierarchy && b.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == label));

		[Fact]
		public void SkipAsksFirstAndEndsTheStoryOnYes()
		{
			SignIn();
			Open(new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1001) });
			Until(() => Message != "");
			Click(Get<Button>(m_Story, "m_skipButton"));
			Until(() => TopDialog() != null);
			Assert.Equal("Skip the whole story?", Get<TMPro.TextMeshProUGUI>(TopDialog(), "m_message").text);
			// No closes the dialog and leaves the story running: 30 frames later it still has not
			// ended.
			Click(DialogButton("No"));
			Until(() => TopDialog() == null);
			Frames(30);
			Assert.False(m_Done());
			Click(Get<Button>(m_Story, "m_skipButton"));
			Until(() => TopDialog() != null);
			Click(DialogButton("Yes"));
			Until(m_Done);
			// Yes ends the story at once. Only one unload is recorded, and the back log still
			// holds just the first message because no later line was shown.
			Assert.Single(UnityPlayer.Host.Scenes, "unload Story");
			Assert.Equal("今日は3問だよ", Log.Single().message);
		}

		[Fact]
		public void BackLogOpensOverTheMessageAndCloses()
		{
			SignIn();
			Open(new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1001) });
			Until(() => Message != "");
			var log = Get<StoryBackLog>(m_Story, "m_backLog");
			Assert.False(log.IsOpen());
			Click(Get<Button>(m_Story, "m_backLogButton"));
			// The back log opens in the same frame as the click and already lists the first
			// speaker. Closing is awaited, and the message underneath is unchanged.
			Assert.True(log.IsOpen());
			Assert.Equal(new[] { "アロエ" }, Log.Select(l => l.name));
			Frames(2);
			Click(log.m_buttonLogEnd);
			Until(() => !log.IsOpen());
			Assert.Equal("今日は3問だよ", Message);
		}

		[Fact]
		public void WithoutArgsTheFirstCharacterScenarioPlaysInIllustAndStandModes()
		{
			SignIn();
			// With no args the scene picks its own scenario; the first character scenario is
			// expected.
			m_Done = Run(RootScene.co_scene("Story"));
			Until(() => (m_Story = Object.FindObjectOfType<global::Story>()) != null);
			Until(() => Message != "");
			Assert.Equal("はじめまして", Message);
			// The first line shows in illustration mode, with the illustration root active and the
			// footer hidden. The second line switches to stand mode, which swaps both and uses
			// font size 80.
			Assert.True(Get<Transform>(m_Story, "m_eventIllustRoot").gameObject.activeSelf);
			Assert.False(Get<GameObject>(m_Story, "m_footer").activeSelf);
			TapUntil(() => Log.Count == 2);
			Assert.Equal("これからよろしくね", Message);
			Assert.Equal(80, Get<Text>(Box, "m_message").fontSize);
			Assert.False(Get<Transform>(m_Story, "m_eventIllustRoot").gameObject.activeSelf);
			Assert.True(Get<GameObject>(m_Story, "m_footer").activeSelf);
			TapUntil(m_Done);
		}

		[Fact]
		public void EventScenarioPlaysThenIsMarkedReadOnce()
		{
			SignIn();
			var detail = Master.EvEventScenarioAccessor.Find(5001);
			Open(new global::Story.Args { eventScenarilDetail = detail });
			Until(() => Message != "");
			Assert.Equal("イベント開始だよ", Message);
			TapUntil(m_Done);
			// ReadScenario returns first = 1 on the first call and 0 on the repeat, and the
			// scenario id lands in the player's read set.
			var first = Send(f => GameRequest.EventItemDrop.ReadScenario(detail.scenario_id, f, null, null));
			Assert.Equal(1L, System.Convert.ToInt64(((System.Collections.Generic.Dictionary<string, object>)first.Response["result"])["first"]));
			var again = Send(f => GameRequest.EventItemDrop.ReadScenario(detail.scenario_id, f, null, null));
			Assert.Equal(0L, System.Convert.ToInt64(((System.Collections.Generic.Dictionary<string, object>)again.Response["result"])["first"]));
			Assert.Contains(5001L, Player.EventScenariosRead);
		}

		[Fact]
		public void StackedOnAScreenAsCallersDoItCallsBackWhenItEnds()
		{
			SignIn();
			var screen = new GameObject("Screen").AddComponent<MyPageSceneBase>();
			Frames(2);
			bool ended = false;
			// This is the path callers use: the story is stacked on a MyPageSceneBase and reports
			// its end through the callback. m_Done is replaced by that flag.
			screen.AddSubScene("Story", new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1001) }, _ => ended = true);
			Until(() => (m_Story = Object.FindObjectOfType<global::Story>()) != null);
			Until(() => Message != "");
			m_Done = () => ended;
			TapUntil(m_Done);
			Assert.Equal(3, Log.Count);
			// The unload may come after the callback, so it is awaited.
			Until(() => UnityPlayer.Host.Scenes.Contains("unload Story"));
		}

		[Fact]
		public void UnknownNamesFallBackAndLongLinesWrapAt19()
		{
			SignIn();
			Open(new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1002) });
			Until(() => Message != "");
			// A speaker with no known position falls back to the right side.
			Assert.Equal(QScript.Function.ADV.CharaPos.Right, Get<StoryCharaManager>(m_Story, "m_charaManager").FindCharaPos("村人（男）"));
			var lines = Message.Split('\n');
			// Every wrapped line is at most 19 characters, and joining the lines gives back the
			// source text, so wrapping only inserts newlines.
			Assert.True(lines.Length > 1 && lines.All(l => l.Length <= 19), Message);
			Assert.Equal("ルキアとの長い長い長い長い長い長い長い長いお話です", string.Concat(lines));
			TapUntil(m_Done);
		}

		[Fact]
		public void TheLostLetterFragmentStoryPlaysItsScript()
		{
			SignIn();
			// Character scenarios arrive through their own Args field and play the same way.
			Open(new global::Story.Args { characterScenarilDetail = Master.CharacterScenarioAccessor.Find(20202) });
			Until(() => Message != "");
			Assert.Equal("カイル", Box.GetName());
			Assert.Equal("手紙をなくしちゃったんだ", Message);
			TapUntil(() => Log.Count == 2);
			Assert.Equal("一緒に探してくれる？", Message);
			TapUntil(m_Done);
		}
	}
}
