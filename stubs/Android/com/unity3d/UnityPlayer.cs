// Stand-in for the Java side of com.unity3d.player.UnityPlayer: the current activity (the billing activity) and UnitySendMessage into the engine stand-in.
using System;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static android.app.Activity currentActivity = new jp.garvetra.android.common.iab.GarvetraIabUnityPlayerActivity();

		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			var t = Type.GetType("UnityEngine.GameObject, UnityEngine");
			var go = t?.GetMethod("Find", new[] { typeof(string) })?.Invoke(null, new object[] { gameObjectName });
			if (go == null) return;
			t.GetMethod("SendMessage", new[] { typeof(string), typeof(object) }).Invoke(go, new object[] { methodName, message });
		}
	}
}
