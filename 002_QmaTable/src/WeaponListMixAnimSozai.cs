/*
 * Shows one ingredient weapon by loading the large icon for the detail's weapon_id into the image.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

/// <summary>
/// 武器リスト合成演出での具材のもの
/// </summary>

public class WeaponListMixAnimSozai : MonoBehaviour
{
    [SerializeField, NotNull, Header("GameObjects")]
    private Image m_imageSozai = null;

    public void SetSozaiWeapon(QmaTableTypes.WeaponDetail detail)
    {
        // とりあえず具材は最大サイズで
        m_imageSozai.sprite = IconUtility.weapon.GetSpriteFromId(IconUtility.IconSize.Large, detail.weapon_id);
    }
}
