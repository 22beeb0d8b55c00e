/*
 * Runs a single-player quiz battle: once the scene finishes initializing, it loads the enemy
 * either fresh or from a JSON resume snapshot, then starts one of two scripted tutorial flows or
 * the normal battle loop. In the normal loop, each turn either asks a quiz or fires a charged
 * special skill. The answer builds the turn's skill activation list, which updates charge skills
 * and the shared stat bonuses in m_ParamUpData and m_SpParamUpData; heal, player attack or enemy
 * counter, boss lines, anger, attribute change and the timed enemy attack then follow. A resume
 * snapshot is written at the end of every turn. The nested PlayerAttack and EnemyAttack classes
 * carry out a single attack's movement, hit callbacks and damage, reading the same shared bonus
 * objects. HP decides win or loss, and a loss opens a continue dialog that can spend stones, send
 * the player to the gem shop, or retire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameEffects;
using QmaTableTypes;
using static Master;

/// <summary>
/// Relies on scene, stage, m_BattleStdCommon and other members that are not declared in this class
/// for status, camera, enemy and party access.
/// </summary>
public class BattleStd : BattleBase
{
	/// <summary>
	/// Rotation table from slot to the unit that attacks on a correct answer;
	/// scene.idxAttackPlayerCur indexes it and wraps back to 0 at Length, so with the identity fill
	/// the attackers go 0,1,2,3,0 and so on.
	/// </summary>
	private int[] aAttackPlayerOrder = null;
	private Queue<QuizBase.JUDGE> m_digQuizJudge = new Queue<QuizBase.JUDGE>();
	/// <summary>
	/// Per-turn scratch data; it is cleared at the top of every turn, and its skill list is also
	/// handed to EnemyAttack as the defence list for guard cutins.
	/// </summary>
	private	TurnData	m_TurnData;
	/// <summary>
	/// Becomes true once the enemy HP drops to the anger threshold and stays true until the next
	/// enemy appears; while it is set, a wrong answer triggers a counter attack even if the monster
	/// has no counter_flag.
	/// </summary>
	private bool	m_bEnemyAngry;
	/// <summary>
	/// True when LoadBattle found a resume snapshot; it stops the battle-start skills from firing
	/// again on a restored battle.
	/// </summary>
	private	bool	m_bResumed;
	/// <summary>
	/// Last boss HP band that a line was played for; a boss line is played only when the
	/// recalculated band differs from this value.
	/// </summary>
	private	BattleTypes.BossSerifStep	m_BossSerifStep;
	/// <summary>
	/// Incremented once for each answer that is not correct on a turn where no special skill fired.
	/// </summary>
	private int		m_digQuizCnt;
	/// <summary>
	/// Rebuilt by BattleSkill.MakeMemberParamUpData after each answer; the heal step,
	/// CalcGiveDamage, more_attack, cancel_counter and EnemyAttack all read this shared instance.
	/// </summary>
	private	MemberParamUpData		m_ParamUpData;			//!< クイズ区分に依って変化するステータス
	private	MemberSpParamUpData		m_SpParamUpData;		//!< クイズ関係ないスペシャルスキル等のステータス

	/// <summary>
	/// Kept in fields so that TutorialOpenBox opens the same reward list that TutorialDropBox
	/// created.
	/// </summary>
	private QmaEnums.RewardRarity type;
	private List<BattleRewardItemManager.TreasureBox> rewardItems;

	public enum CameraType
	{
		Enemy = 1,
		Player = 2,
		Quiz = 3,
	}

	/// <summary>
	/// Unity runs this Start as a coroutine. It waits for scene setup, creates the per-battle data
	/// and loads the enemy, then picks a flow from the tutorial step; in multi mode it stops after
	/// base.Start without loading anything here.
	/// </summary>
	private IEnumerator Start()
	{
		// Polls every frame until the scene reports that its initialization has ended; everything
		// below reads scene state.
		yield return new WaitWhile(() => scene.isInitEnd == false);

		base.Start();

		// In multi mode the param-up and turn data stay null and no battle coroutine is started by
		// this class.
		if (this.multiMode)
		{
			yield break;
		}

		// These must exist before any flow starts, because both tutorial flows and the main loop
		// write into them directly.
		m_ParamUpData		= new MemberParamUpData();
		m_SpParamUpData		= new MemberSpParamUpData();
		m_TurnData			= new TurnData();

		yield return LoadBattle();

		// Tutorial step FirstBattle and SecondBattle get their scripted flows; any other step runs
		// the normal battle.
		if (ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.FirstBattle)
		{
			StartCoroutine(CoBattleMainTutorial1());
		}
		else
		if (ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.SecondBattle)
		{
			StartCoroutine(CoBattleMainTutorial2());
		}
		else
		{
			StartCoroutine(CoBattleMain());
		}
	}

	/// <summary>
	/// Decides between a fresh start and a resume. An empty resume string loads a new enemy;
	/// otherwise the snapshot written by SerializeBattleData restores the enemy number, HP and
	/// remaining attack turns.
	/// </summary>
	protected IEnumerator LoadBattle()
	{
		m_bEnemyAngry = false;

		BattleStdSerializeData	serializeData = null;
		
		{
			string resumeJson = this.scene.GetRoomResumeData();
			// CompareTo returns 0 only for an equal string, so only an exactly empty snapshot
			// counts as a fresh battle.
			if (resumeJson.CompareTo(string.Empty) == 0)
			{
				m_bResumed = false;
				yield return m_BattleStdCommon.LoadEnemy();
			}
			else
			{
				m_bResumed = true;
				// JsonUtility maps the enemy_no, enemy_hp and enemy_turn fields by name, matching
				// what SerializeBattleData writes.
				serializeData = UnityEngine.JsonUtility.FromJson<BattleStdSerializeData>(resumeJson);
				yield return m_BattleStdCommon.LoadEnemyResume(serializeData.enemy_no, serializeData.enemy_hp, serializeData.enemy_turn);
			}
		}

		{
			// Identity order, so slot n attacks with unit n; scene.idxAttackPlayerCur is left
			// unchanged here, and only SetTutorialAttackOrder resets it.
			aAttackPlayerOrder = new int[4];
			for (int cnt = 0; cnt < 4; cnt++)
			{
				aAttackPlayerOrder[cnt] = cnt;
			}
		}
	}

	/// <summary>
	/// Outer loop of the normal battle. Before each round of turns it checks HP: a win ends the
	/// battle, a loss runs the lose and continue flow, and otherwise CoQuizBattleMain plays turns
	/// until the last enemy dies or the party falls. Exit runs once the loop ends.
	/// </summary>
	protected IEnumerator CoBattleMain()
	{
		yield return new WaitForEndOfFrame();

		yield return CoQuizBattleMainStart();

		uint cntQuiz = 0;
		bool bEnd = false;
		while (!bEnd)
		{
			// Skill buttons stay off while results are being resolved; CoQuizBattleMain turns them
			// back on at its start.
			scene.skillGauge.SetEnableSkillButton(false);

			BattleTypes.QuizBattleResult result;
			do
			{
				// The inner do-loop repeats only while the result is Win or Lose and the battle
				// has not ended; Yet breaks out to play more turns.
				result = CalcQuizBattleResult();
				if (result == BattleTypes.QuizBattleResult.Win)
				{
					// Only the last room plays the win sequence; other rooms just turn the camera
					// to the party before Exit.
					if (scene.isLastRoom)
					{
						yield return m_BattleStdCommon.CoWin();
					}
					else
					{
						stage.stageCamera.SetCameraModeNormalPlayer();
						yield return stage.stageCamera.WaitForCameraLatch();
					}

					bEnd = true;
				}
				else
				if (result == BattleTypes.QuizBattleResult.Lose)
				{
					// The lose sequence plays first, then CoAskContinue returns only after a
					// confirmed retire or a successful continue.
					yield return m_BattleStdCommon.CoLose();

					CoroutineOutParameter<BattleTypes.ContinueResult> resultContinue = new CoroutineOutParameter<BattleTypes.ContinueResult> ();
					yield return CoAskContinue(resultContinue);
					// Dropout is reported only after the player confirmed the retire twice;
					// CoAskContinue has already set battleResult to Failed.
					if (resultContinue.output == BattleTypes.ContinueResult.Dropout)
					{
						bEnd = true;
					}
					else
					{
						// A successful continue refilled the player HP, so this normally returns
						// Yet and the do-loop exits into more turns.
						result = CalcQuizBattleResult();
					}
				}
				else
				{
					break;
				}
			} while(result != BattleTypes.QuizBattleResult.Yet && !bEnd);

			if (bEnd == false)
			{
				// cntQuiz is passed by value, so the increments made inside CoQuizBattleMain do
				// not come back here.
				yield return CoQuizBattleMain(cntQuiz);
			}
		}

		Exit();
	}

	/// <summary>
	/// Opening sequence: enemy entry, initial boss band, quiz camera and anger check. On a fresh
	/// battle each of the four members may make a preemptive start-of-battle attack.
	/// </summary>
	private IEnumerator CoQuizBattleMainStart()
	{
		yield return m_BattleStdCommon.CoEntryEnemy();

		// Stores the starting band so that the first boss line later plays only once HP crosses
		// into a new band.
		m_BossSerifStep = CalcBossSerifStep();

		stage.stageCamera.SetCameraModeQuiz();

		// A resumed enemy can already be below the anger threshold, so anger is applied at entry
		// as well as after damage.
		if (scene.enemyStatus.currentHp > 0 && IsEnemyAngry())
		{
			m_bEnemyAngry = true;
			m_BattleStdCommon.enemy.PlayEffectLoop(EnemyBody.LoopEffect.Anger);
		}

		{
			// Start skills are skipped on resume so they do not fire a second time on a restored
			// battle.
			if (m_bResumed == false)
			{
				// バトル開始スキル発動
				ActivationSkillList[] list = new ActivationSkillList[4];
				// All four lists are built first from origin indexes; the attacks below then run
				// one at a time in origin order 0 to 3.
				for (int cnt = 0; cnt < 4 ; cnt++)
				{
					BattleMemberStatus status = scene.party.GetStatusFromOrigin(cnt);
					list[cnt] = new ActivationSkillList();
					BattleSkill.MakeActiveSkillListMember(list[cnt], cnt, status, QmaEnums.SkillConditionType.Start);
				}
				for (int cnt = 0; cnt < 4 ; cnt++)
				{
					// Only members with a Start-condition Attack effect attack preemptively; other
					// start skills are collected but produce no attack here.
					if (list[cnt].IsExists(QmaEnums.SkillConditionType.Start, QmaEnums.SkillEffectType.Attack))
					{
						yield return CoPlayerPreemptAttack(cnt, list[cnt]);
					}
				}
			}
		}
	}

	/// <summary>
	/// クイズバトルのフロー
	/// </summary>
	private IEnumerator CoQuizBattleMain(uint cntQuiz)
	{
		// Each loop pass is one turn. The loop leaves only by break, either on defeating an enemy
		// with no next enemy or on a Lose result; defeating an enemy that has a successor loads
		// the successor and keeps looping.
		scene.skillGauge.SetEnableSkillButton(true);

		while (true)
		{
			stage.stageCamera.SetCameraModeQuiz();
			// Waits for the camera move to latch before the quiz or skill UI starts.
			yield return stage.stageCamera.WaitForCameraLatch();

			m_TurnData.Clear();

			// A negative value means no special skill is queued and a quiz is asked; otherwise it
			// is the origin index of the member whose special skill replaces this turn's quiz.
			int idxSkillFire = scene.skillGauge.GetSkillFireIndex();

			int	idxUnitAttack = -1;

			QuizBase.JUDGE	quizJudge = QuizBase.JUDGE.NOT_INPUT;

			// Quiz turn. The answer selects which skill conditions are collected into
			// m_TurnData.skill; the charge list and param-up data are then updated from that list.
			if (idxSkillFire < 0)
			{
				// クイズを出して回答させる
				CoroutineOutParameter<QuizResult>	quizResult = new CoroutineOutParameter<QuizResult>();
				yield return CoExecNormalQuiz(quizResult);

				// 回答が発動タイミングのスペシャルスキルスキルに置き換わってたら処理を保留する
				idxSkillFire = quizResult.output.idxSkillFire;
				// Kept locally for the counter-attack sound check later in the turn.
				quizJudge = quizResult.output.judge;

				if (idxSkillFire < 0)
				{
					if (quizResult.output.judge == QuizBase.JUDGE.CORRECT)
					{
						// 正解時のスキルを設定する
						idxUnitAttack = aAttackPlayerOrder[scene.idxAttackPlayerCur];
						// Advances the rotation cursor; for example, cursor 3 picks
						// aAttackPlayerOrder[3], then becomes 4, which is at least Length 4, so it
						// wraps to 0.
						scene.idxAttackPlayerCur++;
						if (scene.idxAttackPlayerCur >= aAttackPlayerOrder.Length)
						{
							scene.idxAttackPlayerCur = 0;
						}
						// The attacker's status is fetched by view index here, and the same index
						// is passed to the attack coroutines as an origin index.
						BattleMemberStatus		status = scene.party.GetStatusFromView(idxUnitAttack);
						BattleSkill.MakeActiveSkillListMember(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.Correct);
						// Genre skills match only when their condition value equals the answered
						// quiz's genre.
						BattleSkill.MakeActiveSkillListMemberConditionEqual(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.CorrectGenre, (int)quizResult.output.genre);
						QmaEnums.Emblem eEmblem = m_BattleStdCommon.GetEnemyEmblem();
						// Attribute-hit skills are collected only when the attacker's emblem bonus
						// against the enemy's current emblem is nonzero.
						if (status.CalcEmblemBonus().GetBonus(eEmblem) != 0)
						{
							BattleSkill.MakeActiveSkillListMemberConditionEqual(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.AttributeHit, (int)eEmblem);
						}
						// Condition value 2 is used against a boss and 1 against a normal enemy.
						BattleSkill.MakeActiveSkillListMemberConditionEqual(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.CorrectEnemy, (isBoss)?2:1);
						BattleSkill.MakeActiveSkillListMember(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.PreAttack);
						// HP percentage in whole numbers; for example, 450 of 1200 HP gives 45000
						// / 1200 = 37, which is checked with a less-or-equal match for
						// CorrectHpLess skills.
						int per = (int)(scene.playerStatus.currentHp * 100 / scene.playerStatus.maxHp);
						BattleSkill.MakeActiveSkillListMemberConditionLessEqual(m_TurnData.skill, idxUnitAttack, status, QmaEnums.SkillConditionType.CorrectHpLess, per);
					}
					else
					{
						// On a wrong answer the whole party contributes its Wrong-condition
						// skills, with no single attacker.
						BattleSkill.MakeActiveSkillListParty(m_TurnData.skill, scene.party.GetArrayFromOrigin(), QmaEnums.SkillConditionType.Wrong);
						m_digQuizCnt++;
					}
					// CorrectWrong and Guard skills are collected on both outcomes; the Guard
					// entries are later filtered by EnemyAttack to show the guard cutin.
					BattleSkill.MakeActiveSkillListParty(m_TurnData.skill, scene.party.GetArrayFromOrigin(), QmaEnums.SkillConditionType.CorrectWrong);
					BattleSkill.MakeActiveSkillListParty(m_TurnData.skill, scene.party.GetArrayFromOrigin(), QmaEnums.SkillConditionType.Guard);
				}

				// 回答後スキルを処理する
				{
					CHARGE_SKILL_UPDATE_STATE	skillStatus = CHARGE_SKILL_UPDATE_STATE.None;

					// 重複使用不可のスキルをリセットする
					BattleSkill.SetUnuseDuplicationSkill(m_TurnData.skill);

					// 発動済みのスキルをリセットする
					BattleSkill.SetNoActivateSkill(m_TurnData.skill, scene.chargeSkillList);
				
					// The branch order decides charge handling: a special skill leaves charges
					// alone, a correct answer advances them, a wrong answer with saver charges
					// left uses up one saver and keeps the chain, and any other wrong answer
					// breaks the chain and drops wrong-cleared buffs.
					if (idxSkillFire >= 0)			// スペシャルスキル発動時
					{
						//	変更しない
					}
					else
					if (quizResult.output.judge == QuizBase.JUDGE.CORRECT)	// 正解したのにスペシャルスキルが発動しなかった時
					{
						// 正解したら、正解カウント、不正解なら、連鎖クリア
						if (BattleSkill.UpdateChaegeSkillList(scene.chargeSkillList, m_TurnData.skill))
						{
							skillStatus = CHARGE_SKILL_UPDATE_STATE.Charge;
						}
						else
						{
							skillStatus = CHARGE_SKILL_UPDATE_STATE.None;
						}
					}
					else
					if (scene.chargeSkillList.GetChargeCount(SkillKeys.KEY_CHARGE_SAVER) > 0)
					{
						// 回数制の連鎖ストッパー発動
						scene.chargeSkillList.DecrementChargeCount(SkillKeys.KEY_CHARGE_SAVER);
						// チェインストッパー中は連鎖が切れないとバツイチ発動が出来ないため、個別でのフォーラグメント通知
						var skillListChargeSaver = m_TurnData.skill.FilterPassEffectType(QmaEnums.SkillEffectType.ChargeSaver);
						// Only this turn's ChargeSaver entries get a cutin here; they are excluded
						// from the answer cutin below so they are not shown twice.
						yield return scene.playEffect.CoFragmentsCutin(skillListChargeSaver);

						skillStatus = CHARGE_SKILL_UPDATE_STATE.None;
					}
					else												// 不正解になったとき
					{
						// 連鎖が途切れる
						scene.chargeSkillList.RemoveWrongClear();
						// The chain and the buff icons that a wrong answer clears are removed
						// together.
						skillStatus = CHARGE_SKILL_UPDATE_STATE.Remove;

						scene.buffIconManager.RemoveWrongClear();
					}

					// Recomputes both shared bonus objects from this turn's skills, the charge
					// list and earlyAnswerBonus; everything later in the turn reads the result.
					BattleSkill.MakeMemberParamUpData(m_ParamUpData, m_SpParamUpData, m_TurnData.skill, scene.chargeSkillList, earlyAnswerBonus);

					if (skillStatus == CHARGE_SKILL_UPDATE_STATE.Charge)
					{

					}
					else
					if (skillStatus == CHARGE_SKILL_UPDATE_STATE.Remove)
					{

					}
				}

				// バフアイコンの表示更新
				scene.buffIconManager.UpdateBuffIcon(m_TurnData.skill, scene.chargeSkillList);
				// Drops the saver icon once no saver charges remain, including right after the
				// decrement above used the last one.
				if (scene.chargeSkillList.GetChargeCount(SkillKeys.KEY_CHARGE_SAVER) == 0)
				{
					scene.buffIconManager.RemoveChargeSaver();
				}

				// 回答関係でスキル演出
				{
					// The answer cutin covers only answer-triggered conditions; Guard, PreAttack
					// and Start entries are shown elsewhere.
					QmaEnums.SkillConditionType[] conditions = new QmaEnums.SkillConditionType[]
					{
						QmaEnums.SkillConditionType.Correct,
						QmaEnums.SkillConditionType.CorrectEnemy,
						QmaEnums.SkillConditionType.CorrectHpLess,
						QmaEnums.SkillConditionType.CorrectGenre,
						QmaEnums.SkillConditionType.CorrectWrong,
						QmaEnums.SkillConditionType.Wrong
					};
					var skillListCorrectWrong = m_TurnData.skill.FilterPassConditions(conditions);
					QmaEnums.SkillEffectType[] effects = new QmaEnums.SkillEffectType[]
					{
						QmaEnums.SkillEffectType.Heal,
						QmaEnums.SkillEffectType.Guts,
						QmaEnums.SkillEffectType.ChargeSaver,
						QmaEnums.SkillEffectType.CancelCounter
					};
					// Heal and ChargeSaver get their own cutins in this method, and Guts and
					// CancelCounter are also kept out of this one.
					skillListCorrectWrong = skillListCorrectWrong.FilterNotPassEffectTypes(effects);
					yield return scene.playEffect.CoFragmentsCutin(skillListCorrectWrong);
				}
			}

			// カットイン終了後の全体回復
			if (idxSkillFire < 0)
			{
				if (m_ParamUpData.heal_fix > 0 || m_ParamUpData.heal_per > 0)
				{
					// heal_per is scaled by 1000. For example, maxHp 2000, heal_fix 50 and
					// heal_per 100 give 50 + 2000 * 100 / 1000 = 250, and the integer division
					// truncates any fraction.
					uint recover = (uint)(m_ParamUpData.heal_fix) + ((uint)scene.playerStatus.maxHp * (uint)m_ParamUpData.heal_per) / 1000;
					scene.playerStatus.RecoverHp(recover);

					// フラグメントカットイン
					var skillListHeal = m_TurnData.skill.FilterPassEffectType(QmaEnums.SkillEffectType.Heal);
					yield return scene.playEffect.CoFragmentsCutin(skillListHeal);

					scene.playEffect.PartyHealEffect();

					// The fly text receives the total recovered amount and the raw per-mille rate.
					yield return stage.CoRecoveryFlyText(recover, (uint)m_ParamUpData.heal_per);

				}
			}

			{
				// The enemy turn counter moves only on quiz turns while the enemy is alive, so a
				// special-skill turn does not bring the enemy attack closer.
				if (idxSkillFire < 0 && scene.enemyStatus.currentHp > 0)
				{
					if (quizJudge != QuizBase.JUDGE.CORRECT)
					{
						SoundPlayer.PlaySe("SD_TEKI_TURN");
					}

					// Decrement lowers enemyAttackTimer.remain, which is checked after the attack
					// and anger steps; when it reaches 0 the enemy attacks and Restore resets it.
					if (scene.enemyAttackTimer.Decrement())
					{
						//	回数効果
					}
				}

				// 攻撃フェイズ
				if (idxSkillFire >= 0)
				{		
					// A fired special skill takes the place of both the normal player attack and
					// any counter this turn.
					yield return CoSpecialSkill(idxSkillFire);
				}
				else 
				if (QuizBase.jJudge == QuizBase.JUDGE.CORRECT)
				{
					// The attack branch keys on QuizBase.jJudge; idxUnitAttack was chosen from the
					// rotation when the answer was correct.
					yield return CoPlayetAttackPhase(idxUnitAttack);
				}
				else if (QuizBase.jJudge != QuizBase.JUDGE.CORRECT)
				{
					// A counter happens only for monsters with counter_flag or an angry enemy;
					// cancel_counter is checked inside the counter phase.
					if (currentMonsterDetail.counter_flag || m_bEnemyAngry)
					{
						yield return CoEnemyCounterAttackPhase();
					}
				}

				// ボスセリフ
				if (isBoss)
				{
					// Recomputed after this turn's damage; for example, HP falling from 65% to 55%
					// moves into the Hp60 band and plays that line once.
					BattleTypes.BossSerifStep	requestStep = CalcBossSerifStep();

					if (m_BossSerifStep != requestStep)
					{
						m_BossSerifStep = requestStep;
						yield return m_BattleStdCommon.CoBossSerif(m_BossSerifStep, true);
					}
				}

				// 敵怒り状態
				if (scene.enemyStatus.currentHp > 0 && !m_bEnemyAngry && IsEnemyAngry())
				{
					// Anger triggers once per enemy, because m_bEnemyAngry stays set until
					// CoSetNextEnemy clears it.
					SoundPlayer.PlaySe("SD_MC_SKILL_F1");

					m_bEnemyAngry = true;
					
					m_BattleStdCommon.enemy.PlayEffectLoop(EnemyBody.LoopEffect.Anger);

					yield return new WaitForSeconds(1.0f);
				}

				// 属性変更
				if (m_BattleStdCommon.UpdateEnemyEmblem())
				{
					yield return m_BattleStdCommon.CoEnemyChangeAttribute();
				}

				// 敵攻撃フェイズ
				if (scene.enemyAttackTimer.remain == 0)
				{
					// The enemy attacks only while both sides are alive, but the timer is restored
					// either way, so a skipped attack still resets the countdown.
					if (scene.enemyStatus.currentHp > 0 && scene.playerStatus.currentHp > 0)
					{
						yield return CoEnemyAttackPhase();
					}
					scene.enemyAttackTimer.Restore();
				}

				// Written after every phase of the turn, so a resume restarts from the post-turn
				// enemy HP and timer.
				yield return this.SerializeBattleData();
			}

			// ターン終了時に勝敗判定
			BattleTypes.QuizBattleResult result = CalcQuizBattleResult();
			if (result == BattleTypes.QuizBattleResult.Win)
			{
				// With another enemy queued, the next one is loaded and its anger and boss band
				// are reset without leaving the turn loop.
				if (m_BattleStdCommon.isExistsNextEnemy)
				{
					yield return m_BattleStdCommon.CoSetNextEnemy();
					m_bEnemyAngry = false;
					m_BossSerifStep = CalcBossSerifStep();
				}
				else
				{
					// The last enemy is destroyed, the emblem marks on the skill buttons are
					// hidden, and the loop ends.
					AddBattleLogLabelFormat("BATTLE_STD_ENEMY_DESTROY", enemyName);
					yield return m_BattleStdCommon.DestroyEnemy(true);

					// スキルゲージのボタンの属性表示を消す
					for (int cnt = 0; cnt < scene.party.GetMemberCount(); cnt++)
					{
						scene.skillGauge.skillGaugeButtons[cnt].SetVisibleEmblem(false);
					}
					break;
				}
			}
			else
			if (result == BattleTypes.QuizBattleResult.Lose)
			{
				// Lose returns to CoBattleMain, which runs the lose and continue flow.
				break;
			}

			// Counts turns for this call only.
			++cntQuiz;
		}
	}

	/// <summary>
	/// Writes the enemy number, current HP and remaining attack turns as JSON into the room resume
	/// data and then saves it, waiting for the end of a frame between steps. LoadBattle reads the
	/// same three fields back.
	/// </summary>
	private IEnumerator	SerializeBattleData()
	{
		WaitForEndOfFrame	wait = new WaitForEndOfFrame();
		yield return wait;

		BattleStdSerializeData	serializeData = new BattleStdSerializeData();

		serializeData.enemy_no		= m_BattleStdCommon.enemyNo;
		serializeData.enemy_hp		= scene.enemyStatus.currentHp;
		serializeData.enemy_turn	= scene.enemyAttackTimer.remain;

		scene.SetRoomResumeData(JsonUtility.ToJson(serializeData));

		yield return wait;

		scene.SaveResumeData();

		yield return wait;
	}

	/// <summary>
	/// スペシャルスキル関連
	/// </summary>
	private IEnumerator	CoSpecialSkill(int idxSkillFire)
	{
		// スキルゲージを空に
		scene.skillGauge.ClearSkillGauge(idxSkillFire);
		// Clearing the gauge and the pending fire means the fired skill is not reported again by
		// GetSkillFireIndex on the next turn.
		scene.skillGauge.CancelSkillFire();
		scene.skillGauge.SetEnableSkillButton(true);

		// スキル発動カウンタを増やす
		BattleBase.countSpecialSkill++;

		{
			// キャラ情報の取得
			BattleMemberStatus	status = scene.party.GetStatusFromOrigin(idxSkillFire);

			// 特殊スキル情報の取得
			string sp_skill_name;
			QmaTableTypes.SpSkillEffectDetail[] effectList;
			// Fills the skill's display name and its effect list from the member's status; both
			// feed the cutin and effect steps below.
			m_BattleStdCommon.GetSpecialSkillInfo(status, out sp_skill_name, out effectList);

			// 発動時台詞再生
			scene.battleVoice.PlayVoiceFromOrignIndex(idxSkillFire, QmaEnums.BattleVoiceSituationType.SpSkill);
			

			// 周りを暗くしたりキャラを動かしたり
			if (status.GetSpSkillEffectType() == QmaEnums.SkillEffectType.Heal
			 || status.GetSpSkillEffectType() == QmaEnums.SkillEffectType.DamageBlock
			 || status.GetSpSkillEffectType() == QmaEnums.SkillEffectType.ReflectionDamage)
			{
				// カメラロー
				stage.stageCamera.SetCameraModeNormalPlayer();
			}
			else
			{
				// カメラロー
				stage.stageCamera.SetCameraModeNormalEnemy();
			}

			// The cutin plays and finishes before the effect objects are created.
			yield return scene.playEffect.CoHissatuwazaSkillCutin(idxSkillFire, sp_skill_name);

			// 技名を表示して、エフェクトの生成だけする
			yield return m_BattleStdCommon.CoSpecialSkillEffect(effectList, sp_skill_name, idxSkillFire, true, false);

			// The effect values are computed by ref from the firing member's origin status and
			// then applied by CoExecSpecialSkillEffect.
			BattleStdCommon.SpecialSkillEffectInfo spSkillEffectInfo = new BattleStdCommon.SpecialSkillEffectInfo();

			m_BattleStdCommon.CalcSpeciallSkillEffect(scene.party.GetStatusFromOrigin(idxSkillFire), ref spSkillEffectInfo);

			// スキル効果を発動させる
			yield return CoExecSpecialSkillEffect(sp_skill_name, idxSkillFire, spSkillEffectInfo);
		}
	}

	/// <summary>
	/// コンテニューコルーチン
	/// </summary>
	private IEnumerator CoAskContinue(CoroutineOutParameter<BattleTypes.ContinueResult> result)
	{
		// Loops until a choice is completed. It returns either after a confirmed retire, with
		// Dropout and battleResult set to Failed, or after CoContinue succeeds, with Continue;
		// every cancel or failure goes back to the first question.
		bool	bChoice = false;

		while(bChoice == false)
		{
			// はい」か「いいえ
			Dialog dialog = Dialog.Create(gameObject);
			dialog.SetTitle("確認");
			dialog.SetMessage(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_ASK1_MESSAGE"));
			// Each button writes its choice into result.output; WaitWhile then polls until the
			// dialog reference reads null.
			dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL1_RETIRE"), () => result.output = BattleTypes.ContinueResult.Dropout, true, "SD_MODE_SELECT");
			dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL1_CONTINUE"), () => result.output = BattleTypes.ContinueResult.Continue, true, "SD_MODE_SELECT");
			yield return new WaitWhile(() => dialog != null);

			// The stone count is read after the first answer so the continue path shows the
			// current balance.
			uint numStone = ResponseCacheBase<UserDataCache>.Instance.Get().Stone;

			#region コンティニューするもしない
			switch(result.output)
			{
			// Retiring needs a second confirmation; only its retire button sets bChoice, so cancel
			// loops back to the first dialog.
			case BattleTypes.ContinueResult.Dropout:
				{
					dialog = Dialog.Create(gameObject);
					dialog.SetTitle(StringAccessor.Get("DIALOG_TITLE_CONFIRM"));
					dialog.SetMessage(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_ASK2_MESSAGE"));
					dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL2_RETIRE"), () => bChoice = true, true, "SD_MODE_SELECT");
					dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL2_CANCEL"), () => {}, true, "SD_TEACHER2");
					yield return new WaitWhile(() => dialog != null);
				}
				break;
			case BattleTypes.ContinueResult.Continue:
				{
					bool	bGotoShop = false;

					// すとーんの残り
					do
					{
						bGotoShop = false;
						// A continue costs 100 stones. With 100 or more, the confirm dialog's use
						// button sets bChoice; with fewer, the player is offered the gem shop
						// instead.
						if (result.output == BattleTypes.ContinueResult.Continue && numStone >= 100)
						{
							dialog = Dialog.Create(gameObject);
							dialog.SetTitle(StringAccessor.Get("DIALOG_TITLE_CONFIRM"));
							dialog.SetMessage(StringAccessor.GetFormat("DIALOG_BATTLE_CONTINUE_ASK3_MESSAGE", 100, numStone));
							dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL3_USE"), () => bChoice = true);
							dialog.AddButton(StringAccessor.Get("DIALOG_BATTLE_CONTINUE_SEL3_CANCEL"), () => {}, true, "SD_TEACHER2");
							yield return new WaitWhile(() => dialog != null);
						}
						else
						{
							dialog = Dialog.Create(gameObject);
							dialog.SetTitle(StringAccessor.Get("DIALOG_TITLE_CONFIRM"));
							dialog.SetMessage(StringAccessor.GetFormat("DIALOG_BATTLE_CONTINUE_ASK5_MESSAGE", 100, numStone));
							// Choosing yes visits the shop and repeats this inner loop; for
							// example, 60 stones raised to 160 by a purchase leads to the
							// use-confirm dialog on the next pass.
							dialog.AddButton(StringAccessor.Get("DIALOG_YES"), () => bGotoShop = true);
							dialog.AddButton(StringAccessor.Get("DIALOG_NO"), () => {}, true, "SD_TEACHER2");
							yield return new WaitWhile(() => dialog != null);

							if (bGotoShop)
							{
								// ジェム販売シーンに行く
								yield return SceneFlowBase.co_scene("ShopGem", SceneFlowBase.CoSceneOption.SceneEnd, null, null, null);
								// The balance is reread after the shop scene so the next pass uses
								// the purchased amount.
								numStone = ResponseCacheBase<UserDataCache>.Instance.Get().Stone;
							}
						}
					} while (bGotoShop);
				}
				break;
			}
			#endregion

			// bChoice means a final choice was confirmed; a failed continue request clears it so
			// the whole dialog sequence starts over.
			if (bChoice)
			{
				if (result.output == BattleTypes.ContinueResult.Dropout)
				{
					BattleBase.battleResult = BattleBase.BattleResult.Failed;
				}
				else
				if (result.output == BattleTypes.ContinueResult.Continue)
				{
					CoroutineOutParameter<BattleStd.ContinueResult>	resultContinue = new CoroutineOutParameter<BattleStd.ContinueResult>();
					yield return CoContinue(resultContinue);
					if (resultContinue.output != BattleStd.ContinueResult.Success)
					{
						// 「いいえ」は選点した場合は外に出る
						bChoice = false;
					}
				}
			}
		}
	}
	/// <summary>
	/// Outcome of CoContinue; only Success lets CoAskContinue return with Continue.
	/// </summary>
	public enum ContinueResult
	{
		Success,
		Failed,
	}
	
	/// <summary>
	/// コンテニューコルーチン
	/// </summary>
	private IEnumerator CoContinue(CoroutineOutParameter<BattleStd.ContinueResult> result)
	{
		// Disables the skill buttons and sends the continue request. On error it shows the error
		// dialog and reports Failed; on success it revives the party and reports Success.
		scene.skillGauge.SetEnableSkillButton(false);

		{
			ResponseCallback cb = new ResponseCallback();
			// ResponseCallback collects the response; CoWaitForFinish yields until it completes,
			// and isError is checked afterwards.
			GameRequest.Dungeon.Continue(cb.Callback, null, cb.CloseCallback);

			// Response待ち
			yield return cb.CoWaitForFinish();

			if (cb.isError == true)
			{
				// エラーが返ってきた
				Dialog dlg = QmaRequest.CreateErrorDialog (cb.response, this.gameObject);
				dlg.AddButtonSetOK();

				// ダイアログの入力を待つ
				yield return new WaitWhile(() => dlg != null);

				result.output = ContinueResult.Failed;
				yield break;
			}
		}

		//	帰還アニメを行う
		Coroutine[]	list = new Coroutine[4];
		for (int cnt = 0; cnt < 4 ; cnt++)
		{
			BattleUnitPlayer unit = stage.GetBattlePlayerFromViewIndex(cnt);
			// Revive animations start at once with staggered delays of 0, 0.3, 0.6 and 0.9 seconds
			// by view index and run alongside the recovery below.
			list[cnt] = StartCoroutine(CoContinueCharacter(unit, 0.3f * cnt));
		}

		// HPを回復する
		scene.playerStatus.RecoverHp(scene.playerStatus.maxHp);
		// Every member's special gauge is filled and the chain count is set back to 0 as part of
		// the continue.
		for (int cnt = 0; cnt < 4 ; cnt++)
		{
			scene.skillGauge.SetSkillGaugeMax(cnt);
		}
		scene.chainInfo.SetChain(0);

		// The snapshot records only the enemy fields; it is taken after the revive state has been
		// set.
		yield return this.SerializeBattleData();

		// Yields each started coroutine so the method waits until all four revive animations have
		// ended.
		for (int cnt = 0; cnt < 4 ; cnt++)
		{
			yield return list[cnt];
		}

		yield return new WaitForSeconds(1.0f);

		result.output = BattleStd.ContinueResult.Success;
	}

	/// <summary>
	/// キャラクタの帰還のコルーチン
	/// </summary>
	private IEnumerator CoContinueCharacter(BattleUnitPlayer unit, float delay)
	{
		// The delay gives the per-character stagger chosen by CoContinue.
		yield return new WaitForSeconds(delay);

		// 見つめるだけのアニメーション
		Coroutine co = StartCoroutine(unit.Skill(
			(ae, param) =>
			{
			}
		));
		yield return co;
	}


	/// <summary>
	/// Runs at quiz start. It re-enables skills, drops any pending fire, and marks the answerer:
	/// the unit whose origin index equals the current rotation entry gets QuizStart(true), and the
	/// others get false.
	/// </summary>
	protected override void OnQuizStart()
	{
		base.OnQuizStart();

		// スキルゲージをアクティブにする
		scene.skillGauge.SetEnableSkillButton(true);
		// スキルの発動状態をキャンセルする
		scene.skillGauge.CancelSkillFire();

		int idxPlayerOrigin = aAttackPlayerOrder[scene.idxAttackPlayerCur];

		// プレイヤーに回答者をセットする
		for (int cnt = 0; cnt < 4; cnt++)
		{
			BattleUnitPlayer unit = stage.GetBattlePlayerFromOriginIndex(cnt);
			unit.QuizStart(cnt == idxPlayerOrigin);
		}
	}

	protected override void OnQuizEnd()
	{
		base.OnQuizEnd();
	}


	/// <summary>
	/// All four units react together, with the correct or the wrong reaction, whichever unit
	/// answered.
	/// </summary>
	protected override void OnQuizAnswerResult(QuizBase.JUDGE judge)
	{
		base.OnQuizAnswerResult(judge);

		if (judge == QuizBase.JUDGE.CORRECT)
		{
			for (int cnt = 0; cnt < 4; cnt++)
			{
				BattleUnitPlayer unit = stage.GetBattlePlayerFromOriginIndex(cnt);
				unit.QuizAnswerCorrect();
			}
		}
		else
		{
			for (int cnt = 0; cnt < 4; cnt++)
			{
				BattleUnitPlayer unit = stage.GetBattlePlayerFromOriginIndex(cnt);
				unit.QuizAnswerWrong();
			}
		}
	}

	#region 攻撃処理

	/// <summary>
	/// A preemptive attack uses a cleared emblem bonus and a fresh param-up object, so
	/// start-of-battle attacks get no emblem or turn bonuses; a normal attack uses the member's
	/// emblem bonus and the shared m_ParamUpData.
	/// </summary>
	private BattleSendDamageData CalcGiveDamage(int idxOrigin, bool isPreempt, ActivationSkillList skillList)
	{
		BattleMemberStatus battleMemberStatus = scene.party.GetStatusFromOrigin(idxOrigin);

		BattleEmblemBonus emblemBonus;
		MemberParamUpData paramUpData;
		if (isPreempt)
		{
			emblemBonus = new BattleEmblemBonus();
			emblemBonus.Clear();
			paramUpData = new MemberParamUpData();
			paramUpData.Clear();
		}
		else
		{
			emblemBonus = battleMemberStatus.CalcEmblemBonus();
			paramUpData = m_ParamUpData;
		}

		// ダメージを計算する
		BattleSendDamageData damageData = m_BattleStdCommon.CalcSendDamageSingle(idxOrigin, emblemBonus, skillList, paramUpData);

		return	damageData;
	}

	/// <summary>
	/// Damage is computed before the unit moves; the whole attack is bracketed by BeginDamage and
	/// EndDamage on the enemy status.
	/// </summary>
	private IEnumerator CoPlayetAttackPhase(int idxUnitAttack)
	{
		// カメラアングルを変更する
		stage.stageCamera.SetCameraModeNormalEnemy();

		// 敵のダメージの開始を宣言する
		scene.enemyStatus.BeginDamage();

		// ダメージを計算する
		BattleSendDamageData	damageData = CalcGiveDamage(idxUnitAttack, false, m_TurnData.skill);

		// プレイヤーの攻撃をする
		yield return CoAttackPlayer(idxUnitAttack, null, damageData, m_TurnData.skill);

		// 敵のダメージの終了を宣言する
		scene.enemyStatus.EndDamage();

		yield return null;
	}

	/// <summary>
	/// Start-of-battle attack for one member, using that member's own Start skill list instead of
	/// the turn list.
	/// </summary>
	private IEnumerator CoPlayerPreemptAttack(int idxOrigin, ActivationSkillList skillList)
	{
		// カメラアングルを変更する
		stage.stageCamera.SetCameraModeNormalEnemy();

		// 敵のダメージの開始を宣言する
		scene.enemyStatus.BeginDamage();

		{
			// Player names are looked up by view index, so the origin index is converted first.
			string name = scene.GetPlayerName(scene.party.ConvertIndexOriginToView(idxOrigin));
			AddBattleLogLabelFormat("BATTLE_STD_SKILL_PREEMPT", name);
		}

		// ダメージを計算する
		m_ParamUpData.Clear();
		// The shared m_ParamUpData is cleared just above, and the later more_attack read and the
		// hit fly text both use that cleared object.
		BattleSendDamageData damageData = CalcGiveDamage(idxOrigin, true, skillList);

		// プレイヤーの攻撃をする
		yield return CoAttackPlayer(idxOrigin, null, damageData, skillList);

		// 敵のダメージの終了を宣言する
		scene.enemyStatus.EndDamage();

		yield return null;
	}

	/// <summary>
	/// Attack sequence: run to the attack point, run the optional callback, show any PreAttack
	/// cutin, play the combo with PlayerAttackHitCallback per hit, then run back. Passing a null
	/// skill list skips the PreAttack cutin.
	/// </summary>
	private IEnumerator CoAttackPlayer(int idxOrigin, MOVED_CALLBACK cb, BattleSendDamageData damage, ActivationSkillList skill)
	{
		PlayerAttack pa = new PlayerAttack(idxOrigin, m_BattleStdCommon, scene, stage);
		BattleUnitPlayer player = stage.GetBattlePlayerFromOriginIndex(idxOrigin);

		yield return pa.CoMoveToEnemy();

		if (cb != null)
		{
			yield return cb(player);
		}

		// Only PreAttack-condition entries are shown here, once the unit has reached the enemy.
		ActivationSkillList skillListPreAttack = null;
		if (skill != null)
		{
			skillListPreAttack = skill.FilterPassCondition(QmaEnums.SkillConditionType.PreAttack);
		}

		if (skillListPreAttack != null && skillListPreAttack.allList.Count > 0)
		{
			yield return scene.playEffect.CoFragmentsCutin(skillListPreAttack, idxOrigin);
		}

		// more_attack from the shared bonus data chooses the two-combo attack in
		// PlayerAttack.CoAttack.
		yield return pa.CoAttack(idxOrigin, PlayerAttackHitCallback, damage, null, m_ParamUpData.more_attack);

		yield return pa.CoMoveToOrigin();
	}

	/// <summary>
	/// Called by PlayerAttack.CoAttack for every damage-adding hit, and once after the animation if
	/// no hit added damage. It shows the fly text, adds damage_total to the enemy, emits skill
	/// grams and writes the log.
	/// </summary>
	private void PlayerAttackHitCallback(BattleSendDamageData damageData, bool moreAttack, System.Object param)
	{
		// ダメージの設定

		// とりあえず最初っぽいのを表示する
		GameFlyTextPlayer.ElementInfo	info = new GameFlyTextPlayer.ElementInfo();

		// 値を設定する
		info.damage			= damageData.damage;
		info.critical		= damageData.bCritical;
		info.skillBonus		= (uint)m_ParamUpData.dmg_per;
		// The early-answer bonus is multiplied by 100 and truncated to uint for display.
		info.earlyBonus		= (uint)(m_ParamUpData.ealry_answer_bonus * 100);
		info.defPenetration	= damageData.bDefIgnore;

		// weakBonus is set only when the damage data carries a nonzero bonus.
		if (damageData.bonus != 0)
		{
			info.weakBonus		= (uint)damageData.bonus;
		}

		// 文字を飛ばす
		m_BattleStdCommon.DamageFlyTextToEnemy(info, moreAttack);

		// ダメージを積算する
		scene.enemyStatus.AddDamage((int)damageData.damage_total);

		// スキルゲージにダメージを加算する
		Vector3 pos = stage.stageCamera.Stage2UIPosition(m_BattleStdCommon.unitEnemy.body.GetHitEffectTransform().position);
		// The hit position is converted from stage to UI space once, and each nonzero skillGram
		// entry is emitted with its array index.
		for (int cnt = 0; cnt < damageData.skillGram.Length; cnt++)
		{
			if (damageData.skillGram[cnt] != 0)
			{
				scene.skillGramManager.EmitSkillGram(pos, cnt, damageData.skillGram[cnt] );
			}
		}

		// 戦闘ログ追加
		AddBattleLogLabelFormat(damageData.bCritical ? "BATTLE_STD_ATTACK_CRITICAL_TO_ENEMY" : "BATTLE_STD_ATTACK_TO_ENEMY", scene.GetPlayerName(scene.party.ConvertIndexOriginToView(damageData.idxMemberOrigin)));
	}

	/// <summary>
	/// Signature used by PlayerAttack.CoAttack; additionalAtk receives the last-hit flag of a
	/// two-combo attack.
	/// </summary>
	public delegate	void	ATTACK_CALLBACK(BattleSendDamageData damageData, bool additionalAtk, System.Object param);

	#endregion

	#region 敵攻撃フェイズ
	/// <summary>
	/// 敵の攻撃フェイズのコルーチン
	/// </summary>
	private IEnumerator CoEnemyAttackPhase()
	{
		// カメラアングルを変更する
		stage.stageCamera.SetCameraModeQuiz();
		// Normal enemy attack. Guts takes effect only while chargeSkillList.activateGuts is still
		// false: the first use sets it, and every later guts result is turned off.
		yield return stage.stageCamera.WaitForCameraLatch();

		// プレイヤーのダメージの開始を宣言する
		scene.playerStatus.BeginDamage();

		// ダメージを計算する
		BattleReceiveDamageData	takeDamageData = m_BattleStdCommon.CalcReceiveDamgeSingle(m_ParamUpData, m_SpParamUpData);

		// ガッツ状態に回数チェック
		if (takeDamageData.guts)
		{
			// With activateGuts already set, this attack deals normal, not safe, damage.
			if (scene.chargeSkillList.activateGuts == true)
			{
				takeDamageData.guts = false;
			}
			else
			{
				scene.chargeSkillList.activateGuts = true;
			}
		}

		// 敵の攻撃　通常
		yield return CoAttackEnemy(false, takeDamageData);
		// Runs after CoAttackEnemy has waited for the knockback, so the taken-damage values are
		// cleared only once the damage has been applied.
		m_SpParamUpData.ClearTakeDamage();

		scene.chargeSkillList.RemoveSpCountdown();

		// プレイヤーのダメージの終了を宣言する
		scene.playerStatus.EndDamage();

		// スキルゲージのアニメーションの完了待ち
		yield return scene.skillGauge.SyncSkillGaugeAnime();
	}

	/// <summary>
	/// 敵の攻撃反撃フェイズのコルーチン
	/// </summary>
	private IEnumerator CoEnemyCounterAttackPhase()
	{
		// When the turn's skills cancel counters, the counter is replaced by the cancel sequence
		// and no damage is dealt.
		if (m_ParamUpData.cancel_counter)
		{
			yield return m_BattleStdCommon.CoCancelCounter();
		}
		else
		{
			// カメラアングルを変更する
			stage.stageCamera.SetCameraModeQuiz();
			yield return stage.stageCamera.WaitForCameraLatch();

			// プレイヤーのダメージの開始を宣言する
			scene.playerStatus.BeginDamage();

			// ダメージを計算する
			BattleReceiveDamageData	takeDamageData = m_BattleStdCommon.CalcReceiveDamgeSingle(m_ParamUpData, m_SpParamUpData);
			// ガッツ状態に回数チェック
			if (takeDamageData.guts)
			{
				if (scene.chargeSkillList.activateGuts == true)
				{
					takeDamageData.guts = false;
				}
				else
				{
					scene.chargeSkillList.activateGuts = true;
				}
			}

			// 敵の攻撃　反撃
			yield return CoAttackEnemy(true, takeDamageData);
			m_SpParamUpData.ClearTakeDamage();

			scene.chargeSkillList.RemoveSpCountdown();

			// プレイヤーのダメージの終了を宣言する
			scene.playerStatus.EndDamage();

			// スキルゲージのアニメーションの完了待ち
			yield return scene.skillGauge.SyncSkillGaugeAnime();
		}
	}

	/// <summary>
	/// Passed to EnemyAttack as its message callback; the log key depends only on whether the
	/// attack was a counter.
	/// </summary>
	private void EnemyAttackMessage(bool bCounterAttack, bool bCriticalBlock, uint atk)
	{
		// 戦闘ログ追加
		if (bCounterAttack == false)
		{
			AddBattleLogLabelFormat("BATTLE_STD_ATTACK_TO_PLAYER", enemyName);
		}
		else
		{
			AddBattleLogLabelFormat("BATTLE_STD_ATTACK_COUNTER_TO_PLAYER", enemyName);
		}
	}

	/// <summary>
	/// 敵の通常攻撃のコルーチン
	/// </summary>
	private IEnumerator CoAttackEnemy(bool bCounterAttack, BattleReceiveDamageData takeDamageData)
	{
		// The turn's skill list becomes the defence list, from which PlayerKnockback takes the
		// Guard entries.
		EnemyAttack cb = new EnemyAttack(
			scene, 
			stage, 
			bCounterAttack, 
			takeDamageData, 
			EnemyAttackMessage,
			m_ParamUpData,
			m_SpParamUpData,
			m_TurnData.skill
		);

		// Animation events whose first parameter is "hit" start the knockback; EnemyAttack ignores
		// any repeated hit events.
		yield return m_BattleStdCommon.unitEnemy.CoAttackBehavior(
			(ae, param) =>
			{
				if (param[0].CompareTo("hit") == 0)
				{
					cb.Callback(ae, param);
				}
			}
		);

		// 敵のアニメーションが短い場合は実行
		if (cb.hit == false)
		{
			// If the animation raised no hit event, damage is still applied, with null event data,
			// so PlayerKnockback skips the hit effects and the delay.
			cb.Callback(null, null);
		}

		// 敵のノックバックの完了待機
		yield return cb.knockbackProc;
	}

	#endregion

	/// <summary>
	/// 敵が怒り状態のチェック
	/// </summary>
	private bool IsEnemyAngry()
	{
		// Integer threshold; for example, maxHp 5000 and angry_hp 30 give 1500, so the enemy
		// becomes angry at 1500 HP or less.
		uint limitHp = scene.enemyStatus.maxHp * currentMonsterDetail.angry_hp / 100;

		if (scene.enemyStatus.currentHp <= limitHp)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// クイズバトルの勝敗チェック
	/// </summary>
	private BattleTypes.QuizBattleResult CalcQuizBattleResult()
	{
		// The player is checked first, so if both sides are at 0 HP the result is Lose.
		if (scene.playerStatus.currentHp == 0)
		{
			return BattleTypes.QuizBattleResult.Lose;
		}
		else
		if (scene.enemyStatus.currentHp == 0)
		{
			return BattleTypes.QuizBattleResult.Win;
		}

		return BattleTypes.QuizBattleResult.Yet;
	}

	private	BattleTypes.BossSerifStep	CalcBossSerifStep()
	{
		// Whole-number HP percentage; for example, maxHp 1000 and HP 295 give 29, which is Hp30,
		// while HP 5 gives 0 by truncation and picks Hp0 even though the enemy is still alive.
		uint	per = (scene.enemyStatus.currentHp * 100) / scene.enemyStatus.maxHp;

		BattleTypes.BossSerifStep	result;
		if (per == 0)
		{
			result = BattleTypes.BossSerifStep.Hp0;
		}
		else
		if (per < 30)
		{
			result = BattleTypes.BossSerifStep.Hp30;
		}
		else
		if (per < 60)
		{
			result = BattleTypes.BossSerifStep.Hp60;
		}
		else
		{
			result = BattleTypes.BossSerifStep.Entry;
		}

		return	result;
	}

	#region チュートリアル
	/// <summary>
	/// 攻撃順に見てもらう
	/// </summary>
	private void	SetTutorialAttackOrder()
	{
		// Tutorials use a fixed order with the cursor reset, so the first correct answer always
		// attacks with unit 0.
		aAttackPlayerOrder[0] = 0;
		aAttackPlayerOrder[1] = 1;
		aAttackPlayerOrder[2] = 2;
		aAttackPlayerOrder[3] = 3;
		scene.idxAttackPlayerCur = 0;
	}

	/// <summary>
	/// チュートリアルバトルメイン
	/// 基本クイズなのでほとんど飛ばす
	/// 敵は発生直後なので攻撃はしてこない
	/// </summary>
	private IEnumerator CoBattleMainTutorial1 ()
	{
		// First tutorial: scripted enemy entry, party entrance, one quiz that retries until
		// correct, a single attack from unit 0, enemy removal and a reward box, with script cuts
		// between the steps.
		SetTutorialAttackOrder();

		// 敵発生
		yield return m_BattleStdCommon.CoEntryEnemy();

		{
			TutorialScript ts = TutorialScript.GetInstance ();
			ts.Initialize ();
			// The script instance is loaded once and played one cut at a time across the following
			// steps until DestroyInstance.
			ts.LoadScript ("SceneData/Tutorial/TutorialScript/Tutorial1_1.txt");
			// 敵がやってきたよ的に喋る
			yield return ts.CoPlayCutOne();

			// カメラをプレイヤーへ動かす
			stage.stageCamera.SetCameraModeNormalPlayer();
			yield return stage.stageCamera.WaitForCameraLatch();

			// 各キャラ前進
			yield return scene.CoTutorialEnterMove();
			for (int cnt = 0; cnt < 4; cnt++)
			{
				stage.GetBattlePlayerFromViewIndex(cnt).AnimEnter();
			}

			yield return new WaitForSeconds (0.5f);
			// チュートリアル前部終了喋り
			yield return ts.CoPlayCutOne();
		}
		// The instance is destroyed before CoTutorialQuizFlow, which creates its own instances for
		// its retry lines.
		TutorialScript.DestroyInstance();

		// テスト...のクイズ
		yield return CoTutorialQuizFlow ("SceneData/Tutorial/TutorialScript/Tutorial2_0.txt", "SceneData/Tutorial/TutorialScript/Tutorial2_1.txt", 1);

		{
			TutorialScript ts = TutorialScript.GetInstance ();
			ts.Initialize ();
			ts.LoadScript ("SceneData/Tutorial/TutorialScript/Tutorial2_2.txt");
			yield return ts.CoPlayCutOne();

			// 倒して
			yield return CoPlayetAttackPhase (0);
			// Destroyed with false here, while the normal battle and the second tutorial pass
			// true.
			yield return m_BattleStdCommon.DestroyEnemy(false);

			yield return ts.CoPlayCutOne();

			// ドロップボックス出現処理
			yield return TutorialDropBox();

			// ボックスを見てみよう
			yield return ts.CoPlayCutOne();
		}

		// ボックスを開ける
		yield return TutorialOpenBox();
		TutorialScript.DestroyInstance();

		Exit();
	}

	IEnumerator	CoBattleMainTutorial2()
	{
		// Second tutorial: one quiz, then member 0's Correct skills are built and applied by hand
		// to show a fragment cutin, followed by an attack, one enemy turn, a forced full gauge
		// with a special skill, and the enemy's defeat.
		SetTutorialAttackOrder();

		// 敵発生
		yield return m_BattleStdCommon.CoEntryEnemy();

		// 英霊が強い的な話
		yield return PlayScenarioScript("SceneData/Tutorial/TutorialScript/Tutorial10_0.txt");

		// クイズ
		yield return CoTutorialQuizFlow ("SceneData/Tutorial/TutorialScript/Tutorial10_1.txt", "SceneData/Tutorial/TutorialScript/Tutorial10_2.txt", 2);

		//	発動する技術無いので、ゲージが貯まったとして
		//	必殺技クイズの効果について見てもらう
		{
			{
						BattleMemberStatus status = scene.party.GetStatusFromOrigin(0);
						// Builds the list directly from member 0's Correct conditions, and then
						// runs the same reset, charge and param-up steps as a normal correct
						// answer.
						BattleSkill.MakeActiveSkillListMemberConditionOnly(m_TurnData.skill, 0, status, QmaEnums.SkillConditionType.Correct);
						BattleSkill.SetUnuseDuplicationSkill(m_TurnData.skill);
						BattleSkill.SetNoActivateSkill(m_TurnData.skill, scene.chargeSkillList);
						if ( BattleSkill.UpdateChaegeSkillList(scene.chargeSkillList, m_TurnData.skill))
						{
						}
						yield return scene.playEffect.CoFragmentsCutin(m_TurnData.skill);
						BattleSkill.MakeMemberParamUpData(m_ParamUpData, m_SpParamUpData, m_TurnData.skill, scene.chargeSkillList, earlyAnswerBonus);
			}

			yield return PlayScenarioScript ("SceneData/Tutorial/TutorialScript/Tutorial10_3.txt");
			// The callback stops unit 0 and plays a script once it reaches the enemy, before the
			// swing.
			yield return CoTutorialPlayetAttackPhase (0, CoTutorial2AttackCallback);

			yield return PlayScenarioScript ("SceneData/Tutorial/TutorialScript/Tutorial11_1.txt");

			SoundPlayer.PlaySe("SD_TEKI_TURN");
			// The counter is decremented by hand so the enemy attack below can show the countdown.
			if (scene.enemyAttackTimer.Decrement())
			{
				//	回数効果
			}

			yield return new WaitForSeconds (0.7f);

			yield return PlayScenarioScript ("SceneData/Tutorial/TutorialScript/Tutorial11_2.txt");

			//	敵の攻撃
			yield return CoEnemyAttackPhase();
			// Reset after the scripted enemy attack, as in the normal turn.
			scene.enemyAttackTimer.Restore();

			yield return PlayScenarioScript ("SceneData/Tutorial/TutorialScript/Tutorial11_3.txt");

			//	必殺技発動
			scene.skillGauge.SetSkillGaugeMax(0);

			yield return new WaitForSeconds (1.0f);

			yield return PlayScenarioScript ("SceneData/Tutorial/TutorialScript/Tutorial11_4.txt");
			// Member 0's gauge was filled above, so its special skill can fire.
			yield return CoSpecialSkill(0);


			//	敵を倒す...
			yield return m_BattleStdCommon.DestroyEnemy(true);

			yield return PlayScenarioScript("SceneData/Tutorial/TutorialScript/Tutorial11_5.txt");
		}

		Exit();
	}

	/// <summary>
	/// MOVED_CALLBACK for the second tutorial: the unit stands still while a script plays between
	/// moving and attacking.
	/// </summary>
	IEnumerator CoTutorial2AttackCallback (BattleUnitPlayer player)
	{
		// 立ち止まる
		player.AnimNeutral ();
		//	やるだけやりました！ですよ
		yield return PlayScenarioScript("SceneData/Tutorial/TutorialScript/Tutorial11_0.txt");
	}

	/// <summary>
	/// Plays every cut of one script file, then destroys the shared instance.
	/// </summary>
	IEnumerator	PlayScenarioScript(string path)
	{
		TutorialScript ts = TutorialScript.GetInstance();
		ts.Initialize();
		ts.LoadScript(path);
		yield return ts.CoPlayCutAll();

		TutorialScript.DestroyInstance();
	}

	/// <summary>
	/// チュートリアル用のクイズフロー
	/// </summary>
	private IEnumerator	CoTutorialQuizFlow(string retryScriptPath, string forceCorrectScriptPath, int noQuiz)
	{
		#region クイズ準備(キャラ、画面)
		// Quiz UIをよしなに
		stage.stageCamera.SetCameraModeQuiz();
		#endregion

		// 2回間違えると半強制的
		int		numWrong = 0;
		// Repeats the quiz until it is answered correctly. The first wrong answer plays the retry
		// script; every later wrong answer plays the force script and sets forceCorrect, so for
		// example wrong, wrong gives a forced third attempt.
		bool	bCorrect = false;
		bool	forceCorrect = false;
		do
		{
			CoroutineOutParameter<QuizResult>	quizResult = new CoroutineOutParameter<QuizResult>();
			yield return CoExecTutorialQuiz(quizResult, noQuiz, forceCorrect);
			if (quizResult.output.judge == QuizBase.JUDGE.CORRECT )
			{
				bCorrect = true;
			}
			else
			{
				numWrong++;
				// Only the very first miss gets the retry script.
				if (numWrong < 2)
				{
					TutorialScript ts = TutorialScript.GetInstance ();
					ts.Initialize ();
					ts.LoadScript (retryScriptPath);
					yield return ts.CoPlayCutOne();
					TutorialScript.DestroyInstance();
				}
				else
				{
					TutorialScript ts = TutorialScript.GetInstance ();
					ts.Initialize();
					ts.LoadScript (forceCorrectScriptPath);
					yield return ts.CoPlayCutOne();
					TutorialScript.DestroyInstance();
					
					// From this point on, each attempt is run with forced-correct mode.
					forceCorrect = true;
				}
			}
		} while(bCorrect==false);
	}
	protected IEnumerator	CoExecTutorialQuiz(CoroutineOutParameter<BattleBase.QuizResult> result, int noQuiz, bool bForceCorrect)
	{
		QuizSearch quizsearch = QuizSearch.Instance;
		// The quiz is looked up by its number in the tutorial quiz list.
		var quizNode = quizsearch.GetQuizNodeByID(noQuiz, quizsearch.LoadQuizeNodeList(QuizSearch.TUTORIAL_QUIZ_XML));

		// The setup callback casts to QuizOX only when forcing, so a forced tutorial quiz must be
		// a QuizOX or the cast throws.
		yield return CoExecQuiz(quizNode, false, delegate(QuizBase qb){
			if (bForceCorrect)
			{
				QuizOX	qox = (QuizOX)qb;
				qox.forceCorrectMode = true;
			}
		},result,false);
	}
	private IEnumerator	TutorialDropBox()
	{
		//	報酬アイテムの生成
		type = QmaEnums.RewardRarity.Normal;
		// Creates one reward of Normal rarity from the defeated enemy.
		rewardItems = scene.rewardItemManager.CreateRewardItemsToEnemy(type,  1, m_BattleStdCommon.enemy);
		//	ドロップボックス生成
		yield return scene.rewardItemManager.CoEffectSequence1(rewardItems, type, () => {} );
	}
	private IEnumerator	TutorialOpenBox()
	{
		// Opens the box list that TutorialDropBox stored in the fields.
		yield return scene.rewardItemManager.CoEffectSequence2( rewardItems, type);
	}
	/// <summary>
	/// Tutorial attack: the damage uses an empty skill list and CoAttackPlayer gets null skills, so
	/// no PreAttack cutin plays, and cb runs after the unit reaches the enemy.
	/// </summary>
	private IEnumerator CoTutorialPlayetAttackPhase (int idxUnitAttack, MOVED_CALLBACK cb)
	{
		// カメラアングルを変更する
		stage.stageCamera.SetCameraModeNormalEnemy ();
		
		// 敵のダメージの開始を宣言する
		scene.enemyStatus.BeginDamage ();
		
		// ダメージを計算する
		BattleSendDamageData damageData = CalcGiveDamage (idxUnitAttack, false, new ActivationSkillList ());
		
		// プレイヤーの攻撃をする
		yield return CoAttackPlayer (idxUnitAttack, cb, damageData, null);
		
		// 敵のダメージの終了を宣言する
		scene.enemyStatus.EndDamage ();
		
		yield return null;
	}
	#endregion

	/// <summary>
	/// One player attack. The constructor records the unit's starting position and rotation, and
	/// the coroutines are meant to run as CoMoveToEnemy, CoAttack, then CoMoveToOrigin, which
	/// restores that pose.
	/// </summary>
	public class PlayerAttack
	{
		private int m_IdxOrigin;
		private BattleStdCommon m_BattleStdCommon;
		private GamePlayScene m_Scene;
		private GamePlayStage m_Stage;
		private BattleUnitPlayer m_Unit;
		private WeaponCategoryDetail m_WeaponCategory;
		private Vector3 m_PosOrg;
		private Quaternion m_RotOrg;

		public PlayerAttack(int idxOrigin, BattleStdCommon battleStdCommon, GamePlayScene scene, GamePlayStage stage)
		{
			m_IdxOrigin = idxOrigin;
			m_BattleStdCommon = battleStdCommon;
			m_Scene = scene;
			m_Stage = stage;
			m_Unit = stage.GetBattlePlayerFromOriginIndex(idxOrigin);
			// The weapon category decides the attack position, whether long or short, and the hit
			// counts for one and two combos.
			m_WeaponCategory = WeaponCategoryAccessor.Find(m_Unit.avatar.typeWeapon);
			m_PosOrg = m_Unit.gameObject.transform.position;
			m_RotOrg = m_Unit.gameObject.transform.rotation;
		}

		/// <summary>
		/// 敵に向かって移動するコルーチン
		/// </summary>
		public	IEnumerator	CoMoveToEnemy()
		{
			// The attack point arrays are indexed by view index, so the origin index is converted
			// first.
			int	idxView = m_Scene.party.ConvertIndexOriginToView(m_IdxOrigin);

			// 攻撃範囲設定
			Transform transTarget;
			if (m_WeaponCategory.lrange != 0)
			{
				transTarget = m_Stage.objPlayerAttackPositionsLong[idxView].transform;
			}
			else
			{
				transTarget = m_Stage.objPlayerAttackPositionsShort[idxView].transform;
			}
			Vector3 posTarget = transTarget.position;

			// 走らせて
			m_Unit.AnimRun();
			// The unit runs at 7 units per second; the return trip below uses double that speed.
			yield return m_Stage.RunGlobal(m_Unit.gameObject.transform, posTarget, speedPerSec);

			// 敵の方へ向かせる
			m_Unit.gameObject.transform.rotation = transTarget.rotation;
		}

		/// <summary>
		/// 攻撃対象から元の位置に戻るコルーチン
		/// </summary>
		public	IEnumerator	CoMoveToOrigin()
		{
			m_Unit.AnimRun();
			// After running back, the position and rotation are set exactly to the captured values
			// to remove any drift.
			yield return m_Stage.RunGlobal(m_Unit.gameObject.transform, m_PosOrg, speedPerSec * 2.0f);

			// もとの位置に戻す
			m_Unit.gameObject.transform.position = m_PosOrg;
			m_Unit.gameObject.transform.rotation = m_RotOrg;

			m_Unit.AnimNeutral();
		}

		/// <summary>
		/// 攻撃を行うコルーチン
		/// </summary>
		public	IEnumerator CoAttack(int idxOrigin, ATTACK_CALLBACK funcAtk, BattleSendDamageData damageData, System.Object cbParam, bool moreAttack)
		{
			// The hit count comes from the weapon and the combo. Short swords double it and add
			// damage only on even hits, so the number of damage-adding hits stays the same; for
			// example, hit_combo1 3 becomes 6 hits, and hits 2, 4 and 6 add damage. totalDamage is
			// then increased once by damage_total.
			int numHit;
			int numCombo;
			if (moreAttack == false)
			{
				numCombo = 1;
				numHit = (int)m_WeaponCategory.hit_combo1;
			}
			else
			{
				numCombo = 2;
				numHit = (int)m_WeaponCategory.hit_combo2;
			}

			// 短剣は二回多く攻撃する
			if (damageData.weaponType == QmaEnums.WeaponType.ShortSword)
			{
				// Odd short-sword hits play voice, sound and effect but return before any damage
				// is added.
				numHit *= 2;
			}

			bool	bAddDmg = false;
			int		cntHit = 0;
			yield return m_Unit.AttackCombo(m_WeaponCategory.anime_trigger, numCombo, (ae, param) =>
			{
				// Compared with moreAttack below, so the last-hit flag is set only on the final
				// hit of a two-combo attack.
				bool	d = true;

				if (param[0].StartsWith("hit"))
				{
					// 攻撃ボイス再生
					m_Scene.battleVoice.PlayVoiceFromOrignIndex(m_IdxOrigin, QmaEnums.BattleVoiceSituationType.Attack);

					// 斬撃ＳＥ再生
					SoundPlayer.PlaySe("SD_DAN_B_CUT");

					// エフェクト表示
					Transform effhitTrans = m_BattleStdCommon.enemy.GetHitEffectTransform();
					// The second event parameter names the hit effect created at the enemy's hit
					// transform.
					GameEffect.CreateSingle(param[1], effhitTrans);

					cntHit++;

					// 短剣の攻撃はダメージを加算しない
					if (damageData.weaponType == QmaEnums.WeaponType.ShortSword)
					{
						if ((cntHit % 2) != 0)
						{
							return;
						}
					}

					bool	bLastHit = false;
					if (cntHit == numHit)
					{
						if (moreAttack == d)
						{
							bLastHit = true;
						}
					}
					bAddDmg = true;

					// ダメージを加算する
					funcAtk(damageData, bLastHit, cbParam);

					m_BattleStdCommon.unitEnemy.AnimDamage(null);
				}
				else if (param[0].StartsWith("coin"))
				{
					
				}
			});

			// Damage is applied once after the animation when no event added it, for example when
			// the animation has no "hit" events, so the attack still lands.
			if (bAddDmg == false)
			{
				// 未加算だったら加算する
				funcAtk(damageData, false, cbParam);
			}

			// 総ダメージ計算
			BattleBase.totalDamage[idxOrigin] += damageData.damage_total;
		}

		/// <summary>
		/// Base run speed shared by all PlayerAttack instances.
		/// </summary>
		private static float			speedPerSec = 7.0f;
	}

	/// <summary>
	/// One enemy attack. Callback starts PlayerKnockback at most once on the scene, and hit and
	/// knockbackProc let the caller apply damage without an event and wait for it to finish. The
	/// damage methods are protected virtual, so a subclass can change how damage is applied.
	/// </summary>
	public class EnemyAttack
	{
		public delegate void DamageMessageCallback(bool bCounterAttack, bool bCriticalBlock, uint atk);

		protected GamePlayScene m_Scene;
		protected GamePlayStage m_Stage;
		private bool m_CounterAtk;
		private BattleReceiveDamageData	m_TakeDamageData;
		private DamageMessageCallback m_CbDamageMessage;
		private MemberParamUpData	m_ParamUpData;
		private MemberSpParamUpData	m_SpParamUpData;
		private ActivationSkillList m_SkillDefence;
		protected bool m_bHit;
		protected Coroutine m_KnockbackProcess;

		public EnemyAttack(GamePlayScene _scene, GamePlayStage _stage, bool _counterAtk, BattleReceiveDamageData takeDamageData, DamageMessageCallback _cbDamageMessage, MemberParamUpData paramUpData, MemberSpParamUpData spParamUpData, ActivationSkillList _skillDefence)
		{
			m_Scene = _scene;
			m_Stage = _stage;
			m_CounterAtk = _counterAtk;
			m_TakeDamageData = takeDamageData;
			m_CbDamageMessage = _cbDamageMessage;
			m_ParamUpData = paramUpData;
			m_SpParamUpData = spParamUpData;
			m_SkillDefence = _skillDefence;
		}

		/// <summary>敵の攻撃がプレイヤーに当たったかの確認</summary>
		public	bool	hit { get { return m_bHit; } }
		/// <summary>プレイヤーのノックバック処理</summary>
		public	Coroutine	knockbackProc	{ get { return m_KnockbackProcess; } }

		/// <summary>敵攻撃イベントのコールバック処理</summary>
		public void Callback(AnimationEvent ae, string[] param)
		{
			// ダブルヒット等対応
			if (m_bHit)
			{
				// Ignores a second hit event from the same attack animation.
				return;
			}

			m_bHit = true;
			// Started on the scene so it runs independently of the enemy's animation coroutine.
			m_KnockbackProcess = m_Scene.StartCoroutine(PlayerKnockback(ae, param));
		}

		/// <summary>
		/// プレイヤーのノックバック処理
		/// </summary>
		private IEnumerator PlayerKnockback(AnimationEvent ae, string[] param)
		{
			// Knockback order: guard check and cutin, hit effects, optional delay, damage (safe
			// when guts is active), voice and sound, knockback animation, block and reflect logs
			// with fly text, gauge gain, reflect damage, then a one-second wait.
			bool bCharaKnockback = true;

			// 全員ガードを発動
			ActivationSkillList skillGuard = null;
			if (m_SkillDefence != null)
			{
				// Guard entries come from the turn's skill list; the tutorial attack path passes
				// null and so never shows a guard.
				skillGuard = m_SkillDefence.FilterPassCondition(QmaEnums.SkillConditionType.Guard);
			}

			// 発動条件を満たしていてガッツ発動カットinでは、スキルの使用をキャンセルする
			if (m_TakeDamageData.guts == false)
			{
				if (skillGuard != null)
				{
					// When guts is not active, the guard list gets SetNoActivateGuts applied.
					BattleSkill.SetNoActivateGuts(skillGuard);
				}
			}

			// If guard entries remain, gameplay is paused during the guard cutin and the party
			// knockback animation is skipped.
			if (skillGuard != null && skillGuard.GetCountAll() > 0)
			{
				// ガッツが発動しないときには、ガードを表示する
				GameStopManager gsm = UnityEngine.Object.FindObjectOfType<GameStopManager>();
				gsm.SetStop(StopCategoryID.BATTLE_STD_SPECIAL_SKILL);
				yield return m_Scene.playEffect.CoFragmentsCutin(skillGuard);
				gsm.ReleaseStop(StopCategoryID.BATTLE_STD_SPECIAL_SKILL);

				bCharaKnockback = false;
			}

			for (int cnt = 0; cnt < 4; cnt++)
			{
				BattleUnitPlayer unit = m_Stage.GetBattlePlayerFromOriginIndex(cnt);

				if (param != null)
				{
					// Hit effects are emitted only when called from an animation event; the
					// fallback call passes null.
					unit.EmmitEffect(param);
				}
			}

			// 遅延値を取る
			float delay = 0;
			// A fourth event parameter holds a delay in seconds that is waited before the damage
			// is applied, for example "0.2".
			if (param != null && param.Length >= 4)
			{
				delay = float.Parse(param[3]);
				yield return new WaitForSeconds(delay);
			}

			// With guts active, damage goes through the safe path and the guts icon is removed.
			if (m_TakeDamageData.guts)
			{
				// ガッツ発動中はセーフティーです。落ちないぬ。
				AddDamgagePlayerSafe((int)m_TakeDamageData.damage);
				m_Scene.buffIconManager.RemoveGuts();
			}
			else
			{
				AddDamgagePlayer((int)m_TakeDamageData.damage);
			}

			// ダメージボイス・ＳＥの再生
			m_Scene.battleVoice.PlayVoiceRandom(QmaEnums.BattleVoiceSituationType.Damage);
			SoundPlayer.PlaySe("SD_DAN_B_HIT");

			if (bCharaKnockback)
			{
				for (int cnt = 0; cnt < 4; cnt++)
				{
					BattleUnitPlayer unit = m_Stage.GetBattlePlayerFromOriginIndex(cnt);
					unit.AnimDamage();
				}
			}

			// ダメージ表示
			{
				// The block percentage shown is the larger of the normal and special values; for
				// example, 20 and 35 show 35.
				uint per = (uint)m_ParamUpData.damage_block_per;
				bool isExecBlock = (per != 0);
				bool isExecReflect = (m_ParamUpData.damage_reflect_per > 0);
				if (m_SpParamUpData != null)
				{
					if (m_SpParamUpData.damage_block > per)
					{
						per = (uint)m_SpParamUpData.damage_block;
					}
					if (m_SpParamUpData.damage_block > 0)
					{
						isExecBlock = true;
						// A special block or reflect clears its fly-text standby flag.
						m_Stage.flyTextStandby.blockStandby = false;
					}
					if (m_SpParamUpData.damage_reflection > 0)
					{
						isExecReflect = true;
						m_Stage.flyTextStandby.reflectStandby = false;
					}
				}

				// One log line is written: block and reflect, block only, or reflect only.
				if (isExecBlock && isExecReflect)
				{
					m_Scene.AddBattleLog(QmaTable.StringAccessor.GetInstance().Get("BATTLE_STD_EXECUTION_BLOCK_REFLECT"));
				}
				else if (isExecBlock)
				{
					m_Scene.AddBattleLog(QmaTable.StringAccessor.GetInstance().Get("BATTLE_STD_EXECUTION_BLOCK"));
				}
				else if (isExecReflect)
				{
					m_Scene.AddBattleLog(QmaTable.StringAccessor.GetInstance().Get("BATTLE_STD_EXECUTION_REFLECT"));
				}

				m_Stage.DamageFlyTextToPlayer(m_TakeDamageData.damage, per, m_TakeDamageData.guts);

				// The block flag is passed as bCriticalBlock and the damage as atk.
				m_CbDamageMessage(m_CounterAtk, isExecBlock, m_TakeDamageData.damage);
			}

			// ダメージが来たらスキルゲージを貯める
			if (m_TakeDamageData.skillGram != null)
			{
				// Taking damage adds each skillGram entry to the gauge of the slot with the same
				// index.
				for (int cnt = 0; cnt < m_TakeDamageData.skillGram.Length; cnt++)
				{
					m_Scene.skillGauge.AddSkillGauge(cnt, (int)m_TakeDamageData.skillGram[cnt]);
				}
			}

			// 反射ダメージ処理
			if (m_TakeDamageData.reflect_damage > 0)
			{
				// Reflected damage goes to the enemy through its own Begin and End damage bracket,
				// with fly text and effect on the BattleStdCommon found in the scene.
				BattleStdCommon battleStdCommon = UnityEngine.Object.FindObjectOfType<BattleStdCommon>();
				AddDamageEnemy((int)m_TakeDamageData.reflect_damage);

				GameFlyTextPlayer.ElementInfo info = new GameFlyTextPlayer.ElementInfo();
				info.reflection = true;
				info.damage = m_TakeDamageData.reflect_damage;
				battleStdCommon.DamageFlyTextToEnemy(info, false);

				GameEffect.CreateSingle("Prefab/sp/sp_reflection_attack", battleStdCommon.enemy.GetHitEffectTransform());
			}

			// 攻撃終了待機
			yield return new WaitForSeconds(1.0f);
		}

		/// <summary>プレイヤーにダメージを与える</summary>
		virtual protected void AddDamgagePlayer(int damage)
		{
			m_Scene.playerStatus.AddDamage(damage);
		}
		/// <summary>プレイヤーにセーフティーのダメージを与える</summary>
		virtual protected void AddDamgagePlayerSafe(int damage)
		{
			m_Scene.playerStatus.AddDamageSafe(damage);
		}
		/// <summary>敵にダメージを与える</summary>
		virtual protected	void AddDamageEnemy(int damage)
		{
			// Wrapped in Begin and End because reflect damage happens outside the enemy damage
			// bracket of a player attack.
			m_Scene.enemyStatus.BeginDamage();
			m_Scene.enemyStatus.AddDamage(damage);
			m_Scene.enemyStatus.EndDamage();
		}
	}

	/// <summary>
	/// Optional step that CoAttackPlayer runs after the unit reaches the enemy and before the
	/// swing; it receives the attacking unit.
	/// </summary>
	public	delegate IEnumerator	MOVED_CALLBACK(BattleUnitPlayer player);
}
