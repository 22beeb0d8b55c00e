/*
 * Runs the "pierce with the lance" continuous-quiz event on top of BattleContinuousQuiz. Start
 * waits for the base setup, then draws the lance pattern and the quota from master-data
 * probability tables, builds the event area and launches CoScenario. CoScenario sequences the
 * camera changes, the lance animations, the quiz, the result effects and the reward drop, then
 * exits. Each answer result updates the correct count, and in single mode it is also copied into
 * four player progress slots. RunPause is installed as the hit callback, so a trap hit halts a
 * player's run coroutine and later restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
  連続クイズイベント「槍でつらぬけ」
  主な処理の記述
 */
public class BattleLance : BattleContinuousQuiz
{
  /**
     マスタデータのキー
   */
  public static class MasterDataKey
  {
    /// 槍の刺さる位置・角度
    public const string Pattern = "pattern";
    /// クイズの問題数
    public const string Quota = "quota";
    /// ごほうびの数
    public const string Reward = "rewardNum";
    public const string TreasureType = "treasureType";
  }

  /**
     槍の種類
   */
  public enum EventPattern
  {
    Fall,       // 落ちてくる
    Protrude,   // 下から飛び出す
  }

  [Header("槍オブジェクト")]
  [SerializeField]
  private EventAreaProp _objLanceOver;
  [SerializeField]
  private EventAreaProp _objLanceUnder;
  [Header("槍のにぎやかしモーション後にクイズをはじめるまでの遅延時間")]
  [SerializeField]
  private float _delayTimeOfQuestion;

  [Space(10)]
  [Header("イベント待ち時間")]

  [Header("開始")]
  [Header("歩きから立ち止まった後、カメラがクイズ時状態になるまでの時間")]
  [SerializeField]
  private float _delayTimeOfChangingCamModeQuiz = 0.5f;
  [Header("槍のにぎやかしモーション後にビックリマークが出るまでの遅延時間")]
  [SerializeField]
  private float _delayTimeOfPlayerSurprised = 0.4f;
  [Header("ビックリマーク表示後に「○問正解(ry」を出すまでの遅延時間")]
  [SerializeField]
  private float _delayTimeOfPurposeFlyText = 0.6f;

  [Space(5)]

  [Header("クイズ終了後")]
  [Header("槍に刺さった後、全員同じ位置に走り始めるまでの遅延時間")]
  [SerializeField]
  private float _delayTimeOfCongregatePlayers = 1.5f;

  [Space(5)]

  [Header("罠よけるタイミング")]
  [Header("罠をよけるとき走りモーションをとめるまでの調整時間")]
  [SerializeField]
  private float _adjustTimeOfRunPause = 0.2f;
  [Header("罠をよけるとき走りモーションをとめている時間")]
  [SerializeField]
  private float _pauseTimeOfRun = 1.2f;


  /// <summary>
  /// Set by CalcEventPattern; Fall selects _objLanceOver as the prop and any other value selects
  /// _objLanceUnder.
  /// </summary>
  private EventPattern _pattern;  // 槍のパターン


  /**
     開始前の設定
   */
  private IEnumerator Start()
  {
    // 親クラスのStart実行
    yield return base.Start();

    // Must run before CoScenario starts, because it sets _quizQuota and _eventArea, which the
    // scenario and BeforeQuestionEffect read.
    CalcEventPattern();

    // 槍の調整
    // 親子構造のローカル座標を初期化しないと、起動時に槍が飛んで来たときめっちゃ回転します
    _objLanceOver.transform.localPosition = _objLanceOver.transform.parent.InverseTransformPoint(new Vector3(0, 0, 0));

    // 罠をよけるときのランモーションの処理
    this.HitCallback = this.RunPause;
    // 起動
    StartCoroutine(CoScenario());

    yield return null;
  }

  /// 毎フレーム
  private void Update()
  {
    base.Update();
  }

  /**<summary>プレイヤーが罠に当たった時のリアクションの制御</summary>
  */
  private IEnumerator RunPause(BattleUnitPlayer player, PlayerProgress progress)
  {
    // 一瞬ランを止めて
    yield return new WaitForSeconds(_adjustTimeOfRunPause);
    // The run is stopped only after the adjust delay, so the player keeps running briefly before
    // freezing for the hit reaction.
    StopCoroutine(progress._runHandle);

    // のけぞり中停止中の時間
    yield return new WaitForSeconds(_pauseTimeOfRun);

    // ランを再開してほしい
    player.AnimRun();
    // Restarts the same run handle that was stopped above, after the run animation is set again.
    StartCoroutine(progress._runHandle);
    yield break;
  }

