/*
 * Builds the file paths and download URLs for asset bundles and forwards tag-based resource
 * lookups to AssetBundleManager. A tag is turned into a bundle name through
 * QmaTable.AssetsSearchPathTable, and the untagged variants use the "default" tag. Local,
 * streaming-asset and download locations share one layout chosen by AssetType: lists sit in the
 * root, bundles in a subfolder named by their group code, and debug files in a "debug" subfolder.
 * The save root is computed once and cached in a static field.
 */
using System.IO;
using UnityEngine;

public class AbUtil
{
    private static string s_AssetBundleSavePathRoot = null;
    private static string sd_card_root = null;
    private static readonly string DEFAULT_TAG = "default";

    // tag付きのリソースを作成する
    public static T CreateResourceTag<T>(string tag, string relativePath) where T : UnityEngine.Object
    {
        return AssetBundleManager.CreateResource<T>(QmaTable.AssetsSearchPathTable.Get(tag), relativePath);
    }

    // tag無しのリソースを作成する
    public static T CreateResourceDefault<T>(string relativePath) where T : UnityEngine.Object
    {
        return AssetBundleManager.CreateResource<T>(QmaTable.AssetsSearchPathTable.Get(DEFAULT_TAG), relativePath);
    }

    // tag付きの非同期リソースを作成
    public static AbAsyncLoadRequest CreateResourceTagAsync<T>(string tag, string relativePath) where T : UnityEngine.Object
    {
        return AssetBundleManager.CreateResourceAsync<T>(QmaTable.AssetsSearchPathTable.Get(tag), relativePath);
    }

    // tag無しの非同期リソースを作成
    public static AbAsyncLoadRequest CreateResourceDefaultAsync<T>(string relativePath) where T : UnityEngine.Object
    {
        return AssetBundleManager.CreateResourceAsync<T>(QmaTable.AssetsSearchPathTable.Get(DEFAULT_TAG), relativePath);
    }

    // tag付きのリソースを含んでいるか
    public static bool ContainsTag(string tag, string relativePath)
    {
        return AssetBundleManager.ContainsResource(QmaTable.AssetsSearchPathTable.Get(tag), relativePath);
    }

    // tag無しのリソースを含んでいるか
    public static bool ContainsDefault(string relativePath)
    {
        return AssetBundleManager.ContainsResource(QmaTable.AssetsSearchPathTable.Get(DEFAULT_TAG), relativePath);
    }

    /// <summary>
    /// Builds persistentDataPath/ab on the first call and returns the cached string afterwards.
    /// </summary>
    public static string GetAssetBundleSavePathRoot()
    {
        if (null != s_AssetBundleSavePathRoot)
        {
            return s_AssetBundleSavePathRoot;
        }

        string szAssetBundleFolder = "ab";
        s_AssetBundleSavePathRoot = Path.Combine(Application.persistentDataPath, szAssetBundleFolder);

        return s_AssetBundleSavePathRoot;
    }
    /// <summary>
    /// True when "debug" appears anywhere in the name, matched case-sensitively; a null name
    /// throws. AbmBehaviourMaster uses this to pick the Debug cache folder.
    /// </summary>
    public static bool IsDebugAsset(string name)
    {
        return 0 <= name.IndexOf("debug");
    }

    // Mainで使用されるファイルパス
    public static string GetAssetBundleSavePath(string name, AssetType type)
    {
        return (MakeAssetPath(GetAssetBundleSavePathRoot(),name,type));
    }

