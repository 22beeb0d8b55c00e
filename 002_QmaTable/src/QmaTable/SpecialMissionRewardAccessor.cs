/*
 * Looks up special mission reward rows by reward id and number, from a shared table instance that
 * is loaded lazily. GetInstance loads it from the "table" bundle and runs LoadExtension, Unload
 * runs UnloadExtension and clears the reference, and Find scans the serialized list for the first
 * row matching both keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// 特別クエスト報酬テーブルアクセッサ.
    /// </summary>
    public class SpecialMissionRewardAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.SpecialMissionRewardDetail> detailList = new List<QmaTableTypes.SpecialMissionRewardDetail>();
        private static SpecialMissionRewardAccessor instance = null;

        private SpecialMissionRewardAccessor()
        {
        }

        public static SpecialMissionRewardAccessor GetInstance()
        {
            if (instance == null)
            {
                // If loading gives null, instance is left null and the load is tried again on the
                // next call.
                instance = AssetBundleManager.CreateResource<SpecialMissionRewardAccessor>("table", "Assets/Bundle/Table/ms_special_mission_reward.asset");

                if (instance != null)
                {
                    instance.LoadExtension();
                }
            }

            return instance;
        }

        public static void Unload()
        {
            if (instance != null)
            {
                instance.UnloadExtension();
            }

            instance = null;
        }

        public QmaTableTypes.SpecialMissionRewardDetail Find(uint _reward_id, uint _no)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // Both keys must match together: reward_id 5 with no 3 finds only the row holding
                // exactly that pair.
                if (detail.reward_id == _reward_id &&
                    detail.no == _no)
                {
                    return detail;
                }
            }
            // When no row matches, a newly constructed default detail is returned in place of
            // null.
            return new QmaTableTypes.SpecialMissionRewardDetail();
        }
    }
}
