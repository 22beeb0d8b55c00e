/*
 * Defines the units the parser evaluates. Each derives from ParserFunction, whose GetValue runs
 * the virtual Evaluate with the parser, the whole input text and the current read position.
 * Constants hand back a stored Result, StrtodFunction parses its Item text, IdentityFunction
 * computes a bracketed sub-expression, and the statement classes pass control to the shared
 * Interpreter. SetVarFunction registers a GetVarFunction under the variable's name in
 * parser.functions, so reading a variable later is an ordinary function lookup. Functions that
 * read arguments move from past what they consume, and a NaN value means no number was produced.
 */
using System;
using System.Globalization;

namespace QScript
{
public class ParserFunction
{
	/// <summary>
	/// Set only in the constructor, to this, so GetValue always dispatches to the subclass's
	/// Evaluate override.
	/// </summary>
	private ParserFunction m_impl;

	public ParserFunction() {
		m_impl = this;
    }

	public Result GetValue(Parser parser, string data, ref int from) {
		return m_impl.Evaluate(parser, data, ref from);
	}

	/// <summary>
	/// The base version yields NaN, and LoadAndCalculate returns a NaN result at once instead of
	/// using it in arithmetic.
	/// </summary>
	protected virtual Result Evaluate(Parser parser, string data, ref int from) {
		return new Result(double.NaN);
	}
}

public class ParserConstant : ParserFunction {
	private Result m_result;

	//! 数値定数
	internal ParserConstant(double value) {
		m_result = new Result(value);
    }

	//! 文字定数
	internal ParserConstant(string value) {
		// The text is kept with a NaN number, so reading this constant ends any arithmetic chain
		// it appears in.
		m_result = new Result(double.NaN, value);
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		return m_result;
    }
}

class StrtodFunction : ParserFunction
{
	public StrtodFunction ()
	{
	}

	public string Item { private get; set; }

