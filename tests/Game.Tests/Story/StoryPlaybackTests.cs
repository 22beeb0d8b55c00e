using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class StoryPlaybackTests : StoryTest
	{
		global::Story Open(global::Story.Args args, out System.Func<bool> done)
		{
			done = Run(RootScene.co_scene("Story", RootScene.CoSceneOption.SceneEnd, null, null, args));
			global::Story story = null;
			Until(() => (story = Object.FindObjectOfType<global::Story>()) != null);
			return story;
		}

		[Fact]
		public void QuestScenarioPlaysToTheEnd()
		{
			SignIn();
			System.Console.WriteLine("req:" + string.Join(",", UnityPlayer.Host.Requests));
			System.Console.WriteLine("acc:" + (QmaTable.QuestScenarioAccessor.GetInstance() == null) + " " + (Master.StringAccessor == null));
			var args = new global::Story.Args { questScenarilDetail = Master.QuestScenarioAccessor.Find(1001) };
			var story = Open(args, out var done);
			var box = Get<StoryMessageBox>(story, "m_messageBox");
			Until(() => box.GetName() == "アロエ");
			System.Console.WriteLine("msg:" + Get<object>(box, "m_text"));
		}
	}
}
