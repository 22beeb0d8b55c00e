// Stand-in for the Adjust attribution SDK: keeps tracked events and session parameters; the ad ids come only from a test.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public AdjustEvent(string eventToken) { EventToken = eventToken; }
		public string EventToken { get; }
		public Dictionary<string, string> CallbackParameters { get; } = new Dictionary<string, string>();
		public void addCallbackParameter(string key, string value) { CallbackParameters[key] = value; }
	}

	public static class Adjust
	{
		static readonly List<Action<string>> googleAdIdWaiters = new List<Action<string>>();
		public static List<AdjustEvent> TrackedEvents { get; } = new List<AdjustEvent>();
		public static Dictionary<string, string> SessionCallbackParameters { get; } = new Dictionary<string, string>();
		public static string Adid { get; set; }

		public static void trackEvent(AdjustEvent adjustEvent) { if (adjustEvent != null) TrackedEvents.Add(adjustEvent); }

		public static void addSessionCallbackParameter(string key, string value) { SessionCallbackParameters[key] = value; }

		public static string getAdid() { return Adid; }

		/// <summary>
		/// The Adjust SDK reads the advertising id and calls back by itself; here each callback
		/// waits in a queue until DeliverGoogleAdId runs.
		/// </summary>
		public static void getGoogleAdId(Action<string> onDeviceIdsRead) { if (onDeviceIdsRead != null) googleAdIdWaiters.Add(onDeviceIdsRead); }

		public static void DeliverGoogleAdId(string adId)
		{
			var waiters = googleAdIdWaiters.ToArray();
			googleAdIdWaiters.Clear();
			foreach (var w in waiters) w(adId);
		}
	}
}
