/*
 * Runs a treasure-chest battle event as a single coroutine scenario. Start picks a pattern from
 * the event's probability tables, spawns the chest and wires the trap animation callbacks, then
 * runs co_scenario. The chest rolls up to the player, who may leave it or open it; the chosen
 * pattern then leads to a reward, a quiz-gated lock, a trap, an alarm battle or a mimic. Trap
 * damage is stored in the shared damage field before any animation fires and is applied once from
 * the animation-event callbacks. cntHit and cntResult count per-member trap hits and finishes so
 * the scenario knows when every member is done.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Random = UnityEngine.Random;

public class BattleTakarabako : BattleEventBase
{
	[SerializeField]
	private Canvas	uiCanvas;
	[SerializeField]
	private GameEventFlyText flytext;
	[SerializeField]
	private Transform	transFlyTextPlayer;
	[SerializeField]
	private Transform	transFlyTextEnemy;

	[Header("イベントパターン")]
	[SerializeField]
	private Pattern pattern = Pattern.PatternA_Normal;

	// 成功（報酬付宝箱）
	[Header("宝箱オブジェクト")]
	[SerializeField]
	private GameObject[]						objTakarabakos = new GameObject[3];
	[Header("表示する宝箱種別")]
	[SerializeField]
	private QmaEnums.RewardRarity				idxTakarabako = QmaEnums.RewardRarity.Normal;

	[Header("宝箱移動開始・終了位置")]
	[SerializeField]
	private Transform							posTakarabakoStart;
	[SerializeField]
	private Transform							posTakarabakoEnd;
	
	[Header("2個目以降に降らせる宝箱位置")]
	[SerializeField]
	private List<Transform>						fallTakarabakoPositions = new List<Transform>();

	// 失敗（タライ、矢）
	[Header("失敗時のタライ")]
	[SerializeField]
	public GameObject[]							objTaraiPlayer;
	[Header("失敗時の矢")]
	[SerializeField]
	public GameObject[]							objArrowPlayer;

	// 宝箱発火
	[Header("アップグレードする宝箱")]
	[SerializeField]
	private QmaEnums.RewardRarity				idxUpgradeTakarabako = QmaEnums.RewardRarity.Iron;

	[Header("ナビキャラカットイン")]
	[SerializeField]
	private GameObject							objNaviCutin;


  [Header("報酬管理オブジェクト")]
  [SerializeField]
  private BattleRewardItemManager _btlRewardItemMng;

  [Header("演出待ち時間")]
  [Space(3)]

  [Header("開始～選択肢")]
  [Space(1)]
  [Header("宝箱発見メッセージから選択肢出すまでの時間")]
  [SerializeField]
  private float _delayTimeOfDiscoveryMsg = 1.5f;
  [Header("立ち去る選択時、歩き始めてから宝箱消失アニメーションを開始するまでの時間")]
  [SerializeField]
  private float _delayTimeOfStartVanishAnimWhenPlayerLeave = 0.71f;
  [Header("宝箱消失アニメーション再生からプレイヤー立ち止まるまでの時間")]
  [SerializeField]
  private float _playerStopTimeFromVanishAnim = 2.0f;

  [Header("鍵メッセージ～クイズ回答")]
  [Space(1)]
  [Header("鍵がかかってるメッセージ後、カメラをクイズ時に変更し始めるまでの時間")]
  [SerializeField]
  private float _startChangingCameraModeQuizFromLockedMsg = 1.0f;

  [Header("クイズ失敗～タライ")]
  [Space(1)]
  [Header("クイズ失敗後、タライが落下開始するまでの待ち時間")]
  [SerializeField]
  private float _delayTimeOfStartFallTarai = 0.5f;

  [Header("クイズ失敗～矢")]
  [Space(1)]
  [Header("クイズ失敗後、矢が発射開始されるまでの待ち時間")]
  [SerializeField]
  private float _delayTimeOfStartShootArrow = 0.5f;

  [Header("クイズ失敗～ミミック")]
  [Space(1)]
  [Header("カメラを敵注視に変更し、メッセージを表示するまでの待ち時間")]
  [SerializeField]
  private float _dispEnemyFlyTxtFromChgCamModeEnemy = 1.0f;

  [Header("クイズ回答～クイズ成功")]
  [Space(1)]
  [Header("宝箱開封アニメーション開始からSEが鳴るまでの調整時間")]
  [SerializeField]
  private float _adjustTimeOfTreasireBoxOpenSe = 0.2f;
  [Header("宝箱開封アニメーション開始から宝箱消失アニメーションを開始するまでの時間")]
  [SerializeField]
  private float _delayTimeOfStartVanishAnimWhenTreasureBallCreated = 2.0f;
  [Header("宝箱開封アニメーション開始から光球が生成されるまでの時間")]
  [SerializeField]
  private float _delayTimeOfCreateTreasureBall;

  [Header("～終了")]
  [Space(1)]
  [Header("すべての処理が終わりイベントを終了するまでの待ち時間(全パターン共通のもの)")]
  [SerializeField]
  private float _delayTimeOfAllSequenceEnd = 1.0f;


  /// <summary>
  /// The chest currently shown; replaced by the upgraded instance in the upgrade and mimic-change
  /// paths.
  /// </summary>
  private GameObject							objTakarabako;
	private Animator							animTakarabako;
	
	/// <summary>
	/// Number of trap coroutines that have finished; the tarai and arrow branches wait until it
	/// equals Const.Party.MemberMax.
	/// </summary>
	private int									cntResult = 0;
	/// <summary>
	/// Number of trap "hit" animation events received; damage is applied only on the hit that makes
	/// it equal Const.Party.MemberMax.
	/// </summary>
	private int									cntHit = 0;
	/// <summary>
	/// Trap damage for the current failure, set before the trap animation starts so the event
	/// callbacks read the right amount.
	/// </summary>
	private int									damage = 0;
	/// <summary>
	/// Stored on each quiz answer and sent to party members in the multi-mode alarm sync.
	/// </summary>
	private float								quizUseTime;


	// パターン種別
	private enum Pattern
	{
		// 成功
		PatternA_Normal,
		/// <summary>
		/// Success with a chest that visibly upgrades to the next rarity before opening.
		/// </summary>
		PatternA_Upgrade,
		
		// 失敗
		PatternB,

		// 失敗時罠
		PatternC_Tarai,
		PatternC_Arrow,
		PatternC_Explosion,
		
		// アラーム
		PatternD_Alarm,
		
		// ミミック
		PatternE_Mimic,
		/// <summary>
		/// Mimic that turns into a higher-rarity chest and still pays out.
		/// </summary>
		PatternE_MimicChange,
	}
	
	/// <summary>
	/// 冒険設定に応じたイベントパターン決定
	/// </summary>
	private void CallocEventPattern()
	{
		// Starts from the rarity shown during the adventure; the alter rolls below may lower it or
		// set an upgrade target.
		idxTakarabako = s_BoxRarity;	// 冒険中に表示された箱を継承
		// "pattern1" picks the family: 0 or any unlisted result gives plain success, 1 rolls
		// "pattern2" for a lock/trap/alarm variant, 2 gives a mimic.
		switch (eventParameter.CalcProbTable("pattern1"))
		{
			default:
			case 0:
				pattern = Pattern.PatternA_Normal;
				break;
			case 1:
				// "pattern2" results 0 to 4 map to locked, tarai, arrow, explosion and alarm;
				// unlisted results fall back to locked.
				switch (eventParameter.CalcProbTable("pattern2"))
				{
					default:
					case 0:
						pattern = Pattern.PatternB;
						break;
					case 1:
						pattern = Pattern.PatternC_Tarai;
						break;
					case 2:
						pattern = Pattern.PatternC_Arrow;
						break;
					case 3:
						pattern = Pattern.PatternC_Explosion;
						break;
					case 4:
						pattern = Pattern.PatternD_Alarm;
						break;
				}
				break;
			case 2:
				pattern = Pattern.PatternE_Mimic;
				break;
		}
		
		// Only the plain success can become the upgrade success pattern when "alter1" passes.
		if (pattern == Pattern.PatternA_Normal && eventParameter.CalcProbSingle("alter1"))
		{
			{
				// 成功（報酬付宝箱）で普通、銀のみの代替（1つ上のレアリティ表示）
				if (idxTakarabako == QmaEnums.RewardRarity.Magic)
				{
					// Magic has no higher rarity, so the shown chest drops one step and the
					// upgrade lands on Magic instead.
					idxUpgradeTakarabako = idxTakarabako;
					idxTakarabako = idxUpgradeTakarabako - 1;
				}
				else
				{
					// Otherwise the upgrade target is one step higher, for example a shown rarity
					// with value 1 upgrades to 2.
					idxUpgradeTakarabako = idxTakarabako + 1;
				}
				pattern = Pattern.PatternA_Upgrade;
			}
		}
		
		// "alter2" turns a mimic into a fake mimic that reveals a higher-rarity box and still pays out.
		if (pattern == Pattern.PatternE_Mimic)
		{
			if (eventParameter.CalcProbSingle("alter2"))
			{
				// 失敗でミミックのとき、１つ上のレアリティに見えるパターンに
				pattern = Pattern.PatternE_MimicChange;
				// Same Magic handling as the upgrade-success pattern, so the revealed chest is
				// never above Magic.
				if (idxTakarabako == QmaEnums.RewardRarity.Magic)
				{
					idxUpgradeTakarabako = idxTakarabako;
					idxTakarabako = idxUpgradeTakarabako - 1;
				}
				else
				{
					idxUpgradeTakarabako = idxTakarabako + 1;
				}
			}
		}
	}
	
	protected override IEnumerator Start()
	{
		// Hidden before anything else so the cut-in only appears when NaviCutin turns it on.
		objNaviCutin.SetActive(false);
		yield return base.Start();
		// The pattern must be chosen before instantiating, because it can change idxTakarabako.
		CallocEventPattern();
		
		// 宝箱作成
		objTakarabako = Instantiate(objTakarabakos[(int)idxTakarabako-1]);
		objTakarabako.transform.SetParent(this.transform.Find("stage_attach"));
		objTakarabako.transform.position = posTakarabakoStart.position;
		animTakarabako = objTakarabako.GetComponent<Animator>();
		// Holds the chest in its idle state while it rolls in.
		animTakarabako.SetTrigger("stop");

		// 爆発対策
		{
			AnimationEvent animHandle = objTakarabako.GetComponent<AnimationEvent>();
			// The chest's own animation events drive explosion damage through
			// EventCallbackExplosion.
			animHandle.AddEventCallback(EventCallbackExplosion);
		}


		// 失敗時罠 タライ
		for (int i = 0; i < objTaraiPlayer.Length; i++)
		{
			AnimationEvent animEvt = objTaraiPlayer[i].GetComponent<AnimationEvent>();
			// Wraps the callback with the member index i so EventCallbackArrow can tell which
			// member was hit; each trap starts inactive.
			AnimeEventCallbackWithParam evtCb = new AnimeEventCallbackWithParam(EventCallbackTarai, i);
			animEvt.AddEventCallback(evtCb.Callback);
			objTaraiPlayer[i].SetActive(false);
		}
		// 失敗時罠 矢
		for (int i = 0; i < objArrowPlayer.Length; i++)
		{
			AnimationEvent animEvt = objArrowPlayer[i].GetComponent<AnimationEvent>();
			AnimeEventCallbackWithParam evtCb = new AnimeEventCallbackWithParam(EventCallbackArrow, i);
			animEvt.AddEventCallback(evtCb.Callback);
			objArrowPlayer[i].SetActive(false);
		}


    var btlRewardItems = FindObjectsOfType<BattleRewardItemManager>();
    // Takes element 0 of the search result, replacing the serialized reference.
    _btlRewardItemMng = btlRewardItems[0];

    // Started as a separate coroutine, so Start itself finishes here.
    StartCoroutine(this.co_scenario());
	}
	
	protected override void OnQuizAnswerResult(QuizBase.JUDGE judge)
	{
		base.OnQuizAnswerResult(judge);
		// Captured on every answer; only the multi-mode alarm branch reads it.
		this.quizUseTime = m_QuizBase.GetUseTime();
	}
	
	/// <summary>
	/// シナリオ
	/// </summary>
	/// <returns></returns>
	private IEnumerator co_scenario()
	{
		stage.stageCamera.SetCameraModeNormalPlayer();
		stage.RunScene();
		
		// 宝箱を表示して、宝箱をプレイヤーのところまで転がす
		float speed = stage.stageBg.scrollSpeed;
		while (true)
		{
			float move = speed * Time.deltaTime;
			Vector3 tmpPos = posTakarabakoEnd.position - objTakarabako.transform.position;
			// Snaps to the end once the remaining distance is shorter than one frame's step, e.g.
			// speed 5 and deltaTime 0.02 give a step of 0.1, so a gap of 0.08 snaps and ends the
			// loop.
			if (tmpPos.sqrMagnitude < move * move)
			{
				// 目的地に着いたら終了
				objTakarabako.transform.position = posTakarabakoEnd.position;
				break;
			}
			// 一定値未満から進む
			objTakarabako.transform.position = objTakarabako.transform.position + tmpPos.normalized * move;
			yield return new WaitForEndOfFrame();
		}
		stage.NeutralScene();
				
		// 「宝箱発見」
		string msg = GetString("EVENT_TAKARABAKO_MESSAGE_DISCOVERY");
		SoundPlayer.PlaySe("SD_DAN_POINT");
		AddBattleLog(msg);
		yield return this.WaitWhileNull(FlyText(msg, true));

		yield return new WaitForSeconds(_delayTimeOfDiscoveryMsg);

		// 「開けますか？」
		{
			bool bOpen = false;
			string selectOpenMsg = GetString("EVENT_TAKARABAKO_SELECT_OPEN");
			string selectNotOpenMsg = GetString("EVENT_TAKARABAKO_SELECT_NOT_OPEN");

			// 上記の選択肢を表示させる「開けますか？-{0}-{1}」
			string selectQuestionMsg = GetString("EVENT_TAKARABAKO_OPEN_ASK");

			string[] choices = new string[]{selectOpenMsg, selectNotOpenMsg};
			AddBattleLogLabelFormat("EVENT_BATTLE_QUESTION_WITH_TWO_CHOICES", selectQuestionMsg, selectOpenMsg, selectNotOpenMsg);
			
			// 宝箱開封の選択肢を出し、選択を待つ
			var ptChoiceState = new CoroutineOutParameter<Dictionary<string, EventChoices.ChoiceState>>();
			var result = new CoroutineOutParameter<EventChoices.ChoiceState>();
			// Shows the open/leave choice and waits; result receives the decided choice, and
			// ptChoiceState receives each player's choice keyed by player id in multi mode.
			yield return this.CoExecChoices(this.transform, selectQuestionMsg, choices, 15f, EventChoices.ChoiceState.Choice2, result, ptChoiceState);

			// 選択結果をログに表示
			var ChoiceStringTable = new Dictionary<EventChoices.ChoiceState, string>()
			{
				{ EventChoices.ChoiceState.Choice1, selectOpenMsg },
				{ EventChoices.ChoiceState.Choice2, selectNotOpenMsg },
			};
			if(this.multiMode == true)
			{
				// Walks view indices up to the number of recorded choices and logs a player only
				// if their id has an entry.
				for(int playerIndex = 0; playerIndex < ptChoiceState.output.Count; playerIndex++)
				{
					BattleMemberStatus memberStatus = m_WsGameControl.party.GetStatusFromView(playerIndex);
					int memberPlayerIndex = m_WsGameControl.party.GetViewIndexFromPlayerId(memberStatus.idPlayer);
					if (ptChoiceState.output.ContainsKey(memberStatus.idPlayer) == true)
					{
						AddBattleLogLabelFormat("EVENT_BATTLE_PLAYER_CHOICE",
												this.scene.GetPlayerName(playerIndex), ChoiceStringTable[ptChoiceState.output[memberStatus.idPlayer]]);
					}
				}
			}
			else
			{
				// Solo mode logs the single decided choice.
				AddBattleLog(ChoiceStringTable[result.output]);
			}


			if (result.output == EventChoices.ChoiceState.Choice1)
			{
				bOpen = true;
			}

			// 開けない場合ここで終わり
			if (bOpen == false)
			{
				// Leaving: the chest vanishes and drifts right with the scroll while the party
				// walks on.
				var anim = objTakarabako.GetComponent<Animator>();
				anim.SetTrigger("vanish");
				AddBattleLogLabel("EVENT_TAKARABAKO_MESSAGE_NOT_OPEN");
				yield return new WaitForSeconds(0.1f);
				SoundPlayer.PlaySe("SD_T_VANISH");
        yield return new WaitForSeconds(_delayTimeOfStartVanishAnimWhenPlayerLeave);
				stage.WalkScene();

        float timeWalk = _playerStopTimeFromVanishAnim;
				// Moves the chest along +x each frame for _playerStopTimeFromVanishAnim seconds;
				// the check comes after the yield, so at least one frame always runs.
				while (true)
				{
					float move = speed * Time.deltaTime;
					objTakarabako.transform.position = new Vector3(objTakarabako.transform.position.x + move, objTakarabako.transform.position.y, objTakarabako.transform.position.z);
					timeWalk -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
					if (timeWalk <= 0)
					{
						break;
					}
				}
				
				SetOutput(QmaEnums.EventResult.None, EventBattleType.NoBattle);
				stage.NeutralScene();
				
				// Exits early and skips the shared end-of-event wait at the bottom.
				Exit();
				
				yield break;
			}
		}
		
		// Pattern A: no lock, the chest opens straight away, upgrading first when the pattern says
		// so.
		if (pattern == Pattern.PatternA_Normal || pattern == Pattern.PatternA_Upgrade)
		{
			// ★パターンＡ：宝箱を開けるパターン ---
			// 「鍵は掛かっていない」
			msg = GetString("EVENT_TAKARABAKO_MESSAGE_OPEN");
			SoundPlayer.PlaySe("SD_DAN_POINT");
			AddBattleLog(msg);
			yield return this.WaitWhileNull(FlyText(msg, true));
			
			if (pattern == Pattern.PatternA_Upgrade)	// 宝箱のアップグレードパターン
			{
				yield return OpenUpgrade();
			}
			else// 普通に開ける
			{
				yield return OpenTakarabako();
			}
			
			// 成功。
			SetOutput(QmaEnums.EventResult.RewardEvent, EventBattleType.NoBattle, s_FixedNum);
		}
		else if (pattern == Pattern.PatternE_Mimic)
		{
			// 初手でミミック発火
			animTakarabako.SetTrigger("enemy");
			// Waits for the mimic reveal animation before the message and battle.
			yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoEnemy");
			msg = GetString("EVENT_TAKARABAKO_MESSAGE_MIMIC");
			SoundPlayer.PlaySe("SD_DAN_POINT");
			AddBattleLog(msg);
			yield return this.WaitWhileNull(FlyText(msg, false));
			// The chest is hidden before the enemy battle starts.
			objTakarabako.SetActive(false);
			
			stage.stageCamera.SetCameraModeNormalEnemy();
			yield return CoExecBattleEventEnemy(1);

			// The reward count is zero unless the mimic battle was won.
			uint rewardNum = (BattleBase.battleResult == BattleBase.BattleResult.Clear) ? s_FixedNum : 0;
			SetOutput(QmaEnums.EventResult.RewardBattle, EventBattleType.Level1, rewardNum);
		}
		else if (pattern == Pattern.PatternE_MimicChange)
		{
			// ①１つ上のレアリティの箱到着
			
			// 初手でミミック発火させて、１つ上のレアリティ発現
			animTakarabako.SetTrigger("enemy");
			yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoEnemy");
			
			// ナビキャラ現れる
			yield return NaviCutin();
			
			// １つ上のレアリティ発現
			GameObject objUpgrade = Instantiate(objTakarabakos[(int)idxUpgradeTakarabako-1]);
			Transform stageAttach = this.transform.Find("stage_attach");
			objUpgrade.transform.SetParent(stageAttach);
			// The upgraded chest appears where the mimic's "Takarabako" child is now, converted
			// from world space into stage_attach local space.
			Transform childTakarabako = objTakarabako.transform.Find("Takarabako");
			objUpgrade.transform.localPosition = stageAttach.InverseTransformPoint(childTakarabako.position);
			Animator animUpgrade = objUpgrade.GetComponent<Animator>();
			objUpgrade.SetActive(true);
			animUpgrade.SetTrigger("enemycome");
			SoundPlayer.PlaySe("SD_T_KAKUHEN");
			yield return Utils.WaitAnimEnd(objUpgrade);

			// 古い箱とすげ替え
			objTakarabako = objUpgrade;
			animTakarabako = animUpgrade;
			idxTakarabako = idxUpgradeTakarabako;

			// 宝箱を開けた処理（宝箱オープン演出出力
			yield return OpenTakarabako();

      AddBattleLogLabel("EVENT_TAKARABAKO_MESSAGE_MIMIC_CHANGE");

      // 成功。
      SetOutput(QmaEnums.EventResult.RewardEvent, EventBattleType.NoBattle, s_FixedNum);
		}
		else
		{
			// ★パターンＢ、Ｃ、Ｄ ---
			// 施錠
			animTakarabako.SetTrigger("lock");
			SoundPlayer.PlaySe("SD_T_SWAY");
			yield return Utils.WaitAnimEnd(objTakarabako);
			
			// 鍵がかかっている
			msg = GetString("EVENT_TAKARABAKO_MESSAGE_OPEN_LOCK1");
			SoundPlayer.PlaySe("SD_DAN_POINT");
			AddBattleLog(msg);
			yield return this.WaitWhileNull(FlyText(msg, true));
			msg = GetString("EVENT_TAKARABAKO_MESSAGE_OPEN_LOCK2");
			SoundPlayer.PlaySe("SD_DAN_POINT");
			AddBattleLog(msg);
			yield return this.WaitWhileNull(FlyText(msg, true));

			// クイズ開始までに時間空ける
			yield return new WaitForSeconds(_startChangingCameraModeQuizFromLockedMsg);
			
			// クイズ開始
			stage.stageCamera.SetCameraModeQuiz();
			var quizResult = new CoroutineOutParameter<BattleBase.QuizResult>();
			// 10012u is passed as-is to the difficulty-based quiz.
			yield return CoExecQuizWithDifficulty(10012u, quizResult);
			stage.stageCamera.SetCameraModeNormalPlayer();

			// 宝箱開封する分岐
			if (quizResult.output.judge == QuizBase.JUDGE.CORRECT && pattern != Pattern.PatternD_Alarm)
			{
				// 正解
				yield return OpenTakarabako();

				// 成功。
				SetOutput(QmaEnums.EventResult.RewardEvent, EventBattleType.NoBattle, s_FixedNum);
			}
			else
			{
				// 不正解
				switch (this.pattern)
				{
					case Pattern.PatternB:
					{
					    // 手元で小さくなりながら消える
						animTakarabako.SetTrigger("vanish");
						SoundPlayer.PlaySe("SD_T_VANISH");
						yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoVanish");

						// 歩行
						yield return stage.PlayerWrong();
						break;
					}
					case Pattern.PatternC_Tarai:
					{
						// Both counters are reset before the coroutines start, because the hit
						// callbacks and the wait below rely on them starting at zero.
						cntResult = 0;
						cntHit = 0;
						// 最大HP％ * 最大HP ０－１００
						damage = (int)scene.playerStatus.maxHp * eventParameter.GetDamage("failed").GetValue(0) / 100;
						scene.playerStatus.BeginDamage();
						for (int i = 0; i < Const.Party.MemberMax; i++)
						{
							// One falling tarai per party slot; each coroutine increments
							// cntResult when its animation ends.
							StartCoroutine(this.QuizFailedTarai(i));
						}
						
						// 手元で小さくなりながら消える
						animTakarabako.SetTrigger("vanish");
						// 消えるーーーー
						yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoVanish");
						// Blocks until every tarai coroutine has reported, so EndDamage only runs
						// after all hits.
						yield return new WaitWhile(() => { return cntResult != Const.Party.MemberMax; });
						
						scene.playerStatus.EndDamage();
						AddBattleLogLabelFormat("EVENT_TAKARABAKO_MESSAGE_TARAI", damage);
						break;
					}
					case Pattern.PatternC_Arrow:
					{
						cntResult = 0;
						cntHit = 0;
						// 最大HP％ * 最大HP ０－１００
						damage = scene.playerStatus.CalcPercentDamageFromMaxHp(eventParameter.GetDamage("failed").GetValue(1));
						
						scene.playerStatus.BeginDamage();
						for (int i = 0; i < Const.Party.MemberMax; i++)
						{
							StartCoroutine(this.QuizFailedArrow(i));
						}
						// Times the shared arrow sound against the per-member coroutines, which
						// start after _delayTimeOfStartShootArrow.
						yield return new WaitForSeconds(0.5f);
						SoundPlayer.PlaySe("SD_SPEAR1");
						yield return new WaitWhile(() => { return cntResult != Const.Party.MemberMax; });
						
						scene.playerStatus.EndDamage();
						AddBattleLogLabelFormat("EVENT_TAKARABAKO_MESSAGE_ARROW", damage);
						break;
					}
					case Pattern.PatternC_Explosion:
					{
						// 最大HP％ * 最大HP ０－１００
						damage = (int)scene.playerStatus.maxHp * eventParameter.GetDamage("failed").GetValue(2) / 100;
						scene.playerStatus.BeginDamage();
						
						animTakarabako.SetTrigger("explosion");
						SoundPlayer.PlaySe("SD_DAN_IMPACT");
						yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoExplosion");
						
						scene.playerStatus.EndDamage();
						AddBattleLogLabelFormat("EVENT_TAKARABAKO_MESSAGE_EXPLOSION", damage);
						break;
					}
					case Pattern.PatternD_Alarm:
					{
						bool isOpen = false;
						// In multi mode, every member's judge and answer time are exchanged, and
						// one party-wide verdict from GetMultiModeAnswer decides whether the chest
						// opens.
						if(multiMode == true)
						{
							var choices = new PartyMemberChoices();
							choices.Setup(this.m_WsGameControl, global::QmaWsVarName.RoomEvent.WaitQuizAnswer);
							QmaHashtable data = new QmaHashtable();

							// パーティメンバーのクイズ結果を送信
							data.AddHashValue(PartyRecvData.Key.QuizJudge, (int)QuizBase.jJudge);
							data.AddHashValue(PartyRecvData.Key.QuizUseTime, quizUseTime);
							choices.SetChoices(data);
						
							// パーティメンバーの解答結果が全員分そろうまで待つ
							yield return new WaitWhile(() => {
											return choices.IsSyncFinish() == false;
										});

							PartyRecvData ptData = ParseRecvData(choices);
							List<QuizAnswerWithUseTime> ansList = new List<QuizAnswerWithUseTime>();
							for (int i = 0; i < ptData._data.Count; i++)
							{
								QuizAnswerWithUseTime setData = new QuizAnswerWithUseTime(ptData[i]);
								ansList.Add(setData);
							}
							QuizBase.JUDGE ptAnswer = QuizAnswerWithUseTime.GetMultiModeAnswer(ansList);
							isOpen = (ptAnswer == QuizBase.JUDGE.CORRECT);
						}
						else
						{
							// Solo mode uses this player's own judge.
							isOpen = (quizResult.output.judge == QuizBase.JUDGE.CORRECT);
						}

						if(isOpen == true)
						{
							// 正解
							yield return OpenTakarabako();

							// 成功。
							SetOutput(QmaEnums.EventResult.RewardEvent, EventBattleType.NoBattle, s_FixedNum);
						}
						else
						{
							// 不正解
							// 「どうやら鍵が掛けられているようだ…」
							msg = GetString("EVENT_TAKARABAKO_MESSAGE_ALARM1");
							SoundPlayer.PlaySe("SD_DAN_POINT");
							AddBattleLog(msg);
							yield return this.WaitWhileNull(FlyText(msg, true));
							
							// 「潜んで居たミミックの魔物が一斉に襲い掛かって来た！」
							animTakarabako.SetTrigger("alarm");
							SoundPlayer.PlaySe("SD_T_ALARM");
							yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoAlarm");
							
							stage.stageCamera.SetCameraModeNormalEnemy();
							yield return new WaitForSeconds(_dispEnemyFlyTxtFromChgCamModeEnemy);
							msg = GetString("EVENT_TAKARABAKO_MESSAGE_ALARM2");
							SoundPlayer.PlaySe("SD_DAN_POINT");
                            AddBattleLog(msg);
							yield return this.WaitWhileNull(FlyText(msg));
							objTakarabako.SetActive(false);
							
							yield return CoExecBattleNormalEnemy();

							// The reward count is zero unless the battle was won.
							uint rewardNum = (BattleBase.battleResult == BattleBase.BattleResult.Clear) ? s_FixedNum : 0;
							// A lost or unfinished alarm battle gives zero rewards.
							SetOutput(QmaEnums.EventResult.RewardBattle, EventBattleType.Rand, rewardNum);
						}
						break;
					}
				}
	
				// The alarm pattern has reported its result above, whether the box opened or the battle ran.
				if (this.pattern != Pattern.PatternD_Alarm)
				{
					// Every other failure ends with no reward and no battle.
					SetOutput(QmaEnums.EventResult.None, EventBattleType.NoBattle);
				}
			}
		}

    // Shared end-of-event pause for all paths except leaving.
    yield return new WaitForSeconds(_delayTimeOfAllSequenceEnd);

    objTakarabako.SetActive(false);
		Exit();
	}


	/// <summary>
	/// 失敗時罠：タライ
	/// </summary>
	/// <param name="idx"></param>
	/// <returns></returns>
	private IEnumerator QuizFailedTarai(int idx)
	{
		// Waits _delayTimeOfStartFallTarai before showing this member's tarai.
		yield return new WaitForSeconds(_delayTimeOfStartFallTarai);
		
		objTaraiPlayer[idx].SetActive(true);
		Animator anim = objTaraiPlayer[idx].GetComponent<Animator>();
		anim.SetTrigger("failed");
		// Only the first member's tarai plays the fall sound, so it is heard once per party.
		if (idx == 0)
		{
			SoundPlayer.PlaySe("SD_TARAI_FALL");
		}
		yield return Utils.WaitAnimEnd(anim, "tarai_failed");
		// Counted after the animation ends; co_scenario waits for this count to reach
		// Const.Party.MemberMax.
		cntResult ++;
		yield return null;
	}

	/// <summary>
	/// 失敗時罠：矢
	/// </summary>
	/// <param name="idx"></param>
	/// <returns></returns>
	private IEnumerator QuizFailedArrow(int idx)
	{
    yield return new WaitForSeconds(_delayTimeOfStartShootArrow);

    objArrowPlayer[idx].SetActive(true);
		Animator anim = objArrowPlayer[idx].GetComponent<Animator>();
		anim.SetTrigger("failed");
		yield return Utils.WaitAnimEnd(anim, "arrow_failed");
		// Same completion count as the tarai, read by the arrow branch's wait.
		cntResult ++;
		yield return null;
	}
	
	/// <summary>
	/// 吹き出し
	/// </summary>
	/// <param name="message"></param>
	/// <param name="bPosPlayer"></param>
	/// <returns></returns>
	private GameObject FlyText(string message, bool bPosPlayer = false)
	{
		// Anchors the bubble at the player side when bPosPlayer is true, otherwise at the enemy
		// side.
		return GameEventFlyText.Create(flytext, Vector3.zero, bPosPlayer ? transFlyTextPlayer : transFlyTextEnemy, message).gameObject;
	}

	/// <summary>
	/// 宝箱を開ける
	/// </summary>
	/// <returns></returns>
	private IEnumerator OpenTakarabako()
	{
		// 宝箱降らせ
		UtilsMath.RandomShuffle(fallTakarabakoPositions);
		Transform stageAttach = this.transform.Find("stage_attach");
		List<Animator> takarabakosList = new List<Animator>();




    // The main chest is one of the rewards, so only s_FixedNum - 1 extra chests fall, e.g. 3
    // rewards give 2 extra chests at the first two shuffled positions.
    for (uint idx = 0; idx < s_FixedNum - 1; idx ++)	// 固定数－１
		{
			GameObject obj = Instantiate(objTakarabakos[(int)idxTakarabako-1]);
			obj.transform.SetParent(stageAttach);
			obj.transform.position = fallTakarabakoPositions[(int)idx].position;
			Animator anim = obj.GetComponent<Animator>();
			anim.SetTrigger("falldown");
			SoundPlayer.PlaySe("SD_T_APPEAR");
			if(idxTakarabako == QmaEnums.RewardRarity.Magic)
			{
				SoundPlayer.PlaySe("SD_T_RARE_APPEAR1");
			}

			takarabakosList.Add(anim);
      // Spaces the drops by the reward manager's fall span.
      yield return new WaitForSeconds(_btlRewardItemMng.treasureBoxFallSpan);
    }

		// Waits only for the last dropped chest to land; with a single reward the list is empty
		// and opening starts at once.
		if (takarabakosList.Count != 0)
		{
			yield return Utils.WaitAnimEnd(takarabakosList[takarabakosList.Count-1], "takarabakoFalldown");
		}
		
		// 開封
		animTakarabako.SetTrigger("open");
		foreach(var taraboxObj in takarabakosList)
		{
			taraboxObj.SetTrigger("open");
		}
    
    yield return new WaitForSeconds(_adjustTimeOfTreasireBoxOpenSe);
    SoundPlayer.PlaySe("SD_TAKARA");
		
		// 宝を出す
		StartCoroutine(EmmitTreasureBall(objTakarabako.transform.position));
		foreach(var taraboxObj in takarabakosList)
		{
			StartCoroutine(EmmitTreasureBall(taraboxObj.gameObject.transform.position));
		}

		// Random.Range with int arguments excludes the upper bound, so the voice index is 0 to 3.
		int rand = Random.Range(0, 4);
		PlaySuccessVoice(rand);

    yield return new WaitForSeconds(_delayTimeOfStartVanishAnimWhenTreasureBallCreated);

    // 消す
    animTakarabako.SetTrigger("vanishopen");
		foreach(var taraboxObj in takarabakosList)
		{
			taraboxObj.SetTrigger("vanishopen");
		}
		SoundPlayer.PlaySe("SD_T_VANISH");
		// Returns once the main chest's vanish ends; the extra chests are not awaited.
		yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoVanishOpen");
	}
	
	private IEnumerator EmmitTreasureBall(Vector3 pos)
	{
    yield return new WaitForSeconds(_delayTimeOfCreateTreasureBall);

    var obj = treasureBallManager.Emmit(pos);
		obj._isActive = true;
		// Reads idxTakarabako after the delay, so the ball carries the rarity in effect then, and
		// the callback adds that rarity to the footer when the ball is collected.
		obj._arg = idxTakarabako;
		obj._cb = (object rewardType) =>
		{
			scene.footer.AddItem((QmaEnums.RewardRarity)rewardType);
			_btlRewardItemMng.PlayTreasureGetAnim();
		};
	}
	
	/// <summary>
	/// 上位レアリティの登場
	/// </summary>
	/// <returns></returns>
	private IEnumerator Upgrade()
	{
		// 上位レアリティMake
		GameObject objUpgrade = Instantiate(objTakarabakos[(int)idxUpgradeTakarabako-1]);
		objUpgrade.transform.SetParent(this.transform.Find("stage_attach"));
		objUpgrade.transform.position = objTakarabako.transform.position;
		Animator animUpgrade = objUpgrade.GetComponent<Animator>();
		objUpgrade.SetActive(false);
		
		// ナビキャラ現れる
		yield return NaviCutin();
	
		// シャイン
		objUpgrade.SetActive(true);
		animTakarabako.SetTrigger("shining");
		animUpgrade.SetTrigger("rarity");
		SoundPlayer.PlaySe("SD_T_KAKUHEN");
		// Magic gets an extra rare sound one second into the shine.
		if(idxUpgradeTakarabako == QmaEnums.RewardRarity.Magic)
		{
			yield return new WaitForSeconds(1.0f);
			SoundPlayer.PlaySe("SD_T_RARE_APPEAR1");
		}
		yield return Utils.WaitAnimEnd(animTakarabako, "takarabakoShining");
		yield return Utils.WaitAnimEnd(animUpgrade, "takarabakoRarityup");
	
		// すげ替え
		objTakarabako.SetActive(false);
		objTakarabako = objUpgrade;
		animTakarabako = animUpgrade;
		idxTakarabako = idxUpgradeTakarabako;
	}
	
	private IEnumerator OpenUpgrade()
	{
		AddBattleLogLabel("EVENT_TAKARABAKO_MESSAGE_RARITY_UP");

		// 上位レアリティの登場
		yield return Upgrade();
		
		// 上位レアリティを開ける
		yield return OpenTakarabako();
	}
	
	/// <summary>
	/// ナビキャラ現れる
	/// </summary>
	/// <returns></returns>
	private IEnumerator NaviCutin()
	{
		// NAVIカットイン
		objNaviCutin.SetActive(true);
		SoundPlayer.PlaySe("SD_T_CUT_IN");
		// Waits for the cut-in animation and hides it again so it can be shown later.
		yield return Utils.WaitAnimEnd(objNaviCutin);
		objNaviCutin.SetActive(false);
		yield return null;
	}
	
	/// <summary>
	/// プレイヤーを吹っ飛ばす
	/// </summary>
	/// <param name="delay"></param>
	/// <returns></returns>
	private IEnumerator PlayerKnockback(float delay)
	{
		// Skips the wait when there is no positive delay, so members react the same frame.
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		for (int i = 0; i < Const.Party.MemberMax; i ++)
		{
			stage.GetBattlePlayerFromOriginIndex(i).AnimDamage();
		}
	}
	
	
	private void EventCallbackExplosion(AnimationEvent ae, string[] param)
	{
		// Only "hit" events count; the damage stored before the explosion trigger is applied to
		// the party here.
		if (param[0].CompareTo("hit") == 0)
		{
			SoundPlayer.PlaySe("SD_DAN_IMPACT");

            scene.playerStatus.AddDamageSafe(damage);
			stage.DamageFlyTextToPlayer((uint)damage);
			// 「ウッ…」
			int voice = Random.Range(0, 4);
			PlayFailedVoice(voice);
			// Three or more params mean an effect spec, passed unchanged to every member.
			if (param.Length >= 3)
			{
				for (int i = 0; i < Const.Party.MemberMax; i++)
				{
					stage.GetBattlePlayerFromOriginIndex(i).EmmitEffect(param);
				}
			}
			
			float dur = 0f;
			if (param.Length >= 4)
			{
				// An optional fourth param gives the knockback delay in seconds, e.g. "0.3" waits
				// 0.3 s before the damage animations.
				dur = float.Parse(param[3]);
			}
			StartCoroutine(this.PlayerKnockback(dur));
		}
	}
	
	private void EventCallbackTarai(AnimationEvent ae, string[] param, object paramCb)
	{
		if (param[0].CompareTo("hit") == 0)
		{
			// The hit sound plays only on the first member's hit.
			if (cntHit == 0)
			{
				SoundPlayer.PlaySe("SD_TARAI_HIT");
			}
			cntHit ++;
			
			// Party damage is applied once, on the hit that completes the party; cntHit must have
			// been reset before the tarai started.
			if (cntHit == Const.Party.MemberMax)
			{
                scene.playerStatus.AddDamageSafe(damage);

                // 「ウワーッ！」
                int voice = Random.Range(0, 4);
				PlayFailedVoice(voice);
			}
		}
	}
	
	private void EventCallbackArrow(AnimationEvent ae, string[] param, object paramCb)
	{
		if (param[0].CompareTo("hit") == 0)
		{
			// The member index bound in Start for this arrow.
			int playerIndex = (int)paramCb;
			if (cntHit == 0)
			{
				SoundPlayer.PlaySe("SD_DAN_ARROW_2");
			}
			// Each hit animates only its own member, while the party damage waits for the last
			// arrow.
			stage.GetBattlePlayerFromOriginIndex(playerIndex).AnimDamage();
			cntHit ++;
			if (cntHit == Const.Party.MemberMax)
			{
                scene.playerStatus.AddDamageSafe(damage);
                
                // 「痛ァッ！」
                PlayFailedVoice(playerIndex);
			}
		}
	}
}
