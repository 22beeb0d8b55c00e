/*
 * Runs a saw-trap quiz event. After the base start, the quota is fixed at 2 and a QuotaEventArea
 * is built with the saw prop at the holder's start position. RunPause is registered as the hit
 * callback. The scenario runs the area in, shakes the screen and switches the props from their
 * idle trigger to their question trigger. It asks the quota's questions inside synced progress and
 * plays the result effects. It then falls reward boxes only when at least one success was counted.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// イベントバトル・のこぎり
/// </summary>
public class BattleSawtooth : BattleContinuousQuiz
{
    public enum EventPattern
    {
        None,
    }
    [Header("のこぎりオブジェクト")]
    [SerializeField] private EventAreaProp _objSaw;

    private EventPattern _pattern;


    private IEnumerator Start()
    {
        yield return base.Start();          // ★重要

        CalcEventPattern();
        // The counter is reset only after the base start has finished.
        _quizCorrectCnt = 0;

        HitCallback = RunPause;

        StartCoroutine(CoScenario());
    }

    protected override void OnQuizAnswerResult(QuizBase.JUDGE judge)
    {
        base.OnQuizAnswerResult(judge);
        if (judge == QuizBase.JUDGE.CORRECT) _quizCorrectCnt++;
        // In multi mode the judge is stored for later use. Otherwise each player's progress gets
        // the count capped at the quota: with quota 2 and 3 correct answers it receives 2 and 3.
        if (multiMode) _judgeWork = judge;
        else foreach (PlayerProgress progress in _eachPlayerProgress) progress.SetParameter(Mathf.Min(_quizCorrectCnt, _quizQuota), _quizCorrectCnt, judge);
        SetCorrectCount(_quizCorrectCnt);
    }

    private void CalcEventPattern()
    {
        _pattern = EventPattern.None;
        _quizQuota = 2;
        // One column of props is built per quota entry.
        _eventArea = new QuotaEventArea(_propHolder, _quizQuota, _objSaw);

        _eventArea._eventAreaParent.transform.localPosition = _propHolderStartPos.localPosition;
    }
    
    /// <summary>
    /// シナリオ
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoScenario()
    {
        stage.stageCamera.SetCameraModeNormalPlayer();
        stage.RunScene();
        yield return MoveEventArea();
        stage.NeutralScene();
        yield return new WaitForSeconds(.5f);

        stage.stageCamera.SetCameraModeQuiz();
        yield return ShakeScreen();
        
        yield return BeforeQuestionEffect();

        // クイズに行く。
        yield return StartSyncProgress();

        // Asks _quizQuota questions, passing 30.0f and 10001 along with the count.
        yield return Question(_quizQuota, 30.0f, 10001);

        yield return StopSyncProgress();

        yield return ResultEffect();

        yield return new WaitForSeconds(1.0f);

        StartWordAnimation();
        yield return new WaitForSeconds(3.0f);

        // Any success gives the fixed reward count; no success gives zero.
        uint rewardNum = _successCnt > 0 ? s_FixedNum : 0;

        SetOutput(QmaEnums.EventResult.RewardEvent, EventBattleType.NoBattle, rewardNum);

        if (rewardNum > 0)
        {
            yield return scene.rewardItemManager.CoFallRewardItem(s_BoxRarity, (int)rewardNum, () => { });
        }

        RemovePlayerColliders();
        Exit();
    }

    /// <summary>
    /// プレイヤーの進行を一時停止する。
    /// </summary>
    /// <param name="player"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    private IEnumerator RunPause(BattleUnitPlayer player, PlayerProgress progress)
    {
        yield return new WaitForSeconds(.2f);
        // Halts the player's run coroutine, waits one second, plays the run animation and passes
        // the same handle back to StartCoroutine.
        StopCoroutine(progress._runHandle);
        yield return new WaitForSeconds(1.0f);
        player.AnimRun();

        StartCoroutine(progress._runHandle);
        yield break;
    }

    private IEnumerator BeforeQuestionEffect()
    {
        // All props get "always", then "question" after the 0.4 + 0.6 second surprise beat.
        foreach (var areaArray in _eventArea._propAreas) // Quota数（縦の列の数）
        {
            for (int i = 0; i < areaArray.Length; i++) // 横の列の数
            {
                areaArray[i].GetComponent<Animator>().SetTrigger("always");
            }
        }

        yield return new
            WaitForSeconds(.4f);

        stage.PlayerSurprised();
        yield return new WaitForSeconds(.6f);

        foreach (var areaArray in _eventArea._propAreas) // Quota数（縦の列の数）
        {
            for (int i = 0; i < areaArray.Length; i++) // 横の列の数
            {
                areaArray[i].GetComponent<Animator>().SetTrigger("question");
            }
        }
    }
}