    /// <summary>
    /// Resolves a download URL against the asset server root held by ServerURLCache. The trailing
    /// "/" on each base matters, because Uri resolution of a relative name replaces the last
    /// segment of a base that lacks one. For example, name n of type AssetBundle with group code G
    /// resolves to root/G/n. Root, and any unknown type, throws ArgumentException.
    /// </summary>
    public static string GetUrl(string name, AssetType type)
    {
        System.Uri url;
        System.Uri baseUrl;
        switch (type)
        {
            case AssetType.List:
                baseUrl=new System.Uri(ResponseCacheBase<ServerURLCache>.Instance.Get().asset + "/");
                break;
            case AssetType.AssetBundle:
                {
                    string code = AbFolderGroup.CalcGroupCode(name);
                    baseUrl = new System.Uri(ResponseCacheBase<ServerURLCache>.Instance.Get().asset + "/" + code + "/");
                }
                break;
            case AssetType.Debug:
                baseUrl=new System.Uri(ResponseCacheBase<ServerURLCache>.Instance.Get().asset + "/debug/");
                break;
            case AssetType.Root:
            default:
                throw new System.ArgumentException();
        }
        System.Uri.TryCreate(baseUrl, name, out url);
        return url.ToString();
    }

    /// <summary>
    /// Applies the shared folder layout to a base path. Root returns the base unchanged, List
    /// appends the name, and AssetBundle inserts the group-code folder before the name. Debug
    /// inserts "debug" and gives the folder itself when the name is null. Any other value throws.
    /// </summary>
    private static string MakeAssetPath(string path, string name, AssetType type)
    {
        switch(type)
        {
            case AssetType.Root:
                return (path);
            case AssetType.List:
                return (Path.Combine(path, name));
            case AssetType.AssetBundle:
                {
                    string code = AbFolderGroup.CalcGroupCode(name);
                    return (Path.Combine(Path.Combine(path, code), name));
                }
            case AssetType.Debug:
                if(name!=null)
                {
                    return (Path.Combine(Path.Combine(path, "debug"), name));
                }
                else
                {
                    return (Path.Combine(path, "debug"));
                }
        }
        throw new System.ArgumentException();
    }

    /// <summary>
    /// Uses the same layout under streamingAssets/ab/&lt;platform name&gt;, so bundles shipped with
    /// the app mirror the download cache.
    /// </summary>
    public static string GetStreamingAssetPath(string name, AssetType type)
    {
        string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "ab"), Utils.GetPlatformName());
        return MakeAssetPath(path,name,type);
    }

    /// <summary>
    /// Asks Android's Environment class for the external storage directory through JNI, so this
    /// only works on Android.
    /// </summary>
    public static string GetExStorageRoot()
    {
        if (null == sd_card_root)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment"))
            {
                using (AndroidJavaObject j = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
                {
                    string str = j.Call<string>("toString");
                    return(str);
                }
            }
        }
        return sd_card_root;
    }
    /// <summary>
    /// Appends the fixed external bundle folder and, when one is given, the file name; a null name
    /// yields the folder itself.
    /// </summary>
    public static string GetExStorageAssetBundlePath(string filename)
    {
        string path = Path.Combine(GetExStorageRoot(), "qmalf/ab");
        if (filename != null)
        {
            path = Path.Combine(path, filename);
        }
        return path;
    }
    public static string GetExStorageAssetBundlePathDebug(string filename)
    {
        string path = Path.Combine(GetExStorageRoot(), "qmalf/ab/debug");
        if (filename != null)
        {
            path = Path.Combine(path, filename);
        }
        return path;
    }
    /// <summary>
    /// Free bytes are the StatFs available block count multiplied by the block size. Both are
    /// widened to long before the multiplication so the product cannot overflow int.
    /// </summary>
    public static long GetFreeSpaceAndroid(string path)
    {
        using (AndroidJavaObject j = new AndroidJavaObject("android.os.StatFs", path))
        {
            int nBlockSize = j.Call<int>("getAvailableBlocks");
            int nFreeBlockSize = j.Call<int>("getBlockSize");

            long lFreeSpace = ((long)nBlockSize * (long)nFreeBlockSize);

            return lFreeSpace;
        }
    }
    public static long GetStorageFreeSize(string path)
    {
        return GetFreeSpaceAndroid(path);
    }

    /// <summary>
    /// Selects the layout used by MakeAssetPath and GetUrl; GetUrl rejects Root.
    /// </summary>
    public enum AssetType
    {
        Root = 0,
        List,
        AssetBundle,
        Debug,
    }
}
