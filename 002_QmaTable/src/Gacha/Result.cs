/*
 * Plain data holders for the gacha screens with no behavior of their own. FragmentsParam and
 * ExtraParam describe single draw rewards, and the other classes carry draw settings and list
 * layout. GachaSelect fills FragmentsParam and ExtraParam from the server's reward list and adds
 * each instance to both the product and result scene arguments.
 */
using QmaEnums;
using System.Collections.Generic;
using UnityEngine;

namespace Gacha
{
	/// <summary>
	/// One drawn fragment. For reward-list entries GachaSelect sets isPresent to the inverse of
	/// isDirect; entries built from a retry block get serial 0 and all three flags false.
	/// </summary>
	public class FragmentsParam
	{
		public uint id;
		public ulong serial;
		public bool isNew = false;
		public bool isDirect = false;
		public bool isPresent = false;
		/// <summary>
		/// Filled from the reward's before and after performance values; retry-block entries get
		/// the master rarity in both.
		/// </summary>
		public Rarity rarity_first = 0;
		public Rarity rarity_after = 0;
	}
	public class ExtraParam
	{
		public ItemCategory category;
		public uint id;
		public ulong serial;
		public uint num;
		public bool isNew = false;
		public bool isDirect = false;
		public bool isPresent = false;
		public RewardExParam exParam = null;

	}
	public class ExecParam
	{
		public uint gachaId;
		public GachaLayoutType gachaLayoutType;
		public GachaCostType costType;
		public ItemCategory costCategory;
		public uint costId;
		public uint num;
		public uint cost;
		public uint costBefore;
		public uint costAfter;
		public string costName;
		public string costUnitName;
		public int limitNum;
	}
	public class GachaListInfo
	{
		public uint gachaId;
		public string name;
		public uint itemNum;
		public GachaCostType costType;
		public uint cost;
		public bool isLimit;
		public int limitType;
		public int limitNum;
		public string comment;
		public int nowStep;
		public int maxStep;
		public List<uint> allCost;
		public bool isInteractable;
		public NgType ngTypeDialog;
		public ItemCategory iconCategoryType;
		public uint iconId;
		public string iconName;
		public string iconUnitName;
		public uint havePoint;
	}
	public class RecommendInfo
	{
		public uint id;
	}
	public class LayoutList
	{
		public GachaLayoutType layoutType;
		public int layoutGroupId;
		public int infoId;
		public string bannerImagePathName;
		public string titleImagePathName;
		public string comment;
		public System.DateTime startTime;
		public System.DateTime endTime;
		public List<RecommendInfo> recommendList;
		public QmaNetDownloadRawImage image;
		public QmaNetDownloadRawImage image_title;
		public string detailUrl;
		public string detailUrlDiscount;
		public List<GachaListInfo> gacha_list;
	}
}
