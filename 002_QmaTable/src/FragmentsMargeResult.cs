/*
 * Drives the scene that plays the result of a fragments level-up. Start wipes the screen in and
 * reads the base data, the after data and the base status from a Hashtable scene argument, or
 * falls back to a cached entry when there is none. It then records before and after values, picks
 * the animator branch, and builds the exp gauge and after-status panels. Next it works out the
 * atk/def gain and the skill bonus and passes before and after parameters to those panels. An
 * animation event later calls OnAnimStart, which fills the message box and enables the button; the
 * button exits the scene. The header is disabled from Awake until OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameObjectExtensions;

/** フラグメンツ：汎用作成物レベルアップ結果画面 */
public class FragmentsMargeResult : MyPageSceneBase
{
	[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
	private Transform m_transformBaseRoot;     // ベースのカード表示位置

	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_objTextBox;
	[SerializeField, ObjNullChecker.NotNull]
	private Text m_textMessage;
	[SerializeField, ObjNullChecker.NotNull]
	private Animator	m_animator;	// アニメーターコンポーネント
	[SerializeField, ObjNullChecker.NotNull]
	private Button m_button;
	[SerializeField, ObjNullChecker.NotNull]
	private Transform	m_afterStatusRoot;
	[SerializeField, ObjNullChecker.NotNull]
	private Transform	m_gaugeRoot;
	[SerializeField, ObjNullChecker.NotNull]
	private FragmentsLimitBreakAfter m_limitBreakAfter;	// 限界突破個数アニメーション

	/// <summary>
	/// Instantiated from a prefab in Start; SetAfterStatus relies on it, so it must run after that
	/// point.
	/// </summary>
	private AfterStatus m_afterStatus;			// アフターステータス
	private QMAGaugeExp	m_gaugeExp;
	/// <summary>
	/// Taken from the data's stored Level, while m_afterLv comes from the common level table by
	/// exp; every "did it level up" check compares these two.
	/// </summary>
	private uint		m_beforeLv;				// レベル
	private uint		m_beforeHp;				// HP
	private uint		m_beforeAtk;			// 攻撃力
	private uint		m_beforeDef;			// 防御力
	private uint		m_beforeTec;			// 回復力
	private uint		m_beforeExp;			// 経験値
	private uint		m_afterLv;
	private uint		m_afterHp;				// HP
	private uint		m_afterAtk;				// 攻撃力
	private uint		m_afterDef;				// 防御力
	private uint		m_afterTec;				// 回復力
	private uint		m_afterExp;				// 経験値
	private bool		m_bDispLvUp;
	private bool		m_bDispSkillUp;
	private bool		m_bSkillUp;				// スキルが上昇したか
	private GameObject	m_baseFragmentsObj;		// ベースのフラグメンツ

	/// <summary>
	/// Both are replaced in Start from the scene arguments; the fresh instances only matter when no
	/// Hashtable is passed, in which case the after data stays this empty one.
	/// </summary>
	QmaFragmentsData m_fragmentsDataLvUpBase = new QmaFragmentsData();
	QmaFragmentsData m_fragmentsDataLvUpAfter = new QmaFragmentsData();

	/// <summary>
	/// Totals that SetBonusStatus rebuilds from AddSkill level bonuses; OnAnimStart adds them to
	/// the displayed atk/def.
	/// </summary>
	private uint		m_bonusAtk;
	private uint		m_bonusDef;
	private uint		m_bonusTec;
	private uint		m_bonusHp;

	private UnityEvent m_onEndAnim = new UnityEvent();

	private List<uint>	m_skillList = new List<uint>();
	/// <summary>
	/// Holds at most the one upgraded skill id that CulcSkillBonusStatus computes; when empty,
	/// CulucAfterParam falls back to the base skill list.
	/// </summary>
	private List<uint>	m_nextSkillId = new List<uint>();

	/// <summary>
	/// Stat bonus from the current skill, filled by CulcSkillBonusStatus and added in
	/// CulucAfterParam.
	/// </summary>
	FragmentsComposition.FragmentsStatusParam m_bonusStatus = new FragmentsComposition.FragmentsStatusParam();
	/// <summary>
	/// Per-stat gain from levelling; SetLevelUpStatus fills only atk and def.
	/// </summary>
	FragmentsComposition.FragmentsStatusParam m_levelUpStatus = new FragmentsComposition.FragmentsStatusParam();
	/// <summary>
	/// Before-status passed in by the calling scene; it is used as-is for the left side of the
	/// after-status panel.
	/// </summary>
	FragmentsComposition.FragmentsStatusParam m_baseStatus = new FragmentsComposition.FragmentsStatusParam();


	/// <summary>
	/// Stored as the pre-exit process in Awake, so leaving the scene wipes to black and waits for
	/// the wipe to finish.
	/// </summary>
	private System.Collections.IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}

