// Stand-in for Unity's Transform and RectTransform: a real hierarchy with local/world TRS.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount => m_Children.Count;
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}
		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}
		public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p) { var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position); return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z)); }
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
		public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
		public void Rotate(Vector3 euler, Space relativeTo)
		{
			var q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis); else rotation = Quaternion.AngleAxis(angle, axis) * rotation; }
		public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent && (p != null || gameObject.m_Scene != null)) return;
			for (var t = p; t != null; t = t.m_Parent) if (t == this) { Debug.LogError("Cannot make a transform its own child"); return; }
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			var go = gameObject;
			bool was = go.activeInHierarchy;
			var scene = root.gameObject.m_Scene;
			if (m_Parent != null) m_Parent.m_Children.Remove(this); else go.m_Scene?.m_Roots.Remove(go);
			m_Parent = p;
			go.m_Scene = null;
			if (p != null) p.m_Children.Add(this); else { go.m_Scene = scene ?? SceneManagement.SceneData.Active; go.m_Scene.m_Roots.Add(go); }
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
			}
			bool now = go.activeInHierarchy;
			if (!was && now) Engine.Activate(go); else if (was && !now) Engine.Deactivate(go);
		}
		public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }

		public Transform GetChild(int index) => m_Children[index];
		public int GetChildCount() => m_Children.Count;
		public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : gameObject.m_Scene?.m_Roots.IndexOf(gameObject) ?? 0;
		public void SetSiblingIndex(int index)
		{
			// On a root transform this stub changes nothing, whereas Unity reorders the object
			// among its scene's root objects.
			if (m_Parent == null) return;
			var l = m_Parent.m_Children; l.Remove(this);
			l.Insert(Mathf.Clamp(index, 0, l.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (var c in t.m_Children) if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// Unity measures anchoredPosition from the anchors' reference point in the parent's rect,
		/// but this stub reads and writes localPosition directly. The two agree only where that
		/// reference point sits at the parent's pivot, as with the default centred anchors under a
		/// centred parent pivot.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
		Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;
		public Rect rect
		{
			get
			{
				var s = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis; var sd = sizeDelta;
			sd[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = sd;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float a = end ? 1f : 0f;
			var amin = anchorMin; amin[i] = a; anchorMin = amin;
			var amax = anchorMax; amax[i] = a; anchorMax = amax;
			var sd = sizeDelta; sd[i] = size; sizeDelta = sd;
			// In Unity this value is an offset from the anchors set just above. Here
			// anchoredPosition is localPosition, so the object is placed from its parent's pivot
			// instead of the chosen edge. For example, Left, inset 10, size 100 and pivot 0.5 give
			// x = 60 from the parent's pivot, not 60 from its left edge.
			var ap = anchoredPosition; ap[i] = end ? -inset - size * (1f - pivot[i]) : inset + size * pivot[i]; anchoredPosition = ap;
		}
		public void GetWorldCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}
}
