/*
 * Holds and shows one weapon's info card: name, price, level, image, attack, defence and tec
 * values, an equipped icon and up to five crystal hole markers. Each property setter stores its
 * value in a serialized field and writes it to the matching UI element straight away.
 * UpdateDisplay runs those setters again with the stored values, so fields set in the inspector
 * reach the UI. weaponType is stored but shown nowhere.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

public class WeaponListInfoPanel : MonoBehaviour
{
    [SerializeField, Space]
    private bool m_equipped = default;
    [SerializeField, NotNull]
    private GameObject m_objEquipIcon = default;
    [SerializeField, NotNull]
    private Text m_textWeaponName = default;
    [SerializeField, Space]
    private string m_weaponName = string.Empty;
    [SerializeField, Space]
    private uint m_price = default;
    [SerializeField, NotNull]
    private Text m_textPrice = default;
    [SerializeField, Space]
    private bool m_priceDisp = default;
    [SerializeField, NotNull]
    private GameObject m_objPrice = default;
    [SerializeField, NotNull]
    private Text m_textWeaponLevel = default;
    [SerializeField, Space]
    private uint m_weaponLevel = 1;
    [SerializeField, NotNull, Space]
    private RawImage m_imageWeapon = default;
    /// <summary>
    /// Not serialized and not shown on any UI element; it is only stored for callers.
    /// </summary>
    private QmaEnums.WeaponType m_weaponType;

    [SerializeField, Space]
    private uint m_atk;

    [SerializeField, NotNull]
    private Text m_textAtk = default;

    [SerializeField, Space]
    private uint m_def;

    [SerializeField, NotNull]
    private Text m_textDef = default;

    /// <summary>
    /// Backing field of the tec property, shown through m_textAct.
    /// </summary>
    [SerializeField, Space]
    private uint m_act;

    [SerializeField, NotNull]
    private Text m_textAct = default;

    [SerializeField, Space]
    private uint m_cristalHoleNum;

    /// <summary>
    /// Markers switched on in order by SetCristalHoleNum.
    /// </summary>
    [SerializeField, NotNull]
    private GameObject[] m_objCristals = default;

    /// <summary>
    /// Upper bound for the stored hole count.
    /// </summary>
    public readonly uint CRISTAL_HOLE_MAX = 5;

    public bool equipped
    {
        set
        {
            m_equipped = value;
            m_objEquipIcon.SetActive(m_equipped);
        }
    }

    public string weaponName
    {
        set
        {
            m_weaponName = value;
            m_textWeaponName.text = m_weaponName;
        }
    }

    public uint price
    {
        set
        {
            m_price = UtilsMath.Clamp(value, 0u, uint.MaxValue);
            m_textPrice.text = m_price.ToString();
        }
        get
        {
            return m_price;
        }
    }

    public bool priceDisp
    {
        set
        {
            m_priceDisp = value;
            m_objPrice.SetActive(m_priceDisp);
        }
        get
        {
            return m_priceDisp;
        }
    }
   
    public uint weaponLevel
    {
        set
        {
            m_weaponLevel = UtilsMath.Clamp(value, 0u, uint.MaxValue);
            m_textWeaponLevel.text = m_weaponLevel.ToString();
        }
        get
        {
            return m_weaponLevel;
        }
    }

    /// <summary>
    /// Write-only; the texture goes straight to the RawImage and is kept in no field, so
    /// UpdateDisplay does not refresh it.
    /// </summary>
    public Texture imageWeapon
    {
        set
        {
            m_imageWeapon.texture = value;
        }
    }

    public QmaEnums.WeaponType weaponType
    {
        get
        {
            return m_weaponType;
        }
        set
        {
            m_weaponType = value;
        }
    }

    public uint atk
    {
        set
        {
            m_atk = UtilsMath.Clamp(value, 0u, uint.MaxValue);
            m_textAtk.text = m_atk.ToString();
        }
        get
        {
            return m_atk;
        }
    }

    public uint def
    {
        set
        {
            m_def = UtilsMath.Clamp(value, 0u, uint.MaxValue);
            m_textDef.text = m_def.ToString();
        }
        get
        {
            return m_def;
        }
    }

    /// <summary>
    /// Reads and writes m_act and m_textAct; there is no separate tec field.
    /// </summary>
    public uint tec
    {
        set
        {
            m_act = UtilsMath.Clamp(value, 0u, uint.MaxValue);
            m_textAct.text = m_act.ToString();
        }
        get
        {
            return m_act;
        }
    }

    public uint cristalHoleNum
    {
        get
        {
            return m_cristalHoleNum;
        }
    }

    public void SetCristalHoleNum(uint num)
    {
        // The stored count is capped at CRISTAL_HOLE_MAX, e.g. 7 stores 5.
        m_cristalHoleNum = System.Math.Max(0, System.Math.Min(CRISTAL_HOLE_MAX, num));

        // The first num markers are enabled and the rest disabled, e.g. num 2 with five markers
        // shows indices 0 and 1 only.
        for (uint i = 0; i < m_objCristals.Length; ++i)
        {
            if (i < num)
            {
                m_objCristals[i].SetActive(true);
            }
            else
            {
                m_objCristals[i].SetActive(false);
            }
        }
    }

    public void UpdateDisplay()
    {
        // Each setter is called with its own field, refreshing text and visibility for values that
        // were set without the setters, such as in the inspector.
        weaponName = m_weaponName;
        price = m_price;
        priceDisp = m_priceDisp;
        atk = m_atk;
        def = m_def;
        tec = m_act;
        weaponLevel = m_weaponLevel;

        equipped = m_equipped;

        SetCristalHoleNum(m_cristalHoleNum);
    }
}
