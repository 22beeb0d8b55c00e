using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using Xunit;

namespace Game.Tests
{
	public class Runner : MonoBehaviour { }

	/// <summary>A fresh data root, the stand-in server in process, GameRoot/common as the start makes them; each test starts and ends with a fresh launch (Host.Reset).</summary>
	public abstract class JobTest : IDisposable
	{
		protected const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		protected static readonly string Assets = Path.GetFullPath(Path.Combine(Here(), "..", "..", "002_QmaTable", "Assets"));
		static string Here([System.Runtime.CompilerServices.CallerFilePath] string f = "") => Path.GetDirectoryName(f);

		protected readonly GameServer.StandInServer Server;
		protected readonly string DataRoot = Directory.CreateTempSubdirectory("job-").FullName;
		protected GameServer.PlayerState Player;
		/// <summary>The warnings, errors and exceptions logged in this test.</summary>
		protected static readonly List<string> Logs = new List<string>();
		protected static List<string> Errors => Logs.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")).ToList();
		/// <summary>When set, Until fails as soon as an exception is logged.</summary>
		protected static bool StopOnException;
		/// <summary>What a scene file would hold besides its root component, by scene name.</summary>
		protected readonly Dictionary<string, Action<GameObject>> Fill = new Dictionary<string, Action<GameObject>>();

		protected JobTest(string assetsRoot = null, bool scenes = true)
		{
			foreach (var v in new[] { "GAMESERVER_ASSETS", "UNITY_ASSETS_DIR" }) Environment.SetEnvironmentVariable(v, Environment.GetEnvironmentVariable(v) ?? Assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", DataRoot);
			Host.Reset();
			Logs.Clear();
			StopOnException = false;
			Server = GameServer.StandInServer.Start(assetsRoot: assetsRoot);
			Host.Log -= Console.WriteLine;
			Application.logMessageReceived += OnLog;
			if (scenes)
				try
				{
					Host.SetUpScenes(Server.ApiUrl);
					SceneManager.sceneLoaded += (s, m) => Loaded(s);
				}
				catch { Dispose(); throw; }
		}

		static void OnLog(string c, string st, LogType t) { if (t != LogType.Log) Logs.Add(t + ": " + c + "\n" + st); }

		public virtual void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			Host.Reset();
			Server?.Dispose();
		}

		protected virtual void Loaded(Scene s)
		{
			if (Fill.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects().FirstOrDefault(o => o.name == s.name) ?? s.GetRootGameObjects()[0]);
		}

		protected void SceneContent(string scene, Action<GameObject> fill) => Fill[scene] = fill;

		protected static void Load(string scene)
		{
			var op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
			Until(() => op.isDone);
		}

		/// <summary>The title's steps: server urls, account, sign-in (and a name when given).</summary>
		protected void Account(string name)
		{
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			if (name != null) Send(f => GameRequest.User.Regist(name, f, null, null));
		}

		/// <summary>Account, tutorial step, (with boot) the boot bundles and master tables, then the user data.</summary>
		protected void SignIn(QmaEnums.TutorialStep step = QmaEnums.TutorialStep.End, bool boot = true)
		{
			Account("Tester");
			Send(f => GameRequest.Tutorial.SetStep(step, f));
			Player = Server.State.Players.Values.Single();
			if (boot)
			{
				var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
				Until(() => setup.end, 60);
				BootScene.LoadTable();
			}
			Send(f => GameRequest.User.GetUserData(f, null, null));
		}

		/// <summary>Four characters (ids 0-3) at deck places 1-4, in the server's state and in the game's character cache.</summary>
		protected void Deck()
		{
			var rows = new List<object>();
			for (int i = 0; i < 4; i++)
			{
				var row = new Dictionary<string, object> { ["chara_id"] = (long)i, ["level"] = 3L, ["hp"] = 500L, ["atk"] = 100L, ["def"] = 50L, ["tec"] = 100L, ["mnd"] = 10L, ["deck_pos"] = (long)i + 1,
					["fragments"] = new List<object>(), ["skill"] = new List<object>(), ["weapon"] = new Dictionary<string, object>(), ["avatar"] = new List<object>() };
				Player.Characters.Add(row);
				rows.Add(row);
			}
			ResponseCacheBase<CharacterCache>.Instance.Parse(new Dictionary<string, object> { ["refresh"] = rows });
		}

