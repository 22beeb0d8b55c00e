using System.Linq;

namespace Game.Tests.MyPage
{
	public abstract class MyPageTest : JobTest
	{
		/// <summary>Signs in as the title does, then loads the header and footer scene.</summary>
		protected new void SignIn(QmaEnums.TutorialStep step = QmaEnums.TutorialStep.End)
		{
			base.SignIn(step);
			Load("SystemTopUI");
		}

		protected static string[] Toasts() => Find<GameNotification>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();

		protected static HeaderStatus Header => UnityEngine.Object.FindObjectOfType<HeaderStatus>();
		protected static FooterMenu Footer => SingletonBehaviour<FooterMenu>.Instance;
	}
}
