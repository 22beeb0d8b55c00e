/*
 * Snaps a sibling ScrollRect's content onto one of its children by running the
 * ScrollRectExtensions.Extensions.CoStartScroll coroutine toward a chosen target. Initialize runs
 * once, from Start or earlier from a caller. It hooks value changes to track the child returned by
 * FindCenterObject, turns off inertia, forces Unrestricted movement and hooks the scrollbars'
 * end-drag. Ending a drag or releasing the pointer starts an adsorb toward that center child, and
 * the SetTarget overloads start one explicitly; each new adsorb first stops the running coroutine.
 * On completion OnAdsorbEnd fires, and a listener added in Initialize records that child as the
 * last adsorbed one, which the prev/next guards read.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectAdsorbEx : MonoBehaviour,
    IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler
{
    // スクロールを吸着させるシステム

    private ScrollRect m_scrollView;

    /// <summary>
    /// Fetched on first use and cached; RequireComponent guarantees the ScrollRect sits on the same
    /// object.
    /// </summary>
    public ScrollRect ScrollView
    {
        get
        {
            if (null == m_scrollView)
                m_scrollView = GetComponent<ScrollRect>();

            return m_scrollView;
        }
    }

    /// <summary>
    /// Handle of the running adsorb coroutine, null when none. IsAdsobing reads it, and both the
    /// completion callback and StopAdsorb clear it.
    /// </summary>
    private Coroutine m_coAdsorb;

    /// <summary>
    /// Last non-null child returned by FindCenterObject in CheckNearestChange. Prev/next, head/tail
    /// and GetCurrentIndex all treat it as the current item.
    /// </summary>
    private Transform m_currentTransform;
    /// <summary>
    /// Written by the OnAdsorbEnd listener that Initialize adds.
    /// </summary>
    private Transform m_lastAdsorbIdxTransform;
    /// <summary>
    /// Target of the running adsorb; SetTarget(int) ignores a request for this same child.
    /// </summary>
    private Transform m_currentTargetTransform;

    private bool m_bInitialized = false;
    private bool m_bDragging = false;
    /// <summary>
    /// Copied from m_bDragging in LateUpdate. In the frame a drag ends, it still reads true.
    /// </summary>
    private bool m_bDraggingPrevFrame = false;

    //! イベント定義
    [System.Serializable]
    public class OnAdsorbEndEvent : UnityEvent<Transform> { }

    [System.Serializable]
    public class OnCenterChangeEvent : UnityEvent<Transform, Transform> { }



#region 公開変数

    [Header("Settings")]
    [SerializeField, ObjNullChecker.NotNull]
    private AnimationCurve m_absorbCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 0.3f, 1.0f); //! ターゲットに吸着カーブ

    [SerializeField, ObjNullChecker.NotNull]
    UnityEvent m_onAdsorbStart = new UnityEvent();

    [SerializeField, ObjNullChecker.NotNull]
    OnAdsorbEndEvent m_onAdsorbEnd = new OnAdsorbEndEvent(); //! 吸着完了イベント

    [SerializeField, ObjNullChecker.NotNull]
    OnCenterChangeEvent m_onCenterChange = new OnCenterChangeEvent(); //! 中央オブジェクト変更イベント
    public OnAdsorbEndEvent OnAdsorbEnd { get { return m_onAdsorbEnd; } }
    public OnCenterChangeEvent OnCenterChange { get { return m_onCenterChange; } }
#endregion


    #region 各関数

    void Awake()
    {

    }

    void OnValidate()
    {
    }

    void Start()
    {
        Initialize();
    }

    public void Initialize()
    {
        // m_bInitialized stops repeated calls from adding duplicate listeners and scrollbar
        // entries. With ExecuteInEditMode, Start also runs in the editor, so these ScrollRect
        // changes apply there as well.
        if (m_bInitialized)
        {
            return;
        }

        m_bInitialized = true;
        m_currentTransform = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);

        //Scrollbar　Horizontal
        if (ScrollView.horizontalScrollbar != null)
        {
            // Scrollbar drags are delivered to the Scrollbar's own object rather than to this
            // component's IEndDragHandler. An EndDrag entry there is what makes scrollbar drags
            // snap as well.
            var evTrigger = ScrollView.horizontalScrollbar.GetComponent<EventTrigger>() ?? ScrollView.horizontalScrollbar.gameObject.AddComponent<EventTrigger>();
            if(evTrigger != null)
            {
                var evTriggerRelease = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.EndDrag,
                };

                evTriggerRelease.callback.AddListener((BaseEventData eventData) =>
                {
                    SetTargetNearest();
                });

                evTrigger.triggers.Add(evTriggerRelease);
            }
        }

        //Scroll　Vertical
        if (ScrollView.verticalScrollbar != null)
        {
            var evTrigger = ScrollView.verticalScrollbar.GetComponent<EventTrigger>() ?? ScrollView.verticalScrollbar.gameObject.AddComponent<EventTrigger>();
            if (evTrigger != null)
            {
                var evTriggerRelease = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.EndDrag,
                };

                evTriggerRelease.callback.AddListener((BaseEventData eventData) =>
                {
                    SetTargetNearest();
                });

                evTrigger.triggers.Add(evTriggerRelease);
            }
        }

        ScrollView.onValueChanged.AddListener(CheckNearestChange);

        // Without inertia no leftover velocity moves content after release. Unrestricted movement
        // removes the elastic and clamped limits while the coroutine positions it.
        if(ScrollView.inertia)
        {
            ScrollView.inertia = false;
        }

        if (ScrollView.movementType != ScrollRect.MovementType.Unrestricted)
        {
            ScrollView.movementType = ScrollRect.MovementType.Unrestricted;
        }

        // Keeps m_lastAdsorbIdxTransform in step with every OnAdsorbEnd, including those raised by
        // SetTargetImmediate.
        m_onAdsorbEnd.AddListener((Transform _transform) =>
        {
            m_lastAdsorbIdxTransform = _transform;
        });
    }

    private void LateUpdate()
    {
        // Input handlers run earlier in the frame, so prev/next calls made during a frame still
        // see the drag state as of the previous LateUpdate.
        m_bDraggingPrevFrame = m_bDragging;
    }
    #endregion // 各関数

    #region 各機能関数

    //! 最も近い子オブジェクトをチェックする
    private void CheckNearestChange(Vector2 position)
    {
        // When FindCenterObject returns null, m_currentTransform keeps its last value and no event
        // fires.
        var center = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);
        if (center != null)
        {
            var nearestTransform = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);
            if (m_currentTransform != nearestTransform)
            {
                m_onCenterChange.Invoke(m_currentTransform, nearestTransform);
            }
            m_currentTransform = nearestTransform;
        }
    }

    #endregion // 各機能関数

    #region ドラッグコールバック

    //! ドラッグが開始されたような閾値を越える動作が発生する直前に毎回呼ばれる
    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        if (!ScrollView.vertical
        && !ScrollView.horizontal)
        {
            return;
        }
    }

    //! ドラッグ開始時に呼ばれる
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!ScrollView.vertical
        && !ScrollView.horizontal)
        {
            return;
        }

        // Stopping here hands control from a running adsorb to the finger and also clears
        // m_currentTargetTransform.
        m_bDragging = true;
        StopAdsorb();
    }

    //! ドラッグ終了時に呼ばれる
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!ScrollView.vertical
        && !ScrollView.horizontal)
        {
            return;
        }

        m_bDragging = false;
        SetTargetNearest();
    }

    //! マウスを離した時に呼ばれる
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!ScrollView.vertical
        && !ScrollView.horizontal)
        {
            return;
        }

        // Also starts an adsorb toward the center child, so a release delivered here snaps even
        // without a drag.
        m_bDragging = false;
        SetTargetNearest();
    }

    #endregion // ドラッグコールバック

    #region 公開関数

    //! コンテンツを瞬時に移動させる
    public void SetTargetImmediate(Transform target) {
        StopAdsorb();
        m_currentTargetTransform = null;
        // Shifts content in world space by the gap between target and viewport, which puts the
        // target's pivot on the viewport's pivot. Example: a target at world x 500 with the
        // viewport at 200 moves content by -300.
        ScrollView.content.position = ScrollView.content.position - (target.position - ScrollView.viewport.position);
        var childTranform = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);
        if (childTranform != null)
        {
            // Raised at once with the child found after the jump, which also updates
            // m_lastAdsorbIdxTransform through the Initialize listener.
            m_onAdsorbEnd.Invoke(childTranform);
        }
        CheckNearestChange(ScrollView.normalizedPosition);
    }

    //! コンテンツを吸着させる
    public void SetTarget(Transform targetTransform) {
        // Cancelling first keeps a single coroutine moving content. SetTarget(Transform) has no
        // same-target check, so calling it again restarts the adsorb.
        StopAdsorb();
        m_currentTargetTransform = targetTransform;
        m_onAdsorbStart.Invoke();

        m_coAdsorb = StartCoroutine(ScrollRectExtensions.Extensions.CoStartScroll(ScrollView, targetTransform, m_absorbCurve, () =>
            {
                // Completion callback: clears the target and the coroutine handle, then reports
                // the child found at that point rather than targetTransform.
                m_currentTargetTransform = null;
                m_coAdsorb = null;
                var childTranform = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);
                if (childTranform != null)
                {
                    m_onAdsorbEnd.Invoke(childTranform);
                }
            }));
    }

    // コンテンツを吸着させる
    // 引数　子供の index
    public void SetTarget(int index)
    {
        // Indices count every child of content, active or not.
        if (index < 0 || ChildCount() <= index)
        {
            return;
        }

        // 現在の吸着ターゲットが次回の吸着ターゲットに存在が被っている場合は無視
        if (m_currentTargetTransform == GetChild(index))
        {
            return;
        }

        SetTarget(GetChild(index));
    }

    //! 子オブジェクト達を返す
    public Transform[] GetChildren()
    {
        // Builds a new array on every call, so GetChild and ChildCount each enumerate all
        // children.
        List<Transform> children = new List<Transform>();
        foreach (Transform child in ScrollView.content)
        {
            children.Add(child);
        }
        return children.ToArray();
    }


    //! アクティブな子オブジェクト達を返す
    public Transform[] GetChildrenWithoutNonActive()
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in ScrollView.content)
        {
            if(child.gameObject.activeSelf)
            children.Add(child);
        }
        return children.ToArray();
    }

    //! index番目の子を返す
    public Transform GetChild(int index)
    {
        return GetChildren()[index];
    }

    //! 子供の数を返す
    public int ChildCount()
    {
        return GetChildren().Length;
    }

    public int ChildCountWithoutNonActive()
    {        
        return GetChildrenWithoutNonActive().Length;
    }

    //! 名前指定で子を吸着させる
    public void SetTarget(string name)
    {
        var child = ScrollView.content.Find(name);
        if (null == child)
        {
            return;
        }

        SetTarget(child);
    }

    //! 一つ前を吸着させる
    public void SetTargetPrev()
    {
        // Returns early while the previous frame's drag flag is set and the center child differs
        // from the last adsorbed one.
        if (IsStraddleNow() && IsDraggingPrevFrame())
            return;

        if (m_currentTransform == null)
            return;

        var currentIndex = m_currentTransform.GetSiblingIndex();
        // Clamped to the child range, so at the first child no adsorb starts; the range includes
        // inactive children.
        var prevIndex = UtilsMath.Clamp(currentIndex - 1, 0, ChildCount() - 1);
        if (prevIndex != currentIndex)
        {
            SetTarget(prevIndex);
        }
    }

    //! 一つ後を吸着させる
    public void SetTargetNext()
    {
        if (IsStraddleNow() && IsDraggingPrevFrame())
            return;

        if (m_currentTransform == null)
            return;

        var currentIndex = m_currentTransform.GetSiblingIndex();
        // At the last child the clamp leaves the index unchanged and no adsorb starts.
        var nextIndex = UtilsMath.Clamp(currentIndex + 1, 0, ChildCount() - 1);
        if (nextIndex != currentIndex)
        {
            SetTarget(nextIndex);
        }
    }

    //! 現在のターゲットの子が１番目の子供か
    public bool IsCurrentHead()
    {
        // Compares against active children only, while prev/next index all children. Reports true
        // when there are no active children.
        var children = GetChildrenWithoutNonActive();
        if (children.Length == 0)
        {
            return true;
        }

        return m_currentTransform == children[0];
    }

    //! 現在のターゲットの子が最後の子供か
    public bool IsCurrentTail()
    {
        var children = GetChildrenWithoutNonActive();
        if (children.Length == 0)
        {
            return true;
        }

        return m_currentTransform == children[children.Length - 1];
    }

    //! 現在のインデックスを返す
    public int GetCurrentIndex()
    {
        // Returns 0 both when no child is tracked and at the first child.
        if (m_currentTransform == null)
            return 0;

        return m_currentTransform.GetSiblingIndex();
    }

    //! 現在吸着中か
    public bool IsAdsobing()
    {
        return !(null == m_coAdsorb);
    }

    //! 現在ドラッグ中か
    public bool IsDragging()
    {
        return m_bDragging;
    }
    public bool IsDraggingPrevFrame()
    {
        return m_bDraggingPrevFrame;
    }
    #endregion // 公開関数


    #region 非公開関数（担当処理）

    //! 最も近い子を次のターゲットにする
    private void SetTargetNearest()
    {
        var centerObject = ScrollRectExtensions.Extensions.FindCenterObject(ScrollView, true);
        if (centerObject != null)
        {
            SetTarget(centerObject);
        }
    }

    private void StopAdsorb()
    {
        if (IsAdsobing())
        {
            StopCoroutine(m_coAdsorb);
            m_coAdsorb = null;
            m_currentTargetTransform = null;
        }
    }

    //! 現在の中央の子が最後に吸着した子と異なるか
    private bool IsStraddleNow()
    {
        // True when the tracked center differs from the last child reported by OnAdsorbEnd. This
        // includes the case where one of them is null and the other is not.
        return m_currentTransform != m_lastAdsorbIdxTransform;
    }
    
    #endregion
}
