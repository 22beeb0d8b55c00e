/*
 * Script functions for the special-move gauge and player HP. Each reads no arguments, calls one
 * command and returns NaN with null text, so amounts and limits come from the commands
 * implementation.
 */
namespace QScript.Function.Battle
{
	public class AddSpGaugeFunction : BattleEventParserFunction
	{
		internal AddSpGaugeFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.AddSpGauge();
			return new Result(double.NaN, null);
		}
	}

	public class SubSpGaugeFunction : BattleEventParserFunction
	{
		internal SubSpGaugeFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// Any limit on the gauge value is left to SubSpGauge; nothing is checked here.
			Commands.SubSpGauge();
			return new Result(double.NaN, null);
		}
	}

	public class PlayerHpRecoverFunction : BattleEventParserFunction
	{
		internal PlayerHpRecoverFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			Commands.PlayerHpRecover();
			return new Result(double.NaN, null);
		}
	}

	public class PlayerHpDamageSafeFunction : BattleEventParserFunction
	{
		internal PlayerHpDamageSafeFunction(BattleEventCommandsBase commandImpl)
			: base(commandImpl)
		{
		}

		protected override Result Evaluate(Parser parser, string data, ref int from)
		{
			// Per the command's own note, HP does not drop below 1 here; that rule lives in the
			// implementation, not in this wrapper.
			Commands.PlayerHpDamageSafe();
			return new Result(double.NaN, null);
		}
	}
}
