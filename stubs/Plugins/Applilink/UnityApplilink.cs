// Stand-in for the Applilink ad SDK: keeps the user id, the ads asked for by name and the ones opened; no ad is ever served.
using System.Collections.Generic;
using UnityEngine;

public static class UnityApplilink
{
	public class Ad { public string Name { get; internal set; } }

	public class Recommend : Ad { }

	static readonly Dictionary<string, Ad> ads = new Dictionary<string, Ad>();
	public static string UserId { get; private set; }
	public static List<Ad> Opened { get; } = new List<Ad>();

	public static void SetUserId(string userId) { UserId = userId; }

	public static T GetAd<T>(string name) where T : Ad, new()
	{
		string key = name ?? string.Empty;
		if (!ads.TryGetValue(key, out var ad) || !(ad is T)) ads[key] = ad = new T { Name = name };
		return (T)ad;
	}

	public static void Open(Ad ad) { if (ad != null) Opened.Add(ad); }
}

public static class UnityApplilinkPlugin
{
	public static int UnusedInStoreCount { get; private set; }

	public static void UnusedInStore() { UnusedInStoreCount++; }
}

public class UnityApplilinkListener : MonoBehaviour
{
	public string adName;
}
