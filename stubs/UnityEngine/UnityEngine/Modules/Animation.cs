// Stand-in for Unity's animation module: the Animator plays the states, transitions and events of a controller read from its .controller file (ControllerFile), and without one keeps its parameters and the state the code asks it to play; nothing is animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimatorControllerParameter
	{
		public string name { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal string name, fullName;
		internal float time, len;
		internal bool looped;
		public int shortNameHash { get { return Animator.StringToHash(name); } }
		public int fullPathHash { get { return Animator.StringToHash(fullName); } }
		public float normalizedTime { get { return len > 0 ? time / len : 0f; } }
		public float length { get { return len; } }
		public bool loop { get { return looped; } }
		public bool IsName(string name) { return name != null && (name == this.name || name == fullName); }
	}

	public struct AnimatorTransitionInfo
	{
		/// <summary>
		/// The hash is always 0 in this stub, whereas Unity's gives the hash of the playing
		/// transition.
		/// </summary>
		public int fullPathHash { get { return 0; } }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip c;
		public AnimationClip clip { get { return c; } }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class RuntimeAnimatorController : Object
	{
		internal ControllerFile m_File;
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public sealed class AnimationEvent
	{
		public string stringParameter { get; set; } = string.Empty;
		public AnimatorStateInfo animatorStateInfo { get; set; }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		class State { public string name, full; public float start, offset; public AnimationClip clip; }

		/// <summary>The state that a controller's layer plays: seconds since it was entered, and up to which time its events have been sent.</summary>
		sealed class Playing
		{
			public ControllerFile.State data;
			public string name;
			public AnimationClip clip;
			public float time, sent = -1f;
		}

		/// <summary>What a controller's Animator holds as it plays; Instantiate's copy starts without it, in its default state, as in Unity.</summary>
		sealed class Run
		{
			public Playing cur;
			public Dictionary<string, StateMachineBehaviour[]> behaviours;
		}

		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static readonly List<WeakReference<Animator>> s_All = new List<WeakReference<Animator>>();
		static Coroutine s_Ticker;
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorControllerParameter> declared = new Dictionary<int, AnimatorControllerParameter>();
		readonly Dictionary<int, State> layers = new Dictionary<int, State>();
		readonly HashSet<int> played = new HashSet<int>();
		readonly Dictionary<int, float> idle = new Dictionary<int, float>();
		RuntimeAnimatorController controller;
		Run run;

		public Animator()
		{
			lock (s_All) s_All.Add(new WeakReference<Animator>(this));
			Tick();
		}

		public float speed { get; set; } = 1f;
		/// <summary>
		/// True here whenever the Animator is enabled on an object active in the hierarchy, while
		/// Unity's reports whether the Animator has been bound to its controller.
		/// </summary>
		public bool isInitialized { get { return enabled && gameObject.activeInHierarchy; } }
		public RuntimeAnimatorController runtimeAnimatorController
		{
			// With no controller set, the getter creates and keeps an empty one, unlike Unity,
			// which returns null.
			get { return controller ?? (controller = new RuntimeAnimatorController()); }
			set { controller = value; run = null; values.Clear(); Tick(); }
		}
		ControllerFile File { get { return controller?.m_File; } }
		public AnimatorControllerParameter[] parameters { get { return File != null ? File.parameters.Select(p => new AnimatorControllerParameter { name = p.name }).ToArray() : declared.Values.ToArray(); } }
		public int parameterCount { get { return File != null ? File.parameters.Count : declared.Count; } }

		/// <summary>
		/// Besides hashing, each name is recorded in a static table so that Play(int) and Set can
		/// map a hash back to its name, which Unity's StringToHash does not do.
		/// </summary>
		public static int StringToHash(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			int r = (int)h;
			lock (names) names[r] = name;
			return r;
		}

		static string LayerName(int layer) { return layer <= 0 ? "Base Layer" : "Layer " + layer; }
		/// <summary>
		/// Only "Base Layer" and "Layer N" are recognised, whereas Unity looks the name up among
		/// the controller's layers.
		/// </summary>
		public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : layerName.StartsWith("Layer ") && int.TryParse(layerName.Substring(6), out int i) ? i : -1; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName.Contains(".") ? stateName : LayerName(layer) + "." + stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			string full;
			lock (names) names.TryGetValue(stateNameHash, out full);
			if (full == null) full = LayerName(layer) + ".#" + stateNameHash;
			if (!full.Contains(".")) full = LayerName(layer) + "." + full;
			if (layer < 0) layer = GetLayerIndex(full.Substring(0, full.LastIndexOf('.')));
			if (layer < 0) layer = 0;
			string name = full.Substring(full.LastIndexOf('.') + 1);
			// Only layer 0 follows the controller's states here; any other layer just records the
			// state asked for, without transitions, events or behaviours.
			if (File != null && layer == 0)
			{
				if (run == null) run = new Run();
				if (run.cur != null && run.cur.name == name && float.IsNegativeInfinity(normalizedTime)) return;
				Enter(name, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
				return;
			}
			layers.TryGetValue(layer, out State cur);
			if (cur != null && cur.full == full && float.IsNegativeInfinity(normalizedTime)) return;
			var st = new State { name = name, full = full, start = Time.time, clip = Clip(name) };
			if (!float.IsNegativeInfinity(normalizedTime)) st.offset = normalizedTime * st.clip.length;
			layers[layer] = st;
			played.Add(StringToHash(full));
			played.Add(StringToHash(name));
		}

		AnimationClip Clip(string name)
		{
			var clip = runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == (File?.Find(name)?.clip ?? name));
			if (clip == null) { clip = new AnimationClip(); clip.name = name; }
			return clip;
		}

		public bool HasState(int layerIndex, int stateID)
		{
			// Any hash ever passed to Play counts as a state here, even one the controller lacks,
			// whereas Unity checks only the controller's states.
			return played.Contains(stateID) || File != null && layerIndex == 0 && File.states.Any(s => StringToHash(s.name) == stateID || StringToHash("Base Layer." + s.name) == stateID);
		}

		/// <summary>The state that a controller's layer plays; before it first plays, its default state at time 0.</summary>
		Playing Current()
		{
			if (run?.cur != null) return run.cur;
			var d = File.defaultState;
			return d == null ? null : new Playing { data = File.Find(d), name = d, clip = Clip(d) };
		}

		static AnimatorStateInfo Info(Playing p)
		{
			return new AnimatorStateInfo { name = p.name, fullName = "Base Layer." + p.name, len = p.clip.length, time = p.time, looped = p.data != null && p.data.loop };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (File != null && layerIndex == 0 && Current() is Playing p) return Info(p);
			if (!layers.TryGetValue(layerIndex, out State s))
			{
				if (!idle.TryGetValue(layerIndex, out float since)) idle[layerIndex] = since = Time.time;
				return new AnimatorStateInfo { name = string.Empty, fullName = string.Empty, len = 1f, time = (Time.time - since) * speed };
			}
			return new AnimatorStateInfo { name = s.name, fullName = s.full, len = s.clip.length, time = s.offset + (Time.time - s.start) * speed };
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
		/// <summary>
		/// Transitions are never reported as blending here, unlike Unity, where this is true while
		/// a transition plays.
		/// </summary>
		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			if (File != null && layerIndex == 0 && Current() is Playing p) return new[] { new AnimatorClipInfo { c = p.clip } };
			return layers.TryGetValue(layerIndex, out State s) ? new[] { new AnimatorClipInfo { c = s.clip } } : new AnimatorClipInfo[0];
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
		{
			var t = layerIndex == 0 && run?.cur != null ? Next(run.cur) : null;
			return t != null ? new[] { new AnimatorClipInfo { c = Clip(t.to) } } : new AnimatorClipInfo[0];
		}
		public int GetNextAnimatorClipInfoCount(int layerIndex) { return GetNextAnimatorClipInfo(layerIndex).Length; }

		/// <summary>The controller's state machine behaviours, one instance each for this Animator.</summary>
		IEnumerable<StateMachineBehaviour> Behaviours(string state = null)
		{
			if (File == null) return new StateMachineBehaviour[0];
			if (run == null) run = new Run();
			if (run.behaviours == null) run.behaviours = File.states.ToDictionary(s => s.name, ControllerFile.Behaviours);
			if (state == null) return run.behaviours.Values.SelectMany(b => b);
			return run.behaviours.TryGetValue(state, out var bs) ? bs : new StateMachineBehaviour[0];
		}

		public T GetBehaviour<T>() where T : StateMachineBehaviour { return Behaviours().OfType<T>().FirstOrDefault(); }
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return Behaviours().OfType<T>().ToArray(); }

		/// <summary>
		/// Setting a parameter that is not declared adds it here, unlike Unity, which warns that
		/// the parameter does not exist and ignores the call.
		/// </summary>
		void Set(int id, object v)
		{
			values[id] = v;
			if (!declared.ContainsKey(id))
			{
				string n;
				lock (names) names.TryGetValue(id, out n);
				declared[id] = new AnimatorControllerParameter { name = n ?? id.ToString() };
			}
		}

		/// <summary>
		/// Reading a parameter that was never set or declared gives the type's default here,
		/// without the warning that Unity logs.
		/// </summary>
		T Get<T>(int id)
		{
			if (values.TryGetValue(id, out object v)) return v is T t ? t : default(T);
			return File?.parameters.FirstOrDefault(p => StringToHash(p.name) == id)?.value is T d ? d : default(T);
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { Set(id, true); idle.Clear(); }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { Set(id, false); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { Set(id, value); }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { Set(id, value); }

		public void Rebind()
		{
			values.Clear();
			layers.Clear();
			idle.Clear();
			if (run != null) run.cur = null;
		}

		/// <summary>Keeps the one routine of the player loop that steps every controller's Animator at the end of each frame.</summary>
		static void Tick()
		{
			if (s_Ticker != null && !s_Ticker.m_Done && Engine.s_Coroutines.Contains(s_Ticker)) return;
			s_Ticker = new Coroutine();
			s_Ticker.m_Stack.Push(Ticks());
			Engine.s_Coroutines.Add(s_Ticker);
		}

		static IEnumerator Ticks()
		{
			var end = new WaitForEndOfFrame();
			while (true)
			{
				yield return end;
				List<Animator> all;
				lock (s_All)
				{
					s_All.RemoveAll(w => !w.TryGetTarget(out var a) || a.m_Destroyed);
					all = s_All.Select(w => w.TryGetTarget(out var a) ? a : null).Where(a => a != null && a.File != null).ToList();
				}
				foreach (var a in all)
					try { if (!a.m_Destroyed) a.Step(Time.deltaTime * a.speed); }
					catch (Exception e) { Debug.LogException(e); }
			}
		}

		/// <summary>One frame of the controller: the transition whose conditions (and exit time) hold, the time, the events it passes, the behaviours' update. A transition is taken
		/// on the frame after the one that met it, so its state is seen at its end, as in Unity's blend; meanwhile it counts as the next clip.
		/// It plays while it is enabled on an active object (a placeholder, standing for the scene's object that its field names, while its holder is); stopped, it goes back to its default state and parameters, as Unity's does.</summary>
		void Step(float dt)
		{
			var go = gameObject;
			bool playing = enabled && (go.activeInHierarchy || go.m_Placeholder && transform.parent != null && transform.parent.gameObject.activeInHierarchy);
			if (!playing)
			{
				if (run?.cur != null) { run.cur = null; values.Clear(); }
				return;
			}
			if (run == null) run = new Run();
			if (run.cur == null)
			{
				if (File.defaultState == null) return;
				Enter(File.defaultState, 0f);
			}
			var p = run.cur;
			var t = Next(p);
			if (t != null) { Take(t); p = run.cur; }
			p.time += dt * (p.data?.speed ?? 1f);
			Send(p);
			if (run.cur != p || m_Destroyed) return;
			foreach (var b in Behaviours(p.name)) b.OnStateUpdate(this, Info(p), 0);
		}

		ControllerFile.Transition Next(Playing p)
		{
			foreach (var t in File.any)
				if ((t.to != p.name || t.conditions.Any(c => Trigger(c))) && t.conditions.All(Holds)) return t;
			if (p.data == null) return null;
			foreach (var t in p.data.transitions)
				if ((t.exitTime < 0 || (p.clip.length > 0 ? p.time / p.clip.length : 1f) >= t.exitTime) && t.conditions.All(Holds)) return t;
			return null;
		}

		bool Trigger(ControllerFile.Condition c)
		{
			return c.op == "" && (File.parameters.FirstOrDefault(p => p.name == c.param)?.type ?? "Trigger") == "Trigger";
		}

		bool Holds(ControllerFile.Condition c)
		{
			int id = StringToHash(c.param);
			if (c.op == "") return Get<bool>(id);
			if (c.op == "!") return !Get<bool>(id);
			values.TryGetValue(id, out object v);
			if (v == null) v = File.parameters.FirstOrDefault(p => p.name == c.param)?.value;
			float x = v is int i ? i : v is float f ? f : 0f;
			switch (c.op)
			{
				case "==": return x == c.value;
				case "!=": return x != c.value;
				case ">": return x > c.value;
				case "<": return x < c.value;
			}
			throw new InvalidOperationException("condition " + c.param + " " + c.op);
		}

		void Take(ControllerFile.Transition t)
		{
			foreach (var c in t.conditions) if (Trigger(c)) values[StringToHash(c.param)] = false;
			Enter(t.to, 0f);
		}

		void Enter(string name, float normalizedTime)
		{
			var old = run.cur;
			if (old != null) foreach (var b in Behaviours(old.name)) b.OnStateExit(this, Info(old), 0);
			var p = new Playing { data = File.Find(name), name = name, clip = Clip(name) };
			if (normalizedTime > 0) p.time = p.sent = normalizedTime * p.clip.length;
			run.cur = p;
			played.Add(StringToHash(name));
			played.Add(StringToHash("Base Layer." + name));
			foreach (var b in Behaviours(name)) b.OnStateEnter(this, Info(p), 0);
		}

		/// <summary>Sends the events of the state's clip that its time has passed since the last frame (each pass of a looping clip), as Unity does.</summary>
		void Send(Playing p)
		{
			if (p.data == null || p.data.events.Count == 0) { p.sent = p.time; return; }
			float len = p.clip.length;
			int last = p.data.loop && len > 0 ? (int)Math.Floor(p.time / len) : 0;
			for (int k = p.data.loop && len > 0 ? Math.Max(0, (int)Math.Floor(p.sent / len)) : 0; k <= last; k++)
				foreach (var e in p.data.events.OrderBy(e => e.time))
				{
					float at = e.time + k * len;
					if (at <= p.sent || at > p.time) continue;
					p.sent = at;
					Send(e, p);
					if (run.cur != p || m_Destroyed) return;
				}
			p.sent = p.time;
		}

		/// <summary>Calls the event's function on every MonoBehaviour of the Animator's object that has it, with the parameter its method takes; none logs Unity's error.</summary>
		void Send(ControllerFile.Event e, Playing p)
		{
			bool any = false;
			foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
			{
				if (!mb) continue;
				var m = Engine.FindMethod(mb.GetType(), e.function, 1);
				object arg = null;
				if (m != null)
				{
					var pt = m.GetParameters()[0].ParameterType;
					if (pt == typeof(AnimationEvent)) arg = new AnimationEvent { stringParameter = e.data, animatorStateInfo = Info(p) };
					else if (pt == typeof(string)) arg = e.data;
					else if (pt == typeof(float)) arg = e.floatParameter;
					else if (pt == typeof(int)) arg = e.intParameter;
					else if (!typeof(Object).IsAssignableFrom(pt)) m = null;
				}
				if (m == null) m = Engine.FindMethod(mb.GetType(), e.function, 0);
				if (m == null) continue;
				any = true;
				try
				{
					var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
					if (r is IEnumerator co) mb.StartCoroutine(co);
				}
				catch (System.Reflection.TargetInvocationException x) { Debug.LogException(x.InnerException); }
			}
			if (!any) Debug.LogError("AnimationEvent '" + e.function + "' on animation '" + p.clip.name + "' has no receiver! Are you missing a component?");
		}
	}
}
