using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.MyPage
{
	public abstract class MyPageTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;
		readonly Dictionary<string, Action<GameObject>> m_Content = new Dictionary<string, Action<GameObject>>();
		protected readonly List<string> Errors = new List<string>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		protected static readonly string Assets = AssetsDir();
		static string AssetsDir([System.Runtime.CompilerServices.CallerFilePath] string me = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(me), "../../../002_QmaTable/Assets"));

		protected MyPageTest()
		{
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("mypage-").FullName);
			Environment.SetEnvironmentVariable("UNITY_ASSETS_DIR", Assets);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) Set(t, "s_Instance", null);
			ResponseCacheBase<TutorialCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<SpecialMissionCache>.Clean();
			ResponseCacheBase<SpecialMissionUpdateCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start(assetsRoot: Assets);
			UnityPlayer.Host.Log -= Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			SceneManager.sceneLoaded += OnSceneLoaded;
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string c, string st, LogType t) { if (t == LogType.Exception || t == LogType.Error) Errors.Add(c + "\n" + st); }

		public virtual void Dispose()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			Application.logMessageReceived -= OnLog;
			EngineLoop.Reset();
			Server.Dispose();
		}

		void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			if (m_Content.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects().FirstOrDefault(o => o.name == s.name) ?? s.GetRootGameObjects()[0]);
		}

		/// <summary>What the scene file would hold besides its root component.</summary>
		protected void SceneContent(string scene, Action<GameObject> fill) => m_Content[scene] = fill;

		/// <summary>The title's steps: server urls, account, sign-in, user data, then the boot bundles and master tables.</summary>
		protected void SignIn(QmaEnums.TutorialStep step = QmaEnums.TutorialStep.End)
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(step, f));
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Player = Server.State.Players.Values.Single();
			if (UnityEngine.Object.FindObjectOfType<AssetBundleManager>() == null) new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			QmaTable.AssetsSearchPathTable.Load();
			Master.Load();
			SceneContent("SystemTopUI", root =>
			{
				Get<HeaderStatus>(root.GetComponent<SystemTopUI>(), "m_headerStatus").gameObject.SetActive(true);
				var footer = root.AddComponent<FooterMenu>();
				foreach (var b in new[] { "home", "party", "labo", "market", "gacha", "mission" })
					new GameObject("Cursol").transform.SetParent(Get<Button>(footer, b).transform, false);
			});
			foreach (var t in new[] { typeof(RewardDialog), typeof(WebviewManager), typeof(LoadAsyncCallback), typeof(SoundPlayer) })
				if (UnityEngine.Object.FindObjectOfType(t) == null)
				{
					var go = new GameObject(t.Name);
					SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName("common"));
					go.AddComponent(t);
				}
			if (UnityEngine.Object.FindObjectOfType<GameNotification>() == null)
			{
				var holder = new GameObject("GameNotification");
				SceneManager.MoveGameObjectToScene(holder, SceneManager.GetSceneByName("common"));
				var toast = Get<GameObject>(holder.AddComponent<GameNotification>(), "prefab");
				new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(toast.transform, false);
				new GameObject("Image_check").transform.SetParent(toast.transform, false);
				new GameObject("Image_present").transform.SetParent(toast.transform, false);
				toast.AddComponent<Animator>().runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "popupMessageAll", length = 2f } };
			}
			var prefab = Get<Dialog>(UnityEngine.Object.FindObjectOfType<DialogManager>(), "m_prefabDialog");
			var button = Get<GameObject>(prefab, "m_srcButton");
			if (button.GetComponent<Button>() == null)
			{
				button.AddComponent<Image>();
				button.AddComponent<Button>();
				new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
				Get<Transform>(prefab, "m_buttonParent").SetParent(Get<GameObject>(prefab, "m_buttonRoot").transform, false);
				Get<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
				Get<Button>(prefab, "m_toggleCheck").transform.SetParent(Get<GameObject>(prefab, "m_objRootCheck").transform, false);
				Get<Button>(prefab, "m_toggleCheck").gameObject.SetActive(true);
			}
			var op = SceneManager.LoadSceneAsync("SystemTopUI", LoadSceneMode.Additive);
			Until(() => op.isDone);
		}

		protected static string[] Toasts() => UnityEngine.Object.FindObjectOfType<GameNotification>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToArray();

		protected static HeaderStatus Header => UnityEngine.Object.FindObjectOfType<HeaderStatus>();
		protected static FooterMenu Footer => SingletonBehaviour<FooterMenu>.Instance;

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
		protected int Count(string command) => Sent.Count(x => x == command);

		protected static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>Waits for an open dialog whose texts contain the words, presses its button of that label, returns its texts.</summary>
		protected static string Press(string words, string button)
		{
			Dialog d = null;
			Until(() => (d = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(x => !x.selected && Texts(x).Contains(words))) != null);
			var text = Texts(d);
			d.GetComponentsInChildren<Button>(true).First(b => b.gameObject.activeInHierarchy && b.GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == button)).onClick.Invoke();
			return text;
		}

		protected static void Click(Button b) => b.onClick.Invoke();

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}
	}
}
