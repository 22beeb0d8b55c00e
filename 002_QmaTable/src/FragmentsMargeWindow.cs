/*
 * Previews the result of merging material fragments into a base fragment before the merge is
 * confirmed. The caller supplies the base and the material list; each change runs UpdateDisplay.
 * With materials, UpdateDisplay sums material exp scaled by each material's limit-break rate,
 * predicts the new level, and computes atk/def at that level plus AddSkill bonuses. It then writes
 * before→after text, animates the gauge, prices the merge button and enables it. Without materials
 * it shows current stats and disables the button. Start creates the material list and sets up the
 * gauge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/** フラグメンツ：汎用作成物レベルアップウィンドウ */
public class FragmentsMargeWindow : MonoBehaviour
{
	/// <summary>
	/// Emit UnityEvent with Fragments icon clicked.
	/// </summary>
	public class LevelUpFragmentsInfo
	{
		// needed to create Sprite by texture of select fragments.
		public Sprite sprite;
		// fragments data of selected fragments.
		public QmaFragmentsData instanceData = new QmaFragmentsData();
	}
	/// <summary>
	/// UnityEvent with Fragments icon clicked.
	/// </summary>
	public class OnFragmentsTouchEvent : UnityEvent<LevelUpFragmentsInfo> { }

	// ステータス計算用のステータス所持構造体
	public class LevelUpStatusInfo
	{
		/// <summary>
		/// Flat per-stat totals; a new instance replaces the old one on every recalculation, so
		/// values never carry over.
		/// </summary>
		public uint Atk;
		public uint Def;
		public uint Tec;
		public uint Hp;
	};

	[SerializeField, ObjNullChecker.NotNull]
	[Header("GameObjects")]
	private Text m_windowText;                  // explanation text of selecting Fragments
	[SerializeField, ObjNullChecker.NotNull]
	private QMAGaugeExp m_gaugeExp;
	[SerializeField, ObjNullChecker.NotNull]
	private ExecutionButton m_buttonLevelUp;

	private uint           m_lvBefore;		// level value before margeing
	private uint           m_lvAfter;     // level value after margeging
	private uint           m_userMagica;
	private QmaFragmentsData m_baseFragmentsData;		// base Fragments's data
	/// <summary>
	/// Null until Start or SetMaterialFragmentsList assigns it; UpdateDisplay reads its Count
	/// whenever a base is set.
	/// </summary>
	private List<QmaFragmentsData> m_materialList;		// sozai Fragments's data list

	private uint m_addExp;					// addition Exp on margeing

	private OnFragmentsTouchEvent m_onIconTouch = new OnFragmentsTouchEvent();

	private LevelUpStatusInfo m_LvUpStatus = new LevelUpStatusInfo();
	private LevelUpStatusInfo m_bonusStatus = new LevelUpStatusInfo();
	private LevelUpStatusInfo m_skillPlusStatus = new LevelUpStatusInfo();
    
	/// <summary>
	/// Write-only toggles that show or hide the text and the gauge objects.
	/// </summary>
	private bool Window { set { m_windowText.gameObject.SetActive(value); } }
	private bool Gauge { set { m_gaugeExp.gameObject.SetActive(value); } }

	public ExecutionButton OnLevelUP { get { return m_buttonLevelUp; }}

	public uint GetMargeAfterLevel { get { return m_lvAfter; } }

	public OnFragmentsTouchEvent OnIconTouch { get { return m_onIconTouch; } }

	/** needed magica to marge fragments. */
	public uint NeedMagica
	{
		get
		{
			// The price lives on the button, so the value read back is whatever UpdateDisplay or
			// ClearTexts last assigned.
			uint needMagica = m_buttonLevelUp.Price;
			return needMagica;
		}
		set { m_buttonLevelUp.Price = UtilsMath.Clamp(value, 0, uint.MaxValue); }
	}

	/// <summary>
	/// Shows the base's exp and level cap on the gauge first, then redraws the text for the current
	/// materials.
	/// </summary>
	public void SetBaseFragmentsData(QmaFragmentsData _baseData)
	{
		m_baseFragmentsData = _baseData;
		SetCurrentGauge();
		UpdateDisplay();
	}

