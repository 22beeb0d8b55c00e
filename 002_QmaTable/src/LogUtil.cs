/// <summary>
/// ログ出力
/// </summary>
public static class LogUtil
{
	public static void Assert(bool _condition)
	{
		UnityEngine.Debug.Assert(_condition);
	}
}
