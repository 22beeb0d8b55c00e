/*
 * Text-scanning helpers for the script parser. They read arguments, tokens, comparison operators
 * and array indexes from a string, advancing a position passed by ref, and evaluate argument text
 * through the parser. FindArgEnd finds where an argument ends. EvalArg decides whether the text is
 * a string, a number or an expression.
 */
using System.Collections.Generic;
using System.Globalization;

namespace QScript
{
	public static class Utils
	{
		private static readonly char[] TOKEN_SEPARATION = "(){};:,\"=<>!+-*/%^".ToCharArray();
		private const string COMPARE_CHARS = "=<>";

		public static List<string> GetFunctionArgs(Parser parser, string data, ref int from)
		{
			var args = new List<string>();
			// from must sit just after '('; otherwise no arguments are read.
			if (from <= 0 || data.Length < from || data[from - 1] != '(')
			{
				return args;
			}
			while (from < data.Length)
			{
				int end = FindArgEnd(data, from);
				string text = data.Substring(from, end - from);
				bool last = end >= data.Length || data[end] != ',';
				// Steps past ',' or ')' but stops on ';', leaving the statement end for the
				// caller. For f(1,"a") starting at 2, the arguments are "1" and "a", and from ends
				// just past ')'.
				from = end < data.Length && data[end] != ';' ? end + 1 : end;
				// An empty list such as f() gives no arguments.
				if (last && args.Count == 0 && text.Length == 0)
				{
					break;
				}
				double number;
				if (double.TryParse(text, out number))
				{
					args.Add(text);
				}
				else
				{
					Result r = EvalArg(parser, text);
					// A NaN value with no string becomes an empty argument.
					args.Add(r.String ?? (double.IsNaN(r.Value) ? string.Empty : r.Value.ToString(CultureInfo.InvariantCulture)));
				}
				if (last)
				{
					break;
				}
			}
			return args;
		}

		public static Result GetArg(Parser parser, string data, ref int from, bool isNumber)
		{
			int end = FindArgEnd(data, from);
			string text = data.Substring(from, end - from);
			from = end < data.Length && data[end] != ';' ? end + 1 : end;
			Result r = EvalArg(parser, text);
			double number;
			// When the caller wants a number, numeric text from a string result is converted into
			// one.
			if (isNumber && r.String != null && double.TryParse(r.String, out number))
			{
				return new Result(number);
			}
			return r;
		}

		public static string GetToken(Parser parser, string data, ref int from, char[] to)
		{
			int end = data.IndexOfAny(to, from);
			if (end < 0)
			{
				end = data.Length;
			}
			string token = data.Substring(from, end - from);
			// Consumes the delimiter; if none is found, the rest of the string is the token.
			from = end < data.Length ? end + 1 : end;
			return token;
		}

		public static string GetNextToken(string data, ref int from)
		{
			if (from >= data.Length)
			{
				return string.Empty;
			}
			int end = data.IndexOfAny(TOKEN_SEPARATION, from);
			if (end < 0)
			{
				end = data.Length;
			}
			string token = data.Substring(from, end - from);
			// Unlike GetToken, leaves the separator in place to be read next.
			from = end;
			return token;
		}

		public static string GetComparison(Parser parser, string data, ref int from)
		{
			// Skips the ')' of an empty "()" before reading.
			if (0 < from && from < data.Length && data[from] == ')' && data[from - 1] == '(')
			{
				from++;
			}
			int start = from;
			// Reads the longest run of =, < and >, so "<=" returns "<=". If there is none, an
			// error is logged and an empty string is returned.
			while (from < data.Length && COMPARE_CHARS.IndexOf(data[from]) >= 0)
			{
				from++;
			}
			if (from == start)
			{
				parser.logger.Add(Logger.Level.Error, "比較演算子がありません");
			}
			return data.Substring(start, from - start);
		}

		public static int ExtractArrayElement(Parser parser, ref string key)
		{
			int open = key.IndexOf('(');
			if (open <= 0 || key[key.Length - 1] != ')')
			{
				return -1;
			}
			int from = 0;
			// For "a(2)" this evaluates "2", shortens key to "a" and returns 2. A fractional index
			// such as 1.7 becomes 1.
			Result r = parser.LoadAndCalculate(key.Substring(open + 1, key.Length - open - 2), ref from, Constants.END_ARG_ARRAY);
			double index = r.Value;
			if (double.IsNaN(index) && r.String != null)
			{
				// A failed TryParse writes 0, so a string index that does not parse reads element
				// 0.
				double.TryParse(r.String, out index);
			}
			if (double.IsNaN(index) || index < 0)
			{
				parser.logger.Add(Logger.Level.Error, "不正なインデックスです " + key);
				// On error, key is left unchanged.
				return -1;
			}
			key = key.Substring(0, open);
			return (int)index;
		}

		internal static string Unquote(string text)
		{
			return text.Substring(1, text.Length - 2).Replace("\\\"", "\"");
		}

		private static int FindArgEnd(string data, int from)
		{
			int depth = 0;
			bool isText = false;
			for (int i = from; i < data.Length; i++)
			{
				char c = data[i];
				if (isText)
				{
					if (c == '\\')
					{
						// Inside quotes a backslash skips the next character, so an escaped quote
						// does not end the text.
						i++;
					}
					else if (c == '"')
					{
						isText = false;
					}
					continue;
				}
				switch (c)
				{
				case '"':
					isText = true;
					break;
				case '(':
					depth++;
					break;
				case ')':
					if (depth == 0)
					{
						// Only an unmatched ')' or a top-level ',' ends the argument; ';' ends it
						// at any depth.
						return i;
					}
					depth--;
					break;
				case ',':
					if (depth == 0)
					{
						return i;
					}
					break;
				case ';':
					return i;
				}
			}
			return data.Length;
		}

		private static Result EvalArg(Parser parser, string text)
		{
			if (1 < text.Length && text[0] == '"' && text[text.Length - 1] == '"')
			{
				return new Result(double.NaN, Unquote(text));
			}
			double number;
			if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number))
			{
				return new Result(number);
			}
			char c = text.Length == 0 ? '\0' : text[0];
			int end = text.IndexOfAny(TOKEN_SEPARATION);
			// Text that does not start with a digit, '(', '-', '.' or a registered function name
			// is returned as a plain string. A bare word therefore stays text instead of being
			// evaluated.
			if (c == '\0' || !(char.IsDigit(c) || c == '(' || c == '-' || c == '.' || parser.functions.FunctionExists(end < 0 ? text : text.Substring(0, end))))
			{
				return new Result(double.NaN, text);
			}
			int from = 0;
			return parser.LoadAndCalculate(text, ref from, Constants.END_LINE_ARRAY);
		}
	}
}
