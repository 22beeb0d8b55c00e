/*
 * Turns a ScrollRect into an endless strip by recycling a fixed set of content children. SetUp
 * lays them out at multiples of one item size, and Update moves an item that scrolled past one end
 * to the other end. m_currentItemNo is the logical number of the first list item. Each item
 * therefore sits at m_itemSize times m_currentItemNo plus its place in the list, negated on y for
 * vertical. Each recycle sends OnAddTail or OnAddHead with the item's new number through
 * ExecuteEvents, so components on that item can refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectConveyorEx : MonoBehaviour
{
    public enum Direction
    {
        Vertical, //!< 縦
        Horizontal, //!< 横
    }

    [SerializeField]
    private RectTransform m_targetItem; //!< スクロールのアイテム

    [SerializeField]
    private Direction m_scrollDirection = Direction.Horizontal; //!< スクロールの方向

    [SerializeField]
    private bool m_bSortHierarcy; //!< ヒエラルキーの番号を入れ替えているか

    private bool m_bSetUpped;       //!< 設定済みか

    private float m_itemSize; //!< アイテムのサイズ

    /// <summary>
    /// Logical number of the first list item; it goes negative when scrolling back past the start.
    /// </summary>
    int m_currentItemNo = 0;        //!< 次に追加されるアイテムがどこに挿入されるか

    /// <summary>
    /// Content offset that the current layout corresponds to; Update moves it by m_itemSize per
    /// recycle.
    /// </summary>
    float m_diffPreFramePosition = 0;   //!< 前フレームとの距離の差

    ScrollRect m_scrollRect;    //!< スクロールレクトのコンポーネント

    /// <summary>
    /// Kept in on-screen order, with the first node holding the lowest logical number.
    /// </summary>
    LinkedList<RectTransform> m_items = new LinkedList<RectTransform>(); //!< ScrollView.contentの子オブジェクトすべて

    #region プロパティ

    //! スクロールの方向
    public Direction ScrollDirection
    {
        get { return m_scrollDirection; }
        set { m_scrollDirection = value; }
    }

    public RectTransform TargetItem
    {
        get { return m_targetItem; }
        set { m_targetItem = value; }
    }

    #endregion // プロパティ

    #region 各関数

    void Start()
    {
        SetUp();
    }

    public void SetUp()
    {
        // Resets all state, so SetUp can be called again to rebuild after children change. Without
        // m_targetItem it stops early and Update stays idle.
        m_bSetUpped = false;
        m_itemSize = 0;
        m_currentItemNo = 0;
        m_diffPreFramePosition = 0;

        m_items.Clear();

        if (m_targetItem == null)
            return;


        // GetComponentInParent also searches this object itself, where RequireComponent puts the
        // ScrollRect.
        m_scrollRect = GetComponentInParent<ScrollRect>();

        // Only the chosen axis scrolls, since the recycle logic tracks a single coordinate.
        m_scrollRect.horizontal = m_scrollDirection == Direction.Horizontal;
        m_scrollRect.vertical = m_scrollDirection == Direction.Vertical;

        //! MovementType.Unrestrictedでないと無限にスクロールできない
        //! とりあえず 　m_scrollRect.inertia = false;は外部で行う
        if (m_scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
        {
            m_scrollRect.movementType = ScrollRect.MovementType.Unrestricted; //移動を制限しない
        }


        //! ScrollView.contentの子オブジェクトのすべてのリストを作成
        for (int i = 0; i < m_scrollRect.content.transform.childCount; ++i)
        {
            var rectTransform = m_scrollRect.content.GetChild(i) as RectTransform;
            if (rectTransform != null)
            {
                m_items.AddLast(rectTransform);
            }
        }

        //! 縦スクロールの場合、Height。横スクロールの場合、Width
        m_itemSize = m_scrollDirection == Direction.Horizontal ? m_targetItem.sizeDelta.x : m_targetItem.sizeDelta.y;

        UpdatePosition();

        m_bSetUpped = true;
    }

    void Update()
    {
        if (!m_bSetUpped)
        {
            return;
        }

        // Vertical is negated so that scrolling toward later items lowers this value on both axes.
        var diffPosition = m_scrollDirection == Direction.Horizontal ? m_scrollRect.content.anchoredPosition.x : -m_scrollRect.content.anchoredPosition.y;

        // 頭に戻す処理.
        while (diffPosition - m_diffPreFramePosition < -m_itemSize * (1))
        {
            m_diffPreFramePosition -= m_itemSize;

            //! リンクリストのトップと最後尾を入れ替える
            RectTransform item = m_items.First.Value;
            m_items.RemoveFirst();
            m_items.AddLast(item);

            //! 入れ替えたアイテムに新しい値(一番下のもののアンカー + 自分のサイズ)を設定する
            float n = m_itemSize * m_items.Count + m_itemSize * m_currentItemNo;
            item.anchoredPosition = m_scrollDirection == Direction.Vertical ? new Vector2(0, -n) : new Vector2(n, 0);

            if (m_bSortHierarcy)
            {
                //! 入れ子のソート順番を変える
                SortHierarcy();
            }

            //! イベントを投函する
            ExecuteEvents.Execute<IScrollRectConveyorItem>(
                item.gameObject,
                null,
                (reciver, evtData) => reciver.OnAddTail(m_currentItemNo + m_items.Count));

            m_currentItemNo++;
        }

        // 尻に戻す処理.
        while (diffPosition - m_diffPreFramePosition > 0)
        {
            m_diffPreFramePosition += m_itemSize;

            //! リンクリストのトップと最後尾を入れ替える
            RectTransform item = m_items.Last.Value;
            m_items.RemoveLast();
            m_items.AddFirst(item);
            m_currentItemNo--;

            //! 入れ替えたアイテムに新しい値(一番上のもののアンカー++自分のサイズ)を設定する
            float n = m_itemSize * m_currentItemNo;
            item.anchoredPosition = m_scrollDirection == Direction.Vertical ? new Vector2(0, -n) : new Vector2(n, 0);

            if (m_bSortHierarcy)
            {
                //! 入れ子のソート順番を変える
                SortHierarcy();
            }

            //! イベントを投函する
            ExecuteEvents.Execute<IScrollRectConveyorItem>(
               item.gameObject,
               null,
               (reciver, evtData) => reciver.OnAddHead(m_currentItemNo));
        }
    }

    #endregion // 各関数

    #region 各機能関数

    //! すべて子の座標を設定
    void UpdatePosition()
    {
        if (m_items.Count == 0)
        {
            return;
        }

        int i = 0;
        for (LinkedListNode<RectTransform> item = m_items.First; item != null; item = item.Next)
        {
            float n = m_itemSize * i;
            item.Value.anchoredPosition = m_scrollDirection == Direction.Horizontal ? new Vector2(n, 0) : new Vector2(0, -n);
            i++;
        }
    }

    //! ヒエラルキー順番を入れ替える
    void SortHierarcy()
    {
        // Makes sibling order match list order, so items later in the strip draw on top; it visits
        // every item on each recycle.
        int i = 0;
        for (LinkedListNode<RectTransform> item = m_items.First; item != null; item = item.Next)
        {
            item.Value.transform.SetSiblingIndex(i);
            i++;
        }
    }

    #endregion //! 仕様関数
}
