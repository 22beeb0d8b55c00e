/*
 * Runs the enemy side of the standard battle. It keeps the ordered list of monsters for one
 * battle, loads and swaps the enemy body prefab, picks the enemy's emblem from its HP ratio, and
 * computes the damage the party deals and takes. SetMonsterSettings must run before any loader.
 * LoadEnemy or LoadEnemyResume then places an enemy, and CoSetNextEnemy advances m_CurrentMonster,
 * which most calculations read through currentMonster. The coroutines for entry, boss lines, win,
 * lose, special skill effects, reward fall and coins drive the camera, UI and sound through scene
 * objects found in Awake. Multiplayer is assumed whenever a QmaWsGameControl exists in the scene.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Master;
using QmaTableTypes;
using static QmaDungeonRoomInstanceData;
using QmaWsSyncName;
using QmaEnums;
using GameObjectExtensions;

/// <summary>
/// Scene component that must sit in the same scene as GamePlayScene, GamePlayStage and BattleBase,
/// because Awake looks each of them up once and the methods use them without null checks.
/// </summary>
public class BattleStdCommon : MonoBehaviour
{
	//=================================
	// public
	//=================================
	public class SpecialSkillEffectInfo
    {
        /// <summary>
        /// Extra damage, derived from attack and capped by the monster's fixed received damage when
        /// that is nonzero.
        /// </summary>
        public uint addDamage;
        public uint addCounter;
        /// <summary>
        /// Heal amount derived from the member's mnd value.
        /// </summary>
        public uint recovery;
        /// <summary>
        /// The raw skill value is copied in as is, not scaled by any stat.
        /// </summary>
        public uint damageBlock;
        public uint damageReflection;

        public SpecialSkillEffectInfo()
        {
        }

        /// <summary>
        /// Resets every field to zero, so the switch in CalcSpeciallSkillEffect can add onto a
        /// fresh result.
        /// </summary>
        public void Clear()
        {
            addDamage = 0;
            addCounter = 0;
            recovery = 0;
            damageBlock = 0;
            damageReflection = 0;
        }
    }

    /// <summary>
    /// Random source handed in by SetMonsterSettings; it is stored and exposed here for other code.
    /// </summary>
    public System.Random m_Random;
    [Header("タイミング")]
    [SerializeField]
    private float m_WaitTimeEnemyEntryPrev = 1f;
    [SerializeField]
    private float m_WaitTimeEnemyEntryAfter = 2f;
    [Header("敵プレハブ")]
	[SerializeField]
	public EnemyBody prefabEnemyBody;
    [Header("敵配置")]
    [SerializeField]
    public GameObject enemyUnitRoot = null;
    private GamePlayScene m_Scene;
    private GamePlayStage m_Stage;
    /// <summary>
    /// One entry per monster in battle order, filled by SetMonsterSettings.
    /// </summary>
    private List<MonsterInfo> m_MonsterInfo = new List<MonsterInfo>();
    /// <summary>
    /// Index into m_MonsterInfo of the enemy on stage. It starts at 0, is set directly on resume
    /// and rises by one in CoSetNextEnemy.
    /// </summary>
    private int m_CurrentMonster;
    private BattleBase m_BattleBase;
    [HideInInspector]
    public EnemyBody enemy;
    [HideInInspector]
    public BattleUnitEnemy2D unitEnemy;
    /// <summary>
    /// Emblem last applied to the scene. UpdateEnemyEmblem compares against it to report a change.
    /// </summary>
    private QmaEnums.Emblem m_EnemyWeakType;
    /// <summary>
    /// Static reward count taken from the first monster in SetMonsterSettings. DestroyEnemy reads
    /// it to decide whether to drop treasure.
    /// </summary>
    public static uint s_RewardTresure;
    private QmaWsGameControl m_WsGameControl;
    /// <summary>
    /// Reads the boss flag of the first monster in the list, not of the current one, so every enemy
    /// in the battle shares that answer.
    /// </summary>
    public bool isBoss
    {
        get
        {
            return m_MonsterInfo[0].detail.boss;
        }
    }

    public MonsterInfo firstMonster
    {
        get
        {
            return m_MonsterInfo[0];
        }
    }

    public MonsterInfo currentMonster
    {
        get
        {
            return m_MonsterInfo[m_CurrentMonster];
        }
    }

    public int enemyNo
    {
        get
        {
            return m_CurrentMonster;
        }
    }
    
    /// <summary>
    /// True while a later monster remains; with 3 monsters and index 1, 1 + 1 &lt; 3 holds, but at
    /// index 2 it does not.
    /// </summary>
    public bool isExistsNextEnemy
    {
        get
        {
            return (m_CurrentMonster + 1 < m_MonsterInfo.Count);
        }
    }

    /// <summary>
    /// Multiplayer is inferred only from whether a QmaWsGameControl was found in Awake.
    /// </summary>
    private bool multiMode
    {
        get
        {
            return m_WsGameControl != null;
        }
    }

    /// <summary>
    /// Set for the whole run of CoSpecialSkillEffect. DestroyEnemy waits until it drops back to
    /// false.
    /// </summary>
    private bool m_isPlaySpSkill;
    public bool isPlaySpSkill
    {
        get
        {
            return m_isPlaySpSkill;
        }
    }
    
    /// <summary>
    /// Shared callback that does nothing, passed to every coin emit.
    /// </summary>
    static CoinManager.CoinHitCallback ccl = delegate (System.Object param) { };
    
    private void Awake()
    {
        // These lookups run once. Objects created later are not seen, and a missing object
        // surfaces later as a null reference.
        m_Scene = FindObjectOfType<GamePlayScene>();
        m_Stage = FindObjectOfType<GamePlayStage>();
        m_BattleBase = FindObjectOfType<BattleBase>();
        m_WsGameControl = FindObjectOfType<QmaWsGameControl>();
    }

    /// <summary>
    /// Pairs the battle data with its master detail row, found by the monster's id.
    /// </summary>
    private MonsterInfo ConvertMonster(BattleMonsterData monster)
    {
        MonsterInfo info = new MonsterInfo();
        info.monsterData = monster;
        info.detail = DungeonMonsterAccessor.Find(monster.monster.MonsterId);

        return info;
    }

    /// <summary>
    /// Builds a stand-alone monster from a master row for testing: 100000 HP, stats of 1, and only
    /// the HP thresholds of the emblem list copied over. The detail gets fixed placeholder texts
    /// and is flagged as a boss.
    /// </summary>
    private MonsterInfo MakeDummyMonsterInfo(DungeonMonsterDetail md)
    {
        MonsterInfo info = new MonsterInfo();
        info.monsterData = new BattleMonsterData(new Monster(), new List<BoxReward>(), 1);
        info.monsterData.monster.m_monster_id = md.monster_id;
        info.monsterData.monster.m_hp = 100000;
        info.monsterData.monster.m_atk = 1;
        info.monsterData.monster.m_def = 1;
        info.monsterData.monster.m_first_counter = 1;
        info.monsterData.monster.m_atk_counter = 1;
        var monsterAttr = DungeonMonsterEmblemAccessor.Get(md.emblem_id);
        info.monsterData.monster.m_emblem = new List<Monster.EmblemInfo>();
        for (int i = 0; i < monsterAttr.Count; i++)
        {
            Monster.EmblemInfo em = new Monster.EmblemInfo();
            em.hp = monsterAttr[i].hp;
            info.monsterData.monster.m_emblem.Add(em);
        }

        info.detail.monster_id = md.monster_id;
        info.detail.name = "デバッグ用の敵";
        info.detail.emblem_id = 2;
        info.detail.hp = info.monsterData.monster.m_hp;
        info.detail.atk = info.monsterData.monster.m_atk;
        info.detail.def = info.monsterData.monster.m_def;
        info.detail.first_counter = info.monsterData.monster.m_first_counter;
        info.detail.atk_counter = info.monsterData.monster.m_atk_counter;
        info.detail.angry_hp = 30;
        info.detail.counter_flag = true;
        info.detail.boss = true;
        info.detail.cutin = "カットインテキストです";
        info.detail.start_talk = "デバッグ用敵です";
        info.detail.hp_down1_talk = "HP60%の時のセリフです";
        info.detail.hp_down2_talk = "HP30%の時のセリフです";
        info.detail.dead_talk = "HP0の時のセリフです";
        info.detail.prefab_name = md.prefab_name;

        return info;
    }
    
    // 敵の情報セット
    public void SetMonsterSettings(List<BattleMonsterData> monsterData, System.Random rnd)
    {
        // Clearing first makes each call replace the whole battle's lineup instead of appending to
        // it.
        m_MonsterInfo.Clear();
        for(int i = 0; i < monsterData.Count; i++)
        {
            m_MonsterInfo.Add(ConvertMonster(monsterData[i]));
        }
        m_Random = rnd;
        m_CurrentMonster = 0;
        
        // Requires a non-empty list, since element 0 is read without a check.
        s_RewardTresure = monsterData[0].rewardNum;
    }
    
    //=============================
    // 敵属性の取得
    //=============================
    // 現在HPから取得
    public QmaEnums.Emblem GetEnemyEmblem()
    {
        // 現在のHPから取得
        return GetEnemyEmblem(m_Scene.enemyStatus.currentHp);
    }
    
    // HPから取得
    public QmaEnums.Emblem GetEnemyEmblem(uint hp)
    {
        // The emblem list is read as (emblem, HP percent threshold) pairs, and entry 0 is the
        // default.
        var emblems = m_MonsterInfo[m_CurrentMonster].monsterData.monster.Attribute;
        // Integer percent of HP left; for example, hp 450 of maxHp 1000 gives 45.
        uint rate = 100 * hp / m_Scene.enemyStatus.maxHp;
        QmaEnums.Emblem attr = emblems[0].emblem;
        // 後ろから順に調べていく
        for (int i = 1; i < emblems.Count; i++)
        {
            if (rate > emblems[i].hp) break;
            attr = emblems[i].emblem;
        }
        return attr;
    }

    // 敵の読み込み＆配置
    public IEnumerator LoadEnemy()
    {
        //=============================
        // 敵の読み込み＆配置
        //=============================
        m_Scene.enemyStatus.InitHp(m_MonsterInfo[0].monsterData.monster.Hp, m_MonsterInfo[0].monsterData.monster.Hp);
        // The order here is (atk counter, first counter). CoSetNextEnemy passes them the same
        // way.
        m_Scene.enemyAttackTimer.Init(m_MonsterInfo[0].monsterData.monster.AtkCounter, m_MonsterInfo[0].monsterData.monster.FirstCounter);
        // The weak emblem has to be known before the scene shows it, so it is computed after
        // InitHp has set the HP it reads.
        m_EnemyWeakType = GetEnemyEmblem();
        m_Scene.SetEnemyAtribute(m_EnemyWeakType);

        // Instantiated with no parent, then reparented with worldPositionStays false, so it takes
        // local coordinates under the root.
        enemy = Instantiate(prefabEnemyBody.gameObject).GetComponent<EnemyBody>();

        enemy.transform.SetParent(enemyUnitRoot.transform, false);
        // モンスターID　→　プレファブ名
        yield return enemy.CoLoadEnemy("Enemies/" + m_MonsterInfo[0].detail.prefab_name + "/prefabs");

        // The kind follows isBoss, which reads the first monster.
        if (isBoss) enemy.kind = EnemyBody.Kind.Boss;
        else enemy.kind = EnemyBody.Kind.Zako;

        unitEnemy = enemyUnitRoot.AddComponent<BattleUnitEnemy2D>();
        enemyUnitRoot.transform.position = m_Stage.objEnemyPos.position;

        GameStopManager gsm = FindObjectOfType<GameStopManager>();
        // Registers the enemy's animators in slot 0 so GameStopManager can pause them. OnDisable
        // and CoSetNextEnemy remove that same slot.
        gsm.SetAnimator(0, enemyUnitRoot.GetComponentsInChildren<Animator>(true));
    }

    // 敵の読み込み＆配置（中断再開時）
    public IEnumerator LoadEnemyResume(int no, uint hp, uint turn)
    {
        //=============================
        // 敵の読み込み＆配置
        //=============================
        m_CurrentMonster = no;
        m_Scene.enemyStatus.InitHp(m_MonsterInfo[no].monsterData.monster.Hp, hp);
        // The saved turn value takes the second argument, where LoadEnemy passes the first
        // counter.
        m_Scene.enemyAttackTimer.Init(m_MonsterInfo[no].monsterData.monster.AtkCounter, turn);
        m_EnemyWeakType = GetEnemyEmblem();
        m_Scene.SetEnemyAtribute(m_EnemyWeakType);

        enemy = Instantiate(prefabEnemyBody.gameObject).GetComponent<EnemyBody>();

        enemy.transform.SetParent(enemyUnitRoot.transform, false);
        // モンスターID　→　プレファブ名
        yield return enemy.CoLoadEnemy("Enemies/" + m_MonsterInfo[no].detail.prefab_name + "/prefabs");

        if (isBoss) enemy.kind = EnemyBody.Kind.Boss;
        else enemy.kind = EnemyBody.Kind.Zako;

        unitEnemy = enemyUnitRoot.AddComponent<BattleUnitEnemy2D>();
        enemyUnitRoot.transform.position = m_Stage.objEnemyPos.position;

        GameStopManager gsm = FindObjectOfType<GameStopManager>();
        gsm.SetAnimator(0, enemyUnitRoot.GetComponentsInChildren<Animator>(true));
    }

    // 次の敵を出現させる
    public IEnumerator CoSetNextEnemy()
    {
        //=============================
        // 現在の敵撤去
        //=============================
        
        GameStopManager gsm = FindObjectOfType<GameStopManager>();
        // 怒りエフェクトを消す
        enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);
        // Waits for the old enemy's exit behaviour before its animators leave slot 0 and its body
        // is destroyed.
        yield return unitEnemy.CoDestroyBehavior(this.multiMode, (AnimationEvent ae, string[] param) => { });
        gsm.RemoveAnimator(0);

        // 削除
        Destroy(enemy.gameObject);

        //=============================
        // 次の敵の準備
        //=============================
        m_CurrentMonster++;
        MonsterInfo monsterInfo = m_MonsterInfo[m_CurrentMonster];
        
        m_Scene.enemyStatus.InitHp(monsterInfo.monsterData.monster.Hp, monsterInfo.monsterData.monster.Hp);
        // The new monster starts at full HP and its first counter, as in LoadEnemy.
        m_Scene.enemyAttackTimer.Init(monsterInfo.monsterData.monster.AtkCounter, monsterInfo.monsterData.monster.FirstCounter);
        m_EnemyWeakType = GetEnemyEmblem();
        m_Scene.SetEnemyAtribute(m_EnemyWeakType);

        enemy = Instantiate(prefabEnemyBody.gameObject).GetComponent<EnemyBody>();
        
        enemy.transform.SetParent(enemyUnitRoot.transform, false);

        // モンスターID　→　プレファブ名
        yield return enemy.CoLoadEnemy("Enemies/" + monsterInfo.detail.prefab_name + "/prefabs");

        if (isBoss) enemy.kind = EnemyBody.Kind.Boss;
        else enemy.kind = EnemyBody.Kind.Zako;

        unitEnemy = enemyUnitRoot.AddComponent<BattleUnitEnemy2D>();
        enemyUnitRoot.transform.position = m_Stage.objEnemyPos.position;
        

        // Slot 0 was already emptied above; clearing it again just before re-registering keeps it
        // holding only the new body's animators.
        gsm.RemoveAnimator(0);
        gsm.SetAnimator(0, enemyUnitRoot.GetComponentsInChildren<Animator>(true));

        //=============================
        // 次の敵の配置
        //=============================
        yield return this.CoEntryEnemy();
    }
    
    // 敵の属性補強切替
    public bool UpdateEnemyEmblem()
    {
        QmaEnums.Emblem emblem = GetEnemyEmblem();
        if (m_EnemyWeakType != emblem)
        {
            m_EnemyWeakType = emblem;
            m_Scene.SetEnemyAtribute(emblem);
            return true;
        }
        return false;
    }

    // 敵属性変更演出
    public IEnumerator CoEnemyChangeAttribute()
    {
        // SE
        SoundPlayer.PlaySe("SD_MC_SKILL_F1");

        yield return null;
    }
    
    //保険
    void OnDisable()
    {
        // GameStopManager may already be gone while the scene unloads, hence the null check before
        // freeing slot 0.
        GameStopManager gsm = FindObjectOfType<GameStopManager>();
        if (gsm != null)
            gsm.RemoveAnimator(0);
    }
    
    /// <summary>
    /// Builds the SP gauge gain for all four party slots. The attacker gets the attack base plus
    /// sp_gauge_fix, and every other slot gets the other base, each clamped to SpAddLimit. For
    /// example, with bases 30 and 10, fix 25 and limit 50, the attacker gets 50 and the others 10.
    /// </summary>
    protected uint[] CalcSkillGaugeCorrect(int idxAttacker, int bonus, MemberParamUpData paramUp)
    {
        int upLimit = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddLimit).value;
        int upAtk,upOther;
        upAtk = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddBaseAtkPc).value;
        upOther = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddBaseOtherPc).value;
        upAtk += paramUp.sp_gauge_fix;
        upAtk = Mathf.Min(upAtk, upLimit);
        upOther = Mathf.Min(upOther, upLimit);

        uint[] correct = new uint[4];
        for (int i = 0; i < 4; i++)
        {
            if (i == idxAttacker) correct[i] = (uint)upAtk;
            else correct[i] = (uint)upOther;
        }
        return correct;
    }

    /// <summary>
    /// Computes one member's hit on the current enemy: atk minus def, floored at 1, then scaled by
    /// the critical and emblem factors in per-mille. The result is packed with the SP gains and the
    /// attacker's weapon type for sending.
    /// </summary>
    public BattleSendDamageData CalcSendDamageSingle(int idxMemberOrigin, BattleEmblemBonus emblmBonus, ActivationSkillList skillList, MemberParamUpData paramUp)
    {
        var monster = this.m_MonsterInfo[m_CurrentMonster];
        // Attack already includes atk_per and atk_fix from paramUp.
        int atk = CalcMemberAtk(idxMemberOrigin, paramUp);
        bool critical = CalcCritical(idxMemberOrigin, skillList, paramUp);
        // Per-mille multiplier for the enemy's emblem at its current HP. It is applied only when
        // it differs from EmblemBonusBase.
        int bonus = emblmBonus.GetBonus(GetEnemyEmblem());
        int def = (int)monster.monsterData.monster.Def;
        uint fix = monster.detail.fix_receive_damage;
        int calc;
        // A zero fix_receive_damage means normal damage rules. Otherwise the else branch runs,
        // which keeps def and applies no paramUp boosts or cap. The fix value itself is not used
        // by this method.
        if (fix == 0)
        {
            if (paramUp.def_ignore)
            {
                def = 0;
            }
            int sub = atk - def;
            if (sub < 1) sub = 1;
            if (critical)
            {
                // The long cast keeps the product in range before the divide; for example, 300 ×
                // 1310 / 1000 = 393.
                sub = (int)((long)sub * CalcCriticalScale(idxMemberOrigin) / 1000);
            }
            if (bonus != BattleEmblemBonus.EmblemBonusBase)
            {
                sub = (int)((long)sub * bonus / 1000);
            }
            calc = sub;
            // The bonuses stack in order. Sub 471 with dmg_per 100 adds 47 (518), dmg_fix 10 gives
            // 528, and an early-answer bonus of 0.1 gives 528 + 52.8, truncated to 580.
            calc += (int)(((long)sub * paramUp.dmg_per) / 1000);
            calc += paramUp.dmg_fix;
            calc = (int)(calc + calc * paramUp.ealry_answer_bonus);

            // 先制攻撃時、10%を超えていた場合は10%に切り捨て
            if (skillList.IsExists(QmaEnums.SkillConditionType.Start, QmaEnums.SkillEffectType.Attack))
            {
                // Ten percent of the monster's base HP, so a monster with 5000 HP caps this hit at
                // 500.
                uint tenPer = (uint)(currentMonster.monsterData.monster.Hp * 10ul / 100ul);
                if (calc > tenPer) calc = (int)tenPer;
            }
        }
        else
        {
            int sub = atk - def;
            if (sub < 1) sub = 1;
            if (critical)
            {
                sub = (int)((long)sub * CalcCriticalScale(idxMemberOrigin) / 1000);
            }
            if (bonus != BattleEmblemBonus.EmblemBonusBase)
            {
                sub = (int)((long)sub * bonus / 1000);
            }
            calc = sub;
        }

        uint[] skillGaugeCorrect = CalcSkillGaugeCorrect(idxMemberOrigin, bonus, paramUp);
        BattleUnitPlayer player = this.m_Stage.GetBattlePlayerFromOriginIndex(idxMemberOrigin);
        // def_ignore is sent as given, even on the fixed-damage branch where it did not zero def.
        return new BattleSendDamageData(idxMemberOrigin, (uint)calc, critical, bonus, paramUp.def_ignore, skillGaugeCorrect, player.avatar.typeWeapon);
    }

    // BOSS用
    public BattleReceiveDamageData CalcReceiveDamgeSingle(MemberParamUpData paramUp, MemberSpParamUpData spParamUp)
    {
        uint partyDef = CalcPartyDef();
        int atk = (int)(m_MonsterInfo[m_CurrentMonster].monsterData.monster.Atk - partyDef);
        // Minimum damage is 5% of the monster's attack and never below 1. Atk 1000 against party
        // def 980 leaves 20, which is raised to 50.
        int minimum = (int)((long)(m_MonsterInfo[m_CurrentMonster].monsterData.monster.Atk * 5ul) / 100);
        minimum = Math.Max(1, minimum);
        atk = Math.Max(atk, minimum);

        int block = 0;
        int blockPer = paramUp.damage_block_per;
        if (spParamUp != null)
        {
            // The stronger of the member's block and the special skill's block wins; both are
            // per-mille.
            if (blockPer < spParamUp.damage_block) blockPer = spParamUp.damage_block;
        }
        if (blockPer != 0)
        {
            // With damage 500 and block 300 per-mille, 150 is removed, leaving 350.
            block = (int)(((long)atk * blockPer) / 1000);
            atk -= block;
            atk = Mathf.Max(atk, 0);
        }
        
        int reflection = 0;
        // The member value is scaled by 10 to per-mille so it compares with the special skill
        // value. Reflection is taken from damage after block.
        int reflectionPer = paramUp.damage_reflect_per * 10;
        if (spParamUp != null)
        {
            if (reflectionPer < spParamUp.damage_reflection) reflectionPer = spParamUp.damage_reflection;
        }
        if (reflectionPer != 0)
        {
            reflection = (int)(((long)atk * reflectionPer) / 1000);
        }

        // 属性隔離のダメージSP補正
        uint[] skillChargeSp = new uint[4];
        for (int i = 0; i < 4; i++)
        {
            // Each member gets a fixed SP gain. When the per flag is set, it also gets its gauge
            // max times the damage's share of total party HP; for example, 350 damage against 3500
            // HP adds 10% of the gauge.
            skillChargeSp[i] = (uint)paramUp.damage_to_sp_gauge_fix[i];
            if (paramUp.damage_to_sp_gauge_per[i])
            {
                float per = (float)atk / CalcPartyHp();
                skillChargeSp[i] += (uint)(m_Scene.skillGauge.GetSkillGaugeMax(i) * per);
            }
        }

        // ゲッツ
        bool guts = false;
        uint partyHp = CalcPartyHp();
        // Guts is only flagged when the hit exceeds the party's combined HP and paramUp allows it;
        // the caller decides what that does.
        if (partyHp < atk && paramUp.guts)
        {
            guts = true;
        }

        return new BattleReceiveDamageData((uint)atk, skillChargeSp, (uint)reflection, guts);
    }

    private int CalcMemberAtk(int idxMemberOrigin, MemberParamUpData paramUp)
    {
        var status = m_Scene.party.GetStatusFromOrigin(idxMemberOrigin);
        int atk = (int)status.atk;
        // Per-mille boost then flat add: atk 400 with atk_per 250 and atk_fix 20 gives 400 + 100 +
        // 20 = 520.
        atk += (int)((long)atk * paramUp.atk_per / 1000) + paramUp.atk_fix;
        return atk;
    }
    private uint CalcPartyHp()
    {
        // Always sums four origin slots, whatever the member count.
        uint hp = 0;
        for(int i = 0; i < 4; i++)
        {
            hp += m_Scene.party.GetStatusFromOrigin(i).hp;
        }
        return hp;
    }
    private uint CalcMemberTec(int idxMemberOrigin)
    {
        var status = m_Scene.party.GetStatusFromOrigin(idxMemberOrigin);
        return status.tec;
    }
    public uint CalcPartyDef()
    {
        uint def = 0;
        for (int i = 0; i < 4; i++)
        {
            def += m_Scene.party.GetStatusFromOrigin(i).def;
        }
        return def;
    }
    /// <summary>
    /// Draws whether this member's hit is critical, from tec plus paramUp.critical_prob in tenths
    /// of a percent point. The final value is passed to Utils.Lot.
    /// </summary>
    public bool CalcCritical(int idxMember, ActivationSkillList skillList, MemberParamUpData paramUp)
    {
        // Above 100, each 1000 tec adds one percent point to the base of 20.
        float subtrahend = (float)((int)CalcMemberTec(idxMember) - 100) * 0.001f;
        uint tecCritical = 20 + (uint)subtrahend;
        // The cast binds before the division, so critical_prob 55 adds 5. With tec 2100 the base
        // is 22, so 27 goes to the lot.
        tecCritical += (uint)paramUp.critical_prob / 10;
        if (Utils.Lot(tecCritical)) return true;
        else return false;
    }
    /// <summary>
    /// Per-mille critical multiplier: 1250 plus 6 per 100 tec above 100, so tec 1100 gives 1250 +
    /// 60 = 1310, a 1.31× hit.
    /// </summary>
    public int CalcCriticalScale(int idx)
    {
        uint tec = CalcMemberTec(idx);
        int scale = 1250 + (int)((tec - 100) * 6) / 100;
        return scale;
    }


    /// <summary>
    /// Returns Nongenre for every condition value.
    /// </summary>
    private QmaEnums.QuizGenre SkillCondition2QuizGenre(uint condition)
    {
        return QmaEnums.QuizGenre.Nongenre;
    }

    /// <summary>
    /// Stages the entry of the current enemy: players idle, the optional multiplayer effect, the
    /// camera turned to the enemy, battle mode, enemy UI shown, entry sound and log, enter
    /// animation, then either the boss cut-in and entry line or a plain wait. fragmentsId must be
    /// non-null in multiplayer, since it is turned into an array there.
    /// </summary>
    public IEnumerator CoEntryEnemy(List<uint> fragmentsId = null)
    {
        m_Stage.stageBg.SetScroll(false);
        for (int i = 0; i < 4; i++)
        {
            BattleUnitPlayer player = m_Stage.GetBattlePlayerFromOriginIndex(i);
            player.AnimNeutral();
        }
        yield return new WaitForSeconds(m_WaitTimeEnemyEntryPrev);

        if (multiMode)
        {
            int idx = -1;
            // Room ids below 5 are read as one-based origin indices and converted to a view index;
            // larger ids are passed through unchanged.
            if(m_Scene.roomId < 5)
            {
                idx = m_Scene.party.ConvertIndexOriginToView(m_Scene.roomId - 1);
            }
            else
            {
                idx = m_Scene.roomId;
            }
            // マルチ演出
            yield return GameEffects.GameEffectManager.PlayMultiEnemyInUiEffect(m_Scene.canvas.transform, idx);
        }

        //=============================
        // カメラワーク
        //=============================
        m_Stage.stageCamera.SetCameraModeNormalEnemy();
        // Skill buttons stay off from here until other code turns them back on.
        m_Scene.skillGauge.SetEnableSkillButton(false);

        // UI and stage mode change only after the camera has reached its enemy framing.
        yield return m_Stage.stageCamera.WaitForCameraLatch();

        //=============================
        // ゲームを進める
        //=============================
        m_Scene.SetStageMode(GamePlayScene.StageMode.Battle);

        //=============================
        // 各UIを出す
        //=============================
        m_Scene.enemyStatus.gameObject.SetActive(true);
        m_Scene.enemyAttackTimer.gameObject.SetActive(true);
        m_Scene.enemyWeakAttribute.SetActive(true);

        //=============================
        // 敵の登場
        //=============================
        // SE
        if(isBoss)
            SoundPlayer.PlaySe("SD_THUNDER3");
        else
            SoundPlayer.PlaySe("SD_THUNDER2");

        m_Scene.AddBattleLog(Master.StringAccessor.GetFormat("BATTLE_STD_ENEMY_ENTRY", m_MonsterInfo[m_CurrentMonster].detail.name));

        if (multiMode)
        {
            yield return unitEnemy.CoAnimEnterMulti(fragmentsId.ToArray(), (AnimationEvent ae, string[] param) =>
            {


            });
        }
        else
        {
            yield return unitEnemy.CoAnimEnter((AnimationEvent ae, string[] param) =>
            {


            });
        }

        // BOSSだった場合カットイン
        if(isBoss)
        {
            // BOSSカットインを出す
            int orgLayer = enemy.gameObject.layer;
            Transform orgParent = enemy.transform.parent;
            // The cut-in takes over the enemy body. Its finish callback restores the saved parent
            // and layer and restarts the body's loop animation.
            GameBossCutin cutin = GameBossCutin.Create(m_Scene.canvas, enemy, m_MonsterInfo[m_CurrentMonster].detail, () =>
            {
                enemy.transform.SetParent(orgParent, false);
                enemy.gameObject.SetLayerRecursively(orgLayer);
                enemy.Play(EnemyBody.Anime.Loop);
            });
            yield return cutin.CoWaitAnimation();
            // Destroy gets the cut-in component, not its GameObject.
            Destroy(cutin);
            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            yield return new WaitForSeconds(m_WaitTimeEnemyEntryAfter);
        }

        if(isBoss)
        {
            // ボスセリフ 1 バトル開始時
            yield return CoBossSerif(BattleTypes.BossSerifStep.Entry);
        }

        // SP残量による、SPボタン属性変更
        AdjustSpGaugeBtnEmblem();
    }
        
    /// <summary>
    /// Removes the current enemy. The treasure fall runs alongside the destroy behaviour, and the
    /// coroutine ends only when both are done. The drop happens only if the static reward count is
    /// positive and isFallTreasure is true.
    /// </summary>
    public IEnumerator DestroyEnemy(bool isFallTreasure=true)
    {
        // Waits out any special skill effect, so the body is not destroyed while the effect still
        // targets it.
        yield return new WaitWhile(() => m_isPlaySpSkill == true);

        // 怒りエフェクトを消す
        enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);

        UnityAction fallRewardCallback = null;
        bool isFallEnd = false;
        if (BattleStdCommon.s_RewardTresure > 0u && isFallTreasure)
        {
            fallRewardCallback = () =>
            {
                isFallEnd = true;
            };
            StartCoroutine(FallReward(fallRewardCallback));
        }

        yield return unitEnemy.CoDestroyBehavior(this.multiMode, (AnimationEvent ae, string[] param) =>
         {


         });

        if (fallRewardCallback != null)
        {
            // isFallEnd is captured by the callback and flips when FallReward finishes.
            yield return new WaitWhile(() => isFallEnd == false);
        }
    }

    private IEnumerator FallReward(UnityAction action)
    {
        // The half-second delay lets the destroy behaviour start before treasure appears.
        yield return new WaitForSeconds(0.5f);
        yield return FallTreasureBoxSequence();
        if (action != null) action();
    }

    /// <summary>
    /// Picks the boss line for a step and shows it, syncing with other players in multiplayer. Hp60
    /// uses hp_down1_talk and Hp30 uses hp_down2_talk. Any other step throws ArgumentException.
    /// </summary>
    public IEnumerator CoBossSerif(BattleTypes.BossSerifStep serif, bool bSync=true)
    {
        string message = string.Empty;

        switch (serif)
        {
            case BattleTypes.BossSerifStep.Entry:
                message = m_MonsterInfo[m_CurrentMonster].detail.start_talk;
                break;
            case BattleTypes.BossSerifStep.Hp0:
                message = m_MonsterInfo[m_CurrentMonster].detail.dead_talk;
                break;
            case BattleTypes.BossSerifStep.Hp30:
                message = m_MonsterInfo[m_CurrentMonster].detail.hp_down2_talk;
                break;
            case BattleTypes.BossSerifStep.Hp60:
                message = m_MonsterInfo[m_CurrentMonster].detail.hp_down1_talk;
                break;
            default:
                throw new System.ArgumentException();
        }

        yield return CoBossSerif(message, this.m_WsGameControl != null, BossSerifSyncName(serif), bSync);
    }

    public IEnumerator CoBossSerif(string message, bool isMulti, string syncName, bool bSync=true)
    {
        //==============
        // ボスのセリフ
        //==============
        m_Scene.stage.stageCamera.SetCameraModeNormalEnemy();
        m_Scene.skillGauge.SetEnableSkillButton(false);

        // The duration argument is 2.0, and the wait below lasts while the serif still reports
        // itself shown.
        m_Scene.serif.SetEnemySerifText(message, 2.0f);

        yield return new WaitWhile(() => m_Scene.serif.disp);

        // The sync runs only after the local line has finished. When bSync is false, a multiplayer
        // caller skips the wait for other players.
        if (isMulti && bSync)
        {
            yield return this.m_WsGameControl.CoSendSyncAndWait(syncName, null);
        }

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Maps each boss line step to the sync name used by CoBossSerif. It covers the same four steps
    /// as the switch above and throws on any other.
    /// </summary>
    public string BossSerifSyncName(BattleTypes.BossSerifStep step)
    {
        switch (step)
        {
            case BattleTypes.BossSerifStep.Entry: return GamePlayBattle.EnemySerifEntry;
            case BattleTypes.BossSerifStep.Hp60: return GamePlayBattle.EnemySerifHp60;
            case BattleTypes.BossSerifStep.Hp30: return GamePlayBattle.EnemySerifHp30;
            case BattleTypes.BossSerifStep.Hp0: return GamePlayBattle.EnemySerifHp0;
            default: throw new System.ArgumentException();
        }
    }
    
    /// <summary>
    /// Win staging: camera to the players, skill buttons off, a short pause, voice and fanfare,
    /// then the win effect. The players' joy animation runs as a separate coroutine and is not
    /// awaited.
    /// </summary>
    public IEnumerator CoWin()
    {
        // カメラをプレイヤー向けに切り替え
        m_Stage.stageCamera.SetCameraModeNormalPlayer();
        m_Scene.skillGauge.SetEnableSkillButton(false);
        yield return m_Stage.stageCamera.WaitForCameraLatch();

        yield return new WaitForSeconds(0.08f);

        m_Scene.battleVoice.PlayVoiceRandom(QmaEnums.BattleVoiceSituationType.BattleWin);
        SoundPlayer.PlaySe("SD_DAN_FANFARE");
        StartCoroutine(m_Stage.PlayerPleasure(0, 0));

        yield return m_Scene.playEffect.CoWinEffect();
        yield return new WaitForSeconds(0.6f);
    }

    /// <summary>
    /// 負けた時の演出
    /// </summary>
    public IEnumerator CoLose()
    {
        // カメラをプレイヤー向けに切り替え
        m_Stage.stageCamera.SetCameraModeNormalPlayer();
        m_Scene.skillGauge.SetEnableSkillButton(false);
        yield return m_Stage.stageCamera.WaitForCameraLatch();

        yield return new WaitForSeconds(0.5f);

        //錬金術士バトル敗北ボイス
        m_Scene.battleVoice.PlayVoiceRandom(QmaEnums.BattleVoiceSituationType.BattleLose);

        // SE
        SoundPlayer.PlaySe("SD_DAN_FAIL");
        for (int i = 0; i < 4; i++)
        {
            BattleUnitPlayer player = m_Stage.GetBattlePlayerFromOriginIndex(i);
            player.AnimWrong();
        }

        // 全体暗転演出
        m_Scene.playEffect.PlayLoseEffect();

        yield return new WaitForSeconds(3f);
    }
    
    /// <summary>
    /// コインエミット
    /// </summary>
    protected void EmmitCoins(uint magica, Vector3 uiPos, bool bDummy)
    {
        const uint COIN_UNIT = 50;
        const uint COIN_UNIT_BIG = 500;
        const uint COIN_MAX = 20;

        if (magica == 0) return;

        // Rounds up: 130 gives 3 coins holding 50, 50 and 30, with nothing left over.
        uint emmitNum = (magica + COIN_UNIT - 1) / COIN_UNIT;
        if (emmitNum > COIN_MAX) emmitNum = COIN_MAX;
        uint[] perCoinMoney = new uint[emmitNum];

        uint usedMoney = 0;
        for (int i = 0; i < emmitNum; i++)
        {
            uint coinMoney = COIN_UNIT;
            if (magica < usedMoney + coinMoney)
            {
                coinMoney = magica - usedMoney;
            }
            perCoinMoney[i] = coinMoney;
            usedMoney += coinMoney;
        }

        // Nonzero only when the 20-coin cap was hit. For example, 2000 gives 20 coins of 50 and a
        // remainder of 1000, which becomes chunks of 450, 450 and 100 on three different coins.
        uint restMoney = magica - usedMoney;
        if (restMoney > 0)
        {
            List<int> indicies = new List<int>();
            for (int i = 0; i < emmitNum; i++) indicies.Add(i);

            while (restMoney != 0)
            {
                uint coinMoney = COIN_UNIT_BIG - COIN_UNIT;
                if (coinMoney > restMoney) coinMoney = restMoney;

                if (indicies.Count == 0)
                {
                    perCoinMoney[perCoinMoney.Length - 1] += restMoney;
                    restMoney = 0;
                }
                else
                {
                    // Uses UnityEngine.Random rather than m_Random, so which coins grow is not
                    // tied to the battle's seed.
                    int idx = UnityEngine.Random.Range(0, indicies.Count);
                    perCoinMoney[indicies[idx]] += coinMoney;
                    indicies.RemoveAt(idx);
                    restMoney -= coinMoney;
                }
            }
        }

        for(int i = 0; i < perCoinMoney.Length; i++)
        {
            EmmitCoin(perCoinMoney[i], uiPos, bDummy);
        }
    }

    protected void EmmitCoin(uint numMagica, Vector3 pos,bool bDummy)
    {
        // A dummy coin still flies but carries 0. The last flag is true for coins worth more than
        // 2.
        this.m_Scene.coinManager.Emmit(ccl, bDummy ? (uint)0 : numMagica, pos,numMagica > 2);
    }

    /// <summary>
    /// お宝降らせるやつ
    /// </summary>
    protected IEnumerator FallTreasureBoxSequence()
    {
        // The item count comes from the reward list and the rarity from its first entry. A zero
        // rewardNum skips the visuals.
        if (currentMonster.monsterData.rewardNum != 0)
        {
            yield return m_Scene.rewardItemManager.CoCreateRewardItemsToEnemy(
                (QmaEnums.RewardRarity)currentMonster.monsterData.reward[0].BoxRarity,
                currentMonster.monsterData.reward.Count, enemy, null);
        }

        // Added even when no items were shown, which adds zero in that case.
        BattleBase.num_item += currentMonster.monsterData.rewardNum;
    }

    public void GetSpecialSkillInfo(BattleMemberStatus status, out string sp_skill_name, out SpSkillEffectDetail[] effectList)
    {
        status.GetSpSkillInfo(out sp_skill_name, out effectList);
    }
    
    /// <summary>
    /// Plays each effect entry of a special skill in order, with its stage, UI and per-player parts
    /// and its camera mode. Each entry waits until its effects are destroyed, or a fixed second
    /// when skip is set. m_isPlaySpSkill stays true for the whole run.
    /// </summary>
    public IEnumerator CoSpecialSkillEffect(SpSkillEffectDetail[] effectList, string spSkillName, int originIdx, bool isSetCamera, bool skip)
    {
        // チャージしたプレイヤーのエフェクトを再生
        if (this.multiMode)
        {
            // マルチではピース変換役
            BattleUnitPlayer player = this.m_Stage.GetBattlePlayerFromOriginIndex(originIdx);
            player.avatar.SetAnimationTrigger("correct");
        }
        else
        {
            // チャージしたプレイヤーのエフェクトを再生
            for (int i = 0; i < 4; i++)
            {
                BattleUnitPlayer player = this.m_Stage.GetBattlePlayerFromOriginIndex(i);
                player.avatar.SetAnimationTrigger("correct");
            }
        }

        this.m_BattleBase.AddBattleLogLabelFormat("BATTLE_STD_ACTIVATE_MAGIC", this.m_Scene.GetPlayerName(this.m_Stage.ConvertIndexOriginToView(originIdx)), spSkillName);

        this.m_isPlaySpSkill = true;

        // Hooks SpSkillEffectCallback onto any effect that carries an AnimationEvent, so its "hit"
        // events make the enemy flinch.
        Action<GameEffect> eventAdder = (eff) =>
        {
            var ae = eff.gameObject.GetComponent<AnimationEvent>();
            if (ae != null)
            {
                ae.AddEventCallback(this.SpSkillEffectCallback);
            }
        };

        // エフェクトを再生
        for (int i = 0; i < effectList.Length; i++)
        {
            GameEffect effScreen = null;
            GameEffect effUi = null;
            List<GameEffect> effListChara = null;

            uint modeCamera = effectList[i].camera_type;

            if (effectList[i].stage_prefab != string.Empty)
            {
                Transform attach;
                // "enemy_pos/hit" is a reserved name for the enemy's hit point. Any other
                // non-empty value is a path under the stage, and empty means the stage root.
                if (effectList[i].stage_attach.CompareTo("enemy_pos/hit") == 0)
                {
                    attach = this.enemy.GetHitEffectTransform();
                }
                else if(effectList[i].stage_attach != string.Empty)
                {
                    attach = this.m_Stage.transform.Find(effectList[i].stage_attach);
                }
                else
                {
                    attach = this.m_Stage.transform;
                }
                effScreen = GameEffect.CreateSingle(effectList[i].stage_prefab, attach);
                eventAdder(effScreen);
            }

            if (effectList[i].ui_prefab != string.Empty)
            {
                Transform attach = this.m_Scene.canvas.transform.Find(effectList[i].ui_attach);
                effUi = GameEffect.CreateSingle(effectList[i].ui_prefab, attach);
                eventAdder(effUi);
            }

            if (effectList[i].chara_prefab != string.Empty)
            {
                effListChara = new List<GameEffect>();
                // The character effect is spawned once on each of the four players.
                for (int j = 0; j < 4; j++)
                {
                    var effChara = GameEffect.CreateSingle(effectList[i].chara_prefab, this.m_Stage.GetBattlePlayerFromOriginIndex(j).transform);
                    effListChara.Add(effChara);
                    eventAdder(effChara);
                }
            }

            if (isSetCamera)
            {
                // Camera modes 1, 2 and 3 map to enemy, player and quiz views. Any other value
                // leaves the camera as it is.
                if (modeCamera == 1)
                {
                    m_Stage.stageCamera.SetCameraModeNormalEnemy();
                }
                else if (modeCamera == 2)
                {
                    m_Stage.stageCamera.SetCameraModeNormalPlayer();
                }
                else if (modeCamera == 3)
                {
                    m_Stage.stageCamera.SetCameraModeQuiz();
                }
            }

            // 終了するまで待つ
            if (!skip)
            {
                if (effScreen != null)
                {
                    // A Unity object reads as false once destroyed, so this waits until the effect
                    // removes itself.
                    yield return new WaitWhile(() => effScreen);
                }

                if (effUi != null)
                {
                    yield return new WaitWhile(() => effUi);
                }

                if (effListChara != null)
                {
                    for (int j = 0; j < effListChara.Count; j++)
                    {
                        yield return new WaitWhile(() => effListChara[j]);
                    }
                }
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }
        }

        this.m_isPlaySpSkill = false;
    }

    /// <summary>
    /// Reacts to the "hit" event from skill effects. It reads param[0], so events must carry at
    /// least one parameter.
    /// </summary>
    private void SpSkillEffectCallback(AnimationEvent animEvent, string[] param)
    {
        if (param[0].CompareTo("hit") == 0)
        {
            // 敵ひるみエフェクトを再生
            enemy.Play(EnemyBody.Anime.Damage);
        }
    }

    /// <summary>
    /// Picks the effect value for the level's band of ten, so level 45 uses lv40 and level 95 uses
    /// lv90. Only 99 and above reach lv99.
    /// </summary>
    private uint GetSpSkillEffect(SpSkillDetail spSKillDetail, uint level)
    {
        if (level < 10)
        {
            return spSKillDetail.effect_value_lv1;
        }
        else if (level < 20)
        {
            return spSKillDetail.effect_value_lv10;
        }
        else if (level < 30)
        {
            return spSKillDetail.effect_value_lv20;
        }
        else if (level < 40)
        {
            return spSKillDetail.effect_value_lv30;
        }
        else if (level < 50)
        {
            return spSKillDetail.effect_value_lv40;
        }
        else if (level < 60)
        {
            return spSKillDetail.effect_value_lv50;
        }
        else if (level < 70)
        {
            return spSKillDetail.effect_value_lv60;
        }
        else if (level < 80)
        {
            return spSKillDetail.effect_value_lv70;
        }
        else if (level < 90)
        {
            return spSKillDetail.effect_value_lv80;
        }
        else if (level < 99)
        {
            return spSKillDetail.effect_value_lv90;
        }
        else
        {
            return spSKillDetail.effect_value_lv99;
        }
    }

    /// <summary>
    /// Turns a member's special skill into concrete numbers by its first effect type. Damage and
    /// heal scale stats in per-mille; counter, block and reflection copy the raw value. Any other
    /// effect type throws.
    /// </summary>
    public void CalcSpeciallSkillEffect(BattleMemberStatus status, ref SpecialSkillEffectInfo effectInfo)
    {
        SpSkillDetail spSkillDetail = SpSkillAccessor.Find(status.idSpSkill);
        SkillDetail skillDetail = Master.SkillAccessor.Find(spSkillDetail.skill_id);

        uint effVal = this.GetSpSkillEffect(spSkillDetail, status.level);

        effectInfo.Clear();

        switch (skillDetail.effect_type1)
        {
            case QmaEnums.SkillEffectType.OutDmg:
                {
                    // 攻撃力依存
                    uint addDamage = status.atk * effVal / 1000;
                    effectInfo.addDamage += addDamage;
                }
                break;
            case QmaEnums.SkillEffectType.AtkCounter:
                {
                    effectInfo.addCounter += effVal;
                }
                break;
            case QmaEnums.SkillEffectType.Heal:
                {
                    uint add_recovery = status.mnd * effVal / 1000;
                    effectInfo.recovery += add_recovery;
                }
                break;
            case QmaEnums.SkillEffectType.DamageBlock:
                {
                    effectInfo.damageBlock = effVal;
                }
                break;
            case QmaEnums.SkillEffectType.ReflectionDamage:
                {
                    effectInfo.damageReflection = effVal;
                }
                break;
            default: throw new Exception();
        }

        // When the monster has fixed received damage, the extra damage is capped at it; 1200
        // against a cap of 500 becomes 500.
        if (currentMonster.detail.fix_receive_damage != 0 && effectInfo.addDamage != 0 && effectInfo.addDamage > currentMonster.detail.fix_receive_damage)
        {
            effectInfo.addDamage = currentMonster.detail.fix_receive_damage;
        }
    }
    
    /// <summary>
    /// Plays the counter-invalid effect on the enemy and waits until the effect object is gone.
    /// </summary>
    public IEnumerator CoCancelCounter()
    {
        GameEffect effect = this.enemy.PlayEffect(EnemyBody.OneShotEffect.CounterInvalid);

        yield return new WaitWhile(() => effect != null);
    }

    /// <summary>
    /// サポートの魔方陣ボタンの属性を合わせる
    /// </summary>
    public void AdjustSpGaugeBtnEmblem()
    {
        // Uses the first emblem entry, not the HP-based emblem from GetEnemyEmblem.
        var attr = currentMonster.monsterData.monster.Attribute[0].emblem;
        for (int i = 0; i < m_Scene.party.GetMemberCount(); i++)
        {
            m_Scene.skillGauge.skillGaugeButtons[i].SetEmblem(attr);
        }
    }

    public void DamageFlyTextToEnemy(GameEffects.GameFlyTextPlayer.ElementInfo info, bool isAdditional)
    {
        // The text starts at the enemy's hit point, with the enemy's transform passed alongside
        // it.
        m_Stage.gameEffectManager.ShowDamageFlyTextToEnemy(this.enemy.transform, this.enemy.GetHitEffectTransform().position, info, isAdditional);
    }
}
