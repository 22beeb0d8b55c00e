using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Fragments
{
	public abstract class FragmentsTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;
		readonly Dictionary<string, Type> m_SceneClass = new Dictionary<string, Type>();
		readonly Dictionary<string, Action<GameObject>> m_Content = new Dictionary<string, Action<GameObject>>();

		protected FragmentsTest()
		{
			var assets = Path.GetFullPath(Path.Combine(Here(), "..", "..", "..", "002_QmaTable", "Assets"));
			foreach (var v in new[] { "GAMESERVER_ASSETS", "UNITY_ASSETS_DIR" }) Environment.SetEnvironmentVariable(v, Environment.GetEnvironmentVariable(v) ?? assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("frag-").FullName);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) t.GetField("s_Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.SetValue(null, null);
			ResponseCacheBase<FragmentsCache>.Clean();
			ResponseCacheBase<WeaponCache>.Clean();
			ResponseCacheBase<CharacterCache>.Clean();
			ResponseCacheBase<ItemCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<TutorialCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start();
			UnityPlayer.Host.Log -= Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			SceneManager.sceneLoaded += OnSceneLoaded;
			foreach (var t in new[] { typeof(GlobalCoroutineManager), typeof(FooterMenu), typeof(LoadAsyncCallback) })
				if (UnityEngine.Object.FindObjectOfType(t) == null) SceneManager.MoveGameObjectToScene(new GameObject(t.Name, t), SceneManager.GetSceneByName("common"));
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.End, f));
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Player = Server.State.Players.Values.Single();
			DialogContent();
			if (UnityEngine.Object.FindObjectOfType<AssetBundleManager>() == null) new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			QmaTable.AssetsSearchPathTable.Load();
			Master.Load();
		}

		static string Here([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

		public void Dispose()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			EngineLoop.Reset();
			Server.Dispose();
		}

		void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			if (m_SceneClass.TryGetValue(s.name, out var t)) s.GetRootGameObjects()[0].AddComponent(t);
			if (m_Content.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects()[0]);
		}

		/// <summary>The scene file's root component where the scene's name is not its class's name.</summary>
		protected void SceneClass<T>(string scene) where T : Component => m_SceneClass[scene] = typeof(T);

		/// <summary>What the scene file would hold besides its root component.</summary>
		protected void SceneContent(string scene, Action<GameObject> fill) => m_Content[scene] = fill;

		/// <summary>The dialog prefab's buttons and check box, as the common scene's dialog prefab holds them.</summary>
		static void DialogContent()
		{
			var prefab = Field<Dialog>(UnityEngine.Object.FindObjectOfType<DialogManager>(), "m_prefabDialog");
			var button = Field<GameObject>(prefab, "m_srcButton");
			if (button.GetComponent<Button>() != null) return;
			button.AddComponent<Image>();
			button.AddComponent<Button>();
			new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
			Field<Transform>(prefab, "m_buttonParent").SetParent(Field<GameObject>(prefab, "m_buttonRoot").transform, false);
			Field<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
			Field<Button>(prefab, "m_toggleCheck").transform.SetParent(Field<GameObject>(prefab, "m_objRootCheck").transform, false);
			Field<Button>(prefab, "m_toggleCheck").gameObject.SetActive(true);
		}

		/// <summary>The thumbnail prefab's element children, on the prefab the factory keeps.</summary>
		protected static void ThumbnailContent(string cacheGetter)
		{
			var prefab = (GameObject)typeof(Thumbnail.Factory).GetMethod(cacheGetter, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
			foreach (var t in new[] { typeof(Thumbnail.ElementSelect), typeof(Thumbnail.ElementLock), typeof(Thumbnail.ElementNew), typeof(Thumbnail.ElementDisable) })
				if (prefab.GetComponentInChildren(t, true) == null) new GameObject(t.Name, t).transform.SetParent(prefab.transform, false);
		}

		/// <summary>The sort menu's toggle templates, each a toggle with its label.</summary>
		protected static void SortMenuContent(Thumbnail.ThumbnailListSortMenu menu)
		{
			foreach (var name in new[] { "m_objFilterToggle", "m_objSortToggle" })
			{
				var template = Field<GameObject>(menu, name);
				if (template.GetComponent<SortFilterToggle>() == null) template.AddComponent<SortFilterToggle>();
				new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(template.transform, false);
			}
		}

		/// <summary>The player's summons: free draws of the ten-card summon.</summary>
		protected List<QmaFragmentsData> Draw(int times = 1)
		{
			for (int i = 0; i < times; i++) Send(f => GameRequest.Gacha.Exec(100, new List<ulong>(), f, null, null));
			return ResponseCacheBase<FragmentsCache>.Instance.List;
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

		protected static T Open<T>(string scene, object args = null) where T : Component
		{
			var host = new GameObject("Opener").AddComponent<Opener>();
			host.StartCoroutine(SceneFlowBase.co_scene(scene, SceneFlowBase.CoSceneOption.LoadEnd, null, null, args));
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null);
			return found;
		}

		class Opener : MonoBehaviour { }

		protected IEnumerable<string> Sent => UnityPlayer.Host.Requests.Select(r => r.command);
		protected void WaitFor(string command) { int n = Sent.Count(x => x == command); Until(() => Sent.Count(x => x == command) > n); }
		protected static Dialog TopDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().LastOrDefault();
		protected static void Click(Button b) => b.onClick.Invoke();
		protected static T Field<T>(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}
		protected static void Tap(Thumbnail.ThumbnailBase thumb) => Click(Field<Button>(thumb, "m_button"));
	}
}
