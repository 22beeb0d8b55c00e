/*
 * Lazily loads the world–dungeon table into a static singleton and answers queries over its rows:
 * by world and dungeon pair, by dungeon alone, all dungeons of a world, a membership test, and a
 * full copy ordered by dungeon_id. Every query scans detailList linearly and none reorders it,
 * because sorting always happens on a new list.
 */
using QmaEnums;
using QmaTableTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QmaTable
{
	/// <summary>
	/// ワールド・ダンジョン
	/// </summary>
	public class WorldDungeonAccessor : AccessorBase
	{
		#region member
		/// <summary>
		/// テーブルデータ
		/// </summary>
		[SerializeField]
		protected List<WorldDungeonDetail> detailList = new List<WorldDungeonDetail>();

		/// <summary>
		/// シングルトン
		/// </summary>
		static private WorldDungeonAccessor instance = null;
		#endregion member


		#region method
		/// <summary>
		/// シングルトン
		/// </summary>
		private WorldDungeonAccessor() { }

		/// <summary>
		/// シングルトンを取得
		/// </summary>
		/// <returns></returns>
		static public WorldDungeonAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<WorldDungeonAccessor>("table", "Assets/Bundle/Table/ms_world_dungeon.asset");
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
		/// <param name="_world_id"></param>
		/// <returns></returns>
		public WorldDungeonDetail Find(uint _world_id, uint _dungeon_id)
		{
			for (int i = 0; i < detailList.Count; ++i)
			{
				WorldDungeonDetail detail = detailList[i];
				if (detail.world_id == _world_id && detail.dungeon_id == _dungeon_id) return detail;
			}
			// WorldDungeonDetail is a struct, so a miss returns a value with world_id and
			// dungeon_id both 0 rather than null.
			return new WorldDungeonDetail();
		}

		/// <summary>
		/// ダンジョンIDの昇順にソートされた全ダンジョンデータのリストを取得
		/// </summary>
		/// <returns></returns>
		public List<WorldDungeonDetail> GetListSortedByDungeonId()
		{
			// Copying first keeps the serialized detailList in its stored order; since rows are
			// structs, the returned list holds value copies.
			List<WorldDungeonDetail> dugeonDataSortedList = new List<WorldDungeonDetail>(detailList);
			// List.Sort is not stable, so rows sharing a dungeon_id may come back in any relative
			// order.
			dugeonDataSortedList.Sort((dataA, dataB) => {
				return dataA.dungeon_id.CompareTo(dataB.dungeon_id);
			});
			return dugeonDataSortedList;
		}

		/// <summary>
		/// 指定のダンジョンのデータを取得
		/// </summary>
		/// <param name="_dungeon_id">指定ダンジョンID</param>
		/// <returns></returns>
		public WorldDungeonDetail FindDungeon(uint _dungeon_id)
		{
			List<WorldDungeonDetail> list = detailList.FindAll(detail => {
				return detail.dungeon_id == _dungeon_id;
			});

			if (list.Count == 0)
			{
				return new WorldDungeonDetail();
			}
			else if (list.Count > 1)
			{
				// With two rows for dungeon 5, say under worlds 1 and 2, this warns and returns
				// list[0], the one earlier in detailList.
				GameLogger.LogWarning("ダンジョン" + _dungeon_id + "のデータが複数存在しています。最初のデータを返します。");
			}

			return list[0];
		}


		/// <summary>
		/// 指定のワールドに紐付く全ダンジョンのデータを取得
		/// </summary>
		/// <param name="_world_id">指定ワールドID</param>
		/// <returns></returns>
		public List<WorldDungeonDetail> FindWorldDungeons(uint _world_id)
		{
			List<WorldDungeonDetail> list = detailList.FindAll(detail => {
				return detail.world_id == _world_id;
			});

			if (list.Count == 0)
			{
				// An unknown world only warns and still returns the empty list, never null.
				GameLogger.LogWarning("ダンジョン未登録のワールドです。world=" + _world_id);
			}

			list.Sort((detailA, detailB) => { return UtilsMath.ComparisonUintToInt(detailA.dungeon_id, detailB.dungeon_id); });

			return list;
		}

		/// <summary>
		/// 指定のワールドに指定のダンジョンが含まれているか否か
		/// </summary>
		/// <param name="_world_id">ワールドID</param>
		/// <param name="_dungeon_id">ダンジョンID</param>
		/// <returns></returns>
		public bool IsWorldContainsDungeon(uint _world_id, uint _dungeon_id)
		{
			// Unlike a check on Find's result, this tells a missing pair apart from a real row
			// whose ids are 0.
			return detailList.Any<WorldDungeonDetail>(detail => {
				return detail.world_id == _world_id && detail.dungeon_id == _dungeon_id;
			});
		}

		#endregion method
	}
}
