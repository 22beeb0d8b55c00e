/*
 * Provides CreateProp(path, name) to battle event scripts. Evaluate reads the call's arguments and
 * forwards them to the command set only when there are exactly two. Every path returns NaN, so the
 * call gives the script no number.
 */
using UnityEngine;

namespace QScript.Function.Battle
{
    /// <summary>
    /// 背景としてプレハブを配置する
    /// CreateProp(プレハブ/Resourceからの相対パス,プレハブから生成されるオブジェクトの名前)
    /// </summary>
    public class CreatePropFunction : BattleEventParserFunction
    {
        internal CreatePropFunction(BattleEventCommandsBase commandImpl)
            : base(commandImpl)
        { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            var args = Utils.GetFunctionArgs(parser, data, ref from);
            // With too few or too many arguments, nothing is created and the whole call is logged
            // as an error.
            if (args.Count != 2)
            {
                parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
                return new Result(double.NaN);
            }

            string relativePath = args[0];
            string name = args[1];

            Commands.CreateProp(relativePath, name);
            return new Result(double.NaN);
        }

    }
}
