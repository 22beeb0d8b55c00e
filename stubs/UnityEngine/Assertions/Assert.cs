// Stand-in for Unity's Assertions: a failed assertion is logged as an Assert message.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void False(bool condition, string message = null) { if (condition) Debug.unityLogger.Log(LogType.Assert, "Assertion failed. Value was True" + (message != null ? "\n" + message : "")); }
	}
}
