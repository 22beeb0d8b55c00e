/*
 * Finds scenario scene asset rows by asset kind and name, from a table asset that a shared
 * instance loads on first use. GetInstance creates it from the "table" bundle and runs
 * LoadExtension, Unload runs UnloadExtension and clears the reference so the next call reloads,
 * and Find scans the serialized rows for the first row matching both keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// シナリオシーンアセットテーブルアクセッサ.
    /// </summary>
    public class ScenarioSceneAssetsAccessor : AccessorBase
    {
        [SerializeField]
        protected List<QmaTableTypes.ScenarioSceneAssetsDetail> detailList = new List<QmaTableTypes.ScenarioSceneAssetsDetail>();

        private static ScenarioSceneAssetsAccessor instance = null;

        private ScenarioSceneAssetsAccessor()
        {
        }

        public static ScenarioSceneAssetsAccessor GetInstance()
        {
            if (instance == null)
            {
                // When the asset cannot be created the instance stays null and LoadExtension is
                // not called; the next call retries.
                instance = AssetBundleManager.CreateResource<ScenarioSceneAssetsAccessor>("table", "Assets/Bundle/Table/ms_scenario_scene_assets.asset");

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

        public QmaTableTypes.ScenarioSceneAssetsDetail Find(QmaEnums.ScenarioAssetKind _kind, string _name)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];

                // String == compares values ordinally and case-sensitively, so "Bg" and "bg" are
                // different names; a null _name matches only a row whose name is null.
                if (detail.kind == _kind &&
                    detail.name == _name)
                {
                    return detail;
                }
            }
            // A miss gives a new default detail instead of null.
            return new QmaTableTypes.ScenarioSceneAssetsDetail();
        }
    }
}
