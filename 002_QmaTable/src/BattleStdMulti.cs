/*
 * Runs one networked multiplayer quiz battle on top of the single-player battle base. Start waits
 * for scene setup, then LoadBattle seeds the shared room variables and loads the enemy, and
 * CoBattleMain summons it and runs either the normal quiz loop or, in the last room, a single
 * unison quiz. In the normal loop each frame takes at most one action from BattleMultiControl's
 * queue and animates it, plays an enemy attack when the global sequence counter advances with an
 * attack flag, steps the start and finish sync state machines, and starts new quizzes for the
 * local player and COMs only when they are idle. The coroutines coordinate through m_ActiveList,
 * which holds each player's Idle, Quiz, QuizEnd or Action state, and through m_ActData, the latest
 * dequeued action whose global work snapshot supplies HP, counters and flags.
 */
using GameEffects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BattleStdMulti : BattleBase
{

    /// <summary>
    /// Per-player progress record kept in m_ActiveList. It controls when a member may start a new
    /// quiz, when a queued action for that member may play, and when the battle may end.
    /// </summary>
    class PlayerStatus
    {
        /// <summary>
        /// Quiz is set when a quiz coroutine starts. CoSend or SendPreempt sets QuizEnd once the
        /// result is handed to BattleMultiControl, and PlayRecvData sets Action while the resulting
        /// animation plays. CoMultiExecPlayer and CoSpecialSkill return the member to Idle, and so
        /// does an aborted quiz.
        /// </summary>
        public enum State
        {
            Idle,
            Quiz,
            QuizEnd,
            Action,
        }
        public State state;
        /// <summary>
        /// UTC time at which the last Collect or Preempt action of this player began playing
        /// locally. It starts at the battle start time, and CheckNice compares these values.
        /// </summary>
        public DateTime last_atk_timestamp;
    }

    /// <summary>
    /// Enemy attack that writes its damage straight into the scene's party and enemy HP bars. Each
    /// write is wrapped in a Begin/Add/End bracket. CoEnemyAttack later forces both bars to the
    /// values in the global work, so these amounts only drive the visible change.
    /// </summary>
    private class EnemyAttackCallbackMulti : BattleStd.EnemyAttack
    {
        public EnemyAttackCallbackMulti(GamePlayScene _scene, GamePlayStage _stage, bool bCounterAtk, BattleReceiveDamageData damage, BattleStd.EnemyAttack.DamageMessageCallback cb, MemberParamUpData paramUpData, MemberSpParamUpData spParamData, ActivationSkillList skill)
            : base(_scene, _stage, bCounterAtk, damage, cb, paramUpData, spParamData, skill)
        {
        }

        /// <summary>
        /// Damage dealt to the party. The three calls must stay in this order so the HP bar treats
        /// the amount as one damage step.
        /// </summary>
        protected override void AddDamgagePlayer(int damage)
        {
            m_Scene.playerStatus.BeginDamage();
            m_Scene.playerStatus.AddDamage(damage);
            m_Scene.playerStatus.EndDamage();
        }

        /// <summary>
        /// Damage returned to the enemy, using the same bracket on the enemy HP bar.
        /// </summary>
        protected override void AddDamageEnemy(int damage)
        {
            m_Scene.enemyStatus.BeginDamage();
            m_Scene.enemyStatus.AddDamage(damage);
            m_Scene.enemyStatus.EndDamage();
        }
    }

    #region 定数
    /// <summary>
    /// Phases of an event inserted into the battle loop. Reserve means the event is wanted but its
    /// sync has not been sent. WaitSync means the sync was sent and is polled each frame. Execute
    /// means the sync completed and the main loop acts on it. End means the event is finished.
    /// </summary>
    private enum InsertEventStep
    {
        None,
        Reserve,
        WaitSync,
        Execute,
        End,
    }
    #endregion 定数

    #region フィールド
    /// <summary>
    /// True while the anger loop effect is shown. The main loop compares it with gw.angry so the
    /// effect starts only once.
    /// </summary>
    private bool m_bEnemyAngry = false;
    /// <summary>
    /// Line step of the boss, computed from the enemy HP right after the enemy enters.
    /// </summary>
    private BattleTypes.BossSerifStep m_BossSerifStep = BattleTypes.BossSerifStep.Entry;
    /// <summary>
    /// Name of the phase currently running. It is updated as loading, queue processing, enemy
    /// attacks and special skills proceed.
    /// </summary>
    private string m_Step = string.Empty;
    private BattleMultiControl m_BattleMultiControl = null;
    /// <summary>
    /// Set when the unison attack kills the enemy. CalcBossSerifStep returns Hp0 only while this is
    /// true.
    /// </summary>
    private bool m_bBossDie = false;
    /// <summary>
    /// Per-player state keyed by player id. It is filled with every party member in
    /// CoQuizBattleMainMulti before any quiz or action can run, and every lookup below assumes that
    /// the id is present.
    /// </summary>
    private Dictionary<string, PlayerStatus> m_ActiveList = null;
    /// <summary>
    /// Origin index of the member whose action first showed the enemy at zero HP. It holds 4 when
    /// that action was a wrong answer and -1 while no finisher is chosen. Once it is set, the
    /// finish effect is not started again and CheckQuizAbort ends any running quiz.
    /// </summary>
    private int m_IdxOriginFinisher = -1;
    /// <summary>
    /// Last action taken from the queue. Its gw field is the authoritative global work snapshot for
    /// HP, enemy counter, attack flags and sequence counter, and its data dictionary carries the
    /// serialized parameter and skill lists that an enemy attack needs.
    /// </summary>
    private BattleMultiControl.ActionDataCommon m_ActData;

    /// <summary>
    /// Start gate. New quizzes begin only once this reaches End, which happens after the
    /// BattleStart2 sync, itself sent after all preemptive attacks have played.
    /// </summary>
    private InsertEventStep m_IesStart = InsertEventStep.None;
    /// <summary>
    /// Reserve here makes CheckQuizAbort stop running quizzes. CoUnisonQuizBattleMain sets it to
    /// End once the unison quiz is over.
    /// </summary>
    private InsertEventStep m_IesUnison = InsertEventStep.None;
    /// <summary>
    /// Finish sequence. It moves to Reserve when either HP reaches zero, WaitSync after the
    /// BattleFinish sync is sent, and Execute when every member has reached it. Execute ends the
    /// main loop.
    /// </summary>
    private InsertEventStep m_IesFinish = InsertEventStep.None;

    /// <summary>
    /// Player ids that fire a preemptive attack at battle start. A value is true while that attack
    /// is still waiting to be played, and when all values are false BattleStart2 is sent.
    /// </summary>
    private Dictionary<string, bool> m_PreemptList = new Dictionary<string, bool>();

    private QuizBase.JUDGE m_LastJudge = QuizBase.JUDGE.NOT_INPUT;

    /// <summary>
    /// Enemy attack, defense, maximum HP and attributes, passed with every request to
    /// BattleMultiControl. It is filled only after LoadEnemy.
    /// </summary>
    private BattleMultiControl.EnemyData m_EnemyData;

    /// <summary>
    /// Correct counts per view index taken from the unison quiz scene before it is unloaded.
    /// CoPlayMVP reads them.
    /// </summary>
    private int[] m_unisonQuizCorrectCount;
    #endregion フィールド

    #region Unity standard
    protected virtual void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Runs as a coroutine so that it can wait for the scene to finish initialising before
    /// base.Start. In single-player mode it stops after base.Start, and all the multiplayer work
    /// below is skipped.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitWhile(() =>
        {
            return !scene.isInitEnd;
        });

        base.Start();
        if (!multiMode)
        {
            yield break;
        }
        // LoadBattle must complete before CoBattleMain, because the main loop relies on the shared
        // variables and on m_EnemyData that it sets.
        m_BattleMultiControl = new BattleMultiControl(m_WsGameControl, scene.party);
        // バトルデータのロード
        yield return this.LoadBattle();

        // Stdバトル用初期化
        StartCoroutine(CoBattleMain());
    }
    #endregion Unity standard

    #region protedted method
    /// <summary>
    /// Writes the starting value of every shared battle variable and sends it with the Load sync,
    /// waiting until all members reach it. This gives each client the same starting global work. It
    /// then loads the enemy locally and caches its stats.
    /// </summary>
    protected IEnumerator LoadBattle()
    {
        m_bEnemyAngry = false;
        m_bBossDie = false;

        m_Step = "LoadBattleSync";
        if (m_WsGameControl != null)
        {
            QmaHashtable var = new QmaHashtable();
            // Enemy HP at which anger triggers, as a percentage of maximum HP. For example, Hp
            // 5000 with angry_hp 40 gives 5000 * 40 / 100 = 2000.
            uint angryHp = currentMonster.Hp * currentMonsterDetail.angry_hp / 100;
            // Only presence matters: any positive guts charge count is sent as 1, and none as 0.
            uint gutsCount = (scene.chargeSkillList.GetChargeCount(SkillKeys.KEY_GUTS) > 0) ? (uint)1 : (uint)0;
            BattleMultiControl.SetVariable(var, new BattleMultiControl.NameValue[] {
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.SequenceCount, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyHp, currentMonster.Hp),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyHpMax, currentMonster.Hp),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyCounterInit, currentMonster.AtkCounter),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyCounter, currentMonster.FirstCounter),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyCounterPrev, currentMonster.AtkCounter),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyEmblemBefore, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyEmblemAfter, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyCounterAtk, currentMonsterDetail.counter_flag),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyAngryHp, angryHp),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyAngry, false),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyAttackFlag, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.JudgeCorrect, false),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EnemyDef, currentMonster.Def),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcAtk, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcAtkFinal, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcSkillAtkFix, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcSkillAtkPer, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.CriticalRatio, 1000),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EmblemBonus, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcSkillDmgFix, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PcSkillDmgPer, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.EarlyAnswerBonus, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.GiveDamage, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PtBlockRatio, 1f),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.TakeDamage, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.TakeDamageCounter, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.TakeDamageMin, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PtReflectRatio, 0f),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.TakeDmgReflect, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.TakeDmgCounterReflect, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PtRecoverHp, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.MemberSpGaugeAdd1, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.MemberSpGaugeAdd2, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.MemberSpGaugeAdd3, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.MemberSpGaugeAdd4, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddDamage1, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddDamage2, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddDamage3, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddDamage4, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddCounterDamage1, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddCounterDamage2, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddCounterDamage3, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.PartySpGaugeAddCounterDamage4, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.GutsCount, gutsCount),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.SkillFlag, 0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.SpSkillDamageBlockEffectAct, 1.0),
                new BattleMultiControl.NameValue(QmaWsVarName.RoomEvent.SpSkillDamageReflectionEffectAct, 0.0),
            });

            // Blocks until every member has sent the Load sync, so that no client starts the
            // battle before the shared variables exist.
            yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.Load, var);
        }

        m_Step = "LoadEnemy";
        yield return m_BattleStdCommon.LoadEnemy();

        // Built after LoadEnemy because it reads the loaded monster and the enemy HP bar maximum
        // that loading sets.
        m_EnemyData = new BattleMultiControl.EnemyData();
        m_EnemyData.atk = m_BattleStdCommon.currentMonster.monsterData.monster.Atk;
        m_EnemyData.def = m_BattleStdCommon.currentMonster.monsterData.monster.Def;
        m_EnemyData.hpMax = scene.enemyStatus.maxHp;
        m_EnemyData.attrList = m_BattleStdCommon.currentMonster.monsterData.monster.Attribute;

        m_Step = string.Empty;
    }

    /// <summary>
    /// Summons the enemy from fragments, works out the boss line step, runs one of the two battle
    /// modes to completion and then leaves the battle with Exit.
    /// </summary>
    protected IEnumerator CoBattleMain()
    {
        yield return new WaitForEndOfFrame();

        // バトル開始時、ルーム番号に応じたかけらフラグを立てていく
        List<uint> fragmentsIds = new List<uint>();
        // In room 5 every fragment id of the party is summoned and the boss summon message is
        // logged. In any other room only the fragment at roomId - 1 is used, and the member at
        // that origin index is named in the log. For example, roomId 2 uses fragment index 1 and
        // member origin 1.
        if (scene.roomId == 5)
        {
            fragmentsIds = new List<uint>(scene.multiFragmentsId);
            AddBattleLogLabel("BATTLE_STD_FRAGMENTS_SUMMON_BOSS");
        }
        else
        {
            fragmentsIds.Add(scene.multiFragmentsId[scene.roomId - 1]);
            AddBattleLogLabelFormat("BATTLE_STD_FRAGMENTS_SUMMON_ZAKO", new object[] { scene.GetPlayerNameFromOrg(scene.roomId - 1) });
        }

        yield return m_BattleStdCommon.CoEntryEnemy(fragmentsIds);

        m_BossSerifStep = this.CalcBossSerifStep(scene.enemyStatus.currentHp);

        // The last room plays a single shared unison quiz instead of the queued quiz battle.
        if (scene.isLastRoom)
        {
            // ユニゾンバトル
            yield return CoUnisonQuizBattleMain();
        }
        else
        {
            // クイズバトル
            yield return CoQuizBattleMainMulti();
        }

        Exit();
    }

    private IEnumerator CoBattleMultiController()
    {
        yield return null;
    }

    #region 予習ニス用
    /// <summary>
    /// Returns true when some other member's last Collect or Preempt began playing at or before the
    /// local player's, and less than 2000 ms earlier. For example, if the local time is 10.5 s and
    /// another member's is 9.0 s, the span is 1500 ms and the result is true. With 8.0 s the span
    /// is 2500 ms and the result is false. A member whose time is later than the local one is
    /// skipped.
    /// </summary>
    private bool CheckNice()
    {
        DateTime myTime = m_ActiveList[m_WsGameControl.channel.memberList.myId].last_atk_timestamp;
        for (int i = 0; i < m_WsGameControl.party.GetMemberCount(); ++i)
        {
            if (m_WsGameControl.party.IsMyselfViewIndex(i))
            {
                continue;
            }
            BattleMemberStatus status = m_WsGameControl.party.GetStatusFromView(i);
            DateTime otherTime = m_ActiveList[status.idPlayer].last_atk_timestamp;
            if (otherTime > myTime)
            {
                continue;
            }
            TimeSpan span = myTime - otherTime;
            if (span.TotalMilliseconds < 2000)
            {
                return true;
            }
        }
        return false;
    }
    #endregion
    #endregion

    #region private method
    #region イベント
    /// <summary>
    /// Shows the finish banner for about 4.5 seconds. The prefab is instantiated under the info
    /// layer, slid in, held for 3 s, slid out over 1.5 s and then destroyed.
    /// </summary>
    private IEnumerator CoFinishEffect(int idxOriginFinisher)
    {
        GameObject objPrefab = AbUtil.CreateResourceDefault<GameObject>("SceneData/GamePlay/Multi/prefab/Multi_enemyCrushing.prefab");
        GameObject obj = GameObject.Instantiate(objPrefab, scene.transInfo) as GameObject;
        Animator anim = obj.GetComponent<Animator>();
        Text text = obj.GetComponentInChildren<Text>(true);
        // The value 4 is what CoMultiExecPlayer stores when a wrong answer brought the enemy to
        // zero HP, and it selects the self-destruct message. Any other value is an origin index,
        // converted to a view index to look up the player's name.
        if (idxOriginFinisher == 4)
        {
            text.text = Master.StringAccessor.Get("BATTLE_MULTI_FINISH_ENEMY_SELF_DESTROY");
        }
        else
        {
            text.text = Master.StringAccessor.GetFormat("BATTLE_MULTI_FINISH", new object[] { scene.GetPlayerName(scene.party.ConvertIndexOriginToView(idxOriginFinisher)) });
        }
        anim.SetTrigger("in");
        yield return new WaitForSeconds(3.0f);
        anim.SetTrigger("out");
        yield return new WaitForSeconds(1.5f);
        GameObject.Destroy(obj);
    }

    /// <summary>
    /// Plays one Collect, Wrong or Preempt action dequeued by PlayRecvData, while the owning player
    /// is in the Action state. The player id is resolved to a view index and then to an origin
    /// index. The action is shown as an attack, a heal or a wrong-answer pose, the enemy emblem and
    /// the player state are updated, and the preempt bookkeeping is advanced.
    /// </summary>
    private IEnumerator CoMultiExecPlayer(BattleMultiControl.ActionDataCommon atkData)
    {
        int idxView = m_WsGameControl.party.GetViewIndexFromPlayerId(atkData.id);
        bool isMyselfIndex = m_WsGameControl.party.IsMyselfViewIndex(idxView);
        int idxOrigin = scene.party.ConvertIndexViewToOrigin(idxView);
        BattleMultiControl.ActionDataQuiz actionData = new BattleMultiControl.ActionDataQuiz(atkData);
        // The first action whose snapshot shows the enemy at zero HP chooses the finisher. The
        // banner runs as a separate coroutine so the attack animation continues alongside it.
        if ((atkData.gw.enemy_hp == 0) && (m_IdxOriginFinisher < 0))
        {
            // リリース正解者の取得
            if (atkData.type == BattleMultiControl.ActionType.Wrong)
            {
                m_IdxOriginFinisher = 4;
            }
            else
            {
                m_IdxOriginFinisher = idxOrigin;
            }
            StartCoroutine(CoFinishEffect(m_IdxOriginFinisher));
        }
        if (atkData.type == BattleMultiControl.ActionType.Preempt)
        {
            string name = this.scene.GetPlayerName(scene.party.ConvertIndexOriginToView(idxOrigin));
            AddBattleLogLabelFormat("BATTLE_STD_SKILL_PREEMPT", new object[] { name });
        }
        // Anything other than a preempt ticks the enemy attack timer, as long as the enemy is
        // alive or this action triggered a normal attack (bit 0 of atk_flag). Of the types
        // dispatched here, only Wrong also plays the enemy turn sound.
        if(atkData.type != BattleMultiControl.ActionType.Preempt)
        {
            if (atkData.gw.enemy_hp > 0 || (atkData.gw.atk_flag & 1) != 0)
            {
                if (atkData.type != BattleMultiControl.ActionType.Collect
                    && atkData.type != BattleMultiControl.ActionType.Preempt)
                {
                    SoundPlayer.PlaySe("SD_TEKI_TURN");
                }

                if (scene.enemyAttackTimer.Decrement())
                {
                }
            }
        }
        // A heal triggered by this answer is shown to every client. The heal cut-in appears only
        // when the first heal skill belongs to the local player, and the amount restored is the
        // server's pt_recover_hp, not a local figure.
        if (actionData.paramUp.heal_fix > 0 || actionData.paramUp.heal_per > 0)
        {
            ActivationSkillList skillListHeal = actionData.skill.FilterPassEffectType(QmaEnums.SkillEffectType.Heal);
            if (skillListHeal.allList.Count > 0 && m_WsGameControl.party.IsMyselfOriginIndex(skillListHeal.allList[0].idxOriginMember))
            {
                yield return scene.playEffect.CoFragmentsCutin(skillListHeal, -1);
            }
            uint recover = actionData.common.gw.pt_recover_hp;
            scene.playEffect.PartyHealEffect();
            scene.playerStatus.RecoverHp(recover);
            yield return stage.CoRecoveryFlyText(recover, (uint)actionData.paramUp.heal_per);
        }
        // Correct answers and preempts play a full attack run. For the local player the camera
        // turns to the enemy, CheckNice is evaluated, and the skill list is passed so that
        // pre-attack cut-ins show. Other players pass null, so no cut-in is shown for them.
        if (atkData.type == BattleMultiControl.ActionType.Collect
            || atkData.type == BattleMultiControl.ActionType.Preempt)
        {
            var dataCorrect = new BattleMultiControl.ActionDataCorrect(atkData);
            bool bNice = false;
            if (isMyselfIndex)
            {
                this.stage.stageCamera.SetCameraModeNormalEnemy();
                bNice = this.CheckNice();
            }
            yield return CoAttackPlayer(idxOrigin, dataCorrect, null, isMyselfIndex ? dataCorrect.quiz.skill : null, dataCorrect.quiz.paramUp);
            m_BattleStdCommon.UpdateEnemyEmblem();
        }
        else
        {
            // The local player's own wrong-answer pose comes from OnQuizAnswerResult, so only
            // other members get the 1.5 s wrong pose here.
            if (!isMyselfIndex)
            {
                BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(idxView);
                unit.QuizAnswerWrong();
                yield return new WaitForSeconds(1.5f);
                unit.AnimNeutral();
            }
        }
        if (atkData.gw.enemy_emblem_before != atkData.gw.enemy_emblem_after)
        {
            scene.SetEnemyAtribute(atkData.gw.enemy_emblem_after);
        }
        // Returning to Idle lets the main loop start this member's next quiz and lets PlayRecvData
        // play the member's next queued action.
        m_ActiveList[atkData.id].state = PlayerStatus.State.Idle;

        // 先制攻撃だったら、待っているリストから外す
        if(atkData.type == BattleMultiControl.ActionType.Preempt && m_PreemptList.ContainsKey(atkData.id))
        {
            m_PreemptList[atkData.id] = false;

            bool bAllDone = true;
            foreach(var pair in m_PreemptList)
            {
                if(pair.Value)
                {
                    bAllDone = false;
                }
            }

            // みんな待機したら開始
            if(bAllDone)
            {
                m_WsGameControl.SendSync(QmaWsSyncName.GamePlayBattle.BattleStart2, null);
                m_IesStart = InsertEventStep.WaitSync;
            }
        }
        yield return null;
    }


    /// <summary>
    /// Adds to skill every skill of member idxMyself whose trigger matches this answer. On a
    /// correct answer these are the Correct and genre skills, attribute-hit skills (only when the
    /// member's emblem bonus against the current enemy emblem is nonzero), enemy-type skills (2 for
    /// a boss, 1 otherwise), PreAttack skills and low-HP skills. Wrong-only skills are added on a
    /// wrong answer. CorrectWrong skills and the party's Guard skills are added in both cases.
    /// </summary>
    private void CalcActivateSkills(ActivationSkillList skill, BattleBase.QuizResult quizResult, int idxMyself)
    {
        BattleMemberStatus battleMemberStatus = scene.party.GetStatusFromOrigin(idxMyself);
        if (quizResult.judge == QuizBase.JUDGE.CORRECT)
        {
            BattleSkill.MakeActiveSkillListMember(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.Correct);
            BattleSkill.MakeActiveSkillListMemberConditionEqual(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.CorrectGenre, (int)quizResult.genre);
            QmaEnums.Emblem enemyEmblem = m_BattleStdCommon.GetEnemyEmblem();
            if (battleMemberStatus.CalcEmblemBonus().GetBonus(enemyEmblem) != 0)
            {
                BattleSkill.MakeActiveSkillListMemberConditionEqual(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.AttributeHit, (int)enemyEmblem);
            }
            BattleSkill.MakeActiveSkillListMemberConditionEqual(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.CorrectEnemy, isBoss ? 2 : 1);
            BattleSkill.MakeActiveSkillListMember(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.PreAttack);
            // Party HP as an integer percentage that the skill condition must not fall below. For
            // example, 300 of 1200 HP gives 100 * 300 / 1200 = 25, which activates skills whose
            // threshold is 25 or more.
            int playerHp = (int)(100u * scene.playerStatus.currentHp / scene.playerStatus.maxHp);
            BattleSkill.MakeActiveSkillListMemberConditionLessEqual(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.CorrectHpLess, playerHp);
        }
        else
        {
            BattleSkill.MakeActiveSkillListMember(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.Wrong);
        }

        BattleSkill.MakeActiveSkillListMember(skill, idxMyself, battleMemberStatus, QmaEnums.SkillConditionType.CorrectWrong);
        BattleSkill.MakeActiveSkillListParty(skill, scene.party.GetArrayFromOrigin(), QmaEnums.SkillConditionType.Guard);
    }

    /// <summary>
    /// Runs the local player's quiz and records its judgement. If a special skill was fired during
    /// the quiz, the skill button is reset and the fire request is still sent through CoSend. An
    /// aborted quiz returns the player to Idle and sends nothing.
    /// </summary>
    private IEnumerator CoExecQuiz(string idPlayer)
    {
        this.stage.stageCamera.SetCameraModeQuiz();
        CoroutineOutParameter<BattleBase.QuizResult> quizResult = new CoroutineOutParameter<BattleBase.QuizResult>();
        yield return CoExecNormalQuiz(quizResult);
        this.m_LastJudge = quizResult.output.judge;
        if (quizResult.output.idxSkillFire >= 0)
        {
            scene.skillGauge.CancelSkillFire();
            scene.skillGauge.SetEnableSkillButton(false);
        }
        else if (quizResult.output.bAbort)
        {
            m_ActiveList[idPlayer].state = PlayerStatus.State.Idle;
            this.stage.stageCamera.SetCameraMode(GamePlayCamera.CameraMode.Emey);
            yield break;
        }

        yield return CoSend(idPlayer, quizResult.output, this.earlyAnswerBonus);
    }

    /// <summary>
    /// Queues the start-of-battle attack for one member with that member's attack stat. The state
    /// becomes QuizEnd because PlayRecvData waits until a member is Idle or QuizEnd before playing
    /// its action.
    /// </summary>
    private void SendPreempt(string idPlayer)
    {
        int playerIdxOrigin = this.scene.party.GetOriginIndexFromPlayerId(idPlayer);
        BattleMemberStatus battleMemberStatus = this.scene.party.GetStatusFromOrigin(playerIdxOrigin);
        uint atk = battleMemberStatus.atk;
        m_BattleMultiControl.PreemptAttack(playerIdxOrigin, atk, m_EnemyData);
        m_ActiveList[idPlayer].state = PlayerStatus.State.QuizEnd;
    }

    /// <summary>
    /// Turns one quiz result into a request to BattleMultiControl, which makes the request's
    /// outcome come back as a queued action. A result with idxSkillFire set sends a special skill.
    /// Otherwise the answer is sent as correct or wrong, and for the local player the active
    /// skills, charge skills, buff icons and cut-ins are settled first. The player ends in QuizEnd
    /// in either case.
    /// </summary>
    private IEnumerator CoSend(string idPlayer, BattleBase.QuizResult quizResult, float _earlyAnswerBonus)
    {
        // 必殺技発動中
        if (quizResult.idxSkillFire >= 0)
        {
            var info = new BattleStdCommon.SpecialSkillEffectInfo();
            m_BattleStdCommon.CalcSpeciallSkillEffect(scene.party.GetStatusFromOrigin(quizResult.idxSkillFire), ref info);
            m_BattleMultiControl.SpecialSkill(quizResult.idxSkillFire, info, m_BattleStdCommon.CalcPartyDef(), scene.playerStatus.maxHp, new MemberParamUpData(), m_EnemyData);
        }
        // クイズ回答
        else
        {
            int idxPlayerOrigin = m_WsGameControl.party.GetOriginIndexFromPlayerId(idPlayer);
            bool isMyself = m_WsGameControl.party.IsMyselfOriginIndex(idxPlayerOrigin);
            ActivationSkillList skill = new ActivationSkillList();
            MemberParamUpData paramUpData = new MemberParamUpData();

            // Skill lists and parameter bonuses are worked out only for the local player. For
            // anyone else the empty list and default MemberParamUpData are sent.
            if (isMyself)
            {
                this.CalcActivateSkills(skill, quizResult, idxPlayerOrigin);
                BattleSkill.SetUnuseDuplicationSkill(skill);
                BattleSkill.SetNoActivateSkill(skill, scene.chargeSkillList);

                {
                    CHARGE_SKILL_UPDATE_STATE skillStatus = CHARGE_SKILL_UPDATE_STATE.None;
                    // A correct answer adds charge-type skills and reports Charge if the list
                    // changed. A wrong answer spends one charge-saver count, with its cut-in, when
                    // one is left, and otherwise removes the skills and buff icons that a wrong
                    // answer clears.
                    if (quizResult.judge == QuizBase.JUDGE.CORRECT)
                    {
                        if (BattleSkill.UpdateChaegeSkillList(scene.chargeSkillList, skill))
                        {
                            skillStatus = CHARGE_SKILL_UPDATE_STATE.Charge;
                        }
                        else
                        {
                            skillStatus = CHARGE_SKILL_UPDATE_STATE.None;
                        }
                    }
                    else
                    {
                        if (scene.chargeSkillList.GetChargeCount(SkillKeys.KEY_CHARGE_SAVER) > 0)
                        {
                            scene.chargeSkillList.DecrementChargeCount(SkillKeys.KEY_CHARGE_SAVER);
                            ActivationSkillList skillListChargeSaver = skill.FilterPassEffectType(QmaEnums.SkillEffectType.ChargeSaver);
                            yield return scene.playEffect.CoFragmentsCutin(skillListChargeSaver, idxPlayerOrigin);
                            skillStatus = CHARGE_SKILL_UPDATE_STATE.None;
                        }
                        else
                        {
                            scene.chargeSkillList.RemoveWrongClear();
                            skillStatus = CHARGE_SKILL_UPDATE_STATE.Remove;
                            scene.buffIconManager.RemoveWrongClear();
                        }
                    }
                    // The parameter bonuses are built only after the charge list is final, so they
                    // include charges gained or kept by this answer together with the early-answer
                    // bonus.
                    BattleSkill.MakeMemberParamUpData(paramUpData, null, skill, scene.chargeSkillList, _earlyAnswerBonus);

                    if (skillStatus == CHARGE_SKILL_UPDATE_STATE.Charge)
                    {
                        stage.EmitStatusUpEffect();
                    }
                }

                scene.buffIconManager.UpdateBuffIcon(skill, scene.chargeSkillList);
                // The charge-saver icon is removed once the last count has been used.
                if (scene.chargeSkillList.GetChargeCount(SkillKeys.KEY_CHARGE_SAVER) == 0)
                {
                    scene.buffIconManager.RemoveChargeSaver();
                }

                // 発動スキルのヒロイン演出を表示
                QmaEnums.SkillConditionType[] conditions = {
                        QmaEnums.SkillConditionType.Correct,
                        QmaEnums.SkillConditionType.CorrectEnemy,
                        QmaEnums.SkillConditionType.CorrectHpLess,
                        QmaEnums.SkillConditionType.CorrectGenre,
                        QmaEnums.SkillConditionType.CorrectWrong,
                        QmaEnums.SkillConditionType.Wrong,
                    };

                // Cut-ins are shown for the answer-triggered skills, except heal, guts, charge
                // saver and counter cancel, which get their own cut-ins where they take effect.
                ActivationSkillList skillListCorrectWrong = skill.FilterPassConditions(conditions);
                QmaEnums.SkillEffectType[] effects = {
                    QmaEnums.SkillEffectType.Heal,
                    QmaEnums.SkillEffectType.Guts,
                    QmaEnums.SkillEffectType.ChargeSaver,
                    QmaEnums.SkillEffectType.CancelCounter,
                };
                skillListCorrectWrong = skillListCorrectWrong.FilterNotPassEffectTypes(effects);
                yield return scene.playEffect.CoFragmentsCutin(skillListCorrectWrong, -1);
            }
            if (quizResult.judge == QuizBase.JUDGE.CORRECT)
            {
                BattleMemberStatus battleMemberStatus = scene.party.GetStatusFromOrigin(idxPlayerOrigin);
                uint atk = battleMemberStatus.atk;
                bool bCritical = m_BattleStdCommon.CalcCritical(idxPlayerOrigin, skill, paramUpData);
                // The critical scale is stored per mille. For example, 1500 becomes 1.5, and it is
                // forced to 1 when the hit is not critical.
                float criticalScale = m_BattleStdCommon.CalcCriticalScale(idxPlayerOrigin) / 1000.0f;
                uint partyDef = m_BattleStdCommon.CalcPartyDef();
                if (!bCritical)
                {
                    criticalScale = 1f;
                }
                m_BattleMultiControl.AnsweredCorrect(idxPlayerOrigin,
                    atk,
                    bCritical,
                    criticalScale,
                    battleMemberStatus.CalcEmblemBonus(),
                    partyDef,
                    scene.playerStatus.maxHp,
                    paramUpData,
                    skill,
                    m_EnemyData);
            }
            else
            {
                uint partyDef = m_BattleStdCommon.CalcPartyDef();
                m_BattleMultiControl.AnsweredWrong(idxPlayerOrigin,
                    partyDef,
                    scene.playerStatus.maxHp,
                    paramUpData,
                    skill,
                    m_EnemyData);
            }
        }
        m_ActiveList[idPlayer].state = PlayerStatus.State.QuizEnd;
    }

    /// <summary>
    /// Starts a quiz coroutine for each COM slot whose member is Idle. The state is set to Quiz
    /// before the coroutine starts, so the next frame's call does not start a second one for the
    /// same member.
    /// </summary>
    private void ExecuteCom()
    {
        for (int i = 0; i < Const.Party.MemberMax; ++i)
        {
            BattleUnitCom com = scene.GetCom(i);
            if (com == null)
            {
                continue;
            }
            BattleMemberStatus status = scene.party.GetStatusFromOrigin(i);
            if (m_ActiveList[status.idPlayer].state != PlayerStatus.State.Idle)
            {
                continue;
            }
            m_ActiveList[status.idPlayer].state = PlayerStatus.State.Quiz;
            StartCoroutine(CoExecuteCom(com, status));
        }
    }

    /// <summary>
    /// Produces a COM's answer and sends it like a player's. With a full skill gauge the COM does
    /// not answer: the result carries its own origin index in idxSkillFire, so CoSend sends a
    /// special skill. Otherwise the COM answers while the coroutine polls each frame for an abort,
    /// which returns it to Idle without sending.
    /// </summary>
    private IEnumerator CoExecuteCom(BattleUnitCom com, BattleMemberStatus status)
    {
        int idxOrigin = scene.party.GetOriginIndexFromPlayerId(status.idPlayer);
        BattleBase.QuizResult quizResult;

        if (scene.skillGauge.IsSkillGaugeFull(idxOrigin))
        {
            // フルゲージ時は間違った設定で送信する
            quizResult = new BattleBase.QuizResult(false, 100, ";;", QmaEnums.QuizGenre.Nongenre, QuizBase.JUDGE.NOT_INPUT, idxOrigin, 1f, false, false, false, false);
        }
        else
        {
            com.ExecQuizAnswer();
            while (!com.isAnswerFinish)
            {
                yield return new WaitForEndOfFrame();
                if (CheckQuizAbort())
                {
                    m_ActiveList[status.idPlayer].state = PlayerStatus.State.Idle;
                    yield break;
                }
            }
            quizResult = new BattleBase.QuizResult(false, 100, ";;", QmaEnums.QuizGenre.Anime, com.quizJudge, -1 , 1f, false, false, false, false);
        }

        yield return CoSend(status.idPlayer, quizResult, 0f);
    }

    #region CheckQuizAbort
    /// <summary>
    /// Besides the base checks, a quiz is abandoned when the last snapshot shows either side at
    /// zero HP, when a finisher has been chosen, or while the unison event is reserved. This keeps
    /// answers from being sent after the battle has been decided.
    /// </summary>
    protected override bool CheckQuizAbort()
    {
        if (base.CheckQuizAbort())
        {
            return true;
        }
        if (m_ActData.gw.party_hp <= 0U)
        {
            return true;
        }
        if (m_ActData.gw.enemy_hp <= 0U)
        {
            return true;
        }
        if (m_IdxOriginFinisher >= 0)
        {
            return true;
        }
        if (m_IesUnison == InsertEventStep.Reserve)
        {
            return true;
        }
        return false;
    }
    #endregion CheckQuizAbort

    private IEnumerator WaitIdlePlayer()
    {
        yield return new WaitWhile(() =>
        {
            return !this.IsIdleMembers();
        });
    }

    /// <summary>
    /// True only when every party member, remote players included, is Idle.
    /// </summary>
    private bool IsIdleMembers()
    {
        bool bIsIdleMembers = true;
        int memCount = scene.party.GetMemberCount();
        for (int i = 0; i < memCount; ++i)
        {
            string strPlayerId = scene.party.GetStatusFromOrigin(i).idPlayer;
            if (this.m_ActiveList[strPlayerId].state != BattleStdMulti.PlayerStatus.State.Idle)
            {
                bIsIdleMembers = false;
            }
        }

        return bIsIdleMembers;
    }

    /// <summary>
    /// Waits until no member is in the Action state, so that special skills and enemy attacks do
    /// not overlap a player's attack animation.
    /// </summary>
    private IEnumerator WaitForMemberNotActive()
    {
        yield return new WaitWhile(() =>
        {
            bool bNowAction = false;
            for (int i = 0; i < scene.party.GetMemberCount(); ++i)
            {
                if (m_ActiveList[scene.party.GetStatusFromOrigin(i).idPlayer].state == PlayerStatus.State.Action)
                {
                    bNowAction = true;
                }
            }
            return bNowAction;
        });
    }

    /// <summary>
    /// Takes at most one action from the queue per call. If its owner is still answering or still
    /// playing a previous action, the call waits until the owner is Idle or QuizEnd, which also
    /// holds up the main loop. m_ActData is replaced before dispatch so the snapshot matches what
    /// is about to play. Player actions run concurrently, while special skills are awaited. The
    /// final yield hands back the number of actions taken, 0 or 1.
    /// </summary>
    private IEnumerator PlayRecvData()
    {
        int ret = 0;
        if (m_BattleMultiControl.atkQueuCount > 0)
        {
            var actData = m_BattleMultiControl.Dequeue();
            if (this.m_ActiveList[actData.id].state != PlayerStatus.State.Idle
                && this.m_ActiveList[actData.id].state != PlayerStatus.State.QuizEnd)
            {
                yield return new WaitWhile(() =>
                {
                    if (this.m_ActiveList[actData.id].state != PlayerStatus.State.Idle
                        && this.m_ActiveList[actData.id].state != PlayerStatus.State.QuizEnd)
                    {
                        return true;
                    }
                    return false;
                });
            }
            m_ActData = actData;
            switch (actData.type)
            {
                case BattleMultiControl.ActionType.Collect:
                case BattleMultiControl.ActionType.Wrong:
                case BattleMultiControl.ActionType.Preempt:
                    this.m_ActiveList[actData.id].state = BattleStdMulti.PlayerStatus.State.Action;
                    if (actData.type == BattleMultiControl.ActionType.Collect || actData.type == BattleMultiControl.ActionType.Preempt)
                    {
                        // Only attacking actions update the timestamp that CheckNice compares.
                        this.m_ActiveList[actData.id].last_atk_timestamp = DateTime.UtcNow;
                    }
                    StartCoroutine(CoMultiExecPlayer(actData));
                    break;
                case BattleMultiControl.ActionType.SpecialSkill:
                    m_Step = "special skill";
                    yield return CoSpecialSkill(new BattleMultiControl.ActionDataSpecialSkill(actData));
                    m_Step = "special skill end";
                    break;
                default:
                    // Any action type other than the four handled above raises an exception.
                    throw new Exception();
            }
            ++ret;
        }
        yield return ret;
    }

    /// <summary>
    /// True when the local player and every COM slot are Idle. These are the members this client
    /// drives, and remote players are not checked.
    /// </summary>
    private bool CheckIdleMyselfAndCom()
    {
        for (int i = 0; i < Const.Party.MemberMax; ++i)
        {
            if (scene.GetCom(i) != null)
            {
                BattleMemberStatus status = scene.party.GetStatusFromOrigin(i);
                if (m_ActiveList[status.idPlayer].state != PlayerStatus.State.Idle)
                {
                    return false;
                }
            }
        }
        if (m_ActiveList[m_WsGameControl.channel.memberList.myId].state != PlayerStatus.State.Idle)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Advances the inserted events by one step and is called once per loop iteration. The start
    /// event only moves from WaitSync to End when the BattleStart2 sync is complete. The finish
    /// event is reserved when either HP bar reaches zero. Its sync is sent, with a waiting screen,
    /// only once the local participants are idle, and the event moves to Execute when all members
    /// have synced.
    /// </summary>
    private void CheckInsertEvent()
    {
        switch (m_IesStart)
        {
            case InsertEventStep.None:
                break;
            case InsertEventStep.Reserve:
                break;
            case InsertEventStep.WaitSync:
                if (m_WsGameControl.IsSyncFinish(QmaWsSyncName.GamePlayBattle.BattleStart2, true))
                {
                    m_IesStart = InsertEventStep.End;
                }
                break;
            case InsertEventStep.Execute:
                break;
            case InsertEventStep.End:
                break;
        }
        switch (m_IesFinish)
        {
            case InsertEventStep.None:
                if (CalcQuizBattleResult() != BattleTypes.QuizBattleResult.Yet)
                {
                    m_IesFinish = InsertEventStep.Reserve;
                }
                break;
            case InsertEventStep.Reserve:
                if (CheckIdleMyselfAndCom())
                {
                    m_WsGameControl.SendSync(QmaWsSyncName.GamePlayBattle.BattleFinish, null);
                    SingletonBehaviour<Loading>.Instance.SetText(Master.StringAccessor.Get("LOADING_MESSAGE_WAIT_MEMBER"));
                    SingletonBehaviour<Loading>.Instance.Show("GameFinish", false);
                    m_IesFinish = InsertEventStep.WaitSync;
                }
                break;
            case InsertEventStep.WaitSync:
                if (m_WsGameControl.IsSyncFinish(QmaWsSyncName.GamePlayBattle.BattleFinish, true))
                {
                    SingletonBehaviour<Loading>.Instance.Hide("GameFinish", true);
                    m_IesFinish = InsertEventStep.Execute;
                }
                break;
            case InsertEventStep.Execute:
                break;
            case InsertEventStep.End:
                break;
        }
    }

    /// <summary>
    /// These checks carry Conditional("DEBUG"), so calls to them are compiled only in builds that
    /// define DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckEnemyCounter()
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckEnemyHp()
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckPartyHp()
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckPartySpGauge()
    {
    }
    #endregion イベント

    #region Main
    /// <summary>
    /// Normal multiplayer quiz battle. It builds the state table, seeds m_ActData from the global
    /// work, syncs the start and sends any preemptive attacks. It then loops once per frame over
    /// queue playback, enemy attacks, event steps and quiz starts until the finish event reaches
    /// Execute. It ends with the BattleEnd sync and the win or lose presentation.
    /// </summary>
    private IEnumerator CoQuizBattleMainMulti()
    {
        // Every member starts Idle, with the battle start as the last attack time.
        m_ActiveList = new Dictionary<string, PlayerStatus>();
        int memCount = m_WsGameControl.party.GetMemberCount();
        for (int i = 0; i < memCount; ++i)
        {
            PlayerStatus ps = new PlayerStatus();
            ps.state = PlayerStatus.State.Idle;
            ps.last_atk_timestamp = DateTime.UtcNow;
            m_ActiveList.Add(m_WsGameControl.party.GetStatusFromOrigin(i).idPlayer, ps);
        }
        // m_ActData is seeded with the freshly loaded global work and an empty data dictionary, so
        // the abort checks and the loop conditions have valid values before the first action
        // arrives.
        m_BattleMultiControl.RefreshGlobalWork();
        m_ActData = new BattleMultiControl.ActionDataCommon();
        m_ActData.gw = m_BattleMultiControl.global;
        m_ActData.data = new Dictionary<string, object>();
        // When the enemy is already angry at the start, the flag is set and the anger loop is
        // stopped. Because the flag is set, the main loop does not start the loop again.
        if (m_ActData.gw.angry)
        {
            m_bEnemyAngry = true;
            m_BattleStdCommon.enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);
        }
        // バトル開始同期
        m_Step = "BattleStart";
        yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.BattleStart);

        BattleTypes.QuizBattleResult result = BattleTypes.QuizBattleResult.Yet;
        uint seq_exec = 0;
        // Only the local player and COMs are checked here, so each member's preempt is sent by
        // exactly one client. A member qualifies by having a Start-condition attack skill. If
        // anyone preempts, the start waits in Reserve until CoMultiExecPlayer has played all their
        // attacks. Otherwise the start sync is sent at once.
        m_Step = "Preempt";
        {
            int idxMyself = scene.party.GetMyselfOriginIndex();
            bool preempt = false;
            for(int index = 0; index < Const.Party.MemberMax; ++index)
            {
                bool bSend = false;
                if(index == idxMyself)
                {
                    bSend = true;
                }
                else if(scene.GetCom(index) != null)
                {
                    bSend = true;
                }
                if (bSend == false)
                {
                    continue;
                }
                BattleMemberStatus status = scene.party.GetStatusFromOrigin(index);
                ActivationSkillList skill = new ActivationSkillList();
                BattleSkill.MakeActiveSkillListMember(skill, index, status, QmaEnums.SkillConditionType.Start);
                if(skill.IsExists(QmaEnums.SkillConditionType.Start, QmaEnums.SkillEffectType.Attack))
                {
                    string idPlayer = scene.party.GetStatusFromOrigin(index).idPlayer;
                    m_PreemptList.Add(idPlayer, true);
                    this.SendPreempt(idPlayer);
                    preempt = true;
                }
            }
            if(preempt)
            {
                m_IesStart = InsertEventStep.Reserve;
            }
            else
            {
                m_WsGameControl.SendSync(QmaWsSyncName.GamePlayBattle.BattleStart2, null);
                m_IesStart = InsertEventStep.WaitSync;
            }
        }
        while (true)
        {
            m_Step = "processs queue";
            // The sequence counter is captured before playback. The enemy attacks only when the
            // action just played advanced the counter and set an attack flag, so one server turn
            // produces one attack.
            seq_exec = m_ActData.gw.seq_counter;
            yield return PlayRecvData();
            if (!m_bEnemyAngry && m_ActData.gw.angry)
            {
                m_BattleStdCommon.enemy.PlayEffectLoop(EnemyBody.LoopEffect.Anger);
                m_bEnemyAngry = true;
            }
            if (m_ActData.gw.seq_counter > seq_exec && m_ActData.gw.atk_flag != 0)
            {
                // 敵攻撃
                m_Step = "enemy attack";

                yield return CoEnemyAttack();
                m_Step = "enemy attack end";
            }
            CheckInsertEvent();
            bool bEventReserved = false;
            // While the finish event is Reserve, WaitSync or Execute, no new quiz is started.
            if (m_IesFinish != InsertEventStep.None && m_IesFinish != InsertEventStep.End)
            {
                bEventReserved = true;
            }
            // New quizzes start only while both sides are alive, no finish is pending and the
            // start sync has completed. The local player is started only from Idle, and ExecuteCom
            // applies the same rule to each COM.
            if (m_ActData.gw.enemy_hp > 0
                && m_ActData.gw.party_hp > 0
                && bEventReserved == false
                && m_IesStart == InsertEventStep.End
                )
            {
                if (m_ActiveList[m_WsGameControl.channel.memberList.myId].state == PlayerStatus.State.Idle)
                {
                    m_ActiveList[m_WsGameControl.channel.memberList.myId].state = PlayerStatus.State.Quiz;
                    StartCoroutine(CoExecQuiz(m_WsGameControl.channel.memberList.myId));
                }
                ExecuteCom();
            }
            // The loop ends only after every member is Idle, so no attack animation is cut off.
            if (m_IesFinish == InsertEventStep.Execute)
            {
                m_Step = "battle finish";
                yield return WaitIdlePlayer();
                SingletonBehaviour<Loading>.Instance.Hide("GameFinish", true);
                m_Step = "battle finish end";
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.BattleEnd);
        // The outcome is read from the scene HP bars, which CoEnemyAttack keeps equal to the
        // global work.
        result = CalcQuizBattleResult();
        if (result == BattleTypes.QuizBattleResult.Win)
        {
            AddBattleLogLabelFormat("BATTLE_STD_ENEMY_DESTROY", new object[] { enemyName });
            // The enemy destruction waits until any special skill animation has finished.
            yield return new WaitWhile(() =>
            {
                bool isPlaySp = true;
                return m_BattleStdCommon.isPlaySpSkill == isPlaySp;
            });
            yield return new WaitForSeconds(0.2f);
            m_BattleStdCommon.enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);
            int endCnt = 0;
            m_BattleStdCommon.enemy.Play(scene.isLastRoom ? EnemyBody.Anime.DestroyMulti : EnemyBody.Anime.Destroy);
            yield return new WaitForSeconds(0.3f);
            this.stage.stageCamera.SetCameraModeQuiz();
            // Room 5 plays four reward effects and other rooms play one. Each callback increments
            // endCnt, and the wait ends when all of them have finished.
            int emitCnt = scene.roomId == 5 ? 4 : 1;
            for (int i = 0; i < emitCnt; ++i)
            {
                StartCoroutine(GameEffectManager.PlayTrainingPointEffect(scene.rewardItemManager.attach, m_BattleStdCommon.enemy.GetDestroyEffectPosition(), stage.objPlayerIdlePositions, () =>
                {
                    endCnt++;
                }));
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitWhile(() => { return endCnt < emitCnt; });
            yield return new WaitForSeconds(0.7f);
            this.stage.stageCamera.SetCameraModeNormalPlayer();
            yield return this.stage.stageCamera.WaitForCameraLatch();
            BattleBase.num_item = BattleStdCommon.s_RewardTresure;
            BattleBase.battleResult = BattleBase.BattleResult.Clear;
        }
        else if (result == BattleTypes.QuizBattleResult.Lose)
        {
            yield return m_BattleStdCommon.CoLose();
            BattleBase.battleResult = BattleBase.BattleResult.Failed;
        }

        // The skill button is disabled whatever the outcome, including when the result is still
        // Yet.
        scene.skillGauge.CancelSkillFire();
        scene.skillGauge.SetEnableSkillButton(false);

        yield return null;
    }
    /// <summary>
    /// Last-room battle, decided by one shared unison quiz. After the unison event is marked End
    /// and the BattleEnd sync completes, the global work is refreshed and the result is recomputed
    /// from the enemy HP bar. A correct unison answer has already applied damage equal to the
    /// enemy's maximum HP, so that answer reads as a Win. The MVP presentation runs after either
    /// outcome.
    /// </summary>
    private IEnumerator CoUnisonQuizBattleMain()
    {
        // バトル開始同期
        yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.BattleStart);

        BattleTypes.QuizBattleResult result = BattleTypes.QuizBattleResult.Yet;

        yield return GameEffectManager.PlayPreUnisonClearBonus(scene.canvas.transform);

        CoroutineOutParameter<BattleTypes.QuizBattleResult> unisonResult = new CoroutineOutParameter<BattleTypes.QuizBattleResult>();
        yield return CoUnisonBattle(unisonResult);

        result = unisonResult.output;

        if (result == BattleTypes.QuizBattleResult.Win)
        {
            m_bBossDie = true;
        }
        m_IesUnison = InsertEventStep.End;
        yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.BattleEnd);

        m_BattleMultiControl.RefreshGlobalWork();

        yield return new WaitWhile(() =>
        {
            bool isPlaySp = true;
            return m_BattleStdCommon.isPlaySpSkill == isPlaySp;
        });
        m_BattleStdCommon.enemy.StopEffectLoop(EnemyBody.LoopEffect.Anger);

        result = CalcQuizBattleResult();
        if (result == BattleTypes.QuizBattleResult.Win)
        { // ユニゾン勝利
            AddBattleLogLabelFormat("BATTLE_STD_ENEMY_DESTROY", new object[] { enemyName });
            int endCnt = 0;
            m_BattleStdCommon.enemy.Play(EnemyBody.Anime.DestroyMulti);
            yield return new WaitForSeconds(0.9f);
            this.stage.stageCamera.SetCameraModeQuiz();
            // The reward effects fly to the hip attach points of view slots 0 to 3, so this path
            // expects four player units on stage.
            int emitCnt = scene.roomId == 5 ? 4 : 1;
            for (int i = 0; i < emitCnt; ++i)
            {
                StartCoroutine(GameEffectManager.PlayTrainingPointEffect(
                    scene.rewardItemManager.attach,
                    m_BattleStdCommon.enemy.GetDestroyEffectPosition(),
                    new Transform[] {
                        stage.GetBattlePlayerFromViewIndex(0).GetAttachPoint("Hip"),
                        stage.GetBattlePlayerFromViewIndex(1).GetAttachPoint("Hip"),
                        stage.GetBattlePlayerFromViewIndex(2).GetAttachPoint("Hip"),
                        stage.GetBattlePlayerFromViewIndex(3).GetAttachPoint("Hip")
                    },
                    () =>
                    {
                        endCnt++;
                    }));
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitWhile(() => { return endCnt < emitCnt; });
            this.stage.stageCamera.SetCameraModeNormalPlayer();
            yield return new WaitForSeconds(0.5f);
            AddBattleLogLabel("BATTLE_STD_FRAGMENTS_SUCCESS_DOUBLE_UP");
            yield return m_BattleStdCommon.CoWin();
            BattleBase.num_item = BattleStdCommon.s_RewardTresure;
            BattleBase.battleResult = BattleBase.BattleResult.Clear;
        }
        else
        { // ユニゾン敗北
            this.stage.stageCamera.SetCameraModeNormalEnemy();
            yield return this.stage.stageCamera.WaitForCameraLatch();
            m_BattleStdCommon.enemy.Play(EnemyBody.Anime.Escape);
            yield return new WaitForSeconds(1.3f);
            this.stage.stageCamera.SetCameraModeNormalPlayer();
            yield return this.stage.stageCamera.WaitForCameraLatch();

            yield return m_BattleStdCommon.CoLose();
            BattleBase.battleResult = BattleBase.BattleResult.Clear;
        }

        yield return CoPlayMVP();


        yield return new WaitForSeconds(2.5f);
        yield return null;
    }

    /// <summary>
    /// Plays a special skill queued by BattleMultiControl after waiting until no member is in
    /// Action. If its snapshot shows the enemy at zero HP and no finisher is chosen yet, the firer
    /// becomes the finisher. The firer's gauge is cleared and the voice plays on every client. Only
    /// the firer sees the cut-in, while all clients play the skill effects. The firer then returns
    /// to Idle, and only the local player's count of special skills grows.
    /// </summary>
    private IEnumerator CoSpecialSkill(BattleMultiControl.ActionDataSpecialSkill adSpecial)
    {
        yield return WaitForMemberNotActive();

        int idxOriginFire = m_WsGameControl.party.GetOriginIndexFromPlayerId(adSpecial.common.id);
        bool isFireMyself = m_WsGameControl.party.IsMyselfOriginIndex(idxOriginFire);


        if (adSpecial.common.gw.enemy_hp == 0 && m_IdxOriginFinisher < 0)
        {
            // リリース発動者の取得
            m_IdxOriginFinisher = idxOriginFire;
            StartCoroutine(CoFinishEffect(m_IdxOriginFinisher)); 
        }
        scene.skillGauge.ClearSkillGauge(idxOriginFire);

        if (isFireMyself)
        {
            this.stage.stageCamera.SetCameraModeNormalPlayer();
        }
        scene.battleVoice.PlayVoiceFromOrignIndex(idxOriginFire, QmaEnums.BattleVoiceSituationType.SpSkill);
        // 必殺技のデータ
        {
            string sp_name;
            QmaTableTypes.SpSkillEffectDetail[] effectList;
            BattleMemberStatus battleMemberStatus = scene.party.GetStatusFromView(scene.party.ConvertIndexOriginToView(idxOriginFire));
            m_BattleStdCommon.GetSpecialSkillInfo(battleMemberStatus, out sp_name, out effectList);
            if (isFireMyself)
            {
                // 必殺技カットイン
                m_Step = "special skill cutin";
                yield return scene.playEffect.CoHissatuwazaSkillCutin(idxOriginFire, sp_name);
            }
            // 必殺技エフェクト
            m_Step = "special skill effect";
            yield return m_BattleStdCommon.CoSpecialSkillEffect(effectList, sp_name, idxOriginFire, isFireMyself, true);

            m_Step = "special skill exec effect";
            {
                var localVal = adSpecial;
                yield return CoExecSpecialSkillEffect(sp_name, idxOriginFire, localVal.specialSkillEffectInfo);
            }
        }
        m_ActiveList[adSpecial.common.id].state = PlayerStatus.State.Idle;
        if (isFireMyself)
        {
            ++BattleBase.countSpecialSkill;
        }
    }

    /// <summary>
    /// Plays the enemy's turn described by the current snapshot, after waiting until no member is
    /// in Action. Bit 1 of atk_flag is a counter attack and bit 0 a normal attack, and each is
    /// played separately, counter first. For example, atk_flag 3 plays both. The matching bits of
    /// skill_flag say whether guts triggered in that phase. The timer and both HP bars are then
    /// forced to the snapshot's values, so that the locally animated damage cannot drift from the
    /// server's.
    /// </summary>
    private IEnumerator CoEnemyAttack()
    {
        yield return WaitForMemberNotActive();

        #region 被ダメージ演出の再生
        // The data dictionary of an action that triggers an enemy attack must hold "param_up" as
        // MemberParamUpData JSON and "skill" as a serialized skill list.
        MemberParamUpData paramUp = JsonUtility.FromJson<MemberParamUpData>( m_ActData.data["param_up"].ToString() );

        MemberSpParamUpData spParamUp = new MemberSpParamUpData();
        spParamUp.damage_block = m_ActData.gw.sp_skill_block_act;
        spParamUp.damage_reflection = m_ActData.gw.sp_skill_reflect_act;

        ActivationSkillList skill = new ActivationSkillList();
        skill.Deserialize(m_ActData.data["skill"].ToString());

        bool activateGuts = false;
        if( ( m_ActData.gw.skill_flag & ( 1 << 1 ) ) != 0 )
        {
            activateGuts = true;
        }
        if (( m_ActData.gw.atk_flag & (1 << 1)) != 0)
        {
            // A party skill that cancels counters replaces the whole counter phase with its own
            // effect.
            if( paramUp.cancel_counter )
            {
                // カウンター攻撃無効
                yield return m_BattleStdCommon.CoCancelCounter();
            }
            else
            {
                yield return CoEnemyAttackPhase(true,
                    m_ActData.gw.take_damage_counter,
                    m_ActData.gw.take_damage_counter_reflect,
                    m_ActData.gw.sp_gauge_add_counter_damage,
                    paramUp,
                    spParamUp,
                    activateGuts,
                    skill);
            }
        }

        activateGuts = false;
        if( ( m_ActData.gw.skill_flag & ( 1 << 0 ) ) != 0 )
        {
            activateGuts = true;
        }
        if (( m_ActData.gw.atk_flag & (1 << 0)) != 0)
        {
            yield return CoEnemyAttackPhase(false,
                m_ActData.gw.take_damage,
                m_ActData.gw.take_damage_reflect,
                m_ActData.gw.sp_gauge_add_damage,
                paramUp,
                spParamUp,
                activateGuts,
                skill);
        }

        // Every party unit is returned to its neutral pose after both phases have played.
        for (int i = 0; i < Const.Party.MemberMax; ++i)
        {
            BattleUnitPlayer player = scene.stage.GetBattlePlayerFromOriginIndex(i);
            player.AnimNeutral();
        }

        yield return new WaitForSeconds(0.5f);

        #endregion 被ダメージ演出の再生

        // 通常攻撃があった場合、カウンターのリストアを行う。
        if (m_ActData.gw.enemy_hp > 0 && (m_ActData.gw.atk_flag & (1 << 0)) != 0)
        {
            // The enemy attack timer is restored only after a normal attack and while the enemy
            // survives, so counters and killing blows leave it unchanged.
            scene.enemyAttackTimer.Restore();
        }

        if (m_ActData.gw.enemy_counter != scene.enemyAttackTimer.remain)
        {
            scene.enemyAttackTimer.SetForce(m_ActData.gw.enemy_counter);
        }
        if (m_ActData.gw.enemy_hp != scene.enemyStatus.currentHp)
        {
            scene.enemyStatus.SetForce(m_ActData.gw.enemy_hp);
        }
        if (m_ActData.gw.party_hp != scene.playerStatus.currentHp)
        {
            scene.playerStatus.SetForce(m_ActData.gw.party_hp);
        }
    }

    /// <summary>
    /// Runs the unison quiz with the skill button disabled and the enemy animators paused, then
    /// reports Win or Lose through result. On a correct answer the unison cut-in and attack effect
    /// play, the coroutine waits until the effect object is destroyed, and then the enemy takes
    /// damage equal to its maximum HP, which empties its bar.
    /// </summary>
    private IEnumerator CoUnisonBattle(CoroutineOutParameter<BattleTypes.QuizBattleResult> result)
    {
        scene.SetStageMode(GamePlayScene.StageMode.Unison);
        scene.skillGauge.SetEnableSkillButton(false);
        m_BattleStdCommon.enemy.SetAllAnimatorEnable(false);
        yield return ExecUnisonQuiz();
        m_BattleStdCommon.enemy.SetAllAnimatorEnable(true);
        if (QuizBase.jJudge == QuizBase.JUDGE.CORRECT)
        {
            this.stage.stageCamera.SetCameraModeNormalEnemy();
            yield return scene.playEffect.CoUnisonQuizCutin();

            // プレイヤーの攻撃演出
            uint atk = scene.enemyStatus.maxHp;
            GameEffect eff = GameEffect.CreateSingle("Prefab/sp/sp_UnisonAttack", stage.transform, null);
            yield return new WaitWhile(() => { return eff != null; });

            // 敵にダメージ
            AddBattleLogLabelFormat("BATTLE_STD_ATTACK_TO_ENEMY", new object[] { scene.GetPlayerName(0) });
            scene.enemyStatus.BeginDamage();
            scene.enemyStatus.AddDamage((int)atk);
            scene.enemyStatus.EndDamage();
            m_bBossDie = true;
            result.output = BattleTypes.QuizBattleResult.Win;
        }
        else
        {
            result.output = BattleTypes.QuizBattleResult.Lose;
        }
    }
    #endregion Main

    #region イベント
    /// <summary>
    /// The skill button is enabled for every quiz, and only the local player's unit plays the
    /// quiz-start pose.
    /// </summary>
    protected override void OnQuizStart()
    {
        scene.skillGauge.SetEnableSkillButton(true);
        int viewIndex = m_WsGameControl.party.GetMyselfViewIndex();
        BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(viewIndex);
        unit.QuizStart(true);
    }

    protected override void OnQuizEnd()
    {
        base.OnQuizEnd();
    }

    /// <summary>
    /// Plays the correct or wrong pose on the local player's unit. For any judgement other than
    /// CORRECT, including no input, the wrong pose is used.
    /// </summary>
    protected override void OnQuizAnswerResult(QuizBase.JUDGE judge)
    {
        base.OnQuizAnswerResult(judge);

        int viewIndex = m_WsGameControl.party.GetMyselfViewIndex();

        if (judge == QuizBase.JUDGE.CORRECT)
        {
            BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(viewIndex);
            unit.QuizAnswerCorrect();
        }
        else
        {
            BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(viewIndex);
            unit.QuizAnswerWrong();
        }
    }
    #endregion イベント

    #region プレイヤー攻撃
    /// <summary>
    /// Plays one member's attack run: move to the enemy, an optional callback, any pre-attack
    /// cut-ins, the hits, and the return. Damage, critical state, emblem bonus and gauge gains come
    /// from the server's snapshot in actData. Local skills only decide the cut-ins and the
    /// extra-attack flag. The cut-ins appear only when a skill list is passed, which
    /// CoMultiExecPlayer does for the local player alone.
    /// </summary>
    private IEnumerator CoAttackPlayer(int idxOrigin, BattleMultiControl.ActionDataCorrect actData, BattleStd.MOVED_CALLBACK cb, ActivationSkillList skill, MemberParamUpData paramUpData)
    {
        BattleStd.PlayerAttack attack = new BattleStd.PlayerAttack(idxOrigin, m_BattleStdCommon, scene, stage);

        BattleUnitPlayer player = stage.GetBattlePlayerFromOriginIndex(idxOrigin);
        yield return attack.CoMoveToEnemy();

        if (cb != null)
        {
            yield return cb(player);
        }

        uint damage = actData.quiz.common.gw.give_damage;
        uint[] skillGram1 = actData.quiz.common.gw.sp_gauge_add;
        var damageData1 = new BattleSendDamageData(idxOrigin, damage, actData.critical, actData.quiz.common.gw.emblemBonus, paramUpData.def_ignore, skillGram1, player.avatar.typeWeapon);
        ActivationSkillList skillListPreAttack = null;
        if (skill != null)
        {
            skillListPreAttack = skill.FilterPassCondition(QmaEnums.SkillConditionType.PreAttack);
        }
        if (skillListPreAttack != null && skillListPreAttack.allList.Count > 0)
        {
            yield return scene.playEffect.CoFragmentsCutin(skillListPreAttack, idxOrigin);
        }
        yield return attack.CoAttack(idxOrigin, PlayerAttackHitCallback, damageData1, paramUpData, paramUpData.more_attack);
        yield return attack.CoMoveToOrigin();
    }

    /// <summary>
    /// Called on each hit of a player attack. param is the MemberParamUpData given to CoAttack. It
    /// shows the damage text with its bonuses, applies damage_total to the enemy HP bar,
    /// distributes the skill gauge gains and logs the attack. The early-answer bonus is shown as a
    /// whole percentage, for example 0.25 becomes 25.
    /// </summary>
    private void PlayerAttackHitCallback(BattleSendDamageData damageData, bool moreAttack, object param)
    {
        var pdata = (MemberParamUpData)param;
        GameFlyTextPlayer.ElementInfo info = new GameFlyTextPlayer.ElementInfo();
        info.damage = damageData.damage;
        info.critical = damageData.bCritical;
        info.skillBonus = (uint)pdata.dmg_per;
        info.earlyBonus = (uint)(pdata.ealry_answer_bonus * 100);
        info.defPenetration = damageData.bDefIgnore;
        if (damageData.bonus != 0)
        {
            info.weakBonus = (uint)damageData.bonus;
        }
        m_BattleStdCommon.DamageFlyTextToEnemy(info, moreAttack);

        scene.enemyStatus.BeginDamage();
        scene.enemyStatus.AddDamage((int)damageData.damage_total);
        scene.enemyStatus.EndDamage();

        Vector3 pos = this.stage.stageCamera.Stage2UIPosition(m_BattleStdCommon.unitEnemy.body.GetHitEffectTransform().position);
        // Gauge gains for the local member fly from the hit point as skill-gram effects. Gains for
        // other members are added to their gauge directly, and zero gains are skipped.
        for (int i = 0; i < Const.Party.MemberMax; ++i)
        {
            if (m_WsGameControl.party.IsMyselfOriginIndex(i))
            {
                // 自分だったらレンダーテクスチャに描く
                uint gram = damageData.skillGram[i];
                if (gram > 0)
                {
                    scene.skillGramManager.EmitSkillGram(pos, i, gram);
                }
            }
            else
            {
                // 自分じゃなかったら即 UI に足す
                uint gram = damageData.skillGram[i];
                if (gram > 0)
                {
                    scene.skillGauge.AddSkillGauge(i, (int)gram);
                }
            }
        }
        AddBattleLogLabelFormat((damageData.bCritical) ? "BATTLE_STD_ATTACK_CRITICAL_TO_ENEMY" : "BATTLE_STD_ATTACK_TO_ENEMY", new object[] { scene.GetPlayerName(scene.party.ConvertIndexOriginToView(damageData.idxMemberOrigin)) });
    }
    #endregion プレイヤー攻撃

    #region 敵攻撃
    /// <summary>
    /// One enemy attack phase. The camera moves to the quiz view for 0.5 s, the hit plays with
    /// server-computed damage, reflection and gauge gains, and the phase waits for the skill gauge
    /// animation to catch up.
    /// </summary>
    private IEnumerator CoEnemyAttackPhase(bool bCounterAttack, uint atk, uint damage_reflect, uint[] add_sp_gauge, MemberParamUpData paramUpData, MemberSpParamUpData spParamUpData, bool activateGuts, ActivationSkillList skill)
    {
        this.stage.stageCamera.SetCameraModeQuiz();
        yield return new WaitForSeconds(0.5f);
        BattleReceiveDamageData damage = new BattleReceiveDamageData(atk, add_sp_gauge, damage_reflect, activateGuts);
        yield return AttackEnemy(bCounterAttack, damage, paramUpData, spParamUpData, skill);

        yield return this.scene.skillGauge.SyncSkillGaugeAnime();
    }

    /// <summary>
    /// Chooses the battle log line from whether this was a counter attack. The enemy's name fills
    /// in the message.
    /// </summary>
    private void EnemyAttackMessage(bool bCounterAttack, bool bCriticalBlock, uint atk)
    {
        if (bCounterAttack == false)
        {
            AddBattleLogLabelFormat("BATTLE_STD_ATTACK_TO_PLAYER", new object[] { enemyName });
        }
        else
        {
            AddBattleLogLabelFormat("BATTLE_STD_ATTACK_COUNTER_TO_PLAYER", new object[] { enemyName });
        }
    }

    /// <summary>
    /// Plays the enemy attack animation and forwards only "hit" events to the damage callback. If
    /// the animation fired no hit event, the callback is invoked once with nulls so that the damage
    /// is still applied. The phase then waits for the knockback that the callback set up.
    /// </summary>
    private IEnumerator AttackEnemy(bool bCounterAtk, BattleReceiveDamageData damage, MemberParamUpData paramUpData, MemberSpParamUpData spParamUpData, ActivationSkillList skill)
    {
        EnemyAttackCallbackMulti cb = new EnemyAttackCallbackMulti(scene, stage, bCounterAtk, damage, EnemyAttackMessage, paramUpData, spParamUpData, skill);
        yield return m_BattleStdCommon.unitEnemy.CoAttackBehavior((AnimationEvent ae, string[] param) =>
        {
            if (param[0].CompareTo("hit") == 0)
            {
                cb.Callback(ae, param);
            }
        });

        if (!cb.hit)
        {
            cb.Callback(null, null);
        }

        yield return cb.knockbackProc;
    }
    #endregion  敵攻撃

    #region 勝利敗北
    /// <summary>
    /// Party HP is checked first, so if both sides reach zero together the battle is a loss.
    /// </summary>
    private BattleTypes.QuizBattleResult CalcQuizBattleResult()
    {
        if (scene.playerStatus.currentHp == 0)
        {	// PLAYER HPがゼロになったら終了
            return BattleTypes.QuizBattleResult.Lose;
        }
        if (scene.enemyStatus.currentHp == 0)
        {	// ENEMY HPがゼロになったら終了
            return BattleTypes.QuizBattleResult.Win;
        }

        return BattleTypes.QuizBattleResult.Yet;
    }

    /// <summary>
    /// Maps enemy HP to a line step using the truncated percentage. For example, with a maximum of
    /// 5000, 1000 HP gives 20 % (Hp30), 2900 gives 58 % (Hp60) and 3500 gives 70 % (Entry). Zero HP
    /// gives Hp0 only when m_bBossDie is set, and otherwise falls through to Hp30.
    /// </summary>
    private BattleTypes.BossSerifStep CalcBossSerifStep(uint enemy_hp)
    {
        int enemyHpPercent = (int)((float)enemy_hp / (float)scene.enemyStatus.maxHp * 100);
        BattleTypes.BossSerifStep retStep = BattleTypes.BossSerifStep.Entry;
        if (enemyHpPercent == 0 && m_bBossDie)
        {
            retStep = BattleTypes.BossSerifStep.Hp0;
        }
        else if (enemyHpPercent < 30)
        {
            retStep = BattleTypes.BossSerifStep.Hp30;
        }
        else if (enemyHpPercent < 60)
        {
            retStep = BattleTypes.BossSerifStep.Hp60;
        }

        return retStep;
    }

    #endregion 勝利敗北

    #region ユニゾン

    /// <summary>
    /// ユニゾンクイズの難易度を返す。
    /// </summary>
    /// <returns></returns>
    private uint UnisonDifficulty()
    {
        // ユニゾンバトルに入ったらクイズ取得
        QmaEnums.Rarity rarity = Master.FragmentsAccessor.Find(scene.multiFragmentsId[0]).rarity;
        // The difficulty follows the rarity of the first fragment in the party's fragment list.
        return Master.MultiQuizLevelAccessor.Find(rarity).unison_quiz_difficulty;
    }

    /// <summary>
    /// ユニゾン用クイズを実行する。
    /// </summary>
    /// <returns></returns>
    private IEnumerator ExecUnisonQuiz()
    {
        // The host picks the unison quiz and shares its id through a room variable, and the other
        // clients load the same quiz by id. The quiz scene is then loaded with the unison
        // difficulty applied, polled until it ends, recorded in the quiz history and unloaded.
        this.stage.stageCamera.SetCameraModeQuiz();
        XmlNode nodeQuiz = null;
        // 共有変数の初期化
        {
            // The shared quiz id is reset to 0 first, because 0 means "not chosen yet" in the loop
            // below, and a guest would otherwise read an id left from an earlier unison.
            QmaHashtable var = new QmaHashtable();
            QmaHashtable varSet = var.AddHashtable("set");
            varSet.AddHashValue(QmaWsVarName.RoomEvent.UnisonQuizId, 0);
            yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.UnisonQuiz, var);
        }

        // ユニゾンクイズの難易度を取得
        uint unisonDifficuty = this.UnisonDifficulty();

        // ユニゾンクイズ選出
        uint quizId = 0;
        // The loop repeats until a nonzero id is obtained. The host fetches a quiz and publishes
        // its id with the sync. A guest waits on the same sync and reads the id, loading the quiz
        // only when the id is nonzero.
        do
        {
            if (m_WsGameControl.isHost)
            {
                // 親ならクイズを取得してクイズ取る
                CoroutineOutParameter<GamePlayScene.GET_QUIZ_RESULT> outQuiz = new CoroutineOutParameter<GamePlayScene.GET_QUIZ_RESULT>();
                yield return this.scene.CoGetUnisonQuiz(unisonDifficuty, outQuiz);
                nodeQuiz = outQuiz.output.node;
                quizId = uint.Parse(nodeQuiz.SelectSingleNode("quiz_id").InnerText);
                // 共有変数をセット
                {
                    QmaHashtable var = new QmaHashtable();
                    QmaHashtable varSet = var.AddHashtable("set");
                    varSet.AddHashValue(QmaWsVarName.RoomEvent.UnisonQuizId, quizId);
                    yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.UnisonQuiz, var);
                }
            }
            else
            {
                // 子なら親が決めたクイズを取る
                yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlayBattle.UnisonQuiz);
                quizId = m_WsGameControl.variableManager.GetValue<uint>(QmaWsVarName.RoomEvent.UnisonQuizId);
                if (quizId != 0)
                {
                    CoroutineOutParameter<System.Xml.XmlNode> outQuiz = new CoroutineOutParameter<System.Xml.XmlNode>();
                    yield return this.scene.CoGetTargetQuiz(quizId, outQuiz);
                    nodeQuiz = outQuiz.output;
                }
            }
        } while (quizId == 0);

        string sceneName = "QuizChoutatou2";
        QuizSearch quizsearch = QuizSearch.Instance;
        quizsearch.Initialize(nodeQuiz);
        QuizBase.Initialize(0, 0, 0);

        // ユニゾンスタート時のセリフ
        scene.battleVoice.PlayVoiceFromOrignIndex(scene.party.GetMyselfOriginIndex(), QmaEnums.BattleVoiceSituationType.UnisonStart);

        // クイズチョウタツアドベンチャー
        yield return SceneFlowBase.co_scene(
            sceneName,
            SceneFlowBase.CoSceneOption.LoadEnd,
            (Scene loadedScene, LoadSceneMode mode) =>
            {
                // ユニゾンクイズ用にシーン上書き
                QmaTableTypes.UnisonQuizDifficultyDetail unisonQuizDifficultyDetail =
                    Master.UnisonQuizDifficultyAccessor.Find(unisonDifficuty);
                QuizBase quizBase = GameObject.FindObjectOfType<QuizBase>();
                quizBase.SetUnisonQuizDifficulty(unisonQuizDifficultyDetail);
            });


        this.OnQuizStart();
        // The quiz scene ends itself by setting bIsQuizEnd, which is checked once per frame.
        do
        {
            yield return new WaitForEndOfFrame();
        } while (!QuizBase.bIsQuizEnd);
        {
            QuizBase quiz = UnityEngine.GameObject.FindObjectOfType<QuizBase>();
            this.scene.AddUnisonQuizHistory(quiz.unisonResult);
            this.scene.AddQuizHistory(quiz.GetQuizID(),
            QuizBase.jJudge == QuizBase.JUDGE.CORRECT ? "ユニゾンクリア" : "ユニゾン失敗",
            QuizBase.jJudge, (ulong)(quiz.GetUseTime() * 1000));
        }
        {
            // The per-member correct counts must be read before the scene is unloaded, because the
            // quiz object is destroyed with it.
            QuizChoutatou2 quiz = UnityEngine.GameObject.FindObjectOfType<QuizChoutatou2>();
            m_unisonQuizCorrectCount = quiz.GetCorrectCount();
        }
        yield return SceneManager.UnloadSceneAsync(sceneName);
        //クイズシーンは強制で戻るのでプレイヤーのクイズ結果判定はこちら
        this.OnQuizEnd();

        yield return null;
    }

    /// <summary>
    /// Chooses and presents the MVP, but only when fewer than three members are COMs. Each human
    /// member is ranked by unison correct count and earns 4, 3, 2 or 1 rank points, with tied
    /// counts sharing the higher point. Rank points plus normal correct answers give the total.
    /// Among members with the highest total, the one with the most damage wins, and the local
    /// client is flagged when that member is itself.
    /// </summary>
    private IEnumerator CoPlayMVP()
    {
        int comCount = scene.GetComCount();

        // NPCが3つまで
        if (comCount < 3)
        {
            List<MvpJudgeData> mvpJudgeDatas = new List<MvpJudgeData>();
            for (int i = 0; i < Const.Party.MemberMax; i++)
            {
                // NPCではない場合
                if (!scene.IsCom(i))
                {
                    MvpJudgeData mvpJudgeData = new MvpJudgeData();
                    var members = scene.party.GetArrayFromOrigin();
                    BattleMemberStatus memberStatus = members[i];

                    mvpJudgeData.orgIdx = i;
                    mvpJudgeData.id = memberStatus.idPlayer;
                    mvpJudgeData.name = memberStatus.name;
                    // Unison counts are stored by view index and normal counts by origin index,
                    // hence the conversion.
                    mvpJudgeData.unisonCorrectCnt = m_unisonQuizCorrectCount[scene.party.ConvertIndexOriginToView(i)];
                    mvpJudgeData.normalCorrectCnt = (int)m_BattleMultiControl.global.quiz_correct_count[i];
                    mvpJudgeData.totalDamage = totalDamage[i];
                    mvpJudgeDatas.Add(mvpJudgeData);
                }
            }

            mvpJudgeDatas.Sort((lh, rh) => {
                return rh.unisonCorrectCnt - lh.unisonCorrectCnt;
            });

            // Tied members share the point of the first of their group, and the next distinct
            // count takes the point of its own position. For example, counts 5, 5, 3 give points
            // 4, 4, 2, and counts 5, 3, 3 give points 4, 3, 3.
            List<int> UnisonCorrectOrderPoint = new List<int>() { 4, 3, 2, 1 };
            for (int i = 0; i < mvpJudgeDatas.Count; i++)
            {
                MvpJudgeData judgeData1 = mvpJudgeDatas[i];

                judgeData1.unisonCorrectPoint = UnisonCorrectOrderPoint[i];
                for (int j = (i + 1); j < mvpJudgeDatas.Count; j++)
                {
                    MvpJudgeData judgeData2 = mvpJudgeDatas[j];

                    if (judgeData2.unisonCorrectCnt == judgeData1.unisonCorrectCnt)
                    {
                        judgeData2.unisonCorrectPoint = judgeData1.unisonCorrectPoint;
                        i = j;
                    }
                    else
                    {
                        i = j - 1;
                        break;
                    }
                }
            }

            int maxCorrectCnt = mvpJudgeDatas.Max((data) => data.totalCorrectCnt);
            mvpJudgeDatas = mvpJudgeDatas.FindAll((data) => data.totalCorrectCnt == maxCorrectCnt);
            // Candidates are sorted by total damage, highest first, and the first entry becomes
            // the MVP.
            mvpJudgeDatas.Sort((lh, rh) => {
                return (int)(rh.totalDamage - lh.totalDamage);
            });
            int mvpIdx = mvpJudgeDatas[0].orgIdx;
            if (mvpIdx == m_WsGameControl.party.GetMyselfOriginIndex())
            {
                this.scene.isMvp = true;
            }
            {
                BattleUnitPlayer unit = this.stage.GetBattlePlayerFromOriginIndex(mvpIdx);
                unit.AnimMVP();
                this.scene.battleVoice.PlayVoiceFromOrignIndex(mvpIdx, QmaEnums.BattleVoiceSituationType.Mvp);
                yield return new WaitForSeconds(2.3f);
            }
        }
    }

    /// <summary>
    /// One human member's MVP scoring inputs and the rank points derived from them.
    /// </summary>
    private class MvpJudgeData
    {
        public int orgIdx;
        public string id = string.Empty;
        public string name = string.Empty;
        public int unisonCorrectCnt;
        public int unisonCorrectPoint;
        public int normalCorrectCnt;
        public ulong totalDamage;

        /// <summary>
        /// For example, 4 rank points plus 6 normal correct answers give a total of 10.
        /// </summary>
        public int totalCorrectCnt
        {
            get { return (this.unisonCorrectPoint + this.normalCorrectCnt); }
        }

        /// <summary>
        /// Formats every field of the candidate on one line for logging.
        /// </summary>
        public string Log()
        {
            return string.Format("idx:{0} id:{1} name:{2} totalCorrect:{3} unisonCorrect:{4} unisonCorrectPoint:{5} normalCorrect:{6} totalDamage:{7}"
                , this.orgIdx
                , this.id
                , this.name
                , this.totalCorrectCnt
                , this.unisonCorrectCnt
                , this.unisonCorrectPoint
                , this.normalCorrectCnt
                , this.totalDamage
                );
        }
    }
    #endregion
    #endregion
}