	public void SetMaterialFragmentsList(List<QmaFragmentsData> _materialList)
	{
		m_materialList = _materialList;
		UpdateDisplay();
	}

	/** キャラクターレベルのセット */
	public void SetLevelBefore(uint beforeLv, uint level)
	{
		// Keeps the level in 1..cap; for example 0 becomes 1, and 55 with a cap of 50 becomes 50.
		m_lvBefore = UtilsMath.Clamp(beforeLv, 1u, level);
	}

	public void SetLevelAfter(uint afterLv, uint level)
	{
		// The floor of 1 also keeps m_lvAfter − 1 in SetLevelUpStatus from wrapping below zero.
		m_lvAfter = UtilsMath.Clamp(afterLv, 1u, level);
	}

	/** 所持マジカの取得 */
	public void SetUserMagica(uint magica)
	{
		m_userMagica = magica;
	}

	/** インスタンスリストからシリアルIDで素材を探して対象のアイテムを削除 */
	public void RemoveSozai(ulong serialId)
	{
		// Removes every entry with that serial id, duplicates included, then redraws.
		m_materialList.RemoveAll(data=>data.SerialId == serialId);
		UpdateDisplay();
	}

	/** 消費マジカ総数 */
	public uint GetNeedMagica()
	{
		// Sums each material's own NeedMagica; this is separate from the price UpdateDisplay sets
		// on the button.
		uint needMagica = 0;
		foreach (var data in m_materialList)
		{
			needMagica += data.NeedMagica;
		}
		return needMagica;
	}

	/* clear all contents of window */
	public void ClearBase()
	{
		// Only drops the reference; the display changes on the next UpdateDisplay, which ClearAll
		// triggers through ClearSozai.
		if (m_baseFragmentsData != null)
		{
			m_baseFragmentsData = null;
		}
	}

	public void ClearSozai()
	{
		m_materialList.Clear();
		m_gaugeExp.SetAddExp(0);
		ClearTexts();
		UpdateDisplay();
		// Set after UpdateDisplay because its no-base path returns early without touching the
		// button.
		m_buttonLevelUp.Button.interactable = false;
	}

	public void ClearTexts()
	{
		m_windowText.text = string.Empty;
		// Resetting the price goes through the property and so onto the button.
		NeedMagica = 0;
	}

	public void ClearAll()
	{
		ClearBase();
		ClearSozai();
		ClearTexts();
	}

	/// <summary>
	/// Without a base, both the text and the gauge are hidden; with one, only the gauge is shown
	/// here.
	/// </summary>
	private void SetCurrentGauge()
	{
		uint BaseExp = 0;
		if (m_baseFragmentsData != null)
		{
			BaseExp = m_baseFragmentsData.Exp;
			m_gaugeExp.SetExp(BaseExp);
			m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
			Gauge = true;
		}
		else
		{
			Window = false;
			Gauge = false;
		}
	}

