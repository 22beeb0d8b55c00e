/*
 * Loads battle event scripts and runs them with a set of battle commands. Initialize creates a
 * QScript player once and gives it a callback that registers the command functions, so scripts can
 * call them by name. CoScriptPlay then plays queued script files one after another from asset
 * bundles. Every registered function holds the same BattleEventCommandsBase instance, so whatever
 * subclass the caller passes decides what each script call actually does. Initialize must run
 * before CoScriptPlay, or the coroutine ends at once.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// バトルイベントスクリプトエンジン
/// </summary>
public class BattleEventScriptEngine : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Folder prefix joined to each queued file name, so "boss01" becomes
	/// "SceneData/BattleEventScript/boss01".
	/// </summary>
	private const string SCRIPT_PATH = "SceneData/BattleEventScript";

	/// <summary>
	/// Created lazily by Initialize and kept for the life of this component; null until then.
	/// </summary>
	private QScript.ScriptPlayer m_scriptPlayer;

	/// <summary>
	/// Exposes the player so callers can reach it directly, for example to inspect it while a
	/// script runs.
	/// </summary>
	public QScript.ScriptPlayer Player
	{
		get
		{
			return m_scriptPlayer;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="commandsImplements"></param>
	public void Initialize(BattleEventCommandsBase commandsImplements)
	{
		// Reuses an existing player, so calling Initialize again keeps the same player but passes
		// Init a callback bound to the new commands object.
		if(m_scriptPlayer == null)
		{
			m_scriptPlayer = new QScript.ScriptPlayer();
		}

		// スクリプト関数追加
		m_scriptPlayer.Init((interpreter) => AddScriptFunction(interpreter, commandsImplements));
	}

	/// <summary>
	/// コルーチンでスクリプトを再生します
	/// </summary>
	/// <param name="scriptFileQue"></param>
	public IEnumerator CoScriptPlay(Queue<string> scriptFileQue)
	{
		// Without Initialize there is no player, so the coroutine yields nothing and leaves the
		// queue untouched.
		if (m_scriptPlayer == null)
			yield break;

		// The queue is consumed as it plays and must not be null; files play in FIFO order, and
		// entries added while the coroutine runs are picked up by this loop.
		while(scriptFileQue.Count != 0)
		{
			string scriptFile = scriptFileQue.Dequeue();
			// Yielding the Play result lets Unity nest that routine, so the next file is dequeued
			// only after this one's routine finishes.
			yield return m_scriptPlayer.Play(SCRIPT_PATH + "/" + scriptFile, QScript.ScriptPlayer.ScriptSource.AssetBundle);
		}
	}

	/// <summary>
	/// スクリプト関数を追加＃
	/// </summary>
	/// <param name="interpreter"></param>
	/// <param name="commandsImplements"></param>
	private void AddScriptFunction(QScript.Interpreter interpreter, BattleEventCommandsBase commandsImplements)
	{
		// Each entry maps a script-side function name to a wrapper that parses the arguments and
		// forwards them to the matching virtual method on commandsImplements.
		QScript.ParserFunctionManager manager = interpreter.parser.functions;
		manager.AddFunction("ランダム", new QScript.Function.Battle.RandomFunction(commandsImplements));
        manager.AddFunction("待機", new QScript.Function.Battle.WaitFunction(commandsImplements));
        manager.AddFunction("歩行開始", new QScript.Function.Battle.WalkSceneFunction(commandsImplements));
        manager.AddFunction("歩行停止", new QScript.Function.Battle.NeutralSceneFunction(commandsImplements));
        manager.AddFunction("生成", new QScript.Function.Battle.CreatePropFunction(commandsImplements));
        manager.AddFunction("座標設定", new QScript.Function.Battle.SetPropPositionFunction(commandsImplements));
        // The MT variants take raw x, y, z numbers instead of an anchor name.
        manager.AddFunction("座標設定MT", new QScript.Function.Battle.SetPropPositionMTFunction(commandsImplements));
		manager.AddFunction("回転設定", new QScript.Function.Battle.SetPropRotationFunction(commandsImplements));
		manager.AddFunction("表示設定", new QScript.Function.Battle.ChangeActiveFunction(commandsImplements));
		manager.AddFunction("移動", new QScript.Function.Battle.MoveToFunction(commandsImplements));
		manager.AddFunction("移動MT", new QScript.Function.Battle.MoveToMTFunction(commandsImplements));
        manager.AddFunction("アニメーション設定", new QScript.Function.Battle.SetAnimationTriggerFunction(commandsImplements));
        // Unlike most entries, this returns its formatted string to the script instead of calling
        // a command.
        manager.AddFunction("文字列置き換え", new QScript.Function.Battle.FormatTextFunction(commandsImplements));
        manager.AddFunction("セリフ", new QScript.Function.Battle.SetSerifTextFunction(commandsImplements));
        manager.AddFunction("ログ", new QScript.Function.Battle.SetBattleLogFunction(commandsImplements));
        manager.AddFunction("通常クイズ", new QScript.Function.Battle.ExecuteNormalQuizFunction(commandsImplements));
        manager.AddFunction("指定クイズ", new QScript.Function.Battle.ExecuteQuizWithDifficultyFunction(commandsImplements));
        manager.AddFunction("カメラ設定", new QScript.Function.Battle.SetCameraModeFunction(commandsImplements));
        manager.AddFunction("2択", new QScript.Function.Battle.ExecutePtChoices2Function(commandsImplements));
        // These two return the command's string to the script, so scripts can branch on an earlier
        // choice or answer.
        manager.AddFunction("選択結果取得", new QScript.Function.Battle.GetPrecedingResultChoiceFunction(commandsImplements));
        manager.AddFunction("回答結果取得", new QScript.Function.Battle.GetPrecedingResultAnswerFunction(commandsImplements));
        manager.AddFunction("通常戦闘", new QScript.Function.Battle.ExecuteNormalBattleFunction(commandsImplements));
        manager.AddFunction("クイズ結果演出", new QScript.Function.Battle.ExecuteQuizResultEffectFunction(commandsImplements));
        manager.AddFunction("報酬演出", new QScript.Function.Battle.FallTreasureBoxFunction(commandsImplements));
        manager.AddFunction("イベント終了", new QScript.Function.Battle.ExitEventFunction(commandsImplements));
        manager.AddFunction("PT全体モーション", new QScript.Function.Battle.PlayPartyMotionFunction(commandsImplements));
        manager.AddFunction("SE", new QScript.Function.Battle.PlaySeFunction(commandsImplements));
        manager.AddFunction("冒頭", new QScript.Function.Battle.PrologueFunction(commandsImplements));
        manager.AddFunction("画面振動", new QScript.Function.Battle.ShakeScreenFunction(commandsImplements));
        manager.AddFunction("どろん", new QScript.Function.Battle.VanishWithSmokeEffectFunction(commandsImplements));
        manager.AddFunction("フライテキスト", new QScript.Function.Battle.FlyTextToPlayerFunction(commandsImplements));
        // Separate names route the same one-argument form to the enemy instead of the player.
        manager.AddFunction("フライテキスト・敵", new QScript.Function.Battle.FlyTextToEnemyFunction(commandsImplements));
        manager.AddFunction("モデルフェードアウト", new QScript.Function.Battle.FadeOutModelFunction(commandsImplements));
        manager.AddFunction("スプライトフェードアウト", new QScript.Function.Battle.FadeOutSpriteFunction(commandsImplements));
        manager.AddFunction("モデルフェードイン", new QScript.Function.Battle.FadeInModelFunction(commandsImplements));
        manager.AddFunction("スプライトフェードイン", new QScript.Function.Battle.FadeInSpriteFunction(commandsImplements));
        manager.AddFunction("必殺技ゲージ増加", new QScript.Function.Battle.AddSpGaugeFunction(commandsImplements));
        manager.AddFunction("必殺技ゲージ減少", new QScript.Function.Battle.SubSpGaugeFunction(commandsImplements));
        manager.AddFunction("HP回復", new QScript.Function.Battle.PlayerHpRecoverFunction(commandsImplements));
        manager.AddFunction("HPダメージ", new QScript.Function.Battle.PlayerHpDamageSafeFunction(commandsImplements));
    }
}
