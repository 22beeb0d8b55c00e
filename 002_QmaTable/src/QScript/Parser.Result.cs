/*
 * Holds Result, the value passed between parser functions: a number that defaults to NaN, optional
 * text, an optional list of Results and an error flag. Also holds a whitespace test used on text.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace QScript
{
	public static class StringEx
	{
		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrEmpty(value) || value.Trim().Length == 0;
		}
	}


public class Result {
	public Result(double doubleResult = double.NaN, string stringResult = null, List<Result> tupleResult = null, bool isError = false) {
		Value = doubleResult;
		String = stringResult;
		Tuple = tupleResult;
		IsError = isError;
	}

	public void Copy(Result other) {
		Value = other.Value;
		String = other.String;
		Tuple = other.Tuple;
		IsError = other.IsError;
	}

	/// <summary>
	/// Null and blank text count as equal. The number is compared only when it is not NaN and the
	/// text only when it is non-blank. List items are compared by reference, since Result does not
	/// override Equals.
	/// </summary>
	public bool IsEqual(Result other) {
		if (other == null ||
			String.IsNullOrWhiteSpace() != other.String.IsNullOrWhiteSpace() || 
		    Double.IsNaN(Value) != Double.IsNaN(other.Value) || 
		    (null == Tuple) != (null == other.Tuple) ) {
			return false;
         }
		if(Double.IsNaN(Value) || Value == other.Value) {
			if (String.IsNullOrWhiteSpace() || String.Equals(other.String)) {
				if(null == Tuple ||
					Tuple.SequenceEqual(other.Tuple) ) {
					return true;
				}
			}
		}
		return false;
	}

	public void Reset() {
		Value = Double.NaN;
		String = null;
		Tuple = null;
		IsError = false;
	}

	public string Dump() {
		var text = string.Empty;
		return text;
	}


	public bool IsError { get; set; }
	public double Value { get; set; }
	public string String { get; set; }
	public List<Result> Tuple { get; set; }
}

}