		/// <summary>Steps frames until the condition holds; fails past the bound (or on an exception when asked).</summary>
		protected static bool Until(Func<bool> cond, double seconds = 20, bool? stopOnException = null)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				Assert.True(DateTime.UtcNow < end && !((stopOnException ?? StopOnException) && Logs.Any(l => l.StartsWith("Exception"))), "timed out; requests: " + string.Join(",", Host.Requests) + "; scenes: " + string.Join(",", Host.Scenes) + "; log: " + string.Join("\n", Logs.TakeLast(15)));
				EngineLoop.Frame();
			}
			return true;
		}

		protected static void Frames(int n) => EngineLoop.Run(n);

		/// <summary>A tap as QMAInput reads it: a touch that begins, then ends where it began.</summary>
		protected static void Tap()
		{
			foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
			{
				Input.touches = new[] { new Touch { fingerId = 0, phase = phase } };
				Frames(1);
			}
			Input.touches = null;
			Frames(1);
		}

		/// <summary>Types the name into the open name input, confirms it and answers Yes to its check.</summary>
		protected static void EnterName(string text)
		{
			var name = Find<NameInput>();
			EngineLoop.Run(2);
			Get<InputField>(name, "inputField").text = text;
			EngineLoop.Run(1);
			Click(Get<Button>(name, "decideButton"));
			Press("Is \"" + text + "\" right?", "Yes");
		}

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Until(() => answer != null);
			return answer;
		}

		/// <summary>Runs a coroutine the way a caller's MonoBehaviour does; returns a flag set when it ends.</summary>
		protected static Func<bool> Run(IEnumerator co)
		{
			bool done = false;
			new GameObject("Caller").AddComponent<Runner>().StartCoroutine(Wrap(co, () => done = true));
			return () => done;
		}

		static IEnumerator Wrap(IEnumerator co, Action end)
		{
			yield return co;
			end();
		}

		protected static T Open<T>(string scene) where T : Component
		{
			SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
			return Find<T>();
		}

		/// <summary>Waits for an object of the type (and match) to be there.</summary>
		protected static T Find<T>(Func<T, bool> match = null) where T : UnityEngine.Object
		{
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => match == null || match(x))) != null);
			return found;
		}

		protected static IEnumerable<string> Sent => Host.Requests.Select(r => r.command);
		protected static int Count(string command) => Sent.Count(x => x == command);
		protected static Dialog TopDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().LastOrDefault();
		protected static void Click(Button b) => b.onClick.Invoke();
		protected static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).Concat(c.GetComponentsInChildren<Text>(true).Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t)));

		/// <summary>Waits for an open dialog whose texts contain the words, presses its button of that label, returns its texts.</summary>
		protected static string Press(string words, string button)
		{
			Dialog d = null;
			try { Until(() => (d = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(x => !x.selected && Texts(x).Contains(words))) != null); }
			catch (Exception) { throw new Exception("no dialog \"" + words + "\" among: " + string.Join(" / ", UnityEngine.Object.FindObjectsOfType<Dialog>().Select(Texts))); }
			var text = Texts(d);
			var b = d.GetComponentsInChildren<Button>(true).FirstOrDefault(x => x.gameObject.activeInHierarchy && x.GetComponentsInChildren<TMP_Text>().Any(t => t.text == button));
			Assert.True(b != null, "no button " + button + " among " + string.Join(",", d.GetComponentsInChildren<Button>(true).Select(x => x.name + ":" + x.gameObject.activeInHierarchy + ":" + x.GetComponentInChildren<TMP_Text>(true)?.text)));
			b.onClick.Invoke();
			return text;
		}

		protected static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);
		protected static string SavePath(string name) => AbUtil.GetAssetBundleSavePath(Utils.MakeHashName(name), AbUtil.AssetType.AssetBundle);
		/// <summary>The save file's singleton read anew from its file.</summary>
		protected static T Fresh<T>(Func<T> get) { Set(typeof(T), "s_Instance", null); return get(); }

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}
	}
}
