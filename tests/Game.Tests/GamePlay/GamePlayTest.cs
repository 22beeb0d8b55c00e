using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class Runner : MonoBehaviour { }

	public abstract class GamePlayTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		protected static readonly List<string> Logs = new List<string>();
		static void OnLog(string m, string st, LogType t) { if (t != LogType.Log) Logs.Add(t + ": " + m + " " + st); }

		static string Assets([System.Runtime.CompilerServices.CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "../../../002_QmaTable/Assets"));

		protected GamePlayTest()
		{
			Environment.SetEnvironmentVariable("UNITY_ASSETS_DIR", Assets());
			Logs.Clear();
			Application.logMessageReceived -= OnLog;
			Application.logMessageReceived += OnLog;
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("gameplay-").FullName);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) Set(t, "s_Instance", null);
			Set(typeof(TotalPowerCapture), "instance", null);
			Set(typeof(CharaVoiceController), "s_instance", null);
			ResponseCacheBase<TutorialCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<ItemCache>.Clean();
			ResponseCacheBase<CharacterCache>.Clean();
			ResponseCacheBase<QuizTutorialCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start(assetsRoot: Assets());
			UnityPlayer.Host.Log -= Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			SceneManager.sceneLoaded += OnSceneLoaded;
			foreach (var t in new[] { typeof(GlobalCoroutineManager), typeof(FooterMenu), typeof(LoadAsyncCallback), typeof(DeckPreload), typeof(SoundPlayer), typeof(GameNotification), typeof(TotalPower) })
				if (UnityEngine.Object.FindObjectOfType(t) == null) SceneManager.MoveGameObjectToScene(new GameObject(t.Name, t), SceneManager.GetSceneByName("common"));
			DialogContent(UnityEngine.Object.FindObjectOfType<DialogManager>());
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.End, f));
			Player = Server.State.Players.Values.Single();
			if (UnityEngine.Object.FindObjectOfType<AssetBundleManager>() == null) new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			BootScene.LoadTable();
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}

		/// <summary>The dialog prefab's button template and layout, as the prefab holds them.</summary>
		static void DialogContent(DialogManager manager)
		{
			var prefab = Get<Dialog>(manager, "m_prefabDialog");
			var button = Get<GameObject>(prefab, "m_srcButton");
			button.AddComponent<UnityEngine.UI.Image>();
			button.AddComponent<UnityEngine.UI.Button>();
			new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(button.transform, false);
			Get<Transform>(prefab, "m_buttonParent").SetParent(Get<GameObject>(prefab, "m_buttonRoot").transform, false);
			Get<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
		}

		protected static void ClickDialog(string label)
		{
			var dialog = UnityEngine.Object.FindObjectsOfType<Dialog>().Last();
			dialog.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == Master.StringAccessor.Get(label)).onClick.Invoke();
		}

		/// <summary>What the scene files would hold in the arrays of their components: one blank object per slot.</summary>
		protected static void FillArrays(Scene s, int size = 4)
		{
			foreach (var root in s.GetRootGameObjects())
				foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
					for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
						foreach (var f in t.GetFields(Any | BindingFlags.DeclaredOnly))
						{
							var et = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
							if (et == null || f.IsStatic || !(typeof(Component).IsAssignableFrom(et) || et == typeof(GameObject)) || et.IsAbstract) continue;
							if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
							var arr = f.GetValue(c) as Array ?? Array.CreateInstance(et, size);
							for (int i = 0; i < arr.Length; i++)
								if (arr.GetValue(i) as UnityEngine.Object == null)
								{
									var go = new GameObject(f.Name + i);
									go.transform.SetParent(c.transform, false);
									arr.SetValue(et == typeof(GameObject) ? go : et == typeof(Transform) ? go.transform : (object)go.AddComponent(et), i);
								}
							f.SetValue(c, arr);
						}
		}

		static void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			if (s.name == "common" || s.name == "GameRoot") return;
			if (s.name == "QuizMojipanel" && s.GetRootGameObjects().Length == 0) SceneManager.MoveGameObjectToScene(new GameObject(s.name, typeof(QuizMojiPanel)), s);
			var root = s.GetRootGameObjects()[0];
			if (s.name == "GamePlay")
			{
				foreach (var t in new[] { typeof(GameSkillGaugeControl), typeof(SkillGramManager), typeof(GamePlayEffect), typeof(GameBgmManager), typeof(BattleVoice), typeof(GamePlayResource), typeof(BuffIcon.GameBuffIconManager), typeof(BattleUnitComManager) })
					root.AddComponent(t);
				root.GetComponent<GamePlayScene>().canvas.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
				typeof(GamePlayScene).GetMethod("Awake", Any).Invoke(root.GetComponent<GamePlayScene>(), null);
			}
			FillArrays(s);
			if (s.name == "GamePlayStage")
				foreach (var p in root.GetComponent<GamePlayStage>().objPlayers) p.AddComponent<BattleUnitPlayer>();
			foreach (var q in root.GetComponents<QuizBase>())
			{
				foreach (var b in new[] { "objCorrectBtn", "objWrongBtn" }) if (Get<GameObject>(q, b).GetComponent<UnityEngine.UI.Button>() == null) Get<GameObject>(q, b).AddComponent<UnityEngine.UI.Button>();
				foreach (var t in Get<QuizKokuban>(q, "kokuban").GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
			}
		}

		public virtual void Dispose()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			EngineLoop.Reset();
			Server.Dispose();
		}

		protected static Coroutine Run(IEnumerator co) => new GameObject("Runner").AddComponent<Runner>().StartCoroutine(co);

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Until(() => answer != null);
			return answer;
		}

		protected static void Until(Func<bool> cond, double seconds = 30, bool failOnException = true)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				Assert.True(DateTime.UtcNow < end && !(failOnException && Logs.Any(l => l.StartsWith("Exception"))), "timed out; requests: " + string.Join(",", UnityPlayer.Host.Requests) + "; scenes: " + string.Join(",", UnityPlayer.Host.Scenes) + "; log: " + string.Join("\n", Logs.TakeLast(15)));
				EngineLoop.Frame();
			}
		}

		protected static IEnumerable<string> Sent => UnityPlayer.Host.Requests.Select(r => r.command);
		protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}
	}
}
