using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityPlayer;
using Xunit;

namespace Game.Tests.Title
{
	public abstract class TitleTest : IDisposable
	{
		protected readonly StandInServer Server;
		protected readonly string DataRoot = Directory.CreateTempSubdirectory("title-").FullName;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		protected static readonly string Assets = Path.GetFullPath(Path.Combine(Here(), "..", "..", "..", "002_QmaTable", "Assets"));
		static string Here([System.Runtime.CompilerServices.CallerFilePath] string f = "") => Path.GetDirectoryName(f);

		protected TitleTest(string assetsRoot = null)
		{
			foreach (var v in new[] { "GAMESERVER_ASSETS", "UNITY_ASSETS_DIR" }) Environment.SetEnvironmentVariable(v, Environment.GetEnvironmentVariable(v) ?? Assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", DataRoot);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) Set(t, "s_Instance", null);
			Set(typeof(AbUtil), "s_AssetBundleSavePathRoot", null);
			ResponseCacheBase<ServerURLCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<TutorialCache>.Clean();
			ResponseCacheBase<PolicyCace>.Clean();
			AbSetup.ClearAbListVersion();
			Server = StandInServer.Start(assetsRoot: assetsRoot);
			Host.Log -= Console.WriteLine;
			Host.SetUpScenes(Server.ApiUrl);
			if (Environment.GetEnvironmentVariable("TITLE_TEST_LOG") is string log)
			{
				m_Log = l => File.AppendAllText(log, l + "\n");
				Host.Log += m_Log;
				Server.Log += m_Log;
				Application.logMessageReceived += OnLog;
			}
			BootScene.LoadPreset(StringTable());
			DialogLayout(UnityEngine.Object.FindObjectOfType<DialogManager>());
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		Action<string> m_Log;
		void OnLog(string m, string t, LogType ty) => m_Log(ty + ": " + m + "\n" + t);

		public virtual void Dispose()
		{
			if (m_Log != null) { Host.Log -= m_Log; Application.logMessageReceived -= OnLog; }
			SceneManager.sceneLoaded -= OnSceneLoaded;
			EngineLoop.Reset();
			AssetBundle.UnloadAllAssetBundles(true);
			Server.Dispose();
		}

		/// <summary>The string table that RootScene holds in its scene (stringTableData).</summary>
		protected static QmaTable.StringAccessor StringTable()
		{
			var table = ScriptableObject.CreateInstance<QmaTable.StringAccessor>();
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Assets, "Bundle/Table/ms_string.asset")), table);
			return table;
		}

		/// <summary>What a scene file holds besides the placeholders: texts behind TMP_Text fields, buttons on the button objects.</summary>
		static void OnSceneLoaded(Scene s, LoadSceneMode m)
		{
			foreach (var c in s.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(true)).ToList())
				for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(Any | BindingFlags.DeclaredOnly))
						if (f.FieldType == typeof(TMP_Text) && f.GetValue(c) == null)
						{
							var go = new GameObject(f.Name);
							go.transform.SetParent(c.transform, false);
							f.SetValue(c, go.AddComponent<TextMeshProUGUI>());
						}
			if (s.name == "AssetDownloadFirst" || s.name == "AssetDownloadNext") Get<GameObject>(s.GetRootGameObjects()[0].GetComponent<SceneFlowBase>(), "m_ObjNext").AddComponent<Button>();
		}

		/// <summary>What the dialog prefab holds: a button with its label, under the button parent.</summary>
		static void DialogLayout(DialogManager manager)
		{
			var prefab = Get<Dialog>(manager, "m_prefabDialog");
			var button = Get<GameObject>(prefab, "m_srcButton");
			button.AddComponent<Image>();
			button.AddComponent<Button>();
			new GameObject("Label").AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform, false);
			Get<Transform>(prefab, "m_buttonParent").SetParent(Get<GameObject>(prefab, "m_buttonRoot").transform, false);
			Get<Transform>(prefab, "m_buttonParent").gameObject.SetActive(true);
		}

		protected static bool Until(Func<bool> done, double seconds = 20)
		{
			var sw = Stopwatch.StartNew();
			while (!done() && sw.Elapsed.TotalSeconds < seconds) EngineLoop.Frame();
			return done();
		}

		/// <summary>Waits for a download scene's Next button to show, then presses it.</summary>
		protected static void PressNext<T>() where T : SceneFlowBase
		{
			T scene = null;
			Assert.True(Until(() => (scene = UnityEngine.Object.FindObjectOfType<T>()) != null && Get<GameObject>(scene, "m_ObjNext").activeSelf, 60), typeof(T).Name + " shows no Next");
			scene.SendMessage("OnNext");
		}

		protected static Dialog TopDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().LastOrDefault();
		protected static string Message(Dialog d) => Get<TextMeshProUGUI>(d, "m_message").text;

		/// <summary>Waits for a dialog whose message or title is the given string label and presses its button with the given label.</summary>
		protected static void Answer(string message, string button)
		{
			Dialog d = null;
			var text = QmaTable.StringAccessor.GetInstance().Get(message);
			Assert.True(Until(() => (d = TopDialog()) != null && (Message(d) == text || Get<TextMeshProUGUI>(d, "m_title").text == text)), "no dialog " + message + "; top: " + (d ? Message(d) : "none"));
			var label = QmaTable.StringAccessor.GetInstance().Get(button);
			d.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>()?.text == label).onClick.Invoke();
			Assert.True(Until(() => d == null));
		}

		protected static RequestParameter Send(Action<RequestDelegate> request)
		{
			RequestParameter answer = null;
			request(p => answer = p);
			Assert.True(Until(() => answer != null), "no answer");
			return answer;
		}

		protected IEnumerable<string> Sent => Host.Requests.Select(r => r.command);

		protected static T Get<T>(object o, string field) => (T)Field(o as Type ?? o.GetType(), field).GetValue(o is Type ? null : o);
		protected static void Set(object o, string field, object value) => Field(o as Type ?? o.GetType(), field).SetValue(o is Type ? null : o, value);
		static FieldInfo Field(Type t, string name)
		{
			for (; t != null; t = t.BaseType) { var f = t.GetField(name, Any | BindingFlags.DeclaredOnly); if (f != null) return f; }
			throw new MissingFieldException(name);
		}
	}
}
