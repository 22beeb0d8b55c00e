/*
 * Holds serialized references for one shop list entry and exposes them read-only. ShopAvatar uses
 * them to fill the texts and hook the button on each copy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopAvatarItemButton : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI     m_textName;
    [SerializeField]
    TextMeshProUGUI     m_textPrice;
    [SerializeField]
    Image               m_imageItem;
    [SerializeField]
    Button              m_button;

    public TextMeshProUGUI itemName { get { return m_textName; } }
    public TextMeshProUGUI itemPrice { get { return m_textPrice; } }
    public Image itemImage { get { return m_imageItem; } }
    public Button button { get { return m_button; } }
}
