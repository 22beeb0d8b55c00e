/*
 * Holds a send type, a send parameter and a list of received items parsed from a dictionary, each
 * top-level key optional.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region 強制受け渡し用データ
/// <summary>
/// 強制受け渡し用インスタンスデータ
/// </summary>
public class QmaLoginBonusForceInstanceData
{
	int m_sendType = 0;
	string m_sendParam = string.Empty;

	List<LoginBonusItemInfo> getItem = new List<LoginBonusItemInfo>();


	//ゲッター
	public int SendType{get{return m_sendType;}}
	public string SendParam{get{return m_sendParam;}}

	public List<LoginBonusItemInfo> GetItem()
	{
		return getItem;
	}

	//アイテムの積もっている数
	public int ItemCountList()
	{
		var studyCount = 0;


		return studyCount;
	}

	//解析
	public void Parse(object _obj)
	{
		Dictionary<string, object> block = _obj as Dictionary<string, object>;
		if (block.ContainsKey("send_type"))
		{
			m_sendType = int.Parse(block["send_type"] + "");
		}
		if (block.ContainsKey("send_param"))
		{
			// The parameter is kept as text, and a null value becomes an empty string through the
			// concatenation.
			m_sendParam = block["send_param"] + "";
		}
		if (block.ContainsKey("get_item"))
		{
			// The item list is replaced only when get_item is present. Each entry must carry
			// category_type, category_id and num because they are read through the indexer, and
			// entries keep their incoming order.
			getItem.Clear();
			var getItems = block["get_item"] as IList;
			for (int j = 0; j < getItems.Count; ++j)
			{
				Dictionary<string, object> LoginBonusblock = getItems[j] as Dictionary<string, object>;
				LoginBonusItemInfo data;

				data = new LoginBonusItemInfo();
				data.CategoryType = uint.Parse(LoginBonusblock["category_type"] + "");
				data.CategoryID = uint.Parse(LoginBonusblock["category_id"] + "");
				data.ItemNum = uint.Parse(LoginBonusblock["num"] + "");

				getItem.Add(data);
			}
		}
	}
}
#endregion 
