/*
 * Gives the gacha payment kinds and NG types fixed integer values.
 */
namespace Gacha
{
	/// <summary>
	/// 支払い方法
	/// </summary>
	public enum KindOfPayment : int
	{
		Magica = 0,
		Pay = 1,
		Ticket = 2,
		Tutorial = 3,
	}

	public enum NgType : int
	{
		None = 0,
		Short = 1,
		Date = 2,
	}
}
