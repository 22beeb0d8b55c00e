/*
 * Builds the limit-break result screen from a Hashtable of scene arguments: a base thumbnail,
 * material thumbnails, and a before/after status panel with an experience gauge. Start fixes the
 * order of steps. CreateAfterStatus instantiates the gauge and status prefabs. SetLevelUpStatus
 * computes stat gains from level growth. CulcBonusStatus derives the evolved skill and its stat
 * bonus. SetAfterStatus sums the base, level-up and bonus values for display. These steps pass
 * data through the m_ fields, not return values, so reordering them feeds default or stale values
 * downstream.
 */
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using Thumbnail;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 限界突破コンポーネント
/// アタッチ場所：FragmentsLimitBreakResult
/// </summary>
public class FragmentsLimitBreakResult : MyPageSceneBase
{
    [SerializeField, NotNull, Header("GameObjects")] private Transform                     _baseFragmentsRoot;
    [SerializeField, NotNull] private RectTransform                _materialFragmentsRoot;
    /// <summary>
    /// Template for a material slot; SetFragmentsMaterial clones it under _materialFragmentsRoot.
    /// </summary>
    [SerializeField, NotNull] private FragmentsListLevelUpAnimSozai _objMaterialFragmentsAttach;
    [SerializeField, NotNull] private CircleLayoutGroup            _circleLayoutGroup;
  
    // ステータスオブジェクト
    [SerializeField, NotNull] private Transform                    m_afterStatusRoot;
    [SerializeField, NotNull] private Transform                    m_gaugeRoot;
    [SerializeField, NotNull] private FragmentsLimitBreakAfter     m_limitBreakAfter;


    [SerializeField, NotNull] private Button                       _exitButton;
    [SerializeField, NotNull] private Animator                     _animator;


    /// <summary>
    /// Both are taken from prefab instances made in CreateAfterStatus and stay null until then;
    /// SetLevelUpStatus already uses m_gaugeExp.
    /// </summary>
    private AfterStatus       m_afterStatus;
    private QMAGaugeExp       m_gaugeExp;


    /// <summary>
    /// Stats added by the evolved skill's effect; rebuilt by CulcBonusStatus and summed in
    /// CulucAfterParam.
    /// </summary>
    private FragmentsLimitBreak.FragmentsStatusParam m_bonusStatus = new FragmentsLimitBreak.FragmentsStatusParam();
    /// <summary>
    /// Stat gain from level growth, rebuilt by SetLevelUpStatus; its rank is filled from the upRank
    /// argument afterwards.
    /// </summary>
    private FragmentsLimitBreak.FragmentsStatusParam m_levelUpStatus = new FragmentsLimitBreak.FragmentsStatusParam();
    /// <summary>
    /// Shown as the before column; replaced wholesale by the baseStatus argument when arguments are
    /// present.
    /// </summary>
    private FragmentsLimitBreak.FragmentsStatusParam m_baseStatus = new FragmentsLimitBreak.FragmentsStatusParam();

    /// <summary>
    /// State before the limit break (level, exp, stats, rank, level cap, skills); every after value
    /// is built on it.
    /// </summary>
    private QmaFragmentsData m_fragmentsDataLvUpBase = new QmaFragmentsData();
    /// <summary>
    /// State after the limit break; only its level, exp and level cap are read here.
    /// </summary>
    private QmaFragmentsData m_fragmentsDataLvUpAfter = new QmaFragmentsData();
       
    //進化したスキル
    private List<uint> m_nextSkillId = new List<uint>();

    private IEnumerator CoFadeOut()
    {
		// Wipes the screen to black and waits for the wipe to finish.
		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
		yield return ScreenInfo.WaitWipe();
    }

    private void Awake()
    {
        base.Awake();

        // Calling an iterator method runs none of its body, so the fade only happens when the base
        // class iterates this object before exit.
        CoPreExitUserProcess = CoFadeOut();

        // Hidden while this scene lives; OnDestroy turns it back on.
        HeaderStatus.SetEnable(false);
    }

    private void OnDestroy()
    {
        HeaderStatus.SetEnable(true);
    }

