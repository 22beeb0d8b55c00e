/*
 * Holds the labels, icon, discount marker and button for one gacha draw option; callers set its
 * display through setters that skip any field left unassigned in the Inspector, and attach click
 * handlers through the exposed button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// ボタンがでるオブジェクト
/// </summary>
public class GachaDecideButton : MonoBehaviour
{
    /// <summary>
    /// 回す回数の表示
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_textMain;

    /// <summary>
    /// 直ぐに回すに使うためのルビー
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_textCost;

    /// <summary>
    /// 押したときに引くボタン
    /// </summary>
    [SerializeField]
    private Button m_button;

    /// <summary>
    /// 押したときに引くボタンアイコン画像表示
    /// </summary>
    [SerializeField]
    private Image m_imageIcon;

    /// <summary>
    /// 減額対象表示用
    /// </summary>
    [SerializeField]
    private Transform m_transSpecial;

    /// <summary>
    /// 減額対象表示用テキスト
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_textSpecial;

    /// <summary>
    /// 回す回数の表示
    /// </summary>
    public string textMain
    {
        // Like every setter here, it does nothing when its field is unassigned, so a missing
        // reference fails silently instead of throwing.
        set
        {
            if (m_textMain != null)
            {
                m_textMain.text = value;
            }
        }
    }

    /// <summary>
    /// 直ぐに回すに使うためのルビー
    /// </summary>
    public string textCost
    {
        set
        {
            if (m_textCost != null)
            {
                m_textCost.text = value;
            }
        }
    }

    /// <summary>
    /// 押したときに引くボタン
    /// </summary>
    public Button button
    {
        // Only the button is readable, so callers add their own onClick listeners.
        get
        {
            return m_button;
        }
    }

    /// <summary>
    /// 押したときに引くボタンアイコン画像表示
    /// </summary>
    public Sprite imageIcon
    {
        set
        {
            if (m_imageIcon != null)
            {
                m_imageIcon.sprite = value;
            }
        }
    }

    /// <summary>
    /// icon表示
    /// </summary>
    public bool visibleimageIcon
    {
        // Turns the icon's GameObject on or off; imageIcon only changes the sprite.
        set
        {
            if (m_imageIcon != null)
            {
                m_imageIcon.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// special表示
    /// </summary>
    public bool visibleSpecial
    {
        // Shows or hides the whole discount marker, not just its text.
        set
        {
            if (m_transSpecial != null)
            {
                m_transSpecial.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// 減額対象表示用テキスト
    /// </summary>
    public string textSpecial
    {
        set
        {
            if (m_textSpecial != null)
            {
                m_textSpecial.text = value;
            }
        }
    }
}
