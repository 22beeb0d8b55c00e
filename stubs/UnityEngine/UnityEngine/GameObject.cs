// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Builds game objects that each hold a component list with the transform first, and routes
	/// adding, activation, messaging, searching and coroutines through Engine. SetActive compares
	/// activeInHierarchy before and after the flag changes, and calls Engine.Activate or Deactivate
	/// only when that value flips. Component's constructor takes its owner from the thread-static
	/// s_Owner and clears it, so the owner must be set just before each component is built.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_Active = true, m_Asset, m_Placeholder;
		internal SceneData m_Scene;

		public GameObject() : this(null) { }
		public GameObject(string name) : this(name, SceneData.Active) { }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GameObject(string name, params Type[] components) : this(name)
		{
			bool fill = Fills(Assembly.GetCallingAssembly());
			foreach (var t in components) Engine.AddComponent(this, t, 0, fill);
		}
		internal GameObject(string name, SceneData scene)
		{
			this.name = name ?? "New Game Object";
			// Every new object gets a RectTransform here, where Unity gives a plain Transform, so
			// a check for RectTransform finds one on every object.
			m_Transform = (Transform)Engine.CreateComponent(this, typeof(RectTransform));
			m_Components.Add(m_Transform);
			m_Scene = scene;
			scene?.m_Roots.Add(this);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_Active;
		public bool activeInHierarchy => m_Active && !m_Destroyed && (m_Transform.m_Parent == null ? !m_Asset : m_Transform.m_Parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Scene scene => new Scene(m_Transform.root.gameObject.m_Scene);

		public void SetActive(bool value)
		{
			if (m_Active == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_Active = value;
			bool now = activeInHierarchy;
			if (!was && now) Engine.Activate(this);
			else if (was && !now) Engine.Deactivate(this);
		}

		internal void MoveToScene(SceneData s)
		{
			if (m_Transform.m_Parent != null) return;
			m_Scene?.m_Roots.Remove(this);
			m_Scene = s;
			s?.m_Roots.Add(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T), 0, Fills(Assembly.GetCallingAssembly()));
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType, 0, Fills(Assembly.GetCallingAssembly()));
		/// <summary>A component that the game's code adds keeps null fields, as in Unity; one added by the host or a test stands for scene content and gets placeholders.</summary>
		static bool Fills(Assembly caller) => caller.GetName().Name != "Assembly-CSharp";

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !IsNull(c) && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => m_Components.Where(c => !IsNull(c) && type.IsInstanceOfType(c)).ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => Engine.InChildren(this, type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Engine.InChildren(this, type, includeInactive).ToArray();
		public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
		public Component GetComponentInParent(Type type, bool includeInactive = false) => Engine.InParent(this, type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => Engine.InParent(this, typeof(T), includeInactive).Cast<T>().ToArray();

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (var c in m_Components.ToArray())
				if (c is MonoBehaviour mb && !IsNull(mb)) any |= Engine.Message(mb, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) => Engine.FindGameObject(name);
		/// <summary>
		/// Any tag string is accepted and matched as it stands. Unity throws for a tag that is not
		/// defined in the project, while here such a tag only matches objects whose tag equals it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllGameObjects(false).Where(g => g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		[ThreadStatic] internal static GameObject s_Owner;
		internal GameObject m_GameObject;
		public Component() { m_GameObject = s_Owner; s_Owner = null; }
		internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
		internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetName(v); }

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public bool CompareTag(string t) => m_GameObject.tag == t;
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_OnEnabled, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var r = Engine.Invoke(this, methodName, value) as IEnumerator;
			return r == null ? null : Engine.StartCoroutine(this, r, methodName);
		}
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_Root == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.m_Method == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

	}
}
