/*
 * Caches the equipment category table in a static field on the first GetInstance call and looks
 * rows up by WeaponType. Unload tears the extension down and nulls the field, after which
 * GetInstance loads the asset anew.
 */
using QmaEnums;
using QmaTableTypes;
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	/// <summary>
	/// 装備属性テーブル
	/// </summary>
	public class WeaponCategoryAccessor : AccessorBase
	{
		#region member
		/// <summary>
		/// テーブルデータ
		/// </summary>
		[SerializeField]
		protected List<WeaponCategoryDetail> detailList = new List<WeaponCategoryDetail>();

		/// <summary>
		/// シングルトン
		/// </summary>
		static private WeaponCategoryAccessor instance = null;
		#endregion member


		#region method
		/// <summary>
		/// シングルトン
		/// </summary>
		private WeaponCategoryAccessor() { }

		/// <summary>
		/// シングルトンを取得
		/// </summary>
		/// <returns></returns>
		static public WeaponCategoryAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<WeaponCategoryAccessor>("table", "Assets/Bundle/Table/ms_weapon_category.asset");
				if (instance != null) instance.LoadExtension();
			}

			return instance;
		}

		/// <summary>
		/// 解放
		/// </summary>
		static public void Unload()
		{
			if (instance != null) instance.UnloadExtension();

			instance = null;
		}


		/// <summary>
		/// 指定のIDのデータを取得
		/// </summary>
		/// <param name="_category"></param>
		/// <returns></returns>
		public WeaponCategoryDetail Find(WeaponType _category)
		{
			for (int i = 0; i < detailList.Count; ++i)
			{
				WeaponCategoryDetail detail = detailList[i];
				// The first row with a matching category wins, so a duplicate category later in
				// the list is never returned.
				if (detail.category == _category) return detail;
			}
			// A miss yields a new WeaponCategoryDetail instead of null, so callers cannot use a
			// null check to tell a miss from a real row.
			return new WeaponCategoryDetail();
		}

		#endregion method
	}
}
