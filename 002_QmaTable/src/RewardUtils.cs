/*
 * Turns an item category and id into display data from the master tables. GetRewardDetail fills a
 * CommonRewardInfo and hands back the raw master row as an object; GetRewardName returns only the
 * name.
 */
using QmaEnums;
using QmaTableTypes;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Rewardinfoからそれっぽい情報を取ってくる関数達、微妙
/// </summary>
public static class RewardUtils
{
    /// <summary>
    /// 報酬に関係するIDから対応するテーブル情報と名前毎返す、originalDetailに元のテーブル情報がはいる、尚、コスト系はからになるので個別に対応
    /// </summary>
    /// <param name="itemCategory"></param>
    /// <param name="id"></param>
    /// <param name="originalDetail"></param>
    /// <returns></returns>
	public static CommonRewardInfo GetRewardDetail(ItemCategory itemCategory, uint id, out object originalDetail)
	{
		// For Stone and unlisted categories the outputs stay at their defaults: id 0, name null
		// and originalDetail null, while category_type still holds the requested category.
		originalDetail = null;
		CommonRewardInfo output = new CommonRewardInfo();
		output.category_type = itemCategory;
		// originalDetail receives a FragmentsDetail, AvatarItemDetail, WeaponDetail or ItemDetail
		// depending on the category, so callers cast it by itemCategory.
		switch (itemCategory)
		{
			case ItemCategory.Fragments:
				FragmentsDetail fragments = Master.FragmentsAccessor.Find(id);
				output.id = fragments.fragments_id;
				output.name = fragments.name;
				originalDetail = fragments;
				break;
			case ItemCategory.Avatar:
				AvatarItemDetail avatarItem = Master.AvatarItemAccessor.Find(id);
				output.id = avatarItem.avatar_id;
				output.name = avatarItem.name;
				originalDetail = avatarItem;
				break;
			case ItemCategory.Weapon:
				WeaponDetail weapon = Master.WeaponAccessor.Find(id);
				output.id = weapon.weapon_id;
				output.name = weapon.name;
				originalDetail = weapon;
				break;
			case ItemCategory.Stone:
				break;
			// Item, Magica and GachaPoint ids are all resolved through the item table.
			case ItemCategory.Item:
			case ItemCategory.Magica:
			case ItemCategory.GachaPoint:
				ItemDetail item = Master.ItemAccessor.Find(id);
				output.id = item.item_id;
				output.name = item.name;
				originalDetail = item;
				break;
			default:
				break;
		}
		return output;
	}


    /// <summary>
    /// アイテムカテゴリとアイテムIDから名前を引いてくる
    /// </summary>
    /// <param name="_categoryType"></param>
    /// <param name="_categoryId"></param>
    /// <returns></returns>
    public static string GetRewardName(ItemCategory _categoryType, uint _categoryId)
    {
        string rewardName = string.Empty;
        switch (_categoryType)
        {
            // Unlike in GetRewardDetail, Stone is looked up in the item table here.
            case ItemCategory.Stone:
            case ItemCategory.Item:
            case ItemCategory.Magica:
            case ItemCategory.GachaPoint:
                rewardName = Master.ItemAccessor.Find(_categoryId).name;
                break;
            case ItemCategory.Weapon:
                rewardName = Master.WeaponAccessor.Find(_categoryId).name;
                break;
            case ItemCategory.Fragments:
                rewardName = Master.FragmentsAccessor.Find(_categoryId).name;
                break;
            case ItemCategory.Avatar:
                rewardName = Master.AvatarItemAccessor.Find(_categoryId).name;
                break;
            // All and unknown categories give a marker string instead of a lookup; for example,
            // category All with id 5 gives Err[All;5].
            case ItemCategory.All:
            default:
                rewardName = "Err[" + _categoryType + ";" + _categoryId + "]";
                break;
        }
        return rewardName;
    }

    public class CommonRewardInfo
    {
        public uint id;
        public string name;
        public ItemCategory category_type;
    }
}
