/*
 * Looks up tutorial help popup rows by help id from one shared instance of the table asset that is
 * loaded lazily. GetInstance creates it from the "table" bundle and calls LoadExtension, Unload
 * calls UnloadExtension and clears the reference so a later GetInstance reloads, and Find scans
 * the serialized rows for the first row with the id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
    /// <summary>
    /// チュートリアルのヘルプポップアップ.
    /// </summary>
    public class TutorialPopHelpAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.TutorialPopHelpDetail> detailList = new List<QmaTableTypes.TutorialPopHelpDetail>();


        private static TutorialPopHelpAccessor instance = null;

        private TutorialPopHelpAccessor()
        {
        }

        public static TutorialPopHelpAccessor GetInstance()
        {
            if (instance == null)
            {
                // If the asset is not created, instance remains null, LoadExtension is skipped,
                // and the next call tries again.
                instance = AssetBundleManager.CreateResource<TutorialPopHelpAccessor>("table", "Assets/Bundle/Table/ms_tutorial_pop_help.asset");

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

        /// <summary>
        /// 検索.
        /// </summary>
        /// <returns>The find.</returns>
        /// <param name="_help_id">ヘルプID.</param>
        public QmaTableTypes.TutorialPopHelpDetail Find(uint _help_id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];


                // Returns the first row carrying this help id; later duplicates are never reached.
                if (detail.help_id == _help_id)
                {
                    return detail;
                }
            }
            // When nothing matches, a newly built default detail is returned rather than null.
            return new QmaTableTypes.TutorialPopHelpDetail();
        }
    }
}
