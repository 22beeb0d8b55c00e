/*
 * Script command that plays another script by name. It takes exactly one argument and hands it to
 * the ScriptPlayer it was built with. That player runs it as a nested script and holds the calling
 * script until the nested one ends.
 */
using UnityEngine;
using System;

namespace QScript
{
	//--------------------------------------------------------
	public class MacroFunction : ParserFunction
	{
		private ScriptPlayer m_interface;
		
		internal MacroFunction(ScriptPlayer _interface)
		{
			this.m_interface = _interface;
		}
		
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			// A bare name: ScriptPlayer adds the caller's folder and ".txt".
			string title = args[0];

			//サブスクリプトファイルを再生する
			this.m_interface.PlayInnerScript(title);

			return new Result(Double.NaN);
		}
	}
}	// namespace QScript
