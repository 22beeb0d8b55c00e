/*
 * Builds a static map from tag to an ordered list of asset bundle search paths, taken from a CSV
 * table asset. Load reads each row into per-tag lists of AssetSearchPathInfo, drops rows flagged
 * editor_only, sorts each list by priority with the highest first, and converts the entries to
 * AssetBundleManager.SearchPath. Get then looks up a tag. Load must run before Get, since s_Map
 * starts as null.
 */
using System.Collections.Generic;
using QmaTableTypes;

namespace QmaTable {
    public class AssetsSearchPathTable {
        private static Dictionary<string, List<AssetBundleManager.SearchPath>> s_Map = null;

        public static void Load() {
            s_Map = new Dictionary<string, List<AssetBundleManager.SearchPath>>();
            Dictionary<string, List<AssetSearchPathInfo>> map = new Dictionary<string, List<AssetSearchPathInfo>>();
            QmaTableUtil.LoadTableItems("Assets/Bundle/Table/asset_search/tbl_asset_search_path.asset", "AssetsSearchPathTable.Load", new QmaTableUtil.LoadTableItemCallback((CsvAssetData.CsvDataList cdl, int idx) => {
                string tag = cdl.Get(idx, "tag");
                // int.Parse throws FormatException when a priority or editor_only cell is not an
                // integer.
                int priority = int.Parse(cdl.Get(idx, "priority"));
                string abdata = cdl.Get(idx, "abdata");
                bool editorOnly = int.Parse(cdl.Get(idx, "editor_only")) != 0;
                string basePath = cdl.Get(idx, "base");
                AssetSearchPathInfo info = new AssetSearchPathInfo(tag, priority, abdata, editorOnly, basePath);
                List<AssetSearchPathInfo> list;
                // A tag gets a list even when all its rows are editor-only, so Get then returns an
                // empty list for it, not null.
                if (map.ContainsKey(tag)) {
                    list = map[tag];
                } else {
                    list = new List<AssetSearchPathInfo>();
                    map.Add(tag, list);
                }
                if (info.editor_only) {
                    return;
                }
                list.Add(info);
            }));
            foreach (string tag in map.Keys) {
                List<AssetSearchPathInfo> infos = map[tag];
                // Puts the higher priority first: priorities 5 and 10 come out as 10, then 5.
                // List.Sort is not stable, so rows with equal priority may end up in any order.
                infos.Sort((AssetSearchPathInfo a, AssetSearchPathInfo b) => {
                    if (a.priority == b.priority) {
                        return 0;
                    }
                    if (a.priority < b.priority) {
                        return 1;
                    }
                    return -1;
                });
                List<AssetBundleManager.SearchPath> paths = new List<AssetBundleManager.SearchPath>();
                for (int i = 0; i < infos.Count; i++) {
                    paths.Add(new AssetBundleManager.SearchPath(infos[i].abdata, infos[i].base_path));
                }
                s_Map.Add(tag, paths);
            }
        }

        public static void Unload() {
            QmaTableUtil.ClearTable<string, List<AssetBundleManager.SearchPath>>(ref s_Map);
        }

        /// <summary>
        /// Returns null for a tag that is not in the table. It throws NullReferenceException if
        /// Load has not run, because s_Map is then null.
        /// </summary>
        public static List<AssetBundleManager.SearchPath> Get(string tag) {
            if (s_Map.ContainsKey(tag)) {
                return s_Map[tag];
            }
            return null;
        }
    }
}
