/*
 * Loads the bundle list file ablist.xml from a CDN, external storage or StreamingAssets and parses
 * it into an AbConfig with AbConfig.Create. All three classes follow the AbDownloadAbListBase
 * contract: CoDownload runs as a coroutine, after which isFinish, isError, statusCode and config
 * are read. When the parser throws, the error flag is set and config keeps its earlier value,
 * which is null for a new instance.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;

public abstract class AbDownloadAbListBase : AbJobBase
{
    /// <summary>
    /// Name of the list file, used to locate it on each source and passed as the name argument to
    /// AbConfig.Create.
    /// </summary>
    public static readonly string filename = "ablist.xml";
    public abstract QmaRequestStatus.Code statusCode { get; }
    public abstract WebException exception { get; }
    public abstract IEnumerator CoDownload();
	/// <summary>
	/// Parsed list; null until a CoDownload call has parsed data successfully.
	/// </summary>
	public abstract AbConfig config { get; } 
}
public class AbDownloadAbListFromCDN : AbDownloadAbListBase
{
    bool m_bError = false;
    bool m_bFinish = false;
    float m_fProgress = 0f;
    AbConfig m_Config = null;
    QmaRequestStatus.Code m_StatusCode;
    WebException m_Exception;
    override public bool isFinish { get { return m_bFinish; } }
    override public bool isError { get { return m_bError; } }
    override public float progress { get { return m_fProgress; } }
    override public AbConfig config { get { return this.m_Config; }}
    public override QmaRequestStatus.Code statusCode { get { return m_StatusCode; } }
    public override WebException exception { get { return m_Exception; } }

    /// <summary>
    /// Downloads the list into memory through the proxy from QmaNet, then parses the bytes only if
    /// the network reported no error. Status and exception always come from the network object,
    /// even when parsing failed.
    /// </summary>
    public override IEnumerator CoDownload()
    {
        string url;
        try
        {
            url = AbUtil.GetUrl(AbDownloadAbListBase.filename, AbUtil.AssetType.List);
        }
        catch (Exception)
        {
            // A failure to build the URL ends the coroutine at once as UnConnectionError with no
            // exception.
            m_StatusCode = QmaRequestStatus.Code.UnConnectionError;
            m_Exception = null;
            m_bError = true;
            m_bFinish = true;
            yield break;
        }

        QmaNetDownloadMemory net = QmaNetDownloadMemory.Create(url.ToString(), QmaNet.GetProxy(), true);

        // The do-while waits at least one frame even if the download has already finished.
        // Progress is then pinned to 1 whether or not the download failed.
        do
        {
            m_fProgress = net.GetProgress();
            yield return new UnityEngine.WaitForEndOfFrame();
        } while (!net.IsFinish());
        m_fProgress = 1f;

        if (net.IsError())
        {
            m_bError = true;
        }
        else
        {
            try
            {
                // The network object's buffer is passed by reference straight into the parser.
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
    /// Parses the raw list bytes. An exception propagates to CoDownload, which turns it into the
    /// error flag.
    /// </summary>
    public void OnDownloaded(ref byte[] data)
    {
        this.m_Config = AbConfig.Create(ref data, string.Empty, AbDownloadAbListBase.filename);
    }
}

public class AbDownloadAbListFromExternal : AbDownloadAbListBase
{
    bool m_bError;
    bool m_bFinish;
    float m_fProgress;
    AbConfig m_Config;
    QmaRequestStatus.Code m_StatusCode;
    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress { get { return this.m_fProgress; } }
    override public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    override public WebException exception { get { return null; } }
    override public AbConfig config { get { return this.m_Config; } }

    /// <summary>
    /// Reads the whole file in one call and parses it within the first coroutine step. Any
    /// exception, from a missing file to a parse failure, becomes StorageError.
    /// </summary>
    override public IEnumerator CoDownload()
    {
        string path = AbUtil.GetExStorageAssetBundlePath(AbDownloadAbListBase.filename);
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
        this.m_Config = AbConfig.Create(ref data, string.Empty, AbDownloadAbListBase.filename);
    }
}

public class AbDownloadAbListFromStreamingAssets : AbDownloadAbListBase
{
    bool m_bError;
    bool m_bFinish;
    float m_fProgress;
    AbConfig m_Config;
    QmaRequestStatus.Code m_StatusCode;

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress { get { return this.m_fProgress; } }
    override public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    override public WebException exception { get { return null; } }
    override public AbConfig config { get { return this.m_Config; } }

    public override IEnumerator CoDownload()
    {
        string path = AbUtil.GetStreamingAssetPath(AbDownloadAbListBase.filename, AbUtil.AssetType.List);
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
            // A null or empty error string counts as success.
            if (www.error != null && www.error != string.Empty)
            {
                this.m_bError = true;
            }
            data = www.bytes;
        }

        // Parsing runs whenever WWW returned a byte array, including after an error string was
        // seen. The error flag alone decides the status below.
        if (data != null)
        {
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
        this.m_Config = AbConfig.Create(ref data, string.Empty, AbDownloadAbListBase.filename);
    }
}
