/*
 * Maps avatar texture names to cubemaps by matching color names from a CSV table. Load fills
 * s_List once with each row's color, cubemap name and loaded Cubemap, loads the "cool" cubemap as
 * the fallback, and sorts the list by color length, shortest first. GetCubemapName and GetCubemap
 * scan that list for the first color found inside the texture name.
 */
using System.Collections.Generic;
using QmaTableTypes;
using UnityEngine;

namespace QmaTable {
    public class AvatarCubeMapTable {
        private static Cubemap s_CubemapDefault;
        private static List<AvatarCubemapInfo> s_List = null;

        private static Cubemap CreateCubemapResource(string name) {
            string path = "shader/cubemap_" + name + ".png";
            return AbUtil.CreateResourceTag<Cubemap>("avatar", path);
        }

        public static void Load() {
            // A second Load does nothing until Unload sets s_List back to null.
            if (s_List != null) {
                return;
            }
            s_List = new List<AvatarCubemapInfo>();
            CsvAssetData.CsvDataList cdl = AssetBundleManager.CreateResource<CsvAssetData.CsvDataList>("table", "Assets/Bundle/Table/avatar/tbl_color_cubemap.asset");
            // With no table asset the list stays empty and no default cubemap is loaded, so
            // GetCubemap then returns null.
            if (cdl == null) {
                return;
            }
            for (int i = 0; i < cdl.Count(); i++) {
                string cubeName = cdl.Get(i, "cubemap_name");
                Cubemap cubemap = CreateCubemapResource(cubeName);
                AvatarCubemapInfo info = new AvatarCubemapInfo(cdl.Get(i, "color_name"), cubeName, cubemap);
                s_List.Add(info);
            }
            s_CubemapDefault = CreateCubemapResource("cool");
            // Shorter colors are tested first. With colors "red" and "darkred", a texture name
            // containing "darkred" matches "red". The order among colors of equal length is not
            // fixed.
            s_List.Sort((AvatarCubemapInfo a, AvatarCubemapInfo b) => {
                if (a.color.Length == b.color.Length) {
                    return 0;
                }
                if (a.color.Length < b.color.Length) {
                    return -1;
                }
                return 1;
            });
        }

        public static void Unload() {
            if (s_List != null) {
                s_List.Clear();
                s_List = null;
            }
            s_CubemapDefault = null;
        }

        public static string GetCubemapName(string texName) {
            for (int i = 0; i < s_List.Count; i++) {
                // IndexOf > 0 skips a match at position 0, so a color only matches when it appears
                // after the first character of texName.
                if (texName.IndexOf(s_List[i].color) > 0) {
                    return s_List[i].cube;
                }
            }
            return null;
        }

        public static Cubemap GetCubemap(string texName) {
            for (int i = 0; i < s_List.Count; i++) {
                if (texName.IndexOf(s_List[i].color) > 0) {
                    return s_List[i].cubeMap;
                }
            }
            return s_CubemapDefault;
        }
    }
}
