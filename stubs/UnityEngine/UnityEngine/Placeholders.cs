// Stand-in for scene/prefab data: blank placeholders for a component's serialized Object fields, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	static class Placeholders
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

		internal static IEnumerable<FieldInfo> SerializedFields(Type t)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields)) if (IsSerialized(f)) yield return f;
		}

		internal static void Fill(Component c, int depth)
		{
			if (c is Transform) return;
			Fill(c, c, depth);
		}

		static void Fill(object holder, Component c, int depth)
		{
			if (depth >= 3) return;
			foreach (var f in SerializedFields(holder.GetType()))
			{
				var ft = f.FieldType;
				var cur = f.GetValue(holder);
				if (cur != null && ft.IsClass && ft.IsSerializable && ft.Assembly != s_Engine && !typeof(Object).IsAssignableFrom(ft) && !typeof(IEnumerable).IsAssignableFrom(ft))
				{
					Fill(cur, c, depth + 1);
					continue;
				}
				if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(ft) && !typeof(Object).IsAssignableFrom(ft) && cur == null && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					f.SetValue(holder, Activator.CreateInstance(ft));
					continue;
				}
				// Unlike a Unity player, where a serialized Object field that the scene leaves
				// unassigned stays null, this stub gives each such non-abstract field a live
				// object. That object is a new inactive placeholder GameObject named after the
				// field and parented under the component's own object, or a component of the
				// field's type added to that object, or, for other Object types, a blank instance
				// from Blank.
				if (!typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || !Object.IsNull((Object)cur)) continue;
				object v = null;
				if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
				{
					var go = new GameObject(f.Name, (SceneManagement.SceneData)null);
					go.m_Active = false;
					go.m_Placeholder = true;
					go.m_Transform.SetParent(c.transform, false);
					v = ft == typeof(GameObject) ? go : (object)Engine.AddComponent(go, ft, depth + 1);
				}
				else v = Blank(ft, f.Name);
				try { f.SetValue(holder, v); } catch (ArgumentException) { }
			}
		}

		internal static Object Blank(Type t, string name)
		{
			if (t.IsAbstract) return null;
			Object o;
			if (typeof(ScriptableObject).IsAssignableFrom(t)) o = Engine.NewScriptableObject(t, null);
			else
			{
				try { o = (Object)Activator.CreateInstance(t, true); }
				catch (MissingMethodException) { o = (Object)FormatterServices.GetUninitializedObject(t); }
			}
			o.name = name ?? "";
			return o;
		}
	}

	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>(), 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject) { Engine.Call(copy, "Awake"); Engine.Call(copy, "OnEnable"); }
				return copy;
			}
			var map = new Dictionary<object, object>();
			var root = CopyTree(src, map);
			if (src.m_Placeholder) root.m_Active = true;
			foreach (var kv in map.ToArray())
				if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map, 0);
			root.name = src.name + "(Clone)";
			var t = root.m_Transform;
			if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
			else { root.m_Scene = SceneManagement.SceneData.Active; root.m_Scene.m_Roots.Add(root); }
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			else if (worldStays && parent != null) { t.position = src.m_Transform.position; t.rotation = src.m_Transform.rotation; }
			if (root.activeInHierarchy) Engine.Activate(root);
			return map.TryGetValue(original, out var r) ? (Object)r : root;
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, (SceneManagement.SceneData)null) { m_Active = src.m_Active, tag = src.tag, layer = src.layer };
			map[src] = go;
			var st = src.m_Transform; var dt = go.m_Transform;
			map[st] = dt;
			dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
			if (st is RectTransform sr && dt is RectTransform dr)
			{ dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta; }
			foreach (var c in src.m_Components)
			{
				if (c is Transform || Object.IsNull(c)) continue;
				var nc = Engine.CreateComponent(go, c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				go.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (var ch in st.m_Children)
			{
				var cg = CopyTree(ch.gameObject, map);
				cg.m_Transform.m_Parent = dt; dt.m_Children.Add(cg.m_Transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsStatic || f.IsLiteral || !(engine || Placeholders.IsSerialized(f))) continue;
					if (CloneValue(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
				}
			}
		}

		static bool CloneValue(object v, Type ft, Dictionary<object, object> map, int depth, out object r)
		{
			r = v;
			if (v == null || ft.IsPrimitive || ft.IsEnum || v is string) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
			if (typeof(Delegate).IsAssignableFrom(ft) || depth > 8) return false;
			var vt = v.GetType();
			if (vt.IsArray)
			{
				var a = (Array)v; var et = vt.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) { if (!CloneValue(a.GetValue(i), et, map, depth + 1, out var e)) return false; na.SetValue(e, i); }
				r = na; return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = vt.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (var x in (IList)v) { if (!CloneValue(x, et, map, depth + 1, out var e)) return false; nl.Add(e); }
				r = nl; return true;
			}
			if (vt.IsValueType) return true;
			if (!vt.IsSerializable || typeof(IDictionary).IsAssignableFrom(vt)) return false;
			object n;
			try { n = Activator.CreateInstance(vt, true); } catch (MissingMethodException) { n = FormatterServices.GetUninitializedObject(vt); }
			CopyFields(v, n, map, depth + 1);
			r = n; return true;
		}
	}
}
