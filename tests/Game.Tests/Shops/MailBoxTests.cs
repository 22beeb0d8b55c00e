using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public class MailBoxTests : ShopsTest
	{
		[Fact]
		public void EmptyMailBox_ShowsNoMail_AndCannotDeleteAll()
		{
			var box = Open<MailBox>("MailBox");
			Request("mail.GetMailList");
			EngineLoop.Run(3);
			Assert.Equal("0", Get<TMPro.TextMeshProUGUI>(box, "_mailNumText").text);
			Assert.True(Get<GameObject>(box, "_emptyMailText").activeSelf);
			Assert.False(Get<Button>(box, "_deleteAllBtn").interactable);
			Assert.Equal(("1", "1"), (Get<TMPro.TextMeshProUGUI>(box, "_currentPageText").text, Get<TMPro.TextMeshProUGUI>(box, "_maxPageText").text));
		}
	}
}
