/*
 * Provides two script commands for placing a prop. SetPropPosition forwards a name and an anchor
 * name. SetPropPositionMT parses three coordinates into a world position before forwarding it.
 * Each logs an error and skips the command when the arguments do not fit, and both always return
 * NaN.
 */
using UnityEngine;
using System.Globalization;

namespace QScript.Function.Battle
{
    /// <summary>
    /// プロップを指定のアンカーポジションに移動させる
    /// SetPropPosition(名前,位置)
    /// </summary>
    public class SetPropPositionFunction : BattleEventParserFunction
    {
        internal SetPropPositionFunction(BattleEventCommandsBase commandImpl)
            : base(commandImpl)
        { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            var args = Utils.GetFunctionArgs(parser, data, ref from);
            // Exactly a prop name and an anchor name are required.
            if (args.Count != 2)
            {
                parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
                return new Result(double.NaN);
            }

            Commands.SetPropPosition(args[0], args[1]);
            return new Result(double.NaN);
        }

    }

    /// <summary>
    /// プロップを座標指定で移動させる
    /// SetPropPositionMT(名前,座標x,座標y,座標z)
    /// </summary>
    public class SetPropPositionMTFunction : BattleEventParserFunction
    {
        internal SetPropPositionMTFunction(BattleEventCommandsBase commandsImpl) : base(commandsImpl)
        {
        }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            var args = Utils.GetFunctionArgs(parser, data, ref from);
            // A name plus x, y and z, so four arguments.
            if (args.Count != 4)
            {
                parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
                return new Result(double.NaN);
            }

            string name = args[0];
            float[] position = new float[3];
            for (int i = 0; i < position.Length; i++)
            {
                // Parsing uses the invariant culture, so "1.5" reads the same on any device
                // locale, and AllowThousands lets "1,000.5" parse as 1000.5. A coordinate that
                // fails to parse stops the whole call, so the prop does not move.
                if (!float.TryParse(args[i+1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out position[i]))
                {
                    parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
                    return new Result(double.NaN);
                }
            }

            // args[0] is the same value as name.
            Commands.SetPropPositionMT(args[0], new Vector3(position[0], position[1], position[2]));
            return new Result(double.NaN);
        }

    }
}
