/*
 * Script function that takes two numeric arguments, a minimum and a maximum, parses them with the
 * invariant culture and returns the value Commands.Random gives for that range. Any other argument
 * count returns NaN, and non-numeric text makes float.Parse throw.
 */
using QScript;
using QScript.Function.Battle;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
    public class RandomFunction : BattleEventParserFunction
    {
        public RandomFunction(BattleEventCommandsBase commandImplements) : base(commandImplements) { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 2)
                return new Result(double.NaN, null, null, false);
            float min = float.Parse(args[0], CultureInfo.InvariantCulture);
            float max = float.Parse(args[1], CultureInfo.InvariantCulture);
            float rvalue = Commands.Random(min, max);
            return new Result(rvalue, null, null, false);
        }
    }
}
