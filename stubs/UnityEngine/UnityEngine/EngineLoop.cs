// Stand-in for Unity's player loop: life cycle (FixedUpdate and the physics step at the fixed step), coroutines, deferred destroys, time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static void Frame() => Engine.Frame();
		public static void Run(int frames) { for (int i = 0; i < frames; i++) Engine.Frame(); }
		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++) { if (cond()) return true; Engine.Frame(); }
			return cond();
		}
		public static void Reset() => Engine.Reset();
		/// <summary>The asset at that path under Assets/ as the given type, read as a scene file's reference to it is (a prefab from its file).</summary>
		public static Object LoadAsset(string path, Type type) => AssetFiles.Load(AssetFiles.ResolveAsset(path), type, null);
	}

	static class Engine
	{
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> s_Ops = new List<AsyncOperation>();
		static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static bool s_Initialized;
		static double s_FixedTime;

		internal static void EnsureInit()
		{
			if (s_Initialized) return;
			s_Initialized = true;
			// Here every parameterless static method marked RuntimeInitializeOnLoadMethod, in
			// assemblies that reference this one, runs once on the first frame. The stub has no
			// load type, while Unity runs each method at the load point its attribute names, which
			// is after the first scene loads by default.
			foreach (var m in GameTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
			{
				if (!m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) || m.GetParameters().Length != 0) continue;
				try { m.Invoke(null, null); } catch (TargetInvocationException e) { Report(e.InnerException); }
			}
		}

		static void Report(Exception e) => Application.Publish(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);

		internal static IEnumerable<Type> GameTypes()
		{
			var mine = typeof(Object).Assembly;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm == mine || asm.IsDynamic || !asm.GetReferencedAssemblies().Any(n => n.Name == mine.GetName().Name)) continue;
				Type[] ts;
				try { ts = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in ts) yield return t;
			}
		}
		internal static Type FindType(string name, Type baseType) =>
			GameTypes().Concat(typeof(Object).Assembly.GetTypes()).FirstOrDefault(t => (t.Name == name || t.FullName == name) && baseType.IsAssignableFrom(t));

		internal static void Frame()
		{
			EnsureInit();
			Time.Advance();
			var wait = System.Diagnostics.Stopwatch.StartNew();
			while (s_Ops.Count > 0 && !s_Ops.Any(o => o.CanFinish) && wait.Elapsed.TotalSeconds < Time.Step) System.Threading.Thread.Sleep(1);
			foreach (var op in s_Ops.ToArray())
				if (op.CanFinish) { s_Ops.Remove(op); op.Finish(); }
			RunStarts();
			for (; s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-9; s_FixedTime += Time.fixedDeltaTime)
			{
				foreach (var mb in s_Behaviours.ToArray())
					if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "Update");
			foreach (var c in s_Coroutines.ToArray())
				if (!c.m_Done && !c.m_EndOfFrame && Ready(c)) { c.m_Wait = null; Step(c); }
			foreach (var mb in s_Behaviours.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
			foreach (var c in s_Coroutines.ToArray())
				if (!c.m_Done && c.m_EndOfFrame) { c.m_EndOfFrame = false; c.m_Wait = null; Step(c); }
			s_Coroutines.RemoveAll(c => c.m_Done);
			RunDestroys();
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 16; guard++)
			{
				var todo = s_Behaviours.Where(mb => !mb.m_Started && mb.isActiveAndEnabled).ToArray();
				if (todo.Length == 0) return;
				foreach (var mb in todo)
					if (!mb.m_Started && mb.isActiveAndEnabled) { mb.m_Started = true; Call(mb, "Start"); }
			}
		}

		internal static void Reset()
		{
			foreach (var s in SceneData.s_Scenes.ToArray()) s.DestroyAll();
			SceneData.DontDestroy.DestroyAll();
			SceneData.Clear();
			s_Behaviours.Clear(); s_Coroutines.Clear(); s_Ops.Clear(); s_Destroys.Clear(); s_FixedTime = 0;
			Physics.Reset();
			Time.Reset();
			AssetBundle.UnloadAllAssetBundles(true);
			Application.ResetState();
			AssetFiles.ClearCache();
			SceneManager.ClearHandlers();
		}

		internal static MethodInfo FindMethod(Type t, string name, int args = 0)
		{
			lock (s_Methods)
			{
				var key = (t, args + "|" + name);
				if (s_Methods.TryGetValue(key, out var m)) return m;
				for (var bt = t; bt != null && m == null; bt = bt.BaseType)
					m = bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
				return s_Methods[key] = m;
			}
		}

		internal static object Call(object target, string name)
		{
			var m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			try
			{
				var r = m.Invoke(target, null);
				if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, null);
				return r;
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return null;
		}

		internal static object Invoke(MonoBehaviour mb, string name, object value)
		{
			var m = FindMethod(mb.GetType(), name, 1) ?? FindMethod(mb.GetType(), name, 0);
			if (m == null) { Debug.LogError("Method " + name + " not found on " + mb.GetType().Name); return null; }
			try { return m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null); }
			catch (TargetInvocationException e) { Report(e.InnerException); return null; }
		}

		internal static bool Message(MonoBehaviour mb, string name, object value)
		{
			var m = FindMethod(mb.GetType(), name, 1);
			if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) { }
			else m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { value } : null);
				if (r is IEnumerator e) StartCoroutine(mb, e, null);
			}
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return true;
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			Component.s_Owner = go;
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { Component.s_Owner = null; }
		}

		/// <summary>Adds the component; with fill, its serialized Object fields get placeholders as a scene or prefab file would fill them.</summary>
		internal static Component AddComponent(GameObject go, Type type, int depth, bool fill = true)
		{
			if (Object.IsNull(go)) throw new NullReferenceException();
			if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in rc.m_Types)
					if (rt != null && !rt.IsAbstract && go.GetComponent(rt) == null) AddComponent(go, rt, depth, fill);
			var c = CreateComponent(go, type);
			go.m_Components.Add(c);
			if (fill) Placeholders.Fill(c, depth);
			if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
			return c;
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				s_Behaviours.Add(mb);
				Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_OnEnabled = true;
				Call(mb, "OnEnable");
			}
		}

		internal static void Activate(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy) Wake(mb);
			foreach (var t in go.m_Transform.m_Children.ToArray())
				if (t.gameObject.m_Active && go.activeInHierarchy) Activate(t.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb) Disable(mb);
			foreach (var t in go.m_Transform.m_Children.ToArray())
				if (t.gameObject.m_Active) Deactivate(t.gameObject);
		}

		static void Disable(MonoBehaviour mb)
		{
			StopCoroutines(mb, c => true);
			if (!mb.m_OnEnabled) return;
			mb.m_OnEnabled = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
			if (mb.m_Enabled) Wake(mb);
			else if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
		}

		internal static void QueueDestroy(Object o, double at) => s_Destroys.Add(new KeyValuePair<Object, double>(o, at));

		static void RunDestroys()
		{
			var due = s_Destroys.Where(p => p.Value <= Time.s_Time + 1e-9).ToList();
			s_Destroys.RemoveAll(p => p.Value <= Time.s_Time + 1e-9);
			foreach (var p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			switch (o)
			{
				case GameObject go:
					if (go.activeInHierarchy) Deactivate(go);
					DestroyTree(go);
					var t = go.m_Transform;
					if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t); else go.m_Scene?.m_Roots.Remove(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is MonoBehaviour mb) { Disable(mb); Kill(mb); }
					c.gameObject?.m_Components.Remove(c);
					c.m_Destroyed = true;
					break;
				case ScriptableObject so:
					Call(so, "OnDisable"); Call(so, "OnDestroy");
					so.m_Destroyed = true;
					break;
				default:
					o.m_Destroyed = true;
					break;
			}
		}

		static void Kill(MonoBehaviour mb)
		{
			if (mb.m_Awoken) { s_Behaviours.Remove(mb); Call(mb, "OnDestroy"); }
			mb.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var t in go.m_Transform.m_Children.ToArray()) DestroyTree(t.gameObject);
			foreach (var c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); Kill(mb); }
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
		}

		internal static ScriptableObject NewScriptableObject(Type type, Action<ScriptableObject> fill)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			fill?.Invoke(so);
			Call(so, "Awake");
			Call(so, "OnEnable");
			return so;
		}

		internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy) yield break;
			yield return go;
			foreach (var t in go.m_Transform.m_Children.ToArray())
				foreach (var g in Tree(t.gameObject, includeInactive)) yield return g;
		}
		internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive) =>
			Tree(go, includeInactive).SelectMany(g => g.m_Components).Where(c => !Object.IsNull(c) && type.IsInstanceOfType(c));
		internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
		{
			for (var t = go.m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.m_Components) if (!Object.IsNull(c) && type.IsInstanceOfType(c)) yield return c;
		}
		internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive) =>
			SceneData.s_Scenes.Where(s => s.m_Loaded).Append(SceneData.DontDestroy).SelectMany(s => s.m_Roots.ToArray()).SelectMany(g => Tree(g, includeInactive));
		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject)) return AllGameObjects(includeInactive).Cast<Object>();
			return AllGameObjects(includeInactive).SelectMany(g => g.m_Components).Where(c => !Object.IsNull(c) && type.IsInstanceOfType(c));
		}
		internal static GameObject FindGameObject(string path)
		{
			bool rooted = path.StartsWith("/");
			var parts = path.Trim('/').Split('/');
			foreach (var g in AllGameObjects(false))
			{
				var t = g.m_Transform; int i = parts.Length - 1;
				while (i >= 0 && t != null && t.gameObject.name == parts[i]) { t = t.m_Parent; i--; }
				if (i < 0 && (!rooted || t == null)) return g;
			}
			return null;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (Object.IsNull(mb) || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb?.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = mb, m_Root = routine, m_Method = method };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
		{
			foreach (var c in s_Coroutines.ToArray())
				if (c.m_Owner == (object)mb && !c.m_Done && match(c)) { c.m_Done = true; s_Coroutines.Remove(c); }
		}

		static bool Ready(Coroutine c)
		{
			switch (c.m_Wait)
			{
				case WaitForSeconds _: return Time.s_Time + 1e-9 >= c.m_WaitUntil;
				case CustomYieldInstruction y: try { return !y.keepWaiting; } catch (Exception e) { Report(e); c.m_Done = true; return false; }
				case Coroutine w: return w.m_Done;
				case AsyncOperation op: return op.isDone;
				default: return Time.s_Frame >= c.m_ResumeFrame;
			}
		}

		static void Step(Coroutine c)
		{
			while (!c.m_Done)
			{
				var top = c.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Report(e); moved = false; }
				if (c.m_Done) break;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { c.m_Done = true; break; }
					continue;
				}
				var y = top.Current;
				c.m_Wait = y; c.m_ResumeFrame = Time.s_Frame + 1;
				switch (y)
				{
					case WaitForSeconds w: c.m_WaitUntil = Time.s_Time + w.m_Seconds; return;
					case WaitForEndOfFrame _: c.m_EndOfFrame = true; return;
					case CustomYieldInstruction cy: try { if (cy.keepWaiting) return; } catch (Exception e) { Report(e); c.m_Done = true; } break;
					case Coroutine co: if (!co.m_Done) return; break;
					case AsyncOperation op: if (!op.isDone) return; break;
					case IEnumerator e: c.m_Stack.Push(e); break;
					default: return;
				}
				c.m_Wait = null;
			}
			s_Coroutines.Remove(c);
		}
	}
}
