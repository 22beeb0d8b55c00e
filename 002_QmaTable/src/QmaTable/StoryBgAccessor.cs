/*
 * Serves story background rows by id through one shared instance of the table asset that is loaded
 * lazily. GetInstance loads it from the "table" bundle and runs LoadExtension, Unload runs
 * UnloadExtension and clears the reference so the next call reloads, and Find scans the serialized
 * list in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// ストーリー背景テーブルアクセッサ.
    /// </summary>
    public class StoryBgAccessor : AccessorBase
    {

        [SerializeField]
        protected List<QmaTableTypes.StoryBgDetail> detailList = new List<QmaTableTypes.StoryBgDetail>();


        private static StoryBgAccessor instance = null;

        private StoryBgAccessor()
        {
        }

        public static StoryBgAccessor GetInstance()
        {
            if (instance == null)
            {
                // If the asset is not created, instance stays null and the next GetInstance tries
                // again.
                instance = AssetBundleManager.CreateResource<StoryBgAccessor>("table", "Assets/Bundle/Table/ms_story_bg.asset");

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
        /// <param name="_id">識別.</param>
        public QmaTableTypes.StoryBgDetail Find(uint _id)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];
                // The first row whose id equals _id is returned, so list order decides between
                // duplicates.
                if (detail.id == _id)
                {
                    return detail;
                }
            }
            // With no match, the caller gets a fresh default detail instead of null.
            return new QmaTableTypes.StoryBgDetail();
        }
    }
}