	private void UpdateDisplay()
	{
		// if base is null
		if (m_baseFragmentsData == null)
		{
			// With no base, the gauge and texts are cleared and the button is left as it is.
			m_gaugeExp.Clear();
			ClearTexts();
			return;
		}
		// 素材がある場合
		if (m_materialList.Count != 0)
		{
			uint BaseExp = 0;

			// ベースが設定されているなら、ベースのExpを記録
			if (m_baseFragmentsData.SerialId != 0)
			{
				// A base with serial id 0 contributes no exp, so only material exp counts toward
				// the target.
				BaseExp = m_baseFragmentsData.Exp;
			}

			// 素材EXP加算計算
			uint sozaiExp = 0;
			uint use_magica = 0;
			for (int i = 0; i < m_materialList.Count; ++i)
			{
				// 限界突破を考慮に入れた経験値
				float sozaiLBExpRate = 0.01f * m_materialList[i].LimitBreakExpRate;
				// Each material gives floor(MixExp × LimitBreakExpRate / 100); for example, MixExp
				// 200 at rate 150 gives 300. The raw MixExp, not the scaled value, goes into
				// use_magica.
				float sozaiRealExp = (float)m_materialList[i].MixExp * sozaiLBExpRate;
				sozaiExp += UtilsMath.FloorToUintParam(sozaiRealExp);
                
				// 消費マジカ計算
				use_magica += (uint)m_materialList[i].MixExp;
			}

			// 変更後Exp
			uint targetExp = (uint)(BaseExp + sozaiExp);

			// ベースのレベルキャップをゲージに反映
			m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);

			m_gaugeExp.SetExp((uint)BaseExp);
			m_gaugeExp.PlaySetAddExp(sozaiExp);

			SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
			// The predicted level from the base's CalcLv for the summed exp, clamped to
			// 1..LevelMax like the before level.
			SetLevelAfter(m_baseFragmentsData.CalcLv(targetExp), (uint)m_baseFragmentsData.LevelMax);


			// Before values are the stored stats, while after values are recomputed absolutes plus
			// AddSkill bonuses.
			uint atkBefore = m_baseFragmentsData.Atk;
			uint defBefore = m_baseFragmentsData.Def;

			SetLevelUpStatus();
			uint lvAdd = m_lvAfter - m_lvBefore;
			
			// ボーナス＆スキル分も含めた加算
			uint atkAfter = m_LvUpStatus.Atk + m_bonusStatus.Atk ;
			uint defAfter = m_LvUpStatus.Def + m_bonusStatus.Def ;


			string strLv	= "<color=#ffffff>LV" + m_lvBefore.ToString() + " </color> → LV" + m_lvAfter.ToString();
			string strAtk	= "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "　" + atkBefore + "</color> →" + atkAfter;
			string strDef	= "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "　" + defBefore + "</color> →" + defAfter;
			string strBase  = strAtk + "\n" + strDef + "\n";

			m_windowText.text = strLv + "\n" + strBase;

			string strSkill = "スキルレベル　" + m_baseFragmentsData.SkillLevel.ToString();
			
			Window = true;
			Gauge = true;


			float coef = 5f;

			// Price is floor((Level / LevelMax + 5) × total MixExp); for example, level 10 of 50
			// with 200 total gives (0.2 + 5) × 200 = 1040.
			uint needMagica = UtilsMath.FloorToUintParam((((float)m_baseFragmentsData.Level / (float)m_baseFragmentsData.LevelMax) + coef) * (float)use_magica);
			uint current_magica = ResponseCacheBase<UserDataCache>.Instance.Get().Magica;
			NeedMagica = (needMagica);

			m_buttonLevelUp.Button.interactable = true;
		}
		else
		{
			// No materials: show the current level and stats, set the price to zero and keep the
			// merge button disabled.
			Window = true;
			Gauge = true;

			NeedMagica = 0;
			m_buttonLevelUp.Button.interactable = false;

			uint atk = m_baseFragmentsData.Atk;
			uint def = m_baseFragmentsData.Def;
			string strLv = "LV" + m_baseFragmentsData.Level.ToString() + "\n";
			string strAtk = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "　" + atk + "\n";
			string strDef = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "　" + def + "\n";
			m_windowText.text = "<color=#ffffff>" + strLv + strAtk + strDef + "</color>";
		}
	}

	/** レベルアップステータス情報のセット */
	private void SetLevelUpStatus()
	{
		// SetBonusStatus and SetSkillStatus walk the same AddSkill entries with the same rule, so
		// only one of the two totals is added into the after-stats.
		SetBonusStatus();
		SetSkillStatus();

		var detailFragments = m_baseFragmentsData.Detail;
		uint maxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)detailFragments.rarity, 4u).max_level;
		FragmentsLevelupStatusInfoFloat levelupInfoFloat = m_baseFragmentsData.LvUpStatusInfo;

		uint maxLv = 	Master.FragmentsLimitBreakAccessor.Find((uint)detailFragments.rarity, 4u).max_level;
		float stepMaxAtk = (float)(detailFragments.max_atk - detailFragments.min_atk) / (float)(maxLv - 1);
		float stepMaxDef = (float)(detailFragments.max_def - detailFragments.min_def) / (float)(maxLv - 1);

		// Unlike the result scene, these are absolute values at m_lvAfter, not gains over the base
		// stats.
		m_LvUpStatus = new LevelUpStatusInfo();

		uint lvAdd = m_lvAfter - m_lvBefore;

		// For example, min 100, max 300, a top level of 41 and m_lvAfter 11 give a step of 5 and
		// 100 + 50 = 150.
		m_LvUpStatus.Atk = (detailFragments.min_atk + UtilsMath.FloorToUintParam(stepMaxAtk * (m_lvAfter-1)));
		m_LvUpStatus.Def = (detailFragments.min_def + UtilsMath.FloorToUintParam(stepMaxDef * (m_lvAfter-1)));
	}

	private void SetBonusStatus()
	{
		m_bonusStatus = new LevelUpStatusInfo();

		var bonusId = m_baseFragmentsData.Detail.lv_bonus_id;

		List<QmaTableTypes.FragmentsBonusDetail> levelBonusList = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);
		// An entry counts once when its level is below m_lvAfter, since lv runs from 0 to
		// m_lvAfter − 1; only AddSkill entries with Atk, Def, Tec or Hp effects add.
		for (int i=0; i < levelBonusList.Count; i++)
		{
			for (uint lv=0; lv < m_lvAfter; lv++)
			{
				if (lv == levelBonusList[i].level)
				{
					if (levelBonusList[i].category == QmaEnums.LevelBonusType.AddSkill)
					{
						QmaTableTypes.SkillDetail detailBonus = Master.SkillAccessor.Find(levelBonusList[i].bonus);
						switch (detailBonus.effect_type1)
						{
						case QmaEnums.SkillEffectType.Atk:		m_bonusStatus.Atk  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Def:		m_bonusStatus.Def  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Tec:		m_bonusStatus.Tec  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Hp:		m_bonusStatus.Hp   += (uint)detailBonus.effect1;			break;
						default:			break;
						}
					}
				}
			}
		}
	}

	private void SetSkillStatus()
	{
		// Fills m_skillPlusStatus, rebuilt on every call.
		m_skillPlusStatus = new LevelUpStatusInfo();
		
		var bonusId = m_baseFragmentsData.Detail.lv_bonus_id;
		
		List<QmaTableTypes.FragmentsBonusDetail> levelBonusList = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);
		for (int i=0; i < levelBonusList.Count; i++)
		{
			for (uint lv=0; lv < m_lvAfter; lv++)
			{
				if (lv == levelBonusList[i].level)
				{
					if (levelBonusList[i].category == QmaEnums.LevelBonusType.AddSkill)
					{
						QmaTableTypes.SkillDetail detailBonus = Master.SkillAccessor.Find(levelBonusList[i].bonus);
						switch (detailBonus.effect_type1)
						{
						case QmaEnums.SkillEffectType.Atk:		m_skillPlusStatus.Atk  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Def:		m_skillPlusStatus.Def  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Tec:		m_skillPlusStatus.Tec  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Hp:		m_skillPlusStatus.Hp   += (uint)detailBonus.effect1;			break;
						default:			break;
						}
					}
				}
			}
		}
	}

	void Start()
	{
		NeedMagica = 0;
		m_buttonLevelUp.Button.interactable = false;
		m_buttonLevelUp.Label = "合成開始";
		// The material list is created here, so SetBaseFragmentsData must not run before Start
		// unless SetMaterialFragmentsList already supplied a list.
		m_materialList = new List<QmaFragmentsData>();
		m_gaugeExp.Clear();
		m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);
		m_gaugeExp.SetPreviewMode(true);
		m_gaugeExp.SetDispLevel(true);
		m_gaugeExp.SetDispLestExp(true);
		m_gaugeExp.SetDispPlayLvUp(false);
		m_gaugeExp.SetDispPlayLvUpParam(false);
		UpdateDisplay();

		// Hidden after the first UpdateDisplay regardless of its result; SetBaseFragmentsData
		// shows them again.
		Window = false;
		Gauge = false;
	}
}
