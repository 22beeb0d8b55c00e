/*
 * Looks up reward rows keyed by reward id and number, from a table asset loaded lazily into a
 * shared instance. On load, LoadExtension groups every row by reward id into reward_list.
 * FindRewardList then answers from that dictionary, while Find and FindByRewardId scan detailList
 * directly. Both grouping paths keep table order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    #region ms_dungeon_reward
    // ボスドロップリストDB
    public class DungeonRewardAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.DungeonRewardDetail> detailList = new System.Collections.Generic.List<QmaTableTypes.DungeonRewardDetail>();

        //
        // シングルトン設定
        //
        public static DungeonRewardAccessor GetInstance()
        {
            // GetInstance is what calls LoadExtension here, so reward_list is filled only after a
            // successful load through this method.
            if (instance == null)
            {
                //インスタンス生成
                instance = AssetBundleManager.CreateResource<DungeonRewardAccessor>("table", "Assets/Bundle/Table/ms_dungeon_reward.asset");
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
        private DungeonRewardAccessor() { }
        private static DungeonRewardAccessor instance = null;

        /// <summary>
        /// Runs UnloadExtension before clearing the reference; the next GetInstance rebuilds
        /// reward_list through LoadExtension.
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
        public QmaTableTypes.DungeonRewardDetail Find(uint _reward_id, uint _no)
        {
            // Returns the first row matching both reward id and number, otherwise a new default
            // detail.
            for (int i = 0; i < detailList.Count; i++)
            {
                var detail = detailList[i];
                if (detail.reward_id != _reward_id) continue;
                if (detail.no != _no) continue;
                return detail;
            }
            return new QmaTableTypes.DungeonRewardDetail();
        }

        /// <summary>
        /// Rows grouped by reward id, built by LoadExtension. It stays empty until LoadExtension
        /// has run.
        /// </summary>
        private Dictionary<uint, List<QmaTableTypes.DungeonRewardDetail>> reward_list = new Dictionary<uint, List<QmaTableTypes.DungeonRewardDetail>>();

        public override void LoadExtension()
        {
            // Clearing first means that calling LoadExtension again rebuilds the groups instead of
            // adding duplicate rows.
            reward_list.Clear();
            for (int i = 0; i < detailList.Count; i++)
            {
                // Makes an empty group the first time a reward id is seen, then appends each row.
                // For example, rows with reward ids 7, 9, 7 give group 7 holding the first and
                // third rows in that order.
                if (!reward_list.ContainsKey(detailList[i].reward_id))
                {
                    reward_list.Add(detailList[i].reward_id, new List<QmaTableTypes.DungeonRewardDetail>());
                }
                List<QmaTableTypes.DungeonRewardDetail> list = reward_list[detailList[i].reward_id];
                list.Add(detailList[i]);
            }
        }

        /// <summary>
        /// Returns the stored group list itself, so a caller that changes it changes the cached
        /// group. An unknown id gets a new empty list.
        /// </summary>
        public List<QmaTableTypes.DungeonRewardDetail> FindRewardList(uint _reward_id)
        {
            if (reward_list.ContainsKey(_reward_id))
            {
                return reward_list[_reward_id];
            }
            return new List<QmaTableTypes.DungeonRewardDetail>();
        }

        	/// <summary>
		/// 見つける
		/// </summary>
		public List<QmaTableTypes.DungeonRewardDetail> FindByRewardId(
            uint _reward_id
            )
		{
            // Builds a new list on every call by scanning the whole table. Its result holds the
            // same rows in the same order as FindRewardList, and an unknown id gives an empty
            // list.
            List<QmaTableTypes.DungeonRewardDetail> findList = new System.Collections.Generic.List<QmaTableTypes.DungeonRewardDetail>();

            if (0 >= detailList.Count)
            {
            }

            for (int i = 0; i < detailList.Count; i++)
            {
                if (_reward_id == detailList[i].reward_id)
                {
                    findList.Add(detailList[i]);
                }
            }

            if (findList.Count == 0)
            {
                
            }

            return findList;
		}
	}
    #endregion
}
