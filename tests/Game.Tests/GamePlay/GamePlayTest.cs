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
			ResponseCacheBase<TutorialCache>.Clean();
			ResponseCacheBase<UserDataCache>.Clean();
			ResponseCacheBase<ItemCache>.Clean();
			ResponseCacheBase<CharacterCache>.Clean();
			ResponseCacheBase<QuizTutorialCache>.Clean();
			AbSetup.ClearAbListVersion();
			Server = GameServer.StandInServer.Start(assetsRoot: Assets());
			UnityPlayer.Host.Log -= Console.WriteLine;
			UnityPlayer.Host.SetUpScenes(Server.ApiUrl);
			foreach (var t in new[] { typeof(GlobalCoroutineManager), typeof(FooterMenu), typeof(LoadAsyncCallback), typeof(DeckPreload) })
				if (UnityEngine.Object.FindObjectOfType(t) == null) SceneManager.MoveGameObjectToScene(new GameObject(t.Name, t), SceneManager.GetSceneByName("common"));
			Send(f => GameRequest.Data.GetServerURL(f, null, null));
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.End, f));
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Player = Server.State.Players.Values.Single();
			if (UnityEngine.Object.FindObjectOfType<AssetBundleManager>() == null) new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			QmaTable.AssetsSearchPathTable.Load();
			Master.Load();
		}

		public virtual void Dispose()
		{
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

		protected static void Until(Func<bool> cond, double seconds = 30)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!cond())
			{
				Assert.True(DateTime.UtcNow < end && !Logs.Any(l => l.StartsWith("Exception")), "timed out; requests: " + string.Join(",", UnityPlayer.Host.Requests) + "; scenes: " + string.Join(",", UnityPlayer.Host.Scenes) + "; log: " + string.Join("\n", Logs.TakeLast(15)));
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
