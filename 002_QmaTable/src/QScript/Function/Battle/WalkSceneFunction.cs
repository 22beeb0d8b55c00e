/*
 * Provides Walk() to battle event scripts. Evaluate reads no arguments, calls the command set's
 * Walk and always returns NaN.
 */
using UnityEngine;

namespace QScript.Function.Battle
{
    /// <summary>
    /// プレイヤーが歩いている演出を実行する。
    /// Walk()
    /// </summary>
    public class WalkSceneFunction : BattleEventParserFunction
    {
        internal WalkSceneFunction(BattleEventCommandsBase commandImpl)
            : base(commandImpl)
        { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            Commands.Walk();
            return new Result(double.NaN);
        }

    }
}
