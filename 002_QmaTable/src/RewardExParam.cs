/*
 * Holds the extra parameters of a reward, read from a list whose meaning depends on the item
 * category. For a fragment, the list holds the level and then the rank; for a weapon, every
 * element is a skill id. At most one of ExParamFragments and ExParamWeapon returns an object,
 * chosen by the type held in exParam.
 */
using System.Collections;
using System.Collections.Generic;

public class RewardExParam
{
	/// <summary>欠片：拡張情報</summary>
	public class ForFragmentsData
	{
		public uint lv;
		public uint rank;
	}

	/// <summary>ウエポン：拡張情報</summary>
	public class ForWeaponData
	{
		public List<uint> skills = new List<uint>();
	}

	private object exParam;
	private QmaEnums.ItemCategory category;

	public QmaEnums.ItemCategory Category { get { return category; } }
	public ForFragmentsData ExParamFragments { get { return exParam as ForFragmentsData; } }
	public ForWeaponData ExParamWeapon { get { return exParam as ForWeaponData; } }

	/// <summary>拡張情報参照.</summary>
	public bool HasExParam() { return (exParam != null); }
 
	/// <summary>拡張情報を取得.</summary>
	public void Parse(object obj, QmaEnums.ItemCategory itemCategory)
	{
		// Resets first, so input that is not a list leaves no parameters and category All.
		exParam = null;
		category = QmaEnums.ItemCategory.All;

		IList list = obj as IList;
		if (null == list) { return; }

		category = itemCategory;

		if (QmaEnums.ItemCategory.Fragments == category)
		{
			ForFragmentsData d = new ForFragmentsData();
			// Example: [5, 2] gives lv 5 and rank 2; a one-element list leaves rank at 0.
			if (0 < list.Count) { d.lv = uint.Parse(list[0] + string.Empty); }
			if (1 < list.Count) { d.rank = uint.Parse(list[1] + string.Empty); }
			exParam = d;
		}
		else if (QmaEnums.ItemCategory.Weapon == category)
		{
			ForWeaponData d = new ForWeaponData();
			for (int i = 0; i < list.Count; ++i) { d.skills.Add(uint.Parse(list[i] + string.Empty)); }
			exParam = d;
		}
		else
		{
			// none.
		}
	}
}
