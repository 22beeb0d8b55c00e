using UnityEngine;

/// <summary>
/// ログインボーナス受け取りでアイテムを取得した場合、ここに格納されます。
/// </summary>
public struct LoginBonusItemInfo
{
	/// <summary>
	/// 取得アイテムのカテゴリタイプ
	/// </summary>
	public uint CategoryType;
	
	/// <summary>
	/// 取得アイテムのカテゴリID
	/// </summary>
	public uint CategoryID;
	
	/// <summary>
	/// 取得アイテムの数
	/// </summary>
	public uint ItemNum;
}
