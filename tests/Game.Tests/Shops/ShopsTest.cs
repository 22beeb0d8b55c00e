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
			foreach (var t in new[] { typeof(AssetBundleManager), typeof(GameNotification), typeof(SoundPlayer), typeof(LoadAsyncCallback) })
				if (UnityEngine.Object.FindObjectOfType(t) == null) common.AddComponent(t);
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			QmaTable.AssetsSearchPathTable.Load();
			Master.Unload();
			Master.Load();
		}

		readonly Dictionary<string, string[]> m_Active = new Dictionary<string, string[]>();

		/// <summary>The scene file's layout: the named objects under the scene's root are active, as a scene file has them.</summary>
		protected void SceneActive(string scene, params string[] names)
		{
			if (m_Active.Count == 0) SceneManager.sceneLoaded += OnSceneLoaded;
			m_Active[scene] = names;
		}

		void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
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
			Until(() => (d = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(x => !x.selected && Texts(x).Contains(words))) != null);
			var text = Texts(d);
			d.GetComponentsInChildren<Button>(true).First(b => b.gameObject.activeInHierarchy && b.GetComponentInChildren<TMPro.TMP_Text>(true)?.text == button).onClick.Invoke();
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
