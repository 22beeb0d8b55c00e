/*
 * Sends enter and exit notifications to the content children of a ScrollRect as they come into or
 * leave its viewport. It does this through ExecuteEvents, calling
 * IOnScrollRectIntersectNotifyHandler components on each child. m_list remembers which children
 * have already been announced, and m_dictContents holds, by instance ID, the ones currently
 * counted as visible. Initialized, run from Start, gives every child one enter or exit call.
 * Update first registers newly added children when the child count changes, then sends enter only
 * on a child's first overlapping frame and exit only when a visible child stops overlapping.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectIntersectNotifyEx : MonoBehaviour
{
    // 現在ビューポートにある要素のリスト
    Dictionary<int, GameObject> m_dictContents = new Dictionary<int, GameObject>();
    List<GameObject> m_list = new List<GameObject>();

    ScrollRect m_scroll = null;
    ScrollRect Scroll
    {
        get
        {
            if (null == m_scroll)
            {
                m_scroll = GetComponent<ScrollRect>();
            }
            return m_scroll;
        }
    }
    
    public void Start()
    {
        // 初期化
        Initialized();
    }
    
    /// <summary>
    /// Contentsの内容が変更された場合にコール
    /// </summary>
    public void OnContentsChanged()
    {
        // Only children not yet in m_list get a first notification; afterwards destroyed objects,
        // which compare equal to null in Unity, are dropped so the count check in Update can match
        // again.
        foreach (RectTransform rt in Scroll.content)
        {
            if (!m_list.Contains(rt.gameObject))
            {
                m_list.Add(rt.gameObject);

                if (IsHitToViewport(rt))
                {
                    ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(rt.gameObject, null, (reciver, eventData) => reciver.OnScrollRectViewportEnter());
                    m_dictContents.Add(rt.GetInstanceID(), rt.gameObject);
                }
                else
                {
                    ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(rt.gameObject, null, (reciver, eventData) => reciver.OnScrollRectViewportExit());
                }
            }
        }
        m_list.RemoveAll((go)=>
        {
            return (go == null);
        });
    }

    /// <summary>
    /// SetActive(true)の場合にUpdateが呼ばれるまでに時間がかかっているようなので、
    /// Initializedをすることで回避
    /// </summary>
    public void Initialized()
    {
        // リストを初期化
        m_list.Clear();
        // Both collections are cleared first so the Dictionary.Add calls below cannot meet a key
        // from an earlier run.
        m_dictContents.Clear();

        // 現在の子要素を取得
        foreach (RectTransform rt in Scroll.content)
        {
            m_list.Add(rt.gameObject);

            // 初期化時
            if (IsHitToViewport(rt))
            {
                ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(rt.gameObject, null, (reciver, eventData) => reciver.OnScrollRectViewportEnter());
                m_dictContents.Add(rt.GetInstanceID(), rt.gameObject);
            }
            else
            {
                ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(rt.gameObject, null, (reciver, eventData) => reciver.OnScrollRectViewportExit());
            }
        }
    }

    // 指定したRectTransformがビューポートと重なっているか判定(左上から右下の変換)
    private bool IsHitToViewport(RectTransform target)
    {
        // コンテンツに入っている各要素と重なっているか判定
        Rect targetRect = target.rect;
        // Moves the child's local rect by the content's and the child's anchored positions before
        // comparing it with the viewport rect; e.g. rect y −50, content anchoredPosition.y 200 and
        // child anchoredPosition.y −300 give y = −150.
        targetRect.x += Scroll.content.anchoredPosition.x;
        targetRect.y += Scroll.content.anchoredPosition.y;

        targetRect.x += target.anchoredPosition.x;
        targetRect.y += target.anchoredPosition.y;

        // allowInverse true lets rects with negative width or height still be tested.
        return Scroll.viewport.rect.Overlaps(targetRect, true);
    }

    void Update()
    {
        if (Scroll.content.childCount != m_list.Count)
        {
            OnContentsChanged();
        }

        // 見えているか見えていないか判定し、通知を送る
        foreach (RectTransform rt in Scroll.content)
        {
            // Ends this frame's pass at a destroyed child; the remaining children are checked next
            // frame.
            if (rt == null)
            {
                // 途中で削除された場合は処理を中断する
                return;
            }

            GameObject go = rt.gameObject;

            if (IsHitToViewport(rt))
            {
                // Already counted as visible, so no second enter is sent.
                if(m_dictContents.ContainsKey(go.GetInstanceID()))
                {
                    continue;
                }
                // 要素が見えている時の通知
                ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(go, null, (reciver, eventData) => reciver.OnScrollRectViewportEnter());
                m_dictContents.Add(go.GetInstanceID(), go);
            }
            else
            {
                // スクロールして要素が見えなくなった時に通知
                if (m_dictContents.ContainsKey(go.GetInstanceID()))
                {
                    ExecuteEvents.Execute<IOnScrollRectIntersectNotifyHandler>(go, null, (reciver, eventData) => reciver.OnScrollRectViewportExit());
                    m_dictContents.Remove(go.GetInstanceID());
                }
                else
                {
                    // スクロールした先で、すでに見えてない要素をスクロールできなくなって戻したりした場合に
                    // もう一回OnScrollRectViewportExitを送りたくないので通知を行わない
                }
            }
        }
    }
}
