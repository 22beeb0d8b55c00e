/*
 * Registers arithmetic helpers under fixed names in a ParserFunctionManager. Each one-argument
 * helper reads its argument with LoadAndCalculate up to an end-of-argument character and applies
 * the matching System.Math function. It returns that same Result object with only its Value
 * replaced. Pi reads nothing and returns π.
 */
using System;
using System.Linq;


using QScript.Function.ADV;

namespace QScript
{
public class ParserFunctionsMath {

	
	private class PiFunction :ParserFunction {
		public PiFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			return new Result( Math.PI );
		}
	}

	private class ExpFunction :ParserFunction {
		public ExpFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var arg = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			// A NaN argument, such as text, stays NaN through each of these Math calls.
			arg.Value = Math.Exp (arg.Value);
			return arg;
		}
	}

	private class PowFunction :ParserFunction {
		public PowFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			// The first argument stops at the separator, from++ steps over it, and the second runs
			// to the end of the arguments, so Pow(2,10) gives 1024.
			var arg0 = parser.LoadAndCalculate (data, ref from, Constants.NEXT_ARG_ARRAY);
			from++;
			var arg1 = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			arg0.Value = Math.Pow (arg0.Value, arg1.Value);
			return arg0;
		}
	}


	private class SinFunction :ParserFunction {
		public SinFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var arg = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			arg.Value = Math.Sin (arg.Value);
			return arg;
		}
	}

	private class SqrtFunction :ParserFunction {
		public SqrtFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			// A negative argument gives NaN, which the calling LoadAndCalculate returns directly.
			var arg = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			arg.Value = Math.Sqrt (arg.Value);
			return arg;
		}
	}

	private class AbsFunction :ParserFunction {
		public AbsFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var arg = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			arg.Value = Math.Abs (arg.Value);
			return arg;
		}
	}

	private class FloorFunction :ParserFunction {
		public FloorFunction() {
		}
		protected override Result Evaluate(Parser parser, string data, ref int from) {
			var arg = parser.LoadAndCalculate (data, ref from, Constants.END_ARG_ARRAY);
			// Floor rounds toward negative infinity, so -2.5 becomes -3.
			arg.Value = Math.Floor (arg.Value);
			return arg;
		}
	}

	public ParserFunctionsMath ()
	{
	}

	/// <summary>
	/// Call this on a manager to make these names callable from script text.
	/// </summary>
	public static void Append(ParserFunctionManager functionManager) {
		functionManager.AddFunction ("Abs", new AbsFunction ());
		functionManager.AddFunction ("Exp", new ExpFunction ());
		functionManager.AddFunction ("Pi", new PiFunction ());
		functionManager.AddFunction ("Pow", new PowFunction ());
		functionManager.AddFunction ("Sin", new SinFunction ());
		functionManager.AddFunction ("Sqrt", new SqrtFunction ());
		functionManager.AddFunction ("Floor", new FloorFunction ());
	}

}

}
