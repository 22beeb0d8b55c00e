using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Shops
{
	public abstract class ShopsTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;

		static string Repo([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "../../.."));

		protected ShopsTest()
		{
			var assets = Path.Combine(Repo(), "002_QmaTable", "Assets");
			if (Environment.GetEnvironmentVariable("UNITY_ASSETS_DIR") == null) Environment.SetEnvironmentVariable("UNITY_ASSETS_DIR", assets);
			if (Environment.GetEnvironmentVariable("GAMESERVER_ASSETS") == null) Environment.SetEnvironmentVariable("GAMESERVER_ASSETS", assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("shops-").FullName);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) })
				t.GetField("s_Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<FragmentsCache>.Clean();
			ResponseCacheBase<TutorialCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start();
			UnityPlayer.Host.Log -= Console.WriteLine;
			if (Environment.GetEnvironmentVariable("SHOPS_LOG") != null) UnityPlayer.Host.Log += Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.SetCanMakePayment(false);
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.ClearProducts();
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.End, f));
			Player = Server.State.Players.Values.Single();
			var common = SceneManager.GetSceneByName("common").GetRootGameObjects()[0];
			foreach (var t in new[] { typeof(AssetBundleManager), typeof(GameNotification), typeof(SoundPlayer), typeof(LoadAsyncCallback), typeof(RewardDialog), typeof(WebviewManager), typeof(DialogNumber) })
				if (UnityEngine.Object.FindObjectOfType(t) == null) common.AddComponent(t);
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			var prefab = Get<Dialog>(UnityEngine.Object.FindObjectOfType<DialogManager>(), "m_prefabDialog");
			var button = Get<GameObject>(prefab, "m_srcButton");
			if (button.GetComponent<Button>() == null)
			{
				button.AddComponent<Image>();
				button.AddComponent<Button>();
				new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
				Get<Transform>(prefab, "m_buttonParent").SetParent(Get<GameObject>(prefab, "m_buttonRoot").transform, false);
				Get<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
			}
			QmaTable.AssetsSearchPathTable.Load();
			Master.Unload();
			Master.Load();
			SceneManager.sceneLoaded += OnSceneLoaded;
			Fill["SystemTopUI"] = root =>
			{
				Get<HeaderStatus>(root.GetComponent<SystemTopUI>(), "m_headerStatus").gameObject.SetActive(true);
				var footer = root.AddComponent<FooterMenu>();
				foreach (var b in new[] { "home", "party", "labo", "market", "gacha", "mission" })
					new GameObject("Cursol").transform.SetParent(Get<Button>(footer, b).transform, false);
			};
			var op = SceneManager.LoadSceneAsync("SystemTopUI", LoadSceneMode.Additive);
			Until(() => op.isDone);
		}

		readonly Dictionary<string, string[]> m_Active = new Dictionary<string, string[]>();

		/// <summary>The scene file's layout: the named objects under the scene's root are active, as a scene file has them.</summary>
		protected readonly Dictionary<string, Action<GameObject>> Fill = new Dictionary<string, Action<GameObject>>();

		protected void SceneActive(string scene, params string[] names) => m_Active[scene] = names;

		void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			if (Fill.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects()[0]);
			if (!m_Active.TryGetValue(s.name, out var names)) return;
			foreach (var t in s.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Where(t => names.Contains(t.name)).ToList())
				t.gameObject.SetActive(true);
		}

		public void Dispose()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			EngineLoop.Reset();
			Server.Dispose();
		}

		protected static T Get<T>(object o, string field)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(field);
		}

		/// <summary>Sets the player's gems in the server's database and lets the game read them back with its own request.</summary>
		protected void Gems(long free, long paid = 0)
		{
			Player.StoneFree = free;
			Player.StoneBuy = paid;
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Until(() => answer != null);
			return answer;
		}

		protected static void Until(Func<bool> cond, double seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				EngineLoop.Frame();
			}
		}

		protected static T Open<T>(string scene) where T : Component
		{
			SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null);
			return found;
		}

		protected IEnumerable<string> Sent => UnityPlayer.Host.Requests.Select(r => r.command);

		protected void Request(string command) { int n = Sent.Count(x => x == command); Until(() => Sent.Count(x => x == command) > n); }

		protected static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).Concat(c.GetComponentsInChildren<Text>(true).Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>Waits for an open dialog whose texts contain the words, then presses its button of that label.</summary>
		protected static string Press(string words, string button)
		{
			Dialog d = null;
			try { Until(() => (d = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(x => !x.selected && Texts(x).Contains(words))) != null); }
			catch (Exception) { throw new Exception("no dialog \"" + words + "\" among: " + string.Join(" / ", UnityEngine.Object.FindObjectsOfType<Dialog>().Select(Texts))); }
			var text = Texts(d);
			var b = d.GetComponentsInChildren<Button>(true).FirstOrDefault(x => x.gameObject.activeInHierarchy && x.GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == button));
			if (b == null) throw new Exception("no button " + button + " among " + string.Join(",", d.GetComponentsInChildren<Button>(true).Select(x => x.name + ":" + x.gameObject.activeInHierarchy + ":" + x.GetComponentInChildren<TMPro.TMP_Text>(true)?.text)));
			b.onClick.Invoke();
			return text;
		}

		protected static T Find<T>(Func<T, bool> match = null) where T : Component
		{
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => match == null || match(x))) != null);
			return found;
		}

		protected static void Click(Button b) => b.onClick.Invoke();
	}
}
