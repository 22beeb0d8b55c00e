/*
 * Numeric helpers: clamps, wrap-around within an int range, float-to-int conversions through
 * decimal, CompareTo wrappers for sorting, an in-place shuffle and Bezier evaluation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 数値計算のユーティリティ
/// </summary>
public static class UtilsMath
{
	public static int Clamp(int _value, int _min, int _max)
	{
		// With _min above _max, values below _min give _min and all others give _max.
		return (_value < _min) ? _min : (_value > _max) ? _max : _value;
	}

	public static uint Clamp(uint _value, uint _min, uint _max)
	{
		return (_value < _min) ? _min : (_value > _max) ? _max : _value;
	}

	public static long Clamp(long _value, long _min, long _max)
	{
		return (_value < _min) ? _min : (_value > _max) ? _max : _value;
	}

	public static ulong Clamp(ulong _value, ulong _min, ulong _max)
	{
		return (_value < _min) ? _min : (_value > _max) ? _max : _value;
	}

	public static float Clamp(float _value, float _min, float _max)
	{
		return (_value < _min) ? _min : (_value > _max) ? _max : _value;
	}

	/// <summary>
	/// 範囲を超えた値を反対側に回り込ませる
	/// </summary>
	public static int Loop(int _value, int _min, int _max)
	{
		// Loop(7, 0, 4) has range 5 and offset 2, so it gives 2. For Loop(-1, 0, 4), % keeps the
		// sign, so offset -1 is moved up to 4.
		int range = _max - _min + 1;
		int offset = (_value - _min) % range;
		return _min + ((offset < 0) ? offset + range : offset);
	}

	/// <summary>
	/// パラメータ計算用の切り捨て。floatの誤差（2.9999998など）を有効桁7桁に丸めてから切り捨てる
	/// </summary>
	public static uint FloorToUintParam(float _value)
	{
		// Negative results throw OverflowException in the uint cast; NaN or infinity throws in the
		// float-to-decimal cast.
		return (uint)Math.Floor((decimal)_value);
	}

	public static int FloorToIntParam(float _value)
	{
		return (int)Math.Floor((decimal)_value);
	}

	public static int RoundParam(float _value)
	{
		// Midpoints go away from zero: 2.5 gives 3 and -2.5 gives -3.
		return (int)Math.Round((decimal)_value, MidpointRounding.AwayFromZero);
	}

	public static int ComparisonUintToInt(uint _a, uint _b)
	{
		return _a.CompareTo(_b);
	}

	public static int ComparisonUlongToInt(ulong _a, ulong _b)
	{
		return _a.CompareTo(_b);
	}

	public static int ComparisonDatetimeToInt(DateTime _a, DateTime _b)
	{
		return _a.CompareTo(_b);
	}

	public static void Swap<T>(IList<T> _list, int _index1, int _index2)
	{
		T tmp = _list[_index1];
		_list[_index1] = _list[_index2];
		_list[_index2] = tmp;
	}

	public static void RandomShuffle<T>(IList<T> _list)
	{
		for (int i = _list.Count - 1; i > 0; --i)
		{
			// Random.Range's int max is exclusive, so i + 1 lets index i swap with itself.
			Swap(_list, i, UnityEngine.Random.Range(0, i + 1));
		}
	}

	/// <summary>
	/// 制御点列のベジェ曲線
	/// </summary>
	public class BezierCurve
	{
		private Vector3[] points;

		public BezierCurve(Vector3[] _controlPoints)
		{
			points = _controlPoints;
		}

		/// <summary>
		/// t(0～1)の位置
		/// </summary>
		public Vector3 Evaluate(float _t)
		{
			// Lerping a clone leaves the control points intact; each pass shrinks the live points
			// by one until work[0] is the result. An empty array throws.
			Vector3[] work = (Vector3[])points.Clone();
			for (int n = work.Length - 1; n > 0; --n)
			{
				for (int i = 0; i < n; ++i)
				{
					work[i] = Vector3.Lerp(work[i], work[i + 1], _t);
				}
			}
			return work[0];
		}
	}
}
