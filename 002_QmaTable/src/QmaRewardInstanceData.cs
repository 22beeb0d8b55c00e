/*
 * Holds one reward entry parsed from a response dictionary: item category and id, count, how it
 * was obtained, two flags, box rarity, a performance rarity before and after, a mission id, and
 * extra parameters whose layout depends on the category. Parse only overwrites fields whose keys
 * are present, so a reused instance keeps its earlier values for any missing key.
 */
using System.Collections.Generic;

public class QmaRewardInstanceData
{
	public class ExParamFragmentsData
	{
		public uint lv;
		public uint rank;
	}

	public class ExParamWeaponData
	{
		public List<uint> skills = new List<uint>();
	}

	/// <summary>
	/// Stays Fragments when no category key is given, and this value also decides how ex_param is
	/// read.
	/// </summary>
	private QmaEnums.ItemCategory category = QmaEnums.ItemCategory.Fragments;
	public QmaEnums.ItemCategory Category { get { return category; } }

	private uint id;
	public uint Id { get { return id; } }

	private ulong exId;
	public ulong ExId { get { return exId; } }

	private RewardExParam exParam = new RewardExParam();
	public RewardExParam ExParam { get { return exParam; } }

	private uint num;
	public uint Num { get { return num; } }

	private QmaEnums.GetReason reason;
	public QmaEnums.GetReason Reason { get { return reason; } }

	private bool isDirect;
	public bool IsDirect { get { return isDirect; } }

	private bool isNew;
	public bool IsNew { get { return isNew; } }

	private uint boxRarity;
	public uint BoxRarity { get { return boxRarity; } }

	private QmaEnums.Rarity performanceBefore;
	public QmaEnums.Rarity PerformanceBefore { get { return performanceBefore; } }

	private QmaEnums.Rarity performanceAfter;
	public QmaEnums.Rarity PerformanceAfter { get { return performanceAfter; } }

	private uint missionId;
	public ulong MissionId { get { return missionId; } }
 
	public void Parse(object _obj)
	{
		Dictionary<string, object> obj = _obj as Dictionary<string, object>;

		if (obj.ContainsKey("category"))
		{
			category = (QmaEnums.ItemCategory)(int.Parse(obj["category"] + string.Empty));
		}

		if (obj.ContainsKey("id"))
		{
			id = uint.Parse(obj["id"] + string.Empty);
		}

		if (obj.ContainsKey("ex_id"))
		{
			exId = ulong.Parse(obj["ex_id"] + string.Empty);
		}

		if (obj.ContainsKey("num"))
		{
			num = uint.Parse(obj["num"] + string.Empty);
		}

		if (obj.ContainsKey("reason"))
		{
			reason = (QmaEnums.GetReason)(int.Parse(obj["reason"] + string.Empty));
		}

		if (obj.ContainsKey("is_direct"))
		{
			// Numeric flag: 0 means false and any other number means true.
			isDirect = (int.Parse(obj["is_direct"] + string.Empty) == 0) ? false : true;
		}

		if (obj.ContainsKey("is_new"))
		{
			// Unlike is_direct, this expects the text True or False, in any letter case.
			isNew = bool.Parse(obj["is_new"] + string.Empty);
		}

		if (obj.ContainsKey("box_rarity"))
		{
			boxRarity = uint.Parse(obj["box_rarity"] + string.Empty);
		}

		// Must stay after the category step, because RewardExParam uses the category read above to
		// choose between the fragment and weapon layouts.
		if (obj.ContainsKey("ex_param"))
		{
			exParam.Parse(obj["ex_param"], category);
		}

		// The before and after rarities sit in a nested dictionary; each is set only if its key
		// exists.
		if (obj.ContainsKey("performance"))
		{
			Dictionary<string, object> pv;
			pv = obj["performance"] as Dictionary<string, object>;
			
			if (pv.ContainsKey("before"))
			{
				performanceBefore = (QmaEnums.Rarity)(int.Parse(pv["before"] + string.Empty));
			}

			if (pv.ContainsKey("after"))
			{
				performanceAfter = (QmaEnums.Rarity)(int.Parse(pv["after"] + string.Empty));
			}
		}

		if (obj.ContainsKey("mission_id"))
		{
			missionId = uint.Parse(obj["mission_id"] + string.Empty);
		}
	}
}
