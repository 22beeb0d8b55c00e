// Stand-in for Unity's UI mesh building: UIVertex, VertexHelper, mesh modifiers and Outline.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector4 uv0;
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		readonly List<UIVertex> m_Verts = new List<UIVertex>();
		readonly List<int> m_Indices = new List<int>();

		public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
		public void AddVert(UIVertex v) { m_Verts.Add(v); }
		public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

		internal void AddRect(float x0, float y0, float x1, float y1, Color32 c)
		{
			int start = m_Verts.Count;
			AddVert(new UIVertex { position = new Vector3(x0, y0, 0f), color = c, uv0 = new Vector4(0f, 0f, 0f, 0f) });
			AddVert(new UIVertex { position = new Vector3(x0, y1, 0f), color = c, uv0 = new Vector4(0f, 1f, 0f, 0f) });
			AddVert(new UIVertex { position = new Vector3(x1, y1, 0f), color = c, uv0 = new Vector4(1f, 1f, 0f, 0f) });
			AddVert(new UIVertex { position = new Vector3(x1, y0, 0f), color = c, uv0 = new Vector4(1f, 0f, 0f, 0f) });
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			int start = m_Verts.Count;
			m_Verts.AddRange(verts);
			for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i);
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (var i in m_Indices) stream.Add(m_Verts[i]);
		}
	}

	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public class Shadow : UIBehaviour, IMeshModifier
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);

		/// <summary>
		/// Empty here; in Unity the Mesh overload fills a VertexHelper from the mesh, runs the
		/// VertexHelper overload and writes the result back.
		/// </summary>
		public void ModifyMesh(Mesh mesh) { }

		public virtual void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive()) return;
			Copy(vh, new Vector3(effectDistance.x, effectDistance.y, 0f));
		}

		/// <summary>Puts a copy of the mesh in the effect's colour under it at each offset.</summary>
		protected void Copy(VertexHelper vh, params Vector3[] offsets)
		{
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			Color32 c = effectColor;
			var result = new List<UIVertex>(verts.Count * (offsets.Length + 1));
			foreach (var o in offsets)
				foreach (var v in verts)
				{
					var s = v;
					s.position += o;
					// Always scales the effect alpha by the vertex alpha (effect 128 on vertex 128
					// gives 64); Unity does so only while useGraphicAlpha, on by default, is set.
					s.color = new Color32(c.r, c.g, c.b, (byte)(c.a * v.color.a / 255));
					result.Add(s);
				}
			result.AddRange(verts);
			vh.Clear();
			vh.AddUIVertexTriangleStream(result);
		}
	}

	public class Outline : Shadow
	{
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive()) return;
			float x = effectDistance.x, y = effectDistance.y;
			Copy(vh, new Vector3(x, y, 0f), new Vector3(x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(-x, -y, 0f));
		}
	}
}
