// Stand-in for the TextMesh Pro package: TMP_Text and its UI and world-space components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// Approximates TextMesh Pro text with the UGUI Text stub's line splitting, width estimate and
	/// one quad per character, so sizes follow the font size rather than real glyph metrics.
	/// </summary>
	[Serializable]
	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;
		public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
	}

	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			set { value = value ?? ""; if (m_text != value) { m_text = value; SetVerticesDirty(); SetLayoutDirty(); } }
		}
		public bool richText { get; set; } = true;
		public bool enableVertexGradient { get; set; }
		public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);

		public void SetText(string sourceText) { text = sourceText; }

		public virtual float preferredWidth { get { return Text.Width(m_text, richText, m_fontSize); } }
		public virtual float preferredHeight { get { return Text.Lines(m_text, richText).Length * m_fontSize; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Text.Quads(vh, rectTransform != null ? rectTransform.rect : new Rect(), m_text, richText, m_fontSize, color);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
