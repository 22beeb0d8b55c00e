/*
 * Finds special mission rows by mission id through one shared table instance that is loaded on
 * demand. GetInstance creates it from the "table" bundle and runs LoadExtension, Unload runs
 * UnloadExtension and clears the reference so the next call reloads, and Find scans the serialized
 * rows in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// 特別クエストミッションテーブルアクセッサ.
    /// </summary>
    public class SpecialMissionAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.SpecialMissionDetail> detailList = new List<QmaTableTypes.SpecialMissionDetail>();

        private static SpecialMissionAccessor instance = null;

        private SpecialMissionAccessor()
        {
        }

        public static SpecialMissionAccessor GetInstance()
        {
            if (instance == null)
            {
                // Creation may yield null; then LoadExtension is skipped and the next call repeats
                // the attempt.
                instance = AssetBundleManager.CreateResource<SpecialMissionAccessor>("table", "Assets/Bundle/Table/ms_special_mission.asset");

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

        public QmaTableTypes.SpecialMissionDetail Find(uint _mission_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // The first row with the id is returned, so an earlier duplicate hides any later
                // one.
                if (detail.mission_id == _mission_id)
                {
                    return detail;
                }
            }
            // A miss returns a fresh default detail, not null.
            return new QmaTableTypes.SpecialMissionDetail();
        }
    }
}
