// Stand-in for Unity's animation module: the Animator keeps its parameters and the state the code asks it to play; nothing is animated.
using System;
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
		public int shortNameHash { get { return Animator.StringToHash(name); } }
		public int fullPathHash { get { return Animator.StringToHash(fullName); } }
		public float normalizedTime { get { return len > 0 ? time / len : 0f; } }
		public float length { get { return len; } }
		public bool loop { get { return false; } }
		public bool IsName(string name) { return name != null && (name == this.name || name == fullName); }
	}

	public struct AnimatorTransitionInfo
	{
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

		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorControllerParameter> declared = new Dictionary<int, AnimatorControllerParameter>();
		readonly Dictionary<int, State> layers = new Dictionary<int, State>();
		readonly HashSet<int> played = new HashSet<int>();
		readonly Dictionary<int, float> idle = new Dictionary<int, float>();
		RuntimeAnimatorController controller;

		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return enabled && gameObject.activeInHierarchy; } }
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller ?? (controller = new RuntimeAnimatorController()); }
			set { controller = value; }
		}
		public AnimatorControllerParameter[] parameters { get { return declared.Values.ToArray(); } }
		public int parameterCount { get { return declared.Count; } }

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
			layers.TryGetValue(layer, out State cur);
			if (cur != null && cur.full == full && float.IsNegativeInfinity(normalizedTime)) return;
			string name = full.Substring(full.LastIndexOf('.') + 1);
			var st = new State { name = name, full = full, start = Time.time };
			st.clip = runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == name);
			if (st.clip == null) { st.clip = new AnimationClip(); st.clip.name = name; }
			if (!float.IsNegativeInfinity(normalizedTime)) st.offset = normalizedTime * st.clip.length;
			layers[layer] = st;
			played.Add(StringToHash(full));
			played.Add(StringToHash(name));
		}

		public bool HasState(int layerIndex, int stateID) { return played.Contains(stateID); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!layers.TryGetValue(layerIndex, out State s))
			{
				if (!idle.TryGetValue(layerIndex, out float since)) idle[layerIndex] = since = Time.time;
				return new AnimatorStateInfo { name = string.Empty, fullName = string.Empty, len = 1f, time = (Time.time - since) * speed };
			}
			return new AnimatorStateInfo { name = s.name, fullName = s.full, len = s.clip.length, time = s.offset + (Time.time - s.start) * speed };
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return layers.TryGetValue(layerIndex, out State s) ? new[] { new AnimatorClipInfo { c = s.clip } } : new AnimatorClipInfo[0];
		}

		public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
		public int GetNextAnimatorClipInfoCount(int layerIndex) { return 0; }

		public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return new T[0]; }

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

		T Get<T>(int id) { return values.TryGetValue(id, out object v) && v is T t ? t : default(T); }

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
		}

		public void Update(float deltaTime)
		{
			foreach (var s in layers.Values) s.offset += deltaTime * speed;
		}
	}
}
