/*
 * Shows a weapon model by leaving the loading to a QmaAvatarWeaponModel component that is added
 * lazily, then reparenting that component's left- and right-hand objects under anchor transforms
 * chosen by weapon category. SetWeapon destroys the previous hand objects, loads the new model by
 * id, picks the anchors, then activates each hand object, gives it the layer of this object's
 * parent and reparents it. A hand object with no anchor for its category stays where loading put
 * it.
 */
using UnityEngine;
using GameObjectExtensions;

public class WeaponModelDisplay : MonoBehaviour
{
    [SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
    private Transform m_transformShortSwordL;
    [SerializeField, ObjNullChecker.NotNull]
    private Transform
        m_transformShortSwordR,
        m_transformLongSword,
        m_transformLargeSword,
        m_transformShortAx,
        m_transformLongAx,
        m_transformShortSpear,
        m_transformLongSpear,
        m_transformShortClub,
        m_transformLongClub,
        m_transformBowL,
        m_transformBowR,
        m_transformShortRod,
        m_transformLongRod,
        m_transformPick;

    private QmaAvatarWeaponModel m_weaponModel;
    /// <summary>
    /// The component is added on first access and reused afterwards, so repeated SetWeapon calls
    /// share one weapon-model component.
    /// </summary>
    private QmaAvatarWeaponModel WeaponModel
    {
        get
        {
            if (m_weaponModel == null)
            {
                m_weaponModel = gameObject.AddComponent<QmaAvatarWeaponModel>();
            }
            return m_weaponModel;
        }
    }

    public void SetWeapon(QmaTableTypes.WeaponDetail weapon)
    {
        // Old hand objects are destroyed before the new model loads; Unity's Destroy takes effect
        // at the end of the frame.
        if (WeaponModel.objHandL)
        {
            Destroy(WeaponModel.objHandL);
        }
        if (WeaponModel.objHandR)
        {
            Destroy(WeaponModel.objHandR);
        }

        WeaponModel.LoadWeaponModel(weapon.weapon_id);

        Transform parentDefaultL = null;
        Transform parentDefaultR = null;
        // Only ShortSword and Bow have a left-hand anchor. Unlisted categories leave both anchors
        // null, so neither hand object is reparented.
        switch (weapon.category)
        {
            case QmaEnums.WeaponType.ShortSword:
                parentDefaultL = m_transformShortSwordL;    parentDefaultR = m_transformShortSwordR;    break;
            case QmaEnums.WeaponType.LongSword:
                parentDefaultR = m_transformLongSword;      break;
            case QmaEnums.WeaponType.LargeSword:
                parentDefaultR = m_transformLargeSword;     break;
            case QmaEnums.WeaponType.ShortAx:
                parentDefaultR = m_transformShortAx;        break;
            case QmaEnums.WeaponType.LongAx:
                parentDefaultR = m_transformLongAx;         break;
            case QmaEnums.WeaponType.ShortSpear:
                parentDefaultR = m_transformShortSpear;     break;
            case QmaEnums.WeaponType.LongSpear:
                parentDefaultR = m_transformLongSpear;      break;
            case QmaEnums.WeaponType.ShortClub:
                parentDefaultR = m_transformShortClub;      break;
            case QmaEnums.WeaponType.LongClub:
                parentDefaultR = m_transformLongClub;       break;
            case QmaEnums.WeaponType.Bow:
                parentDefaultL = m_transformBowL;
                parentDefaultR = m_transformBowR;           break;
            case QmaEnums.WeaponType.ShortRod:
                parentDefaultR = m_transformShortRod;       break;
            case QmaEnums.WeaponType.LongRod:
                parentDefaultR = m_transformLongRod;        break;
            case QmaEnums.WeaponType.Pick:
                parentDefaultR = m_transformPick;           break;
            default:
                break;
        }

        var width = 1f;

        if (WeaponModel.objHandL)
        {
            WeaponModel.objHandL.SetActive(true);
            // The layer is copied from the parent of this object, because the weapon-model
            // component sits on this same GameObject.
            WeaponModel.objHandL.gameObject.SetLayerRecursively(WeaponModel.transform.parent.gameObject.layer);

            var renderer = WeaponModel.objHandL.GetComponent<Renderer>();
            // Width is the larger of 1 and the length of the renderer's world-space bounds max
            // corner. Example: a max corner of (0.3, 2, 0.4) gives about 2.06. GetComponent must
            // find a Renderer on the hand object.
            width = Mathf.Max(width, renderer.bounds.max.magnitude);

            if (parentDefaultL != null)
            {
                // Passing false keeps the hand object's local position, rotation and scale
                // relative to the new anchor.
                WeaponModel.objHandL.transform.SetParent(parentDefaultL, false);
            }
        }

        if (WeaponModel.objHandR)
        {
            WeaponModel.objHandR.SetActive(true);
            WeaponModel.objHandR.gameObject.SetLayerRecursively(WeaponModel.transform.parent.gameObject.layer);

            var renderer = WeaponModel.objHandR.GetComponent<Renderer>();
            width = Mathf.Max(width, renderer.bounds.max.magnitude);

            if (parentDefaultR != null)
            {
                WeaponModel.objHandR.transform.SetParent(parentDefaultR, false);
            }
        }
    }
}
