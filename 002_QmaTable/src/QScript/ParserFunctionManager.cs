/*
 * Registry of script functions by name; CreateFunction turns a token into a function object.
 */
using System.Collections.Generic;

namespace QScript
{
	public class ParserFunctionManager
	{
		private Dictionary<string, ParserFunction> m_functions = new Dictionary<string, ParserFunction>();

		public void AddFunction(string name, ParserFunction function)
		{
			m_functions[name] = function;
		}

		public bool FunctionExists(string name)
		{
			return m_functions.ContainsKey(name);
		}

		public ParserFunction GetFunction(string name)
		{
			ParserFunction function;
			return m_functions.TryGetValue(name, out function) ? function : null;
		}

		public ParserFunction CreateFunction(string data, ref int from, string item, char ch)
		{
			// An empty token before '(' is a bracketed group, and a quoted token becomes a
			// constant. A registered name returns the stored instance itself. Anything else is
			// handed to StrtodFunction.
			if (item.Length == 0 && ch == '(')
			{
				return new IdentityFunction();
			}
			if (1 < item.Length && item[0] == '"' && item[item.Length - 1] == '"')
			{
				return new ParserConstant(Utils.Unquote(item));
			}
			ParserFunction function;
			if (m_functions.TryGetValue(item, out function))
			{
				return function;
			}
			return new StrtodFunction() { Item = item };
		}
	}
}
