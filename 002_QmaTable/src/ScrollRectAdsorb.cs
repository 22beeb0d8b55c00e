/*
 * Extends ScrollRect so that, whenever the user is not dragging, the content is eased toward a
 * chosen child of content until that child sits at the viewport's local origin, and the settle is
 * then reported. A target is chosen by index, by name, by prev/next, or on release as the child
 * that ScrollRectExtensions.Extensions.FindCenterObject returns. SetAdorbTargetByContentIdx
 * records the start position and time, and Update animates from that shared state each frame.
 * Update also tracks the sibling index of the returned center child and raises onCenterChange when
 * it differs from the previous frame. The interactive flag swallows drag and scroll input before
 * the base ScrollRect sees it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[Serializable]
public class ScrollRectAdsorb : ScrollRect
{
    ///UnityEvent ///////////////////////////////////////////////////////////////////
    public class CenterChangeIvent : UnityEvent<int, int> { }

    /// <summary>
    /// Carries m_currentContentIdx at the moment Update finishes an adsorb. That is the center
    /// index at that time, not necessarily the requested target.
    /// </summary>
    public class OnAdsorbEndEvent : UnityEvent<int> { }


    public Canvas m_canvas;


    UnityEvent m_onDragStart = new UnityEvent();
    public UnityEvent onDragStart { get { return m_onDragStart; } }

    UnityEvent m_onDragEnd = new UnityEvent();
    public UnityEvent onDragEnd { get { return m_onDragEnd; } }

    UnityEvent m_onAdsorbStart = new UnityEvent();
    public UnityEvent onAdsorbStart { get { return m_onAdsorbStart; } }

    OnAdsorbEndEvent m_onAdsorbEnd = new OnAdsorbEndEvent();
    public OnAdsorbEndEvent onAdsorbEnd { get { return m_onAdsorbEnd; } }

    CenterChangeIvent m_onCenterChange = new CenterChangeIvent();
    public CenterChangeIvent onCenterChange { get { return m_onCenterChange; } }

    public float m_absorbTime = 0.3f;               //吸着にかける全体の時間(m_absorbCurve)をかけると実時間になる
    /// <summary>
    /// Sampled in Update at elapsed / m_absorbTime, an input that runs from 0 to just over 1. The
    /// default keys run from (0, 0) to (0.3, 1), so with defaults the input passes the last key 30%
    /// of the way through m_absorbTime.
    /// </summary>
    public AnimationCurve m_absorbCurve
        = AnimationCurve.EaseInOut(0.0f, 0.0f, 0.3f, 1.0f);//吸着の挙動

    /// <summary>
    /// Child index that Update eases toward while not dragging. Update skips the whole animation
    /// block when this is not below content.childCount.
    /// </summary>
    private int m_currentTargetContentIdx = 0;       //現在ターゲットになっているコンテンツのインデックス
    private int m_currentContentIdx = 0;             //現在のセンターにあるコンテンツのインデックス
    private int m_preCurrentContentIdx = 0;         //1フレーム前の現在のセンターにあるコンテンツのインデックス
    /// <summary>
    /// Copied from m_currentContentIdx when an adsorb finishes, so it holds the center index at
    /// settle time.
    /// </summary>
    private int m_lastAdsorbedContentIdx = 0;
    /// <summary>
    /// Time.timeSinceLevelLoad at the start of the current adsorb; Update measures elapsed time
    /// from here.
    /// </summary>
    private float m_absorbStartTime = 0;
    private bool m_dragging;                  //ドラッグ中か
    /// <summary>
    /// False while an adsorb is running. Update uses it so the final snap and onAdsorbEnd happen
    /// once per adsorb.
    /// </summary>
    private bool m_stable = true;
    private Vector2 m_absorbStartNormalizePosition = Vector2.zero;
    /// <summary>
    /// Recomputed every frame in Update from the target's current position, so the end point
    /// follows the target if it moves during the adsorb.
    /// </summary>
    private Vector2 m_absorbEndNormalizePosition = Vector2.zero;



    private bool m_isInteractive = true;
    public bool interactive
    {
        get { return m_isInteractive; }
        set { m_isInteractive = value; }
    }

    /// <summary>
    /// Index from the last accepted SetAdorbTargetByContentIdx call; out-of-range indices leave it
    /// unchanged.
    /// </summary>
    public int LastContentIndex_ { get; private set; } // サーバー連絡用に変更
    /// <summary>
    /// Local DateTime.Now taken in that same call.
    /// </summary>
    public DateTime LastContentIndexChangeDateTime_ { get; private set; }//index変更時間(サーバー連絡用)


    protected override void Awake()
    {
        base.Awake();

        // Scrollbar input goes to the Scrollbar's own object, not to this ScrollRect's OnEndDrag.
        // These PointerUp and EndDrag entries let a scrollbar release start an adsorb too. The
        // same two Entry instances are shared by both scrollbars.
        var evTriggerRelease = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerUp,
        };

        evTriggerRelease.callback.AddListener((BaseEventData evt) =>
        {
            //実験中
            //近い方のコンテンツに吸着させる            
            SetNearestContentAdsorb();
        });

        var evTriggerDrug = new EventTrigger.Entry
        {
            eventID = EventTriggerType.EndDrag,
        };

        evTriggerDrug.callback.AddListener((BaseEventData evt) =>
        {
            //実験中
            //近い方のコンテンツに吸着させる            
            SetNearestContentAdsorb();
        });

        //Scrollbar　Horizontal, Vertical#########################
        //UIのすべてについていたいAny.をとりありえないので別々にそれぞれに設定 
        if (horizontalScrollbar)
        {
            // Reuses an existing EventTrigger on the scrollbar or adds one, then appends the
            // entries to its trigger list.
            var evTrigger = horizontalScrollbar.gameObject.GetComponent<EventTrigger>()
                            ?? horizontalScrollbar.gameObject.AddComponent<EventTrigger>();

            evTrigger.triggers.Add(evTriggerRelease);
            evTrigger.triggers.Add(evTriggerDrug);
        }
        if (verticalScrollbar)
        {
            var evTrigger = verticalScrollbar.gameObject.GetComponent<EventTrigger>()
                            ?? verticalScrollbar.gameObject.AddComponent<EventTrigger>();

            evTrigger.triggers.Add(evTriggerRelease);
            evTrigger.triggers.Add(evTriggerDrug);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    private void Update()
    {
        //ドラッグ中でなければアンカー位置に移動させる
        if (!m_dragging && m_currentTargetContentIdx < content.childCount)
        {
            // contentとviewportのサイズを取得
            var contentRect = content.GetComponent<RectTransform>();
            var viewRect = viewport.GetComponent<RectTransform>();

            // ドラッグ終了後の位置を算出
            var targetObj = content.GetChild(m_currentTargetContentIdx);
            //viewport上での中央を計算　viewport.InverseTransformPoint(targetObj.transform.position)
            //を使うとローカル化して中央を算出できるのでViewPort上での中央が取得できる
            //これがcontentRect.sizeDelta以上であれば動く範囲がある
            var moveDistance = viewRect.InverseTransformPoint(targetObj.position) - Vector3.zero;
            if (0.0f < contentRect.sizeDelta.x)
                moveDistance.x = moveDistance.x / contentRect.sizeDelta.x;
            if (0.0f < contentRect.sizeDelta.y)
                moveDistance.y = moveDistance.y / contentRect.sizeDelta.y;

            // End point is the current position plus the remaining offset, recomputed each frame.
            // The start point stays fixed from SetAdorbTargetByContentIdx.
            m_absorbEndNormalizePosition = normalizedPosition + new Vector2(moveDistance.x, moveDistance.y);
            float duration = Time.timeSinceLevelLoad - m_absorbStartTime;
            Vector2 deltaMoveDistance = (m_absorbEndNormalizePosition - m_absorbStartNormalizePosition);

            // On the first frame after elapsed time exceeds m_absorbTime, Update snaps to the end
            // point and raises onAdsorbEnd. Later frames do nothing until a new target resets
            // m_stable and the start time.
            if (m_absorbTime < duration)
            {
                if (!m_stable)
                {
                    m_lastAdsorbedContentIdx = m_currentContentIdx;

                    normalizedPosition = m_absorbEndNormalizePosition;
                    onAdsorbEnd.Invoke(m_currentContentIdx);

                    m_stable = true;
                }
            }
            else
            {
                Vector2 tp = normalizedPosition;
                // Example: with m_absorbTime 0.3 and 0.15 s elapsed, the curve is sampled at 0.5.
                // A start of 0.0, an end of 0.4 and a sample of 0.8 put the view at 0.32.
                float cc = m_absorbCurve.Evaluate(duration / m_absorbTime);
                tp = m_absorbStartNormalizePosition + deltaMoveDistance * cc;
                normalizedPosition = tp;
                m_stable = false;
            }
        }

        //画面中央にあるオブジェクト取得
        Transform nearestTransform = ScrollRectExtensions.Extensions.FindCenterObject(this, false);

        //画面中央にあるオブジェクトがあった場合
        if (nearestTransform != null)
        {
            //画面中央にあるオブジェクトのインデックスを取得
            m_currentContentIdx = nearestTransform.GetSiblingIndex();
        }

        //デリゲート変更呼び出し
        if (m_preCurrentContentIdx != m_currentContentIdx)
        {
            m_onCenterChange.Invoke(m_preCurrentContentIdx, m_currentContentIdx);
        }

        m_preCurrentContentIdx = m_currentContentIdx;
    }

    public bool IsDragging()
    {
        return m_dragging;
    }

    //ある座標に向かって吸着する
    public void SetAdorbTargetPrev()
    {
        // Clamped at 0, so at the first child no adsorb starts.
        int pre = Mathf.Max(0, m_currentContentIdx - 1);
        if (pre != m_currentContentIdx)
        {
            SetAdorbTargetByContentIdx(pre);
        }
    }

    public void SetAdorbTargetNext()
    {
        // Clamped to the last child. With no children this yields -1, which
        // SetAdorbTargetByContentIdx rejects.
        int now = Mathf.Min(content.childCount - 1, m_currentContentIdx + 1);

        if (now != m_currentContentIdx)
        {
            SetAdorbTargetByContentIdx(now);
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored without changing state or raising events. Otherwise the
    /// method captures the current normalized position and time as the animation start, marks the
    /// state unstable and raises onAdsorbStart, and Update does the movement.
    /// </summary>
    public void SetAdorbTargetByContentIdx(int index)
    {
        if (index < 0 || content.childCount <= index)
        {
            return;
        }


        LastContentIndex_ = index;
        LastContentIndexChangeDateTime_ = DateTime.Now;
        m_absorbStartNormalizePosition = normalizedPosition;
        m_absorbStartTime = Time.timeSinceLevelLoad;
        m_stable = false;
        m_currentTargetContentIdx = index;

        onAdsorbStart.Invoke();
    }

    public void SetAdsorbTargetByName(string name)
    {
        // Looks up a direct child of content by name and uses its sibling index, so inactive
        // children count too.
        var child = content.Find(name);
        if (null == child)
        {
            return;
        }

        SetAdorbTargetByContentIdx(child.GetSiblingIndex());
    }

    public void SetNearestContentImmediate()
    {
        // FindCenterObject only gates the call. The index jumped to is m_currentContentIdx as
        // Update last recorded it.
        Transform nearestTransform = ScrollRectExtensions.Extensions.FindCenterObject(this, false);
        if (nearestTransform != null)
        {
            SetTargetContentImmediate(m_currentContentIdx);
        }
    }

    public void SetTargetContentImmediate(int index)
    {
        if (index < 0 || content.childCount <= index)
        {
            return;
        }

        // Uses the same offset math as Update, but applies it in one step and sets both the target
        // and the current index to the child.
        var contentRect = content.GetComponent<RectTransform>();
        var viewRect = viewport.GetComponent<RectTransform>();

        var targetObj = content.GetChild(index);
        var moveDistance = viewRect.InverseTransformPoint(targetObj.position) - Vector3.zero;
        if (0.0f < contentRect.sizeDelta.x)
            moveDistance.x = moveDistance.x / contentRect.sizeDelta.x;
        if (0.0f < contentRect.sizeDelta.y)
            moveDistance.y = moveDistance.y / contentRect.sizeDelta.y;

        normalizedPosition = normalizedPosition + new Vector2(moveDistance.x, moveDistance.y);
        m_currentTargetContentIdx = index;
        m_currentContentIdx = index;

        // Backdating the start by m_absorbTime makes the next Update take the finished branch. If
        // an adsorb was still unstable, that frame snaps and raises onAdsorbEnd.
        m_absorbStartTime = Time.timeSinceLevelLoad - m_absorbTime;   //absorbTime開始と現在にすれば遷移時にスカッと実装できる
    }

    public void SetTargetContentImmediateByName(string name)
    {
        var child = content.Find(name);
        if (null == child)
        {
            return;
        }

        SetTargetContentImmediate(child.GetSiblingIndex());
    }

    public void SetTargetContent(int index)
    {
        if (0 <= index && index < content.childCount)
        {
            SetAdorbTargetByContentIdx(index);
        }
    }

    public int GetCurrentContent()
    {
        return m_currentContentIdx;
    }

    public int GetCurrentTargetContent()
    {
        return m_currentTargetContentIdx;
    }

    public int GetLastAdsorbedContent()
    {
        return m_lastAdsorbedContentIdx;
    }

    public int GetContentCount()
    {
        return content.childCount;
    }

    //アンカーに最も近いものに吸着
    void SetNearestContentAdsorb()
    {
        // Called from OnEndDrag and from the scrollbar triggers. Does nothing when
        // FindCenterObject returns null.
        Transform nearestTransform = ScrollRectExtensions.Extensions.FindCenterObject(this, false);
        if (nearestTransform != null)
        {
            var nearestIndex = nearestTransform.GetSiblingIndex();
            SetAdorbTargetByContentIdx(nearestIndex);
        }
    }

    //センターのコンテンツが変わった時に呼ぶ関数を
    void AddCenterChangeEvent(UnityAction<int, int> action)
    {
        m_onCenterChange.AddListener(action);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // With interactive false the drag never starts, so m_dragging stays false and Update keeps
        // steering toward the current target.
        if (false == interactive)
        {
            return;
        }

        m_dragging = true;
        onDragStart.Invoke();
        base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (false == interactive)
        {
            return;
        }

        base.OnDrag(eventData);
    }

    public override void OnScroll(PointerEventData eventData)
    {
        if (false == interactive)
        {
            return;
        }

        base.OnScroll(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (false == interactive)
        {
            return;
        }

        // The adsorb target is set before m_dragging is cleared. The animation itself only runs
        // from the next Update, where the flag is already false.
        SetNearestContentAdsorb();
        m_dragging = false;
        onDragEnd.Invoke();
        base.OnEndDrag(eventData);
    }
}