	/// <summary>
	/// With Float and AllowThousands, "1,234.5" parses to 1234.5 and "1e3" to 1000.
	/// </summary>
	protected override Result Evaluate(Parser parser, string data, ref int from) {
		double result;
		// Double.TryParse uses the invariant culture. On failure the following arguments are read
		// only so they can appear in the error log, and the result is NaN.
		if (!Double.TryParse (Item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) {
			// from は、余計に進んでいる
			var args = Utils.GetFunctionArgs (parser, data, ref from);
			// index + 10
			var around = data.Substring(Math.Max(0, from - 10), Math.Min( data.Length - from, 20));
			parser.logger.Add (Logger.Level.Error, "解析不能な構文\n"
				+ StoryUtils.FunctionLogString(this.GetType().Name, args, data, from) );
			return new Result (double.NaN);
		}
		return new Result (result);
	}
}

class IdentityFunction : ParserFunction
{
	public IdentityFunction ()
	{
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// Computes everything up to an end-of-argument character as one value, which is how a
		// bracketed group gets its own result.
		return parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
	}
}

class PrintFunction : ParserFunction
{
	Interpreter m_interpreter; 
	internal PrintFunction (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// エラーにはなるけど、機能はさせる
		return new Result (double.NaN);
	}
}

class JumpStatement : ParserFunction
{
	Interpreter m_interpreter; 
	internal JumpStatement (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// The label is the only argument, and the Result of ProcessLabelJump is returned
		// unchanged.
		var args = Utils.GetFunctionArgs (parser, data, ref from);
		if (args.Count != 1) {
			parser.logger.Add (Logger.Level.Error, "引き数の数が不正です " + args.Count);
			return new Result (double.NaN);
		}
		var result = m_interpreter.ProcessLabelJump (args [0]);
		return result;
	}
}

class IfStatement : ParserFunction
{
	Interpreter m_interpreter; 
	internal IfStatement (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// The position is stored on the interpreter before ProcessIf runs; from itself is not
		// moved here.
		m_interpreter.CurrentChar = from ;
		var result = m_interpreter.ProcessIf ();

		return result ;
	}
}

class ElseStatement : ParserFunction
{
	Interpreter m_interpreter; 
	internal ElseStatement (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// Else, switch and break ignore data and from; the interpreter does all the work.
		var result = m_interpreter.ProcessElse ();
		return result ;
	}
}


class SwitchStatement : ParserFunction
{
	Interpreter m_interpreter; 
	internal SwitchStatement (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		var result = m_interpreter.ProcessSwitch ();
		return result ;
	}
}

class BreakStatement : ParserFunction
{
	Interpreter m_interpreter; 
	internal BreakStatement (Interpreter interpreter)
	{
		m_interpreter = interpreter;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		var result = m_interpreter.ProcessBreak ();
		return result ;
	}
}


class SetVarFunction : ParserFunction
{
	public SetVarFunction ()
	{
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// 変数名を取得
		string key = Utils.GetToken (parser, data, ref from, Constants.NEXT_ARG_ARRAY);
		// When the name token reaches the end of the text, there is no value to assign, so nothing
		// is registered.
		if (from >= data.Length) {
			parser.logger.Add (Logger.Level.Error, "変数の設定が1行を超えているため、設定できませんでした");
			return new Result (double.NaN);
		}

		// 設定する値を取得(数値はサポートしない)
		var value = Utils.GetArg (parser, data, ref from, false);

		// A non-negative index marks an element assignment. key is passed by reference, and its
		// value after the call is the name that is looked up and registered.
		int index = Utils.ExtractArrayElement (parser, ref key);
		// 配列の場合は既存の関数を取得する
		if (index >= 0) {
			Result currentValue = parser.functions.FunctionExists(key) ? 
				parser.functions.GetFunction (key).GetValue(parser, data, ref from) :
				new Result( Double.NaN );
				
			// 配列がなければ、作る
			var resultList = null == currentValue.Tuple ? new System.Collections.Generic.List<Result>() : currentValue.Tuple;
			// A write inside the list overwrites an entry. A write past its end pads with
			// NaN/empty entries: a 2-item list set at index 4 gets entries 2 and 3 padded, and the
			// value is appended as entry 4.
			if (resultList.Count > index) {
				resultList [index] = value;
			} else {
				for (int i = resultList.Count; i < index; ++i) {
					resultList.Add (new Result (Double.NaN, string.Empty));
				}
				resultList.Add (value);
			}
			value = new Result (double.NaN, null, resultList);
		}

		// 関数を登録
		parser.functions.AddFunction (key, new GetVarFunction (value));

		// The value is NaN with the variable name as text, so LoadAndCalculate returns it at once
		// rather than adding it to a calculation.
		return new Result( double.NaN, key);
	}

}

class GetVarFunction : ParserFunction
{
	private Result m_value;

	internal GetVarFunction (Result value) {
		m_value = value;
	}

	protected override Result Evaluate(Parser parser, string data, ref int from) {
		// A '(' just before from marks an indexed read such as name(2); any other position returns
		// the whole stored value.
		if (from < data.Length && data [from - 1] == '(') {
			if (null == m_value.Tuple || 0 == m_value.Tuple.Count) {
				parser.logger.Add (Logger.Level.Error, "未初期化の配列です");
				return new Result (double.NaN);
			}
			var index = Utils.GetArg (parser, data, ref from, true);
			// The index must lie in [0, Count). A fraction is truncated by the cast, so 1.7 reads
			// element 1.
			if (index.Value < 0 || m_value.Tuple.Count <= index.Value ) {
				parser.logger.Add (Logger.Level.Error, "不正なインデックスが指定されました [" + index.Value + "] 配列サイズは " + m_value.Tuple.Count + "です");
				return new Result (double.NaN);
			}
			return m_value.Tuple [(int)index.Value];
		} else {
			return m_value;
		}
	}
}

} // QuestScript
