/*
 * Shows one entry of an exchange shop. `Init` stores the exchange and cost data, creates a reward
 * thumbnail under `m_thumbPos` and fills the texts. It also decides which timer, remaining-count
 * and sold-out markers show, and wires the button to the owning `ShopChangeBase`. Two flags come
 * out of `Init`: `m_buttonEnable` (stock left and enough money) limits what `SetActive` may do to
 * the button, and `m_buyEnable` (inside the sale window and in stock) is read through
 * `GetBuyEnable`. Every other method reads `m_param`, so `Init` must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopChangeNode : MonoBehaviour
{
    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("GameObject")]
    public Transform m_thumbPos;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textTitle;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textNeed;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textRest;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textHelp;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textLimitTime;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button m_button;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Image m_imgIcon;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private RectTransform m_rectTransEmpty;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private RectTransform m_rectTransTimer;
    [SerializeField]
    [ObjNullChecker.NotNull]
    private RectTransform m_rectTransRest;

    private ShopChangeBase m_Change;
    private ShopChangeBase.ExchangeParam m_param;
    /// <summary>
    /// Thumbnail built in `Init`; its name text also becomes the entry title.
    /// </summary>
    private Thumbnail.ThumbnailBase m_thumb;
    private bool m_buttonEnable;
    private bool m_buyEnable;

    public void Init( ShopChangeBase change, uint money, ShopChangeBase.ExchangeParam param, ShopChangeBase.CostParam costParam)
    {
        m_param = param;
        m_Change = change;
        foreach ( Transform child in m_thumbPos )
        {
        }
        m_thumb = Thumbnail.Factory.CreateRewardThumbnail(m_thumbPos, m_param.itemCategory, m_param.id, 0, m_param.num, false, false, m_param.exParam);
        m_thumb.isNewVisible = false;
        m_thumb.thumbnailNameVisible = false;
        m_thumb.isPresentVisible = false;

        m_textTitle.text = m_thumb.thumbnailName;
        m_textNeed.text = m_param.cost.ToString() + costParam.unitName;
        // Starts true and is only cleared by the time-window and stock checks below; money does
        // not affect it.
        m_buyEnable = true;
        if (costParam.spriteIcon != null)
        {
            m_imgIcon.sprite = costParam.spriteIcon;
        }

        var now = ServerTime.GetDateTime;
        // An end time a year or more away counts as having no limit. For example, an end 400 days
        // ahead hides the timer, while 30 days ahead shows it with the end time in the
        // string-table format.
        if ((m_param.endTime - now).Days >= 365)
        {
            m_rectTransTimer.gameObject.SetActive(false);
        }
        else
        {
            m_rectTransTimer.gameObject.SetActive(true);
            m_textLimitTime.text = m_param.endTime.ToString(Master.StringAccessor.Get("SHOP_LIMIT_TIME"));
        }
        System.TimeSpan compare = m_param.startTime - now;
        System.TimeSpan compare2 = m_param.endTime - now;
        // The window is exclusive at both ends: a start equal to or later than now, or an end
        // equal to or earlier than now, makes the entry not buyable.
        if (compare.Ticks >= 0 || compare2.Ticks <= 0)
        {
            m_buyEnable = false;
        }

        bool button = true;
        m_rectTransRest.gameObject.SetActive(false);
        // With a `remainCount` of 0, the sold-out marker shows and both buying and the button are
        // turned off.
        if ( m_param.remainCount > 0 )
        {
            m_rectTransRest.gameObject.SetActive(true);
            m_textRest.text = string.Format(Master.StringAccessor.Get("SHOP_REST"), m_param.remainCount);
        }
        else
        {
            m_rectTransEmpty.gameObject.SetActive(true);
            m_buyEnable = false;
            button = false;
        }
        // Lack of money only locks the button. For example, a cost of 500 with 300 money keeps
        // `m_buyEnable` true but leaves `m_buttonEnable` false.
        if ( m_param.cost > money )
        {
            button = false;
        }
        m_buttonEnable = false;
        if (button)
        {
            m_buttonEnable = true;
            // `AddListener` appends, so each `Init` call on the same node adds one more handler.
            m_button.onClick.AddListener(() => m_Change.CallCoDialog(m_param));
        }
        else
        {
            m_button.interactable = false;
        }
    }

    public bool SetActive2(uint layoutId)
    {
        bool ret = false;
        var now = ServerTime.GetDateTime;
        System.TimeSpan compare = m_param.startTime - now;
        System.TimeSpan compare2 = m_param.endTime - now;
        // Uses the same exclusive time window as `Init`, so a node counts as shown only for its
        // layout id and while its sale is running.
        if (m_param.layout_id == layoutId && compare.Ticks < 0 && compare2.Ticks > 0)
        {
            ret = true;
        }
        this.SetActive(ret);
        return ret;
    }

    public void SetActive(bool flag)
    {
        // The button can become interactable only when `Init` allowed it; otherwise it stays
        // locked whatever flag is passed.
        if (m_buttonEnable)
        {
            m_button.interactable = flag;
        }
        else
        {
            m_button.interactable = false;
        }
        gameObject.SetActive(flag);
    }

    public void SetOrderLast()
    {
        // Only limited entries that have sold out move to the end of the sibling order.
        if (!m_param.isLimit) return;
        if (m_param.remainCount > 0) return;
        gameObject.transform.SetAsLastSibling();
    }

    public uint GetLayoutId()
    {
        return m_param.layout_id;
    }

    public bool GetBuyEnable()
    {
        return m_buyEnable;
    }
}
