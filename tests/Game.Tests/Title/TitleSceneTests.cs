using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Title
{
	public class TitleSceneTests : TitleTest
	{
		CoroutineOutParameter<TitleScene.Output> m_Output = new CoroutineOutParameter<TitleScene.Output>();
		bool m_Ended;

		TitleScene Open()
		{
			QmaRequest.Instance.StartCoroutine(Wrap());
			TitleScene title = null;
			Assert.True(Until(() => (title = Object.FindObjectOfType<TitleScene>()) != null));
			return title;
		}

		System.Collections.IEnumerator Wrap()
		{
			yield return TitleScene.ExecScene(m_Output, false, false, false);
			m_Ended = true;
		}

		[Fact]
		public void GameStart_NewDevice_SignsUpDownloadsAndLeavesTheTitle()
		{
			var title = Open();
			title.OnGameStart();
			Assert.True(Until(() => Object.FindObjectOfType<Confirmation>() != null), string.Join(",", Sent));
			Object.FindObjectOfType<Confirmation>().OnConsent();
			Assert.True(Until(() => Object.FindObjectOfType<AssetDownloadFirst>() != null));
			var next = Get<GameObject>(Object.FindObjectOfType<AssetDownloadFirst>(), "m_ObjNext");
			Assert.True(Until(() => next.activeSelf, 60));
			Object.FindObjectOfType<AssetDownloadFirst>().OnNext();
			Answer("DIALOG_TUTORIAL_SKIP_MESSAGE", "DIALOG_YES");
			Assert.True(Until(() => m_Ended, 60), string.Join(",", Sent) + " | " + string.Join(",", UnityPlayer.Host.Scenes));
		}
	}
}
