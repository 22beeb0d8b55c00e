/*
 * Shows eight values on a radar chart by setting each named joint transform's local x to minus its
 * value. SetData stores a clamped copy of the values. Positions are applied only after Start sets
 * m_bInit, so data given earlier takes effect at Start.
 */
using UnityEngine;

public class RadarChart : MonoBehaviour
{
    private void Start()
    {
        if (this.m_data == null)
        {
            this.SetData(null);
        }
        this.m_bInit = true;
        this.update();
    }

    private void Update()
    {
    }

    public void SetData(float[] data = null)
    {
        if (data == null)
        {
            data = new float[this.point.Length];
        }
        // The caller's array is copied and its negatives are clamped to 0. A null array becomes
        // all zeros, sized to the point list.
        this.m_data = (data.Clone() as float[]);
        for (int i = 0; i < this.m_data.Length; i++)
        {
            if (this.m_data[i] < 0f)
            {
                this.m_data[i] = 0f;
            }
        }
        this.update();
    }

    private void update()
    {
        if (!this.m_bInit)
        {
            return;
        }
        Transform transform = base.transform.Find("ChartRoot/radarChart/radarChart_joint");
        for (int i = 0; i < this.point.Length; i++)
        {
            Transform transform2 = transform.Find(this.point[i]);
            Vector3 localPosition = transform2.localPosition;
            // Index i maps to point[i]: a value of 35 at index 2 puts point07/point07_2 at local x
            // -35. data needs at least as many entries as point.
            localPosition.x = -this.m_data[i];
            transform2.localPosition = localPosition;
        }
    }

    public const float FULL_VALUE = 100f;

    private float[] m_data;

    private bool m_bInit;

    private readonly string[] point = new string[]
    {
        "point01/point01_2",
        "point08/point08_2",
        "point07/point07_2",
        "point06/point06_2",
        "point05/point05_2",
        "point04/point04_2",
        "point03/point03_2",
        "point02/point02_2"
    };
}
