// Stand-in for Unity's Application: folders under one data root (UNITY_DATA_ROOT), the Android platform, log events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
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

		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isPlaying => true;
		public static bool genuine => true;
		public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
		public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") is string v && v.Length > 0 ? v : "1.0.0";
		public static string unityVersion => "2019.4.40f1";
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		static bool s_Quitting;

		public static void OpenURL(string url) => Publish("Application.OpenURL: " + url, "", LogType.Log);
		public static void Quit()
		{
			if (s_Quitting) return;
			s_Quitting = true;
			Broadcast("OnApplicationQuit", null);
			quitting?.Invoke();
		}
		internal static void SetPause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
			Broadcast("OnApplicationFocus", !paused);
		}
		internal static void ResetState() => s_Quitting = false;
		static void Broadcast(string method, object arg)
		{
			foreach (var mb in Engine.s_Behaviours.ToArray())
				if (mb.isActiveAndEnabled) Engine.Message(mb, method, arg);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static readonly object s_Lock = new object();
		static string File => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, string>();
				if (System.IO.File.Exists(File))
					foreach (var line in System.IO.File.ReadAllLines(File))
					{
						int i = line.IndexOf('\t');
						if (i > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return s_Values;
			}
		}
		static void Set(string k, string v) { lock (s_Lock) { Values[k] = v; Save(); } }
		static string Get(string k) { lock (s_Lock) return Values.TryGetValue(k, out var v) ? v : null; }
		public static void SetInt(string key, int value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => float.TryParse(Get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
		public static bool HasKey(string key) => Get(key) != null;
		public static void DeleteKey(string key) { lock (s_Lock) { Values.Remove(key); Save(); } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
		public static void Save()
		{
			var lines = new List<string>();
			foreach (var kv in Values) lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value));
			System.IO.File.WriteAllLines(File, lines);
		}
		internal static void Reload() { s_Values = null; }
	}
}
