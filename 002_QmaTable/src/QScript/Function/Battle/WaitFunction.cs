/*
 * Script function that takes one number of seconds, parsed with the invariant culture and allowing
 * exponents and thousands separators, and passes it to Commands.Wait. It always returns NaN; a
 * wrong argument count or an unparsable number returns NaN without waiting.
 */
using QScript;
using QScript.Function.Battle;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
    class WaitFunction : BattleEventParserFunction
    {
        public WaitFunction(BattleEventCommandsBase commandImplements) : base(commandImplements) { }

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
            if (args.Count != 1)
                return new Result(double.NaN, null, null, false);
            float sec = 0;
            if (!float.TryParse(args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sec))
                return new Result(double.NaN, null, null, false);

            Commands.Wait(sec);
            return new Result(double.NaN, null, null, false);
        }
    }
};
