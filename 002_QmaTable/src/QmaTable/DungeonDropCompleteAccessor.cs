/*
 * Looks up the dungeon drop completion table, held as a lazily loaded shared instance that Unload
 * releases. Rows are keyed by dungeon and difficulty. Find returns the first match and FindList
 * returns all matches, both in table order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	#region ms_dungeon_drop_complete
	// ダンジョンドロップコンプリートリストDB
	public class DungeonDropCompleteAccessor : AccessorBase {
		[SerializeField]
		protected List<QmaTableTypes.DungeonDropCompleteDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonDropCompleteDetail>();

		//
		// シングルトン設定
		//
		public static DungeonDropCompleteAccessor GetInstance() {
			// Loads the asset on the first call and runs LoadExtension only when loading
			// succeeded. A null result is returned as is and retried on the next call.
			if (instance == null) {
				//インスタンス生成
				instance = AssetBundleManager.CreateResource<DungeonDropCompleteAccessor>("table", "Assets/Bundle/Table/ms_dungeon_drop_complete.asset");
				if (instance != null)
                {
					//拡張初期化
					instance.LoadExtension();
				}
				else
                {
				}
			}
			return instance;
		}
		private DungeonDropCompleteAccessor() {}
		private static DungeonDropCompleteAccessor instance = null;

		/// <summary>
		/// Releases extension state before dropping the reference, so a later GetInstance reloads
		/// everything.
		/// </summary>
		public static void Unload() {
			if (instance != null)
            {
				instance.UnloadExtension ();
			}
			instance = null;
		}
		
		/// <summary>
		/// 見つける
		/// </summary>
		public QmaTableTypes.DungeonDropCompleteDetail Find( uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty)
		{
			// Returns the first row matching both keys, or a newly constructed default detail when
			// none matches.
			for(int i=0; i<detailList.Count; i++){
				var detail = detailList[i];
				if( detail.dungeon_id != _dungeon_id ) continue;
				if( detail.difficulty != _difficulty ) continue;
				return detail;
			}
			return new QmaTableTypes.DungeonDropCompleteDetail();
		}

		/// <summary>
		/// 見つけて全てリストで返す
		/// </summary>
		public List<QmaTableTypes.DungeonDropCompleteDetail> FindList(uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty)
		{
            List<QmaTableTypes.DungeonDropCompleteDetail> findList = new System.Collections.Generic.List<QmaTableTypes.DungeonDropCompleteDetail>();
            findList.Clear();

            if (0 >= detailList.Count)
            {
            }

			// Collects every matching row into a new list. With no match, or with an empty table,
			// the caller gets an empty list rather than null.
			for (int i = 0; i < detailList.Count; i++)
			{
                var detail = detailList[i];
                if (detail.dungeon_id != _dungeon_id) continue;
                if (detail.difficulty != _difficulty) continue;

                findList.Add(detail);
            }

            if (findList.Count == 0)
            {
            }

            return findList;
        }
	}

	#endregion
}
