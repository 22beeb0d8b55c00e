// Stand-in for Unity's Application: folders under one data root (UNITY_DATA_ROOT), the Android platform, log events.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();
		public static event LogCallback logMessageReceived;
		public static event LowMemoryCallback lowMemory;
		public static event Action quitting;

		internal static void Publish(string msg, string trace, LogType type)
		{
			(type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? msg : type == LogType.Exception ? "[Exception] " + msg + "\n" + trace : "[" + type + "] " + msg);
			try { logMessageReceived?.Invoke(msg, trace, type); }
			catch (Exception e) { Console.Error.WriteLine("log handler failed: " + e.Message); }
		}

		static string Dir(string sub)
		{
			var root = Environment.GetEnvironmentVariable("UNITY_DATA_ROOT");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "unity-standin");
			var d = Path.Combine(Path.GetFullPath(root), sub);
			Directory.CreateDirectory(d);
			return d.Replace('\\', '/');
		}
		public static string persistentDataPath => Dir("files");
		public static string temporaryCachePath => Dir("cache");
		public static string dataPath => Dir("data");
		public static string streamingAssetsPath => Dir("data/StreamingAssets");

		/// <summary>
		/// Fixed to Android; Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isPlaying => true;
		public static bool genuine => true;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
		public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") is string v && v.Length > 0 ? v : "1.0.0";
		public static string unityVersion => "2019.4.40f1";
		public static int targetFrameRate { get; set; } = -1;
		static bool s_Quitting;

		/// <summary>
		/// Only logs the URL; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => Publish("Application.OpenURL: " + url, "", LogType.Log);
		public static void Quit()
		{
			// Nothing exits the process here; Unity's Quit ends the player.
			if (s_Quitting) return;
			s_Quitting = true;
			Broadcast("OnApplicationQuit", null);
			quitting?.Invoke();
		}
		internal static void ResetState() => s_Quitting = false;
		static void Broadcast(string method, object arg)
		{
			foreach (var mb in Engine.s_Behaviours.ToArray())
				if (mb.isActiveAndEnabled) Engine.Message(mb, method, arg);
		}
	}
}
