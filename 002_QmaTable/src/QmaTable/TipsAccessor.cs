/*
 * Serves tips table rows from a shared instance that is loaded lazily, either one row by tip id or
 * every row of a given tips type. GetInstance loads the asset from the "table" bundle and runs
 * LoadExtension, and Unload runs UnloadExtension and clears the reference so the next call
 * reloads. The two Find overloads are told apart by the argument type, a uint id or a TipsType
 * enum value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// Tipsテーブルアクセッサ.
    /// </summary>
    public class TipsAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.TipsDetail> detailList = new List<QmaTableTypes.TipsDetail>();


        private static TipsAccessor instance = null;

        private TipsAccessor()
        {
        }

        public static TipsAccessor GetInstance()
        {
            if (instance == null)
            {
                // A failed load leaves instance null and is retried on the next call.
                instance = AssetBundleManager.CreateResource<TipsAccessor>("table", "Assets/Bundle/Table/ms_tips.asset");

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

        public QmaTableTypes.TipsDetail Find(uint _tips_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // The first row with the id is returned; a miss falls through to a new default
                // detail.
                if (detail.tips_id == _tips_id)
                {
                    return detail;
                }
            }
            return new QmaTableTypes.TipsDetail();
        }

        public List<QmaTableTypes.TipsDetail> Find(QmaEnums.TipsType _type)
        {
            // A new list on each call, so callers may change it freely; it is empty when no row
            // has this type.
            var list = new List<QmaTableTypes.TipsDetail>();

            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // Rows of other types are skipped, so matching rows keep their order from the
                // table.
                if (detail.type != _type)
                {
                    continue;
                }

                list.Add(detail);
            }

            return list;
        }
    }
}
