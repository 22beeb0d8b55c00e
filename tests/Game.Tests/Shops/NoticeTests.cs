using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	/// <summary>What the web-view window prefabs hold: active templates, the corner close and the check each in its own row, tab cursors.</summary>
	static class WebviewPrefabs
	{
		static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

		public static WebviewManager Lay()
		{
			var manager = SingletonBehaviour<WebviewManager>.Instance;
			var holder = new GameObject("WebviewPrefabs");
			holder.SetActive(false);
			foreach (var p in new[] { "dialogWindowPrefab", "fullScreenPrefab" })
			{
				var w = (WebviewWindow)Field(manager, p);
				w.transform.SetParent(holder.transform, false);
				w.gameObject.SetActive(true);
				foreach (var c in new[] { (Component)w.CloseCorner, w.Check })
				{
					var row = new GameObject(c.name + "Row");
					row.transform.SetParent(w.transform, false);
					c.transform.SetParent(row.transform, false);
				}
				foreach (var b in new[] { w.Info, w.Bug }) new GameObject("Cursol").transform.SetParent(b.transform, false);
			}
			return manager;
		}

		public static WebviewWindow Window(WebviewManager m) => (WebviewWindow)Field(m, "window");

		public static string Url(WebviewManager m) => Window(m)?.GetComponent<WebViewObject>().Url;
	}

	public class NoticeTests : ShopsTest
	{
		[Fact]
		public void Notice_ShowsThePickupFirst_ItsCheckSuppressesIt_ThenTheListAndItsTabs()
		{
			var manager = WebviewPrefabs.Lay();
			string web = Server.BaseUrl + "web/";
			int closed = 0;
			manager.OpenNotice(() => closed++);
			Until(() => WebviewPrefabs.Url(manager) != null);
			Assert.Equal(web + "news_pickup", WebviewPrefabs.Url(manager));
			var pickup = WebviewPrefabs.Window(manager);
			pickup.Check.isOn = true;
			Click(pickup.Close);
			Until(() => WebviewPrefabs.Window(manager) != pickup && WebviewPrefabs.Window(manager) != null);
			Assert.Equal(web + "news_list", WebviewPrefabs.Url(manager));
			Assert.Equal(web + "news_pickup;" + new DateTime(3000, 1, 1).Ticks, QmaSettingFile.GetInstance().GetSaveData("notice_pickup_key"));
			Click(WebviewPrefabs.Window(manager).Bug);
			Assert.Equal(web + "notice_list", WebviewPrefabs.Url(manager));
			Click(WebviewPrefabs.Window(manager).Close);
			Until(() => WebviewPrefabs.Window(manager) == null);
			Assert.Equal(1, closed);

			typeof(QmaSettingFile).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			manager.OpenPickup(() => closed++);
			Assert.Equal(2, closed);
			Assert.Null(WebviewPrefabs.Window(manager));
		}

		[Fact]
		public void HelpPage_OpensUnderTheWebBase()
		{
			var manager = WebviewPrefabs.Lay();
			new TutorialPopWindow().OpenWindow(QmaEnums.TutorialInterruptType.BeginnerMission);
			Until(() => WebviewPrefabs.Url(manager) != null);
			Assert.Equal(Server.BaseUrl + "web/tutorial/interrupt.php?id=3", WebviewPrefabs.Url(manager));
		}

		[Fact]
		public void Pickup_ClosedUnchecked_ClosesAlone_AndStaysAwayTillTheNextSeparationDate_UnlessItsUrlChanged()
		{
			var manager = WebviewPrefabs.Lay();
			string pickup = Server.BaseUrl + "web/news_pickup";
			int closed = 0;
			manager.OpenPickup(() => closed++);
			Until(() => WebviewPrefabs.Url(manager) == pickup);
			Click(WebviewPrefabs.Window(manager).Close);
			Until(() => closed == 1);
			Assert.Null(WebviewPrefabs.Window(manager));
			Assert.Equal(pickup + ";" + Utils.NextSeparationDate().Ticks, QmaSettingFile.GetInstance().GetSaveData("notice_pickup_key"));

			manager.OpenPickup(() => closed++);
			Assert.Equal(2, closed);
			QmaSettingFile.GetInstance().SetSaveData("notice_pickup_key", Server.BaseUrl + "web/old_pickup;" + new DateTime(3000, 1, 1).Ticks);
			manager.OpenPickup(() => closed++);
			Until(() => WebviewPrefabs.Url(manager) == pickup);
			Assert.Equal(2, closed);
		}
	}
}
