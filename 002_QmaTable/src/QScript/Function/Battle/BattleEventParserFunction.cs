/*
 * Base for battle script functions: stores the command object that each subclass's Evaluate
 * forwards its parsed arguments to.
 */
namespace QScript.Function.Battle
{
	public class BattleEventParserFunction : ParserFunction
	{
		public BattleEventParserFunction(BattleEventCommandsBase commandImplements)
		{
			m_commands = commandImplements;
		}
		protected BattleEventCommandsBase Commands
		{
			get
			{
				return m_commands;
			}
		}

		private BattleEventCommandsBase m_commands;
	}
}