    protected override IEnumerator Start()
    {
      // Opens the wipe and waits for it to finish before building the view.
      ScreenInfo.WipeOut();
      yield return ScreenInfo.WaitWipe();

        Hashtable sceneArgs = this.userData.sceneArg as Hashtable;
    
        // Stays 0 when no arguments were passed, and the cache lookup below then uses that id.
        ulong baseSerialId = 0;

        if( sceneArgs != null )
        {
            baseSerialId = (ulong)sceneArgs["baseSerialId"];

            //下から2つ目のステータス(強化後のレベル)
            m_fragmentsDataLvUpBase =  (QmaFragmentsData)sceneArgs["baseFragmentsData"];
            //一番下のステータス(強化後のレベル)
            m_fragmentsDataLvUpAfter = (QmaFragmentsData)sceneArgs["baseFragmentsDataAfter"];

            //一番上のステータス(強化前のレベル)
            m_baseStatus = (FragmentsLimitBreak.FragmentsStatusParam)sceneArgs["baseStatus"];
        }

        // The cached instance drives only the base thumbnail; the stat math below uses the
        // argument data.
        QmaFragmentsData baseCache = ResponseCacheBase<FragmentsCache>.Instance.Find(baseSerialId);
    
        //強化ベースかけら
        Thumbnail.FragmentsThumbnail baseThumbnail = Factory.CreateFragmentsThumbnail(_baseFragmentsRoot, Factory.ThumbnailSize.Normal);
        baseThumbnail.SetFromInstance(baseCache);
        // View-only, with its custom level, name and tooltip hidden.
        baseThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
        baseThumbnail.CustomLevel.Visible = false;
        baseThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
        baseThumbnail.thumbnailNameVisible = false;
        baseThumbnail.ToolTipText = null;
        
        List<uint> materialFragmentsIds = (List<uint>)sceneArgs["materialFragmentsIds"];

        // Must come before SetLevelUpStatus, which calls m_gaugeExp.SetUpLv on the gauge created
        // here.
        CreateAfterStatus();
        SetLevelUpStatus();

        //ランク
        m_levelUpStatus.rank = (int)sceneArgs["upRank"];

        // Fills m_nextSkillId and m_bonusStatus, which SetAfterStatus reads through
        // CulucAfterParam, so it must run first.
        CulcBonusStatus();

        SetAfterStatus();

        //かけらか
        if ( materialFragmentsIds[0] == (uint)QmaEnums.FragmentsLimitBreakItemSetting.RedItemId || materialFragmentsIds[0] == (uint)QmaEnums.FragmentsLimitBreakItemSetting.BlueItemId || materialFragmentsIds[0] == (uint)QmaEnums.FragmentsLimitBreakItemSetting.GreenItemId )
        {
            int itemCount = (int)sceneArgs["itemCount"];
            SetItemMaterial(materialFragmentsIds, itemCount);
        }
        else
        {
            SetFragmentsMaterial(materialFragmentsIds);
        }

        // Re-runs the circular layout once the material thumbnails have been added.
        _circleLayoutGroup.SetLayoutVertical();

        _exitButton.onClick.AddListener( OnTapExitButton );
        yield return base.Start();
    }

    /// <summary>
    /// おまじないの場合の素材セット処理
    /// </summary>
    /// <param name="_list"></param>
    private void SetItemMaterial(List<uint> _list, int _itemCount)
    {
        // Makes _itemCount identical thumbnails, all from the first id; e.g. a list holding the
        // red id with count 3 shows three red items.
        for (int i = 0; i < _itemCount; i++)
        {
            ItemThumbnail itemThumbnail = Thumbnail.Factory.CreateItemThumbnail(_materialFragmentsRoot);
            QmaTableTypes.ItemDetail detail = Master.ItemAccessor.Find(_list[0]);
            itemThumbnail.buttonState   = Thumbnail.ItemThumbnail.ButtonState.CompositSozai;
            itemThumbnail.SetFromDetail(detail);
            itemThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
            itemThumbnail.thumbnailNameVisible = false;
        }

        // Both material paths set this animator integer to 1.
        _animator.SetInteger("special", 1);
    }

    /// <summary>
    /// かけらの場合の素材セット処理
    /// </summary>
    /// <param name="_list"></param>
    private void SetFragmentsMaterial(List<uint> _list)
    {
        // The clone keeps the template's active state, so it is switched on next; only the first
        // id in the list gets a slot.
        FragmentsListLevelUpAnimSozai obj = UnityEngine.Object.Instantiate( _objMaterialFragmentsAttach, _materialFragmentsRoot );
        obj.gameObject.SetActive(true);

        Thumbnail.FragmentsThumbnail materialThumbnail = Factory.CreateFragmentsThumbnail(obj.transform, Factory.ThumbnailSize.Normal);
        materialThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
        materialThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);

        QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find(_list[0]);
        materialThumbnail.SetFromDetail(detail);
        materialThumbnail.thumbnailNameVisible = false;

        _animator.SetInteger("special", 1);
    }

    /// <summary>
    /// スキル情報、進化アニメーションを再生
    /// </summary>
    private void CreateAfterStatus()
    {
        // Each prefab is loaded by path and its instance is parented with worldPositionStays
        // false, so it takes its parent's local layout.
        GameObject gaugeObj = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge.prefab");

        GameObject gaugeObject = UnityEngine.Object.Instantiate(gaugeObj);
        gaugeObject.transform.SetParent(m_gaugeRoot, false);

        m_gaugeExp = gaugeObject.GetComponent<QMAGaugeExp>();

        GameObject afterStatusObj = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/afterStatus.prefab");

        GameObject statusAfterObject = UnityEngine.Object.Instantiate(afterStatusObj);
        statusAfterObject.transform.SetParent(m_afterStatusRoot, false);

        m_afterStatus = statusAfterObject.GetComponent<AfterStatus>();
    }

    /// <summary>
    /// ステータス情報をセットする
    /// </summary>
    private void SetAfterStatus()
    {
        // The before column is the baseStatus argument as passed; the after column is computed.
        FragmentsLimitBreak.FragmentsStatusParam beforeParam = m_baseStatus;
        FragmentsLimitBreak.FragmentsStatusParam afterParam = CulucAfterParam();
       
        // The constructor takes no rank, so both ranks are assigned below: before from the base
        // data, after from the upRank value held in m_levelUpStatus.
        AfterStatus.cFragmentsParam _befor = new AfterStatus.cFragmentsParam( beforeParam.level,
                                                  beforeParam.hp,
                                                  beforeParam.atk,
                                                  beforeParam.def,
                                                  beforeParam.tec,
                                                  beforeParam.mnd,
                                                  beforeParam.skill,
                                                  beforeParam.maxlevel,
                                                  -1 );
        AfterStatus.cFragmentsParam _after = new AfterStatus.cFragmentsParam( afterParam.level,
                                                 afterParam.hp,
                                                 afterParam.atk,
                                                 afterParam.def,
                                                 afterParam.tec,
                                                 afterParam.mnd,
                                                 afterParam.skill,
                                                 afterParam.maxlevel,
                                                 -1 );

        _befor.rank  = m_fragmentsDataLvUpBase.Rank;
        _after.rank  = m_levelUpStatus.rank;

        m_afterStatus.gameObject.SetActive(true);

        // ステータスをセットする
        m_afterStatus.SetNode(_befor , _after, false);
        // Passes the old and new caps, which the after panel turns into the old cap and its
        // increase.
        m_limitBreakAfter.SetUpLimitBreakLevel((uint)m_fragmentsDataLvUpBase.LevelMax, (uint)m_fragmentsDataLvUpAfter.LevelMax);

        // 経験値をセットする
        uint addExp = m_fragmentsDataLvUpAfter.Exp - m_fragmentsDataLvUpBase.Exp; // 増えた経験値
        // setLvNow is true only when experience rose; e.g. 1200 before and 1500 after gives 300 to
        // animate.
        if( addExp != 0 )
        {
            m_gaugeExp.setLvNow = true;
        }
        else
        {
            m_gaugeExp.setLvNow = false;
        }

        // The gauge starts at the old exp, animates the gain, then takes the new level cap.
        m_gaugeExp.SetExp( m_fragmentsDataLvUpBase.Exp );
        m_gaugeExp.PlaySetAddExp( addExp , null , null , null);
        m_gaugeExp.SetLvCap( (uint)m_fragmentsDataLvUpAfter.LevelMax );

        // ★の数
        _animator.SetInteger("star", m_levelUpStatus.rank);
    }

    /// <summary>
    /// 合成後のステータスパラメータを計算する
    /// </summary>
    private FragmentsLimitBreak.FragmentsStatusParam CulucAfterParam()
    {
        FragmentsLimitBreak.FragmentsStatusParam retParam;

        // Each stat is base + level-up gain + skill bonus; e.g. base Atk 105, gain 4 and bonus 10
        // give 119. The level comes from the after data and the level cap from the base data.
        retParam = new FragmentsLimitBreak.FragmentsStatusParam();

        // かけらレベル
        retParam.level = (uint)m_fragmentsDataLvUpAfter.Level;
        // 体力
        retParam.hp = (uint)(m_fragmentsDataLvUpBase.Hp + m_levelUpStatus.hp + m_bonusStatus.hp);
        // 攻撃力
        retParam.atk = (uint)(m_fragmentsDataLvUpBase.Atk + m_levelUpStatus.atk + m_bonusStatus.atk);
        // 守備力
        retParam.def = (uint)(m_fragmentsDataLvUpBase.Def + m_levelUpStatus.def + m_bonusStatus.def);
        // 技 
        retParam.tec = (uint)(m_fragmentsDataLvUpBase.Tec + m_levelUpStatus.tec + m_bonusStatus.tec);
        // 魔力
        retParam.mnd = (uint)(m_fragmentsDataLvUpBase.Mnd + m_levelUpStatus.mnd + m_bonusStatus.mnd);
        // ランク
        int rank =  (int)Mathf.Clamp((m_fragmentsDataLvUpBase.Rank + m_levelUpStatus.rank), 0, 4);

        // Clamped to 0..4; e.g. base rank 3 plus up rank 2 gives 5, stored as 4.
        retParam.rank = rank;

        retParam.maxlevel = (uint)m_fragmentsDataLvUpBase.LevelMax;

        // Uses the evolved skill when CulcSkillBonusStatus produced one; otherwise the base's
        // skill list is kept unchanged.
        if (m_nextSkillId.Count != 0)
        {
            retParam.skill = m_nextSkillId;
        }
        else
        {
            retParam.skill = m_fragmentsDataLvUpBase.GetAllSkillList();
        }
            
        return retParam;
    }
    


    /// <summary>
    /// 限界突破実行後のステータス情報を作る
    /// </summary>
    private void SetLevelUpStatus()
    {
        QmaTableTypes.FragmentsDetail baseDetail = m_fragmentsDataLvUpBase.Detail; // かけらの情報
        uint maxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)baseDetail.rarity, 4u).max_level;
        FragmentsLevelupStatusInfoFloat reqInfo = m_fragmentsDataLvUpBase.LvUpStatusInfo;

        // 次のレベルで上がるパラメータを、求める
        uint limitBreakMaxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)baseDetail.rarity, 4u).max_level;

        // The per-level step spreads the max−min range over the master cap, looked up with the
        // rarity and 4; e.g. min 100, max 199 and cap 100 give 1.0 per level.
        float levelUpVarAtk = (baseDetail.max_atk - baseDetail.min_atk) / (float)(limitBreakMaxLevel - 1);
        float levelUpVarDef = (baseDetail.max_def - baseDetail.min_def) / (float)(limitBreakMaxLevel - 1);

        m_levelUpStatus = new FragmentsLimitBreak.FragmentsStatusParam();

        // Computed before the check below, but only used when the after level is higher.
        uint upLv      = (uint)m_fragmentsDataLvUpAfter.Level - (uint)m_fragmentsDataLvUpBase.Level;

        // Atk and def gains are the formula value at the after level minus the base's current
        // stat; e.g. step 1.0 at after level 10 gives min 100 plus 9, and a base Atk of 105 leaves
        // a gain of 4. Other stats stay 0, and with no level rise nothing is set.
        if( m_fragmentsDataLvUpAfter.Level > m_fragmentsDataLvUpBase.Level )
        {  
            // 攻撃
            m_levelUpStatus.atk = (uint)(baseDetail.min_atk + UtilsMath.FloorToUintParam(levelUpVarAtk * ((int)m_fragmentsDataLvUpAfter.Level - 1)) - m_fragmentsDataLvUpBase.Atk);
            //守備
            m_levelUpStatus.def = (uint)(baseDetail.min_def + UtilsMath.FloorToUintParam(levelUpVarDef * ((int)m_fragmentsDataLvUpAfter.Level - 1)) - m_fragmentsDataLvUpBase.Def);

            // Tells the gauge how many levels were gained.
            m_gaugeExp.SetUpLv(upLv);
        }        

    }

    /// <summary>
    /// 限界突破ボーナスによるパラメータ上昇値の計算
    /// </summary>
    private void CulcBonusStatus()
    {
        // Reset so the skill effect below adds onto zeroed values; the bonus table is chosen by
        // the base detail's lv_bonus_id.
        m_bonusStatus = new FragmentsLimitBreak.FragmentsStatusParam();

        // 現在の限界突破ボーナスををレベルで取得
        uint bonusId = m_fragmentsDataLvUpBase.Detail.lv_bonus_id;
        List<QmaTableTypes.FragmentsBonusDetail> levelBonusDetails = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);

        //スキル
        CulcSkillBonusStatus(levelBonusDetails);

    }


    /// <summary>
    /// スキルによるパラメータ上昇値の計算
    /// </summary>
    private void CulcSkillBonusStatus(List<QmaTableTypes.FragmentsBonusDetail> _list)
    {
        List<uint> skillId = new List<uint>();
        skillId = m_fragmentsDataLvUpBase.GetAllSkillList();

        // Only the first skill of the base is considered; with no skills, no bonus is added and
        // m_nextSkillId is left as it was.
        if(skillId.Count != 0)
        {
            QmaTableTypes.SkillDetail baseSkillDetail  = Master.SkillAccessor.Find( skillId[0] );

            uint tgSkillId = baseSkillDetail.skill_id;

            //破壊するスキルの上昇したレベル
            uint includeLevel = 0;
            m_nextSkillId.Clear();
            //リストの１番目の数値が現在のレベル以下である
            if (_list[0].level <= m_fragmentsDataLvUpAfter.Level)
            {
                if (_list[0].level <= m_fragmentsDataLvUpAfter.Level) 
                {
                    //１桁目を０にする
                    tgSkillId = baseSkillDetail.skill_id - baseSkillDetail.level;
                    // Scans SkillLevelUp entries in list order and keeps the bonus of the last
                    // level reached: e.g. levels 10, 20 and 30 with bonuses 2, 3 and 4 at after
                    // level 25 keep 2, then 3, then stop at 30 and take the entry before it,
                    // giving 3.
                    for (int i = 0; i < _list.Count; i++)
                    {
                        if (_list[i].category == QmaEnums.LevelBonusType.SkillLevelUp)
                        {
                            // 現在のレベルに一致するものが、取得できた
                            if (m_fragmentsDataLvUpAfter.Level == _list[i].level)
                            {
                                includeLevel = _list[i].bonus;
                                break;
                            }
                            //取得レベルを超えた時
                            if(m_fragmentsDataLvUpAfter.Level < _list[i].level)
                            {
                                int index = Mathf.Clamp((i - 1), 0, 15);
                                includeLevel = _list[index].bonus;
                                break;
                            }
                            else
                            {
                                includeLevel = _list[i].bonus;
                            }
                        }
                    }
                    // Clamped to 1..15, so finding no matching entry still yields level 1; e.g.
                    // skill_id 3005 at level 5 becomes 3000, and adding 3 gives 3007.
                    includeLevel = (uint)Mathf.Clamp((float)includeLevel, 1, 15);
                    tgSkillId = tgSkillId + (uint)includeLevel;
                    m_nextSkillId.Add(tgSkillId);
                }
            }

            // スキルIDをマスタから検索してそして返す

            QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find( tgSkillId );

            // 条件がturn効果でない
            if (skillDetail.condition_type == QmaEnums.SkillConditionType.None)
            {
                // Only skills without a condition add a stat: effect1 goes to the stat named by
                // effect_type1, and other effect types add nothing.
                switch (skillDetail.effect_type1)
                {
                    case QmaEnums.SkillEffectType.Atk:
                        m_bonusStatus.atk += (uint)skillDetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Def:
                        m_bonusStatus.def += (uint)skillDetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Tec:
                        m_bonusStatus.tec += (uint)skillDetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Mnd:
                        m_bonusStatus.mnd += (uint)skillDetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Hp:
                        m_bonusStatus.hp += (uint)skillDetail.effect1;
                        break;
                    default:
                        break;
                }
            }
        }
    }


    private void OnTapExitButton()
    {
        // Plays the select sound before leaving through the base class Exit.
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        Exit();
    }

}
