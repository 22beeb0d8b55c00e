/*
 * Defines the contract the asset bundle manager uses to load, query and unload named bundles, plus
 * a MonoBehaviour implementation that keeps one AssetBundleManager.ABData per name. LoadAsync
 * registers the entry and starts a coroutine that reads the cached file, optionally decrypts and
 * decompresses it in memory, and fills in the loaded bundle. An entry's status goes from Init to
 * Load to Finish, and Finish with no bundle is how a failed load is recorded. Callers poll IsDone
 * before CreateResource, CreateResourceAsync or ContainsResource, which return null or false until
 * then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public abstract class AbmBehaviour : MonoBehaviour
{
    public abstract bool LoadAsync(string name, uint crc, int offset, AssetBundleManager.ABAttribute attribute);


    public abstract bool Contains(string name);

    public abstract bool IsDone(string name);

    public abstract void Unload(string name, bool unloadAllLoadedObjects);

    public abstract void UnloadAll();

    public abstract float GetProgress(string name);

    public abstract AssetBundleBehaviour Get(string name);

    public abstract bool ValidAssetBundle(string name);

    public abstract bool IsError(string name);

    public abstract T CreateResource<T>(string name, string path) where T : Object;

    public abstract AbAsyncLoadRequest CreateResourceAsync<T>(string name, string path) where T : Object;
    public abstract bool ContainsResource(string name, string path);

    /// <summary>
    /// A thin view over a loaded bundle handed out by Get, so callers can load assets without
    /// holding the AssetBundle itself.
    /// </summary>
    public abstract class AssetBundleBehaviour
    {
        public abstract T[] LoadAllAssets<T>() where T : UnityEngine.Object;
        public abstract Object[] LoadAllAssets();
        public abstract T LoadAsset<T>(string name) where T : UnityEngine.Object;

    }
}

public class AbmBehaviourMaster : AbmBehaviour
{
    /// <summary>
    /// Keyed by bundle name, not by the hashed file name. Holds in-flight and finished loads alike
    /// until Unload or UnloadAll removes them.
    /// </summary>
    private Dictionary<string, AssetBundleManager.ABData> assetBundles = new Dictionary<string, AssetBundleManager.ABData>();

    /// <summary>
    /// Disabling the component releases every bundle and the objects loaded from them.
    /// </summary>
    private void OnDisable()
    {
        UnloadAll();
    }

    /// <summary>
    /// Returns false, and starts nothing, when the name is already registered. The entry is added
    /// before the coroutine starts because the coroutine exits at once if it cannot find it. The
    /// cache path uses the hashed file name, and names containing "debug" go to the Debug folder.
    /// </summary>
    public override bool LoadAsync(string name, uint crc, int offset, AssetBundleManager.ABAttribute attribute)
    {
        var isDebug = AbUtil.IsDebugAsset(name);
        var fileName = AssetBundleManager.GetHashFileName(name);
        var path = AbUtil.GetAssetBundleSavePath(fileName, isDebug ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);  // キャッシュ先

        if( assetBundles.ContainsKey(name) )
        {
            return ( false );
        }
        var data = new AssetBundleManager.ABData();
        data.attribute = attribute;
        assetBundles.Add(name, data);

        StartCoroutine(CoLoadAssetBundle(name, Time.realtimeSinceStartup, path, crc, offset));

        return ( true );
    }


    public override bool Contains(string name)
    {
        return (assetBundles.ContainsKey(name));
    }

    /// <summary>
    /// A failed load also counts as done, so done only means that loading has stopped; check
    /// IsError before using the bundle. Unknown names return false.
    /// </summary>
    public override bool IsDone(string name)
    {
        if( !ValidAssetBundle(name) )
        {
            return ( false );
        }

        if( IsError( name ) )
        {
            return ( true );
        }
        AssetBundleManager.ABData data = assetBundles[name];
        if(data.status==AssetBundleManager.ABData.STATUS.Finish)
        {
            return (true);
        }
        return ( false );
    }

    /// <summary>
    /// Unknown names are ignored. Otherwise the bundle is released and the entry removed, so a
    /// later LoadAsync for the same name starts afresh.
    /// </summary>
    public override void Unload(string name, bool unloadAllLoadedObjects)
    {
        if( !ValidAssetBundle(name) )
        {
            return;
        }
        AssetBundleManager.ABData abData =  assetBundles[name];

        Unload( abData, unloadAllLoadedObjects );
        assetBundles.Remove( name );
    }

    /// <summary>
    /// Releases whatever the entry holds, clearing the pending create request and disposing the WWW
    /// if one is present.
    /// </summary>
    static private void Unload(AssetBundleManager.ABData data, bool unloadAllLoadedObjects)
    {
        if (null != data.ab)
        {
            data.ab.Unload(unloadAllLoadedObjects);
        }
        data.ab = null;

        data.abcr = null;
        if(null!=data.www)
        {
            data.www.Dispose();
            data.www = null;
        }
    }

    /// <summary>
    /// After the tracked bundles are unloaded, UnloadAllAssetBundles(true) also releases any bundle
    /// loaded outside this dictionary.
    /// </summary>
    public override void UnloadAll()
    {
        foreach(var data in assetBundles)
        {
            if(null!=data.Value.ab)
            {
                data.Value.ab.Unload(true);
            }
        }
        assetBundles.Clear();

        UnityEngine.AssetBundle.UnloadAllAssetBundles(true);
    }

    /// <summary>
    /// Checks run in order: a load not yet started gives 0, a loaded bundle gives 1, otherwise the
    /// progress of whichever request is pending. While the file is read or decrypted, and after a
    /// failed load, no request exists and the result is 0.
    /// </summary>
    public override float GetProgress(string name)
    {
        if( !ValidAssetBundle(name) )
        {
            return ( 0 );
        }

        AssetBundleManager.ABData data = assetBundles[name];
        if(data.status==AssetBundleManager.ABData.STATUS.Init)
        {
            return (0);
        }
        if(null!=data.ab)
        {
            return (1);
        }
        if(null!=data.www)
        {
            return (data.www.progress);
        }
        if(null!=data.abcr)
        {
            return (data.abcr.progress);
        }
        return (0);
    }

    /// <summary>
    /// Returns a new wrapper on each call. Before the load finishes, or after it fails, the wrapped
    /// bundle is null.
    /// </summary>
    public override AssetBundleBehaviour Get(string name)
    {
        if( !ValidAssetBundle(name) )
        {
            return ( null );
        }

        return (new AssetBundleBehaviourMaster(assetBundles[name].ab));
    }

    public override bool ValidAssetBundle(string name)
    {
        if(!assetBundles.ContainsKey(name))
        {
            return ( false );
        }
        return ( true );
    }

    /// <summary>
    /// Only a finished entry with no bundle counts as an error, as when the file is missing,
    /// decryption yields null, or Unity cannot load the bundle data.
    /// </summary>
    public override bool IsError(string name)
    {
        if( !ValidAssetBundle(name) )
        {
            return ( false );
        }

        AssetBundleManager.ABData data = assetBundles[name];
        if(data.status==AssetBundleManager.ABData.STATUS.Finish)
        {
            if(null==data.ab)
            {
                return ( true );
            }
        }
        return ( false );
    }

    public override T CreateResource<T>(string name, string path)
    {
        if(!IsDone(name))
        {
            return ( null );
        }
        return (assetBundles[name].ab.LoadAsset<T>(path));
    }

    /// <summary>
    /// Returns null until IsDone. Otherwise starts Unity's asynchronous asset load and wraps it for
    /// polling.
    /// </summary>
    public override AbAsyncLoadRequest CreateResourceAsync<T>(string name, string path)
    {
        if(!IsDone(name))
        {
            return ( null );
        }
        AssetBundleRequest req = assetBundles[name].ab.LoadAssetAsync<T>(path);
        return ( new AbAsyncLoadRequest(req) );
    }
    public override bool ContainsResource(string name, string path)
    {
        if(!IsDone(name))
        {
            return ( false );
        }
        return ( assetBundles[name].ab.Contains(path) );
    }

    /// <summary>
    /// Runs on this component's coroutine scheduler. The entry is fetched once at the start, so all
    /// later writes go to that ABData object.
    /// </summary>
    IEnumerator CoLoadAssetBundle(string name, float timestamp, string path, uint crc, int offset)
    {
        if(!assetBundles.ContainsKey(name))
        {
            yield break;
        }
        var data = assetBundles[name];

        PcTimer pc = new PcTimer();

        data.status = AssetBundleManager.ABData.STATUS.Load;

        // A missing cache file ends as Finish with no bundle, which IsError then reports.
        if(!System.IO.File.Exists(path))
        {
            data.status = AssetBundleManager.ABData.STATUS.Finish;
            yield break;
        }

        // Encrypted bundles are read whole into memory. With Compress, decryption and gzip
        // decoding run synchronously within this frame. Without it, AsyncAES decrypts inside a
        // nested coroutine, and a null result ends the load as an error.
        if( AssetBundleManager.CheckABAttribute(data.attribute, AssetBundleManager.ABAttribute.EncryptOnMemory) )
        {
            byte[] src;
            using(Stream file =new FileStream(path,FileMode.Open,FileAccess.Read) )
            {
                src=new byte[file.Length];
                file.Read(src, 0, (int)(file.Length));
            }
            byte[] salt = Utils.MakeSalt(name);
            if(AssetBundleManager.CheckABAttribute(data.attribute, AssetBundleManager.ABAttribute.Compress))
            {
                data.data = Utils.DecodeGZip(Utils.DecryptAes(src, offset, name, salt));
            } 
            else
            {
                var aes = new AssetBundleManager.AsyncAES();
                aes.src = src;
                aes.name = name;
                aes.salt = salt;
                aes.offset = offset;
                yield return (aes.CoExecute());

                data.data = aes.dst;
                if(data.data==null)
                {
                    data.status = AssetBundleManager.ABData.STATUS.Finish;
                    yield break;
                }
            }
            // The decrypted bytes stay in data.data alongside the bundle, and crc is passed to
            // Unity's integrity check.
            data.abcr = AssetBundle.LoadFromMemoryAsync(data.data, crc);
            yield return data.abcr;
            data.ab = data.abcr.assetBundle;
            data.abcr = null;
        }
        else
        {
            // Plain bundles load straight from the file, with offset as the number of bytes to
            // skip at its start.
            data.abcr = AssetBundle.LoadFromFileAsync(path, crc, (ulong)(offset));
            yield return data.abcr;
            data.ab = data.abcr.assetBundle;
            data.abcr = null;

        }

        var timeDuration = Time.realtimeSinceStartup - timestamp;

        // The requests are cleared before the status flips to Finish, which IsDone and IsError
        // read.
        data.www = null;
        data.abcr = null;
        data.status = AssetBundleManager.ABData.STATUS.Finish;
    }

    public class AssetBundleBehaviourMaster : AssetBundleBehaviour
    {
        AssetBundle m_Ab;

        public AssetBundleBehaviourMaster(AssetBundle _ab)
        {
            m_Ab = _ab;
        }
        public override T[] LoadAllAssets<T>()
        {
            return (m_Ab.LoadAllAssets<T>());
        }

        public override Object[] LoadAllAssets()
        {
            return(m_Ab.LoadAllAssets());
        }

        public override T LoadAsset<T>(string name)
        {
            return ( m_Ab.LoadAsset<T>(name));
        }

    }
}
