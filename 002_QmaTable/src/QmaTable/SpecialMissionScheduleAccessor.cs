/*
 * Serves special mission schedule rows by schedule id from a shared table instance that is loaded
 * on first use. GetInstance creates it from the "table" bundle and calls LoadExtension, Unload
 * calls UnloadExtension and drops the reference so a later GetInstance reloads it, and Find scans
 * the serialized rows for the first match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// 特別クエストスケジュールテーブルアクセッサ.
    /// </summary>
    public class SpecialMissionScheduleAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.SpecialMissionScheduleDetail> detailList = new List<QmaTableTypes.SpecialMissionScheduleDetail>();

        private static SpecialMissionScheduleAccessor instance = null;

        private SpecialMissionScheduleAccessor()
        {
        }

        public static SpecialMissionScheduleAccessor GetInstance()
        {
            if (instance == null)
            {
                // A failed load keeps instance null, so LoadExtension never runs on null and the
                // next call retries.
                instance = AssetBundleManager.CreateResource<SpecialMissionScheduleAccessor>("table", "Assets/Bundle/Table/ms_special_mission_schedule.asset");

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

        public QmaTableTypes.SpecialMissionScheduleDetail Find(uint _schedule_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // Returns the earliest row with this schedule id; duplicates after it are never
                // reached.
                if (detail.schedule_id == _schedule_id)
                {
                    return detail;
                }
            }
            // A miss yields a new default detail rather than null.
            return new QmaTableTypes.SpecialMissionScheduleDetail();
        }
    }
}
