using UnityEngine;

/// <summary>
/// バトルイベントスクリプト使用コマンド基底クラス
/// </summary>
public class BattleEventCommandsBase
{
    /// <summary>
    /// The base class does nothing; a subclass overrides only the commands its battle supports.
    /// </summary>
    public BattleEventCommandsBase()
    {
    }

	/// <summary>
	/// ランダムな値を取得する
	/// </summary>
	/// <param name="min"></param>
	/// <param name="max"></param>
	public virtual float Random(float min, float max)
	{
		// The default ignores the range and always returns 0.
		return 0.0f;
	}

	/// <summary>
	/// 一定時間待機する
	/// </summary>
	/// <param name="time"></param>
	public virtual void Wait(float time)
	{
	}

	/// <summary>
	/// 歩行開始
	/// </summary>
	public virtual void Walk()
	{
	}

	/// <summary>
	/// 歩行停止
	/// </summary>
	public virtual void Neutral()
	{
	}

	/// <summary>
	/// アセットバンドル延長パスからプロップを生成する
	/// output:name
	/// </summary>
	/// <param name="relativePath"></param>
	/// <param name="name"></param>
	public virtual void CreateProp(string relativePath, string name)
	{
	}
	
	/// <summary>
	/// プロップの座標設定
	/// </summary>
	/// <param name="name"></param>
	/// <param name="anchorPositionName"></param>
	public virtual void SetPropPosition(string name, string anchorPositionName)
	{
	}

	/// <summary>
	/// Sets the prop position from explicit coordinates instead of a named anchor.
	/// </summary>
	public virtual void SetPropPositionMT(string name, Vector3 position)
	{
	}
	
	/// <summary>
	/// プロップの回転設定
	/// </summary>
	/// <param name="name"></param>
	/// <param name="rot"></param>
	public virtual void SetPropRotation(string name, Vector3 rot)
	{
	}
	
	/// <summary>
	/// プロップの表示設定
	/// </summary>
	/// <param name="name"></param>
	/// <param name="isActive"></param>
	public virtual void ChangeActive(string name, bool isActive)
	{
	}

	/// <summary>
	/// プロップ移動
	/// </summary>
	/// <param name="anchorPositionName"></param>
	/// <param name="speedPerSec"></param>
	/// <param name="isEnableQuaternion"></param>
	public virtual void MoveTo(string name, string anchorPositionName, float speedPerSec, bool isEnableQuaternion)
	{
	}

	/// <summary>
	/// Moves to explicit coordinates; the speed and flag mean the same as in MoveTo.
	/// </summary>
	public virtual void MoveToMT(string name, Vector3 position, float speedPerSec, bool isEnableQuaternion)
	{
	}

	/// <summary>
	/// アニメーション設定
	/// </summary>
	/// <param name="name"></param>
	/// <param name="trigger"></param>
	public virtual void SetAnimationTrigger(string name, string trigger)
	{
	}

	/// <summary>
	/// フォーマットされた文字列を生成する
	/// </summary>
	/// <param name="format"></param>
	/// <param name="args"></param>
	public virtual void FormatText(string format, params string[] args)
	{

	}

	/// <summary>
	/// セリフ設定
	/// </summary>
	/// <param name="args"></param>
	public virtual void SetSerifText(params string[] args)
	{

	}

	/// <summary>
	/// ログ設定
	/// </summary>
	/// <param name="format"></param>
	/// <param name="args"></param>
	public virtual void SetBattleLog(string format, params string[] args)
	{
	}
	
	/// <summary>
	/// 通常クイズ実行
	/// </summary>
	public virtual void ExecuteNormalQuiz()
	{
	}

	/// <summary>
	/// 指定ランクのクイズ実行
	/// </summary>
	/// <param name="difficulty"></param>
	public virtual void ExecuteQuizWithDifficulty(string difficulty)
	{
	}

	/// <summary>
	/// カメラの設定を変更する
	/// </summary>
	/// <param name="mode"></param>
	public virtual void SetCameraMode(string mode)
	{
	}