	/// <summary>
	/// The animator stays disabled until Start has set the before/after values, so OnAnimStart
	/// cannot fire from an animation event while they are still zero.
	/// </summary>
	private void Awake()
	{
		base.Awake();
		CoPreExitUserProcess = CoFadeOut();

		m_animator.enabled = false;
		HeaderStatus.SetEnable(false);
	}

	/** シーン終了時の処理 */
	private void OnDestroy()
	{
		// ヘッダーごと何もタップ出来なくしてるので戻す
		HeaderStatus.SetEnable(true);
	}

	/** ベースフラグメンツ作成 */
	public void SetBaseFragmentsBefore(QmaFragmentsData data)
	{
		SetBaseFragmentsBefore(data.Hp, data.Atk, data.Def, data.Tec, data.Exp, data);
	}
	/// <summary>
	/// Clears the root, adds a view-only thumbnail and stores the before stats. The thumbnail is
	/// built from m_fragmentsDataLvUpBase's id, not from the fragmentsData argument, so that field
	/// has to be assigned first, as Start does.
	/// </summary>
	public void SetBaseFragmentsBefore(uint hp, uint atk, uint def, uint tec, uint exp, QmaFragmentsData fragmentsData)
	{
		// Destroy is deferred to the end of the frame, so the new thumbnail is added alongside
		// children that are still present this frame.
		foreach (Transform chd in m_transformBaseRoot)
		{
			Destroy(chd.gameObject);
		}

		var obj = Thumbnail.Factory.CreateFragmentsThumbnail(m_transformBaseRoot.transform, Thumbnail.Factory.ThumbnailSize.Normal);
		QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find(m_fragmentsDataLvUpBase.FragmentsId);
		obj.SetFromDetail(detail);
		obj.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
		obj.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
		obj.thumbnailNameVisible = false;
		obj.ToolTipText = null;

		obj.transform.localPosition = new Vector2(0, 0);
		QmaTableTypes.CommonLevelDetail commonLevel = Master.CommonLevelAccessor.FindFromExp(exp);
		m_beforeLv = (uint)fragmentsData.Level;
		
		m_beforeHp = hp;
		m_beforeAtk = atk;
		m_beforeDef = def;
		m_beforeTec = tec;
		m_beforeExp = exp;
	}

	/** アフター用データのセット */
	public void SetBaseFragmentsAfter(QmaFragmentsData afterData)
	{
		SetBaseFragmentsAfter(afterData.Hp, afterData.Atk, afterData.Def, afterData.Tec, afterData.Exp);
	}
	/// <summary>
	/// The after level is looked up from exp in the common level table, not read from the data's
	/// Level.
	/// </summary>
	public void SetBaseFragmentsAfter(uint hp, uint atk, uint def, uint tec, uint exp)
	{
		QmaTableTypes.CommonLevelDetail commonLevel = Master.CommonLevelAccessor.FindFromExp(exp);
		m_afterLv = commonLevel.level;
		m_afterHp = hp;
		m_afterAtk = atk;
		m_afterDef = def;
		m_afterTec = tec;
		m_afterExp = exp;
	}

