/*
 * Loads fragment illustrations in two steps. CoLoad resolves the asset path for a prefab and size,
 * and for larger sizes it also reads a deferred asset bundle. After that, CreateAsset or
 * CreateAssetAsync builds an asset from that path plus an extension. Both return null until CoLoad
 * has run to completion. Unload and Dispose release the bundle setup and reset the state, so one
 * instance can be reused.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 欠片アセットのローダー
/// </summary>
public class FragmentsAssetsLoader : IDisposable
{
    /// <summary>
    /// The loader owns m_setup and disposes it in Unload. A null m_defferdAbName selects the
    /// default resource load instead of the bundle.
    /// </summary>
    AbDeferredSetup m_setup;
    string  m_defferdAbName;
    string  m_loadPath;
    bool    m_bLoaded;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public FragmentsAssetsLoader()
    {
    }

    /// <summary>
    /// デストラクタ
    /// </summary>
    public void Dispose()
    {
        Unload();
    }

    /// <summary>
    /// ロード
    /// </summary>
    public IEnumerator CoLoad( string prefabName, FragmentsAssetUtils.FragmentsSize size )
    {
        // Unloading first disposes any earlier bundle setup and keeps IsLoaded false while the new
        // load is in progress.
        Unload();

        // Thumbnail (2) and Event (3) load from a deferred bundle. ThumbnailSS and ThumbnailS load
        // by the short "Card/..." path.
        if( 2 <= (int)size )
        {
            // The bundle name equals the asset name, for example "ill_1_ev" for "ill_1" with
            // Event.
            string bundleName = FragmentsAssetUtils.GetFragmentsAssetName( prefabName, size );
            m_defferdAbName = FragmentsAssetUtils.GetFragmentsAssetName( prefabName, size );
            m_loadPath = FragmentsAssetUtils.GetFragmentsIllustFullPathWithoutExt( prefabName, size );
        
            m_setup = new AbDeferredSetup();
            yield return m_setup.CoRead( bundleName );
        }else
        {
            m_defferdAbName = null; //nullの場合、通常ロード
            m_loadPath = FragmentsAssetUtils.GetFragmentsIllustPathWithoutExt( prefabName, size );
        }

        // This is reached only when the coroutine is driven to the end. A coroutine stopped during
        // CoRead leaves the loader unloaded.
        m_bLoaded = true;
    }
    
    /// <summary>
    /// アセットの作成
    /// </summary>
    public T CreateAsset<T>( string assetExt )
        where T : UnityEngine.Object
    {
        if( !IsLoaded() )
        {
            return (T)null;
        }

        if( m_defferdAbName == null )
        {
            // assetExt is given without a dot. For example, "png" turns
            // "Card/ill_1_th_s/ill_1_th_s" into "Card/ill_1_th_s/ill_1_th_s.png".
            return AbUtil.CreateResourceDefault<T>( m_loadPath + "." + assetExt );
        }

        return AssetBundleManager.CreateResource<T>(m_defferdAbName, m_loadPath + "." + assetExt );
    }

    /// <summary>
    /// アセットの作成(非同期)
    /// </summary>
    public AbAsyncLoadRequest CreateAssetAsync<T>( string assetExt ) where T : UnityEngine.Object
    {
        if( !IsLoaded() )
        {
            // Callers get null rather than a request when CoLoad has not completed.
            return null;
        }

        if( m_defferdAbName == null )
        {
            return AbUtil.CreateResourceDefaultAsync<T>(m_loadPath + "." + assetExt);
        }

        return AssetBundleManager.CreateResourceAsync<T>( m_defferdAbName, m_loadPath + "." + assetExt );
    }

    /// <summary>
    /// 破棄
    /// </summary>
    public void Unload()
    {
        m_bLoaded			= false;
        m_defferdAbName     = null;
        m_loadPath	        = null;

        if( m_setup != null )
        {
            m_setup.Dispose();
            m_setup = null;
        }
    }

    /// <summary>
    /// ロード済みかどうか
    /// </summary>
    public bool IsLoaded() { return m_bLoaded; }
}

// EOF
