/*
 * Holds one row of the asset search path table. AssetsSearchPathTable.Load builds these, skips the
 * ones with editor_only set, and sorts the rest by priority, highest first.
 */
namespace QmaTableTypes {
    public struct AssetSearchPathInfo {
        public string tag;
        public int priority;
        public string abdata;
        public bool editor_only;
        public string base_path;

        public AssetSearchPathInfo(string _tag, int _priority, string _abdata, bool _editor_only, string _base_path) {
            tag = _tag;
            priority = _priority;
            abdata = _abdata;
            editor_only = _editor_only;
            base_path = _base_path;
        }
    }
}
