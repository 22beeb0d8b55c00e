using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Story
{
	/// <summary>The Story scene holds its message parts as its scene file does.</summary>
	public abstract class StoryTest : JobTest
	{
		protected StoryTest() { SceneContent("Story", Content); }

		/// <summary>What the Story scene file holds inside: its message box with its text effect and name, its back log.</summary>
		internal static void Content(GameObject root)
		{
			var story = root.GetComponent<global::Story>();
			var box = Get<StoryMessageBox>(story, "m_messageBox");
			var text = Get<Text>(box, "m_message");
			Set(box, "m_textEffect", text.gameObject.AddComponent<TextEffect>());
			var name = new GameObject("nameText");
			name.transform.SetParent(box.transform, false);
			name.AddComponent<TMPro.TextMeshProUGUI>();
			text.gameObject.SetActive(true);
			box.gameObject.SetActive(true);
			var log = Get<StoryBackLog>(story, "m_backLog");
			log.m_backLogNodeSrc.AddComponent<StoryBackLogNode>();
			log.gameObject.SetActive(true);
		}
	}
}
