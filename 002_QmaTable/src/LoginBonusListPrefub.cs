/*
 * One row of the login bonus list. The write-only properties push values directly into the row's
 * labels, icon image and obtained marker. `SetItemData` only stores the instance data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using static ObjNullChecker;

/// <summary>プレハブ：ログインボーナスリスト画面 期間内リスト部分</summary>
public class LoginBonusListPrefub : MonoBehaviour
{

    [SerializeField][NotNull][Header("GameObjects")]    private GameObject m_itemObject = null;
    [SerializeField][NotNull]                           private TextMeshProUGUI m_itemNumTextMeshPro; 
    [SerializeField][NotNull]                           private TextMeshProUGUI m_dateTextMeshPro;
    [SerializeField][NotNull]                           private GameObject m_itemGet; 

    private QmaLoginBonusListInstanceData m_instanceData;


    #region delegate

    public uint ItemNum
    {
        set
        {
            // A value of 3 shows "×3".
            m_itemNumTextMeshPro.text = "×" + value.ToString();
        }
    }

    public uint Date
    {
        set
        {
            // A value of 5 shows "5日目".
            m_dateTextMeshPro.text = value.ToString() + "日目";
        }
    }

    public Sprite ItemImage
    {
        set
        {
            // Looks up the `Image` on every assignment, so `m_itemObject` must carry an `Image`
            // component.
            m_itemObject.GetComponent<Image>().sprite = value;

        }
    }

    public bool GetItem
    {
        set
        {
            // Shows the obtained marker when true and hides it when false.
            m_itemGet.SetActive(value);
        }

    }

    #endregion


    public void SetItemData(QmaLoginBonusListInstanceData data)
    {
        m_instanceData = data;
    }

    /// <summary>報酬IDを元にアイコン画像のパスを取得する</summary>
    /// <returns>Idに対応する報酬アイテム画像へのパス</returns>
    public static string GetItemIconPath()
    {
        // Always returns an empty string.
        string rewardResPath = string.Empty;
        return rewardResPath;
    }
}
