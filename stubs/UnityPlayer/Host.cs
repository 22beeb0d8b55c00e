// Stand-in for the Unity player's host: starts each launch afresh, makes scene GameRoot (RootScene), fills GameRoot/common/SystemTopUI with their objects, steps the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
	public static class Host
	{
		static readonly Type[] s_GameRoot = { typeof(NetEnvironment), typeof(ObservedRequest) };
		static readonly Type[] s_Common = { typeof(DialogManager), typeof(BackKeyManager), typeof(Loading), typeof(QmaAdjust), typeof(AssetBundleManager), typeof(GlobalCoroutineManager), typeof(DeckPreload), typeof(QMAInApp) };
		static readonly Type[] s_CommonOwn = { typeof(SoundPlayer), typeof(RewardDialog), typeof(WebviewManager), typeof(LoadAsyncCallback), typeof(GameNotification), typeof(DialogMetisManager), typeof(DialogNumber) };
		const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		static string s_ApiUrl;
		static bool s_Quit;

		public static readonly List<string> Scenes = new List<string>();
		public static readonly List<(string command, string resultCode)> Requests = new List<(string, string)>();
		public static event Action<string> Log = Console.WriteLine;
		public static NetEnvironment Net { get; private set; }

		/// <summary>What a new launch starts without: the engine's objects, the sounds, the caches and singletons the game keeps in statics, a billing state set by a test.</summary>
		public static void Reset()
		{
			const System.Reflection.BindingFlags Statics = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
			USnd.UsndManager.StopAll(0f);
			EngineLoop.Reset();
			foreach (var t in new[] { typeof(USnd.UsndManager), typeof(SoundPlayer) })
				foreach (var f in t.GetFields(Statics))
					if (f.GetValue(null) is System.Collections.IDictionary d) d.Clear();
			foreach (var t in typeof(QmaRequest).Assembly.GetTypes().Where(t => t.IsClass && !t.ContainsGenericParameters && !typeof(UnityEngine.Object).IsAssignableFrom(t)))
			{
				if (t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(ResponseCacheBase<>)) b.GetMethod("Clean").Invoke(null, null);
				foreach (var f in t.GetFields(Statics).Where(f => f.FieldType == t && !f.IsInitOnly && !f.IsLiteral)) f.SetValue(null, null);
			}
			typeof(AbUtil).GetField("s_AssetBundleSavePathRoot", Statics).SetValue(null, null);
			foreach (var f in typeof(Thumbnail.Factory).GetFields(Statics).Where(f => !f.IsLiteral)) f.SetValue(null, null);
			typeof(Dialog.Button).GetField("m_bInitialized", Statics).SetValue(null, false);
			AbSetup.ClearAbListVersion();
			BootScene.UnloadTable();
			QmaTable.StringAccessor.Unload();
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.SetCanMakePayment(false);
			jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity.ClearProducts();
		}

		public static void SetUp(string apiUrl)
		{
			Reset();
			s_ApiUrl = apiUrl;
			s_Quit = false;
			Net = null;
			Scenes.Clear();
			Requests.Clear();
			Application.quitting -= OnQuit;
			Application.quitting += OnQuit;
			SceneManager.sceneLoaded += (s, m) =>
			{
				if (s.name == "common") { Fill(s, s_Common); foreach (var t in s_CommonOwn) SceneManager.MoveGameObjectToScene(new GameObject(t.Name, t), s); }
				if (s.name == "SystemTopUI") TopUI(s.GetRootGameObjects()[0]);
				Write("scene loaded: " + s.name, "load " + s.name);
			};
			SceneManager.sceneUnloaded += s => Write("scene unloaded: " + s.name, "unload " + s.name);
		}

		public static void Start()
		{
			var root = MakeGameRoot().AddComponent<RootScene>();
			typeof(RootScene).GetField("stringTableData", Own).SetValue(root, StringTable());
		}

		public static void SetUpScenes(string apiUrl)
		{
			SetUp(apiUrl);
			MakeGameRoot();
			var op = SceneManager.LoadSceneAsync("common", LoadSceneMode.Additive);
			EngineLoop.RunUntil(() => op.isDone, 10);
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("common"));
			if (!QmaSettingFile.GetInstance().IsLoaded()) QmaSettingFile.GetInstance().Save();
			BootScene.LoadPreset(StringTable());
			Net.Target = BootScene.CalcNetworkEnvironmentTarget();
			Net.UseProxy = BootScene.CalcNetworkEnvironmentUseProxy();
		}

		public static double FrameSeconds = 1.0 / 60;

		public static int Run(int maxFrames, CancellationToken ct = default, Func<bool> until = null)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			int n = 0;
			for (; n < maxFrames && !ct.IsCancellationRequested && !s_Quit && until?.Invoke() != true; n++)
			{
				EngineLoop.Frame();
				var ahead = (n + 1) * FrameSeconds - clock.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			return n;
		}

		public static IEnumerable<string> Waiting()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				var s = SceneManager.GetSceneAt(i);
				if (!s.isLoaded || s.name == "GameRoot" || s.name == "common") continue;
				var roots = s.GetRootGameObjects();
				var flow = roots.SelectMany(g => g.GetComponents<SceneFlowBase>()).FirstOrDefault();
				yield return "waits in scene " + s.name + (flow ? " (" + flow.GetType().Name + ")" : "") + string.Concat(roots.SelectMany(g => g.GetComponentsInChildren<Animator>(true))
					.Where(a => a.GetCurrentAnimatorClipInfo(0).Length == 0)
					.Select(a => "; Animator '" + a.name + "' has reached no state: its states come from an animation asset, which only the engine plays"));
			}
		}

		static QmaTable.StringAccessor StringTable()
		{
			var table = ScriptableObject.CreateInstance<QmaTable.StringAccessor>();
			var dir = Environment.GetEnvironmentVariable("UNITY_ASSETS_DIR");
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(dir) && d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "002_QmaTable", "Assets"))) dir = Path.Combine(d.FullName, "002_QmaTable", "Assets");
			var file = Path.Combine(dir ?? "", "Bundle", "Table", "ms_string.asset");
			if (File.Exists(file)) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), table);
			return table;
		}

		static GameObject MakeGameRoot()
		{
			var s = SceneManager.CreateScene("GameRoot");
			SceneManager.SetActiveScene(s);
			Write("scene loaded: GameRoot", "load GameRoot");
			var root = Fill(s, s_GameRoot);
			Net = root.GetComponent<NetEnvironment>();
			Net.Environments = Array.ConvertAll((NetBuildTarget[])Enum.GetValues(typeof(NetBuildTarget)), t => new NetEnvironmentKind { Name = t.ToString(), RequestUrl = s_ApiUrl });
			return root;
		}

		static void TopUI(GameObject root)
		{
			((Component)typeof(SystemTopUI).GetField("m_headerStatus", Own).GetValue(root.GetComponent<SystemTopUI>())).gameObject.SetActive(true);
			var footer = root.AddComponent<FooterMenu>();
			foreach (var b in new[] { "home", "party", "labo", "market", "gacha", "mission" })
				new GameObject("Cursol").transform.SetParent(((Component)typeof(FooterMenu).GetField(b, Own).GetValue(footer)).transform, false);
		}

		static GameObject Fill(Scene s, Type[] types)
		{
			var root = new GameObject(s.name);
			SceneManager.MoveGameObjectToScene(root, s);
			foreach (var t in types) root.AddComponent(t);
			return root;
		}

		static void OnQuit() { s_Quit = true; Write("Application.Quit", null); }

		internal static void Write(string line, string scene)
		{
			if (scene != null) Scenes.Add(scene);
			Log?.Invoke("[" + Time.frameCount + "] " + line);
		}

		internal static void Request(string command, string resultCode)
		{
			Requests.Add((command, resultCode));
			Log?.Invoke("[" + Time.frameCount + "] request " + command + " -> resultCode " + resultCode);
		}
	}

	public class ObservedRequest : QmaRequest
	{
		protected override bool ResponseHandling(RequestParameter _parameter, ref QmaRequestStatus.Code _statusCode, ref string _error, ref string _userError)
		{
			try { return base.ResponseHandling(_parameter, ref _statusCode, ref _error, ref _userError); }
			finally { Host.Request(_parameter.Parameter?[REQ_MSG_COMMAND_NAME] + "", _parameter.Response?["resultCode"] + ""); }
		}
	}
}
