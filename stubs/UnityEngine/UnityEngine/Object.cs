// Stand-in for UnityEngine.Object: identity, destroyed-is-null, Instantiate/Destroy/Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		/// <summary>
		/// IDs count up from 1 in creation order, whereas Unity gives objects created at runtime
		/// negative IDs.
		/// </summary>
		int m_Id = Interlocked.Increment(ref s_NextId);
		string m_Name = "";
		internal bool m_Destroyed;
		internal bool m_DestroyQueued;

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string v) => m_Name = v ?? "";
		public int GetInstanceID() => m_Id;
		public override int GetHashCode() => m_Id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

		internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj) || obj.m_DestroyQueued) return;
			if (t <= 0f) obj.m_DestroyQueued = true;
			Engine.QueueDestroy(obj, Time.s_Time + Math.Max(0f, t));
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DestroyObject(Object obj) => Destroy(obj);
		public static void DestroyObject(Object obj, float t) => Destroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go)) return;
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneData.DontDestroy);
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, false).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) => Engine.NewScriptableObject(type, null);
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}
}
