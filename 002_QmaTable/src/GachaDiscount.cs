/*
 * Drives a discount panel for gacha: a title, a tips text, an info button, a parent for discount
 * buttons, and three matching rows of two text lines plus a highlight cursor. Callers fill and
 * toggle each part through write-only setters and read the button parent and info button through
 * getters. Every setter except visibleDiscount skips its work when its Inspector field is
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// ガチャ割引を管理するスクリプト
/// </summary>
public class GachaDiscount : MonoBehaviour
{
    /// <summary>
    /// 割引タイトル
    /// </summary>
    [SerializeField]
    private Transform m_DiscountTitle;

    /// <summary>
    /// 割引ガチャ用のボタンParent
    /// </summary>
    [SerializeField]
    private Transform m_transformButtonParent;

    /// <summary>
    /// おまけ表示するやつ用ボタン
    /// </summary>
    [SerializeField]
    private Button m_buttonInfo;

    /// <summary>
    /// おまけ文章表示用
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_textDiscountTips;

    //ひとつめ
    [SerializeField]
    private Transform m_DiscountParamFirst;
    /// <summary>
    /// The first row's two text lines and its highlight cursor; the second and third rows repeat
    /// this layout.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_text1DiscountParamFirst;
    [SerializeField]
    private TextMeshProUGUI m_text2DiscountParamFirst;
    [SerializeField]
    private Image m_imgDiscountCursorFirst;

    //ふたつめ
    [SerializeField]
    private Transform m_DiscountParamSecond;
    [SerializeField]
    private TextMeshProUGUI m_text1DiscountParamSecond;
    [SerializeField]
    private TextMeshProUGUI m_text2DiscountParamSecond;
    [SerializeField]
    private Image m_imgDiscountCursorSecond;

    //みっつめ
    [SerializeField]
    private Transform m_DiscountParamThird;
    [SerializeField]
    private TextMeshProUGUI m_text1DiscountParamThird;
    [SerializeField]
    private TextMeshProUGUI m_text2DiscountParamThird;
    [SerializeField]
    private Image m_imgDiscountCursorThird;

    /// <summary>
    /// 割引ON？
    /// </summary>
    public bool visibleDiscount
    {
        set
        {
            // Shows or hides the whole panel, with no null check.
            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// 割引タイトル
    /// </summary>
    public string gachaDiscountTitle
    {
        set
        {
            if (m_DiscountTitle != null)
            {
                // Looks up the first legacy UI Text under the title on each set; the title does
                // not use TextMeshPro.
                Text _textDiscountTitle = m_DiscountTitle.transform.gameObject.GetComponentInChildren<Text>();
                _textDiscountTitle.text = value;
            }
        }
    }

    /// <summary>
    /// 割引タイトルの表示ON/OFF
    /// </summary>
    public bool visibleDiscountTitle
    {
        set
        {
            if (m_DiscountTitle != null)
            {
                m_DiscountTitle.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// 割引ガチャ用のボタンParent
    /// </summary>
    public Transform gachaButtonParent
    {
        // Discount draw buttons are expected to be created under this parent by the caller.
        get
        {
            return m_transformButtonParent;
        }
    }

    /// <summary>
    /// おまけ表示(出てくるパネル)用のトリガー
    /// </summary>
    public Button buttonInfo
    {
        // Exposed so the caller can attach the handler that opens the tips panel.
        get
        {
            return m_buttonInfo;
        }
    }
    /// <summary>
    /// 割引ガチャ用のおまけ文章表示用の欄
    /// </summary>
    public string DiscountTips
    {
        set
        {
            if (m_textDiscountTips != null)
            {
                m_textDiscountTips.text = value;
            }
        }
    }

    /// <summary>
    /// 割引ガチャのおまけ詳細表示用、親ごとON/OFFするため
    /// </summary>
    public bool visibleDiscountFirst
    {
        // Turns the whole first row on or off through its parent; its text and cursor keep their
        // values while hidden.
        set
        {
            if (m_DiscountParamFirst != null)
            {
                m_DiscountParamFirst.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// first 1列目
    /// </summary>
    public string DiscountFirst1
    {
        set
        {
            if (m_text1DiscountParamFirst != null)
            {
                m_text1DiscountParamFirst.text = value;
            }
        }
    }

    /// <summary>
    /// first 2列目
    /// </summary>
    public string DiscountFirst2
    {
        set
        {
            if (m_text2DiscountParamFirst != null)
            {
                m_text2DiscountParamFirst.text = value;
            }
        }
    }

    /// <summary>
    /// Highlight.
    /// </summary>
    public bool isActiveDiscountCursorFirst
    {
        // Shows or hides only the first row's highlight image, separate from the row's visibility.
        set
        {
            if (m_imgDiscountCursorFirst != null)
            {
                m_imgDiscountCursorFirst.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// 割引ガチャのおまけ詳細表示用、親ごとON/OFFするため
    /// </summary>
    public bool visibleDiscountSecond
    {
        // Same as the first row, for the second row's parent.
        set
        {
            if (m_DiscountParamSecond != null)
            {
                m_DiscountParamSecond.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// second 1列目
    /// </summary>
    public string DiscountSecond1
    {
        set
        {
            if (m_text1DiscountParamSecond != null)
            {
                m_text1DiscountParamSecond.text = value;
            }
        }
    }

    /// <summary>
    /// second 2列目
    /// </summary>
    public string DiscountSecond2
    {
        set
        {
            if (m_text2DiscountParamSecond != null)
            {
                m_text2DiscountParamSecond.text = value;
            }
        }
    }

    /// <summary>
    /// Highlight.
    /// </summary>
    public bool isActiveDiscountCursorSecond
    {
        // The second row's highlight, set apart from its visibility.
        set
        {
            if (m_imgDiscountCursorSecond != null)
            {
                m_imgDiscountCursorSecond.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// 割引ガチャのおまけ詳細表示用、親ごとON/OFFするため
    /// </summary>
    public bool visibleDiscountThird
    {
        // Same as the first row, for the third row's parent.
        set
        {
            if (m_DiscountParamThird != null)
            {
                m_DiscountParamThird.transform.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// third 1列目
    /// </summary>
    public string DiscountThird1
    {
        set
        {
            if (m_text1DiscountParamThird != null)
            {
                m_text1DiscountParamThird.text = value;
            }
        }
    }

    /// <summary>
    /// third 2列目
    /// </summary>
    public string DiscountThird2
    {
        set
        {
            if (m_text2DiscountParamThird != null)
            {
                m_text2DiscountParamThird.text = value;
            }
        }
    }

    /// <summary>
    /// Highlight.
    /// </summary>
    public bool isActiveDiscountCursorThird
    {
        // The third row's highlight; the caller picks which of the three cursors are on.
        set
        {
            if (m_imgDiscountCursorThird != null)
            {
                m_imgDiscountCursorThird.transform.gameObject.SetActive(value);
            }
        }
    }
}