	/// <summary>
	/// Hides the text box and removes every click listener, including the ExitScene listener that
	/// Start adds.
	/// </summary>
	public void ClearEvents()
	{
		m_objTextBox.SetGraphicsEnableRecursively(false);
		m_button.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Detaching first removes the object from the root's child list at once, even though Destroy
	/// itself is deferred.
	/// </summary>
	public void ClearFragmentsPrefub()
	{
		if (m_baseFragmentsObj)
		{
			m_transformBaseRoot.transform.DetachChildren();
			Destroy(m_baseFragmentsObj);
			m_baseFragmentsObj = null;
		}
	}


	/** ボーナス値表示用 */
	private void SetBonusStatus()
	{
		// Totals are zeroed first so that repeated calls do not accumulate.
		m_bonusAtk = 0;
		m_bonusDef = 0;
		m_bonusTec = 0;
		m_bonusHp  = 0;
		
		var bonusId = m_fragmentsDataLvUpBase.Detail.lv_bonus_id;

		List<QmaTableTypes.FragmentsBonusDetail> levelBonusList = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);
		// The inner loop counts an entry once when its level is in 0..m_afterLv-1, so an entry
		// counts only when its level is below the new level; for example, with m_afterLv 10 an
		// entry at level 9 counts and one at 10 does not. Only AddSkill entries whose skill
		// affects Atk, Def, Tec or Hp add anything.
		for (int i=0; i < levelBonusList.Count; i++)
		{
			for (uint lv=0; lv < m_afterLv; lv++)
			{
				if (lv == levelBonusList[i].level)
				{
					if (levelBonusList[i].category == QmaEnums.LevelBonusType.AddSkill)
					{
						QmaTableTypes.SkillDetail detailBonus = Master.SkillAccessor.Find(levelBonusList[i].bonus);
						switch (detailBonus.effect_type1)
						{
						case QmaEnums.SkillEffectType.Atk:		m_bonusAtk  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Def:		m_bonusDef  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Tec:		m_bonusTec  += (uint)detailBonus.effect1;			break;
						case QmaEnums.SkillEffectType.Hp:		m_bonusHp   += (uint)detailBonus.effect1;			break;
						default:			break;
						}
					}
				}
			}
		}
	}
	
	/** Unity animation event用 */
	public void OnAnimStart()
	{
		// レベルアップ時のみ
		if (m_beforeLv < m_afterLv)
		{
			// Level-up text: the new level, the atk/def gain over the base data, and a
			// story-unlock line.
			SetBonusStatus();
			
			var detailFragments = m_fragmentsDataLvUpBase.Detail;
			// The curve's top level comes from the limit-break table entry found by the base's
			// rarity and 4.
			uint maxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)detailFragments.rarity, 4u).max_level;
			uint maxMaxAtk = detailFragments.max_atk - detailFragments.min_atk;
			uint maxMaxDef = detailFragments.max_def - detailFragments.min_def;
			
			// For example, with m_afterLv 21, maxLevel 41, min_atk 100 and max_atk 300, the rate
			// is 0.5, the floor of 200 × 0.5 is 100, and atk is 200 plus m_bonusAtk.
			float atkRate = (float)(m_afterLv - 1) / (float)(maxLevel - 1);
			float atkMaxRate = (float)maxMaxAtk * atkRate;
			float defMaxRate = (float)maxMaxDef * atkRate;
			uint lvAdd = m_afterLv - m_beforeLv;
			
			var atk = (detailFragments.min_atk + UtilsMath.FloorToUintParam(atkMaxRate)) + m_bonusAtk;
			var def = (detailFragments.min_def + UtilsMath.FloorToUintParam(defMaxRate))  + m_bonusDef;

			string strLv = "LV　" + m_afterLv.ToString();
			// Gain is the recomputed value, which includes m_bonusAtk, minus the base data's
			// stored Atk.
			string strAtk = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "　＋" + (atk - m_fragmentsDataLvUpBase.Atk);
			string strDef = Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "　＋" + (def - m_fragmentsDataLvUpBase.Def);
			
			m_textMessage.text = strLv + "\n" + strAtk + "　" + strDef + "\n";

			// ストーリー開放
			string strScenaryOpen = "フラグメンツストーリー開放";
			// The unlock line shows only when the scenario condition lies in (m_beforeLv,
			// m_afterLv]; for example, before 5, after 12 and condition 10 shows it, while before
			// 10 does not.
			if (m_beforeLv < Master.CharacterScenarioAccessor.Find(m_fragmentsDataLvUpBase.Detail.scenario_id).condition)
			{
				if (m_afterLv >= Master.CharacterScenarioAccessor.Find(m_fragmentsDataLvUpBase.Detail.scenario_id).condition)
				{
					m_textMessage.text += strScenaryOpen + "\n";
				}
			}

