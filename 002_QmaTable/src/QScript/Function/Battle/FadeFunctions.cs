/*
 * Shared argument handling for the four fade functions. FadeBaseFunction parses an object name and
 * a fade time and then calls ExecFade, and each subclass only picks which fade command receives
 * the values. Fade in and out and model and sprite differ solely in that forwarded call.
 */
using QScript;
using System.Collections.Generic;
using System.Globalization;

namespace QScript.Function.Battle
{
	/// <summary>
	/// Template method: Evaluate handles parsing and errors once, so subclasses override only
	/// ExecFade.
	/// </summary>
	public abstract class FadeBaseFunction : BattleEventParserFunction
	{
		internal FadeBaseFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		/// <summary>
		/// Returns a dictionary with "objName" as a string and "fadeTime" as a boxed float, or null
		/// after logging when the arguments are invalid.
		/// </summary>
		protected Dictionary<string, object> ParseFadeArgs(Parser parser, string data, ref int from)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();

			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// GetType().Name gives the concrete subclass, so the log names FadeInSpriteFunction
			// and so on rather than the base.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return null;
			}

			string objName = args[0];
			float fadeTime = 0.0f;
			// Invariant culture keeps "." as the decimal separator whatever the device locale;
			// "0.5" gives 0.5, and with AllowThousands "1,000" gives 1000.
			if (!float.TryParse(args[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fadeTime))
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(GetType().Name, args, data, from));
				return null;
			}


			dict.Add("objName", objName);
			dict.Add("fadeTime", fadeTime);

			return dict;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Dictionary<string, object> dict = ParseFadeArgs(parser, data, ref from);
			// Null means parsing already logged the problem, so no fade runs.
			if (dict == null)
			{
				return new Result(double.NaN, null);
			}

			string objName = (string)dict["objName"];
			// The value was stored as a boxed float, so it must be unboxed as float; casting to
			// double here would throw.
			float fadeTime = (float)dict["fadeTime"];
			ExecFade(objName, fadeTime);
			return new Result(double.NaN, null);
		}

		/// <summary>
		/// Receives values that are already validated; implementations only forward them to a
		/// command.
		/// </summary>
		protected abstract void ExecFade(string objName, float fadeTime);
	}

	public class FadeOutModelFunction : FadeBaseFunction
	{
		internal FadeOutModelFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override void ExecFade(string objName, float fadeTime)
		{
			Commands.FadeOutModel(objName, fadeTime);
		}
	}

	public class FadeOutSpriteFunction : FadeBaseFunction
	{
		internal FadeOutSpriteFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override void ExecFade(string objName, float fadeTime)
		{
			Commands.FadeOutSprite(objName, fadeTime);
		}
	}

	public class FadeInModelFunction : FadeBaseFunction
	{
		internal FadeInModelFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override void ExecFade(string objName, float fadeTime)
		{
			Commands.FadeInModel(objName, fadeTime);
		}
	}

	public class FadeInSpriteFunction : FadeBaseFunction
	{
		internal FadeInSpriteFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override void ExecFade(string objName, float fadeTime)
		{
			Commands.FadeInSprite(objName, fadeTime);
		}
	}
}
