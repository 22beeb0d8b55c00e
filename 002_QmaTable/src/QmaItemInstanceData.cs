/*
 * Holds an item id and a count parsed from a dictionary; each key is optional and an absent one
 * leaves its value at 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アイテムインスタンスデータ
/// </summary>
public class QmaItemInstanceData
{
	ulong m_ItemId = 0;
	uint m_Num = 0;

	//ゲッター
	public ulong ItemId { get { return m_ItemId; } }
	public uint Num { get { return m_Num; } }

	//解析
	public void Parse(object _obj)
	{
		Dictionary<string, object> block = _obj as Dictionary<string, object>;

		if (block.ContainsKey("item_id"))
		{
			m_ItemId = ulong.Parse(block["item_id"] + "");
		}
		if (block.ContainsKey("num"))
		{
			m_Num = uint.Parse(block["num"] + "");
		}
	}
}
