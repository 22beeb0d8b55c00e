/*
 * String-building script functions. FormatTextFunction returns a string built from its arguments
 * without calling any command, SetSerifTextFunction forwards all its arguments and also returns
 * them joined, and SetBattleLogFunction forwards a format plus values to the battle log.
 */
using System.Collections.Generic;
using System.Text;

namespace QScript.Function.Battle
{
	public class FormatTextFunction : BattleEventParserFunction
	{
		internal FormatTextFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Needs a format and at least one value; a lone format string is rejected.
			if (args.Count < 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			string format = args[0];
			// Removing the format shifts the values down, so the value at index n fills
			// placeholder "※n".
			args.RemoveAt(0);

			StringBuilder strBuilder = new StringBuilder(format);
			for (int n = 0; n < args.Count; ++n)
			{
				// Example: format "※0は※1を倒した" with values "勇者" and "魔王" gives "勇者は魔王を倒した";
				// placeholders with no matching value stay as written.
				strBuilder.Replace("※" + n, args[n]);
			}

			// The formatted text goes only into the Result, so scripts must use the return value
			// to see it.
			return new Result(double.NaN, strBuilder.ToString());
		}
	}

	public class SetSerifTextFunction : BattleEventParserFunction
	{
		internal SetSerifTextFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// At least one argument is required, and all of them are forwarded.
			if (args.Count < 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}
			Commands.SetSerifText(args.ToArray());

			StringBuilder strBuilder = new StringBuilder(args[0]);
			for (int n = 1; n < args.Count; ++n)
			{
				strBuilder.Append("　").Append(args[n]);
			}
			return new Result(double.NaN, strBuilder.ToString());
		}
	}

	public class SetBattleLogFunction : BattleEventParserFunction
	{
		internal SetBattleLogFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			if (args.Count < 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return new Result(double.NaN, null);
			}

			// Unlike FormatTextFunction, a format with no values is accepted, and an empty array
			// is forwarded.
			string format = args[0];
			args.RemoveAt(0);
			Commands.SetBattleLog(format, args.ToArray());
			return new Result(double.NaN, null);
		}
	}
}
