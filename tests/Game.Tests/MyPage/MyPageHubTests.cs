using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public class MyPageHubTests : MyPageTest
	{
		static T[] All<T>() where T : Component => Enumerable.Range(0, UnityEngine.SceneManagement.SceneManager.sceneCount).SelectMany(i => UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects()).SelectMany(g => g.GetComponentsInChildren<T>(true)).Where(c => !c.transform.parent || c.transform.parent.gameObject.activeInHierarchy || c.gameObject.activeSelf).ToArray();
		static string St(global::MyPage p) => Get<FSM.StateMachine>(p, "m_fsm").GetState().name;
		[Fact]
		public void Probe()
		{
			SignIn();
			foreach (var f in new[] { "dialogWindowPrefab", "fullScreenPrefab" })
			{
				var w = Get<WebviewWindow>(SingletonBehaviour<WebviewManager>.Instance, f);
				foreach (var c in new Component[] { Get<Toggle>(w, "check"), Get<Button>(w, "closeCorner") }) { var g = new GameObject(c.name + "Root"); g.transform.SetParent(w.transform, false); c.transform.SetParent(g.transform, false); c.gameObject.SetActive(true); }
				foreach (var b in new[] { "info", "bug" }) new GameObject("Cursol").transform.SetParent(Get<Button>(w, b).transform, false);
			}
			if (SingletonBehaviour<TransitWindow>.Instance == null) UnityEngine.SceneManagement.SceneManager.GetSceneByName("common").GetRootGameObjects()[0].AddComponent<TransitWindow>();
			Set(typeof(global::MyPage), "m_myPageApiLastCallSuccsessDateTime", new System.DateTime());
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MyPage", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			var page = Find<global::MyPage>();
			try {
			Until(() => Count("user.GetMyRoomUpdateInfo") > 0);
			for (int k = 0; k < 8 && St(page) != "Main"; k++)
			{
				EngineLoop.Run(20);
				System.Console.WriteLine("STATE " + St(page) + " webviews=" + Object.FindObjectsOfType<WebviewWindow>().Length + " metis=" + Object.FindObjectsOfType<DialogMetis>().Length + " transit=" + Object.FindObjectsOfType<TransitSettingWindow>().Length + " dialogs=" + string.Join("/", Object.FindObjectsOfType<Dialog>().Select(Texts)));
				var w = Object.FindObjectsOfType<WebviewWindow>().FirstOrDefault();
				if (w != null) { System.Console.WriteLine("WV " + Texts(w)); Click(w.Close); continue; }
				var m = Object.FindObjectsOfType<DialogMetis>().FirstOrDefault();
				if (m != null) { System.Console.WriteLine("METIS " + Texts(m)); Click(Get<Button>(m, "close")); continue; }
				var t = Object.FindObjectsOfType<TransitSettingWindow>().FirstOrDefault();
				if (t != null) { System.Console.WriteLine("TRANSIT"); t.CloseAction(); continue; }
			}
			} catch (System.Exception e) { System.Console.WriteLine("TIMEOUT " + e.Message); }
			System.Console.WriteLine("STATE " + St(page));
			foreach (var c in (System.Collections.IList)typeof(EngineLoop).Assembly.GetType("UnityEngine.Engine").GetField("s_Coroutines", Any).GetValue(null))
				System.Console.WriteLine("CO " + Get<object>(c, "m_Owner")?.GetType().Name + " " + string.Join(" > ", Get<System.Collections.Generic.Stack<System.Collections.IEnumerator>>(c, "m_Stack").Select(e => e.GetType().Name + "@" + (e.GetType().GetField("<>1__state", Any)?.GetValue(e)))) + " wait=" + Get<object>(c, "m_Wait"));
			var wm = SingletonBehaviour<WebviewManager>.Instance; var ww = Get<WebviewWindow>(wm, "window");
			System.Console.WriteLine("WM " + (ww != null) + " " + (ww ? ww.gameObject.activeInHierarchy + " " + ww.gameObject.scene.name + " " + ww.isActiveAndEnabled + " self=" + ww.gameObject.activeSelf + " wm=" + wm.gameObject.activeInHierarchy + " parent=" + ww.transform.parent?.name : ""));
			System.Console.WriteLine("REQ " + string.Join(",", Sent));
			System.Console.WriteLine("SCENES " + string.Join(",", UnityPlayer.Host.Scenes));
			foreach (var e in Errors) System.Console.WriteLine("ERR " + e);
		}
	}
}
