/*
 * Holds the weapon status table as a lazily loaded static instance and finds rows by
 * weapon_base_id, scanning the list front to back on each call, so lookup cost grows with the row
 * count.
 */
using QmaEnums;
using QmaTableTypes;
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	/// <summary>
	/// 装備ステータス
	/// </summary>
	public class WeaponStatusAccessor : AccessorBase
	{
		#region member
		/// <summary>
		/// テーブルデータ
		/// </summary>
		[SerializeField]
		protected List<WeaponStatusDetail> detailList = new List<WeaponStatusDetail>();

		/// <summary>
		/// シングルトン
		/// </summary>
		static private WeaponStatusAccessor instance = null;
		#endregion member


		#region method
		/// <summary>
		/// シングルトン
		/// </summary>
		private WeaponStatusAccessor() { }

		/// <summary>
		/// シングルトンを取得
		/// </summary>
		/// <returns></returns>
		static public WeaponStatusAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<WeaponStatusAccessor>("table", "Assets/Bundle/Table/ms_weapon_status.asset");
				if (instance != null) instance.LoadExtension();
			}

			return instance;
		}

		/// <summary>
		/// 解放
		/// </summary>
		static public void Unload()
		{
			// UnloadExtension is called before the field is cleared so that it still runs against
			// the loaded instance; repeated calls with no instance do nothing.
			if (instance != null) instance.UnloadExtension();

			instance = null;
		}


		/// <summary>
		/// 指定のIDのデータを取得
		/// </summary>
		/// <param name="_weapon_base_id"></param>
		/// <returns></returns>
		public WeaponStatusDetail Find(uint _weapon_base_id)
		{
			for (int i = 0; i < detailList.Count; ++i)
			{
				WeaponStatusDetail detail = detailList[i];
				if (detail.weapon_base_id == _weapon_base_id) return detail;
			}
			// A miss returns a newly built WeaponStatusDetail, never null, so callers must compare
			// fields to detect it.
			return new WeaponStatusDetail();
		}
		#endregion method
	}
}
