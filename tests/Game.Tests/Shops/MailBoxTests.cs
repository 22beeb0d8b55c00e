/*
 * Checks the mail box against the test server. It covers an empty list's counters and buttons, and
 * a list with a notice row and a club request row, where the notice is opened, read and deleted.
 */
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
			// Even with no mail the pager reads page 1 of 1.
			Assert.Equal(("1", "1"), (Get<TMPro.TextMeshProUGUI>(box, "_currentPageText").text, Get<TMPro.TextMeshProUGUI>(box, "_maxPageText").text));
		}

		/// <summary>The scene holds the list's content active.</summary>
		[Fact]
		public void MailList_ANoticeAndAClubRequestAreRows_TheNoticeOpensReadAndDeletes()
		{
			// The first mail comes back as a request row and the second as a notice row.
			Player.SendMail(Server.State, 4, "Join request", "Waiting for the club's answer");
			Player.SendMail(Server.State, 1, "Maintenance", "Servers stop at noon.\nBack by two.");
			SceneActive("MailBox", "_scrollViewAttach");
			var box = Open<MailBox>("MailBox");
			Request("mail.GetMailList");
			var notice = Find<MailBoxNode.NoticeNode>();
			var request = Find<RequestCancelNode>();
			// The row's description shows only the first line of the body.
			Assert.Equal(("Maintenance", "Servers stop at noon."), (Get<TMPro.TextMeshProUGUI>(notice, "_title").text, Get<TMPro.TextMeshProUGUI>(notice, "_description").text));
			Assert.Equal("Join request", Get<TMPro.TextMeshProUGUI>(request, "_title").text);
			Frames(1);

			Click(Get<Button>(notice, "_detailBtn"));
			// The detail dialog holds the whole body, and its delete button asks again before
			// deleting.
			Assert.Contains("Back by two.", Press("Servers stop at noon.", "削除"));
			Press("本当に削除しますか？", "Yes");
			Request("mail.Delete");
			Until(() => Object.FindObjectsOfType<MailBoxNode.NoticeNode>().Length == 0);
			Assert.Equal(new[] { "Join request" }, Player.Mails.Select(m => (string)m["title"]));
			// Opening the detail marks the notice read once; only the request remains, so the
			// count reads 1.
			Assert.Equal(1, Count("mail.SetRead"));
			Assert.Equal("1", Get<TMPro.TextMeshProUGUI>(box, "_mailNumText").text);
			Assert.Empty(Errors);
		}
	}
}
