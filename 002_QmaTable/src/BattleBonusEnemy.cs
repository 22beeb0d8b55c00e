/*
 * Runs a bonus-enemy event. After the base start, it plays the walking scene with its sound for a
 * serialized wait, switches to the enemy camera and fights one battle event. It then reports a
 * reward of the fixed amount if the battle was cleared and 0 if it failed, and exits.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using QmaEnums;
using QmaTableTypes;

public class BattleBonusEnemy : BattleEventBase
{
    [Header("時間調整")]

    [SerializeField, Header("最初の歩いてる時間の待ち時間")]
    private float _waitTimeOfWalk;

    /// <summary>
    /// イベントパターンを抽選する.
    /// </summary>
    private void CalcEventPattern()
    {
        // 抽選なし
    }

    private IEnumerator Start()
    {
        yield return base.Start();
        CalcEventPattern();
        this.StartCoroutine(this.CoScenario());
    }

    private IEnumerator CoScenario()
    {
        //(変)ステージ用のカメラに切り替え
        stage.stageCamera.SetCameraModeNormalPlayer();

        // 進むSE再生
        stage.RunScene();
        // 最初の歩いてる時間
        yield return new WaitForSeconds(this._waitTimeOfWalk);
        // 進むSE停止
        stage.NeutralScene();

        //(変)バトルの時に視点が変わるので
        //(変)ステージ用のカメラに切り替え
        stage.stageCamera.SetCameraModeNormalEnemy();

        //バトル開始処理
        yield return CoExecBattleEventEnemy(1);

        // Reads the static result left by the battle that CoExecBattleEventEnemy just ran.
        var rewardNum = BattleBase.battleResult == BattleBase.BattleResult.Clear ? s_FixedNum : 0;
        SetOutput( QmaEnums.EventResult.RewardBattle, EventBattleType.Level1, (uint)rewardNum );
        this.Exit();

        yield break;
    }
}
