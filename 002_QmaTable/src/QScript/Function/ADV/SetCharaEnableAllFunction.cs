/*
 * Script commands that turn story-script calls into calls on an IAdvScriptCommands object. Each
 * class keeps the interface it was built with. Its Evaluate reads the call's arguments with
 * Utils.GetFunctionArgs, which advances from through the ref. Names are mapped to enum values
 * through the converter from GetArgConverter. On a wrong argument count or an Invalid lookup, the
 * call is written to the parser's logger through StoryUtils.FunctionLogString and the command
 * returns without acting. Every command returns Result(NaN), except ChoiceGetResultFunction, which
 * returns the interface's result, and RandomFunction, which returns a number.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace QScript.Function.ADV
{
	//================================================================================
	// class 
	//================================================================================

	//--------------------------------------------------------
	/// <summary>
	/// キャラクターのenabledを変更する
	/// </summary>
	public class SetCharaEnableAllFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;
		/// <summary>
		/// Fixed when the object is built; the script call takes no arguments and always passes
		/// this value.
		/// </summary>
		private bool m_onOrOff = true;

		internal SetCharaEnableAllFunction( IAdvScriptCommands _interface, bool _onOrOff )
		{
			this.m_interface = _interface;
			this.m_onOrOff = _onOrOff;
		}

		/// <summary>
		/// No arguments are read, so from is left where it was.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			if(m_interface != null)
			{
				m_interface.SetCharaEnableAll(m_onOrOff);
			}
			// NaN marks that the call has no value to give back.
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// 演出を指定する
	/// </summary>
	public class PlayEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// One or two arguments are accepted, but only the first, the effect name, is used.
			if (args.Count == 0 || 2 < args.Count)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();

			// The name is looked up in the effectKind table; an Effect.Invalid result is logged
			// and nothing is played.
			Effect effect = asaConverter.effectKind.Find<Effect>(args[0].ToString());
			if(effect == Effect.Invalid)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}
			
			if(m_interface != null)
			{
				m_interface.PlayEffect(effect);
			}
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// 演出を変更する
	/// </summary>
	public class ChangeEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal ChangeEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// The arguments are still read here so that from moves past them.
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// ※演出名は現状サーバーから送られてこないので受け取っても使わない

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();

			if(m_interface != null)
			{
				m_interface.ChangeEffect();
			}
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// 演出を待つ
	/// </summary>
	public class WaitEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal WaitEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		/// <summary>
		/// Takes no arguments and forwards straight to WaitEffect.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			if(m_interface != null)
			{
				m_interface.WaitEffect();
			}
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// 演出を停止する
	/// </summary>
	public class StopEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal StopEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		/// <summary>
		/// Takes no arguments and forwards straight to StopEffect.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			if(m_interface != null)
			{
				m_interface.StopEffect();
			}
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// キャラクターのアニメーションを再生する
	/// </summary>
	public class PlayCharaAnimeFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayCharaAnimeFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly two arguments: the animation name, then the position name.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();
			// The two names are checked in order, and the first one that maps to Invalid ends the
			// call with a log entry.
			CharaAnime charaAnime = asaConverter.charaAnime.Find<CharaAnime>(args[0].ToString());
			if( charaAnime == CharaAnime.Invalid )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}
			CharaPos charaPos = asaConverter.charaPos.Find<CharaPos>(args[1].ToString());
			if (charaPos == CharaPos.Invalid )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			if(m_interface != null)
			{
				m_interface.PlayCharaAnim(charaAnime, charaPos);
			}
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// キャラクターのアニメーションを再生する
	/// </summary>
	public class PlayCharaEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayCharaEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly three arguments: effect name, position name and target name.
			if (args.Count != 3)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();
			CharaEffect charaEffect = asaConverter.charaEffect.Find<CharaEffect>(args[0].ToString());
			if( charaEffect == CharaEffect.Invalid )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}
			CharaPos charaPos = asaConverter.charaPos.Find<CharaPos>(args[1].ToString());
			if (charaPos == CharaPos.Invalid )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}
			// Only when all three lookups succeed is PlayCharaEffect called.
			CharaEffectTarget charaEffectTarget = asaConverter.charaEffectTarget.Find<CharaEffectTarget>(args[2].ToString());
			if (charaEffectTarget == CharaEffectTarget.Invalid )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			if(m_interface != null)
			{
				m_interface.PlayCharaEffect(charaEffect, charaPos, charaEffectTarget);
			}
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// キャラクター演出を待つ
	/// </summary>
	public class WaitCharaEffectFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal WaitCharaEffectFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		/// <summary>
		/// Takes no arguments and forwards straight to WaitCharaEffect.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			if(m_interface != null)
			{
				m_interface.WaitCharaEffect();
			}
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// SEを再生する
	/// </summary>
	public class PlaySeFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlaySeFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly one argument is required.
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			// The sound id is passed on as raw text, with no table lookup.
			string id = args[0];
			this.m_interface.PlaySe(id);
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// 音声を再生する
	/// </summary>
	public class PlayVoiceFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayVoiceFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			string id = string.Empty;
			this.m_interface.PlayVoice(id);
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// ボイスを再生する
	/// </summary>
	public class PlayVoiceCommonFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayVoiceCommonFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Two arguments: a voice id and a pan value.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			string id = args[0];
			int pan = 0;
			// The pan must parse as an int. For example, ("a", "-20") calls PlayCommonVoice("a",
			// -20), while a pan of "left" fails, is logged, and plays nothing.
			if (int.TryParse(args[1], out pan) == false)
			{
				parser.logger.Add(Logger.Level.Error, "VoiceIDの整数化に失敗 " + args[1]);
				return new Result(Double.NaN);
			}
			this.m_interface.PlayCommonVoice(id, pan);
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// BGMを再生する
	/// </summary>
	public class PlayBgmFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PlayBgmFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

        protected override Result Evaluate(Parser parser, string data, ref int from)
        {
            var args = Utils.GetFunctionArgs(parser, data, ref from);
            // With no arguments, PlayBGM receives null.
            if (args.Count == 0)
            {
                this.m_interface.PlayBGM(null);
                return new Result(Double.NaN);
            }
            // Two or more arguments are dropped silently, with no log entry.
            if (args.Count != 1)
            {
                return new Result(Double.NaN);
            }
            var id = args[0];
			this.m_interface.PlayBGM(id);
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// BGMを停止する
	/// </summary>
	public class StopBgmFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal StopBgmFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// The fade value depends on the arguments. With none, StopBGM gets 0. With one, "短"
			// gives 0.3, "長" gives 1.0, and any other word gives 0. With two or more, nothing is
			// stopped.
			var args = Utils.GetFunctionArgs(parser, data, ref from);
			if( args.Count == 0 )
			{
				this.m_interface.StopBGM( 0.0f );
				return new Result(Double.NaN);
			}
			else if (args.Count == 1)
			{
				var kind = args[0].ToString();
				if(kind == "短")
				{
					this.m_interface.StopBGM(0.3f);
				}
				else if(kind == "長")
				{
					this.m_interface.StopBGM(1.0f);
				}
				else
				{
					this.m_interface.StopBGM(0.0f);
				}

				return new Result(Double.NaN);
			}

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// フラグをOn
	/// </summary>
	public class SetFlagFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal SetFlagFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			string name = string.Empty;
			this.m_interface.SetFlag(name, true);

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// フラグをOff
	/// </summary>
	public class UnSetFlagFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal UnSetFlagFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			string name = string.Empty;
			this.m_interface.SetFlag(name, false);

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	//--------------------------------------------------------
	/// <summary>
	/// ダイアログ開始
	/// </summary>
	public class StartFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal StartFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		/// <summary>
		/// Takes no arguments and forwards straight to StartFunction on the interface.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			this.m_interface.StartFunction();

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// ダイアログ終了
	/// </summary>
	public class EndFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal EndFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		/// <summary>
		/// Takes no arguments and forwards straight to EndFunction on the interface.
		/// </summary>
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			this.m_interface.EndFunction();

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// ダイアログ開始
	/// </summary>
	public class DialogFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal DialogFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Two or three arguments: dialog kind, title, and an optional description.
			if (args.Count < 2 || 3 < args.Count)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();
			DialogKind dialogKind = asaConverter.dialogKind.Find<DialogKind>( args[0] );
			// Unlike the other commands, an unknown kind is only logged; the dialog still opens
			// and receives DialogKind.Invalid.
			if(dialogKind == DialogKind.Invalid)
			{
				parser.logger.Add(Logger.Level.Error, "ダイアログ種別が不正 " + args[0]);
			}

			string title = args[1];
			string desc = string.Empty;
			// With only two arguments, the description stays empty.
			if (3 <= args.Count)
			{
				desc = args[2];
			}

			this.m_interface.DialogOpen(dialogKind, title, desc);

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// ダイアログ終了
	/// </summary>
	public class DialogExitFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal DialogExitFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// Takes no arguments and forwards straight to DialogExit.
			this.m_interface.DialogExit();
			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// ポップアップ開始
	/// </summary>
	public class PopupFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PopupFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// Exactly two arguments: the position name, then the text.
			if (args.Count != 2 )
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();
			PopupPos popPos = PopupPos.Center;
			// Whatever Find returns is passed on with no Invalid check.
			popPos = asaConverter.popupPos.Find<PopupPos>( args[0] );

			string text = args[1];

			this.m_interface.PopupOpen(popPos, text);

			return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// ポップアップ終了
	/// </summary>
	public class PopupExitFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal PopupExitFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// Takes no arguments and forwards straight to PopupExit.
			this.m_interface.PopupExit();
			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// 画面モードを変更する
	/// </summary>
	public class DispModeChangeFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal DispModeChangeFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			if (args.Count != 1)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

			string modeName = args[0];
			StoryStringArgConverter asaConverter = this.m_interface.GetArgConverter();
			// The mode name is converted and passed on with no Invalid check.
			this.m_interface.SceneModeChange(asaConverter.mode.Find<DispMode>(modeName));

			return new Result(Double.NaN);
		}
	}

	//--------------------------------------------------------
	/// <summary>
	/// 選択肢を表示する
	/// </summary>
	public class ChoiceFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal ChoiceFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			// One to three choices are accepted and passed on as an array in the order written.
			if (args.Count == 0 || 3 < args.Count)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(Double.NaN);
			}

            string[] strChoices = args.ToArray();
            m_interface.ChoiceSelect(strChoices);

            return new Result(Double.NaN);
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// 選択肢の結果を取得
	/// </summary>
	public class ChoiceGetResultFunction : ParserFunction
	{
		private IAdvScriptCommands m_interface;

		internal ChoiceGetResultFunction(IAdvScriptCommands _interface)
		{
			this.m_interface = _interface;
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Result resultId;
			// The interface fills resultId, and that object becomes the value of this script call.
			this.m_interface.ChoceGetResult( out resultId );

			return resultId;
		}
	}
	//--------------------------------------------------------
	/// <summary>
	/// 乱数取得
	/// </summary>
	public class RandomFunction : ParserFunction
	{
		/// <summary>
		/// The only command here that takes no interface and does not depend on one.
		/// </summary>
		public RandomFunction()
		{
		}
		
		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			List<string> args = Utils.GetFunctionArgs(parser, data, ref from);
			
			// Exactly two arguments: the lower and the upper bound.
			if (args.Count != 2)
			{
				parser.logger.Add(Logger.Level.Error, StoryUtils.FunctionLogString(this.GetType().Name, args, data, from));
				return new Result(double.NaN);
			}

			// float.Parse throws on text that is not a number.
			float m = float.Parse(args[0], CultureInfo.InvariantCulture);
			float n = float.Parse(args[1], CultureInfo.InvariantCulture);
			
			// The float overload of Random.Range includes both ends, so ("1", "6") can give a
			// fraction such as 3.42 rather than a whole number.
			float result = UnityEngine.Random.Range(m, n);
			parser.logger.Add(Logger.Level.Info, "Random = " + result);
			return new Result(result);
		}
	}
}
