/*
 * Vibrates once through Unity's Handheld, or plays a timed pattern through JNI on Android's
 * vibrator service.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Vibration
{
	public static void Start()
	{
		Handheld.Vibrate();
	}

	public static void Start(List<long> pattern)
	{
		using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
		using (var vibrator = activity.Call<AndroidJavaObject>("getSystemService", "vibrator"))
		{
			// A repeat index of -1 plays the pattern once.
			vibrator.Call("vibrate", pattern.ToArray(), -1);
		}
	}
}
