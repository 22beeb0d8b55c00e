/*
 * Loads the weapon table asset once on first request, keeps it in a static field, and answers
 * lookups by weapon_id with a linear scan. Unload runs the extension teardown and clears the
 * cached instance, so the next GetInstance loads it again.
 */
using QmaEnums;
using QmaTableTypes;
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	/// <summary>
	/// 武器テーブル
	/// </summary>
	public class WeaponAccessor : AccessorBase
	{
		#region member
		/// <summary>
		/// テーブルデータ
		/// </summary>
		[SerializeField]
		protected List<WeaponDetail> detailList = new List<WeaponDetail>();

		/// <summary>
		/// シングルトン
		/// </summary>
		static private WeaponAccessor instance = null;
		#endregion member


		#region method
		/// <summary>
		/// シングルトン
		/// </summary>
		private WeaponAccessor() { }

		/// <summary>
		/// シングルトンを取得
		/// </summary>
		/// <returns></returns>
		static public WeaponAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<WeaponAccessor>("table", "Assets/Bundle/Table/ms_weapon.asset");
				// LoadExtension runs only when the load returned an object, so a null result stays
				// cached as null and the load is retried on the next call.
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
		/// <param name="_weapon_id"></param>
		/// <returns></returns>
		public WeaponDetail Find(uint _weapon_id)
		{
			for (int i = 0; i < detailList.Count; ++i)
			{
				WeaponDetail detail = detailList[i];
				if (detail.weapon_id == _weapon_id) return detail;
			}
			return new WeaponDetail();
		}

		#endregion method
	}
}
