/*
 * Checks the web view manager's notice and pickup pages against the test server. Opening the
 * notice shows the pickup page first and then the list. Whether the pickup is hidden on later
 * opens is saved in the settings file under "notice_pickup_key", as the page URL, ";" and an
 * expiry in ticks. The Webviews helper reads the manager's private window field to see which
 * window is open and which URL it loaded. The tests poll with Until because windows open and close
 * over several frames.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	/// <summary>The web view window that the manager shows, and the page it loads.</summary>
	static class Webviews
	{
		/// <summary>
		/// Reads a non-public instance field by name through reflection; GetField returns null for
		/// a missing name, so a renamed field throws here.
		/// </summary>
		static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

		public static WebviewWindow Window(WebviewManager m) => (WebviewWindow)Field(m, "window");

		/// <summary>
		/// Gives null while no window is open, because ?. stops at a null window, so tests can poll
		/// this until a page is loaded.
		/// </summary>
		public static string Url(WebviewManager m) => Window(m)?.GetComponent<WebViewObject>().Url;
	}

	public class NoticeTests : ShopsTest
	{
		[Fact]
		public void Notice_ShowsThePickupFirst_ItsCheckSuppressesIt_ThenTheListAndItsTabs()
		{
			var manager = SingletonBehaviour<WebviewManager>.Instance;
			string web = Server.BaseUrl + "web/";
			int closed = 0;
			manager.OpenNotice(() => closed++);
			Until(() => Webviews.Url(manager) != null);
			Assert.Equal(web + "news_pickup", Webviews.Url(manager));
			var pickup = Webviews.Window(manager);
			// Checking the box before closing makes the saved expiry the year-3000 date asserted
			// below, not the next separation date.
			pickup.Check.isOn = true;
			Click(pickup.Close);
			// The list opens in a new window object, so this waits for one that is neither the
			// pickup nor null.
			Until(() => Webviews.Window(manager) != pickup && Webviews.Window(manager) != null);
			Assert.Equal(web + "news_list", Webviews.Url(manager));
			Assert.Equal(web + "news_pickup;" + new DateTime(3000, 1, 1).Ticks, QmaSettingFile.GetInstance().GetSaveData("notice_pickup_key"));
			// The Bug tab loads a different page into the same window.
			Click(Webviews.Window(manager).Bug);
			Assert.Equal(web + "notice_list", Webviews.Url(manager));
			Click(Webviews.Window(manager).Close);
			Until(() => Webviews.Window(manager) == null);
			// The callback has run once, after the list closed, and not when the pickup closed.
			Assert.Equal(1, closed);

			// Clearing the static instance makes the next GetInstance build a new settings object,
			// so the check below depends on what was saved.
			typeof(QmaSettingFile).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			manager.OpenPickup(() => closed++);
			// A hidden pickup runs the callback at once and opens no window.
			Assert.Equal(2, closed);
			Assert.Null(Webviews.Window(manager));
		}

		[Fact]
		public void HelpPage_OpensUnderTheWebBase()
		{
			var manager = SingletonBehaviour<WebviewManager>.Instance;
			new TutorialPopWindow().OpenWindow(QmaEnums.TutorialInterruptType.BeginnerMission);
			Until(() => Webviews.Url(manager) != null);
			Assert.Equal(Server.BaseUrl + "web/tutorial/interrupt.php?id=3", Webviews.Url(manager));
		}

		[Fact]
		public void Pickup_ClosedUnchecked_ClosesAlone_AndStaysAwayTillTheNextSeparationDate_UnlessItsUrlChanged()
		{
			var manager = SingletonBehaviour<WebviewManager>.Instance;
			string pickup = Server.BaseUrl + "web/news_pickup";
			int closed = 0;
			manager.OpenPickup(() => closed++);
			Until(() => Webviews.Url(manager) == pickup);
			Click(Webviews.Window(manager).Close);
			// A pickup opened on its own closes without the list following.
			Until(() => closed == 1);
			Assert.Null(Webviews.Window(manager));
			Assert.Equal(pickup + ";" + Utils.NextSeparationDate().Ticks, QmaSettingFile.GetInstance().GetSaveData("notice_pickup_key"));

			manager.OpenPickup(() => closed++);
			Assert.Equal(2, closed);
			// A saved key for another URL no longer matches, so its far expiry does not hide the
			// current pickup.
			QmaSettingFile.GetInstance().SetSaveData("notice_pickup_key", Server.BaseUrl + "web/old_pickup;" + new DateTime(3000, 1, 1).Ticks);
			manager.OpenPickup(() => closed++);
			Until(() => Webviews.Url(manager) == pickup);
			// The count stays 2 because the pickup window is open again and has not closed.
			Assert.Equal(2, closed);
		}
	}
}
