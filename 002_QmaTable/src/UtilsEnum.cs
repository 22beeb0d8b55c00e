/*
 * Pulls character ids from a parsed response's reward list and maps a rarity to an emblem bonus.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 列挙型まわりのユーティリティ
/// </summary>
public static class UtilsEnum
{
	/// <summary>
	/// 報酬リスト(reward_list)に含まれるキャラ
	/// </summary>
	public static List<QmaEnums.CharaId> GetCharacterRewardList(IList _rewardList)
	{
		List<QmaEnums.CharaId> list = new List<QmaEnums.CharaId>();
		// A null list gives an empty result; entries that are not string-keyed dictionaries, or
		// that lack category or id, are skipped.
		for (int i = 0; _rewardList != null && i < _rewardList.Count; ++i)
		{
			Dictionary<string, object> reward = _rewardList[i] as Dictionary<string, object>;
			if (reward == null || !reward.ContainsKey("category") || !reward.ContainsKey("id"))
			{
				continue;
			}
			// Values are turned into text before int.Parse, so numbers and numeric strings both
			// work; anything else throws FormatException.
			if ((QmaEnums.ItemCategory)int.Parse(reward["category"] + string.Empty) == QmaEnums.ItemCategory.Chara)
			{
				list.Add((QmaEnums.CharaId)int.Parse(reward["id"] + string.Empty));
			}
		}
		return list;
	}

	/// <summary>
	/// レスポンスのresultからreward_listのキャラを取り出す
	/// </summary>
	public static List<QmaEnums.CharaId> GetCharacterRewardListFromRespons(Dictionary<string, object> _result)
	{
		object rewardList = null;
		if (_result != null)
		{
			_result.TryGetValue("reward_list", out rewardList);
		}
		return GetCharacterRewardList(rewardList as IList);
	}

	/// <summary>
	/// かけらのレアリティに対応する紋章ボーナス(%)
	/// </summary>
	public static uint GetFragmentsEmblemBonus(QmaEnums.Rarity _rarity)
	{
		// Enum.Parse throws ArgumentException if the rarity's name is not also a
		// FragmentsEmblemBonus member.
		return (uint)(QmaEnums.FragmentsEmblemBonus)Enum.Parse(typeof(QmaEnums.FragmentsEmblemBonus), _rarity.ToString());
	}
}
