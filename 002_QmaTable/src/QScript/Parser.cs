/*
 * Evaluates one line of script as an expression. Process strips spaces, tabs and newlines and logs
 * unbalanced brackets. LoadAndCalculate then gathers characters into a token and has
 * functions.CreateFunction turn it into a ParserFunction. It evaluates that function, which may
 * re-enter LoadAndCalculate for arguments, and stores the number with the operator after it. Merge
 * folds that list by operator priority. A NaN or error result stops the walk and is returned as
 * is.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using QScript.Function.ADV;

namespace QScript
{
public class Parser
{
	/// <summary>
	/// A number paired with the operator that follows it in the text.
	/// </summary>
	private class Cell
	{
	    internal Cell(double value, char action)
	    {
		    Value = value;
		    Action = action;
	    }
	    internal double Value { get; set; }
	    internal char Action { get; set; }
    }

	private Logger m_logger = new Logger(Logger.Level.Debug);
	private ParserFunctionManager m_parserFunctionManager = new ParserFunctionManager ();
	
	public Parser() {
	}

	public static bool Verbose { get; set; }

	public Logger logger { get { return m_logger; } }
	public ParserFunctionManager functions { get { return m_parserFunctionManager; } }

	public Result Process(string data)
	{
		// 空白を取り除く
		// readの成功した文字数だけ進む
		string item = Preprocess(data);
		int from = 0;
		return LoadAndCalculate(item, ref from, Constants.END_LINE_ARRAY);
    }

	private string Preprocess(string data) {
		// 入力データが確認
		if (data.IsNullOrWhiteSpace()) {
			// Null or blank input throws rather than returning a Result.
			throw new ArgumentException("Loaded empty data");
		}

		// 空白を取り除く、括弧のバランスをチェック
		int parenthese = 0;
		var b = new StringBuilder(data.Length);
		for (int i = 0; i < data.Length; i++) {
			char ch = data[i];
			switch (ch) {
			// Whitespace is removed everywhere, so "a b" reads as "ab".
			case '\t': case '\n': case ' ':
				continue;
			case ')':
				parenthese--;
				break;
			case '(':
				parenthese++;
				break;
			}
			b.Append(ch);
        }
        if (parenthese != 0) {
			logger.Add (Logger.Level.Error, "括弧の数が一致しません");
        }
		return b.ToString();
    }


	public Result LoadAndCalculate(String data, ref int from, char[] to) {
		// Starting at the end or on a terminator yields NaN without consuming anything.
		if (from >= data.Length || to.Contains(data[from])) {
			return new Result(double.NaN);
		}

		List<Cell> listToMerge = new List<Cell>(16);
		StringBuilder item = new StringBuilder ();
		do {
			// 値を取り出す
			char ch = data[from++];

			if (StillCollecting(item.ToString(), ch, to)) {
				item.Append(ch);
				// A collected character continues the token unless a terminator follows. A
				// character that is not collected ends the token and is passed to CreateFunction
				// as the separator.
				if(from < data.Length && !to.Contains(data[from]))continue;
			}
			var itemString = item.ToString();
			ParserFunction parserFunc = functions.CreateFunction(data, ref from, itemString, ch);
			var result = parserFunc.GetValue(this, data, ref from);

			if(result.IsError)return result;
			if (double.IsNaN(result.Value)) {
				return result;
			}

			// 算符を更新
			char action = ValidAction(ch) ? ch : UpdateAction(data, ref from, ch, to);

			// When ch was not an operator, UpdateAction has scanned ahead for one and moved from
			// past it.
			listToMerge.Add(new Cell(result.Value, action));
			item = new StringBuilder ();

		} while (from < data.Length && !to.Contains(data[from]));

		// ')' を消費
		if (from < data.Length && data[from] == ')') {
			from++;
		}

		// 数値リストをマージ
		var current = listToMerge[0];
		int index = 1;
		var ret = new Result ();
		ret.Value = Merge(current, ref index, listToMerge, false);
		return ret;
    }

	public static bool StillCollecting(string item, char ch, char[] to) {
		if (to.Contains(ch)) {
			return false;
		}
		char stopChar = to.Contains(')') || to.Contains('\n') ? ')' : '\n';
		if (item.Length == 0) {
			// A leading '-' stays in the token, so "-3" is read as one item rather than as an
			// operator.
			if (ch == '-' || ch == ')') {
				return true;
			}
		}
		if (!ValidAction(ch) && ch != '(' && ch != '{' && ch != stopChar) {
			return true;
        }
		return false;
    }

	private static bool ValidAction(char ch) {
		if ((ch == '%') || (ch == '*') || (ch == '/') ||
		    (ch == '+') || (ch == '-') || (ch == '^')) {
			return true;
        }
		return false;
    }

    // from を更新して、action文字で返す
	private static char UpdateAction(string item, ref int from, char ch, char[] to) {
		// At the end, on ')' or on a terminator, this returns ')' and from does not move.
		// Otherwise from lands just past the first operator found, or on the last scanned
		// character if there is none.
		if (from >= item.Length || item[from] == ')' || to.Contains(item[from])) {
			return ')';
		}

		//  action文字を取得
		int index = from;
		char action = ch;
		while (!ValidAction (action) && index < item.Length) {
			action = item [index++];
		}

		from = ValidAction (action) ? index : index > from ? index - 1 : from;
		return action;
	}

	private double Merge(Cell current, ref int index, List<Cell> listToMerge, bool mergeOneOnly = false) {
		if (Verbose) {
			PrintList (listToMerge, index - 1);
		}

		// For 2+3*4 the cells are (2,'+'), (3,'*'), (4,')'). '+' cannot absorb the higher '*', so
		// the recursive call first folds 3*4 into 12, then 2+12 gives 14.
		while ( index < listToMerge.Count ) {
			Cell next = listToMerge[index++];
			while (!CanMergeCells (current, next)) {
				Merge (next, ref index, listToMerge, true);
			}
			MergeCells (current, next);
			if (mergeOneOnly) {
				break;
			}
		}
		if (Verbose) {
			logger.Add (Logger.Level.Info, "Calculated:" + current.Value);
		}
		return current.Value;
    }

	private void MergeCells(Cell leftCell, Cell rightCell) {
		switch (leftCell.Action)
		{
		case '^': leftCell.Value = Math.Pow(leftCell.Value, rightCell.Value); break;
		case '%': leftCell.Value %= rightCell.Value; break;
		case '*': leftCell.Value *= rightCell.Value; break;

		case '/':
			// Dividing by zero logs an error and gives 0 instead of infinity.
			if (rightCell.Value == 0) {
				logger.Add (Logger.Level.Error, "0 除算が発生");
				leftCell.Value = 0;
				break;
			}
			leftCell.Value /= rightCell.Value;
			break;

		case '+': leftCell.Value += rightCell.Value; break;
		case '-': leftCell.Value -= rightCell.Value; break;
		default: break;
         }
		 // The left cell takes over the right cell's operator, so it can keep merging with the
		 // cells after it.
		 leftCell.Action = rightCell.Action;
     }

	private static bool CanMergeCells(Cell leftCell, Cell rightCell){
		// Equal priorities merge left to right, so 2-3+4 gives 3 and 2^3^2 gives 64.
		return GetPriority (leftCell.Action) >= GetPriority (rightCell.Action);
	}

	private static int GetPriority(char action) {
		switch (action) {
		case '^' : return 4;
		case '*': case '/': case '%': return 3;
		case '+': case '-': return 2;
		default: return 0;
		}
	}

	private void PrintList(List<Cell> list, int from) {
		logger.Add (Logger.Level.Info, "Merging list:");
		for (int index = from; index < list.Count; index++) {
			logger.Add(Logger.Level.Info, " (" + list[index].Value + ", '" + list[index].Action + "')");
		}
	}
}

} // QuestScript
