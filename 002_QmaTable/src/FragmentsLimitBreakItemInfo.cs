/*
 * Fills an item row with an icon for one of three item colours and a count. SetItemType maps the
 * enum value to a fixed sprite path, loads the sprite through AbUtil.CreateResourceDefault and
 * writes the count through the write-only SetItemNum property.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using TMPro;

/// <summary>
/// 限界突破コンポーネント
/// アタッチ場所：fragmentsLimitBreakItemInfo
/// </summary>
public class FragmentsLimitBreakItemInfo : MonoBehaviour
{
    [SerializeField, NotNull, Header("GameObjects")] private Image m_itemTypeImage;
    [SerializeField, NotNull] private TextMeshProUGUI m_itemNumText;

    /// <summary>おまじない赤のレアリティ画像パス</summary>
    private string redItemPath    = "SceneData/Icon/small/CardRankup_1.png";

    /// <summary>おまじない青のレアリティ画像パス</summary>
    private string blueItemPath   = "SceneData/Icon/small/CardRankup_2.png";

    /// <summary>おまじない緑のレアリティ画像パス</summary>
    private string greenItemPath  = "SceneData/Icon/small/CardRankup_3.png";

    /// <summary>
    /// Write-only: assigning a count rewrites the text and stores nothing.
    /// </summary>
    private uint SetItemNum
    {
        set
        {
            m_itemNumText.text = value.ToString();
        }
    }

    /// <summary>
    /// 使用おまじないのレアリティ画像と個数を表示します
    /// </summary>
    /// <param name="_itemType"></param>
    /// <param name="_itemNum"></param>
    public void SetItemType(QmaEnums.FragmentsLimitBreakItemSetting _itemType, uint _itemNum)
    {
        string _imagePath = string.Empty;

        // Any value other than the three colour ids leaves the path empty when the load below
        // runs.
        switch(_itemType)
        {
            case QmaEnums.FragmentsLimitBreakItemSetting.RedItemId:
                _imagePath = redItemPath;
                break;
            case QmaEnums.FragmentsLimitBreakItemSetting.BlueItemId:
                _imagePath = blueItemPath;
                break;
            case QmaEnums.FragmentsLimitBreakItemSetting.GreenItemId:
                _imagePath = greenItemPath;
                break;
        }
        // The sprite is loaded again on every call; nothing is cached here.
        Sprite imageSprite = AbUtil.CreateResourceDefault<Sprite>(_imagePath);

        m_itemTypeImage.sprite = imageSprite;

        SetItemNum = _itemNum;
    }
}
