/*
 * Draws a closed band around a radar outline as a UI mesh. Each value is a radius at evenly spaced
 * angles, starting straight up and running clockwise. OnPopulateMesh places an outer and an inner
 * vertex 2 units either side of that radius and joins each pair of neighbouring spokes with two
 * triangles.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadarChartMesh : Graphic
{
    private void reset(float[] vs)
    {
        if (vs == null)
        {
            return;
        }
        this.m_vol = (float[])vs.Clone();
    }

    protected override void Start()
    {
        base.Start();
    }

    public void ReSet(float[] vs)
    {
        // A null array keeps the previous values. The linked object is deactivated and then
        // reactivated, which runs its disable and enable handlers.
        this.reset(vs);
        if (this.m_obj != null)
        {
            this.m_obj.SetActive(false);
            this.m_obj.SetActive(true);
        }
    }

    public void Awake()
    {
        this.m_col = new Color32(byte.MaxValue, 0, 0, byte.MaxValue);
        this.m_obj = GameObject.Find("Genre/GameObject");
        // Without values set beforehand, the chart starts with eight spokes at 100 in opaque red.
        if (this.m_vol == null)
        {
            float[] array = new float[8];
            int i = 0;
            int num = array.Length;
            while (i < num)
            {
                array[i] = 100f;
                i++;
            }
            this.reset(array);
        }
        base.Awake();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        Vector3 position = new Vector3();
        vh.Clear();
        UIVertex vertex = default(UIVertex);
        for (int i = 0; i < this.m_vol.Length; i++)
        {
            float angle = i * 2f * Mathf.PI / this.m_vol.Length;
            float bandWidth = 4f;
            // With eight values the angle step is 45 degrees, so a value of 100 at i = 2 gives an
            // outer vertex at (102, 0) and an inner one at (98, 0).
            float radius = this.m_vol[i] + bandWidth / 2f;
            position.x = Mathf.Sin(angle) * radius;
            position.y = Mathf.Cos(angle) * radius;
            vertex.position = position;
            vertex.color = this.m_col;
            vh.AddVert(vertex);
            radius -= bandWidth;
            position.x = Mathf.Sin(angle) * radius;
            position.y = Mathf.Cos(angle) * radius;
            vertex.position = position;
            vertex.color = this.m_col;
            vh.AddVert(vertex);
        }
        int num4 = this.m_vol.Length * 2;
        for (int j = 0; j < this.m_vol.Length; j++)
        {
            int num5 = j * 2;
            // Vertex 2j is the outer one and 2j+1 the inner one. The modulo closes the ring: with
            // eight values, j = 7 makes the triangles (14, 15, 0) and (15, 1, 0).
            vh.AddTriangle(num5, num5 + 1, (num5 + 2) % num4);
            vh.AddTriangle(num5 + 1, (num5 + 3) % num4, (num5 + 2) % num4);
        }
    }

    private Color32 m_col;

    private float[] m_vol;

    private GameObject m_obj;

    private int m_num;
}
