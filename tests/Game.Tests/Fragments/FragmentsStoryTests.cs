/*
 * Tests the fragment story list for one character. Layout builds the objects the scene file holds.
 * OpenStory refreshes user data, registers that layout and the Story scene's content, opens the
 * list and switches to a tab. PlayThrough taps through a playing story until the Story scene has
 * unloaded a given number of times. The first test walks one story from unread through reading
 * (read 1), taking its reward (read 2) and replaying it, counting each request; the second checks
 * that a story stays locked when its fragment is not owned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public class FragmentsStoryTests : FragsellTest
	{
		/// <summary>What the scene file holds: the back button, the six rarity/event tabs with their cursor and badge, the row template with its buttons, texts and icon holders.</summary>
		static void Layout(GameObject root)
		{
			var story = root.GetComponent<FragmentsStory>();
			var back = new GameObject("Button_Back", typeof(Button));
			back.transform.SetParent(root.transform, false);
			back.transform.SetAsFirstSibling();
			// Six tabs, each with a "Cursol" child and the "check" badge that Badge reads.
			Set(story, "m_tagGroupObjs", Enumerable.Range(0, 6).Select(i =>
			{
				var tab = new GameObject("Tab" + i, typeof(Button));
				tab.transform.SetParent(root.transform, false);
				foreach (var n in new[] { "Cursol", "check" }) new GameObject(n).transform.SetParent(tab.transform, false);
				return tab;
			}).ToArray());
			// The child names built under m_NodeSrc are the paths Action, Shown and the disable
			// check look up, so a renamed child breaks those lookups.
			var node = Get<GameObject>(story, "m_NodeSrc");
			var row = Child(node, "Button");
			Child(row, "TextMeshPro Text").AddComponent<TextMeshProUGUI>();
			foreach (var n in new[] { "Button_uketori", "Button_saisei", "Button_saisei_clear" }) Child(Child(row, n), "Button_Back").AddComponent<Button>();
			foreach (var n in new[] { "FragmentsThumbnail_pos", "ItemThumbnail_pos", "disable" }) Child(row, n);
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		FragmentsStory OpenStory(int tab)
		{
			Refresh();
			SceneContent("FragmentsStory", Layout);
			// Both contents must be registered before the list opens, since playing a story loads
			// the Story scene.
			SceneContent("Story", Game.Tests.Story.StoryTest.Content);
			var story = Open<FragmentsStory>("FragmentsStory", new Hashtable { ["chara"] = QmaEnums.CharaId.Kaile });
			// m_NodeObj stays null until the list has built its rows; only then is the tab
			// clicked.
			Until(() => Get<List<GameObject>>(story, "m_NodeObj") != null);
			Click(Tabs(story)[tab].GetComponent<Button>());
			return story;
		}

		/// <summary>Taps the story's messages on until the Story scene has closed the n-th time; what they showed.</summary>
		static List<string> PlayThrough(int n)
		{
			var shown = new List<string>();
			Until(() =>
			{
				var play = Object.FindObjectOfType<global::Story>();
				// Advancing on every tenth frame only gives each message time to appear before it
				// is recorded and the next button pressed.
				if (play != null && Time.frameCount % 10 == 0) { shown.Add(Get<Text>(Get<StoryMessageBox>(play, "m_messageBox"), "m_message").text); Click(Get<Button>(play, "m_messegeNextButton")); }
				// Counting unloads, not just finding one, lets the replay wait for the second
				// unload.
				return UnityPlayer.Host.Scenes.Count(x => x == "unload Story") == n;
			});
			return shown;
		}

		static GameObject[] Tabs(FragmentsStory story) => Get<GameObject[]>(story, "m_tagGroupObjs");
		static GameObject[] Rows(FragmentsStory story) => Get<List<GameObject>>(story, "m_NodeObj").ToArray();
		static GameObject Row(FragmentsStory story, string title) => Rows(story).Single(r => r.GetComponentInChildren<TextMeshProUGUI>().text == title);
		static Button Action(GameObject row, string name) => row.transform.Find("Button/" + name + "/Button_Back").GetComponent<Button>();
		static bool Shown(GameObject row, string name) => row.transform.Find("Button/" + name).gameObject.activeSelf;
		static bool Badge(FragmentsStory story, int tab) => Tabs(story)[tab].transform.Find("check").gameObject.activeSelf;

		[Fact]
		public void OwnedFragmentsStory_IsReadThenItsRewardTaken_AndThenOffersAReplay()
		{
			Fragment(1, 10302);
			var story = OpenStory(2);
			Assert.Equal(new[] { "The ribbon's promise", "A lost letter" }, Rows(story).Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
			// The badge marks tab 2 as holding an unread story; tab 0 has none.
			Assert.True(Badge(story, 2));
			Assert.False(Badge(story, 0));
			var locked = Row(story, "A lost letter");
			Assert.False(Action(locked, "Button_saisei").interactable);
			// The second story is locked: its play button is off and the disable overlay shows.
			Assert.True(locked.transform.Find("Button/disable").gameObject.activeSelf);
			Click(Action(Row(story, "The ribbon's promise"), "Button_saisei"));
			Until(() => Count("character.ReadScenario") == 1);
			// Reading sets the scenario's read state to 1; taking the reward later raises it to 2.
			Assert.Equal(1L, Player.Scenarios.Single()["read"]);
			Assert.Contains("このリボン、覚えてる？", PlayThrough(1));
			Until(() => Shown(Row(story, "The ribbon's promise"), "Button_uketori"));
			Assert.Equal("The ribbon's promise", Rows(story)[0].GetComponentInChildren<TextMeshProUGUI>().text);
			Click(Action(Row(story, "The ribbon's promise"), "Button_uketori"));
			Until(() => Count("character.GetScenarioReward") == 1);
			Assert.Equal(2L, Player.Scenarios.Single()["read"]);
			// The reward adds two of item 10000.
			Assert.Equal(2L, Player.Items.Single(i => (long)i["item_id"] == 10000)["num"]);
			Until(() => Object.FindObjectOfType<RewardDialogPrefab>() != null);
			Click(Get<Button>(Object.FindObjectOfType<RewardDialogPrefab>(), "close"));
			// m_bRewardCalled turns true after the reward dialog closes; only then is the row
			// rechecked.
			Until(() => Get<bool>(story, "m_bRewardCalled"));
			var read = Row(story, "The ribbon's promise");
			Assert.True(Shown(read, "Button_saisei_clear"));
			Assert.False(Shown(read, "Button_saisei"));
			Assert.False(Badge(story, 2));
			Click(Action(read, "Button_saisei_clear"));
			PlayThrough(2);
			// Replaying through the clear button plays the story again without another
			// ReadScenario request.
			Assert.Equal(1, Count("character.ReadScenario"));
		}

		[Fact]
		public void WithoutTheFragment_ItsStoryIsLocked_AndOtherTabsHoldNone()
		{
			var story = OpenStory(2);
			Assert.All(Rows(story), r => Assert.False(Action(r, "Button_saisei").interactable));
			Assert.False(Badge(story, 2));
			// Without the fragment no scenario is cached, and tab 3 has no rows at all.
			Assert.Empty(ResponseCacheBase<ScenarioCache>.Instance.List);
			Click(Tabs(story)[3].GetComponent<Button>());
			Assert.Empty(Rows(story));
		}
	}
}
