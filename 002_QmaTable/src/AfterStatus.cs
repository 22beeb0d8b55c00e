/*
 * Builds a before/after status comparison list and shows it as rows of UI objects. The GetList
 * overloads read fragment, weapon, character, equipment and avatar-item data from response caches
 * and master tables. Each turns that data into a List<object> of param (numeric row), skill
 * (before/after name row) or change (name change row) values. SetNode(List<object>) destroys the
 * rows it made before, clones one template per entry into the m_nodeObj slots, and lets cparam,
 * cskill or cchange fill the clone's child texts, icon and arrow. Awake must run first, because it
 * allocates the 18 slots that SetNode and the equipment padding rely on.
 */
using static ObjNullChecker;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AfterStatus : MonoBehaviour
{
    /// <summary>
    /// Rows currently shown, in list order. Awake fixes the length at 18, which caps how many
    /// entries SetNode can display. A slot is null when it holds no row.
    /// </summary>
    private GameObject[] m_nodeObj;

    /// <summary>
    /// Template cloned for each skill entry. Its children Text_name, Text_after and arrow are
    /// looked up by name.
    /// </summary>
    [SerializeField] [NotNull]
    private GameObject m_skillObj;

    /// <summary>
    /// Template cloned for each param entry. cparam looks up the children Text_name, icon,
    /// Text_now, Text_after and arrow, and also colon when the row has no name.
    /// </summary>
    [SerializeField] [NotNull]
    private GameObject m_paramObj;

    /// <summary>
    /// Template cloned for each change entry, with children Text_name, Text_after and arrow.
    /// </summary>
    [SerializeField] [NotNull]
    private GameObject m_changeObj;

    /// <summary>
    /// Background of every power row. param packs it into a UInt32 through c2u.
    /// </summary>
    [SerializeField]
    private Color Nodebase4power = new Color(113.0f / 255.0f, 53.0f / 255.0f, 223.0f / 255.0f, 255.0f / 255.0f);

    /// <summary>キャラクターのパラメーターID</summary>
    public enum CharacterParameterId
    {
        /// <summary>
        /// Each id given to the character GetList produces at most one row, in list order.
        /// </summary>
        POWER,
        EMBLEM1,
        EMBLEM2,
        EMBLEM3,
    }

    /// <summary>
    /// One character's equipment: a weapon serial and a fragment set. The equipment GetList treats
    /// a null set as empty, and cWeponParam treats serial 0 as the character's default weapon.
    /// </summary>
    public struct equip_t
    {
        public UInt64      wepon;      // 武器シリアル
        public FragmentsSet fragments;  // 欠片
    }

    /// <summary>欠片情報</summary>
    public class cFragmentsParam
    {
        public UInt32       level;      // レベル
        public UInt32   	hp;			// HP.
        public UInt32   	atk;		// 攻撃.
        public UInt32   	def;        // 防御.
        public UInt32   	tec;        // 技
        public UInt32   	mnd;        // 守
        public List<UInt32> skill;      // スキル 欠片

        /// <summary>
        /// Only when both ranks are 0 or above does the fragment GetList add a rank row. -1 hides
        /// it.
        /// </summary>
        public int          rank;       // レンク
        /// <summary>
        /// Read from the limit-break master using rarity and rank. No method here reads it back.
        /// </summary>
        public UInt32       maxlevel;   // レベル限界

        /// <summary>コンストラクタ</summary>
        public cFragmentsParam()
        {
            // All stats stay zero, and the skill list is empty rather than null, so GetList can
            // test Count before reading skill[0].
            skill = new List<UInt32>();
            rank = -1;
        }

        /// <summary>コンストラクタ</summary>
        public cFragmentsParam(UInt32 _level, UInt32 _hp, UInt32 _atk, UInt32 _def, UInt32 _tec, UInt32 _mnd, List<UInt32> _skill, UInt32 _maxlevel, int _rank = -1)
        {
            level = _level;
            hp = _hp;
            atk = _atk;
            def = _def;
            tec = _tec;
            mnd = _mnd;
            // A copy of the caller's list, so later edits to that list do not reach this object.
            skill = new List<UInt32>(_skill);
            maxlevel = _maxlevel;
            rank = _rank;
        }

        /// <summary>コンストラクタ</summary>
        public cFragmentsParam(UInt64 fragmentsSerial)
        {
           // When the cache has no entry for the serial, a new QmaFragmentsData is used instead,
           // and every stat comes from its defaults.
           QmaFragmentsData fragmentData = ResponseCacheBase<FragmentsCache>.Instance.Find(fragmentsSerial);

           if (fragmentData == null)
           {
               fragmentData = new QmaFragmentsData();
           }

           level = (UInt32)fragmentData.Level;
           hp = fragmentData.Hp;
           atk = fragmentData.Atk;
           def = fragmentData.Def;
           tec = fragmentData.Tec;
           mnd = fragmentData.Mnd;
           skill = new List<UInt32>(fragmentData.GetAllSkillList());
           // Looks up the level cap by the fragment's rarity and current rank.
           maxlevel = Master.FragmentsLimitBreakAccessor.Find((UInt32)fragmentData.Detail.rarity, (UInt32)fragmentData.Rank).max_level;
           rank = fragmentData.Rank;
        }

        /// <summary>攻撃力の計算</summary>
        public UInt32 power
        {
            get
            {
                // Power is the plain sum of the five stats. For example, hp 100, atk 20, def 30,
                // tec 10 and mnd 5 give 165.
                return hp + atk + def + tec + mnd;
            }
        }

        /// <summary>セット</summary>
        public void Set(UInt32 _level, UInt32 _hp, UInt32 _atk, UInt32 _def, UInt32 _tec, UInt32 _mnd, List<UInt32> _skill, UInt32 _maxlevel, int _rank = -1)
        {
            level = _level;
            hp = _hp;
            atk = _atk;
            def = _def;
            tec = _tec;
            mnd = _mnd;
            skill = new List<UInt32>(_skill);
            maxlevel = _maxlevel;
            rank = _rank;
        }

        /// <summary>セット</summary>
        public void Set(UInt64 fragmentsSerial)
        {
            QmaFragmentsData fragmentData = ResponseCacheBase<FragmentsCache>.Instance.Find(fragmentsSerial);

            if (fragmentData == null)
            {
                fragmentData = new QmaFragmentsData();
            }
            // This local shadows the field and is only passed on to Set, which assigns the field.
            UInt32 maxlevel = Master.FragmentsLimitBreakAccessor.Find((UInt32)fragmentData.Detail.rarity, (UInt32)fragmentData.Rank).max_level;

            // Sends the cache path through the same assignments as the explicit Set.
            // GetAllSkillList is copied again inside it.
            Set((UInt32)fragmentData.Level, fragmentData.Hp, fragmentData.Atk, fragmentData.Def, fragmentData.Tec, fragmentData.Mnd, fragmentData.GetAllSkillList(), maxlevel, fragmentData.Rank);
        }
    }

    /// <summary>抽象化したパラメータ</summary>
    public struct param_t
    {
        /// <summary>
        /// Five stat values with value semantics. A default instance has all of them at zero.
        /// </summary>
        public UInt32 hp;
        public UInt32 atk;
        public UInt32 def;
        public UInt32 tec;
        public UInt32 mnd;
        public param_t(UInt32 _hp, UInt32 _atk, UInt32 _def, UInt32 _tec, UInt32 _mnd)
        {
            hp = _hp;
            atk = _atk;
            def = _def;
            tec = _tec;
            mnd = _mnd;
        }

        /// <summary>
        /// Same plain sum as cFragmentsParam.power, so the two can be compared or added.
        /// </summary>
        public UInt32 power
        {
            get
            {
                return hp + atk + def + tec + mnd;
            }
        }
        public void set(UInt32 _hp, UInt32 _atk, UInt32 _def, UInt32 _tec, UInt32 _mnd)
        {
            hp = _hp;
            atk = _atk;
            def = _def;
            tec = _tec;
            mnd = _mnd;
        }
        public string powertype
        {
            get
            {
                // Returns the label of the first non-zero stat, checked in the order atk, def,
                // tec, mnd. It falls back to the HP label even when hp is zero too. For example, a
                // sub set holding only tec 12 yields the TEC word.
                if (atk > 0) return ss("WORD_ATK_JP");
                if (def > 0) return ss("WORD_DEF_JP");
                if (tec > 0) return ss("WORD_TEC_JP");
                if (mnd > 0) return ss("WORD_MND_JP");
                return ss("WORD_HP_JP");
            }
        }

        /// <summary>
        /// Writes exactly one field and leaves the others as they were. A sub type outside the five
        /// listed cases changes nothing.
        /// </summary>
        public void SetSubPower(QmaEnums.WeaponSubParamType subtype, UInt32 subpower)
        {
            switch (subtype)
            {
                case QmaEnums.WeaponSubParamType.Hp: hp = subpower; break;
                case QmaEnums.WeaponSubParamType.Atk: atk = subpower; break;
                case QmaEnums.WeaponSubParamType.Def: def = subpower; break;
                case QmaEnums.WeaponSubParamType.Tec: tec = subpower; break;
                case QmaEnums.WeaponSubParamType.Mnd: mnd = subpower; break;
            }
        }

        //こう使う
        public static param_t operator +(param_t a, param_t b)
        {
            // Adds field by field. The equipment GetList uses it to sum weapon base, sub and bonus
            // with every fragment slot.
            return new param_t(a.hp + b.hp, a.atk + b.atk, a.def + b.def, a.tec + b.tec, a.mnd + b.mnd);
        }


    }

    /// <summary>
    /// One numeric row. now is the value after the change and pre the value before it. arrow picks
    /// between before→after and ▲/▼ difference display. backcolor 0 means the template keeps its
    /// background.
    /// </summary>
    public struct param
    {
        public param(string n, QmaEnums.Emblem t, int c, int p, bool _a, UInt32 _backcolor = 0, bool _diff = false)
        {
            this.name = n.Clone() as string;
            this.atk_type = t;
            this.now = c;
            this.pre = p;
            this.arrow = _a;
            this.backcolor = _backcolor;
            // diff is true whenever the values differ. A caller can also force it to true, so a
            // row counts as changed even when the values are equal.
            this.diff = _diff || c != p;
        }
        /// <summary>
        /// Callers pass 0 here for plain stat rows. cparam gives an icon and a % suffix only to
        /// Red, Blue and Green.
        /// </summary>
        public param(string n, int t, int c, int p, bool _a, UInt32 _backcolor = 0, bool _diff = false)
        {
            this.name = n.Clone() as string;
            this.atk_type = (QmaEnums.Emblem)t;
            this.now = c;
            this.pre = p;
            this.arrow = _a;
            this.backcolor = _backcolor;
            this.diff = _diff || c != p;
        }
        public param(string n, QmaEnums.Emblem t, int c, int p, bool _a, UnityEngine.Color _backcolor, bool _diff = false)
        {
            this.name = n.Clone() as string;
            this.atk_type = t;
            this.now = c;
            this.pre = p;
            this.arrow = _a;
            // The Color overloads store the colour packed as RGBA in one UInt32.
            this.backcolor = c2u(_backcolor);
            this.diff = _diff || c != p; ;
        }
        public param(string n, int t, int c, int p, bool _a, UnityEngine.Color _backcolor, bool _diff = false)
        {
            this.name = n.Clone() as string;
            this.atk_type = (QmaEnums.Emblem)t;
            this.now = c;
            this.pre = p;
            this.arrow = _a;
            this.backcolor = c2u(_backcolor);
            this.diff = _diff || c != p;
        }
        /// <summary>
        /// Unpacks RGBA from the high byte downward. For example, 0xFF000080 gives r = 1, g = 0, b
        /// = 0, a ≈ 0.502.
        /// </summary>
        public static UnityEngine.Color u2c(UInt32 d)
        {
            return new UnityEngine.Color(
                ((float)(d >> 24 & 0xff) / 255.0f),
                ((float)(d >> 16 & 0xff) / 255.0f),
                ((float)(d >> 8 & 0xff) / 255.0f),
                ((float)(d >> 0 & 0xff) / 255.0f));
        }
        /// <summary>
        /// Each channel is scaled by 255 and truncated, so 0.5 becomes 127. A fully transparent
        /// black packs to 0, and cparam reads 0 as "no background colour".
        /// </summary>
        public static UInt32 c2u(UnityEngine.Color c)
        {
            return ((UInt32)(c.r * 255.0f) << 24 |
                    (UInt32)(c.g * 255.0f) << 16 |
                    (UInt32)(c.b * 255.0f) << 8 |
                    (UInt32)(c.a * 255.0f));
        }


        public string name;
        public QmaEnums.Emblem atk_type;
        public int now;
        public int pre;
        public bool arrow;
        /// <summary>
        /// Zero is the "leave background alone" value that cparam checks.
        /// </summary>
        public UInt32 backcolor;
        public bool diff;

        public UnityEngine.Color BackColor
        {
            get
            {
                return u2c(this.backcolor);
            }

        }
    }

    /// <summary>
    /// One skill row. When the before and after names match, arrow is false and affter is cleared,
    /// so only one name shows. For example, skill("Fire", "Fire") gives arrow false and affter
    /// empty. Null names become empty strings.
    /// </summary>
    public struct skill
    {
        public skill(string _n, string _t, bool _aw = false)
        {
            name = _n != null ? _n.Clone() as string : string.Empty;
            affter = _t != null ? _t.Clone() as string : string.Empty;
            // Compared after null has been turned into empty, so null and empty count as the same
            // name.
            arrow = affter != name;
            if (!arrow) affter = string.Empty;
            afterwhite = _aw;
        }

        public string name;
        public string affter;
        public bool arrow;
        public bool afterwhite;
    }

    /// <summary>
    /// Same equal-means-no-arrow rule as skill, without the colour flag.
    /// </summary>
    public struct change
    {
        public change(string n, string a)
        {
            name = n != null ? n.Clone() as string : string.Empty;
            affter = a != null ? a.Clone() as string : string.Empty;
            arrow = name != affter;
            if (!arrow) affter = string.Empty;
        }

        public string name;
        public string affter;
        public bool arrow;
    }

    /// <summary>
    /// A weapon's stats split into base, sub and bonus sets, plus a rank. Callers set rank to -1 to
    /// pick the swap layout in GetList(cWeponParam, cWeponParam).
    /// </summary>
    public class cWeponParam
    {
        public param_t    basis;
        public param_t    sub;
        public param_t    bounus;
        public int        rank;

        /// <summary>コンストラクタ</summary>
        public cWeponParam()
        {
        }

        public cWeponParam(QmaEnums.CharaId charaId, ulong _weponSerial)
        {
            // The lookup runs even for serial 0, but its result is used only in the non-zero
            // branch.
            QmaWeaponInstanceData wepondata = ResponseCacheBase<WeaponCache>.Instance.Find(_weponSerial);
            // Serial 0 takes stats from the character's default weapon in the master tables: only
            // base atk and one sub stat at its maximum value. Bonus stays zero, and rank stays at
            // its default of 0.
            if (_weponSerial == 0)
            {
                QmaTableTypes.CharacterDetail characterDetail = Master.CharacterAccessor.Find(charaId);
                QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(characterDetail.default_weapon_id);
                basis.atk = weaponDetail.atk;

                sub.SetSubPower(weaponDetail.sub_type, weaponDetail.sub_max);
            }
            else
            {
                // A serial that is not in the cache gives all-zero stats and rank 0.
                if (wepondata == null)
                {
                    basis.set(0, 0, 0, 0, 0);
                    sub.set(0, 0, 0, 0, 0);
                    bounus.set(0, 0, 0, 0, 0);
                    rank = 0;
                }
                else
                {
                    basis.set(wepondata.Hp, wepondata.Atk, wepondata.Def, wepondata.Tec, wepondata.Mnd);
                    sub.set(wepondata.SubHp, wepondata.SubAtk, wepondata.SubDef, wepondata.SubTec, wepondata.SubMnd);
                    bounus.set(wepondata.BonusHp, wepondata.BonusAtk, wepondata.BonusDef, wepondata.BonusTec, wepondata.BonusMnd);
                    // Rank holds the instance's level.
                    rank = (int)wepondata.level;
                }
            }
        }

        /// <summary>コンストラクタ</summary>
        public cWeponParam(UInt32 baseAtk, UInt32 subHp, UInt32 subAtk, UInt32 subDef, UInt32 subTec, UInt32 subMnd, int level = -1, UInt32 baseHp = 0, UInt32 baseDef = 0, UInt32 baseTec = 0, UInt32 baseMnd = 0)
        {
            // Fills only base and sub. Bonus keeps its zero default, and level -1 (the default)
            // selects the swap layout.
            basis.set(baseHp, baseAtk, baseDef, baseTec, baseMnd);
            sub.set(subHp, subAtk, subDef, subTec, subMnd);
            rank = level;
        }

        /// <summary>セット</summary>
        public void set(UInt32 baseAtk, UInt32 subHp, UInt32 subAtk, UInt32 subDef, UInt32 subTec, UInt32 subMnd, int level = -1, UInt32 baseHp = 0, UInt32 baseDef = 0, UInt32 baseTec = 0, UInt32 baseMnd = 0)
        {
            basis.set(baseHp, baseAtk, baseDef, baseTec, baseMnd);
            sub.set(subHp, subAtk, subDef, subTec, subMnd);
            rank = level;
        }
    }

    /// <summary>
    /// Writes one param into a cloned param row.
    /// </summary>
    private class cparam
    {
        private AfterStatus.param data;
        public cparam(AfterStatus.param d)
        {
            data = d;
        }
        public void set(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            // transform.Find returns null for a missing child, so a template without any of these
            // children throws here.
            TextMeshProUGUI name_text = obj.transform.Find("Text_name").gameObject.GetComponent<TextMeshProUGUI>();
            Image atk_icon = obj.transform.Find("icon").gameObject.GetComponent<Image>();
            TextMeshProUGUI now = obj.transform.Find("Text_now").gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI after = obj.transform.Find("Text_after").gameObject.GetComponent<TextMeshProUGUI>();
            GameObject arrow = obj.transform.Find("arrow").gameObject;
            // The arrow's starting visibility. The arrow branch below can hide it again.
            arrow.active = data.arrow;

            // The % suffix and attribute colour apply only to emblem rows. Any other type disables
            // the icon and drops the suffix.
            string icon_text = "%";
            Color iconColor = ColorDefine.Get("DefaultPoint");
            switch (data.atk_type)
            {
                case QmaEnums.Emblem.Red:
                    iconColor = ColorDefine.Get("Attribute_1");
                    break;
                case QmaEnums.Emblem.Blue:
                    iconColor = ColorDefine.Get("Attribute_2");
                    break;
                case QmaEnums.Emblem.Green:
                    iconColor = ColorDefine.Get("Attribute_3");
                    break;
                default:
                    atk_icon.enabled = false;
                    icon_text = string.Empty;
                    break;
            }
            // Reads the enabled flag after the switch, so the sprite and name colour are set only
            // for the three emblem types, and only if the template's icon started enabled.
            if (atk_icon.enabled)
            {
                atk_icon.sprite = IconUtility.attackType.GetSpriteSmall(data.atk_type);
                name_text.color = iconColor;
            }

            name_text.text = data.name;
            // An empty name marks a placeholder row: the colon is hidden and the before value is
            // blank. Placeholders carry pre = now = 0 with diff false, so the after text below
            // also comes out empty.
            if (data.name == string.Empty)
            {
                GameObject colon = obj.transform.Find("colon").gameObject;
                colon.SetActive(false);
                now.text = string.Empty;
            }
            else
            {
                now.text = string.Format("{0}{1}", data.pre, icon_text);
            }

            // Arrow mode shows the after value itself, coloured by direction. For example, pre 120
            // and now 150 shows "120" then "150" in StatusPlus. Equal values with diff set use the
            // default colour. Equal values without diff blank the after text and hide the arrow.
            if (data.arrow)
            {
                if (data.now > data.pre)
                {
                    after.text = string.Format("{0}{1}", data.now, icon_text);
                    after.color = ColorDefine.Get("StatusPlus");
                }
                else if (data.now < data.pre)
                {
                    after.text = string.Format("{0}{1}", data.now, icon_text);
                    after.color = ColorDefine.Get("StatusMinus");
                }
                else if (data.diff)
                {
                    after.text = string.Format("{0}{1}", data.now, icon_text);
                    after.color = ColorDefine.Get("DefaultPoint");
                }
                else
                {
                    after.text = string.Empty;
                    arrow.active = false;
                }
            }
            else
            {
                // Difference mode shows only the change. For example, pre 120 and now 150 gives
                // "▲30", and now 90 gives "▼30". Equal values show nothing.
                if (data.now > data.pre)
                {
                    after.text = string.Format("▲{0}{1}", data.now - data.pre, icon_text);
                    after.color = ColorDefine.Get("StatusPlus");
                }
                else if (data.now < data.pre)
                {
                    after.text = string.Format("▼{0}{1}", data.pre - data.now, icon_text);
                    after.color = ColorDefine.Get("StatusMinus");
                }
                else
                {
                    after.text = string.Empty;
                }
            }

            // Colour 0 leaves the template background as it is, and so does a row object with no
            // Image.
            if (data.backcolor != 0)
            {
                Image backImage = obj.GetComponent<Image>();
                if (backImage != null)
                {
                    backImage.color = data.BackColor;
                }
            }

            // Templates are deactivated in Awake, so clones start inactive and only appear once
            // filled here.
            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Writes one skill into a cloned skill row.
    /// </summary>
    private class cskill
    {
        private AfterStatus.skill data;
        public cskill(AfterStatus.skill d)
        {
            data = d;
        }
        public void set(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            TextMeshProUGUI name_text = obj.transform.Find("Text_name").gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI after = obj.transform.Find("Text_after").gameObject.GetComponent<TextMeshProUGUI>();
            // Recolours the after text only when afterwhite is set. Otherwise it keeps the
            // template's colour.
            if (data.afterwhite)
            {
                after.color = ColorDefine.Get("DefaultMagica");
            }
            GameObject arrow = obj.transform.Find("arrow").gameObject;
            arrow.active = data.arrow;

            name_text.text = data.name;
            after.text = data.affter;

            obj.SetActive(true);
        }
    }

    /// <summary>
    /// Writes one change into a cloned change row. The arrow shows only when the two names differ.
    /// </summary>
    private class cchange
    {
        private AfterStatus.change data;
        public cchange(AfterStatus.change d)
        {
            data = d;
        }
        public void set(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }

            TextMeshProUGUI name_text = obj.transform.Find("Text_name").gameObject.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI after = obj.transform.Find("Text_after").gameObject.GetComponent<TextMeshProUGUI>();
            GameObject arrow = obj.transform.Find("arrow").gameObject;

            name_text.text = data.name;
            after.text = data.affter;
            arrow.active = data.arrow;

            obj.SetActive(true);
        }
    }
    /// <summary>
    /// Shows a single row comparing the names of two avatar items, looked up by id.
    /// </summary>
    public void SetNodeAvatarParts(UInt32 current, UInt32 target)
    {
        List<object> avatar = GetListAvatarParts(current, target);
        SetNode(avatar);
    }

    public void SetNode(cFragmentsParam current, cFragmentsParam target, bool bArrow = false)
    {
        List<object> aftercontents = GetList(current, target, bArrow);

        SetNode(aftercontents);
    }

    /// <summary>
    /// Looks both fragments up again by serial through the cache instead of reading the passed
    /// objects. A null side becomes serial 0. Unless brank is set, both ranks become -1, which
    /// drops the rank row.
    /// </summary>
    public void SetNode(QmaFragmentsData current, QmaFragmentsData target, bool bArrow = true, bool brank = false)
    {
        UInt64 currentSerial = 0;
        UInt64 targetSerial = 0;

        if (current != null)
            currentSerial = current.SerialId;

        if (target != null)
            targetSerial = target.SerialId;

        AfterStatus.cFragmentsParam cl = new AfterStatus.cFragmentsParam(currentSerial);
        AfterStatus.cFragmentsParam tl = new AfterStatus.cFragmentsParam(targetSerial);

        if (!brank)
        {
            cl.rank = -1;
            tl.rank = -1;
        }
        SetNode(cl, tl, bArrow);
    }

    /// <summary>
    /// Forcing rank to -1 makes GetList use the arrow layout, with the sub stat shown as a text
    /// row.
    /// </summary>
    public void SetNodeSwapWepon(QmaEnums.CharaId charaId, UInt64 currentSerial, UInt64 targetSerial)
    {
        AfterStatus.cWeponParam cl = new AfterStatus.cWeponParam(charaId, currentSerial);
        AfterStatus.cWeponParam tl = new AfterStatus.cWeponParam(charaId, targetSerial);
        cl.rank = tl.rank = -1;
        SetNode(GetList(cl, tl));
    }

    /// <summary>
    /// Shows n blank placeholder rows.
    /// </summary>
    public void SetNode(int n)
    {
        SetNode(GetList(n));
    }

    public void SetNode(QmaCharacterInstanceData current, QmaCharacterInstanceData affter, List<CharacterParameterId> displist = null)
    {
        SetNode(GetList(current, affter, displist));
    }

    public void SetNode(QmaEnums.CharaId charaId, equip_t current, equip_t target)
    {
        SetNode(GetList(charaId, current, target));
    }


    /// <summary>
    /// The same struct value is added n times, and each Add boxes its own copy. If n is 0 or less,
    /// the list is empty.
    /// </summary>
    public List<object> GetList(int n)
    {
        List<object> aftercontents = new List<object>();
        param noparm;
        noparm = new param(string.Empty, QmaEnums.Emblem.None, 0, 0, false);
        for (int cnt = 0; cnt < n; cnt++)
        {
            aftercontents.Add(noparm);
        }

        return aftercontents;
    }

    /// <summary>キャラのステータスリストを取得</summary>
    public List<object> GetList(QmaCharacterInstanceData current, QmaCharacterInstanceData affter, List<CharacterParameterId> displist = null)
    {
        // With no list given, shows power and then the red, blue and green emblem bonuses, in that
        // order.
        if (displist == null)
        {
            displist = new List<CharacterParameterId>();
            displist.Add(CharacterParameterId.POWER);
            displist.Add(CharacterParameterId.EMBLEM1);
            displist.Add(CharacterParameterId.EMBLEM2);
            displist.Add(CharacterParameterId.EMBLEM3);
        }

        List<object> aftercontents = new List<object>();
        // When the two characters differ, every row is forced to count as changed, so equal values
        // still show in before→after form.
        bool backcolor = current != null && current.CharaId != affter.CharaId;

        foreach (var disp in displist)
        {
            QmaEnums.Emblem emblem_t = QmaEnums.Emblem.None;
            int pre = 0;
            int now = 0;

            // With no current character, every requested id gives a blank row. Its values are
            // equal and diff is false, so cparam hides the arrow.
            if (current == null)
            {
                param emblem_no;
                emblem_no = new param(string.Empty, QmaEnums.Emblem.None, 0, 0, true);
                aftercontents.Add(emblem_no);
            }
            else
            {
                switch (disp)
                {
                    case CharacterParameterId.POWER:
                        param power;
                        // now comes from the after character and pre from the current one.
                        // continue skips the emblem lookup below.
                        power = new param(ss("WORD_POWER_JP"), QmaEnums.Emblem.None, (int)ResponseCacheUtil.GetCharacterPower(affter.CharaId), (int)ResponseCacheUtil.GetCharacterPower(current.CharaId), true, Nodebase4power, backcolor);
                        aftercontents.Add(power);
                        continue;
                    case CharacterParameterId.EMBLEM1:
                        emblem_t = QmaEnums.Emblem.Red;
                        break;
                    case CharacterParameterId.EMBLEM2:
                        emblem_t = QmaEnums.Emblem.Blue;
                        break;
                    case CharacterParameterId.EMBLEM3:
                        emblem_t = QmaEnums.Emblem.Green;
                        break;
                    // An id outside the four listed adds no row.
                    default: continue;
                }
                // Each side's bonus for this emblem colour comes from that character's own
                // fragment set.
                pre = (int)ResponseCacheUtil.GetEmblemBonus(current.GetFragmentsSet(), emblem_t);
                now = (int)ResponseCacheUtil.GetEmblemBonus(affter.GetFragmentsSet(), emblem_t);

                param emblem;
                emblem = new param(ss("WORD_EMBLEM_JP"), emblem_t, now, pre, true, 0, backcolor);
                aftercontents.Add(emblem);
            }
        }

        return aftercontents;
    }
    /// <summary>欠片情報のステータスリストを取得</summary>
    public List<object> GetList(cFragmentsParam cl, cFragmentsParam tl, bool _bArrow = true)
    {
        if (cl == null)
        {
            cl = new cFragmentsParam();
        }
        if (tl == null)
        {
            tl = new cFragmentsParam();
        }

        // Estimates how many grid rows fit in the parent: (height + spacing) / (cell + spacing),
        // truncated. For example, height 300, cell 60 and spacing 10 gives 310 / 70 = 4, so every
        // row shows. Height 200 gives 3, which drops the HP, TEC, MND and rank rows. A
        // GridLayoutGroup on this object is required once the parent has a RectTransform.
        GameObject popParent = this.transform.parent.gameObject;

        RectTransform parentRect = popParent.GetComponent<RectTransform>();
        int nMax = 4;
        if (parentRect != null)
        {
            GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
            float height = parentRect.rect.height;
            nMax = (int)((height + grid.spacing.y) / (grid.cellSize.y + grid.spacing.y));
        }

        List<object> aftercontents = new List<object>();

        // The power row gets the power background and diff false, so it shows only real changes.
        aftercontents.Add(new AfterStatus.param(ss("WORD_POWER_JP"), 0, (int)tl.power, (int)cl.power, _bArrow, Nodebase4power,false));
        if (nMax >= 4)
            aftercontents.Add(new AfterStatus.param(ss("WORD_HP_JP"), 0, (int)tl.hp, (int)cl.hp, _bArrow));
        aftercontents.Add(new AfterStatus.param(ss("WORD_ATK_JP"), 0, (int)tl.atk, (int)cl.atk, _bArrow));
        aftercontents.Add(new AfterStatus.param(ss("WORD_DEF_JP"), 0, (int)tl.def, (int)cl.def, _bArrow));
        if (nMax >= 4)
            aftercontents.Add(new AfterStatus.param(ss("WORD_TEC_JP"), 0, (int)tl.tec, (int)cl.tec, _bArrow));
        if (nMax >= 4)
            aftercontents.Add(new AfterStatus.param(ss("WORD_MND_JP"), 0, (int)tl.mnd, (int)cl.mnd, _bArrow));

        // Only the first skill on each side is compared. An empty list or id 0 gives an empty
        // name.
        UInt32 preskill = 0;
        UInt32 affterskill = 0;
        if (cl.skill.Count > 0) preskill = cl.skill[0];
        if (tl.skill.Count > 0) affterskill = tl.skill[0];

        string skillPre = string.Empty;
        if (preskill != 0)
        {
            skillPre = Master.SkillAccessor.Find(preskill).name;
        }

        string skillAffter = string.Empty;
        if (affterskill != 0)
        {
            skillAffter = Master.SkillAccessor.Find(affterskill).name;
        }

        aftercontents.Add(new AfterStatus.skill(skillPre, skillAffter));
        // A rank row needs room for at least four rows and known ranks (0 or above) on both sides.
        if (nMax >= 4 && tl.rank >= 0 && cl.rank >= 0)
        {
            aftercontents.Add(new AfterStatus.param(ss("WORD_RANK_JP"), 0, tl.rank, cl.rank, _bArrow));
        }
        return aftercontents;
    }


    /// <summary>武器情報のステータスリストを取得</summary>
    public List<object> GetList(cWeponParam current, cWeponParam target)
    {
        // A null side becomes an all-zero weapon with rank 0, which does not select the rank below
        // 0 layout.
        if (current == null)
        {
            current = new cWeponParam();
        }
        if (target == null)
        {
            target = new cWeponParam();
        }

        List<object> aftercontents = new List<object>();

        // A current rank below 0 gives the swap layout, in arrow mode: total power (base + sub,
        // bonus left out), base atk as weapon power, and the sub stats as a text row. Otherwise
        // the rows are in difference mode: total power, weapon power, sub stat and rank.
        if (current.rank < 0)
        {
            aftercontents.Add(new AfterStatus.param(ss("WORD_POWER_JP"), 0, (int)(target.basis.power + target.sub.power), (int)(current.basis.power + current.sub.power), true, Nodebase4power));
            aftercontents.Add(new AfterStatus.param(ss("WORD_WEPON_POWER_JP"), 0, (int)target.basis.atk, (int)current.basis.atk, true));

            string skillPre = string.Empty;
            // Builds text such as "<TEC word>+12" from the label of the first non-zero sub stat
            // and the sum of all sub stats.
            skillPre = string.Format("{0}+{1}", current.sub.powertype, current.sub.power);
            string skillTarget = string.Empty;
            skillTarget = string.Format("{0}+{1}", target.sub.powertype, target.sub.power);
            aftercontents.Add(new AfterStatus.skill(skillPre, skillTarget, true));
        }
        else
        {
            aftercontents.Add(new AfterStatus.param(ss("WORD_POWER_JP"), 0, (int)(target.basis.power + target.sub.power), (int)(current.basis.power + current.sub.power), false, Nodebase4power));
            aftercontents.Add(new AfterStatus.param(ss("WORD_WEPON_POWER_JP"), 0, (int)target.basis.atk, (int)current.basis.atk, false));
            // The label comes from the target's sub type, while the current value is the sum of
            // all of the current weapon's sub stats, whatever their type.
            aftercontents.Add(new AfterStatus.param(target.sub.powertype, 0, (int)target.sub.power, (int)current.sub.power, false));
            aftercontents.Add(new AfterStatus.param(ss("WORD_RANK_JP"), 0, (int)target.rank, (int)current.rank, false));
        }

        return aftercontents;
    }

    /// <summary>キャラのウェポン情報のステータスリストを取得</summary>
    public List<object> GetList(QmaEnums.CharaId charaId, equip_t current, equip_t target)
    {
        var aftercontents = new List<object>();

        param_t curBase;
        curBase = new param_t();
        param_t affBase;
        affBase = new param_t();

        // 欠片情報
        if (current.fragments == null)
        {
            current.fragments = new FragmentsSet();
        }
        if (target.fragments == null)
        {
            target.fragments = new FragmentsSet();
        }

        // ウェポン情報
        cWeponParam curWepon = new cWeponParam(charaId, current.wepon);
        cWeponParam affWepon = new cWeponParam(charaId, target.wepon);

        // Each side's total starts from weapon base + sub + bonus. The loop below then adds the
        // fragments.
        curBase = (curWepon.basis + curWepon.sub + curWepon.bounus);
        affBase = (affWepon.basis + affWepon.sub + affWepon.bounus);
        
        // Always four fragment slots. A slot whose serial has no cache entry adds the
        // QmaFragmentsData defaults.
        for (int n = 0; n < 4; ++n)
        {
            cFragmentsParam pre = new cFragmentsParam(current.fragments.GetSerialByIndex(n));
            cFragmentsParam affter = new cFragmentsParam(target.fragments.GetSerialByIndex(n));

            param_t preBase = new param_t(pre.hp, pre.atk, pre.def, pre.tec, pre.mnd);
            param_t affBase2 = new param_t(affter.hp, affter.atk, affter.def, affter.tec, affter.mnd);

            curBase += preBase;
            affBase += affBase2;
        }

        // Skills come from the weapon instances. When a lookup finds nothing, that side adds no
        // skill names.
        QmaWeaponInstanceData currentData = ResponseCacheBase<WeaponCache>.Instance.Find(current.wepon);
        QmaWeaponInstanceData targetData = ResponseCacheBase<WeaponCache>.Instance.Find(target.wepon);

        aftercontents.Add(new AfterStatus.param(ss("WORD_POWER_JP"), 0, (int)affBase.power, (int)curBase.power, true, Nodebase4power));
        aftercontents.Add(new AfterStatus.param(ss("WORD_HP_JP"), 0, (int)affBase.hp, (int)curBase.hp, true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_ATK_JP"), 0, (int)affBase.atk, (int)curBase.atk, true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_DEF_JP"), 0, (int)affBase.def, (int)curBase.def, true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_TEC_JP"), 0, (int)affBase.tec, (int)curBase.tec, true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_MND_JP"), 0, (int)affBase.mnd, (int)curBase.mnd, true));
        // The three emblem rows use each side's fragment set, not the weapon.
        aftercontents.Add(new AfterStatus.param(ss("WORD_EMBLEM_JP"), QmaEnums.Emblem.Red, (int)ResponseCacheUtil.GetEmblemBonus(target.fragments, QmaEnums.Emblem.Red), (int)ResponseCacheUtil.GetEmblemBonus(current.fragments, QmaEnums.Emblem.Red), true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_EMBLEM_JP"), QmaEnums.Emblem.Blue, (int)ResponseCacheUtil.GetEmblemBonus(target.fragments, QmaEnums.Emblem.Blue), (int)ResponseCacheUtil.GetEmblemBonus(current.fragments, QmaEnums.Emblem.Blue), true));
        aftercontents.Add(new AfterStatus.param(ss("WORD_EMBLEM_JP"), QmaEnums.Emblem.Green, (int)ResponseCacheUtil.GetEmblemBonus(target.fragments, QmaEnums.Emblem.Green), (int)ResponseCacheUtil.GetEmblemBonus(current.fragments, QmaEnums.Emblem.Green), true));

        int count = (currentData != null) ? currentData.Skill.Count : 0;
        int targetnum = (targetData != null) ? targetData.Skill.Count : 0;

        // Runs to the longer of the two lists. For example, 2 current skills and 3 target skills
        // give 3 rows, and the third has an empty before name.
        for (int n = 0; n < count || n < targetnum; n++)
        {
            UInt32 preskill = 0;
            UInt32 affterskill = 0;
            if (n < count)
            {
                preskill = currentData.Skill[n];
            }

            if (n < targetnum)
            {
                affterskill = targetData.Skill[n];
            }


            string skillPre = string.Empty;
            string skillAffter = string.Empty;
            if (preskill != 0)
            {
                skillPre = Master.SkillAccessor.Find(preskill).name;
            }
            if (affterskill != 0)
            {
                skillAffter = Master.SkillAccessor.Find(affterskill).name;
            }

            skill skillParam;
            skillParam = new skill(skillPre, skillAffter);

            aftercontents.Add(skillParam);
        }

        // Pads with blank rows up to the slot count (18 after Awake), so unused slots render as
        // empty rows. A list already that long gets no padding.
        for (var mor = (int)aftercontents.Count; mor < m_nodeObj.Length; ++mor)
        {
            param emblem_no;
            emblem_no = new param(string.Empty, QmaEnums.Emblem.None, 0, 0, false);
            aftercontents.Add(emblem_no);
        }

        return aftercontents;
    }

    /// <summary>アバターウェポン情報のステータスリストを取得</summary>
    public List<object> GetListAvatarParts(UInt32 current, UInt32 target)
    {
        List<object> aftercontents = new List<object>();

        // Both ids are looked up in the avatar item master, and only their names are used.
        QmaTableTypes.AvatarItemDetail currentData = Master.AvatarItemAccessor.Find(current);
        QmaTableTypes.AvatarItemDetail targetData = Master.AvatarItemAccessor.Find(target);

        aftercontents.Add(new AfterStatus.change(currentData.name, targetData.name));

        return aftercontents;
    }

    /// <summary>
    /// Rebuilds the visible rows from a list made by any GetList overload.
    /// </summary>
    public void SetNode(List<object> contetns)
    {
        // 初期化
        for (int n = 0; n < m_nodeObj.Length; n++)
        {
            // Clears every slot before refilling it. Unity destroys the objects at the end of the
            // frame, but the slot is nulled at once.
            if (m_nodeObj[n] != null)
            {
                Destroy(m_nodeObj[n]);
                m_nodeObj[n] = null;
            }
        }
        int workcount = 0;
        foreach (var node in contetns)
        {
            // Matches the exact boxed type. Unrecognised entries are skipped without using up a
            // slot.
            if (node.GetType() == typeof(AfterStatus.param))
            {
                // Clones the template and attaches it with worldPositionStays false, so the layout
                // on this object positions it.
                m_nodeObj[workcount] = GameObject.Instantiate(m_paramObj) as GameObject;
                m_nodeObj[workcount].transform.SetParent(this.transform, false);
                var nodecontent = new AfterStatus.cparam((AfterStatus.param)node);
                nodecontent.set(m_nodeObj[workcount]);
            }
            else if (node.GetType() == typeof(AfterStatus.skill))
            {
                m_nodeObj[workcount] = GameObject.Instantiate(m_skillObj) as GameObject;
                m_nodeObj[workcount].transform.SetParent(this.transform, false);
                var nodecontent = new AfterStatus.cskill((AfterStatus.skill)node);
                nodecontent.set(m_nodeObj[workcount]);
            }
            else if (node.GetType() == typeof(AfterStatus.change))
            {
                m_nodeObj[workcount] = GameObject.Instantiate(m_changeObj) as GameObject;
                m_nodeObj[workcount].transform.SetParent(this.transform, false);
                var nodecontent = new AfterStatus.cchange((AfterStatus.change)node);
                nodecontent.set(m_nodeObj[workcount]);
            }
            else
            {
                continue;
            }
            ++workcount;
            // Stops once all slots are filled. Any remaining entries are dropped.
            if (workcount >= m_nodeObj.Length)
            {
                break;
            }
        }
    }


    // Use this for initialization
    void Awake()
    {
        // Hides the templates so only clones show. Clones inherit the inactive state until a
        // filler activates them.
        m_paramObj.SetActive(false);
        m_skillObj.SetActive(false);
        // Fixed capacity for rows. SetNode and the equipment padding both read this length.
        m_nodeObj = new GameObject[18];
    }
    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Returns the display word stored under the given key in the string master.
    /// </summary>
    static string ss(string wordkey)
    {
        return Master.StringAccessor.Find(wordkey).str;
    }
    // Update is called once per frame
    void Update()
    {
    }
}
