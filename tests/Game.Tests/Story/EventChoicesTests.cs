using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class EventChoicesTests : StoryTest
	{
		/// <summary>A quest story whose script offers two ways (quest_0003): the choices show in their slots, the unused ones are hidden, the picked one leads the script on its branch.</summary>
		[Fact]
		public void AChoiceInAStoryScript_IsOfferedAndTaken()
		{
			SignIn();
			var done = Run(RootScene.co_scene("Story", RootScene.CoSceneOption.SceneEnd, null, null, new global::Story.Args { questScenarilDetail = new QmaTableTypes.QuestScenarioDetail { scenario_id = 1003, script = "quest_0003" } }));
			var story = Find<global::Story>();
			var message = Get<Text>(Get<StoryMessageBox>(story, "m_messageBox"), "m_message");
			EventChoices choices = null;
			int n = 0;
			Until(() => { if (++n % 10 == 0) Click(Get<Button>(story, "m_messegeNextButton")); return (choices = Object.FindObjectOfType<EventChoices>()) != null; });
			Assert.Equal(new[] { "右の道", "左の道" }, Get<Text[]>(choices, "textChoices").Take(2).Select(t => t.text));
			Assert.Equal(new[] { true, true, false, false }, Get<GameObject[]>(choices, "objChoices").Select(o => o.activeSelf));
			Click(Get<Button[]>(choices, "buttonChoices")[1]);
			Until(() => message.text == "左の道だね");
			Assert.True(choices == null);
			n = 0;
			Until(() => { if (++n % 10 == 0) Click(Get<Button>(story, "m_messegeNextButton")); return done(); });
			Assert.Empty(Errors);
		}
	}
}
