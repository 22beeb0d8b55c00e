/*
 * Builds and exchanges the turn data of a multiplayer quiz battle. Each action method (preempt,
 * correct answer, wrong answer, special skill) packs a small action detail together with a command
 * list and publishes both under one event tag. The command lists are nested tables of set, add,
 * sub, mul, floor and if/then/else entries that act on named room and game variables. When a
 * tagged event arrives, Callback parses the attached variables into a GlobalWork snapshot, keeps
 * it as the latest state and queues the action under a lock. Consumers poll atkQueuCount and
 * Dequeue. The constructor registers Callback, and Destroy must be called to unregister it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// バトルマルチ実行クラス
/// </summary>
class BattleMultiControl
{
    /// <summary>
    /// バトル開始時に一回だけリセットされる情報
    /// </summary>
    public struct GlobalWork
    {
        /// <summary>
        /// シーケンスカウンタ（SendTurnのたびに変化する値。異なる値の同期メッセージを消化するために必要）
        /// </summary>
        public uint seq_counter;

        /// <summary>
        /// パーティHP
        /// </summary>
        public uint party_hp;

        /// <summary>
        /// SPゲージ
        /// </summary>
        public uint[] sp_gauge;

        /// <summary>
        /// SPゲージ加算値（ターン中変動するので外に出す）
        /// </summary>
        public uint[] sp_gauge_add;

        /// <summary>
        /// SPゲージ加算値（ダメージに応じて加算値）
        /// </summary>
        public uint[] sp_gauge_add_damage;

        /// <summary>
        /// SPゲージ加算値（反撃ダメージに応じて加算値）
        /// </summary>
        public uint[] sp_gauge_add_counter_damage;

        /// <summary>
        /// MVPのための正解したクイズ数
        /// </summary>
        public uint[] quiz_correct_count;

        /// <summary>
        /// 敵HP
        /// </summary>
        public uint enemy_hp;

        /// <summary>
        /// 敵カウンタ
        /// </summary>
        public uint enemy_counter;

        /// <summary>
        /// 敵カウンタ（一つ前のターン）
        /// </summary>
        public uint enemy_counter_prev;

        /// <summary>
        /// 敵の属性（ターン開始時に設定されているバックアップ）
        /// </summary>
        public QmaEnums.Emblem enemy_emblem_before;

        /// <summary>
        /// 敵の属性（変動する値）
        /// </summary>
        public QmaEnums.Emblem enemy_emblem_after;

        /// <summary>
        /// 敵に与えるダメージ
        /// </summary>
        public uint give_damage;

        /// <summary>
        /// 敵からプレイヤーへ与えるダメージ
        /// </summary>
        public uint take_damage;

        /// <summary>
        /// 敵からプレイヤーへ与えるダメージ（反撃）
        /// </summary>
        public uint take_damage_counter;

        /// <summary>
        /// 敵からプレイヤーへ与えるダメージ（反射したダメージ）
        /// </summary>
        public uint take_damage_reflect;

        /// <summary>
        /// 敵からプレイヤーへ与えるダメージ（反撃を反射したダメージ）
        /// </summary>
        public uint take_damage_counter_reflect;

        /// <summary>
        /// プレイヤーに回復させるHP
        /// </summary>
        public uint pt_recover_hp;

        /// <summary>
        /// 敵がキレるかどうか
        /// </summary>
        public bool angry;

        /// <summary>
        /// 属性ボーナス
        /// </summary>
        public int emblemBonus;

        /// <summary>
        /// 敵攻撃があるかどうか
        /// </summary>
        public uint atk_flag;

        /// <summary>
        /// スキルフラグ
        /// </summary>
        public uint skill_flag;

        /// <summary>
        /// パーティダメージ減少量(epsilon 1000)
        /// </summary>
        public int sp_skill_block_act;

        /// <summary>
        /// パーティ反射ダメージ(epsilon 1000)
        /// </summary>
        public int sp_skill_reflect_act;

        /// <summary>
        /// Reads one snapshot from a variable dictionary by converting each value to text and
        /// parsing it. A missing key throws KeyNotFoundException and unparsable text throws
        /// FormatException. Because most fields are uint, a negative value throws
        /// OverflowException, which is why Callback rejects a negative enemy counter before it gets
        /// here.
        /// </summary>
        public GlobalWork(Dictionary<string, object> dic)
        {
            seq_counter = uint.Parse(dic[QmaWsVarName.RoomEvent.SequenceCount].ToString());
            party_hp = uint.Parse(dic[QmaWsVarName.GamePlay.PartyHp].ToString());
            enemy_hp = uint.Parse(dic[QmaWsVarName.RoomEvent.EnemyHp].ToString());
            enemy_counter = uint.Parse(dic[QmaWsVarName.RoomEvent.EnemyCounter].ToString());
            enemy_counter_prev = uint.Parse(dic[QmaWsVarName.RoomEvent.EnemyCounterPrev].ToString());
            // Enum.Parse accepts either a member name or its numeric text, so the integer that
            // MakeCalcEnemyAttr stores for the emblem parses as well.
            enemy_emblem_before = (QmaEnums.Emblem)System.Enum.Parse(typeof(QmaEnums.Emblem), dic[QmaWsVarName.RoomEvent.EnemyEmblemBefore].ToString());
            enemy_emblem_after = (QmaEnums.Emblem)System.Enum.Parse(typeof(QmaEnums.Emblem), dic[QmaWsVarName.RoomEvent.EnemyEmblemAfter].ToString());
            give_damage = uint.Parse(dic[QmaWsVarName.RoomEvent.GiveDamage].ToString());
            take_damage = uint.Parse(dic[QmaWsVarName.RoomEvent.TakeDamage].ToString());
            take_damage_counter = uint.Parse(dic[QmaWsVarName.RoomEvent.TakeDamageCounter].ToString());
            take_damage_reflect = uint.Parse(dic[QmaWsVarName.RoomEvent.TakeDmgReflect].ToString());
            take_damage_counter_reflect = uint.Parse(dic[QmaWsVarName.RoomEvent.TakeDmgCounterReflect].ToString());
            pt_recover_hp = uint.Parse(dic[QmaWsVarName.RoomEvent.PtRecoverHp].ToString());
            angry = bool.Parse(dic[QmaWsVarName.RoomEvent.EnemyAngry].ToString());
            emblemBonus = int.Parse(dic[QmaWsVarName.RoomEvent.EmblemBonus].ToString());
            atk_flag = uint.Parse(dic[QmaWsVarName.RoomEvent.EnemyAttackFlag].ToString());
            skill_flag = uint.Parse(dic[QmaWsVarName.RoomEvent.SkillFlag].ToString());
            // The per-member arrays always have four slots, indexed by the same origin index (0 to
            // 3) that the command builders use for the SP and quiz-count variables.
            sp_gauge = new uint[4];
            sp_gauge_add = new uint[4];
            sp_gauge_add_damage = new uint[4];
            sp_gauge_add_counter_damage = new uint[4];
            quiz_correct_count = new uint[4];
            for (int i = 0; i < 4; ++i)
            {
                sp_gauge[i] = uint.Parse(dic[QmaWsVarName.GamePlay.PROP_SP_GAUGE[i]].ToString());
                sp_gauge_add[i] = uint.Parse(dic[QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD[i]].ToString());
                sp_gauge_add_damage[i] = uint.Parse(dic[QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_DMG[i]].ToString());
                sp_gauge_add_counter_damage[i] = uint.Parse(dic[QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_COUNTER_DMG[i]].ToString());
                quiz_correct_count[i] = uint.Parse(dic[QmaWsVarName.GamePlay.PROP_QUIZ_CORRECT_CNT[i]].ToString());
            }

            // The block effect is stored as a multiplier on damage taken and is turned into a
            // per-mille reduction. For example, 0.7 becomes 700 and then 1000 - 700 = 300. The
            // default of 1.0 that MakeTurnCommand writes gives 0. The int cast truncates toward
            // zero.
            float ef = float.Parse(dic[QmaWsVarName.RoomEvent.SpSkillDamageBlockEffectAct].ToString());
            ef *= 1000.0f;
            sp_skill_block_act = 1000 - (int)ef;

            // The reflection effect is stored as a fraction and is kept as per-mille without
            // inversion. For example, 0.25 becomes 250, and the default of 0.0 gives 0.
            ef = float.Parse(dic[QmaWsVarName.RoomEvent.SpSkillDamageReflectionEffectAct].ToString());
            ef *= 1000.0f;
            sp_skill_reflect_act = (int)ef;
        }

        /// <summary>
        /// Builds a copy with newly allocated arrays, so changing the copy's gauges does not touch
        /// the source snapshot's arrays. A plain struct assignment would share them.
        /// </summary>
        public GlobalWork(GlobalWork gw)
        {
            seq_counter = gw.seq_counter;
            party_hp = gw.party_hp;
            enemy_hp = gw.enemy_hp;
            enemy_counter = gw.enemy_counter;
            enemy_counter_prev = gw.enemy_counter_prev;
            enemy_emblem_before = gw.enemy_emblem_before;
            enemy_emblem_after = gw.enemy_emblem_after;
            give_damage = gw.give_damage;
            take_damage = gw.take_damage;
            take_damage_counter = gw.take_damage_counter;
            take_damage_reflect = gw.take_damage_reflect;
            take_damage_counter_reflect = gw.take_damage_counter_reflect;
            pt_recover_hp = gw.pt_recover_hp;
            angry = gw.angry;
            emblemBonus = gw.emblemBonus;
            atk_flag = gw.atk_flag;
            skill_flag = gw.skill_flag;
            sp_gauge = new uint[4];
            sp_gauge_add = new uint[4];
            sp_gauge_add_damage = new uint[4];
            sp_gauge_add_counter_damage = new uint[4];
            quiz_correct_count = new uint[4];
            for (int i = 0; i < 4; ++i)
            {
                sp_gauge[i] = gw.sp_gauge[i];
                sp_gauge_add[i] = gw.sp_gauge_add[i];
                sp_gauge_add_damage[i] = gw.sp_gauge_add_damage[i];
                sp_gauge_add_counter_damage[i] = gw.sp_gauge_add_counter_damage[i];
                quiz_correct_count[i] = gw.quiz_correct_count[i];
            }
            sp_skill_block_act = gw.sp_skill_block_act;
            sp_skill_reflect_act = gw.sp_skill_reflect_act;

            LogDump();

        }

        /// <summary>
        /// Formats the snapshot as "name : value" text, with the scalar fields first and then each
        /// per-slot array in slot order.
        /// </summary>
        public void LogDump()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("GW:\n");
            sb.Append("seq_counter : " + seq_counter + "\n");
            sb.Append("party_hp : " + party_hp + "\n");
            sb.Append("enemy_hp : " + enemy_hp + "\n");
            sb.Append("enemy_counter : " + enemy_counter + "\n");
            sb.Append("enemy_counter_prev : " + enemy_counter_prev + "\n");
            sb.Append("enemy_emblem_before : " + enemy_emblem_before + "\n");
            sb.Append("enemy_emblem_after : " + enemy_emblem_after + "\n");
            sb.Append("give_damage : " + give_damage + "\n");
            sb.Append("take_damage : " + take_damage + "\n");
            sb.Append("take_damage_counter : " + take_damage_counter + "\n");
            sb.Append("take_damage_reflect : " + take_damage_reflect + "\n");
            sb.Append("take_damage_counter_reflect : " + take_damage_counter_reflect + "\n");
            sb.Append("pt_recover_hp : " + take_damage_reflect + "\n");
            sb.Append("angry : " + angry + "\n");
            sb.Append("emblem_bonus : " + emblemBonus + "\n");
            sb.Append("atk_flag : " + atk_flag);
            sb.Append("skill_flag : " + atk_flag);
            for (int i = 0; i < 4; ++i)
            {
                sb.Append("sp_gauge[" + i + "] : " + sp_gauge[i]);
            }
            for (int i = 0; i < 4; ++i)
            {
                sb.Append("sp_gauge_add[" + i + "] : " + sp_gauge_add[i]);
            }
            for (int i = 0; i < 4; ++i)
            {
                sb.Append("quiz_correct_cnt[" + i + "] : " + quiz_correct_count[i]);
            }
        }
    }

    /// <summary>
    /// Numbered Unknown=0 through Preempt=4. These are the values written as "type" in published
    /// action details and parsed back in Callback. They are independent of MakeCommandType, which
    /// numbers Collect from 0.
    /// </summary>
    public enum ActionType
    {
        Unknown = 0,
        Collect,      //! 正解
        Wrong,        //! 不正解
        SpecialSkill, //! SPスキル
        Preempt,      //! 奇襲攻撃
    }

    /// <summary>
    /// One received action: the sender's player id, its type, the GlobalWork parsed from the same
    /// event, and the raw detail dictionary that the typed views below decode on demand.
    /// </summary>
    public struct ActionDataCommon
    {
        public string id;
        public ActionType type;
        public GlobalWork gw;
        public Dictionary<string, object> data;
        public ActionDataCommon(string _id, ActionType _type, GlobalWork _gw, Dictionary<string, object> _data)
        {
            id = _id;
            type = _type;
            gw = _gw;
            data = _data;
        }
    }

    /// <summary>
    /// Decodes the keys "param_up" (JSON for JsonUtility) and "skill" (ActivationSkillList text).
    /// Only PreemptAttack, AnsweredCorrect and AnsweredWrong write these keys, so building this
    /// view from a special-skill action throws KeyNotFoundException.
    /// </summary>
    public struct ActionDataQuiz
    {
        public ActionDataCommon common;
        public MemberParamUpData paramUp;
        public ActivationSkillList skill;
        public ActionDataQuiz(ActionDataCommon _common)
        {
            common = _common;
            paramUp = JsonUtility.FromJson<MemberParamUpData>(
                _common.data["param_up"].ToString()
            );
            skill = new ActivationSkillList();
            skill.Deserialize(
                _common.data["skill"].ToString()
            );
        }
    }

    /// <summary>
    /// Needs "critical" in addition to the quiz keys. AnsweredCorrect and PreemptAttack (always
    /// false) write it, but AnsweredWrong does not, so use ActionDataWrong for wrong answers.
    /// </summary>
    public struct ActionDataCorrect
    {
        public ActionDataQuiz quiz;
        public bool critical;
        public ActionDataCorrect(ActionDataCommon _common)
        {
            quiz = new ActionDataQuiz(_common);
            critical = bool.Parse(_common.data["critical"].ToString());
        }
    }

    public struct ActionDataWrong
    {
        public ActionDataQuiz quiz;
        public ActionDataWrong(ActionDataCommon _common)
        {
            quiz = new ActionDataQuiz(_common);
        }
    }

    /// <summary>
    /// Reads back the five effect values that SpecialSkill stores under "atk", "add_atk_count",
    /// "recovery", "block" and "reflection". Each is stored as a uint and round-trips through
    /// ToString and uint.Parse.
    /// </summary>
    public struct ActionDataSpecialSkill
    {
        public ActionDataCommon common;
        public BattleStdCommon.SpecialSkillEffectInfo specialSkillEffectInfo;
        public ActionDataSpecialSkill(ActionDataCommon _common)
        {
            common = _common;
            specialSkillEffectInfo = new BattleStdCommon.SpecialSkillEffectInfo();
            specialSkillEffectInfo.addDamage = uint.Parse(common.data["atk"].ToString());
            specialSkillEffectInfo.addCounter = uint.Parse(common.data["add_atk_count"].ToString());
            specialSkillEffectInfo.recovery = uint.Parse(common.data["recovery"].ToString());
            specialSkillEffectInfo.damageBlock = uint.Parse(common.data["block"].ToString());
            specialSkillEffectInfo.damageReflection = uint.Parse(common.data["reflection"].ToString());
        }
    }

    /// <summary>
    /// Name and value pair that SetVariable and SetCommandAndVariable write into a command table in
    /// array order.
    /// </summary>
    public struct NameValue
    {
        public string name;
        public object value;
        public NameValue(string _name, object _value)
        {
            name = _name;
            value = _value;
        }
    }
    /// <summary>
    /// One tag serves both to publish actions and to filter incoming events in Callback, so every
    /// instance sees every action sent on the channel, its own included.
    /// </summary>
    static readonly string TAG_ACT = "battle_multi_action";
    private QmaWsGameControl m_GameControl; //!< サーバ接続クラス 
    private BattleParty m_Party;  //!< パーティ情報
    /// <summary>
    /// Filled by Callback and drained by Dequeue. Every access locks the queue object itself, so
    /// the callback and the consumer may run on different threads.
    /// </summary>
    private Queue<ActionDataCommon> m_Queue;
    /// <summary>
    /// Overwritten by both Callback and RefreshGlobalWork without a lock. Readers get a struct
    /// copy, but that copy's arrays are the same array objects.
    /// </summary>
    private GlobalWork m_GlobalWork;  //!< 直近に受信したメッセージの情報。SendTurnを行うたびに変わる
    /// <summary>
    /// Registers Callback on the channel's router as soon as the object is built. Destroy is the
    /// only place that removes it.
    /// </summary>
    public BattleMultiControl(QmaWsGameControl gameControl, BattleParty party)
    {
        m_GameControl = gameControl;
        m_Party = party;
        m_GameControl.channel.eventRouter.AddTagEventCallback(TAG_ACT, Callback);
        m_Queue = new Queue<ActionDataCommon>();
    }
    /// <summary>
    /// Locked count of queued actions. Check it before calling Dequeue, because Queue.Dequeue
    /// throws InvalidOperationException when the queue is empty.
    /// </summary>
    public int atkQueuCount
    {
        get
        {
            lock (m_Queue)
            {
                return m_Queue.Count;
            }
        }
    }
    /// <summary>
    /// Removes the oldest action in arrival order. It holds the lock only for the dequeue itself,
    /// so the count can change between a check and this call if another consumer also dequeues.
    /// </summary>
    public ActionDataCommon Dequeue()
    {
        lock(m_Queue)
        {
            return m_Queue.Dequeue();
        }
    }
    /// <summary>
    /// Returns a copy of the latest snapshot. Copying the struct does not copy its arrays, so
    /// mutating sp_gauge through the result changes the stored snapshot too.
    /// </summary>
    public GlobalWork global
    {
        get
        {
            return m_GlobalWork;
        }
    }
    /// <summary>
    /// Unregisters the callback and drops the control reference. The null check makes repeat calls
    /// do nothing. After this, RefreshGlobalWork and the action methods dereference a null
    /// m_GameControl and throw.
    /// </summary>
    public void Destroy()
    {
        if(m_GameControl != null)
        {
            m_GameControl.channel.eventRouter.RemoveTagEventCallback(TAG_ACT, Callback);
            m_GameControl = null;
        }
    }
    /// <summary>
    /// Reads the full current variable set straight from the variable manager instead of waiting
    /// for an event. It has the same requirements as the event path, with every key present and
    /// parsable, but it has no guard for a negative enemy counter.
    /// </summary>
    public void RefreshGlobalWork()
    {
        // パラメータを取得
        QmaWsVariableManager varMgr = m_GameControl.variableManager;
        m_GlobalWork = new GlobalWork(varMgr.values);
    }
    /// <summary>
    /// 先制攻撃
    /// </summary>
    public void PreemptAttack(int idxOrigin, uint atk, EnemyData enemyData)
    {
        // The preempt detail carries an empty param_up and an empty skill list and sets critical
        // to false, so receivers can decode it with ActionDataCorrect. The command uses ratio 0,
        // no emblem bonus and a separate empty MemberParamUpData, because MakeTurnCommand reads
        // its fields.
        QmaHashtable actDetail = new QmaHashtable();
        actDetail.AddHashValue("id", m_Party.GetStatusFromOrigin(idxOrigin).idPlayer);
        actDetail.AddHashValue("type", ActionType.Preempt);
        actDetail.AddHashValue("critical", false);
        MemberParamUpData paramUp = new MemberParamUpData();
        actDetail.AddHashValue("param_up", JsonUtility.ToJson(paramUp));
        ActivationSkillList skill = new ActivationSkillList();
        actDetail.AddHashValue("skill", skill.Serialize());
        QmaList cmdlist = MakeTurnCommand(idxOrigin, atk, 0.0f, MakeCommandType.Preempt, 0, 0, 0, 0, null, 0, 0, new MemberParamUpData(), enemyData);
        // Sends the detail and the command list together under TAG_ACT. Callback later enqueues
        // the detail as ActionDataCommon.data.
        m_GameControl.channel.eventRouter.Publish(TAG_ACT, actDetail, cmdlist);
    }
    /// <summary>
    /// クイズ正解
    /// </summary>
    /// <param name="idxOrigin"></param>
    public void AnsweredCorrect(int idxOrigin, uint atk, bool bCritical, float criticalRatio, BattleEmblemBonus emblemBonus, uint ptDef, uint ptHp, MemberParamUpData paramUp, ActivationSkillList skill, EnemyData enemyData)
    {
        // emblemBonus must not be null for a correct answer. MakeTurnCommand passes it to
        // AddCommandCalcEmblemBonus and AddCommandMakeCalcSpGaugeUp, and both read its red, blue
        // and green fields.
        QmaHashtable actDetail = new QmaHashtable();
        actDetail.AddHashValue("id", m_Party.GetStatusFromOrigin(idxOrigin).idPlayer);
        actDetail.AddHashValue("type", ActionType.Collect);
        actDetail.AddHashValue("critical", bCritical);
        actDetail.AddHashValue("param_up", JsonUtility.ToJson(paramUp));
        actDetail.AddHashValue("skill", skill.Serialize());
        // The Collect command receives the party HP and defence so it can compute healing and the
        // enemy's reply in the same list. The special-skill slots (counter, recovery, block,
        // reflection) are zero here.
        QmaList cmdlist = MakeTurnCommand(idxOrigin, atk, criticalRatio, MakeCommandType.Collect, 0, 0, 0, 0, emblemBonus, ptHp, ptDef, paramUp, enemyData);
        m_GameControl.channel.eventRouter.Publish(TAG_ACT, actDetail, cmdlist);
    }
    /// <summary>
    /// クイズ不正解
    /// </summary>
    /// <param name="idxOrigin"></param>
    public void AnsweredWrong(int idxOrigin, uint ptDef, uint ptHp, MemberParamUpData paramUp, ActivationSkillList skill, EnemyData enemyData)
    {
        // A wrong answer deals no damage (atk 0) and passes a neutral 1.0 ratio. Its detail has no
        // "critical" key, unlike a correct answer.
        QmaHashtable actDetail = new QmaHashtable();
        actDetail.AddHashValue("id", m_Party.GetStatusFromOrigin(idxOrigin).idPlayer);
        actDetail.AddHashValue("type", ActionType.Wrong);
        actDetail.AddHashValue("param_up", JsonUtility.ToJson(paramUp));
        actDetail.AddHashValue("skill", skill.Serialize());
        QmaList cmdlist = MakeTurnCommand(idxOrigin, 0, 1.0f, MakeCommandType.Wrong, 0, 0, 0, 0, null, ptHp, ptDef, paramUp, enemyData);
        m_GameControl.channel.eventRouter.Publish(TAG_ACT, actDetail, cmdlist);
    }
    /// <summary>
    /// SPスキル
    /// </summary>
    /// <param name="idxOrigin"></param>
    public void SpecialSkill(int idxOrigin, BattleStdCommon.SpecialSkillEffectInfo specialSkillEffectInfo, uint ptDef, uint ptHp, MemberParamUpData paramUp, EnemyData enemyData)
    {
        // The five effect values go into the detail as they are, so receivers can rebuild the
        // effect with ActionDataSpecialSkill. The same values drive the SpSkill branch of the
        // command list.
        QmaHashtable actDetail = new QmaHashtable();
        actDetail.AddHashValue("id", m_Party.GetStatusFromOrigin(idxOrigin).idPlayer);
        actDetail.AddHashValue("type", ActionType.SpecialSkill);
        actDetail.AddHashValue("atk", specialSkillEffectInfo.addDamage);
        actDetail.AddHashValue("add_atk_count", specialSkillEffectInfo.addCounter);
        actDetail.AddHashValue("recovery", specialSkillEffectInfo.recovery);
        actDetail.AddHashValue("block", specialSkillEffectInfo.damageBlock);
        actDetail.AddHashValue("reflection", specialSkillEffectInfo.damageReflection);
        // addDamage becomes the raw enemy HP reduction. The counter, recovery, block and
        // reflection values feed the SpSkill-only steps in MakeTurnCommand.
        QmaList cmdlist = MakeTurnCommand(idxOrigin, specialSkillEffectInfo.addDamage, 1.0f, MakeCommandType.SpSkill,
            specialSkillEffectInfo.addCounter, specialSkillEffectInfo.recovery, specialSkillEffectInfo.damageBlock, specialSkillEffectInfo.damageReflection,
            null, ptHp, ptDef, paramUp, enemyData);
        m_GameControl.channel.eventRouter.Publish(TAG_ACT, actDetail, cmdlist);
    }
    public static QmaHashtable MakeCondition(string varName, string condition, object refvalue)
    {
        // Produces the condition shape {varName: {condition: refvalue}}. For example,
        // MakeCondition(PartyHp, ">", 0) gives {PartyHp: {">": 0}}. refvalue is passed either as a
        // literal or as another variable's name, as in the HP and SP cap checks.
        QmaHashtable ifElse = new QmaHashtable();
        AddCondition(ifElse, varName, condition, refvalue);
        return ifElse;
    }
    public static void AddCondition(QmaHashtable varIf, string varName, string condition, object refvalue)
    {
        // Adds one named test to an existing condition table. Several calls on the same table put
        // several variables into one "if", as the guts and once-per-event checks do.
        QmaHashtable varName0 = varIf.AddHashtable(varName);
        varName0.AddHashValue(condition, refvalue);
    }
    void Callback(string tag, Dictionary<string, object> detail, Dictionary<string, object> data)
    {
        // Only TAG_ACT events are handled. The variable set travels under detail["var"] and the
        // sender's action detail is passed as data.
        if (tag.CompareTo(TAG_ACT) == 0)
        {
            Dictionary<string, object> dic_var = detail["var"] as Dictionary<string, object>;
            int enemy_counter = int.Parse(dic_var[QmaWsVarName.RoomEvent.EnemyCounter].ToString());
            // A negative enemy counter drops the whole event. The snapshot is left unchanged and
            // nothing is queued, which also keeps GlobalWork's uint.Parse from throwing on that
            // value.
            if (enemy_counter < 0)
            {
                return;
            }
            // The snapshot is stored as the latest state and is also copied into the queued entry.
            // That way each queued action keeps the state from its own message even after later
            // messages overwrite m_GlobalWork.
            GlobalWork global = new GlobalWork(dic_var);
            m_GlobalWork = global;
            // Enum.Parse turns the "type" text back into ActionType. It accepts the name text or
            // the numeric text the publisher produced, and unknown text throws ArgumentException.
            ActionType type = (ActionType)System.Enum.Parse(typeof(ActionType), data["type"].ToString());
            ActionDataCommon common = new ActionDataCommon(data["id"].ToString(), type, global, data);
            lock (m_Queue)
            {
                m_Queue.Enqueue(common);
            }
        }
    }
    public static void AddCommandClearEventVariable(QmaList var)
    {
        // Emits a single set that returns PtRecoverHp to 0, the per-turn total that
        // AddCommandPlayerHpRecover accumulates.
        QmaHashtable clear = var.AddHashtable();
        QmaHashtable clear0 = clear.AddHashtable("set");
        clear0.AddHashValue(QmaWsVarName.RoomEvent.PtRecoverHp, 0);
    }
    public static void AddCommandSequenceClearAtkFlag(QmaList var)
    {
        // Emits a single set that zeroes EnemyAttackFlag, which AddCommandEnemyTurn raises by 1
        // for a regular attack and by 2 for a counter.
        QmaHashtable counter = var.AddHashtable();
        QmaHashtable counter0 = counter.AddHashtable("set");
        counter0.AddHashValue(QmaWsVarName.RoomEvent.EnemyAttackFlag, 0);
    }
    public static void AddCommandSequenceCounter(QmaList var)
    {
        // Adds 1 to SequenceCount without clamping. The same increment is built into
        // MakeTurnCommand.
        QmaHashtable counter = var.AddHashtable();
        QmaHashtable counter0 = counter.AddHashtable("add");
        counter0.AddHashValue(QmaWsVarName.RoomEvent.SequenceCount, 1);
    }
    public static void AddCommandPlayerHpRecover(QmaList var, uint recover_hp)
    {
        // Recovery applies only while party HP is above 0, so it never revives a wiped party. HP
        // is raised, clamped to PartyHpMax, and the requested amount is added to PtRecoverHp. For
        // example, HP 80 of 100 with recover 30 becomes 110, is set to 100, and PtRecoverHp still
        // gains 30.
        QmaHashtable ifelse = var.AddHashtable();
        ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PartyHp, ">", 0));
        QmaList then = ifelse.AddList("then");
        QmaHashtable hp0 = then.AddHashtable();
        QmaHashtable hp0_add = hp0.AddHashtable("add");
        hp0_add.AddHashValue(QmaWsVarName.GamePlay.PartyHp, recover_hp);
        QmaHashtable hp1 = then.AddHashtable();
        hp1.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PartyHp, ">", QmaWsVarName.GamePlay.PartyHpMax));
        QmaHashtable hp1_set = hp1.AddHashtable("set");
        hp1_set.AddHashValue(QmaWsVarName.GamePlay.PartyHp, QmaWsVarName.GamePlay.PartyHpMax);
        QmaHashtable recover0 = then.AddHashtable().AddHashtable("add");
        recover0.AddHashValue(QmaWsVarName.RoomEvent.PtRecoverHp, recover_hp);
    }
    /// <summary>
    /// 回復をない時のケアを付けて処理
    /// </summary>
    public static void AddCommandPlayerHpRecoverDirect(QmaList var, uint recover_hp)
    {
        // Applies at most once while BattleEventRecoverHp is 0, because the same step sets that
        // marker to recover_hp. It also needs party HP above 0. The cap check that follows is a
        // separate entry, so it runs even when the guarded add did not.
        QmaHashtable ifelse = var.AddHashtable();
        QmaHashtable ifcon = ifelse.AddHashtable("if");
        ifcon.AddHashtable(QmaWsVarName.GamePlay.PartyHp).AddHashValue(">", 0);
        ifcon.AddHashtable(QmaWsVarName.RoomEvent.BattleEventRecoverHp).AddHashValue("==", 0);
        QmaList then = ifelse.AddList("then");
        QmaHashtable hp0 = then.AddHashtable();
        QmaHashtable hp0_add = hp0.AddHashtable("add");
        hp0_add.AddHashValue(QmaWsVarName.GamePlay.PartyHp, recover_hp);
        QmaHashtable hp0_set = hp0.AddHashtable("set");
        hp0_set.AddHashValue(QmaWsVarName.RoomEvent.BattleEventRecoverHp, recover_hp);
        QmaHashtable hp1 = then.AddHashtable();
        hp1.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PartyHp, ">", QmaWsVarName.GamePlay.PartyHpMax));
        QmaHashtable hp1_set = hp1.AddHashtable("set");
        hp1_set.AddHashValue(QmaWsVarName.GamePlay.PartyHp, QmaWsVarName.GamePlay.PartyHpMax);
    }
    /// <summary>
    /// ダメージをやられ防止のケアを付けて処理
    /// </summary>
    public static void AddCommandPlayerHpDamageSafeDirect(QmaList var, uint damage)
    {
        // The subtraction is guarded by BattleEventTakeDamage being 0, and it records the damage
        // in that marker, so it fires once until the marker is reset. The follow-up check sits
        // outside that guard and raises any HP at or below 0 back to 1. For example, HP 30 with
        // damage 50 gives -20 and then 1.
        QmaHashtable ifElse = var.AddHashtable();
        QmaHashtable ifCon = ifElse.AddHashtable("if");
        QmaHashtable then = ifElse.AddHashtable("then");
        ifCon.AddHashtable(QmaWsVarName.GamePlay.PartyHp).AddHashValue(">", 0);
        ifCon.AddHashtable(QmaWsVarName.RoomEvent.BattleEventTakeDamage).AddHashValue("==", 0);
        QmaHashtable then0 = then.AddHashtable("sub");
        then0.AddHashValue(QmaWsVarName.GamePlay.PartyHp, damage);
        then0.AddHashValue(QmaWsVarName.RoomEvent.BattleEventTakeDamage, damage);
        QmaHashtable ifElse1 = var.AddHashtable();
        ifElse1.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PartyHp, "<=", 0));
        QmaList then1 = ifElse1.AddList("then");
        QmaHashtable then1_0 = then1.AddHashtable();
        QmaHashtable then1_0_set = then1_0.AddHashtable("set");
        then1_0_set.AddHashValue(QmaWsVarName.GamePlay.PartyHp, 1);
    }
    public static void AddCommandSpGaugeUpAtk(QmaList var, int idx, object up)
    {
        // Records an attack-based gain in the per-slot PROP_SP_GAUGE_ADD total, which GlobalWork
        // reads back as sp_gauge_add, and then applies it to the gauge with the cap.
        QmaHashtable ptSpAdd = var.AddHashtable();
        QmaHashtable ptSpAdd0 = ptSpAdd.AddHashtable("add");
        ptSpAdd0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD[idx], up);
        AddCommandSpGaugeUp(var, idx, up);
    }
    public static void AddCommandSpGaugeUpDmgFix(QmaList var, int idx, object up, bool isCounter)
    {
        // Damage-based gains are split by source: counter-attack gains go to the counter total and
        // regular-attack gains to the plain damage total. The gauge itself receives both through
        // AddCommandSpGaugeUp.
        QmaHashtable ptSpAdd = var.AddHashtable();
        QmaHashtable ptSpAdd0 = ptSpAdd.AddHashtable("add");
        if(isCounter)
        {
            ptSpAdd0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_COUNTER_DMG[idx], up);
        }
        else
        {
            ptSpAdd0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_DMG[idx], up);
        }
        AddCommandSpGaugeUp(var, idx, up);
    }
    public static void AddCommandCalcSpGaugeUpDmgPercent(QmaList var, int idx, string dst, object damage)
    {
        // Copies the damage (a value or a variable name) into dst, then multiplies it by
        // PartyHpMaxRev and by the slot's SP maximum, and floors the result. The gain therefore
        // scales with both the damage and that slot's gauge size.
        QmaHashtable tmp = var.AddHashtable().AddHashtable("set");
        tmp.AddHashValue(dst, damage);
        
        // HPの割合
        QmaHashtable calcpt = var.AddHashtable().AddHashtable("mul");
        calcpt.AddHashValue(dst, QmaWsVarName.GamePlay.PartyHpMaxRev);

        QmaHashtable calcsp = var.AddHashtable().AddHashtable("mul");
        calcsp.AddHashValue(dst, QmaWsVarName.GamePlay.PROP_SP_GAUGE_MAX[idx]);
        var.AddHashtable().AddHashValue("floor", dst);
    }
    public static void AddCommandSpGaugeUpDmgPercent(QmaList var, int idx, object damage, bool isCounter) 
    {
        // The scratch variable name is shared by every slot. Each call overwrites it before
        // reading it, so the emitted steps must stay in this order: compute, record, apply.
        string var_name = QmaWsVarName.RoomEvent.Delete + "tmp";
        AddCommandCalcSpGaugeUpDmgPercent(var, idx, var_name, damage);

        QmaHashtable ptSpAdd = var.AddHashtable();
        QmaHashtable ptSpAdd0 = ptSpAdd.AddHashtable("add");

        if (isCounter)
        {
            // The variable name is stored here, not a number, so the recorded total is whatever
            // the scratch variable holds when the step is evaluated.
            ptSpAdd0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_COUNTER_DMG[idx], var_name);
        }
        else
        {
            ptSpAdd0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_DMG[idx], var_name);
        }
        AddCommandSpGaugeUp(var, idx, var_name);
    }
    public static void AddCommandSpGaugeUp(QmaList var, int idx, object up)
    {
        // Adds first, then clamps to the slot's maximum. For example, a gauge of 900 with a
        // maximum of 1000 and a gain of 150 reaches 1050 and is set to 1000.
        QmaHashtable ptSp = var.AddHashtable();
        QmaHashtable ptSp0 = ptSp.AddHashtable("add");
        ptSp0.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], up);
        QmaHashtable ifelse = var.AddHashtable();
        ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], ">", QmaWsVarName.GamePlay.PROP_SP_GAUGE_MAX[idx]));
        QmaList then = ifelse.AddList("then");
        QmaHashtable ptSpGauge = then.AddHashtable();
        QmaHashtable ptSpGauge0 = ptSpGauge.AddHashtable("set");
        ptSpGauge0.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], QmaWsVarName.GamePlay.PROP_SP_GAUGE_MAX[idx]);
    }
    public static void AddCommandSetSpGauge(QmaList var, int idxOrigin, object val)
    {
        // Overwrites the gauge with no clamp and no record in the add totals. The special-skill
        // path uses this to empty the user's gauge.
        QmaHashtable sp = var.AddHashtable();
        QmaHashtable sp0 = sp.AddHashtable("set");
        sp0.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idxOrigin], val);
    }
    /// <summary>
    /// SPゲージ加算処理
    /// </summary>
    /// <param name="var">コマンドリストに入れる親変数</param>
    /// <param name="idxAttackerOrigin">攻撃したキャラクタのインデックス</param>
    public static void AddCommandMakeCalcSpGaugeUp(QmaList var, int idxAttackerOrigin, BattleEmblemBonus emblemBonus, MemberParamUpData paramUp)
    {
        // Values from the master battle parameters are folded into plain integers now, when the
        // command is built, and only the emblem choice is left to evaluation time.
        int limit = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddLimit).value;

        // 基礎アップ値
        int base_up_atk = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddBaseAtkPc).value;
        int base_up_other = Master.BattleParamAccessor.Find(QmaEnums.BattleParam.SpAddBaseOtherPc).value;

        // 属性されたデータを加算
        int base_up_red = (int)(((long)base_up_atk * emblemBonus.red) / 1000L);
        int base_up_blue = (int)(((long)base_up_atk * emblemBonus.blue) / 1000L);
        int base_up_green = (int)(((long)base_up_atk * emblemBonus.green) / 1000L);

        // 固定値蓄積アップを付与
        base_up_atk += paramUp.sp_gauge_fix;
        base_up_red += paramUp.sp_gauge_fix;
        base_up_blue += paramUp.sp_gauge_fix;
        base_up_green += paramUp.sp_gauge_fix;

        // 攻撃力UPを付与した総合アップにリミットをかける。
        base_up_atk = Mathf.Min(base_up_atk, limit);
        base_up_red = Mathf.Min(base_up_red, limit);
        base_up_blue = Mathf.Min(base_up_blue, limit);
        base_up_green = Mathf.Min(base_up_green, limit);
        base_up_other = Mathf.Min(base_up_other, limit);
        for (int i = 0; i < 4; ++i)
        {
            // The attacker gets one conditional gain per nonzero emblem bonus plus one for an
            // enemy with no emblem, each tested against EnemyEmblemAfter at evaluation time. When
            // the enemy's colour has a zero bonus, no branch matches and this step adds nothing to
            // the attacker's gauge.
            if (i == idxAttackerOrigin)
            {
                // 属性ボーナス
                if (emblemBonus.red != 0)
                {
                    // 属性ボーナスは攻撃時に決定する
                    QmaHashtable ifelse = var.AddHashtable();
                    ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyEmblemAfter, "==", (int)QmaEnums.Emblem.Red));
                    QmaList then = ifelse.AddList("then");
                    AddCommandSpGaugeUpAtk(then, i, base_up_red);
                }
                if (emblemBonus.blue != 0)
                {
                    // 属性ボーナスは攻撃時に決定する
                    QmaHashtable ifelse = var.AddHashtable();
                    ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyEmblemAfter, "==", (int)QmaEnums.Emblem.Blue));
                    QmaList then = ifelse.AddList("then");
                    AddCommandSpGaugeUpAtk(then, i, base_up_blue);
                }
                if (emblemBonus.green != 0)
                {
                    // 属性ボーナスは攻撃時に決定する
                    QmaHashtable ifelse = var.AddHashtable();
                    ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyEmblemAfter, "==", (int)QmaEnums.Emblem.Green));
                    QmaList then = ifelse.AddList("then");
                    AddCommandSpGaugeUpAtk(then, i, base_up_green);
                }
                QmaHashtable ifelse_non = var.AddHashtable();
                ifelse_non.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyEmblemAfter, "==", (int)QmaEnums.Emblem.None));
                QmaList then_non = ifelse_non.AddList("then");
                AddCommandSpGaugeUpAtk(then_non, i, base_up_atk);
            }
            else
            {
                // Every non-attacking member gets the same unconditional gain.
                AddCommandSpGaugeUpAtk(var, i, base_up_other);
            }
        }
    }
    /// <summary>
    /// キャラクタのSPゲージを減少させる値をコマンド列に追加
    /// </summary>
    /// <param name="var">コマンドリスト</param>
    /// <param name="idx">キャラクタのインデックス</param>
    /// <param name="down">減少させる値(epsilon 1000)</param>
    public static void AddCommandSpGaugeDown(QmaList var, int idx, int down)
    {
        // Subtracts and then floors at 0. For example, a gauge of 120 minus 300 becomes -180 and
        // is set to 0.
        QmaHashtable ptSp = var.AddHashtable();
        QmaHashtable ptSp0 = ptSp.AddHashtable("sub");
        ptSp0.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], down);
        QmaHashtable ifelse = var.AddHashtable();
        ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], "<", 0));
        QmaList then = ifelse.AddList("then");
        QmaHashtable ptSpGauge = then.AddHashtable();
        QmaHashtable ptSpGauge0 = ptSpGauge.AddHashtable("set");
        ptSpGauge0.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[idx], 0);
    }
    /// <summary>
    /// 敵の属性をコマンド列に加算する
    /// </summary>
    /// <param name="attrList"></param>
    /// <param name="enemyHpMax"></param>
    /// <returns></returns>
    public static QmaList MakeCalcEnemyAttr(List<QmaDungeonRoomInstanceData.Monster.EmblemInfo> attrList, uint enemyHpMax)
    {
        // Builds a standalone list so MakeTurnCommand can add it twice. The previous
        // EnemyEmblemAfter is copied into EnemyEmblemBefore, After is reset to the first entry's
        // emblem, and then each later entry whose HP threshold is met overwrites it. attrList must
        // not be empty, because entry 0 is always read.
        QmaList var = new QmaList();
        // 属性書き換え変数退避
        QmaHashtable backup = var.AddHashtable();
        QmaHashtable backup_set = backup.AddHashtable("set");
        backup_set.AddHashValue(QmaWsVarName.RoomEvent.EnemyEmblemBefore, QmaWsVarName.RoomEvent.EnemyEmblemAfter);

        // 新規に初期設定された属性を持っていく
        QmaHashtable init = var.AddHashtable();
        QmaHashtable init_set = init.AddHashtable("set");
        init_set.AddHashValue(QmaWsVarName.RoomEvent.EnemyEmblemAfter, (int)attrList[0].emblem);
        // The thresholds are per cent of enemyHpMax and are computed now. The entries are checked
        // in list order and the last matching one wins. For example, with max 10000 and later
        // entries at 50% Blue and 20% Green, HP 3000 gives Blue and HP 1500 meets both and ends on
        // Green.
        for (int i = 1; i < attrList.Count; ++i)
        {
            uint condHp = attrList[i].hp * enemyHpMax / 100;
            QmaHashtable ifelse = var.AddHashtable();
            ifelse.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyHp, "<=", condHp));
            QmaList then = ifelse.AddList("then");
            QmaHashtable then_set = then.AddHashtable();
            QmaHashtable then_set0 = then_set.AddHashtable("set");
            then_set0.AddHashValue(QmaWsVarName.RoomEvent.EnemyEmblemAfter, (int)attrList[i].emblem);
        }

        return var;
    }
    /// <summary>
    /// 敵HPを増やすコマンドを追加
    /// </summary>
    /// <param name="var"></param>
    /// <param name="add"></param>
    public static void AddCommandEnemyHpAdd(QmaList var, object add)
    {
        // AddCommandVariableCon skips an integer zero. In that case no clamp steps are emitted
        // either, so adding 0 leaves the list unchanged.
        if(AddCommandVariableCon(var, "add", QmaWsVarName.RoomEvent.EnemyHp, add))
        {
            AddCommandVariableMinLimit(var, QmaWsVarName.RoomEvent.EnemyHp, 0);
            AddCommandVariableMaxLimit(var, QmaWsVarName.RoomEvent.EnemyHp, QmaWsVarName.RoomEvent.EnemyHpMax);
        }
    }
    /// <summary>
    /// 敵HPを減らすコマンドを追加
    /// </summary>
    /// <param name="var"></param>
    /// <param name="damage"></param>
    public static void AddCommandEnemyDamage(QmaList var, object damage)
    {
        // When damage is a variable name such as GiveDamage, it is always emitted, and the result
        // is clamped to the range 0 to EnemyHpMax.
        if(AddCommandVariableCon(var, "sub", QmaWsVarName.RoomEvent.EnemyHp, damage))
        {
            AddCommandVariableMinLimit(var, QmaWsVarName.RoomEvent.EnemyHp, 0);
            AddCommandVariableMaxLimit(var, QmaWsVarName.RoomEvent.EnemyHp, QmaWsVarName.RoomEvent.EnemyHpMax);
        }
    }
    /// <summary>
    /// プレイヤーHPを減らすコマンドを追加
    /// </summary>
    /// <param name="var"></param>
    /// <param name="sub"></param>
    public static void AddCommandPartyDamage(QmaList var, object sub, bool bCounter)
    {
        // After the HP subtraction and clamp, a guts check runs. If HP hit exactly 0 while
        // GutsCount is nonzero, HP becomes 1, guts is used up, and SkillFlag gains 1 for a regular
        // attack or 2 for a counter. AddCommandClearVar zeroes SkillFlag at the start of each turn
        // command.
        if(AddCommandVariableCon(var, "sub", QmaWsVarName.GamePlay.PartyHp, sub))
        {
            AddCommandVariableMinLimit(var, QmaWsVarName.GamePlay.PartyHp, 0);
            AddCommandVariableMaxLimit(var, QmaWsVarName.GamePlay.PartyHp, QmaWsVarName.GamePlay.PartyHpMax);
            QmaHashtable ifElse = var.AddHashtable();
            QmaHashtable ifCon = ifElse.AddHashtable("if");
            QmaHashtable then = ifElse.AddHashtable("then");
            ifCon.AddHashtable(QmaWsVarName.GamePlay.PartyHp).AddHashValue("==", 0);
            ifCon.AddHashtable(QmaWsVarName.RoomEvent.GutsCount).AddHashValue("!=", 0);
            QmaHashtable then0 = then.AddHashtable("set");
            then0.AddHashValue(QmaWsVarName.GamePlay.PartyHp, 1);
            then0.AddHashValue(QmaWsVarName.RoomEvent.GutsCount, 0);
            QmaHashtable then1 = then.AddHashtable("add");
            if (bCounter)
            {
                then1.AddHashValue(QmaWsVarName.RoomEvent.SkillFlag, 2);
            }
            else
            {
                then1.AddHashValue(QmaWsVarName.RoomEvent.SkillFlag, 1);
            }
        }
    }
    public static void AddCommandMvpInfo(QmaList var, int idx)
    {
        // Adds one correct answer to the member's count, which GlobalWork reads as
        // quiz_correct_count for the MVP.
        QmaHashtable ptMvp = var.AddHashtable();
        QmaHashtable ptMvp0 = ptMvp.AddHashtable("add");
        ptMvp0.AddHashValue(QmaWsVarName.GamePlay.PROP_QUIZ_CORRECT_CNT[idx], 1);
    }
    public static bool AddCommandVariableCon(QmaList var, string op, string dst, object val)
    {
        // Only the four integer types are checked for zero. A float 0 or a variable-name string is
        // always emitted, even if it would evaluate to 0. The return value tells callers whether
        // to add clamp steps.
        if(val.GetType() == typeof(int)
            || val.GetType() == typeof(long)
            || val.GetType() == typeof(uint)
            || val.GetType() == typeof(ulong))
        {
            if(long.Parse(val.ToString()) == 0)
            {
                return false;
            }
        }
        QmaHashtable HPSub = var.AddHashtable().AddHashtable(op);
        HPSub.AddHashValue(dst, val);
        return true;
    }
    public static void AddCommandVariableMaxLimit(QmaList var, string dst, object max)
    {
        // Clamps dst to at most max. Here the set sits beside the if in the same table instead of
        // under "then". max may be a literal or a variable name, such as EnemyHpMax.
        QmaHashtable ifelse = var.AddHashtable();
        ifelse.AddHashValue("if", MakeCondition(dst, ">", max));
        QmaHashtable maxset = ifelse.AddHashtable("set");
        maxset.AddHashValue(dst, max);
    }
    public static void AddCommandVariableMinLimit(QmaList var, string dst, object min)
    {
        // Clamps dst to at least min, with the same table shape as the max clamp.
        QmaHashtable ifelse = var.AddHashtable();
        ifelse.AddHashValue("if", MakeCondition(dst, "<", min));
        QmaHashtable minset = ifelse.AddHashtable("set");
        minset.AddHashValue(dst, min);
    }
    /// <summary>
    /// 与えるダメージ計算コマンドを足す
    /// </summary>
    /// <param name="var"></param>
    public static void AddCommandCalcGiveDamage(QmaList var)
    {
        // atk initialize
        QmaHashtable atk_init = var.AddHashtable();
        // Attack stage: PcAtkFinal = PcAtk × PcSkillAtkPer × 0.001 + PcSkillAtkFix − EnemyDef,
        // using the inputs that MakeTurnCommand sets just before this runs. For example, 200 ×
        // 1100 × 0.001 = 220, plus 10 gives 230, and minus a defence of 50 gives 180.
        QmaHashtable atk_init0 = atk_init.AddHashtable("set");
        atk_init0.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, QmaWsVarName.RoomEvent.PcAtk);

        // atk ratio
        QmaHashtable atk_ratio = var.AddHashtable().AddHashtable("mul");
        atk_ratio.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, QmaWsVarName.RoomEvent.PcSkillAtkPer);
        QmaHashtable atk_ratio_0 = var.AddHashtable().AddHashtable("mul");
        atk_ratio_0.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, 0.001f);

        // atk fix
        QmaHashtable atk_fix = var.AddHashtable();
        QmaHashtable atk_fix0 = atk_fix.AddHashtable("add");
        atk_fix0.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, QmaWsVarName.RoomEvent.PcSkillAtkFix);

        // condition
        QmaHashtable atk_atkfinal = var.AddHashtable();
        QmaHashtable atk_atkfinal0 = atk_atkfinal.AddHashtable("sub");
        atk_atkfinal0.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, QmaWsVarName.RoomEvent.EnemyDef);

        // final_min_0
        QmaHashtable final_min0 = var.AddHashtable();
        QmaHashtable final_min0_if = final_min0.AddHashtable("if");
        // Only a negative result is raised to 1, so an attack exactly equal to defence stays at 0.
        AddCondition(final_min0_if, QmaWsVarName.RoomEvent.PcAtkFinal, "<", 0);
        QmaHashtable final_min0_set = final_min0.AddHashtable("then").AddHashtable("set");
        final_min0_set.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, 1);

        // give calc to atk value
        QmaHashtable give0 = var.AddHashtable();
        QmaHashtable give0_set = give0.AddHashtable("set");
        give0_set.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.PcAtkFinal);

        // Damage stage: the attack value is copied into GiveDamage and multiplied by
        // CriticalRatio. Continuing the example, a ratio of 1.5 gives 270.
        QmaHashtable critical = var.AddHashtable();
        QmaHashtable critical_mul = critical.AddHashtable("mul");
        critical_mul.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.CriticalRatio);


        // 属性ボーナス
        QmaHashtable emb = var.AddHashtable();
        // EmblemBonus is 0 unless AddCommandCalcEmblemBonus matched the enemy's emblem, so the
        // per-mille multiply is skipped then. For example, a bonus of 1200 turns 270 into 324.
        QmaHashtable emb_if = emb.AddHashtable("if");
        AddCondition(emb_if, QmaWsVarName.RoomEvent.EmblemBonus, "!=", 0);
        QmaList emb_then = emb.AddList("then");

        QmaHashtable emb0 = emb_then.AddHashtable().AddHashtable("mul");
        emb0.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.EmblemBonus);
        QmaHashtable emb1 = emb_then.AddHashtable().AddHashtable("mul");
        emb1.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, 0.001f);

        // PcSkillDmgPer is per mille (1000 plus the skill rate), so 1000 leaves the value
        // unchanged.
        QmaHashtable ratio = var.AddHashtable().AddHashtable("mul");
        ratio.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.PcSkillDmgPer);

        QmaHashtable ratio_0 = var.AddHashtable().AddHashtable("mul");
        ratio_0.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, 0.001f);

        // EarlyAnswerBonus is a plain multiplier (1.0 plus the bonus). For example, 1.1 turns 324
        // into 356.4.
        QmaHashtable give1 = var.AddHashtable();
        QmaHashtable give1_mul = give1.AddHashtable("mul");
        give1_mul.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.EarlyAnswerBonus);

        QmaHashtable give_fix = var.AddHashtable();
        QmaHashtable give_fix0 = give_fix.AddHashtable("add");
        give_fix0.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.PcSkillDmgFix);

        // 切り捨て
        QmaHashtable give_floor = var.AddHashtable();
        // The flat damage bonus is added before flooring, so the example ends at 356.
        give_floor.AddHashValue("floor", QmaWsVarName.RoomEvent.GiveDamage);
    }
    /// <summary>
    /// 先制攻撃用ダメージ計算
    /// </summary>
    /// <param name="var"></param>
    public static void AddCommandCalcGiveDamagePreempt(QmaList var, uint atk, EnemyData enemyData)
    {
        // Preempt damage is folded in now, not at evaluation: atk − def, at least 1, and at most
        // 10% of the enemy's maximum HP. For example, max 5000, atk 800 and def 200 give 600,
        // which is capped to 500. When the cap is below 1 (max HP under 10), the result becomes
        // that cap.
        int enemy_atk_limit = (int)(enemyData.hpMax * 10) / 100;
        int dmg = (int)atk - (int)enemyData.def;
        if(dmg < 1)
        {
            dmg = 1;
        }
        if(dmg > enemy_atk_limit)
        {
            dmg = enemy_atk_limit;
        }
        QmaHashtable set = var.AddHashtable();
        QmaHashtable set0 = set.AddHashtable("set");
        // GiveDamage is given the PcAtkFinal name, not the number, and is then floored.
        set0.AddHashValue(QmaWsVarName.RoomEvent.PcAtkFinal, dmg);
        set0.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, QmaWsVarName.RoomEvent.PcAtkFinal);
        QmaHashtable floor_mark = var.AddHashtable();
        floor_mark.AddHashValue("floor", QmaWsVarName.RoomEvent.GiveDamage);
    }
    /// <summary>
    /// 受けるダメージ計算のコマンドを足す
    /// </summary>
    /// <param name="var"></param>
    /// <param name="enemyAtk"></param>
    /// <param name="ptDef"></param>
    public static void AddCommandCalcTakeDamage(QmaList var, object enemyAtk, object ptDef)
    {
        // init dmg
        QmaHashtable init_dmg = var.AddHashtable();
        // The base taken damage is enemyAtk minus party defence.
        QmaHashtable init_dmg0 = init_dmg.AddHashtable("set");
        init_dmg0.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, enemyAtk);

        // calc
        QmaHashtable critical = var.AddHashtable();
        QmaHashtable critical_sub = critical.AddHashtable("sub");
        critical_sub.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, ptDef);

        // limit setup
        QmaHashtable cri_limit_set = var.AddHashtable().AddHashtable("set");
        cri_limit_set.AddHashValue(QmaWsVarName.RoomEvent.TakeDamageMin, enemyAtk);
        QmaHashtable cri_limit_tmp = var.AddHashtable().AddHashtable("mul");
        cri_limit_tmp.AddHashValue(QmaWsVarName.RoomEvent.TakeDamageMin, 0.05f);
        // limit if
        QmaHashtable cri_if = var.AddHashtable();
        QmaHashtable cri_ifif = cri_if.AddHashtable("if");
        AddCondition(cri_ifif, QmaWsVarName.RoomEvent.TakeDamage, "<", QmaWsVarName.RoomEvent.TakeDamageMin);
        QmaHashtable cri_ifthen = cri_if.AddHashtable("then").AddHashtable("set");
        cri_ifthen.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, QmaWsVarName.RoomEvent.TakeDamageMin);

        // セーバーのスキル効果でダメージを防ぐ
        QmaHashtable blok_if = var.AddHashtable();
        // The stronger of two reductions is applied. If the member-skill ratio is below the
        // special-skill effect, only the ratio is used. Otherwise the special effect is applied,
        // recorded as SpSkillDamageBlockEffectAct, and reset to 1.0, so it is consumed by this one
        // hit. With both at 1.0, the else branch runs and changes nothing.
        QmaHashtable blok_ifif = blok_if.AddHashtable("if");
        AddCondition(blok_ifif, QmaWsVarName.RoomEvent.PtBlockRatio, "<", QmaWsVarName.GamePlay.SpSkillDamageBlockEffect);
        QmaList blok_ifthen = blok_if.AddList("then");
        // 基礎パーティ防御が発動値よりも高い
        QmaHashtable block_greater = blok_ifthen.AddHashtable().AddHashtable("mul");
        block_greater.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, QmaWsVarName.RoomEvent.PtBlockRatio);

        // パーティのダメージを食らう
        QmaList blok_ifelse = blok_if.AddList("else");
        // ダメージ減少値補正
        QmaHashtable block_lower = blok_ifelse.AddHashtable().AddHashtable("mul");
        block_lower.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, QmaWsVarName.GamePlay.SpSkillDamageBlockEffect);
        // 発動したダメージ減少値を記録
        QmaHashtable block_if1 = blok_ifelse.AddHashtable().AddHashtable("set");
        block_if1.AddHashValue(QmaWsVarName.RoomEvent.SpSkillDamageBlockEffectAct, QmaWsVarName.GamePlay.SpSkillDamageBlockEffect);
        // ダメージ減少値を初期化
        QmaHashtable block_init = blok_ifelse.AddHashtable().AddHashtable("set");
        block_init.AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageBlockEffect, 1.0f);

        // 切り捨て
        QmaHashtable floor = var.AddHashtable();
        // Taken damage is floored before the reflection is derived from it, so the reflection
        // starts from a whole number.
        floor.AddList("floor").Add(QmaWsVarName.RoomEvent.TakeDamage);

        // 反射ダメージを初期化
        QmaHashtable reflect_init = var.AddHashtable();
        QmaHashtable reflect_init0 = reflect_init.AddHashtable("set");
        // The reflection starts as a copy of the damage taken and is then scaled by whichever
        // ratio is larger.
        reflect_init0.AddHashValue(QmaWsVarName.RoomEvent.TakeDmgReflect, QmaWsVarName.RoomEvent.TakeDamage);

        // パーティの反射ダメージが上がっていないか確認
        QmaHashtable ref_if = var.AddHashtable();
        QmaHashtable ref_if0 = ref_if.AddHashtable("if");
        // PtReflectRatio comes from damage_reflect_per divided by 100, while the special-skill
        // effect comes from a per-mille value divided by 1000. The larger one wins. A
        // special-skill reflection that wins is recorded in its Act variable and reset to 0, so it
        // is used once. Otherwise PtReflectRatio scales the copy, and 0 means no reflection.
        AddCondition(ref_if0, QmaWsVarName.RoomEvent.PtReflectRatio, "<" , QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect);
        // reflect_if_then
        QmaList ref_then = ref_if.AddList("then");
        ref_then.AddHashtable().AddHashtable("mul").AddHashValue(QmaWsVarName.RoomEvent.TakeDmgReflect, QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect);
        // 発動した反射値を記録
        ref_then.AddHashtable().AddHashtable("set").AddHashValue(QmaWsVarName.RoomEvent.SpSkillDamageReflectionEffectAct, QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect);
        // SPスキルをリセット
        ref_then.AddHashtable().AddHashtable("set").AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect, 0.0f);

        QmaList ref_else = ref_if.AddList("else");
        // reflect_if_else
        ref_else.AddHashtable().AddHashtable("mul").AddHashValue(QmaWsVarName.RoomEvent.TakeDmgReflect, QmaWsVarName.RoomEvent.PtReflectRatio);
        
        // 反射ダメージを切り捨て
        var.AddHashtable().AddList("floor").Add(QmaWsVarName.RoomEvent.TakeDmgReflect);
    }
    /// <summary>
    /// 属性補正値を計算するコマンド
    /// </summary>
    /// <param name="var">コマンドリスト</param>
    /// <param name="emblem">属性</param>
    /// <param name="bonus">属性のボーナス</param>
    private static void AddCommandCalcEmblemBonus(QmaList var, QmaEnums.Emblem emblem, int bonus)
    {
        // A zero bonus emits nothing, so EmblemBonus keeps the 0 that MakeTurnCommand wrote, and
        // AddCommandCalcGiveDamage then skips its emblem multiply.
        if(bonus != 0)
        {
            QmaHashtable ifelse = var.AddHashtable();
            QmaHashtable ifcon = ifelse.AddHashtable("if");
            AddCondition(ifcon, QmaWsVarName.RoomEvent.EnemyEmblemAfter, "==", (int)emblem);
            QmaHashtable then = ifelse.AddHashtable("set");
            then.AddHashValue(QmaWsVarName.RoomEvent.EmblemBonus, bonus);
        }
    }
    private static void AddCommandCalcEmblemBonus(QmaList var, BattleEmblemBonus emblemBonus)
    {
        // Each colour's step only fires when EnemyEmblemAfter equals that colour, and the enemy
        // has one emblem at a time, so at most one of the three sets EmblemBonus.
        AddCommandCalcEmblemBonus(var, QmaEnums.Emblem.Red, emblemBonus.red);
        AddCommandCalcEmblemBonus(var, QmaEnums.Emblem.Blue, emblemBonus.blue);
        AddCommandCalcEmblemBonus(var, QmaEnums.Emblem.Green, emblemBonus.green);
    }
    /// <summary>
    /// 複数のコマンド列（攻撃コマンド列）で共通して使用している変数を初期化
    /// </summary>
    /// <param name="var">コマンドが記録される場所</param>
    public static void AddCommandClearVar(QmaList var)
    {
        // Resets the per-turn outputs that GlobalWork reports, so each message shows only its own
        // action's damage, gains and flags. MakeTurnCommand emits this before the party-HP guard,
        // so even a turn that does nothing else clears them.
        QmaHashtable clear = var.AddHashtable();
        QmaHashtable clear0 = clear.AddHashtable("set");
        // 攻撃フラグ初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.EnemyAttackFlag, 0);
        {//SPゲージ加算初期化
            // The loop length comes from PROP_SP_GAUGE_ADD, and the two damage arrays are indexed
            // with the same i.
            for (int i = 0; i < QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD.Length; ++i)
            {
                clear0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD[i], 0);
                clear0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_DMG[i], 0);
                clear0.AddHashValue(QmaWsVarName.RoomEvent.PROP_SP_GAUGE_ADD_COUNTER_DMG[i], 0);
            }
        }
        // 敵へのダメージを初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, 0);
        // 反射ダメージ初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.TakeDmgReflect, 0);
        // 回復させるHPを初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.PtRecoverHp, 0);
        // 反撃被ダメージ初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.TakeDamageCounter, 0);
        // プレイヤーが受けるダメージ初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.TakeDamage, 0);
        // スキルフラグ初期化
        clear0.AddHashValue(QmaWsVarName.RoomEvent.SkillFlag, 0);
    }
    /// <summary>
    /// 敵HPが0でないことを条件にしたIf文を追加し、そのthenのリストを返す
    /// </summary>
    /// <param name="retval"></param>
    /// <returns></returns>
    private static QmaList AddCommandIfEnemyHpNotZero(QmaList retval)
    {
        // Emits an if on EnemyHp > 0 and returns its then list. Steps appended to the returned
        // list only run while the enemy is alive.
        QmaHashtable ifElse = retval.AddHashtable();
        QmaHashtable ifCon = ifElse.AddHashtable("if");
        AddCondition(ifCon, QmaWsVarName.RoomEvent.EnemyHp, ">", 0);
        return ifElse.AddList("then");
    }
    /// <summary>
    /// 敵の攻撃処理を追加
    /// </summary>
    /// <param name="var"></param>
    /// <param name="ptDef"></param>
    public static void AddCommandEnemyTurn(QmaList var, uint ptDef, MemberParamUpData paramUp, EnemyData enemyData)
    {
        { // 反撃のカウンタがあるかを確認し、反撃処理
            // reset, counter, attack_flag
            QmaList then = AddCommandIfEnemyHpNotZero(var);
            // Counter attack: only while the enemy is alive, the answer was wrong (JudgeCorrect
            // set by MakeTurnCommand) and EnemyCounterAtk is set.
            QmaHashtable counter = then.AddHashtable();
            QmaHashtable if1 = counter.AddHashtable("if");
            AddCondition(if1, QmaWsVarName.RoomEvent.JudgeCorrect, "==", false);
            AddCondition(if1, QmaWsVarName.RoomEvent.EnemyCounterAtk, "!=", false);
            QmaList then1 = counter.AddList("then");
            // With cancel_counter, the damage steps are left out. The flag step after this block
            // is still emitted, so EnemyAttackFlag is marked as countered either way.
            if (!paramUp.cancel_counter)
            {
                // クイズが不正解、カウンタ攻撃可能フラグ true
                {
                    // 攻撃力は強制的に攻撃
                    AddCommandCalcTakeDamage(then1, enemyData.atk, ptDef);
                    AddCommandPartyDamage(then1, QmaWsVarName.RoomEvent.TakeDamage, true);
                    QmaHashtable ptDamage = then1.AddHashtable();
                    QmaHashtable ptDamage1 = ptDamage.AddHashtable("set");
                    // The counter's damage and reflection are copied aside before the regular
                    // attack below can overwrite TakeDamage and TakeDmgReflect. GlobalWork then
                    // reports them separately as take_damage_counter and
                    // take_damage_counter_reflect.
                    ptDamage1.AddHashValue(QmaWsVarName.RoomEvent.TakeDamageCounter, QmaWsVarName.RoomEvent.TakeDamage);
                    ptDamage1.AddHashValue(QmaWsVarName.RoomEvent.TakeDmgCounterReflect, QmaWsVarName.RoomEvent.TakeDmgReflect);
                    AddCommandEnemyDamage(then1, QmaWsVarName.RoomEvent.TakeDmgReflect);
                    // 敵が与える被反射ダメージを初期化
                    QmaHashtable ptReflect = then1.AddHashtable();
                    QmaHashtable ptReflect0 = ptReflect.AddHashtable("set");
                    // The reflection is cleared after being applied to the enemy. When no regular
                    // attack follows, take_damage_reflect then does not repeat the counter's
                    // reflection.
                    ptReflect0.AddHashValue(QmaWsVarName.RoomEvent.TakeDmgReflect, 0.0f);
                    for (int i = 0; i < 4; ++i)
                    {
                        // スキルに、ダメージによるゲージ加算の値がある場合処理する
                        if (paramUp.damage_to_sp_gauge_fix[i] != 0)
                        {
                            AddCommandSpGaugeUpDmgFix(then1, i, paramUp.damage_to_sp_gauge_fix[i], true);
                        }

                        if (paramUp.damage_to_sp_gauge_per[i])
                        {
                            // The variable name TakeDamageCounter is passed, so the percent gain
                            // is based on the counter's own damage.
                            AddCommandSpGaugeUpDmgPercent(then1, i, QmaWsVarName.RoomEvent.TakeDamageCounter, true);
                        }
                    }
                }
            }
            // 攻撃済みにすること
            QmaHashtable counter0 = then1.AddHashtable().AddHashtable("add");
            // EnemyAttackFlag gains 2 for a counter and 1 for a regular attack, so 3 means both
            // happened in one turn.
            counter0.AddHashValue(QmaWsVarName.RoomEvent.EnemyAttackFlag, 2);
        }

        {// 攻撃するためのカウンタ処理など
            // decrease counter
            QmaList then = AddCommandIfEnemyHpNotZero(var);
            // Regular attack countdown: each quiz turn takes 1 off EnemyCounter while the enemy
            // lives, and the enemy attacks when it reaches 0 or below.
            QmaHashtable decCounter = then.AddHashtable().AddHashtable("add");
            decCounter.AddHashValue(QmaWsVarName.RoomEvent.EnemyCounter, -1);

            // check counter enemy attack or counter zero
            QmaHashtable ifElse = then.AddHashtable();
            ifElse.AddHashValue("if", MakeCondition(QmaWsVarName.RoomEvent.EnemyCounter, "<=", 0));
            QmaList then2 = ifElse.AddList("then");

            {
                // 攻撃力は強制的に攻撃
                AddCommandCalcTakeDamage(then2, enemyData.atk, ptDef);
                // A regular attack passes false, so a guts save adds 1 to SkillFlag instead of 2.
                // Reflection from this hit is applied to the enemy right away.
                AddCommandPartyDamage(then2, QmaWsVarName.RoomEvent.TakeDamage, false);
                AddCommandEnemyDamage(then2, QmaWsVarName.RoomEvent.TakeDmgReflect);
                for (int i = 0; i < 4; ++i)
                {
                    // スキルに、ダメージによるゲージ加算の値がある場合処理する
                    if (paramUp.damage_to_sp_gauge_fix[i] != 0)
                    {
                        AddCommandSpGaugeUpDmgFix(then2, i, paramUp.damage_to_sp_gauge_fix[i], false);
                    }

                    if (paramUp.damage_to_sp_gauge_per[i])
                    {
                        AddCommandSpGaugeUpDmgPercent(then2, i, QmaWsVarName.RoomEvent.TakeDamage, false);
                    }
                }
                // 攻撃済みにすること
                QmaHashtable ifCond = then2.AddHashtable().AddHashtable("add");
                ifCond.AddHashValue(QmaWsVarName.RoomEvent.EnemyAttackFlag, 1);
            }

            {
                // カウンタ変数を戻す
                QmaList then3 = AddCommandIfEnemyHpNotZero(then2);
                QmaHashtable EnemyCounter = then3.AddHashtable().AddHashtable("add");
                // The countdown is refilled by adding EnemyCounterInit, not by setting it, and
                // only if the reflection did not kill the enemy. For example, a counter that has
                // gone from 0 to -1, plus an init of 3, ends at 2.
                EnemyCounter.AddHashValue(QmaWsVarName.RoomEvent.EnemyCounter, QmaWsVarName.RoomEvent.EnemyCounterInit);
            }
        }
    }

    /// <summary>
    /// ターン経過時のコマンド列
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static QmaList MakeTurnCommand(int idxOrigin, uint atk, float criticalRatio, MakeCommandType type, uint add_atk_counter, uint recover_hp, uint damage_block, uint damage_refrection, BattleEmblemBonus emblemBonus, uint ptHp, uint ptDef, MemberParamUpData paramUp, EnemyData enemyData)
    {
        // ret keeps the outer list, because var is rebound below to the body of the party-HP
        // guard. Only the clear step and the final emblem update sit outside that guard.
        QmaList var = new QmaList();
        QmaList ret = var;
        AddCommandClearVar(var);

        // 本処理を全体を含むif文
        QmaHashtable ifElse = var.AddHashtable();
        QmaHashtable ifCon = ifElse.AddHashtable("if");
        // The whole turn, including the sequence increment, only runs while party HP is above 0.
        AddCondition(ifCon, QmaWsVarName.GamePlay.PartyHp, ">", 0);
        var = ifElse.AddList("then");


        // 前回の敵カウンタを保持しておく
        QmaHashtable EnemyCounterPrev = var.AddHashtable();
        QmaHashtable EnemyCounterPrev0 = EnemyCounterPrev.AddHashtable("set");
        // The enemy counter is kept as it was before this turn changes it, and GlobalWork reports
        // it as enemy_counter_prev.
        EnemyCounterPrev0.AddHashValue(QmaWsVarName.RoomEvent.EnemyCounterPrev, QmaWsVarName.RoomEvent.EnemyCounter);

        // 次の敵が攻撃するまでのカウンタとシーケンスカウンタを設定
        QmaHashtable ptTurn = var.AddHashtable();
        QmaHashtable ptTurn0 = ptTurn.AddHashtable("add");
        int plus = 0;
        if (type == MakeCommandType.SpSkill)
        {
            plus = 0;
        }
        else if (type == MakeCommandType.Collect || type == MakeCommandType.Wrong)
        {
            plus = 0;
        }
        else
        {
            plus = 0;
        }
        if(plus != 0)
        {
            ptTurn0.AddHashValue(QmaWsVarName.RoomEvent.EnemyCounter, plus);
        }
        // SequenceCount rises by 1 in every turn that passes the guard, so successive messages
        // carry different values.
        ptTurn0.AddHashValue(QmaWsVarName.RoomEvent.SequenceCount, 1);

        // 回答正解不正解
        QmaHashtable ptCorrect = ptTurn.AddHashtable("set");
        // Only Collect counts as correct. Preempt, SpSkill and Wrong all write false, but only
        // Wrong reaches the counter-attack check, because only quiz answers run
        // AddCommandEnemyTurn.
        ptCorrect.AddHashValue(QmaWsVarName.RoomEvent.JudgeCorrect, (type == MakeCommandType.Collect));



        // The first emblem update sets EnemyEmblemAfter from the HP before any damage, which the
        // emblem bonus and SP gauge branches compare against. The second update at the end copies
        // that value into Before and recomputes After from the new HP.
        var.Add(MakeCalcEnemyAttr(enemyData.attrList, enemyData.hpMax));


        {// クイズ回答後の処理確認
            QmaHashtable calcpc = var.AddHashtable().AddHashtable("set");
            { // 入力値
                // Inputs for AddCommandCalcGiveDamage. The rate values are per mille with 1000
                // added, so an atk_per of 100 gives 1100, which means ×1.1. ealry_answer_bonus
                // becomes a plain multiplier, so 0.2 gives 1.2.
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.PcAtk, atk);  // 与ダメージ設定
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.CriticalRatio, criticalRatio);
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.PcSkillAtkFix, paramUp.atk_fix);//固定値上昇があれば上昇させる
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.PcSkillAtkPer, paramUp.atk_per + 1000); //比率上昇があれば上昇させる
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.PcSkillDmgPer, paramUp.dmg_per + 1000); //比率上昇があれば上昇させる
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.EarlyAnswerBonus, paramUp.ealry_answer_bonus + 1.0f);
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.PcSkillDmgFix, paramUp.dmg_fix); //固定値上昇があれば上昇させる
                // The reflection rate is per cent. For example, 30 becomes 0.3, and 0 keeps
                // reflection off.
                if (paramUp.damage_reflect_per == 0)
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.PtReflectRatio, 0.0f); // 反撃ダメージの被反射比率
                }
                else
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.PtReflectRatio, paramUp.damage_reflect_per / 100f); // 反撃ダメージの被反射比率
                }
                // The block rate is per mille of damage removed. For example, 250 becomes a
                // multiplier of 0.75, and anything over 1000 becomes 0 so the multiplier never
                // goes negative.
                if(paramUp.damage_block_per > 1000)
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.PtBlockRatio, 0.0f);
                }
                else
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.PtBlockRatio, (1000 - paramUp.damage_block_per) / 1000.0f);
                }
                // With def_ignore, the attack stage subtracts nothing for defence.
                if(paramUp.def_ignore)
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.EnemyDef, 0);
                }
                else
                {
                    calcpc.AddHashValue(QmaWsVarName.RoomEvent.EnemyDef, enemyData.def);
                }
                // The defaults of 0 bonus, 1.0 block and 0.0 reflection mean that, unless this
                // turn's steps change them, GlobalWork reports an emblem bonus of 0 and 0 for both
                // special-skill effects.
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.EmblemBonus, 0);
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.SpSkillDamageBlockEffectAct, 1.0);
                calcpc.AddHashValue(QmaWsVarName.RoomEvent.SpSkillDamageReflectionEffectAct, 0.0);
            }
            // Only a correct answer can gain an emblem bonus, because only its damage stage reads
            // EmblemBonus.
            if (type == MakeCommandType.Collect)
            {
                // 属性補正値計算
                AddCommandCalcEmblemBonus(var, emblemBonus);
            }
            if (type == MakeCommandType.SpSkill)
            {
                // Special-skill recovery is skipped when it is 0.
                if (recover_hp != 0)
                {
                    AddCommandPlayerHpRecover(var, recover_hp);
                }
            }
            else if ((type == MakeCommandType.Collect) || (type == MakeCommandType.Wrong))
            {
                // パーティHP 回復
                uint recover = (uint)paramUp.heal_fix + (uint)((int)ptHp * paramUp.heal_per) / 1000u;
                AddCommandPlayerHpRecover(var, recover);
            }
            
            if (type == MakeCommandType.Collect)
            {
                //SPゲージ蓄積処理
                AddCommandMakeCalcSpGaugeUp(var, idxOrigin, emblemBonus, paramUp);
                // MVP確認のための、クイズ確認用
                AddCommandMvpInfo(var, idxOrigin);
            }

            // Using a special skill empties the user's gauge, and the effects below are stored in
            // game variables to be used up by later hits.
            if (type == MakeCommandType.SpSkill)
            {
                // 蓄積値は使用したらクリアされる
                AddCommandSetSpGauge(var, idxOrigin, 0);

                // SPスキル発動ダメージ軽減量加算
                if (damage_block != 0)
                {
                    // The block effect only ever gets stronger. The stored multiplier is replaced
                    // only when the new one is smaller. For example, a block of 400 sets 0.6 over
                    // 1.0, and a later 200 (0.8) leaves 0.6 in place.
                    QmaHashtable ifElse1 = var.AddHashtable();
                    QmaHashtable ifCon1 = ifElse1.AddHashtable("if");

                    float blockVal;
                    if (damage_block > 1000)
                    {
                        blockVal = 0.0f;
                    }
                    else
                    {
                        blockVal = (1000u - damage_block) / 1000f;
                    }
                    AddCondition(ifCon1, QmaWsVarName.GamePlay.SpSkillDamageBlockEffect, ">", blockVal);
                    QmaHashtable then1 = ifElse1.AddHashtable("set");
                    then1.AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageBlockEffect, blockVal);
                }

                // SPスキル発動反射ダメージ加速
                if (damage_refrection != 0)
                {
                    // The reflection effect likewise only rises. For example, 300 sets 0.3 unless
                    // a larger value is already stored.
                    QmaHashtable ifElse1 = var.AddHashtable();
                    QmaHashtable ifCon1 = ifElse1.AddHashtable("if");

                    float ref_val = damage_refrection == 0 ? 0.0f : damage_refrection / 1000f;
                    AddCondition(ifCon1, QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect, "<", ref_val);
                    QmaHashtable then1 = ifElse1.AddHashtable("set");
                    then1.AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect, ref_val);
                }

                // 敵のカウンタを加算する
                if (add_atk_counter != 0)
                {
                    // Adding to EnemyCounter pushes back the enemy's next regular attack by that
                    // many turns.
                    QmaHashtable counter = var.AddHashtable();
                    QmaHashtable counter0 = counter.AddHashtable("add");
                    counter0.AddHashValue(QmaWsVarName.RoomEvent.EnemyCounter, add_atk_counter);
                }
            }

            // Each type damages the enemy differently. Preempt uses its precomputed value, SpSkill
            // subtracts its raw atk with no emblem or multipliers (skipped when 0), Collect runs
            // the full pipeline, and Wrong deals nothing.
            if (type == MakeCommandType.Preempt)
            {
                // 先制攻撃のダメージ処理
                AddCommandCalcGiveDamagePreempt(var, atk, enemyData);
                AddCommandEnemyDamage(var, QmaWsVarName.RoomEvent.GiveDamage);
            }
            else if(type == MakeCommandType.SpSkill)
            {
                // パーティの属性補正を付与しない、敵のHPを減らす処理
                AddCommandEnemyDamage(var, atk);
            }
            else if (type == MakeCommandType.Collect)
            {
                // 敵へのダメージ計算
                AddCommandCalcGiveDamage(var);

                // 敵へのダメージ2倍取得なら付与
                if (paramUp.more_attack)
                {
                    // more_attack doubles the finished damage and floors it again before it is
                    // applied.
                    QmaHashtable ptMu = var.AddHashtable().AddHashtable("mul");
                    ptMu.AddHashValue(QmaWsVarName.RoomEvent.GiveDamage, 2);
                    QmaHashtable ptMuMark = var.AddHashtable();
                    ptMuMark.AddHashValue("floor", QmaWsVarName.RoomEvent.GiveDamage);
                }

                // 敵のHPを減らす処理
                AddCommandEnemyDamage(var, QmaWsVarName.RoomEvent.GiveDamage);
            }



            {
                // 敵のHPがキレるHP以下になったら敵がキレる
                QmaHashtable angryIf = var.AddHashtable();
                // The enemy becomes angry once its HP is at or below EnemyAngryHp but not 0. No
                // step here sets EnemyAngry back to false.
                QmaHashtable angryCon = angryIf.AddHashtable("if");
                AddCondition(angryCon, QmaWsVarName.RoomEvent.EnemyAngryHp, ">=", QmaWsVarName.RoomEvent.EnemyHp);
                AddCondition(angryCon, QmaWsVarName.RoomEvent.EnemyHp, "!=", 0);
                QmaHashtable then = angryIf.AddHashtable("set");
                then.AddHashValue(QmaWsVarName.RoomEvent.EnemyAngry, true);
            }

            // Only quiz answers give the enemy its reply. Preempt and special skills leave the
            // counter and the attack untouched.
            if((type == MakeCommandType.Collect) || (type == MakeCommandType.Wrong))
            {
                // スキル攻撃ではない、通常の敵攻撃のコマンドを発行
                AddCommandEnemyTurn(var, ptDef, paramUp, enemyData);
            }
        }

        // 処理の最後に敵の属性を再計算するコマンドを発行
        var.Add(MakeCalcEnemyAttr(enemyData.attrList, enemyData.hpMax));

        return ret;
    }
    /// <summary>
    /// 指定のデータセットの中に、名前と値で変数をセットするコマンドを追加
    /// </summary>
    /// <param name="dataParent"></param>
    /// <param name="values"></param>
    public static void SetVariable(Dictionary<string, object> dataParent, NameValue[] values)
    {
        // Shorthand for SetCommandAndVariable with the "set" command.
        SetCommandAndVariable("set", dataParent, values);
    }
    /// <summary>
    /// 指定のデータセットの中に、名前と値で変数をセットするコマンドを追加
    /// </summary>
    /// <param name="dataParent"></param>
    /// <param name="values"></param>
    public static void SetCommandAndVariable(string command, Dictionary<string, object> dataParent, NameValue[] values)
    {
        // Adds a table keyed by the command under dataParent and writes each pair into it in array
        // order.
        QmaHashtable varSet = QmaHashtable.AddHashtable(dataParent, command);
        for (int i = 0; i < values.Length; ++i)
        {
            varSet.AddHashValue(values[i].name, values[i].value);
        }
    }
    /// <summary>
    /// Enemy figures used when the command is built. hpMax sets the emblem thresholds and the
    /// preempt cap, atk feeds damage taken, def feeds damage dealt unless ignored, and attrList's
    /// first entry is the base emblem.
    /// </summary>
    public struct EnemyData
    {
        public uint hpMax;
        public uint atk;
        public uint def;
        public List<QmaDungeonRoomInstanceData.Monster.EmblemInfo> attrList;
    }

    /// <summary>
    /// Chooses the branch inside MakeTurnCommand. Its numbering starts at 0 and does not match
    /// ActionType.
    /// </summary>
    public enum MakeCommandType
    {
        Collect = 0,
        Wrong,
        SpSkill,
        Preempt,
    }
}
