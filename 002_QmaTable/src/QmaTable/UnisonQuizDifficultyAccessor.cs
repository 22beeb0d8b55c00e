/*
 * Serves unison quiz difficulty rows, looked up by a numeric difficulty key, from a shared table
 * instance that is loaded on first use. GetInstance loads the asset from the "table" bundle and
 * runs LoadExtension, Unload runs UnloadExtension and drops the reference so the next GetInstance
 * loads it again, and Find scans the serialized list for the first row whose difficulty equals the
 * argument.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// ユニゾンクイズ難易度テーブルアクセッサ.
    /// </summary>
    public class UnisonQuizDifficultyAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.UnisonQuizDifficultyDetail> detailList = new List<QmaTableTypes.UnisonQuizDifficultyDetail>();


        private static UnisonQuizDifficultyAccessor instance = null;

        private UnisonQuizDifficultyAccessor()
        {
        }

        public static UnisonQuizDifficultyAccessor GetInstance()
        {
            if (instance == null)
            {
                // When creation returns null, instance is left null and the load is attempted
                // again on the next call.
                instance = AssetBundleManager.CreateResource<UnisonQuizDifficultyAccessor>("table", "Assets/Bundle/Table/ms_unison_quiz_difficulty.asset");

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
        /// <param name="_difficulty">難易度.</param>
        public QmaTableTypes.UnisonQuizDifficultyDetail Find(uint _difficulty)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // An exact match on the difficulty value: asking for 3 returns the first row
                // holding 3, even if rows for 2 or 4 exist.
                if (detail.difficulty == _difficulty)
                {
                    return detail;
                }
            }
            // A difficulty with no row returns a fresh default detail, not null.
            return new QmaTableTypes.UnisonQuizDifficultyDetail();
        }
    }
}
