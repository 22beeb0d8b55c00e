/*
 * Shows that clearing the first quest adds its story to the world map story list, and that tapping
 * the entry plays the story. Child finds or creates each object along a slash-separated path.
 * Content uses it to build the heading and node templates that the list's scene holds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Data
{
	public class StoryListTests : Game.Tests.Story.StoryTest
	{
		static GameObject Child(Transform parent, string path)
		{
			foreach (var name in path.Split('/'))
			{
				// An object missing from the path is created and parented; one already found is
				// set to the same parent again, which changes nothing.
				var next = parent.Find(name) ?? new GameObject(name).transform;
				next.SetParent(parent, false);
				parent = next;
			}
			return parent.gameObject;
		}

		/// <summary>What the story list's scene file holds: the content with its chapter heading and story node templates.</summary>
		static void Content(GameObject root)
		{
			var content = root.transform;
			Child(content, "Canvas/Scroll View/Viewport/Content/Image/Chapter_Text").AddComponent<TextMeshProUGUI>();
			Child(content, "Canvas/Scroll View/Viewport/Content/node_story/Button").AddComponent<Button>();
			foreach (var t in new[] { "Text_number", "Text_title" }) Child(content, "Canvas/Scroll View/Viewport/Content/node_story/Button/" + t).AddComponent<TextMeshProUGUI>();
		}

		[Fact]
		public void AClearedQuest_ListsTheStoryBeforeIt_WhichPlays()
		{
			SignIn();
			// Marks quest 1/1 cleared in the player data before My Page's update info is sent.
			Player.Dungeon["1/1"] = 1L;
			Send(f => GameRequest.User.GetMyRoomUpdateInfo(f));
			SceneContent("WorldMapStory", Content);
			var screen = new GameObject("Screen").AddComponent<MyPageSceneBase>();
			Frames(2);
			screen.AddSubScene("WorldMapStory", null, null);
			var list = Find<WorldMapStory>();
			Until(() => list.transform.Find("Canvas/Scroll View/Viewport/Content/node_story0") != null);
			var content = list.transform.Find("Canvas/Scroll View/Viewport/Content");
			Assert.Equal("CHAPTER1", content.Find("Image/Chapter_Text").GetComponent<TextMeshProUGUI>().text);
			Assert.Equal("Prologue", content.Find("node_story0/Button/Text_title").GetComponent<TextMeshProUGUI>().text);
			Click(content.Find("node_story0/Button").GetComponent<Button>());
			global::Story story = null;
			// The story's message box fills in after the story opens, so the wait also requires
			// non-empty text.
			Until(() => (story = Object.FindObjectOfType<global::Story>()) != null && Get<Text>(Get<StoryMessageBox>(story, "m_messageBox"), "m_message").text != "");
			Assert.Equal("今日は3問だよ", Get<Text>(Get<StoryMessageBox>(story, "m_messageBox"), "m_message").text);
		}
	}
}
