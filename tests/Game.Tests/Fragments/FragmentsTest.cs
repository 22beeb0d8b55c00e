using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Fragments
{
	public abstract class FragmentsTest : IDisposable
	{
		protected readonly GameServer.StandInServer Server;
		protected GameServer.PlayerState Player;
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		readonly System.Collections.Generic.Dictionary<string, Action<GameObject>> m_Content = new System.Collections.Generic.Dictionary<string, Action<GameObject>>();

		/// <summary>Server urls, the boot bundles and master tables, then the title's account, sign-in and user data.</summary>
		protected FragmentsTest()
		{
			var assets = Path.GetFullPath(Path.Combine(Here(), "..", "..", "..", "002_QmaTable", "Assets"));
			foreach (var v in new[] { "GAMESERVER_ASSETS", "UNITY_ASSETS_DIR" }) Environment.SetEnvironmentVariable(v, Environment.GetEnvironmentVariable(v) ?? assets);
			Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", Directory.CreateTempSubdirectory("frag-").FullName);
			foreach (var t in new[] { typeof(QmaSettingFile), typeof(QmaAccountFile) }) t.GetField("s_Instance", Any)?.SetValue(null, null);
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
			if (UnityEngine.Object.FindObjectOfType<AssetBundleManager>() == null) new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
			var setup = AbSetup.AddComponentBoot(new GameObject("AbSetup"), AbSetup.Mode.Network, false, false, false);
			Until(() => setup.end, 60);
			QmaTable.AssetsSearchPathTable.Load();
			Master.Load();
			Send(f => GameRequest.Account.Regist(f, null, null));
			Send(f => GameRequest.Account.SignIn(f, null, null));
			Send(f => GameRequest.User.Regist("Tester", f, null, null));
			Send(f => GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.End, f));
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Player = Server.State.Players.Values.Single();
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
			if (m_Content.TryGetValue(s.name, out var fill)) fill(s.GetRootGameObjects()[0]);
		}

		/// <summary>What the scene file would hold besides its root component.</summary>
		protected void SceneContent(string scene, Action<GameObject> fill) => m_Content[scene] = fill;

		/// <summary>The thumbnail prefab's element children, on the prefab the factory keeps.</summary>
		protected static void ThumbnailContent(string cacheGetter)
		{
			var prefab = (GameObject)typeof(Thumbnail.Factory).GetMethod(cacheGetter, Any).Invoke(null, null);
			foreach (var t in new[] { typeof(Thumbnail.ElementSelect), typeof(Thumbnail.ElementLock), typeof(Thumbnail.ElementNew), typeof(Thumbnail.ElementDisable) })
				if (prefab.GetComponentInChildren(t, true) == null) new GameObject(t.Name, t).transform.SetParent(prefab.transform, false);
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

		/// <summary>Opens a scene the way SceneStackBase pushes one: loaded additively, its argument handed to the scene's SceneFlowBase.</summary>
		protected static T Open<T>(string scene, object args = null) where T : Component
		{
			new GameObject("Opener").AddComponent<Opener>().StartCoroutine(SceneFlowBase.co_scene(scene, SceneFlowBase.CoSceneOption.LoadEnd, null, null, args));
			T found = null;
			Until(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null);
			return found;
		}

		class Opener : MonoBehaviour { }

		protected static T Field<T>(object o, string name)
		{
			for (var t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, Any) is FieldInfo f) return (T)f.GetValue(o);
			throw new MissingFieldException(name);
		}
	}
}
