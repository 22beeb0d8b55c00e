/*
 * Looks up rows of the dungeon drop table, which is loaded once from the "table" asset bundle into
 * a shared instance and kept until Unload clears it. Find matches a single row on four keys.
 * FindDrops and FindBossDrops both go through FindDropsBase, which filters by dungeon and
 * difficulty and then keeps only rows whose named probability field, read by reflection, is above
 * zero. Every lookup scans detailList in table order and leaves it unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System;

namespace QmaTable
{
    #region ms_dungeon_drop
    // ダンジョンドロップリストDB
    public class DungeonDropAccessor : AccessorBase
    {
        /// <summary>
        /// Rows as stored in the table asset; every lookup here reads this list and none of them
        /// changes it.
        /// </summary>
        [SerializeField]
        protected List<QmaTableTypes.DungeonDropDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonDropDetail>();

        //
        // シングルトン設定
        //
        public static DungeonDropAccessor GetInstance()
        {
            // The asset is created only on first use. If CreateResource yields null, instance
            // stays null, this call returns null and the next call tries again.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonDropAccessor>("table", "Assets/Bundle/Table/ms_dungeon_drop.asset");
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

        private DungeonDropAccessor() { }
        private static DungeonDropAccessor instance = null;

        /// <summary>
        /// Runs UnloadExtension on the live instance and then drops the reference, so the next
        /// GetInstance call loads the asset afresh.
        /// </summary>
        public static void Unload()
        {
            if (instance != null)
            {
                instance.UnloadExtension();
            }
            instance = null;
        }

        /// <summary>
        /// 見つける
        /// </summary>
        public QmaTableTypes.DungeonDropDetail Find(
            uint _dungeon_id,
            uint _difficulty,
            uint _drop_id,
            uint _quest_id
            )
        {
            // Linear scan that returns the first row matching all four keys. With no match the
            // caller gets a newly constructed default detail instead of null.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
				if (detail.dungeon_id != _dungeon_id) continue;
				if (detail.difficulty != _difficulty) continue;
				if (detail.drop_id != _drop_id) continue;
				if (detail.quest_id != _quest_id) continue;
				return detail;
			}
            return new QmaTableTypes.DungeonDropDetail();
        }

        /// <summary>
        /// ドロップ系基本検索
        /// </summary>
        private List<QmaTableTypes.DungeonDropDetail> FindDropsBase(uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty, string key)
        {
            List<QmaTableTypes.DungeonDropDetail> dropList = new System.Collections.Generic.List<QmaTableTypes.DungeonDropDetail>();
            
            dropList.Clear();
            
            // An empty table returns the empty list before any reflection is done, because there
            // is no first row to take the detail type from.
            if (0 >= detailList.Count)
            {
                return dropList;
            }

            System.Type _type = detailList[0].GetType();
            // key names a field of the detail type; that field's value is read from each row below
            // and unboxed as uint.
            FieldInfo _member = _type.GetField(key);
            if (_member == null)
            {
            }

            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.dungeon_id != _dungeon_id) continue;
                if (detail.difficulty != (uint)_difficulty) continue;
                // Rows whose chosen field is zero are skipped. For example, a row with prob 0 and
                // boss_prob 20 is left out of FindDrops but included in FindBossDrops.
                if (0 >= (uint)_member.GetValue(detail)) continue;

                dropList.Add(detail);
            }

            if (dropList.Count == 0)
            {
            }

            return dropList;
        }

        /// <summary>
        /// DBからダンジョンで入手出来るドロップアイテムの一覧を取得する
        /// </summary>
        public List<QmaTableTypes.DungeonDropDetail> FindDrops(uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty)
        {
            // Passes the field name "prob" so that only rows with a nonzero prob value come back,
            // in table order.
            List<QmaTableTypes.DungeonDropDetail> dropList = FindDropsBase(_dungeon_id, _difficulty, "prob");
            return dropList;
        }

        /// <summary>
        /// DBからダンジョンで入手出来るボスのドロップアイテムの一覧を取得する
        /// </summary>
        public List<QmaTableTypes.DungeonDropDetail> FindBossDrops(uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty)
        {
            // Same filter as FindDrops, but keyed on the "boss_prob" field instead.
            List<QmaTableTypes.DungeonDropDetail> dropList = FindDropsBase(_dungeon_id, _difficulty, "boss_prob");
            return dropList;
        }



    }
    #endregion
}
