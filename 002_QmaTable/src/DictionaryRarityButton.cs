/*
 * Wraps one rarity tab's button, cursor and badge: the scene adds click handlers, and write-only
 * properties switch the cursor and the badge on or off.
 */
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class DictionaryRarityButton : MonoBehaviour {

    [SerializeField]
    [NotNull]
    [Header("GameObjects")]
    public Button m_rarityButton;

    [SerializeField]
    [NotNull]
    public GameObject m_cursol;

    [SerializeField]
    [NotNull]
    public GameObject m_badgeObj;


    public void SetButtonEvent(UnityAction _action)
    {
        m_rarityButton.onClick.AddListener(_action);
    }

    public bool SetCursolSelectedState
    {
        set
        {
            m_cursol.SetActive(value);
        }
    }

    /// <summary>
    /// Reuses or adds a QmaBadge, clears it and requests a Number badge with 0, then sets the badge
    /// object active or inactive by value.
    /// </summary>
    public bool SetBadgeEnable 
    {
        set
        {
            QmaBadge badge = m_badgeObj.GetComponent<QmaBadge>();
            
            if(badge == null)
            {
                badge = m_badgeObj.gameObject.AddComponent<QmaBadge>();
            }

            badge.Clear();

            badge.ShowRequest(QmaBadge.Type.Number, 0);

            m_badgeObj.SetActive(value);
        }
    }

}
