/*
 * Lets a ScrollRect nested inside another hand drags along its parent's axis up to the parent.
 * Start caches every drag-handler component on m_parent, which Reset fills in with the nearest
 * ancestor ScrollRect. OnInitializePotentialDrag clears m_bParentMove, OnBeginDrag sets it from
 * the drag angle, and OnDrag and OnEndDrag forward only while it is set. When
 * m_childMoveWithParent is false, the child's own ScrollRect is disabled during a forwarded drag
 * and re-enabled at drag end or the next potential drag.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;
using static ObjNullChecker;

/// <summary>
/// スクロールレクトを入れ子にし、それぞれの方向だけをスクロールレクトにする
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectNestedEx : MonoBehaviour,
    IInitializePotentialDragHandler, IBeginDragHandler,
    IEndDragHandler, IDragHandler
{
    private UnityEngine.UI.ScrollRect m_self = null;

    [SerializeField, NotNull] private ScrollRect m_parent;  // 親のスクロールビュー

    private UnityEngine.UI.ScrollRect self
    {
        get
        {
            if (null == m_self)
            {
                m_self = GetComponent<ScrollRect>();
            }
            return m_self;
        }
    }

    private bool m_bParentMove = false;

    /// <summary>
    /// These stay null when m_parent is unset at Start, so every forwarding method returns early.
    /// </summary>
    private IInitializePotentialDragHandler[] m_initializePotentialDragHandler;
    private IBeginDragHandler[] m_beginDragHandler;
    private IDragHandler[]     m_dragHandler;
    private IEndDragHandler[]  m_endDragHandler;

    /// <summary>
    /// Half-width in degrees of the horizontal cone; the vertical test uses 90 minus this value.
    /// </summary>
    [SerializeField, Range(0, 90)] private float m_enableHorizontalAngle = 60;
    [SerializeField] private bool m_childMoveWithParent = true;

    void Start()
    {

        if (null == m_parent)
        {
            return;
        }

        m_initializePotentialDragHandler = m_parent.GetComponents<IInitializePotentialDragHandler>();
        m_beginDragHandler = m_parent.GetComponents<IBeginDragHandler>();
        m_dragHandler = m_parent.GetComponents<IDragHandler>();
        m_endDragHandler = m_parent.GetComponents<IEndDragHandler>();
    }

    /// <summary>
    /// ハイアラーキ上で、親を探して登録する
    /// </summary>
    private void Reset()
    {
        for (Transform p = this.transform.parent; p != null; p = p.parent)
        {
            m_parent = p.GetComponent<ScrollRect>();
            if (null != m_parent) { break; }
        }
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        self.enabled = true;

        // Re-enabling happens before this check, so it also runs when there is no parent.
        if (m_initializePotentialDragHandler == null) { return; }

        m_bParentMove = false;
        for (int i = 0; i < m_initializePotentialDragHandler.Length; ++i)
        {
            m_initializePotentialDragHandler[i].OnInitializePotentialDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_beginDragHandler == null) { return; }

        // 親が横スクロールビューだった場合
        if (m_parent.horizontal)
        {
            // With the default 60, a delta of (10,10) is 45° from right, so a horizontal parent
            // takes the drag; a vertical parent needs under 30° from up or down, which 45° fails.
            float leftAngle = Vector2.Angle(Vector2.left, eventData.delta.normalized);
            float rightAngle = Vector2.Angle(Vector2.right, eventData.delta.normalized);

            if (leftAngle < m_enableHorizontalAngle || rightAngle < m_enableHorizontalAngle)
            {
                m_bParentMove = true;

                // 親にスクロールさせない場合、スクロールしないようにする
                if (!m_childMoveWithParent){self.enabled = false;}
            }
        }

        // 親が縦スクロールビューだった場合
        if (m_parent.vertical)
        {
            float upAngle = Vector2.Angle(Vector2.up, eventData.delta.normalized);
            float downAngle = Vector2.Angle(Vector2.down, eventData.delta.normalized);

            if ((upAngle < 90 - m_enableHorizontalAngle) || (downAngle < 90 - m_enableHorizontalAngle))
            {
                m_bParentMove = true;

                // 親にスクロールさせない場合、スクロールしないようにする
                if (!m_childMoveWithParent) { self.enabled = false; }
            }
        }

        // The parent gets OnBeginDrag only when a direction test passed, and the same flag then
        // gates OnDrag and OnEndDrag for the rest of this drag.
        if (m_bParentMove)
        {
            for (int i = 0; i < m_beginDragHandler.Length; ++i)
            {
                m_beginDragHandler[i].OnBeginDrag(eventData);
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (m_dragHandler == null) { return; }

        if (m_bParentMove)
        {
            for (int i = 0; i < m_dragHandler.Length; ++i)
            {
                m_dragHandler[i].OnDrag(eventData);
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        self.enabled = true;

        if (m_endDragHandler == null) { return; }

        if (m_bParentMove)
        {
            for (int i = 0; i < m_endDragHandler.Length; ++i)
            {
                m_endDragHandler[i].OnEndDrag(eventData);
            }
        }
    }
}
