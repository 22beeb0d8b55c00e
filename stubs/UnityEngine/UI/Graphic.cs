// Stand-in for Unity's UI graphics: Graphic, MaskableGraphic, Image, RawImage, Text and their mesh building.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	/// <summary>
	/// Imitates UGUI graphics by rebuilding a mesh as soon as it is marked dirty. Graphic draws one
	/// quad over its rect, and Image and RawImage size themselves from a sprite or texture. Text
	/// strips rich-text tags, splits the text into lines and lays one quad per visible character
	/// using estimated widths. Raycast hits respect enabled CanvasGroups and ICanvasRaycastFilter
	/// parents.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] protected Material m_Material;
		readonly VertexHelper m_Vh = new VertexHelper();
		UnityAction m_OnDirtyVertsCallback;

		protected bool useLegacyMeshGeneration { get; set; }
		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

		protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
		protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); }
		public virtual void SetLayoutDirty() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
		/// <summary>
		/// When active, this rebuilds the mesh and runs the mesh modifiers right away, whereas
		/// Unity only queues the graphic for the next canvas rebuild.
		/// </summary>
		public virtual void SetVerticesDirty()
		{
			if (IsActive())
			{
				OnPopulateMesh(m_Vh);
				foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(m_Vh);
			}
			if (m_OnDirtyVertsCallback != null) m_OnDirtyVertsCallback();
		}

		public void RegisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertsCallback += action; }

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			var r = rectTransform != null ? rectTransform.rect : new Rect();
			vh.Clear();
			vh.AddRect(r.xMin, r.yMin, r.xMax, r.yMax, color);
		}

		public virtual void SetNativeSize() { }

		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			if (!isActiveAndEnabled || !CanvasGroup.Allows(gameObject, true)) return false;
			foreach (var f in GetComponentsInParent<ICanvasRaycastFilter>())
				if (!f.IsRaycastLocationValid(sp, eventCamera)) return false;
			return true;
		}

		/// <summary>
		/// Sets the color at once and ignores duration and ignoreTimeScale, whereas Unity tweens
		/// the CanvasRenderer color over the duration.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, canvasRenderer.GetAlpha()));
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;
		Sprite m_OverrideSprite;

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		internal Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		public override void SetNativeSize()
		{
			var s = overrideSprite;
			if (s == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth { get { var s = overrideSprite; return s != null ? s.rect.width : 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { var s = overrideSprite; return s != null ? s.rect.height : 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public override void SetNativeSize()
		{
			if (m_Texture == null || rectTransform == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
		}
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_Text = "";
		[SerializeField] int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set { value = value ?? ""; if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } }
		}
		public int fontSize { get { return m_FontSize; } set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool alignByGeometry { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }

		internal static float CharWidth(char c, float size) { return c < 0x2000 || (c >= 0xff61 && c <= 0xff9f) ? size * 0.5f : size; }

		internal static string[] Lines(string s, bool rich)
		{
			if (rich && s.IndexOf('<') >= 0) s = System.Text.RegularExpressions.Regex.Replace(s, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "");
			return s.Split('\n');
		}

		internal static float Width(string s, bool rich, float size)
		{
			float max = 0f;
			foreach (var line in Lines(s, rich))
			{
				float w = 0f;
				foreach (var c in line) w += CharWidth(c, size);
				max = Mathf.Max(max, w);
			}
			return max;
		}

		internal static void Quads(VertexHelper vh, Rect r, string s, bool rich, float size, Color color)
		{
			vh.Clear();
			float y = r.yMax;
			foreach (var line in Lines(s, rich))
			{
				float x = r.xMin;
				foreach (var c in line)
				{
					float w = CharWidth(c, size);
					if (!char.IsWhiteSpace(c)) vh.AddRect(x, y - size, x + w, y, color);
					x += w;
				}
				y -= size;
			}
		}

		public virtual float preferredWidth { get { return Width(m_Text, supportRichText, m_FontSize); } }
		public virtual float preferredHeight { get { return Lines(m_Text, supportRichText).Length * m_FontSize; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Quads(vh, rectTransform != null ? rectTransform.rect : new Rect(), m_Text, supportRichText, m_FontSize, color);
		}
	}
}
