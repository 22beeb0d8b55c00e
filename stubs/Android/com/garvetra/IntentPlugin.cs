// Stand-in for the Java side of com.garvetra.intent.Plugin: the URL the app was opened with, held until cleared; a test sets it.
namespace com.garvetra.intent
{
	public static class Plugin
	{
		static string initializeUrl;

		public static void SetInitializeUrl(string url) { initializeUrl = url; }

		public static string GetInitializeUrl() { return initializeUrl; }

		public static void ClearInitializeUrl() { initializeUrl = null; }
	}
}
