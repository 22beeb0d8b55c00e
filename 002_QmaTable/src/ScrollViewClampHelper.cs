/*
 * Keeps a ScrollRect's normalized position inside a per-axis range, in edit mode as well. Start
 * sets the movement type from the serialized field, and Update clamps normalizedPosition every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(ScrollRect))]
public class ScrollViewClampHelper : MonoBehaviour
{
    private ScrollRect m_scrollView = null;

    public ScrollRect ScrollView
    {
        get
        {
            if (null == m_scrollView)
            {
                m_scrollView = GetComponent<ScrollRect>();
            }
            return m_scrollView;
        }
    }
    [SerializeField] private ScrollRect.MovementType m_overrideMovementType = ScrollRect.MovementType.Elastic;
    [SerializeField] Vector2 m_clampMin = new Vector2(0, 0);
    [SerializeField] Vector2 m_clampMax = new Vector2(1, 1);

    void Start()
    {
        ScrollView.movementType = m_overrideMovementType;
    }

    void Update()
    {
        // With the default range (0,0) to (1,1), any overscroll past either end is pulled back to
        // that end each frame.
        ScrollView.normalizedPosition = new Vector2(Mathf.Clamp(ScrollView.normalizedPosition.x, m_clampMin.x, m_clampMax.x), Mathf.Clamp(ScrollView.normalizedPosition.y, m_clampMin.y, m_clampMax.y));
    }
}
