// Stand-in for the Java side of com.garvetra.gcm.Plugin: local notifications kept in a list; one is delivered to the callback object only when a test fires it.
using System;
using System.Collections.Generic;

namespace com.garvetra.gcm
{
	public static class Plugin
	{
		public sealed class LocalPush
		{
			public int Id, Seconds;
			public string Ticker, Title, Message;
			public DateTime Due;
		}

		static readonly List<LocalPush> pushes = new List<LocalPush>();
		public static IReadOnlyList<LocalPush> LocalPushes { get { return pushes; } }
		public static bool DebugMode { get; private set; }
		public static string CallbackObject { get; private set; }
		public static string CallbackMethod { get; private set; }

		public static void SetDebugMode(bool mode) { DebugMode = mode; }

		public static void SetCallbackFunction(string gameObjectName, string methodName) { CallbackObject = gameObjectName; CallbackMethod = methodName; }

		public static void LocalPushRegist(int id, int sec, string ticker, string title, string message)
		{
			LocalPushRemove(id);
			pushes.Add(new LocalPush { Id = id, Seconds = sec, Ticker = ticker, Title = title, Message = message, Due = DateTime.UtcNow.AddSeconds(sec) });
		}

		public static void LocalPushRemove(int id) { pushes.RemoveAll(p => p.Id == id); }

		public static void LocalPushRemoveAll() { pushes.Clear(); }

		public static bool Fire(int id)
		{
			var p = pushes.Find(x => x.Id == id);
			if (p == null) return false;
			pushes.Remove(p);
			if (CallbackObject != null) com.unity3d.player.UnityPlayer.UnitySendMessage(CallbackObject, CallbackMethod, p.Message);
			return true;
		}
	}
}
