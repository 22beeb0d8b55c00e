/*
 * Drives one tab that selects a sell list: `Init` sets the title and makes a click play a sound
 * and ask the `ShopChangeBase` to switch to the list for `m_id`, set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopChangeTab : MonoBehaviour
{
    [SerializeField][ObjNullChecker.NotNull]
    [Header("GameObject")]
    private Transform m_transCursor;
    [SerializeField][ObjNullChecker.NotNull]
    private Button m_button;
    [SerializeField][ObjNullChecker.NotNull]
    private TextMeshProUGUI m_textTitle;
    [SerializeField][ObjNullChecker.NotNull]
    private uint m_id;
    
    private ShopChangeBase m_shopChange;
    private bool m_flag;

    public void Init(ShopChangeBase shopChange, string title)
    {
        m_shopChange = shopChange;
        m_textTitle.text = title;
        m_button.onClick.AddListener(
            () =>
            {
                SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                m_shopChange.SwitchSellList(m_id);
            });
    }

    public void SetActive(bool flag)
    {
        m_flag = flag;
        // Passing true hides the cursor and enables the button; passing false shows the cursor and
        // leaves `button.enabled` as it was.
        if (flag)
        {
            m_transCursor.gameObject.SetActive(false);
            m_button.enabled = true;
        }
        else
        {
            m_transCursor.gameObject.SetActive(true);
        }
    }
}
