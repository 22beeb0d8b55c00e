/*
 * Provides Neutral() to battle event scripts. Evaluate reads no arguments, calls the command set's
 * Neutral and always returns NaN.
 */
using UnityEngine;

namespace QScript.Function.Battle
{
    /// <summary>
    /// プレイヤーが直立してる演出を実行する。
    /// Neutral()
    /// </summary>
    public class NeutralSceneFunction : BattleEventParserFunction
    {
        internal NeutralSceneFunction(BattleEventCommandsBase commandImpl)
            : base(commandImpl)
        { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            Commands.Neutral();
            return new Result(double.NaN);
        }

    }
}
