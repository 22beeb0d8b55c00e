/// <summary>
/// Holds a single integer category constant whose value is zero.
/// </summary>
public static class StopCategoryID
{
	public const int BATTLE_STD_SPECIAL_SKILL = 0;
}
