/*
 * Builds the text preview of merging material fragments into a base fragment, and shows it with
 * the exp gauge and a priced execute button. The single-fragment SetParameter shows only the
 * current rank, level cap and stats. The merge SetParameter reads cached fragment data and master
 * tables to work out the new limit-break count, the reachable level and the resulting stats,
 * bonuses, story unlock and cost. The helpers share _limitBreakLvUpStatusInfo, and call order
 * matters: TargetLevelMaster must be set before the level-up text is built, and SkillLevel must be
 * set before skill bonuses read it. ClearText and ResetDispExpGauge return the window to its idle
 * state.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 合成結果ウィンドウクラス。
/// </summary>
public class FragmentsMergeResultWindow : MonoBehaviour
{
	//============================================================
	// Member classes.
	//============================================================
	/// <summary>
	/// 限界突破強化ステータス情報クラス。
	/// </summary>
	public class LimitBreakLevelupStatusInfo
	{
		#region Member variables.
		/// <summary>
		/// Lv。
		/// </summary>
		public uint Lv = 0;
		/// <summary>
		/// 上限Lv。
		/// </summary>
		public uint MaxLv = 0;
		/// <summary>
		/// 上限突破数。
		/// </summary>
		public uint LimitBreakLv = 0;
		/// <summary>
		/// スキル合成数。
		/// </summary>
		public uint SkillLevel = 0;
		/// <summary>
		/// 目標Exp。
		/// </summary>
		public uint TargetExp = 0;
		/// <summary>
		/// ボーナス・スキル。
		/// </summary>
		public List<string> BonusSkill = new List<string>();
		/// <summary>
		/// 目標期待マスタ情報。
		/// </summary>
		public QmaTableTypes.CommonLevelDetail TargetLevelMaster = new QmaTableTypes.CommonLevelDetail();
		#endregion
	}

	//============================================================
	// Member variables.
	//============================================================
	[SerializeField]
	private ExecutionButton	_execButton		= null;

	/// <summary>
	/// Exp gauge for the preview, configured only through SetDispExpGauge.
	/// </summary>
	[SerializeField]
	private QMAGaugeExp		_expGauge		= null;

	/// <summary>
	/// Scrolled back to the top by ClearText.
	/// </summary>
	[SerializeField]
	private ScrollRect		_scrollRect		= null;

	/// <summary>
	/// Holds the composed preview text, which callers read through the text property.
	/// </summary>
	[SerializeField]
	private Text			_resultText		= null;

	/// <summary>
	/// Shown and hidden together with _helpText through the isFocus setter.
	/// </summary>
	[SerializeField]
	private GameObject		_cursor			= null;

	[SerializeField]
	private GameObject		_helpText		= null;

	/// <summary>
	/// Stored by the merge SetParameter and reset to zero by ClearText.
	/// </summary>
	private ulong			_baseFragmentsSerialId		= 0;
	private List<ulong>		_materialFragmentsSerialIds	= new List<ulong>();
	/// <summary>
	/// Set when the requested ranks go past the cap of 4, even though the stored rank is clamped to
	/// 4.
	/// </summary>
	private bool			_isOverLimitBreak			= false;
	public bool isOverLimitBreak
	{
		get{ return _isOverLimitBreak; }
	}

	/// <summary>
	/// 本強化ステータス情報.
	/// </summary>
	private FragmentsLevelupStatusInfo _lvUpStatusInfo = new FragmentsLevelupStatusInfo();
	/// <summary>
	/// The instance is replaced on every merge SetParameter call, so read it after that call rather
	/// than keeping a reference.
	/// </summary>
	public FragmentsLevelupStatusInfo lvUpStatusInfo
	{
		get{ return _lvUpStatusInfo; }
	}

	/// <summary>
	/// 限界突破強化ステータス情報。
	/// </summary>
	private LimitBreakLevelupStatusInfo _limitBreakLvUpStatusInfo = new LimitBreakLevelupStatusInfo();
	/// <summary>
	/// Also replaced on each merge SetParameter call, and filled in by that call's helpers.
	/// </summary>
	public LimitBreakLevelupStatusInfo limitBreakLvUpStatusInfo
	{
		get{ return _limitBreakLvUpStatusInfo; }
	}

	//============================================================
	// Methods.
	//============================================================
	private void Awake()
	{
		// Runs before Start, so the cursor and help text start hidden.
		isFocus = false;
	}

	private void Start()
	{
		// The execute button stays disabled with price 0 until a merge preview is set.
		_execButton.Button.interactable = false;
		_cursor.SetActive( false );
		_helpText.SetActive( false );

		_expGauge.SetExpKind( QMAGaugeExp.ExpKind.Common );
		SetDispExpGauge( false );

		_resultText.text = string.Empty;
		_execButton.Price = 0;
	}

	/// <summary>
	/// Shows the current state of one fragment. The format's third slot is left empty, so no
	/// after-values appear. A null id only clears the text.
	/// </summary>
	public void SetParameter( ulong? serialId )
	{
		if( serialId == null )
		{
			_resultText.text = string.Empty;
			return;
		}

		QmaFragmentsData fData	= ResponseCacheBase<FragmentsCache>.Instance.Find( serialId.Value );

		// The level cap comes from the limit-break master row for the fragment's rarity and
		// current rank.
		QmaTableTypes.FragmentsLimitBreakDetail limitDetail = Master.FragmentsLimitBreakAccessor.Find( (uint)fData.Detail.rarity, (uint)fData.Rank );

		string txt = Master.StringAccessor.Get ( "MERGE_RESULT_FORMAT" );
		StringBuilder sb = new StringBuilder ();
		//限界突破。
		sb.AppendFormat ( txt, Master.StringAccessor.Get ( "WORD_LIMIT_BREAK_JP" ), (uint)fData.Rank, string.Empty ).AppendLine ();
		//上限Lv。
		sb.AppendFormat ( txt, Master.StringAccessor.Get ( "WORD_LV_UPPER_LIMIT_JP" ), limitDetail.max_level, string.Empty ).AppendLine ();
		sb.Append ( MakePreStatusString ( fData, false ) );

		_resultText.text = sb.ToString ();
	}

	/// <summary>
	/// Builds four lines for HP, ATK, DEF and TEC. With mirroring true, the third slot repeats the
	/// value so before and after match. With false, it is left blank.
	/// </summary>
	public string MakePreStatusString( QmaFragmentsData fragmentsData, bool mirroring )
	{
		string nowLv = Master.StringAccessor.Get ( "MERGE_RESULT_FORMAT" );
		Func<string, uint, string> textFormat = delegate(string label, uint v ) { return string.Format ( nowLv, Master.StringAccessor.Get ( label ), v, (mirroring) ? v.ToString () : string.Empty ); };
		StringBuilder sb = new StringBuilder ();
		sb.Append ( textFormat.Invoke ( "WORD_HP_JP", fragmentsData.Hp ) ).AppendLine ();
		sb.Append ( textFormat.Invoke ( "WORD_ATK_JP", fragmentsData.Atk ) ).AppendLine ();
		sb.Append ( textFormat.Invoke ( "WORD_DEF_JP", fragmentsData.Def ) ).AppendLine ();
		sb.Append ( textFormat.Invoke ( "WORD_TEC_JP", fragmentsData.Tec ) ).AppendLine ();

		return sb.ToString ();
	}

	/// <summary>
	/// Computes the full merge preview, then updates the text, the button price and the gauge in
	/// that order.
	/// </summary>
	public void SetParameter( ulong baseSerialId, List<ulong> materialSerialIds )
	{
		// Fresh objects keep BonusSkill entries and SkillLevel from an earlier preview from
		// leaking in. CalcAdditionalSkillBonus reads SkillLevel, and several helpers append to
		// BonusSkill.
		_lvUpStatusInfo				= new FragmentsLevelupStatusInfo();
		_limitBreakLvUpStatusInfo	= new LimitBreakLevelupStatusInfo();

		_baseFragmentsSerialId		= baseSerialId;
		_materialFragmentsSerialIds	= materialSerialIds;

		QmaFragmentsData fData	= ResponseCacheBase<FragmentsCache>.Instance.Find( baseSerialId );

		//素材の総Expを取得する。
		uint materialExp = 0;
		int afterLimitBreakNum = 0;
		// Each material adds its exp and Rank + 1 limit-break steps. Example: materials of rank 0
		// and 2 give afterLimitBreakNum = 1 + 3 = 4.
		for( int i = 0; i < materialSerialIds.Count; i++ )
		{
			QmaFragmentsData materialFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find( materialSerialIds[i] );
			materialExp += materialFragmentsData.Exp;
			afterLimitBreakNum += ( materialFragmentsData.Rank + 1 );
		}

		// Target exp is the base fragment's exp plus all material exp.
		_limitBreakLvUpStatusInfo.TargetExp = fData.Exp + materialExp;

		//限界突破強化後の値。
		uint afterLimitBreakValue = ((uint)fData.Rank + (uint)afterLimitBreakNum);
		// Example: base rank 1 plus 4 steps gives 5, which sets the flag. The value is then
		// clamped to 4 below.
		if( afterLimitBreakValue > 4 )
		{
			_isOverLimitBreak = true;
		}
		else
		{
			_isOverLimitBreak = false;
		}
		afterLimitBreakValue = Math.Min( afterLimitBreakValue, 4 );
		_limitBreakLvUpStatusInfo.LimitBreakLv = afterLimitBreakValue;


		uint rarity = (uint)fData.Detail.rarity;

		QmaTableTypes.FragmentsLimitBreakDetail beforeLimitBreakDetail	= Master.FragmentsLimitBreakAccessor.Find( rarity, (uint)fData.Rank );								//限界突破前。
		// The second lookup uses the clamped rank, so it never goes past rank 4.
		QmaTableTypes.FragmentsLimitBreakDetail afterLimitBreakDetail	= Master.FragmentsLimitBreakAccessor.Find( rarity, _limitBreakLvUpStatusInfo.LimitBreakLv );	//限界突破強化後。

		// MaxLv holds the increase in level cap, not the new cap. Example: caps of 40 before and
		// 60 after store 20, which is then passed to the gauge.
		_limitBreakLvUpStatusInfo.MaxLv			= afterLimitBreakDetail.max_level - beforeLimitBreakDetail.max_level;

		// Finds the highest level the combined exp reaches under the new rank's cap.
		_limitBreakLvUpStatusInfo.TargetLevelMaster = FindLevelDetailWithTargetExp( fData, _limitBreakLvUpStatusInfo.LimitBreakLv, _limitBreakLvUpStatusInfo.TargetExp );


		StringBuilder sb = new StringBuilder ();
		// 限界突破。
		sb.Append ( MakeStatusUpString ( "WORD_LIMIT_BREAK_JP", (uint)fData.Rank, _limitBreakLvUpStatusInfo.LimitBreakLv ) ).AppendLine ();
		// Lv上限。
		sb.Append ( MakeStatusUpString ( "WORD_LV_UPPER_LIMIT_JP", beforeLimitBreakDetail.max_level, afterLimitBreakDetail.max_level ) ).AppendLine ();

		// A positive difference means the merge raises the level, so before and after stats are
		// shown. Otherwise the current stats are mirrored.
		long levelDiff = (long)(_limitBreakLvUpStatusInfo.TargetLevelMaster.level - fData.Level);
		if( levelDiff > 0 )
		{
			// レベルアップ時のステータス表示。
			sb.Append ( MakeStatusUpString ( "WORD_LV_JP", (uint)fData.Level, _limitBreakLvUpStatusInfo.TargetLevelMaster.level ) ).AppendLine ();
			sb.Append ( MakeLevelUpStatusString ( fData, _limitBreakLvUpStatusInfo.LimitBreakLv, _limitBreakLvUpStatusInfo.TargetLevelMaster.level) );
			// Lv stores the number of levels gained, not the resulting level.
			_limitBreakLvUpStatusInfo.Lv = _limitBreakLvUpStatusInfo.TargetLevelMaster.level - (uint)fData.Level;
		}
		else
		{
			// レベルアップしない場合のステータス表示。
			sb.Append ( MakePreStatusString ( fData, true ) );
		}

		_resultText.text = sb.ToString();

		// The cost uses the unclamped rank sum. CalcLimitBreakMoneyCost clamps each step to 4, so
		// steps past 4 are charged at the rank-4 price.
		_execButton.Price = CalcLimitBreakMoneyCost ( fData, (uint)(fData.Rank + afterLimitBreakNum) );
		_execButton.Button.interactable = true;

		// The gauge shows the combined exp, capped by the MaxLv increase.
		SetDispExpGauge( true, _limitBreakLvUpStatusInfo.TargetExp, _limitBreakLvUpStatusInfo.MaxLv );
	}

	private QmaTableTypes.CommonLevelDetail FindLevelDetailWithTargetExp( QmaFragmentsData fragments, uint limitBreakNum, uint targetExp )
	{
		// The row for rarity 4 and rank 4 bounds how far the level scan may go.
		QmaTableTypes.FragmentsLimitBreakDetail maxLimitBreakDetail = Master.FragmentsLimitBreakAccessor.Find( 4, 4 );
		QmaTableTypes.FragmentsLimitBreakDetail limitBreakDetail = Master.FragmentsLimitBreakAccessor.Find( (uint)fragments.Detail.rarity, limitBreakNum );	//限界突破した時用。
		// The scan goes one level past the rank cap, so the first level needing more exp than the
		// target can still be found. Example: cap 40 scans up to 41, and if level 41 needs too
		// much exp, level 40 is returned.
		uint changeLevelMax	= Math.Min( limitBreakDetail.max_level + 1, maxLimitBreakDetail.max_level );
		QmaTableTypes.CommonLevelDetail ret = new QmaTableTypes.CommonLevelDetail();
		// This walks up from the current level and returns the last level whose need_exp fits in
		// targetExp. If no level exceeds targetExp, the detail of changeLevelMax itself is
		// returned, clamped to the rank's cap.
		for( uint i = (uint)fragments.Level; i <= changeLevelMax; i++ )
		{
			ret = Master.CommonLevelAccessor.Find( i );
			if( ret.need_exp > targetExp )
			{
				return Master.CommonLevelAccessor.Find( Math.Max( i - 1, 0 ) );
			}
		}

		return ( ret.level > limitBreakDetail.max_level ) ? Master.CommonLevelAccessor.Find( limitBreakDetail.max_level ) : ret;
	}

	/// <summary>
	/// The rank-4 row for a rarity gives that rarity's full level cap, which the stat and bonus
	/// helpers compare against.
	/// </summary>
	private QmaTableTypes.FragmentsLimitBreakDetail GetMaxLimitBreakDetail( QmaEnums.Rarity rarity )
	{
		return Master.FragmentsLimitBreakAccessor.Find( (uint)rarity, 4 );
	}

	/// <summary>
	/// スキルレベルが上がるものか？
	/// </summary>
	private bool IsSkillLevelUp( uint fragmentsId )
	{
		// Returns true at the first skill whose master level is nonzero. An empty skill list gives
		// false.
		List<uint> skillIds = Master.FragmentsAccessor.GetSkillList ( fragmentsId );

		for( int i = 0; i < skillIds.Count; i++ )
		{
			QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find ( skillIds[i] );
			if( skillDetail.level != 0 )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// ステータス強化表示テキスト作成。
	/// </summary>
	private string MakeLevelUpStatusString( QmaFragmentsData fragmentsData, uint limitBreakNum, uint targetLevel )
	{
		//----------------------------------------
		// Get 素材Frの経験値から加算ステータス。
		//----------------------------------------
		uint atk = 0;
		uint def = 0;
		uint hp  = 0;
		uint tec = 0;

		//作る表示文字列。

		string scenarioOpenStr	= MakeScenerioOpenString ( fragmentsData, limitBreakNum );	//ストーリー開放情報。
		// The skill-level string must be built before the bonus calculations, because it sets
		// SkillLevel, which CalcAdditionalSkillBonus uses to pick the skill level row.
		string skillLevelStr	= MakeSkillLevelUpString ( fragmentsData, limitBreakNum );	//スキルレベルアップ情報。

		// Filled through ref by CalcAdditionalFragmentsBonus with the listed level bonuses.
		string addSkillString	= string.Empty;

		//基礎ステータスの計算。
		CalcBaseStatus ( fragmentsData, targetLevel, limitBreakNum, ref atk, ref def, ref hp, ref tec );

		//追加ボーナスの計算。
		CalcAdditionalFragmentsBonus ( fragmentsData, targetLevel, ref atk, ref def, ref hp, ref tec, ref addSkillString );

		//スキルボーナスの計算。
		CalcAdditionalSkillBonuses ( fragmentsData, ref atk, ref def, ref hp, ref tec );


		QmaTableTypes.FragmentsDetail fragmentsDetail = fragmentsData.Detail;

		//フラグメンツのステータス。
		uint resultHp	= 0;
		uint resultAtk	= 0;
		uint resultDef	= 0;
		uint resultTec	= 0;
		// At the rarity's full level cap the totals are shown as they are, because CalcBaseStatus
		// has already added max_atk and max_def. Below the cap, only atk and def get min_* added;
		// HP and Tec are shown as computed.
		if( targetLevel == this.GetMaxLimitBreakDetail(fragmentsData.Detail.rarity).max_level )
		{
			//上限開放時。
			resultHp	= hp;
			resultAtk	= atk;
			resultDef	= def;
			resultTec	= tec;
		}
		else
		{
			resultHp  = hp;
			resultAtk = fragmentsDetail.min_atk + atk;
			resultDef = fragmentsDetail.min_def + def;
			resultTec = tec;
		}

		StringBuilder sb = new StringBuilder ();
		sb.Append ( MakeStatusUpString ( "WORD_HP_JP", fragmentsData.Hp, resultHp ) ).AppendLine ();	//HP。
		sb.Append ( MakeStatusUpString ( "WORD_ATK_JP", fragmentsData.Atk, resultAtk ) ).AppendLine ();	//攻撃力。
		sb.Append ( MakeStatusUpString ( "WORD_DEF_JP", fragmentsData.Def, resultDef ) ).AppendLine ();	//防御力。
		sb.Append ( MakeStatusUpString ( "WORD_TEC_JP", fragmentsData.Tec, resultTec ) ).AppendLine ();	//Tec。
		sb.Append ( skillLevelStr );					//スキルレベル。
		sb.Append ( scenarioOpenStr );					//ストーリー。
		sb.Append ( addSkillString );					//追加スキルボーナス。

		// Records the ATK and DEF gains over the fragment's current values, using min_atk and
		// min_def plus the accumulated totals.
		_lvUpStatusInfo.Atk = ( fragmentsDetail.min_atk + atk ) - fragmentsData.Atk;
		_lvUpStatusInfo.Def = ( fragmentsDetail.min_def + def ) - fragmentsData.Def;

		return sb.ToString ();
	}

	/// <summary>
	/// Only ATK and DEF get a base value here. HP and TEC come only from bonuses and skills.
	/// </summary>
	private void CalcBaseStatus( QmaFragmentsData fragmentsData, uint targetLevel, uint limitBreakNum, ref uint atk, ref uint def, ref uint hp, ref uint tec )
	{
		QmaTableTypes.FragmentsDetail fragmentsDetail = fragmentsData.Detail;

		if( targetLevel == GetMaxLimitBreakDetail ( fragmentsData.Detail.rarity ).max_level )
		{
			//上限開放時。
			atk += fragmentsDetail.max_atk;
			def += fragmentsDetail.max_def;
		}
		else
		{
			// Below the full cap, the stat grows linearly from the first level. Example: min_atk
			// 100, max_atk 400 and full cap 61 give a step of 5, so level 21 adds 100, and the
			// caller adds min_atk for 200.
			QmaTableTypes.FragmentsLimitBreakDetail maxLimitBreakDetail = GetMaxLimitBreakDetail ( fragmentsData.Detail.rarity );
			Func<uint, uint, float > getStatus = delegate( uint max, uint min )
			{
				return (float)( max - min ) / (float)( maxLimitBreakDetail.max_level - 1 );
			};
			float addAtk = getStatus.Invoke ( fragmentsDetail.max_atk, fragmentsDetail.min_atk );
			float addDef = getStatus.Invoke ( fragmentsDetail.max_def, fragmentsDetail.min_def );

			// Uses TargetLevelMaster.level rather than targetLevel. The cast to uint truncates the
			// fractional part.
			atk += (uint) ( addAtk * ( _limitBreakLvUpStatusInfo.TargetLevelMaster.level - 1 ) );
			def += (uint) ( addDef * ( _limitBreakLvUpStatusInfo.TargetLevelMaster.level - 1 ) );
		}
	}

	private void CalcAdditionalFragmentsBonus( QmaFragmentsData fragmentsData, uint targetLevel, ref uint atk, ref uint def, ref uint hp, ref uint tec, ref string addSkillString )
	{
		// Bonuses for every step up to targetLevel are added. The current level is rounded down to
		// a multiple of 5, and only bonuses from that step upward are listed. Example: level 23
		// lists 20, 25 and so on up to targetLevel.
		uint displayFrom = (uint)fragmentsData.Level / 5;
		displayFrom *= 5;
		uint level = 0;

		StringBuilder addSkillStr = new StringBuilder();
		// The delegate captures the loop variable level, so it checks the current step against
		// displayFrom. It writes each line both to the text and to BonusSkill.
		Action<StringBuilder, QmaEnums.LevelBonusType, uint> addString = delegate( StringBuilder sb, QmaEnums.LevelBonusType category, uint value ) 
		{
			if( level < displayFrom ) return;
			string fmt	= Master.StringAccessor.Get ( "WEAPON_LIST_MIX_RESULT_STATUS" );
			string n	= Utils.GetFragmentsBonusName ( category );
			string txt	= string.Format ( fmt, n, value );
			sb.AppendFormat ( txt ).AppendLine ();
			_limitBreakLvUpStatusInfo.BonusSkill.Add ( txt );
		};
		uint maxLimitLevel = GetMaxLimitBreakDetail ( fragmentsData.Detail.rarity ).max_level;
		// Steps go 0, 5, 10 and on while not past targetLevel. Stat bonuses are added at every
		// step, including steps below displayFrom that are not listed.
		for( ; level <= targetLevel; level += 5 )
		{
			// Steps past the rarity's full cap reuse the cap level's bonus list.
			uint useLevel = Math.Min( level, maxLimitLevel );
			List<QmaTableTypes.FragmentsBonusDetail> bonuses = Master.FragmentsBonusAccessor.FindLvBonusList ( fragmentsData.Detail.lv_bonus_id, useLevel );
			foreach( QmaTableTypes.FragmentsBonusDetail bonus in bonuses )
			{
				switch( bonus.category )
				{
				case QmaEnums.LevelBonusType.UpHp:
					hp += bonus.bonus;
					addString.Invoke( addSkillStr, bonus.category, bonus.bonus );
					break;
				case QmaEnums.LevelBonusType.UpAtk:
					atk += bonus.bonus;
					addString.Invoke( addSkillStr, bonus.category, bonus.bonus );
					break;
				case QmaEnums.LevelBonusType.UpDef:
					def += bonus.bonus;
					addString.Invoke( addSkillStr, bonus.category, bonus.bonus );
					break;
				case QmaEnums.LevelBonusType.UpTec:
					tec += bonus.bonus;
					addString.Invoke( addSkillStr, bonus.category, bonus.bonus );
					break;
				case QmaEnums.LevelBonusType.AddSkill:
					// For AddSkill, the bonus value is a skill id. The skill's self status effect
					// is added to the totals.
					QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find ( bonus.bonus );
					CalcAdditionalSkillBonus ( skillDetail, ref atk, ref def, ref hp, ref tec );

					string fmt		= "{0}　{1}";
					string bonusName = Utils.GetFragmentsBonusName ( (QmaEnums.LevelBonusType)Enum.ToObject( typeof(QmaEnums.LevelBonusType), bonus.category ) );
					string txt		= string.Format ( fmt, bonusName, skillDetail.name );
					// Text for an added skill follows the same displayFrom rule as the stat bonus
					// lines.
					if( level >= displayFrom )
					{
						addSkillStr.AppendFormat ( txt ).AppendLine ();
						_limitBreakLvUpStatusInfo.BonusSkill.Add ( txt );
					}
					break;
				}
			}
		}
		addSkillString = addSkillStr.ToString();
	}

	private void CalcAdditionalSkillBonuses( QmaFragmentsData fragmentsData, ref uint atk, ref uint def, ref uint hp, ref uint tec )
	{
		// Applies every skill the fragment has, whether base or added. Only self-targeted status
		// skills change the totals.
		for( int i = 0; i < fragmentsData.GetAllSkillList ().Count; i++ )
		{
			QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find ( fragmentsData.GetAllSkillList () [i] );
			CalcAdditionalSkillBonus ( skillDetail, ref atk, ref def, ref hp, ref tec );
		}
	}

	private void CalcAdditionalSkillBonus( QmaTableTypes.SkillDetail skillDetail, ref uint atk, ref uint def, ref uint hp, ref uint tec )
	{
		// Skills that are not Status type or not targeting Self add nothing.
		if( skillDetail.type != QmaEnums.SkillType.Status || skillDetail.target != QmaEnums.SkillTarget.Self ) return;

		// Reads the skill's row at level SkillLevel + 1, where SkillLevel is the number of levels
		// gained, 0 if none. Example: gaining 2 skill levels reads the level 3 row.
		QmaTableTypes.SkillDetail changeLevelSkillDetail = Master.SkillAccessor.Find ( skillDetail.skill_id, _limitBreakLvUpStatusInfo.SkillLevel + 1 );
		switch( changeLevelSkillDetail.effect_type1 )
		{
		case QmaEnums.SkillEffectType.Hp:
			hp += (uint)changeLevelSkillDetail.effect1;
			break;
		case QmaEnums.SkillEffectType.Atk:
			atk += (uint)changeLevelSkillDetail.effect1;
			break;
		case QmaEnums.SkillEffectType.Def:
			def += (uint)changeLevelSkillDetail.effect1;
			break;
		case QmaEnums.SkillEffectType.Tec:
			tec += (uint)changeLevelSkillDetail.effect1;
			break;
		}
	}

	/// <summary>
	/// Skill level is taken as fragment level / 15. Example: level 28 to 47 gives 1 to 3, and
	/// SkillLevelMax 2 clamps that to 1 to 2, with SkillLevel = 1. Empty text is returned when the
	/// skills don't level, no step is crossed, or the current value is already at the max.
	/// </summary>
	private string MakeSkillLevelUpString( QmaFragmentsData fragmentsData, uint limitBreakNum )
	{
		int beforeLevel	= fragmentsData.Level / 15;
		int afterLevel	= (int)_limitBreakLvUpStatusInfo.TargetLevelMaster.level / 15;
		if( IsSkillLevelUp ( fragmentsData.Detail.fragments_id ) && afterLevel - beforeLevel > 0 && beforeLevel < fragmentsData.SkillLevelMax )
		{
			afterLevel = Math.Min( afterLevel, (int)fragmentsData.SkillLevelMax );
			_limitBreakLvUpStatusInfo.SkillLevel = (uint)( afterLevel - beforeLevel );
			return MakeStatusUpString ( "WORD_SKILL_LV_JP", (uint)beforeLevel, (uint)( afterLevel ) ) + "\n";
		}

		return string.Empty;
	}

	private string MakeScenerioOpenString( QmaFragmentsData fragmentsData, uint limitBreakNum )
	{
		//ストーリー開放情報。
		QmaTableTypes.CharacterScenarioDetail scenarioDetail = Master.CharacterScenarioAccessor.Find ( fragmentsData.Detail.scenario_id ); 
		// The unlock line appears only when the story is still closed and the target level meets
		// the scenario's condition. It is also recorded in BonusSkill.
		if( !fragmentsData.SenarioOpen && _limitBreakLvUpStatusInfo.TargetLevelMaster.level >= scenarioDetail.condition )
		{
			string txt = Master.StringAccessor.Get ( "OPEN_FRAGMENTS_STORY" );
			_limitBreakLvUpStatusInfo.BonusSkill.Add ( txt );
			return txt + "\n";
		}

		return string.Empty;
	}

	private void SetFocus( bool focus )
	{
		_cursor.gameObject.SetActive( focus );
		_helpText.SetActive( focus );
	}

	/// <summary>
	/// Write-only: setting it shows or hides the cursor and help text together.
	/// </summary>
	public bool isFocus
	{
		set{ SetFocus( value ); }
	}

	public string text
	{
		get{ return _resultText.text; }
	}

	/// <summary>
	/// Returns to the single-fragment view, or to empty text for null, and forgets the merge
	/// inputs. The gauge is left alone. ResetDispExpGauge hides it.
	/// </summary>
	public void ClearText( ulong? serialId )
	{
		this.SetParameter( serialId );
		_scrollRect.verticalNormalizedPosition = 1.0f;		//スクロールを一番上に。

		_baseFragmentsSerialId		= 0;
		_materialFragmentsSerialIds	= new List<ulong>();

		_execButton.Price					= 0;
		_execButton.Button.interactable	= false;
	}

	/// <summary>
	/// Enum.GetValues returns the price values ordered by numeric value. Each step i from Rank + 1
	/// to limitBreakNum adds element min(i, 4) - 1. Example: rank 1 up to 3 adds elements 1 and 2.
	/// No steps give 0.
	/// </summary>
	private uint CalcLimitBreakMoneyCost( QmaFragmentsData fragmentsData, uint limitBreakNum )
	{
		uint cost = 0;
		Array limitPriceArray = Enum.GetValues(typeof( QmaEnums.FragmentsLimitBreakPrice ) );
		for( uint i = (uint)( fragmentsData.Rank + 1 ); i <= limitBreakNum; i++ )
		{
			uint limitNum = Math.Min( i, 4 );	//限界突破上限が4なので。
			QmaEnums.FragmentsLimitBreakPrice limitPrice = (QmaEnums.FragmentsLimitBreakPrice)limitPriceArray.GetValue( (int)( limitNum - 1 ) );
			cost += (uint)limitPrice;
		}

		return cost;
	}

	/// <summary>
	/// ゲージクリアする時に表示したり消したり用。
	/// </summary>
	private void SetDispExpGauge( bool isDisp, uint exp = 0, uint capLevel = 0x7FFFFFFF )
	{
		_expGauge.SetDispLevel ( isDisp );
		_expGauge.SetDispLestExp ( false );
		_expGauge.SetExp ( exp );
		_expGauge.SetLvCap ( capLevel );
	}

	public void ResetDispExpGauge()
	{
		SetDispExpGauge( false );
	}

	/// <summary>
	/// Fills the shared three-slot format with the resolved label, the before value and the after
	/// value.
	/// </summary>
	private string MakeStatusUpString( string label, uint before, uint after )
	{
		string lvFormat = Master.StringAccessor.Get ( "MERGE_RESULT_FORMAT" );

		return string.Format ( lvFormat, Master.StringAccessor.Get ( label ), before, after );
	}
}