			m_objTextBox.SetGraphicsEnableRecursively(true);
		}
		else
		{
			// No level change: only the exp difference between after and before is shown.
			uint Exp = m_afterExp - m_beforeExp;
			m_textMessage.text = "経験値　" + Exp.ToString() + "獲得";
			m_objTextBox.SetGraphicsEnableRecursively(true);
		}

		// The exit button becomes usable only once this text is shown.
		m_button.enabled = true;
	}

	/** アフターステータスのセット */
	private void SetAfterStatus()
	{
		// The left side comes from the caller's status and the right side from CulucAfterParam, so
		// SetLevelUpStatus and CulcBonusStatus must have run first.
		FragmentsComposition.FragmentsStatusParam beforeStatus	= m_baseStatus;
		FragmentsComposition.FragmentsStatusParam afterStatus	= CulucAfterParam();

		AfterStatus.cFragmentsParam beforeStatusParam = new AfterStatus.cFragmentsParam(beforeStatus.level, beforeStatus.hp, beforeStatus.atk, beforeStatus.def, beforeStatus.tec, beforeStatus.mnd, beforeStatus.skill, beforeStatus.maxlevel, -1);
		AfterStatus.cFragmentsParam afterStatusParam = new AfterStatus.cFragmentsParam(afterStatus.level, afterStatus.hp, afterStatus.atk, afterStatus.def, afterStatus.tec, afterStatus.mnd, afterStatus.skill, afterStatus.maxlevel, -1);
		m_afterStatus.gameObject.SetActive(true);
		m_afterStatus.SetNode(beforeStatusParam, afterStatusParam, false);
		// The gauge is set to the base exp and then plays the added exp up to the after exp, with
		// the level cap taken from the after data.
		m_limitBreakAfter.SetBaseMaxLevel((uint)(m_fragmentsDataLvUpAfter.LevelMax));

		uint addExp = m_fragmentsDataLvUpAfter.Exp - m_fragmentsDataLvUpBase.Exp;
		m_gaugeExp.SetExp(m_fragmentsDataLvUpBase.Exp);
		m_gaugeExp.PlaySetAddExp(addExp);
		m_gaugeExp.SetLvCap((uint)m_fragmentsDataLvUpAfter.LevelMax);
	}

	/// <summary>
	/// Each stat is the base value plus the level-up gain plus the skill bonus. Level comes from
	/// the after data, while rank and max level come from the base data.
	/// </summary>
	private FragmentsComposition.FragmentsStatusParam CulucAfterParam()
	{
		FragmentsComposition.FragmentsStatusParam status = new FragmentsComposition.FragmentsStatusParam();
		status.level	= (uint)m_fragmentsDataLvUpAfter.Level;
		status.hp		= m_fragmentsDataLvUpBase.Hp  + m_levelUpStatus.hp  + m_bonusStatus.hp;
		status.atk		= m_fragmentsDataLvUpBase.Atk + m_levelUpStatus.atk + m_bonusStatus.atk;
		status.def		= m_fragmentsDataLvUpBase.Def + m_levelUpStatus.def + m_bonusStatus.def;
		status.tec		= m_fragmentsDataLvUpBase.Tec + m_levelUpStatus.tec + m_bonusStatus.tec;
		status.mnd		= m_fragmentsDataLvUpBase.Mnd + m_levelUpStatus.mnd + m_bonusStatus.mnd;
		status.rank		= m_fragmentsDataLvUpBase.Rank;
		status.maxlevel	= (uint)m_fragmentsDataLvUpBase.LevelMax;

		// Uses the upgraded skill id when one was computed, otherwise the base data's full skill
		// list.
		if (m_nextSkillId.Count != 0)
		{
			status.skill	= m_nextSkillId;
		}
		else
		{
			status.skill	= m_fragmentsDataLvUpBase.GetAllSkillList();
		}

		return status;
	}

	/** レベルアップステータス情報のセット */
	private void SetLevelUpStatus()
	{
		QmaTableTypes.FragmentsDetail detailFragments = m_fragmentsDataLvUpBase.Detail;
		uint maxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)detailFragments.rarity, 4u).max_level;
		FragmentsLevelupStatusInfoFloat levelupInfoFloat = m_fragmentsDataLvUpBase.LvUpStatusInfo;

		uint maxLv = 	Master.FragmentsLimitBreakAccessor.Find((uint)detailFragments.rarity, 4u).max_level;
		float stepMaxAtk = (float)(detailFragments.max_atk - detailFragments.min_atk) / (float)(maxLv - 1);
		float stepMaxDef = (float)(detailFragments.max_def - detailFragments.min_def) / (float)(maxLv - 1);

		// Reset on every call, so when the level did not rise every gain stays at the default of a
		// new object.
		m_levelUpStatus = new FragmentsComposition.FragmentsStatusParam();

		uint lvAdd = (uint)(m_fragmentsDataLvUpAfter.Level - m_fragmentsDataLvUpBase.Level);
		if (m_fragmentsDataLvUpAfter.Level > m_fragmentsDataLvUpBase.Level)
		{
			// The atk at the new level is min plus floor(step × (level − 1)), minus the stored
			// base Atk. For example, min 100, max 300 and max level 41 give a step of 5; at level
			// 21 that is 200, so a base Atk of 150 gives 50.
			m_levelUpStatus.atk = (detailFragments.min_atk + UtilsMath.FloorToUintParam(stepMaxAtk * (m_fragmentsDataLvUpAfter.Level-1))) - m_fragmentsDataLvUpBase.Atk;
			m_levelUpStatus.def = (detailFragments.min_def + UtilsMath.FloorToUintParam(stepMaxDef * (m_fragmentsDataLvUpAfter.Level-1))) - m_fragmentsDataLvUpBase.Def;
			// Tells the gauge how many levels were gained; m_gaugeExp must already exist, which is
			// why Start creates the gauge before calling this.
			m_gaugeExp.SetUpLv(lvAdd);
		}
	}

	/** ボーナスステータス計算 */
	private void CulcBonusStatus()
	{
		// Rebuilt on every call, so bonuses never stack across calls.
		m_bonusStatus = new FragmentsComposition.FragmentsStatusParam();
		var bonusId = m_fragmentsDataLvUpBase.Detail.lv_bonus_id;
		
		List<QmaTableTypes.FragmentsBonusDetail> levelBonusList = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);
		
		// スキル補正
		CulcSkillBonusStatus(levelBonusList);
	}

	/** スキル補正時のステータス計算 */
	private void CulcSkillBonusStatus(List<QmaTableTypes.FragmentsBonusDetail> _list)
	{
		// Only the first skill of the base is considered; with no skills, nothing is added and
		// m_nextSkillId keeps its earlier contents.
		List<uint> baseSkillList = new List<uint>();
		baseSkillList = m_fragmentsDataLvUpBase.GetAllSkillList();
		if (baseSkillList.Count != 0)
		{
			QmaTableTypes.SkillDetail detailBase	= Master.SkillAccessor.Find(baseSkillList[0]);
			uint					skillUpId		= detailBase.skill_id;
			uint					skillLv = 0;

			// Cleared so that CulucAfterParam sees only this call's result.
			m_nextSkillId.Clear();
			// Expects a non-empty bonus list, since _list[0] is read. When the first entry is
			// above the new level, skillUpId stays the base skill's id and its own effect is what
			// gets added.
			if (_list[0].level <= m_afterLv)
			{
				if (_list[0].level <= m_afterLv)
				{
					skillUpId = detailBase.skill_id - detailBase.level;
					
					// Takes the bonus of the last SkillLevelUp entry at or below the new level.
					// For example, entries at 1, 10 and 20 with bonuses 1, 2 and 3 and a new level
					// of 15 give 2 from index 1. The look-back index is clamped to 0..15 and can
					// land on an entry of another category.
					for (int i = 0; i < _list.Count; i++)
					{
						if (_list[i].category == QmaEnums.LevelBonusType.SkillLevelUp)
						{
							if (m_afterLv == _list[i].level)
							{
								skillLv = _list[i].bonus;
								break;
							}
							else if (m_afterLv < _list[i].level)
							{
								int skillIndex = Mathf.Clamp((i-1),0, 15);
								skillLv = _list[skillIndex].bonus;
								break;
							}
							else
							{
								skillLv = _list[i].bonus;
							}
						}
					}

					// The skill level is kept in 1..15, then added to the skill's id minus its
					// current level to get the new id.
					skillLv = (uint)Mathf.Clamp(skillLv, 1f, 15f);
					
					skillUpId += skillLv;
					m_nextSkillId.Add(skillUpId);
				}
			}
			
			QmaTableTypes.SkillDetail detailSkill = Master.SkillAccessor.Find(skillUpId);
			// Only unconditional skills add a flat stat; the effect type picks atk, def, tec, mnd
			// or hp.
			if (detailSkill.condition_type == QmaEnums.SkillConditionType.None)
			{
				switch (detailSkill.effect_type1)
				{
				case QmaEnums.SkillEffectType.Atk:		m_bonusStatus.atk	+= (uint)detailSkill.effect1;		break;
				case QmaEnums.SkillEffectType.Def:		m_bonusStatus.def	+= (uint)detailSkill.effect1;		break;
				case QmaEnums.SkillEffectType.Tec:		m_bonusStatus.tec	+= (uint)detailSkill.effect1;		break;
				case QmaEnums.SkillEffectType.Mnd:		m_bonusStatus.mnd	+= (uint)detailSkill.effect1;		break;
				case QmaEnums.SkillEffectType.Hp:		m_bonusStatus.hp	+= (uint)detailSkill.effect1;		break;
				default:			break;
				}
			}
		}
	}

	protected override System.Collections.IEnumerator Start()
	{
		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();

		// Without a Hashtable argument, only the base data is taken from the cache, and the after
		// data keeps its empty default.
		var hash = userData.sceneArg as System.Collections.Hashtable;
		if (hash != null)
		{
			m_fragmentsDataLvUpBase = (QmaFragmentsData)hash["baseFragmentsData"];
			m_fragmentsDataLvUpAfter = (QmaFragmentsData)hash["baseFragmentsDataAfter"];
			m_baseStatus = (FragmentsComposition.FragmentsStatusParam)hash["baseStatus"];
		}
		else
		{
			m_fragmentsDataLvUpBase = ResponseCacheBase<FragmentsCache>.Instance.List[2];
		}

		SetBaseFragmentsBefore(m_fragmentsDataLvUpBase);
		SetBaseFragmentsAfter(m_fragmentsDataLvUpAfter);

		m_animator.enabled = true;
		// The "levelup" integer picks the animation branch: 1 when the level rose, 0 otherwise.
		if (m_beforeLv < m_afterLv)
		{
			m_animator.SetInteger("levelup", 1);
		}
		else
		{
			m_animator.SetInteger("levelup", 0);
		}

		// ゲージ作成
		var objGauge = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge.prefab");
		var gaugeObj = Instantiate(objGauge);
		gaugeObj.transform.SetParent(m_gaugeRoot, false);
		m_gaugeExp = gaugeObj.GetComponent<QMAGaugeExp>();
		m_gaugeExp.setLvNow = true;
		// The gauge is told the starting level before SetLevelUpStatus and SetAfterStatus feed it
		// levels and exp.
		m_gaugeExp.setBaseLv = (uint)m_beforeLv;

		// ステータス作成
		var objStatus = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/afterStatus.prefab");
		var statusObj = Instantiate(objStatus);
		statusObj.transform.SetParent(m_afterStatusRoot,false);
		m_afterStatus = statusObj.GetComponent<AfterStatus>();
		
		// The listener is added before the text appears, but the button is enabled only in
		// OnAnimStart.
		m_button.onClick.AddListener(ExitScene);
		// レベルアップ時のみ
		SetLevelUpStatus();
		// Must run before SetAfterStatus, which reads m_bonusStatus and m_nextSkillId through
		// CulucAfterParam.
		CulcBonusStatus();

		SetAfterStatus();

		// The base Start runs last, after every panel has been set up.
		yield return base.Start();
	}

	/// <summary>
	/// Plays a select sound, then leaves through the base Exit; Awake stored CoFadeOut as the
	/// pre-exit process.
	/// </summary>
	private void ExitScene()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		Exit();
	}

	/// <summary>
	/// Runs before Start on activation: it hides the text box, removes any leftover thumbnails and
	/// resets the display flags.
	/// </summary>
	private void OnEnable()
	{
		m_objTextBox.SetGraphicsEnableRecursively(false);

		// ベースフラグメンツ除去
		foreach (Transform chd in m_transformBaseRoot)
		{
			Destroy(chd.gameObject);
		}

		m_bDispLvUp = false;
		m_bDispSkillUp = false;
	}
}
