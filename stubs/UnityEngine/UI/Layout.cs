// Stand-in for Unity's UI layout, scaling, masking and raycasting: layout groups, fitters, CanvasScaler, GraphicRaycaster, masks.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Lays out UI in two passes per axis, horizontal then vertical. Calculate walks children
	/// before parents so each element's min, preferred and flexible sizes are ready, and Set then
	/// walks parents before children, running self controllers such as ContentSizeFitter before
	/// other controllers. A change queues the topmost enclosing layout-group root in
	/// LayoutRebuilder until RebuildDirty drains the queue. Element sizes are merged by the highest
	/// layoutPriority, skipping negative values, and horizontal or vertical groups share leftover
	/// space by flexible weight after moving from min toward preferred size.
	/// </summary>
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }
	public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

	static class LayoutUtility
	{
		static IEnumerable<T> Live<T>(Component c) where T : class
		{
			foreach (var x in c.GetComponents<T>())
				if (!(x is Behaviour b) || b.isActiveAndEnabled) yield return x;
		}

		internal static float Get(RectTransform rect, Func<ILayoutElement, float> property)
		{
			float value = 0f;
			int priority = int.MinValue;
			foreach (var e in Live<ILayoutElement>(rect))
			{
				float v = property(e);
				if (v < 0f) continue;
				if (e.layoutPriority > priority) { priority = e.layoutPriority; value = v; }
				else if (e.layoutPriority == priority && v > value) value = v;
			}
			return value;
		}

		internal static float Min(RectTransform rect, int axis) { return Get(rect, e => axis == 0 ? e.minWidth : e.minHeight); }
		internal static float Preferred(RectTransform rect, int axis) { return Mathf.Max(Min(rect, axis), Get(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight)); }
		internal static float Flexible(RectTransform rect, int axis) { return Get(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight); }
		internal static bool Ignored(RectTransform rect) { foreach (var e in Live<LayoutElement>(rect)) if (e.ignoreLayout) return true; return false; }

		internal static void Calculate(Transform t, bool horizontal)
		{
			if (!t.gameObject.activeInHierarchy) return;
			for (int i = 0; i < t.childCount; i++) Calculate(t.GetChild(i), horizontal);
			foreach (var e in Live<ILayoutElement>(t))
				if (horizontal) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical();
		}

		internal static void Set(Transform t, bool horizontal)
		{
			if (!t.gameObject.activeInHierarchy) return;
			foreach (var c in Live<ILayoutSelfController>(t))
				if (horizontal) c.SetLayoutHorizontal(); else c.SetLayoutVertical();
			foreach (var c in Live<ILayoutController>(t))
				if (!(c is ILayoutSelfController)) { if (horizontal) c.SetLayoutHorizontal(); else c.SetLayoutVertical(); }
			for (int i = 0; i < t.childCount; i++) Set(t.GetChild(i), horizontal);
		}
	}

	public static class LayoutRebuilder
	{
		static readonly List<RectTransform> s_Dirty = new List<RectTransform>();

		internal static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null) return;
			var root = rect;
			for (var p = rect.parent as RectTransform; p != null && p.GetComponent<ILayoutGroup>() != null; p = p.parent as RectTransform) root = p;
			if (root == rect && rect.GetComponent<ILayoutController>() == null) return;
			if (!s_Dirty.Contains(root)) s_Dirty.Add(root);
		}

		/// <summary>
		/// Queued rebuilds run only when a layout group's or fitter's LateUpdate, or
		/// Canvas.ForceUpdateCanvases, calls this, whereas Unity rebuilds layout during its canvas
		/// update.
		/// </summary>
		internal static void RebuildDirty()
		{
			var list = s_Dirty.ToArray();
			s_Dirty.Clear();
			foreach (var rt in list) if (rt != null && rt.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(rt);
		}

		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (layoutRoot == null) return;
			LayoutUtility.Calculate(layoutRoot, true);
			LayoutUtility.Set(layoutRoot, true);
			LayoutUtility.Calculate(layoutRoot, false);
			LayoutUtility.Set(layoutRoot, false);
		}
	}

	public class LayoutElement : UIBehaviour, ILayoutElement
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_MinWidth = -1f, m_MinHeight = -1f, m_PreferredWidth = -1f, m_PreferredHeight = -1f, m_FlexibleWidth = -1f, m_FlexibleHeight = -1f;

		public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
		public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; SetDirty(); } }
		public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; SetDirty(); } }
		public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
		public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
		public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; SetDirty(); } }
		public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; SetDirty(); } }
		public virtual int layoutPriority { get { return 1; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnDisable() { SetDirty(); base.OnDisable(); }
		void SetDirty() { LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
	}

	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		protected readonly List<RectTransform> rectChildren = new List<RectTransform>();
		Vector2 m_TotalMin, m_TotalPreferred, m_TotalFlexible;

		protected RectTransform rectTransform { get { return transform as RectTransform; } }

		public virtual void CalculateLayoutInputHorizontal()
		{
			rectChildren.Clear();
			for (int i = 0; i < transform.childCount; i++)
			{
				var rt = transform.GetChild(i) as RectTransform;
				if (rt != null && rt.gameObject.activeInHierarchy && !LayoutUtility.Ignored(rt)) rectChildren.Add(rt);
			}
		}
		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
		public virtual float minWidth { get { return m_TotalMin.x; } }
		public virtual float preferredWidth { get { return m_TotalPreferred.x; } }
		public virtual float flexibleWidth { get { return m_TotalFlexible.x; } }
		public virtual float minHeight { get { return m_TotalMin.y; } }
		public virtual float preferredHeight { get { return m_TotalPreferred.y; } }
		public virtual float flexibleHeight { get { return m_TotalFlexible.y; } }
		public virtual int layoutPriority { get { return 0; } }

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMin[axis] = totalMin;
			m_TotalPreferred[axis] = totalPreferred;
			m_TotalFlexible[axis] = totalFlexible;
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
		}

		protected void SetDirty() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnDisable() { SetDirty(); base.OnDisable(); }
		protected override void OnRectTransformDimensionsChange() { SetDirty(); }
		void LateUpdate() { LayoutRebuilder.RebuildDirty(); }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] float m_Spacing;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }

		static void Child(RectTransform child, int axis, out float min, out float preferred, out float flexible)
		{
			min = LayoutUtility.Min(child, axis);
			preferred = LayoutUtility.Preferred(child, axis);
			// Flexible is raised to at least 1, so every child shares surplus space as if
			// force-expand were always on; Unity's group exposes this as a setting instead.
			flexible = Mathf.Max(LayoutUtility.Flexible(child, axis), 1f);
		}

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
			bool along = (axis == 1) == isVertical;
			float totalMin = 0f, totalPreferred = 0f, totalFlexible = 0f;
			foreach (var child in rectChildren)
			{
				float min, preferred, flexible;
				Child(child, axis, out min, out preferred, out flexible);
				if (along) { totalMin += min + spacing; totalPreferred += preferred + spacing; totalFlexible += flexible; }
				else { totalMin = Mathf.Max(totalMin, min); totalPreferred = Mathf.Max(totalPreferred, preferred); totalFlexible = Mathf.Max(totalFlexible, flexible); }
			}
			if (along && rectChildren.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
			SetLayoutInputForAxis(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible, axis);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			if ((axis == 1) != isVertical)
			{
				foreach (var child in rectChildren) SetChildAlongAxis(child, axis, 0f, Mathf.Max(size, LayoutUtility.Min(child, axis)));
				return;
			}
			float minTotal = axis == 0 ? minWidth : minHeight, prefTotal = axis == 0 ? preferredWidth : preferredHeight;
			float flexTotal = axis == 0 ? flexibleWidth : flexibleHeight;
			float surplus = size - prefTotal, perFlexible = surplus > 0f && flexTotal > 0f ? surplus / flexTotal : 0f;
			float lerp = prefTotal > minTotal ? Mathf.Clamp01((size - minTotal) / (prefTotal - minTotal)) : 0f;
			float pos = 0f;
			foreach (var child in rectChildren)
			{
				float min, preferred, flexible;
				Child(child, axis, out min, out preferred, out flexible);
				float s = Mathf.Lerp(min, preferred, lerp) + flexible * perFlexible;
				SetChildAlongAxis(child, axis, pos, s);
				pos += s + spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, false); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
		public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f), m_Spacing;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }

		int Columns() { return Mathf.Max(1, Mathf.FloorToInt((rectTransform.rect.size.x + spacing.x + 0.001f) / (cellSize.x + spacing.x))); }

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			int cols = Mathf.CeilToInt(Mathf.Sqrt(rectChildren.Count));
			SetLayoutInputForAxis(cellSize.x, cols * (cellSize.x + spacing.x) - spacing.x, -1f, 0);
		}

		public override void CalculateLayoutInputVertical()
		{
			float h = Mathf.CeilToInt(rectChildren.Count / (float)Columns()) * (cellSize.y + spacing.y) - spacing.y;
			SetLayoutInputForAxis(h, h, -1f, 1);
		}

		public override void SetLayoutHorizontal() { SetCells(0); }
		public override void SetLayoutVertical() { SetCells(1); }

		void SetCells(int axis)
		{
			int cols = Columns();
			for (int i = 0; i < rectChildren.Count; i++)
				SetChildAlongAxis(rectChildren[i], axis, (cellSize[axis] + spacing[axis]) * (axis == 0 ? i % cols : i / cols), cellSize[axis]);
		}
	}

	public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }

		void Fit(int axis)
		{
			var rt = transform as RectTransform;
			var mode = axis == 0 ? horizontalFit : verticalFit;
			if (rt == null || mode == FitMode.Unconstrained) return;
			rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, mode == FitMode.MinSize ? LayoutUtility.Min(rt, axis) : LayoutUtility.Preferred(rt, axis));
		}

		public virtual void SetLayoutHorizontal() { Fit(0); }
		public virtual void SetLayoutVertical() { Fit(1); }
		protected override void OnEnable() { base.OnEnable(); LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
		void LateUpdate() { LayoutRebuilder.RebuildDirty(); }
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }

		/// <summary>
		/// Always scales with screen size against referenceResolution, whereas Unity's CanvasScaler
		/// defaults to constant pixel size and chooses between the two through a scale mode.
		/// </summary>
		protected virtual void Update()
		{
			var canvas = GetComponent<Canvas>();
			if (canvas == null || referenceResolution.x <= 0f || referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0) return;
			float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
			float scale = screenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(w, h) : screenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(w, h)
				: Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
			canvas.scaleFactor = scale;
			var rt = transform as RectTransform;
			if (rt != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
				rt.localScale = new Vector3(scale, scale, scale);
				rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
			}
		}
	}

	public class GraphicRaycaster : BaseRaycaster
	{
		public override Camera eventCamera
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			}
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var canvas = GetComponent<Canvas>();
			var cam = eventCamera;
			var graphics = GetComponentsInChildren<Graphic>();
			for (int i = 0; i < graphics.Length; i++)
			{
				var g = graphics[i];
				if (!g.raycastTarget || g.rectTransform == null || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam) || !g.Raycast(eventData.position, cam)) continue;
				// The depth is the graphic's index in GetComponentsInChildren and the results are
				// left unsorted, whereas Unity uses the canvas render depth and sorts hits by it.
				resultAppendList.Add(new RaycastResult
				{
					gameObject = g.gameObject, module = this, depth = i,
					distance = cam != null ? Vector3.Distance(cam.transform.position, g.transform.position) : 0f,
					sortingLayer = canvas != null ? canvas.sortingLayerID : 0, sortingOrder = canvas != null ? canvas.sortingOrder : 0
				});
			}
		}
	}

	public class Mask : UIBehaviour, ICanvasRaycastFilter
	{
		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, sp, eventCamera); }
	}

	public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
	{
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
	}
}
