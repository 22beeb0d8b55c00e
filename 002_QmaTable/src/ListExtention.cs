using System;
using System.Collections.Generic;
using UnityEngine;

public static class ListExtention
{
	public static void Shuffle<T>( this List<T> list)
	{
		int n = list.Count;
		List<T> li = list;
		while(1 < n)
		{
			n--;
			// Range with int arguments excludes the upper bound, so k is in 0..n.
			int k = UnityEngine.Random.Range(0, n + 1);
			T value = li[k];
			li[k] = li[n];
			li[n] = value;
		}
	}


	/// <summary>
	/// The same seed and list length always produce the same order, independent of
	/// UnityEngine.Random.
	/// </summary>
	public static void Shuffle<T>(this List<T> list, int randomSeed)
	{
		System.Random random = new System.Random(randomSeed);
		int n = list.Count;
		List<T> li = list;
		while (1 < n)
		{
			n--;
			int k = random.Next(0, n + 1);
			T value = li[k];
			li[k] = li[n];
			li[n] = value;
		}
	}
}

// EOF
