using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プロト用仮ゲームデータ注入
/// </summary>
public class GameDataPrototype
{
	/// <summary>
	/// スキルセット
	/// </summary>
	[System.Serializable]
	public class SkillSet
	{
		public string name;
		public List<int> ids;
	}
	/// <summary>
	/// スキルセット
	/// </summary>
	public static List<SkillSet> skillSets = new List<SkillSet>() {
		new SkillSet(){ name = "スキルセットA", ids = new List<int>(){ 1, 2, 3, 4, 5 } },
		new SkillSet(){ name = "スキルセットB", ids = new List<int>(){ 1, 2, 3, 6, 7 } },
	};

	/// <summary>
	/// プレイヤーがもつイベント
	/// </summary>
	public static readonly int[] playerHoldEvents = new int[] { 8, 10, 9, 11 };

	/// <summary>
	/// イベントセット * 部屋数分 のEventNoが入ってる
	/// </summary>
	private static List<List<List<int>>> eventSets = new List<List<List<int>>>() {
		new List<List<int>>() {
			new List<int>() { 1,2,3,1,6,1,2,3,2,6 },
			new List<int>() { 1,2,3,1,6,1,2,3,2,6 },
			new List<int>() { 4,4,4,4,4,4,4,4,4,4 },
		},
		new List<List<int>>() {
			new List<int>() { 1,2,3,1,6,1,2,3,2,6 },
			new List<int>() { 1,2,3,1,6,1,2,3,2,6 },
			new List<int>() { 4,4,4,4,4,4,4,4,4,4 },
		},
	};

	/// <summary>
	/// 指定イベントセットのイベントIDリスト
	/// </summary>
	/// <param name="eventSetNo"></param>
	/// <param name="roomIdx"></param>
	/// <returns></returns>
	public static List<int> GetEventSet( int eventSetNo, int roomIdx )
	{
		// Returns a copy, so callers may shuffle or edit the list without changing the shared
		// table. Out-of-range set or room indices throw.
		return new List<int>( eventSets[eventSetNo][roomIdx] );
	}
	/// <summary>
	/// 指定イベントセットの部屋数
	/// </summary>
	/// <param name="eventSetNo"></param>
	/// <returns></returns>
	public static int GetEventSetRoomNum( int eventSetNo )
	{
		// Each set here holds three rooms of ten events each.
		return eventSets[eventSetNo].Count;
	}
	/// <summary>
	/// イベントセットの数
	/// </summary>
	/// <returns></returns>
	public static int GetEventSetNum()
	{
		// Callers should keep event set numbers below this count.
		return eventSets.Count;
	}
}