	/// <summary>
	/// PT2択実行
	/// </summary>
	/// <param name="msg"></param>
	/// <param name="choice1"></param>
	/// <param name="choice2"></param>
	public virtual void ExecutePtChoices2(string msg, string choice1, string choice2)
	{
	}

	/// <summary>
	/// 先行入力での選択結果を取得
	/// </summary>
	public virtual string GetPrecedingResultChoice()
	{
		// The default returns null, meaning no choice was recorded.
		return null;
	}

	/// <summary>
	/// 先行入力での回答結果を取得
	/// </summary>
	public virtual string GetPrecedingResultAnswer()
	{
		// The default returns null, meaning no answer was recorded.
		return null;
	}

	/// <summary>
	/// 通常バトルを実行
	/// </summary>
	public virtual void ExecuteNormalBattleFunction()
	{
	}

	/// <summary>
	/// クイズ結果演出の開始
	/// </summary>
	public virtual void ExecuteQuizResultEffect()
	{
	}

	/// <summary>
	/// 報酬演出
	/// </summary>
	public virtual void FallTreasureBox()
	{
	}

	/// <summary>
	/// イベント終了
	/// </summary>
	public virtual void ExitEvent()
	{
	}

	/// <summary>
	/// パーティ全体モーションの実行
	/// </summary>
	public virtual void PlayPartyMotion(string type)
	{
	}

	/// <summary>
	/// SE再生
	/// </summary>
	/// <param name="symbol"></param>
	public virtual void PlaySe(string symbol)
	{
	}

	/// <summary>
	/// 冒頭演出
	/// </summary>
	/// <param name="relativePath"></param>
	/// <param name="name"></param>
	/// <param name="srcPosName"></param>
	/// <param name="destPosName"></param>
	/// <param name="speedPerSec"></param>
	/// <param name="isEnableQuaternion"></param>
	public virtual void Prologue(string relativePath, string name, string srcPosName, string destPosName, float speedPerSec, bool isEnableQuaternion)
	{
	}

	/// <summary>
	/// 画面振動
	/// </summary>
	/// <param name="type"></param>
	public virtual void ShakeScreen(uint type)
	{
	}

	/// <summary>
	/// ボスなどを煙幕で隠す
	/// </summary>
	/// <param name="objName"></param>
	public virtual void VanishWithSmokeEffect(string objName)
	{
	}

	/// <summary>
	/// 自キャラのフライテキスト
	/// </summary>
	/// <param name="message"></param>
	public virtual void FlyTextToPlayer(string message)
	{
	}

	/// <summary>
	/// 敵キャラのフライテキスト
	/// </summary>
	/// <param name="message"></param>
	public virtual void FlyTextToEnemy(string message)
	{
	}

	/// <summary>
	/// モデルのフェードアウト
	/// </summary>
	/// <param name="objName"></param>
	/// <param name="fadeTime"></param>
	public virtual void FadeOutModel(string objName, float fadeTime)
	{
	}

	/// <summary>
	/// スプライトのフェードアウト
	/// </summary>
	/// <param name="objName"></param>
	/// <param name="fadeTime"></param>
	public virtual void FadeOutSprite(string objName, float fadeTime)
	{
	}

	/// <summary>
	/// モデルのフェードイン
	/// </summary>
	/// <param name="objName"></param>
	/// <param name="fadeTime"></param>
	public virtual void FadeInModel(string objName, float fadeTime)
	{
	}

	/// <summary>
	/// スプライトのフェードイン
	/// </summary>
	/// <param name="objName"></param>
	/// <param name="fadeTime"></param>
	public virtual void FadeInSprite(string objName, float fadeTime)
	{
	}

	/// <summary>
	/// 必殺技ゲージ増加
	/// </summary>
	public virtual void AddSpGauge()
	{
	}

	/// <summary>
	/// 必殺技ゲージ減少
	/// </summary>
	public virtual void SubSpGauge()
	{
	}

	/// <summary>
	/// プレイヤーのHP全回復
	/// </summary>
	public virtual void PlayerHpRecover()
	{
	}

	/// <summary>
	/// 攻撃された時のHP減少演出
	/// プレイヤーのHPが1未満にならない
	/// </summary>
	public virtual void PlayerHpDamageSafe()
	{
	}
}
