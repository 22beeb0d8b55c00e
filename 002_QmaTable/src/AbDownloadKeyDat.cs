/*
 * Fetches key.dat from a CDN, external storage or StreamingAssets with the same job contract and
 * control flow as the bundle list loaders. Each class hands the fetched bytes to an OnDownloaded
 * method with an empty body, so these classes store nothing. The result lives only in isFinish,
 * isError, statusCode and, for the CDN, exception.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;

public abstract class AbDownloadKeyDatBase : AbJobBase
{
    /// <summary>
    /// Name of the key file, used to locate it on each source.
    /// </summary>
    public static readonly string filename = "key.dat";
    public abstract QmaRequestStatus.Code statusCode { get; }
    public abstract WebException exception { get; }
    public abstract IEnumerator CoDownload();
}

public class AbDownloadKeyDatFromCDN : AbDownloadKeyDatBase
{
    override public bool isFinish { get { return m_bFinish; } }
    override public bool isError { get { return m_bError; } }
    override public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    override public WebException exception { get { return this.m_Exception; } }
    bool m_bError = false;
    bool m_bFinish = false;
    float m_fProgress = 0f;
    QmaRequestStatus.Code m_StatusCode;
    WebException m_Exception;

    override public float progress
    {
        get
        {
            return m_fProgress;
        }
    }

    /// <summary>
    /// Downloads key.dat into memory. Unlike the list download, the memory download is created with
    /// false as its third argument. A URL failure ends the coroutine at once as UnConnectionError.
    /// </summary>
    override public IEnumerator CoDownload()
    {
        string url;
        try
        {
            url = AbUtil.GetUrl(AbDownloadKeyDatBase.filename, AbUtil.AssetType.List);
        }
        catch (Exception)
        {
            m_StatusCode = QmaRequestStatus.Code.UnConnectionError;
            m_Exception = null;
            m_bError = true;
            m_bFinish = true;
            yield break;
        }

        QmaNetDownloadMemory net = QmaNetDownloadMemory.Create(url.ToString(), QmaNet.GetProxy(), false);

        // Waits at least one frame, then pins progress to 1 whether or not the download failed.
        do
        {
            m_fProgress = net.GetProgress();
            yield return new UnityEngine.WaitForEndOfFrame();
        } while (!net.IsFinish());
        m_fProgress = 1f;
        // With OnDownloaded empty, success here depends on the network result alone. Status and
        // exception are copied from the network object in both cases.
        if (net.IsError())
        {
            m_bError = true;
        }
        else
        {
            try
            {
                this.OnDownloaded(ref net.m_Data);
            }
            catch (Exception)
            {
                m_bError = true;
            }
        }

        m_StatusCode = net.statusCode;
        m_Exception = net.exception;
	    m_bFinish = true;
    }

    /// <summary>
    /// Empty hook for the downloaded bytes; the external and StreamingAssets classes have the same
    /// empty hook.
    /// </summary>
    public void OnDownloaded(ref byte[] data)
    {
    }
}

public class AbDownloadKeyDatFromExternal : AbDownloadKeyDatBase
{
    bool m_bError;
    bool m_bFinish;
    float m_fProgress;
    QmaRequestStatus.Code m_StatusCode;

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress { get { return this.m_fProgress; } }
    override public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    override public WebException exception { get { return null; } }

    /// <summary>
    /// Reading the whole file checks that it exists and can be read. Any exception becomes
    /// StorageError, and all of this runs before the coroutine's single yield.
    /// </summary>
    override public IEnumerator CoDownload()
    {
        string path = AbUtil.GetExStorageAssetBundlePath(AbDownloadKeyDatBase.filename);
        try
        {
            using (System.IO.Stream stream = File.OpenRead(path))
            {
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, (int)stream.Length);
                this.OnDownloaded(ref data);
            }
            this.m_fProgress = 1.0f;
        }
        catch (Exception)
        {
            this.m_bError = true;
        }
        
        

        if (this.m_bError)
        {
            this.m_StatusCode = QmaRequestStatus.Code.StorageError;
        }
        else
        {
            this.m_StatusCode = QmaRequestStatus.Code.OK;
        }
        this.m_bFinish = true;

        yield return null;
    }

    public void OnDownloaded(ref byte[] data)
    {
    }
}

public class AbDownloadKeyDatFromStreamingAssets : AbDownloadKeyDatBase
{
    bool m_bError;
    bool m_bFinish;
    float m_fProgress;
    QmaRequestStatus.Code m_StatusCode;

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress { get { return this.m_fProgress; } }
    override public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    override public WebException exception { get { return null; } }

    override public IEnumerator CoDownload()
    {
        string path = AbUtil.GetStreamingAssetPath(AbDownloadKeyDatBase.filename, AbUtil.AssetType.List);
        if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android)
        {
            path = "file://" + path;
        }

        byte[] data = null;
        using (UnityEngine.WWW www = new UnityEngine.WWW(path))
        {
            while (true)
            {
                this.m_fProgress = www.progress;
                yield return new UnityEngine.WaitForEndOfFrame();
                if (www.isDone)
                {
                    break;
                }
            }

            this.m_fProgress = 1.0f;
            // A null or empty error string counts as success; otherwise the status becomes
            // StorageError below.
            if (www.error != null && www.error != string.Empty)
            {
                this.m_bError = true;
            }
            data = www.bytes;
        }

        if (data != null)
        {
            // The unload step runs only when WWW produced a byte array.
            yield return Utils.UnloadUnusedAssets();

            try
            {
                this.OnDownloaded(ref data);
            }
            catch (System.Exception)
            {
                this.m_bError = true;
            }
        }

        if (this.m_bError)
        {
            this.m_StatusCode = QmaRequestStatus.Code.StorageError;
        }
        else
        {
            this.m_StatusCode = QmaRequestStatus.Code.OK;
        }
        this.m_bFinish = true;
    }

    public void OnDownloaded(ref byte[] data)
    {
    }
}