  /**<summary>クイズの回答結果の処理</summary>
  */
  protected override void OnQuizAnswerResult(QuizBase.JUDGE judge)
  {
    // クイズ正解をタイムアップ前にしていたら、正解数を増やす
    if (judge == QuizBase.JUDGE.CORRECT)
      _quizCorrectCnt++;
    // Kept so SyncPlayersProgressSingle can copy it into every slot, which then resets it to
    // NOT_INPUT.
    _judgeWork = judge;

    // Multiではプレイヤーの各回答をサーバがリレーしてくれるので
    // それを受け取った段階で同期プロパティに追加される

    // Single時は４人分追加しておく
    if (!multiMode)
      SyncPlayersProgressSingle();

    // CorrectCountを反映
    SetCorrectCount(_quizCorrectCnt);
  }

  private void SyncPlayersProgressSingle()
  {
    // A fixed count of four slots; _eachPlayerProgress needs at least four entries.
    for (int idx = 0; idx < 4; ++idx)
    {
      PlayerProgress progress = _eachPlayerProgress[idx];
      // Example: with quota 3 and 4 correct answers, _dest becomes 3 while _correctCnt stays 4.
      progress._dest = Mathf.Min(_quizCorrectCnt, _quizQuota); // 目的地は quota で切り捨て
      progress._correctCnt = _quizCorrectCnt;
      progress._judge = _judgeWork;
    }

    _judgeWork = QuizBase.JUDGE.NOT_INPUT;
  }

  private IEnumerator CoScenario()
  {
    // カメラまわりの演出
    stage.stageCamera.SetCameraModeNormalPlayer();
    yield return MoveEventArea();
    // マスタで設定した槍が飛んでくるまでの時間調整
    yield return new WaitForSeconds(_delayTimeOfChangingCamModeQuiz);
    // カメラマネージャーにクイズイベントであること伝えて、クイズカメラ演出に切り替える
    stage.stageCamera.SetCameraModeQuiz();
    // 槍でつらぬけモーション
    yield return ShakeScreen();
    // 槍が刺さる前のエフェクト
    yield return BeforeQuestionEffect();
    // ゲーム開始
    yield return StartSyncProgress();
    // Progress sync is started before the questions and stopped after them, bracketing the whole
    // quiz.
    yield return Question(_quizQuota, 30f, 10001);
    yield return StopSyncProgress();

    // リザルト演出とかもろもろ
    yield return ResultEffect();
    yield return new WaitForSeconds(1f);
    // WELL DONE！が出てくるやつ
    StartWordAnimation();
    yield return new WaitForSeconds(3f);


    // 終了通知
    uint rewardNum = _successCnt > 0 ? BattleEventBase.s_FixedNum : 0;
    SetOutput(QmaEnums.EventResult.RewardEvent, BattleEventBase.EventBattleType.NoBattle, rewardNum);

    // 報酬演出
    if (rewardNum > 0)
    {
      yield return scene.rewardItemManager.CoFallRewardItem(BattleEventBase.s_BoxRarity, (int)rewardNum, () => { });
    }

    // 終了処理
    RemovePlayerColliders();
    Exit();
  }

  /// イベントの特殊ルールを事前に計算
  private void CalcEventPattern() {
    // The pattern comes from the weighted table under the "pattern" key.
    _pattern = eventParameter.CalcProbTable<EventPattern>(MasterDataKey.Pattern);
    // クオータ
    var quotaTable = new Dictionary<QuizQuota, int>() {
      { QuizQuota.Two, 2 },
      { QuizQuota.Three, 3 },
    };
    var quota = eventParameter.CalcProbTable<QuizQuota>(MasterDataKey.Quota);
    // Only Two and Three are mapped; any other drawn QuizQuota makes the indexer throw
    // KeyNotFoundException.
    _quizQuota = quotaTable[quota];

    // 槍
    EventAreaProp prop = _pattern == EventPattern.Fall ? _objLanceOver : _objLanceUnder;
    _eventArea = new QuotaEventArea(_propHolder, _quizQuota, prop);
    // The new area's parent is placed at the prop holder's start position.
    _eventArea._eventAreaParent.transform.localPosition = _propHolderStartPos.localPosition;
  }

  private IEnumerator BeforeQuestionEffect()
  {
    // 全ての槍をスライド移動させる
    foreach (var item in _eventArea._propAreas)
    {
      for(int i = 0; i < item.Length; ++ i)
      {
        // Every prop in every area gets the "always" trigger; each one must carry an Animator, or
        // GetComponent returns null and SetTrigger fails.
        item[i].GetComponent<Animator>().SetTrigger("always");
      }
    }

    // 主人公がビックリする
    yield return new WaitForSeconds(_delayTimeOfPlayerSurprised);
    stage.PlayerSurprised();

    yield return new WaitForSeconds(_delayTimeOfPurposeFlyText);
    // 指定数正解してくださいの文字表示
    string formated = string.Format(GetString("EVENT_LANCE_MESSAGE_PURPOSE2"), _quizQuota);
    AddBattleLog(formated);
    // 問題数ぶん槍を発射させる
    foreach (var item in _eventArea._propAreas)
    {
      for (int i = 0; i < item.Length; ++i)
      {
        // The "question" trigger is sent only after the surprise reaction and the purpose message
        // have been shown.
        item[i].GetComponent<Animator>().SetTrigger("question");
      }
    }
  }
}
