/*
 * Implements the scene commands a story script can call, such as waiting, showing and hiding
 * message text, and setting backgrounds and characters. Each command reads its arguments through
 * Utils.GetFunctionArgs and checks how many it got. It then turns name strings into enum values
 * through the converter that IAdvScriptCommands.GetArgConverter supplies and calls the matching
 * method on that interface. On a wrong argument count or an unusable value, the command logs with
 * StoryUtils.FunctionLogString and does not call the interface. EnumTextUtil offers a separate
 * name-to-enum lookup with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace QScript.Function.ADV
{
static class EnumTextUtil {
		
	/// <summary> 
	/// 列挙型対応表にないものが渡されたら、Unitでは ログ吐いて Default を適用する
	/// スクリプトからの文字列から定数を解決するためのメソッド
	/// </summary>
	public static Type EnumFromName<Type>(string name, Dictionary<string, Type> dic) where Type : struct {
		// Lookup order is an exact enum member name first, then the dictionary. After that comes a
		// logged warning and the member named Invalid if the enum has one, or default(Type), the
		// zero value, if not.
		if(Enum.IsDefined(typeof(Type), name)) {
			return (Type)Enum.Parse(typeof(Type), name);
		} else if (dic.ContainsKey(name)) {
			return dic[name];
		} else {
			Debug.LogWarning("スクリプト定数と対応するEnumがありません : " + name);
			if(Enum.IsDefined(typeof(Type), "Invalid")) {
				return (Type)Enum.Parse(typeof(Type), "Invalid");
			} else {
				return default(Type);
			}
		}
	}
}

	

	//! 作った関数を受け渡しするためのインターフェースクラス
	public class WaitFunction : ParserFunction
	{
		/// <summary>
		/// The command object the script drives; every command class here only forwards to it.
		/// </summary>
		private IAdvScriptCommands m_interface;

		internal WaitFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}


		/// <summary>
		/// Every command in this file returns NaN, so it has to be the only item on its script
		/// line. Here exactly one argument is required, parsed as a float with the invariant culture.
		/// Anything else is logged and nothing waits.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);
			if (args.Count != 1) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			// With AllowThousands, "1,500" parses to 1500, and "0.5" is accepted as a fractional
			// wait.
			float waitTime = 0;
			if(!float.TryParse( args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out waitTime)) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}
			// The interface is called only after both the count check and the number check pass.
			m_interface.WaitTime(waitTime);
			return new Result (double.NaN);
		}
	}

	//　タッチして次へ進む
	public class WaitTouchFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		internal WaitTouchFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			// No arguments are read, so from is left where it is.
			m_interface.WaitTouch();
			return new Result (double.NaN);
		}
	}

	public class MessageFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		internal MessageFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			// Accepts three or four arguments: speaker name, balloon name, message, and an
			// optional text size that otherwise stays Normal.
			if (args.Count < 3 || 4 < args.Count) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			string charaName = string.Empty;
			BaloonType baloon = BaloonType.NormalLeft;
			TextSize textsize = TextSize.Normal;
			string message = string.Empty;

			var converter = m_interface.GetArgConverter();
			charaName = args[0].ToString();
			// Balloon and size names go through the converter's tables; what an unknown name turns
			// into is decided by those tables.
			baloon = converter.baloonType.Find<BaloonType>(args[1].ToString());
			message = args[2].ToString();
			if (args.Count == 4) {
				textsize = converter.textSize.Find<TextSize>(args[3].ToString());
			}
			m_interface.MessageFunction( charaName, baloon, textsize, message);
			return new Result (double.NaN);
		}
	}

	public class MessageOffFunction : ParserFunction
	{
		
		private IAdvScriptCommands m_interface;
		internal MessageOffFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			// Any argument at all is rejected.
			if (args.Count != 0) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			m_interface.MessageOffFunction();

			return new Result (double.NaN);
		}
	}

	public class MessagePositionFuntsion : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		internal MessagePositionFuntsion (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			if (args.Count != 1) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			var converter = m_interface.GetArgConverter();
			// The one argument is converted with the message window position table.
			var pos = converter.messageWindowPos.Find<MessageWindowPos>(args[0].ToString());

			m_interface.MessagePosition(pos);

			return new Result (double.NaN);
		}
	}

public class SetBgFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		internal SetBgFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			if (args.Count != 1) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}
			// The background name is passed on as raw text with no table lookup.
			string back = args[0].ToString();
			m_interface.SetBG(back);

			return new Result (double.NaN);
		}
	}

	public class SetCharaFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		internal SetCharaFunction (IAdvScriptCommands _interface)
		{
			m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			// At least three arguments are required. Only the first four are read, so any more are
			// ignored.
			if (args.Count < 3) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			var converter = m_interface.GetArgConverter();

			string charaName = args[0].ToString(); 
			string face = args[1].ToString(); 
			var charaPos = converter.charaPos.Find<CharaPos>(args[2].ToString());

			// A bad position stops the command before the face name is converted.
			if(charaPos == CharaPos.Invalid) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			var facePattern = converter.facePattern.Find<FacePattern>(face);

			var anime = CharaAnime.None;
			// The animation stays None unless a fourth argument names one.
			if(4 <= args.Count) {
				anime = converter.charaAnime.Find<CharaAnime>(args[3].ToString());
			}
			m_interface.SetChara(charaName, facePattern, charaPos, anime);
			return new Result (double.NaN);
		}
	}

	public class SetCharaEnableFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		/// <summary>
		/// Fixed per instance at construction, so one class can serve both showing and hiding.
		/// </summary>
		private bool m_onOrOff = true;
		internal SetCharaEnableFunction (IAdvScriptCommands _interface, bool _onOrOff)
		{
			m_interface = _interface;
			m_onOrOff = _onOrOff;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var args = Utils.GetFunctionArgs (parser, data, ref from);

			if (args.Count != 1) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			var converter = m_interface.GetArgConverter();
			string charaName = args[0].ToString(); 
			// The single argument is looked up in the position table, so it has to name a position
			// even though the variable is called charaName.
			var charaPos = converter.charaPos.Find<CharaPos>(charaName);

			if(charaPos == CharaPos.Invalid) {
				parser.logger.Add (Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
				return new Result (double.NaN);
			}

			if(m_interface != null) {
				m_interface.SetCharaEnable(charaPos, m_onOrOff);
			}
			return new Result (double.NaN);
		}
	}

}
