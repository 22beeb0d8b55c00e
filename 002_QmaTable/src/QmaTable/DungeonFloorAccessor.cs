/*
 * Looks up per-floor dungeon rows from a lazily loaded shared table instance. Find scans
 * detailList directly, while FindDungeonFloors, IsDungeonExist and GetFromQuestIdDifficulty go
 * through the List property, which hands out the same underlying list. Single-row lookups return
 * the first match in table order or a new default detail.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_floor
    // ダンジョン 各階DB
    public class DungeonFloorAccessor : AccessorBase
    {
    /// <summary>
    /// Backing rows for both the scans here and the List property. Changes made through List show
    /// up in every lookup.
    /// </summary>
    [SerializeField]
    protected List<QmaTableTypes.DungeonFloorDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonFloorDetail>();

    //
    // シングルトン設定
    //
    public static DungeonFloorAccessor GetInstance ()
    {
		// Loaded on first use. LoadExtension runs only on a non-null result, and a failed load is
		// retried on the next call.
		if (instance == null)
        {
			//インスタンス生成
			instance = AssetBundleManager.CreateResource<DungeonFloorAccessor> ("table", "Assets/Bundle/Table/ms_dungeon_floor.asset");
			if (instance != null) {
					//拡張初期化
					instance.LoadExtension ();
			} else {
			}
		}
		return instance;
    }
    private DungeonFloorAccessor () {}
    private static DungeonFloorAccessor instance = null;

		/// <summary>
		/// Drops the shared instance after UnloadExtension so that the next GetInstance loads the
		/// asset again.
		/// </summary>
		public static void Unload () {
			if (instance != null) {
				instance.UnloadExtension ();
			}
			instance = null;
		}

		/// <summary>
		/// 見つける
		/// </summary>
		public QmaTableTypes.DungeonFloorDetail Find(
            uint _dungeon_id,
            uint _quest_id,
            QmaEnums.DungeonDifficulty _difficulty
            )
		{
			// Dungeon, quest and difficulty must all match. The first hit is returned, otherwise a
			// newly constructed default detail.
			for(int i=0; i<detailList.Count; i++){
				var detail = detailList[i];
				if( detail.dungeon_id != _dungeon_id ) continue;
				if( detail.quest_id != _quest_id ) continue;
				if( detail.difficulty != _difficulty ) continue;
				return detail;
			}
			return new QmaTableTypes.DungeonFloorDetail();
		}

        // ダンジョンid検索リスト
        public List<QmaTableTypes.DungeonFloorDetail> FindDungeonFloors(uint dungeon_id)
        {
            // Returns a new list of every floor row for the dungeon, in table order. An unknown
            // dungeon id yields an empty list.
            List<QmaTableTypes.DungeonFloorDetail> result = List.FindAll((QmaTableTypes.DungeonFloorDetail floorDetail) =>
            {
                return floorDetail.dungeon_id == dungeon_id;
            });
            if (result.Count == 0)
            {
            }
            return result;
        }

        public bool IsDungeonExist(uint dungeon_id)
        {
            // FindIndex returns -1 when no row carries the dungeon id, so the comparison with zero
            // turns the index into a yes or no answer.
            return List.FindIndex((QmaTableTypes.DungeonFloorDetail detail) =>
            {
                return detail.dungeon_id == dungeon_id;
            }) >= 0;
        }

        public QmaTableTypes.DungeonFloorDetail GetFromQuestIdDifficulty(uint quest_id, QmaEnums.DungeonDifficulty difficulty)
        {
            // Unlike Find, dungeon_id is not checked here, so the first row in table order with
            // this quest and difficulty is returned.
            int index = List.FindIndex((QmaTableTypes.DungeonFloorDetail detail) => {
                return detail.quest_id == quest_id && detail.difficulty == difficulty;
            });
            if (0 <= index)
            {
                return List[index];
            }
            var result = new QmaTableTypes.DungeonFloorDetail();
            return result;
        }

        //外部参照リスト
        public List<QmaTableTypes.DungeonFloorDetail> List
        {
            // Returns the live list, not a copy.
            get { return detailList; }
        }

    }
    #endregion
}
