using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class TutorialNaviTests : Game.Tests.MyPage.MyPageTest
	{
		public TutorialNaviTests() => Game.Tests.MyPage.MyPageHubTests.MyPageLayout(Fill);

		/// <summary>At the map step my page builds the deck's avatars, then the navigator plays Tutorial8_0 a message a tap, and its last cut opens the world map.</summary>
		[Fact]
		public void AtTheMapStep_MyPagesTutorialScript_PlaysItsMessagesTapByTap_ThenOpensTheWorldMap()
		{
			SignIn(QmaEnums.TutorialStep.MypageToWorldmap);
			SceneManager.LoadSceneAsync("MyPage", LoadSceneMode.Additive);
			var script = Find<TutorialScript>();
			string Message() => Get<Text>(script.GetComponentsInChildren<StoryMessageBox>().Last(), "m_message").text;
			Until(() => Message() == "準備ができたわね");
			Assert.Equal(4, Object.FindObjectsOfType<QmaAvatarFaceAnimReceiver>().Length);
			Assert.NotNull(script.GetComponentInChildren<MetisModel>());
			Frames(10);
			Assert.Equal("準備ができたわね", Message());
			Tap();
			Until(() => Message() == "ワールドマップへ行きましょう");
			Assert.DoesNotContain("load WorldMap", UnityPlayer.Host.Scenes);
			Tap();
			Until(() => UnityPlayer.Host.Scenes.Contains("load WorldMap"));
		}
	}
}
