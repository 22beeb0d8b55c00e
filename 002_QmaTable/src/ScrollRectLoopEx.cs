/*
 * Runs a looping step for a ScrollRect: when the content is pulled past the start of its
 * horizontal range, the last child moves to the front and the normalized position returns to the
 * middle. Every LateUpdate also tints each child Image red while its world rect overlaps the
 * viewport and white otherwise. Start does nothing outside play mode; in play mode it caches the
 * layout components on the content. The padding helpers create empty RectTransform objects and
 * insert them at either end of the content.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[ExecuteInEditMode]
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectLoopEx : MonoBehaviour
{
    enum Direction
    {
        Vertical,
        Hrizontal,
    }

    enum State
    {
        Enter,  // ビューポートエッジに入った時
        Exit,   // ビューポートエッジから出た時
    }
    private HorizontalLayoutGroup m_horizontalLayoutGroup = null;
    private ContentSizeFitter m_contentSizeFiltter = null;

    private ScrollRect m_scrollView = null;
    public ScrollRect ScrollView
    {
        get
        {
            if(null == m_scrollView)
            {
                m_scrollView = GetComponent<ScrollRect>();
            }
            return m_scrollView;
        }
    }

    void Start()
    {
        if(!Application.isPlaying)
        {
            return;
        }

        var eventTrigger = ScrollView.GetComponentInChildren<EventTrigger>();
        if (eventTrigger != null)
        {
            var begineDragEntry = new EventTrigger.Entry();
            begineDragEntry.eventID = EventTriggerType.BeginDrag;
            begineDragEntry.callback.AddListener((eventData) =>
            {
            });
            eventTrigger.triggers.Add(begineDragEntry);
        }

        m_horizontalLayoutGroup = ScrollView.content.GetComponent<HorizontalLayoutGroup>();
        m_contentSizeFiltter = ScrollView.content.GetComponent<ContentSizeFitter>();
    }

    void LateUpdate()
    {
        // Needs a ContentSizeFitter on the content and at least one child at this point. An x
        // below 0 means the view has scrolled past the start, and 0.5 places it back at the middle
        // once the last child is first.
        if (ScrollView.normalizedPosition.x < 0.0f)
        {
            m_contentSizeFiltter.enabled = false;

            // 最後の要素を先頭に移動
            var childTransform = ScrollView.content.GetChild(ScrollView.content.childCount - 1) as RectTransform;
            childTransform.SetAsFirstSibling();

            // 逆にずらす
            ScrollView.normalizedPosition = new Vector2(0.5f, ScrollView.normalizedPosition.y);
        }

        for (int i = 0; i < ScrollView.content.childCount; ++i)
        {
            var rt = ScrollView.content.GetChild(i) as RectTransform;

            // コンテンツに入っている要素とビューポートのエッジが重なっているか判定
            var viewportRect = GetWorldRect(ScrollView.viewport, Vector2.one);
            var itemRect = GetWorldRect(rt, Vector2.one);

            if (viewportRect.Overlaps(itemRect))
            {
                if ((rt.GetComponent<Image>()))
                {
                    rt.GetComponent<Image>().color = Color.red;
                }
            }
            else
            {
                if ((rt.GetComponent<Image>()))
                {
                    rt.GetComponent<Image>().color = Color.white;
                }
            }
        }
    }

    // 指定したRectTransformがビューポートと重なっているか判定
    private bool IsHitToViewport(RectTransform target)
    {
        // コンテンツに入っている各要素と重なっているか判定
        Rect targetRect = target.rect;

        // Compares both rects each in its own local space, with no position offsets applied.
        return ScrollView.viewport.rect.Overlaps(targetRect, true);
    }

    /// <summary>
    /// Builds a rect from the bottom-left world corner, index 0 of GetWorldCorners, and the local
    /// rect size multiplied by scale.
    /// </summary>
    public Rect GetWorldRect(RectTransform rt, Vector2 scale)
    {
        var worldCorners = new Vector3[4];
        rt.GetWorldCorners(worldCorners);
        var bottomLeft = worldCorners[0];
        var scaleSize = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y);
        return new Rect(bottomLeft, scaleSize);
    }

    /// <summary>
    /// 先頭にパディングを行うオブジェクトを追加
    /// </summary>
    private void AddPaddingObjectHead(Transform src)
    {
        var addedObject = AddPaddingObject(src);
        if (addedObject != null)
        {
            addedObject.transform.SetParent(ScrollView.content, false);
            addedObject.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// 末尾にパディングを行うオブジェクトを追加
    /// </summary>
    private void AddPaddingObjectTail(Transform src)
    {
        var addedObject = AddPaddingObject(src);
        if (addedObject != null)
        {
            addedObject.transform.SetParent(ScrollView.content, false);
            addedObject.transform.SetAsLastSibling();
        }
    }
    
    /// <summary>
    /// Returns null when src is not a RectTransform; otherwise it returns a new, unparented empty
    /// object named Padding that carries a RectTransform.
    /// </summary>
    private GameObject AddPaddingObject(Transform src)
    {
        var rt = src as RectTransform;
        if (rt == null)
        {
            return null;
        }

        GameObject padObj = new GameObject("Padding", typeof(RectTransform));
       
        return padObj;
    }
}
