// Stand-in for Unity's UnityEvent/UnityAction delegates and events.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> m_Calls = new List<Delegate>();
		public void RemoveAllListeners() => m_Calls.Clear();
		protected void AddCall(Delegate d) { if (d != null) m_Calls.Add(d); }
		/// <summary>
		/// Removes only the last matching listener; Unity's RemoveListener removes every listener
		/// matching the same target and method.
		/// </summary>
		protected void RemoveCall(Delegate d) { int i = m_Calls.LastIndexOf(d); if (i >= 0) m_Calls.RemoveAt(i); }
		protected IEnumerable<T> Calls<T>() where T : Delegate { foreach (var d in m_Calls.ToArray()) yield return (T)d; }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddCall(call);
		public void RemoveListener(UnityAction call) => RemoveCall(call);
		public void Invoke() { foreach (var c in Calls<UnityAction>()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
		public void Invoke(T0 a0) { foreach (var c in Calls<UnityAction<T0>>()) c(a0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
		public void Invoke(T0 a0, T1 a1) { foreach (var c in Calls<UnityAction<T0, T1>>()) c(a0, a1); }
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
		public void Invoke(T0 a0, T1 a1, T2 a2) { foreach (var c in Calls<UnityAction<T0, T1, T2>>()) c(a0, a1, a2); }
	}
}
