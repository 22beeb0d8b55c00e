/*
 * Fetches one asset bundle into local save storage from one of three sources (a CDN URL, external
 * storage or the app's StreamingAssets) behind the common AbDownloadDataBase contract, and
 * schedules many such fetches in parallel. Each source object runs CoDownload once and exposes
 * finish, error, progress and status values that callers poll. AbDownloadDataScheduler feeds
 * AbJobDownloadData jobs to the base slot scheduler through its Factory, Polling and Finish
 * callbacks. It stops creating jobs once any job reports an error, and it merges per-slot byte
 * progress with completed bytes into one overall fraction.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;

/// <summary>
/// Contract for one bundle fetch. AbJobDownloadData reads statusCode and exception only after the
/// CoDownload coroutine has run to its end.
/// </summary>
abstract class AbDownloadDataBase : AbJobBase, IAbError
{
    public abstract QmaRequestStatus.Code statusCode { get; }
    public abstract WebException exception { get; }
    public abstract IEnumerator CoDownload(AbConfig.ABInfo info);
}

class AbDownLoadDataFromCDN : AbDownloadDataBase
{
    override public bool isFinish       { get { return m_bFinish; } }
    override public bool isError        { get { return m_bError; } }
    override public float progress      { get { return m_fProgress; } }
    public override QmaRequestStatus.Code statusCode    { get { return m_StatusCode; } }
    public override WebException exception              { get { return m_Exception; } }
	bool m_bFinish = false;
    bool m_bError = false;
    float m_fProgress = 0f;
    QmaRequestStatus.Code m_StatusCode;
    WebException m_Exception;

    /// <summary>
    /// Resolves the URL for the hashed bundle name, starts a file download and polls it once per
    /// frame. On finishing, it copies the network object's status code and exception whether the
    /// download succeeded or not.
    /// </summary>
    override public IEnumerator CoDownload(AbConfig.ABInfo info)
    {
        string filename = Utils.MakeHashName(info.name);
        string uriPlatform;

        try
        {
            // A failure to build the URL is reported as UnConnectionError with no exception, and
            // the coroutine ends at once with both the error and finish flags set.
            uriPlatform = AbUtil.GetUrl(filename, 
                (info.IsDebug()) ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);
        }
        catch (Exception)
        {
            m_StatusCode = QmaRequestStatus.Code.UnConnectionError;
            m_Exception = null;
            m_bError = true;
            m_bFinish = true;
            yield break;
        }

        QmaNetDownloadFile net = QmaNetDownloadAb.Create(info.name, uriPlatform);

        while (true)
        {
            // Progress is sampled before the frame wait, so the last sample can lag behind
            // completion; on success it is pinned to 1 below, and on error it keeps the last
            // sampled value.
            m_fProgress = net.GetProgress();
            yield return new WaitForEndOfFrame();
            if (net.IsFinish())
            {
                break;
            }
        }

        if (net.IsError())
        {
            m_bError = true;
        }
        else
        {
            m_fProgress = 1f;
        }

        m_StatusCode = net.statusCode;
        m_Exception = net.exception;
	    m_bFinish = true;
    }
}

class AbDownLoadDataFromExternal : AbDownloadDataBase
{
    override public bool isFinish { get { return m_bFinish; } }
    override public bool isError { get { return m_bError; } }
    override public float progress { get { return m_fProgress; } }
    public override QmaRequestStatus.Code statusCode { get { return m_StatusCode; } }
    public override WebException exception { get { return null; } }
    bool m_bFinish = false;
    bool m_bError = false;
    float m_fProgress = 0f;
    QmaRequestStatus.Code m_StatusCode;

    /// <summary>
    /// Copies the bundle from external storage to the save path synchronously within the first step
    /// of the coroutine; the only yield comes after all flags are set.
    /// </summary>
    override public IEnumerator CoDownload(AbConfig.ABInfo info)
    {
        string filename = Utils.MakeHashName(info.name);
        string pathSrc = AbUtil.GetExStorageAssetBundlePath(filename);
		string pathDst = AbUtil.GetAssetBundleSavePath(filename, (info.IsDebug()) ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);
		// Debug bundles read from the debug external path, while the destination above already
		// chose the debug type.
		if ( info.IsDebug() )
		{
			pathSrc = AbUtil.GetExStorageAssetBundlePathDebug(filename);
		}
        try
        {
			const uint CHUNK_SIZE = 16u * 1024u * 1024u;
			byte[] buf = new byte[CHUNK_SIZE];
			using( Stream stream_r = File.OpenRead(pathSrc) )
			using( Stream stream_w = new FileStream(pathDst, FileMode.Create, FileAccess.Write) )
			{
				// Example: a 40 MiB file is copied as chunks of 16, 16 and 8 MiB, each read into
				// the same buffer and written out before the next.
				int fileSize = (int)stream_r.Length;
				while ( fileSize > 0 )
				{
					int readSize = (fileSize < buf.Length) ? fileSize : (int)buf.Length;
					stream_r.Read(buf, 0, readSize);
					stream_w.Write(buf, 0, readSize);
					fileSize -= readSize;
				}
			}
            m_fProgress = 1f;
        }
        catch (Exception)
        {
            // Any exception while opening, reading or writing becomes StorageError below.
            m_bError = true;
        }

        if (m_bError)
        {
            m_StatusCode = QmaRequestStatus.Code.StorageError;
        }
        else
        {
            m_StatusCode = QmaRequestStatus.Code.OK;
        }
        m_bFinish = true;

        yield return null;
    }
}

public class AbDownloadDataScheduler : AbJobIEnumeratorScheduler
{
    /// <summary>
    /// Bytes done by the job in each slot, indexed like the base scheduler's slot array; Finish
    /// zeroes a slot when its job succeeds.
    /// </summary>
    int[] m_SlotPogress;
    AbSetup.Mode m_Mode;
    System.Collections.Generic.List<AbConfig.ABInfo> m_List;
    float m_Progress;
    int m_CntFactory;
    /// <summary>
    /// Sum of the sizes of every bundle in the list, the denominator of overall progress.
    /// </summary>
    long m_Total;
    /// <summary>
    /// Sizes of bundles whose jobs finished without error.
    /// </summary>
    long m_Cur;
    JobPolling m_Polling;
    
    /// <summary>
    /// Written in Finish and read by Factory and the public getters; once m_bError is set, Factory
    /// hands out no more jobs.
    /// </summary>
    volatile bool m_bError = false;
    volatile QmaRequestStatus.Code m_StatusCode = QmaRequestStatus.Code.OK;
    volatile WebException m_Exception = null;

    public AbDownloadDataScheduler(int numSlot, MonoBehaviour parentMonoBehaviour, AbSetup.Mode mode, System.Collections.Generic.List<AbConfig.ABInfo> list)
        : base(numSlot, parentMonoBehaviour)
    {
        this.m_SlotPogress = new int[numSlot];
        this.m_Mode = mode;
        this.m_List = list;

        for (int i = 0; i < list.Count; ++i)
        {
            this.m_Total += list[i].size;
        }
        this.m_Cur = 0;
        this.m_bError = false;
    }

    public float progress { get { return this.m_Progress; } }
    public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    public WebException exception { get { return this.m_Exception; } }

    /// <summary>
    /// Keeps an optional extra polling callback, then runs the base scheduler loop with this
    /// class's three callbacks.
    /// </summary>
    public IEnumerator CoExecute(JobPolling polling)
    {

        this.m_Polling = polling;
        yield return base.CoExecute(Factory, Polling, Finish);
    }

    /// <summary>
    /// Hands out list entries in order, one per call, and returns null when the list is used up or
    /// an error was recorded, which makes the base loop stop filling slots.
    /// </summary>
    AbIEnumeratorJobBase Factory()
    {
        if (this.m_bError == false && this.m_CntFactory < this.m_List.Count)
        {
            int idx = this.m_CntFactory;
            ++this.m_CntFactory;
            AbJobDownloadData job = new AbJobDownloadData(this.m_Mode, this.m_List[idx]);
            return job;
        }
        return null;
    }

    void Polling(AbIEnumeratorJobBase[] slot)
    {
        for (int i = 0; i < slot.Length; ++i)
        {
            // Empty slots are skipped and keep whatever value was last stored for them.
            if (slot[i] != null)
            {
                AbJobDownloadData job = slot[i] as AbJobDownloadData;
                this.m_SlotPogress[i] = (int)(job.progress * job.abinfo.size);          // スロットの進捗状況
            }
        }

        int idxslot_progress = 0;
        for (int i = 0; i < this.m_SlotPogress.Length; ++i)
        {
            idxslot_progress += this.m_SlotPogress[i];
        }

        // Example: m_Total 300, m_Cur 100 and one running job at progress 0.5 on a 100-byte bundle
        // store 50 in its slot, so progress is (100 + 50) / 300 = 0.5.
        this.m_Progress = (float)((double)(this.m_Cur + idxslot_progress) / (double)this.m_Total);          // 全体の進捗状況
        if( this.m_Polling != null )
        {
            this.m_Polling(slot);
        }
    }

    /// <summary>
    /// Called by the base loop for each finished job. A failed job's status and exception become
    /// the scheduler's and set m_bError.
    /// </summary>
    void Finish(int idxSlot, AbIEnumeratorJobBase job)
    {
        AbJobDownloadData jb = job as AbJobDownloadData;
        if (jb.isError)
        {
            this.m_StatusCode = jb.statusCode;
            this.m_Exception = jb.exception;
            this.m_bError = true;
        }
        else
        {
            // The full size moves into m_Cur and the slot is zeroed, so the same bytes are not
            // counted twice when progress is recomputed.
            this.m_Cur += jb.abinfo.size;
            this.m_SlotPogress[idxSlot] = 0;
            int idxslot_progress = 0;
            for (int i = 0; i < this.m_SlotPogress.Length; ++i)
            {
                idxslot_progress += this.m_SlotPogress[i];
            }
            this.m_Progress = (float)((double)(this.m_Cur + idxslot_progress) / (double)this.m_Total);          // 全体の進捗状況
        }
    }
}

class AbDownLoadDataFromStreamingAssets : AbDownloadDataBase
{
    override public bool isFinish { get { return m_bFinish; } }
    override public bool isError { get { return m_bError; } }
    override public float progress { get { return m_fProgress; } }
    public override QmaRequestStatus.Code statusCode { get { return m_StatusCode; } }
    public override WebException exception { get { return null; } }
    float m_fProgress = 0f;
    bool m_bError = false;
    bool m_bFinish = false;
    QmaRequestStatus.Code m_StatusCode;

    /// <summary>
    /// Reads the bundle out of StreamingAssets with WWW, polling once per frame, then writes the
    /// bytes to the save path.
    /// </summary>
    override public IEnumerator CoDownload(AbConfig.ABInfo info)
    {
        string filename = Utils.MakeHashName(info.name);
        string pathSrc = AbUtil.GetStreamingAssetPath(filename, (info.IsDebug()) ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);
		string pathDst = AbUtil.GetAssetBundleSavePath(filename, (info.IsDebug()) ? AbUtil.AssetType.Debug : AbUtil.AssetType.AssetBundle);
        string path;

        if (Application.platform == RuntimePlatform.Android)
        {
            path = pathSrc;
        }
        else
        {
            path = "file://" + pathSrc;
        }

        byte[] data = null;
        using (WWW www = new WWW(path))
        {
            while (true)
            {
                this.m_fProgress = www.progress;
                yield return new WaitForEndOfFrame();
                if (www.isDone)
                {
                    break;
                }
            }

            this.m_fProgress = 1.0f;
            // An error string that is null or empty counts as success.
            if (www.error != null && www.error != string.Empty)
            {
                this.m_bError = true;
            }
            data = www.bytes;
        }
        yield return Utils.UnloadUnusedAssets();

        // The save file is written only when WWW reported no error and returned at least one byte.
        if (m_bError == false)
        {
            if (data != null && data.Length > 0)
            {
                try
                {
                    using (Stream stream = new FileStream(pathDst, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        yield return Utils.UnloadUnusedAssets();
        m_bFinish = true;

		// Status is StorageError exactly when WWW reported an error.
		if (m_bError)
		{
			m_StatusCode = QmaRequestStatus.Code.StorageError;
		}
		else
		{
			m_StatusCode = QmaRequestStatus.Code.OK;
		}
		m_bFinish = true;
    }
}
