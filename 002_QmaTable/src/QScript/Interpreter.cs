/*
 * Runs a small brace-structured script language one statement per coroutine step. LoadScript
 * strips comments and whitespace outside strings and records "name:" labels, and CoProcess then
 * loops: the Parser evaluates one statement from the shared cursor m_currentChar, and
 * GoToNextStatement steps over separators and braces. The If, Elif, Else, Switch, Break and Jump
 * functions registered in Init call back into the Process methods, which move the cursor and push
 * entries on m_statement_stack holding a generated label for the end of the construct. When a
 * closing brace pops an If or Switch entry the cursor jumps to that label, skipping the rest of
 * the chain. Logger sends filtered messages to the Unity console and LabelManager maps label names
 * to positions in the converted text.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using TypeTable = System.Collections.Generic.Dictionary<string, string>;
using System.Diagnostics;
using System.Reflection;

namespace QScript {

	public class Logger
	{

		/// <summary>
		/// Ordered so a numeric comparison filters by severity: with Info set, Debug messages are
		/// dropped and Info, Warn and Error pass.
		/// </summary>
		public enum Level { Debug, Info, Warn, Error }

		/// <summary>
		/// One buffer per Level, indexed by the enum's int value; Flush reads and resets one of
		/// them.
		/// </summary>
		private System.Text.StringBuilder[] m_logs;
		private Level m_level = Level.Info;

		public Logger(Level level)
		{
			m_level = level;

			m_logs = new StringBuilder[System.Enum.GetValues(typeof(Level)).Length];
            for (var i = 0; i < m_logs.Length; i++)
            {
				m_logs[i] = new System.Text.StringBuilder();
            }
		}

		public void Add(Level level, string format)
		{
			if (level < m_level)
			{
				return;
			}

			int level_ = 1; // A stack frame whose method we wish to find.
			// Frame 1 is the method that called this overload; its declaring class prefixes the
			// message.
			StackFrame frame = new StackFrame(level_);
			var method = frame.GetMethod();
			var methodName = method.Name;
			var className = method.ReflectedType.FullName;
			var message = string.Format("{0}\n  {1}", className, format);

			if (level == Level.Error) {
				UnityEngine.Debug.LogError(message);
			} else if (level == Level.Warn) {
				UnityEngine.Debug.LogWarning(message);
			}else{
				UnityEngine.Debug.Log(message);
			}
		}

		public void Add(Level level, string format, object arg0)
		{
			if (level < m_level)
			{
				return;
			}

			// Each formatting overload checks the level first so string.Format is skipped for
			// filtered messages, then hands the finished text to the two-argument Add.
			Add(level, string.Format(format, arg0));
		}

		public void Add(Level level, string format, params object[] args)
		{
			if (level < m_level)
			{
				return;
			}

			Add(level, string.Format(format, args));
		}

		public void Add(Level level, System.IFormatProvider provider, string format, params object[] args) {
			if (level < m_level) {
				return;
			}

			Add(level, string.Format(provider, format, args));
		}

		public void Add(Level level, string format, object arg0, object arg1)
		{
			if (level < m_level)
			{
				return;
			}

			Add(level, string.Format(format, arg0, arg1));
		}

		public void Add(Level level, string format, object arg0, object arg1, object arg2)
		{
			if (level < m_level)
			{
				return;
			}

			Add(level, string.Format(format, arg0, arg1, arg2));
		}

		public string Flush(Level level)
		{
			// Returns the trimmed buffer for that level and replaces it with an empty one.
			string log = m_logs[(int)level].ToString().Trim();
			m_logs[(int)level] = new System.Text.StringBuilder();
			return log;
		}
	};


	public class LabelManager
	{
		/// <summary>
		/// Incremented on every MakeLabelUniq call, so generated names run _sys_0, _sys_1 and so on
		/// and are not reused.
		/// </summary>
		private uint m_uniq_label_id = 0;
		private Dictionary<string, int> m_label_list = new Dictionary<string, int>();

		public LabelManager()
		{
		}

		public bool AddLabel(string label, int index) {
			// The first index registered for a name wins; a duplicate returns false and leaves it
			// unchanged.
			if (m_label_list.ContainsKey(label))
			{
				return false;
			}
			m_label_list[label] = index;
			return true;
		}

		public string MakeLabelUniq(int index) {
			string label = "_sys_" + (m_uniq_label_id++);
			AddLabel(label, index);
			return label;
		}

		public bool IsExist(string label) {
			return m_label_list.ContainsKey(label);
		}

		public int GetLabelIndex(string label) {
			// Dictionary indexer, so an unknown label throws KeyNotFoundException; callers check
			// IsExist first.
			return m_label_list[label];
		}
	};


	public class Interpreter
	{
		/// <summary>
		/// The script after ConvertToScript; every position used by the Process methods and labels
		/// refers to this text.
		/// </summary>
		private string m_data;
		/// <summary>
		/// Cursor shared by the coroutine, the Process methods and label jumps; CoProcess passes it
		/// by ref, so a jump made inside a statement moves the loop too.
		/// </summary>
		private int m_currentChar;

		private Parser m_parser = new Parser();
		private LabelManager m_labelManager = new LabelManager();
		private Stack<StatementStack >m_statement_stack = new Stack<StatementStack>();

		private IEnumerator m_coroutine;

		private class StatementStack {
			public string statement;
			public string label;
		}

		public Interpreter()
		{
		}

		public Parser parser { get { return m_parser; } }

		public Logger logger { get { return parser.logger;  } }

		public int CurrentChar
		{
            set { m_currentChar = value; }
        }

		public LabelManager labels { get { return m_labelManager; } }

		public void Init()
		{

			// Registers the math functions, then the control-flow and output functions under the
			// names scripts use.
			ParserFunctionsMath.Append(parser.functions);

			// ユーザ関数テーブルの作成
			parser.functions.AddFunction("True", new ParserConstant("true"));
			parser.functions.AddFunction("False", new ParserConstant("false"));

			parser.functions.AddFunction("If", new IfStatement(this));
			// Elif shares IfStatement, so it is evaluated exactly like If once a failed branch has
			// been skipped to it.
			parser.functions.AddFunction("Elif", new IfStatement(this));
			parser.functions.AddFunction("Else", new ElseStatement(this));
			parser.functions.AddFunction("Switch", new SwitchStatement(this));
			parser.functions.AddFunction("Break", new BreakStatement(this));
			parser.functions.AddFunction("Jump", new JumpStatement(this));

			parser.functions.AddFunction("Print", new PrintFunction(this));
			parser.functions.AddFunction("Set", new SetVarFunction());

			// These lists are static and shared by every Interpreter; each Init call appends to
			// them again.
			ELSE_LIST.Add("Else");
			ELSE_IF_LIST.Add("Elif");
		}


		public void LoadScript(string script) {
			m_currentChar = 0;
			// Labels found here go into this interpreter's LabelManager, so they must be read
			// before the coroutine starts.
			m_data = ConvertToScript(script, ref m_labelManager);
			m_coroutine = CoProcess(script);
		}

		public IEnumerator ProcessByCoroutine(string script)
		{
			// Advances the script coroutine one step per frame until it finishes.
			while (m_coroutine != null)
			{
				if (m_coroutine.MoveNext() == false) {
					m_coroutine = null;
				}
				yield return null;
			}
		}

		private IEnumerator CoProcess(string script)
		{
			if (m_data == null)
			{
				yield break;
			}

			logger.Add(Logger.Level.Info, "start script");

			while (m_currentChar < m_data.Length)
			{
                // Evaluates one statement starting at the cursor and leaves the cursor where
                // parsing stopped.
                Result resultOut = parser.LoadAndCalculate( m_data, ref m_currentChar, Constants.END_PARSE_ARRAY);

				if (resultOut.IsError) {
					logger.Add(Logger.Level.Error, "Interpreter : 再生中にエラーが発生しました、処理を中断します");
					break;
				}

				// Moves past separators and at most one closing brace before the next statement.
				GoToNextStatement(m_data, ref m_currentChar);

				yield return null;
			}

			logger.Add(Logger.Level.Info, "end script");
		}

		public void Skip(int skipCount)
		{
			if (m_coroutine == null) {
				return;
			}
			// Steps the coroutine skipCount times within the current call, without waiting for
			// frames.
			for (int i = 0; i < skipCount; i++)
			{
				m_coroutine.MoveNext();
			}
		}
		public void RePlay() {
			m_currentChar = 0;
			// The stack is cleared so no open block from the earlier run triggers a jump.
			m_statement_stack.Clear();
			m_coroutine = CoProcess(m_data);
		}

		// 指定した行に移動する
		public void SetCurrentLine(int line)
		{
			if (m_data == null) {
				return;
			}
			int end = -1;
			int start = 0;
			for (int i = 0; i < line; i++)
			{
				end = m_data.IndexOf(';', start);
				start = end + 1;
			}
			if (0 <= end || line <= 0)
			{
				m_currentChar = Math.Min(Math.Max(end + 1, 0), m_data.Length-1);
			}
		}

		// 現在行を取得する
		public int GetCuurentLine()
		{
			if (m_data == null)
			{
				return 0;
			}
			string s = m_data.Substring(0, m_currentChar);
			// Counts ';' before the cursor, the same line numbering SetCurrentLine uses.
			return (s.Where( ch => ch == ';')).Count();
		}




		internal Result ProcessLabelJump(string label) {

			if (!m_labelManager.IsExist(label)) {
				return new Result(double.NaN, null, null);
			}
			// Labels store positions in m_data, so the jump is a direct cursor assignment; an
			// unknown label leaves the cursor where it is.
			m_currentChar = m_labelManager.GetLabelIndex(label);

			return new Result(double.NaN, null, null);
		}

		internal Result ProcessIf() {
			// 先頭にゴミが入っていることもあるので、parser を利用する
			Result arg1 = GetNextIfToken();

			// 条件を取得する
			string comparison = Utils.GetComparison(parser, m_data, ref m_currentChar);

			Result arg2 = GetNextIfToken();

			// Both sides and the operator are read in order from the cursor, which ends positioned
			// after the condition.
			var isSuccess = EvalCondition(arg1, comparison, arg2);

			if (isSuccess) {
				// The end label points past the whole If/Elif/Else chain, so the taken branch's
				// closing brace jumps over the remaining branches.
				int end_block = GetRestIfBlocksEnd(m_data, m_currentChar);
				string label = m_labelManager.MakeLabelUniq(end_block);
				m_statement_stack.Push(new StatementStack() { statement = "If", label = label });
				// Steps over the opening brace so GoToNextStatement does not push a second entry
				// for it.
				m_currentChar++;

			} else {
				// A false condition moves the cursor just past this block's closing brace, where
				// an Elif or Else can be evaluated next.
				m_currentChar = SkipBlock( m_data, m_currentChar);
			}

			return new Result(double.NaN, null, null);
		}


		internal Result ProcessElse()
		{
			// An empty stack yields null, which runs the Else block.
			StatementStack stack = (0 < m_statement_stack.Count ) ? m_statement_stack.Peek() : null;
            // An "If" on top whose chain ends with this Else block means a taken branch is still
            // open, so the Else block is skipped. Otherwise the Else block runs.
            if (stack == null || stack.statement != "If" || m_labelManager.GetLabelIndex(stack.label) != SkipBlock(m_data, m_currentChar))
            {
				// This empty entry is popped by the Else block's closing brace, which then only
				// steps past the brace.
				m_statement_stack.Push(new StatementStack());
            }else{
				m_currentChar = SkipBlock(m_data, m_currentChar);
			}

			return new Result(double.NaN, null, null);
		}

		internal Result GetNextIfToken()
		{
			// An empty operand, at the end of the text or at ')', is returned as NaN.
			if (m_currentChar >= m_data.Length || m_data[m_currentChar] == ')')
			{
				return new Result(double.NaN, null, null);
			}

			if (m_data[m_currentChar] == '"')
			{
				// 文字列の場合
				var closingQuote = m_data.IndexOf('"', m_currentChar + 1);
				// IndexOf returns -1 when no closing quote exists, which is the case caught here.
				if (closingQuote < m_currentChar)
				{
					logger.Add(Logger.Level.Error, "Couldn't extract token from " + m_data.Substring(m_currentChar));
					return new Result(double.NaN, null, null);
				}

				// Example: for "ab") at the cursor, the closing quote is 3 characters on, the
				// token is ab and the cursor moves past the quote and one more character.
				m_currentChar += 1;
				string stringToken = m_data.Substring(m_currentChar, closingQuote - m_currentChar);
				m_currentChar = closingQuote + 2;
				return new Result(double.NaN, stringToken, null);
			}

			// A non-string operand is evaluated up to the first character in
			// Constants.COMPARE_ARRAY.
			return parser.LoadAndCalculate(m_data, ref m_currentChar, Constants.COMPARE_ARRAY);
		}


		internal Result ProcessSwitch()
		{
			// The switch value is evaluated once and compared with each Case value.
			Result result = parser.LoadAndCalculate(m_data, ref m_currentChar, Constants.END_ARG_ARRAY);

			//Switch }  終了位置
			int end_block = SkipBlock(m_data, m_currentChar);

			string label = m_labelManager.MakeLabelUniq(end_block);

			m_currentChar++;
			string token = string.Empty;

			//Case条件一致探し
			while (m_currentChar < end_block)
			{

				if( m_currentChar >= m_data.Length ){
					logger.Add(Logger.Level.Error, "Switch内の構文に誤りがあります " + m_data.Substring(m_currentChar));
					break;
				}
				token = Utils.GetNextToken(m_data, ref m_currentChar);

				// When no token is read, one character is skipped so the scan still moves forward.
				if (token == string.Empty)
				{
					m_currentChar++;
				}

				//「Case」と「Default」ここだけなので、分岐にこの処理を使っているわけではない
				if (token == "Case")
				{
					m_currentChar++;
					Result result2 = parser.LoadAndCalculate(m_data, ref m_currentChar, Constants.END_ARG_ARRAY);
					var isSuccess = EvalCondition(result, "==", result2);

					// On a match the Switch entry is pushed and execution continues inside this
					// Case, until a Break or the closing brace jumps to the end label.
					if ( isSuccess )
					{
						m_statement_stack.Push(new StatementStack() { statement = "Switch", label = label });
						m_currentChar++;
						break;
					}
					else
					{
						//Case { から } の始まりまでスキップ
						m_currentChar = SkipCase(m_data, m_currentChar);
						token = string.Empty;
					}
				}
				else if (token == "Default")
				{
					// Default runs when reached; Cases placed after it are not checked.
					m_statement_stack.Push(new StatementStack() { statement = "Switch", label = label });
					m_currentChar++;
					break;
				}else if ( "Case".Length < token.Length ){

					//もうトークン文字列が Case を超えているので break の処理が Switch から抜けていないと推測できる
					token = string.Empty;
				}
            }

			// With no matching Case the cursor is clamped to the end of the block, which skips the
			// whole Switch.
			if (m_currentChar > end_block)
			{
				m_currentChar = end_block;
			}
			return new Result(double.NaN, null, null);
		}

		internal int SkipCase(string data, int start)
		{
			int pos = start;
			bool isString = false;
			string basis = string.Empty;
			char letter;
			// Collects words between the ':', ')' and ';' separators and acts on each finished
			// word; text inside quotes is ignored.
			while (pos < data.Length)
			{
                if (pos >= data.Length)
                {
                    logger.Add(Logger.Level.Error, "Switch内の構文に誤りがあります " + data.Substring(pos));
                    break;
                }
                letter = data[pos++];

				if (letter == '\"')
				{

					//文字列トークンだった
					basis = string.Empty;
					isString = !isString;
					continue;
				}

				if (isString)
				{
					//文字列はスキップ
					continue;
				}

				//単語だったらスキップ
				if (Parser.StillCollecting(basis, letter, ":);".ToCharArray()))
				{
					basis += letter;
					continue;
				}

				//Case が来たら、Break されずにネストしているのでエラー
				if (basis == "Case")
				{
					logger.Add(Logger.Level.Error, "Break されずに Case が使用されています " + data.Substring(pos));
					break;
				}

				// Switch が来たらネストしている
				if (basis == "Switch")
				{
					// A nested Switch is stepped over whole, so its own Case and Break words do
					// not end this Case.
					pos = SkipBlock(data, pos);
					basis = string.Empty;
					continue;
				}
				else if (basis == "Break")
				{
					basis = string.Empty;
					break;
				}
				basis = string.Empty;
			}
			return pos;
		}

		internal Result ProcessBreak()
		{
			// Switch の他Loop系の構文が出た場合は取れる
			// 同じ階層で何度も使われてしまう事を防ぐための処理
			if (m_statement_stack.Count == 0) {
				logger.Add(Logger.Level.Error, "Break を使用する構文内以外で Break が呼ばれました" + m_data.Substring(m_currentChar) );
				return new Result(double.NaN, null, null);
			}

			// Only Switch is a Break target; any If or block entries above it are popped on the
			// way.
			var list = new List<string>() { "Switch" };
			var stack = m_statement_stack.Peek();
			while (true) {
				if (list.Contains(stack.statement)) {
					m_statement_stack.Pop();
					break;
				}
				else {
					m_statement_stack.Pop();
					if (m_statement_stack.Count == 0) {
						logger.Add(Logger.Level.Error, "Break を使用する構文内以外で Break が呼ばれました" + m_data.Substring(m_currentChar) );
						return new Result(double.NaN, null, null);
					}
					stack = m_statement_stack.Peek();
				}
			}

			// Jumps to the end label of the Switch that was popped.
			ProcessLabelJump(stack.label);
			return new Result(double.NaN, null, null);
		}

		/// <summary>
		/// スクリプトから 不必要な空白・記号を削除する
		/// </summary>
		/// <param name="source">元のスクリプト文字列（「{」「}」はブロック表現）</param>
		/// <param name="labelManager">発見したラベルを登録する</param>
		/// <returns>無駄な空白無しの文字列</returns>
		public string ConvertToScript(string source, ref LabelManager labelManager)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(source.Length);

			bool isText = false;
			bool isComment = false;
			char pre = '\0';
			int depth_round = 0;
			int depth_blace = 0;

			// Single pass: "//" outside a string starts a comment that lasts until a newline,
			// spaces and tabs survive only inside strings, and newlines are always dropped.
			for (var i = 0; i < source.Length; i++)
			{
				var c = source[i];

				var nc = i + 1 < source.Length ? source[i + 1] : '\0';

				switch (c)
				{
					case '/':
						if (isText == false && (isComment || nc == '/'))
						{
							isComment = true;
							continue;
						}
						break;

					case '"':
						//文字列中は、文字列を中断させるものでない限り空白を残す
						if (!isComment && pre != '\\')
						{
							isText = !isText;
						}
						break;

					//空白は削除
					case ' ':
						//文字列ならば、残す
						if (isText)
						{
							sb.Append(c);
						}
						continue;

					case '\t':
						//文字列ならば、残す
						if (isText)
						{
							sb.Append(c);
						}
						continue;

					case '\n':
					case '\r':
						isComment = false;
						continue;

					case ')':
						--depth_round;
						break;

					case '(':
						++depth_round;
						break;

					case '}':
						--depth_blace;
						break;

					case '{':
						++depth_blace;
						break;
				}


				if (isComment == false)
				{
					sb.Append(c);
				}

				pre = c;	//エスケープ文字対応用に一つ前のを保存


			}

			// Round and curly brackets are counted over the whole source; a nonzero total is only
			// logged and conversion continues.
			if (depth_round != 0)
			{
				logger.Add(Logger.Level.Error, "Uneven parentheses " + '(' + ')');
			}
			if (depth_blace != 0)
			{
				logger.Add(Logger.Level.Error, "Uneven groups " + '{' + '}');
			}


            //ラベルの場所を記憶
            Match m = Regex.Match(sb.ToString(), @"(?:^(?<label>(?!Default:)\w{1,}):)|(?:;(?<label>(?!Default:)\w{1,}):)");
            while (m.Success)
			{
				// The matched text is removed, including the leading ';' for a mid-script label,
				// and the label maps to where it began, e.g. "A();lbl:B();" becomes "A()B();" with
				// lbl at 3.
				sb.Remove(m.Index, m.Length);
				labelManager.AddLabel(m.Groups["label"].Value, m.Index);
				// Matching restarts on the new text because the removal shifts every later index.
				m = Regex.Match(sb.ToString(), @"(?:^(?<label>(?!Default:)\w{1,}):)|(?:;(?<label>(?!Default:)\w{1,}):)");
            }

			//純粋な文字取得
			return sb.ToString();
		}

		/// <summary>
		/// 一つの構文を取る
		/// </summary>
		/// <param name="from"></param>
		/// <returns></returns>
		public int GoToNextStatement(string data, ref int from)
		{
			int skipCount = 0;
			while (from < data.Length)
			{
				var c = data[from];
				// Separators and opening braces are consumed until a statement character appears;
				// each opening brace pushes an empty entry.
				switch (c)
				{
					case '{':
							m_statement_stack.Push(new StatementStack() );
						from += 1;
						break;
					case '}':

						// A closing brace pops one entry: If and Switch entries jump to their end
						// label, and other entries just step past the brace.
						if (0 < m_statement_stack.Count)
						{
							var stack = m_statement_stack.Pop();
							if (stack.statement == "If")
							{
								ProcessLabelJump(stack.label);
							}else if (stack.statement == "Switch" ) {
								ProcessLabelJump(stack.label);
							}

							else
							{
								from += 1;
							}
						}else{
							logger.Add(Logger.Level.Error, "不正な終了スコープです [letter : " + from + "]");
							from += 1;
						}
						// Returns after a single closing brace, so nested closing braces are
						// handled one per step.
						skipCount++;
						return skipCount;

					case '"':
					case ')':
					case ';':
						from += 1;
						break;

					default:
						return skipCount;
				}
			}
			return skipCount;
		}

		/*! 
		 * 指定した文字以降でスコープの終了の直後まで進める
		 */
		internal int SkipBlock(string data, int start)
		{
			int pos = start;
			int from = start;

			int bracket_start = 0;
			int bracket_end = 0;

			// Counts braces from start and stops once at least one '{' was seen and the counts
			// match, e.g. "x{a{b}c}d" from 0 returns 8, the 'd'.
			while (bracket_start == 0 || bracket_start > bracket_end)
			{
				if (pos >= data.Length)
				{
					// Running off the end logs an error and returns the text length.
					logger.Add(Logger.Level.Error, "スコープのスキップに失敗 [" + data.Substring(from) + "]");
					break;
				}

				char c = data[pos++];
				switch (c)
				{
					case '{':
						bracket_start++;
						break;

					case '}':
						bracket_end++;
						break;
				}
			}

			if (bracket_start != bracket_end)
			{
				logger.Add(Logger.Level.Error, "{ と } の数の対応が取れていません");
			}

			return pos;
		}

		/// <summary>
		/// say ""; if else 等の文字列でのみ構成される単語
		/// </summary>
		private static List<string> ELSE_LIST = new List<string>();

		private static List<string> ELSE_IF_LIST = new List<string>();

		/*! 
		 * 条件分岐の残りのブロックの終了位置を取得する（ifとelifの条件が満たされなかった時に進む）
		 */
		internal int GetRestIfBlocksEnd(string data, int start)
		{
			if(data[start] != '{')
			{
				logger.Add(Logger.Level.Error, "参照文字が { でない状態で GetRestIfBlocksEnd がコールさている [" + data.Substring(start) + "]");
			}

			// Starts at the taken block's '{' and walks the chain until no Elif or Else follows.
			int pos = start;
			while (pos < data.Length)
			{
				int from = pos;

				var nextToken = Utils.GetNextToken(data, ref from);

				//else 文
				if (ELSE_LIST.Contains(nextToken))
				{
					pos = from;
					pos = SkipBlock(data, pos);
					break;
				}

				//} から始まる
				pos = from;
				// Skips the current block, or the Elif condition and block, then peeks at the next
				// token without moving.
				pos = SkipBlock(data, pos);

				int from2 = pos;
				nextToken = Utils.GetNextToken(data, ref from2);
				if (!ELSE_IF_LIST.Contains(nextToken) && !ELSE_LIST.Contains(nextToken))
				{
					//もう else も無いや
					break;
				}
			}
			// Example: for "{A}Elif(x==1){B}Else{C}D" starting at 0, the result is the index of D.
			return pos;
		}

		 
		internal bool EvalCondition(Result arg1, string comparison, Result arg2)
		{
			bool isSuccess = false;
			// Strings are compared only when both sides are strings; otherwise both numeric values
			// are used, and a string operand's value is NaN.
			if (arg1.String != null && arg2.String != null)
			{
				isSuccess = CompareStrings(arg1.String, comparison, arg2.String);
			}
			else
			{
				isSuccess = CompareNumbers(arg1.Value, comparison, arg2.Value);
			}
			return isSuccess;
		}

		internal bool CompareStrings(string str1, string comparison, string str2)
		{
			if (str1 == null || str2 == null)
			{
				logger.Add(Logger.Level.Error, "Inconsistent comparison data in [" + m_data.Substring(m_currentChar) + "]");
				return false;
			}
			// Ordering and equality ignore case under the invariant culture, so "abc" == "ABC" is
			// true.
			var comparer = StringComparison.InvariantCultureIgnoreCase;
			switch (comparison)
			{
				case "==":
					return str1.Equals(str2, comparer);
				case "<>":
					return !str1.Equals(str2, comparer);
				case "<=":
					return string.Compare(str1, str2, comparer) <= 0;
				case ">=":
					return string.Compare(str1, str2, comparer) >= 0;
				case "<":
					return string.Compare(str1, str2, comparer) < 0;
				case ">":
					return string.Compare(str1, str2, comparer) > 0;
				default:
					logger.Add(Logger.Level.Error, "Unknown comparison: " + comparison);
					return false;
			}
		}

		internal bool CompareNumbers(double num1, string comparison, double num2)
		{
			// Any NaN operand, including a string compared with a number, logs an error and gives
			// false.
			if (double.IsNaN(num1) || double.IsNaN(num2))
			{
				logger.Add(Logger.Level.Error, "Inconsistent comparison data in [" + m_data.Substring(m_currentChar) + "]");
				return false;
			}

			switch (comparison)
			{
				// Exact double equality, so 0.1 + 0.2 == 0.3 is false.
				case "==":
					return num1 == num2;
				case "<>":
					return !(num1 == num2);
				case "<=":
					return num1 <= num2;
				case ">=":
					return num1 >= num2;
				case "<":
					return num1 < num2;
				case ">":
					return num1 > num2;
				default:
					logger.Add(Logger.Level.Error, "Unknown comparison: " + comparison);
					return false;
			}
		}
	}
}
