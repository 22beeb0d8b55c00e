// Stand-in for Unity's scene manager: scenes made by name, whose root objects hold the game's classes the host names for the scene, or its scene MonoBehaviour by the name rule.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	sealed class SceneData
	{
		internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
		internal static SceneData s_Active;
		internal static SceneData DontDestroy { get; private set; } = new SceneData("DontDestroyOnLoad") { m_Loaded = true };
		internal readonly string m_Name;
		internal readonly List<GameObject> m_Roots = new List<GameObject>();
		internal bool m_Loaded;
		internal SceneData(string name) { m_Name = name; }

		internal static SceneData Active => EnsureActive();
		internal static SceneData EnsureActive()
		{
			if (s_Active != null && s_Active.m_Loaded) return s_Active;
			s_Active = s_Scenes.FirstOrDefault(s => s.m_Loaded);
			if (s_Active == null) { s_Active = new SceneData("Untitled") { m_Loaded = true }; s_Scenes.Add(s_Active); }
			return s_Active;
		}
		internal void DestroyAll() { foreach (var g in m_Roots.ToArray()) Object.DestroyImmediate(g); m_Roots.Clear(); }
		internal static void Clear() { s_Scenes.Clear(); s_Active = null; DontDestroy = new SceneData("DontDestroyOnLoad") { m_Loaded = true }; }
	}

	public struct Scene
	{
		readonly SceneData m_Data;
		internal Scene(SceneData d) { m_Data = d; }
		internal SceneData Data => IsValid() ? m_Data : null;
		public string name => m_Data?.m_Name;
		public bool isLoaded => m_Data != null && m_Data.m_Loaded;
		public bool IsValid() => m_Data != null && (m_Data == SceneData.DontDestroy || SceneData.s_Scenes.Contains(m_Data));
		public GameObject[] GetRootGameObjects() => Data?.m_Roots.Where(g => g).ToArray() ?? new GameObject[0];
		public override bool Equals(object o) => o is Scene s && s.m_Data == m_Data;
		public override int GetHashCode() => m_Data?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		/// <summary>The host's word on what a scene file holds, by scene name: the game's classes on each root object (the first is named like the scene, each other after its first class); null keeps the name rule.</summary>
		public static Func<string, Type[][]> Roots;
		/// <summary>Called when a loaded scene's roots hold their classes, before any of them wakes: where the host lays out what the scene file holds inside them.</summary>
		public static Action<Scene> Laying;

		internal static void ClearHandlers() { sceneLoaded = null; sceneUnloaded = null; Roots = null; Laying = null; }

		public static int sceneCount => SceneData.s_Scenes.Count;
		public static Scene GetActiveScene() => new Scene(SceneData.Active);
		public static bool SetActiveScene(Scene scene)
		{
			var d = scene.Data;
			if (d == null || !d.m_Loaded || d == SceneData.DontDestroy) return false;
			SceneData.s_Active = d;
			return true;
		}
		public static Scene GetSceneAt(int index) => new Scene(SceneData.s_Scenes[index]);
		public static Scene GetSceneByName(string name) => new Scene(SceneData.s_Scenes.FirstOrDefault(s => s.m_Name == name || s.m_Name == System.IO.Path.GetFileNameWithoutExtension(name ?? "")));
		public static Scene CreateScene(string sceneName)
		{
			Engine.EnsureInit();
			var d = new SceneData(sceneName) { m_Loaded = true };
			SceneData.s_Scenes.Add(d);
			return new Scene(d);
		}
		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			if (go == null || scene.Data == null) throw new ArgumentException("MoveGameObjectToScene: invalid object or scene");
			go.MoveToScene(scene.Data);
		}

		/// <summary>
		/// Builds the scene before returning; Unity completes LoadScene only in the next frame, so
		/// its objects don't yet exist on return.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Fill(Begin(sceneName), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var d = Begin(sceneName);
			// Progress stays at 0.9 until the engine runs m_Finish, rather than climbing as
			// Unity's does while loading.
			var op = new AsyncOperation { m_Progress = 0.9f };
			op.m_Finish = () => Fill(d, mode);
			Engine.s_Ops.Add(op);
			return op;
		}

		static SceneData Begin(string sceneName)
		{
			Engine.EnsureInit();
			var d = new SceneData(sceneName);
			SceneData.s_Scenes.Add(d);
			return d;
		}

		static void Fill(SceneData d, LoadSceneMode mode)
		{
			if (!SceneData.s_Scenes.Contains(d)) return;
			if (mode == LoadSceneMode.Single)
				foreach (var s in SceneData.s_Scenes.ToArray()) if (s != d) UnloadNow(s);
			d.m_Loaded = true;
			var act = SceneData.s_Active;
			if (mode == LoadSceneMode.Single || act == null || !act.m_Loaded || act.m_Name == "Untitled" && act.m_Roots.Count == 0) SceneData.s_Active = d;
			var roots = Roots?.Invoke(d.m_Name) ?? (SceneType(d.m_Name) is Type type ? new[] { new[] { type } } : new Type[0][]);
			var made = roots.Select((types, i) => new GameObject(i == 0 ? d.m_Name : types[0].Name, d)).ToArray();
			for (int i = 0; i < roots.Length; i++)
			{
				made[i].SetActive(false);
				foreach (var t in roots[i]) Engine.AddComponent(made[i], t, 0);
			}
			Laying?.Invoke(new Scene(d));
			foreach (var go in made) go.SetActive(true);
			Time.s_LevelLoad = Time.s_Time;
			sceneLoaded?.Invoke(new Scene(d), mode);
		}

		internal static Type SceneType(string sceneName)
		{
			lock (s_Types)
			{
				if (s_Types.TryGetValue(sceneName, out var t)) return t;
				var all = Engine.GameTypes().Where(x => typeof(MonoBehaviour).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition).ToList();
				t = all.FirstOrDefault(x => x.Name == sceneName) ?? all.FirstOrDefault(x => x.Name == sceneName + "Scene");
				return s_Types[sceneName] = t;
			}
		}

		static void UnloadNow(SceneData d)
		{
			if (d == null || !SceneData.s_Scenes.Contains(d)) return;
			SceneData.s_Scenes.Remove(d);
			if (SceneData.s_Active == d) SceneData.s_Active = SceneData.s_Scenes.FirstOrDefault(s => s.m_Loaded);
			d.DestroyAll();
			d.m_Loaded = false;
			sceneUnloaded?.Invoke(new Scene(d));
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var d = scene.Data;
			// Lets the last loaded scene go too; Unity refuses to unload it and returns null.
			if (d == null || !d.m_Loaded) { Debug.LogError("Scene to unload is invalid"); return null; }
			var op = new AsyncOperation { m_Progress = 0.5f };
			op.m_Finish = () => UnloadNow(d);
			Engine.s_Ops.Add(op);
			return op;
		}
	}
}
