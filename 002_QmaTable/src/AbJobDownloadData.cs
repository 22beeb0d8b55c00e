/*
 * Runs one bundle download to completion. It picks a source class by mode and retries a failed
 * fetch once after five seconds; a StreamingAssets failure is not retried. It then verifies the
 * saved bundle on a worker thread with AbJobVerify. Progress weights the download and the
 * verification at one half each and never goes down. m_bFinish is set only after the status
 * fields, so schedulers that see it finished read final values.
 */
using System.Collections;
using System.Threading;
using System.Net;
using UnityEngine;

class AbJobDownloadData : AbIEnumeratorJobBase
{
    AbSetup.Mode mode;
    AbConfig.ABInfo info;
    bool m_bFinish = false;
    bool m_bError = false;
    QmaRequestStatus.Code m_StatusCode;
    WebException m_Exception;
    AbDownloadDataBase dl;
    AbJobVerify m_VerifyJob;
    /// <summary>
    /// Highest progress reported so far. A retry creates a new source object whose progress starts
    /// again at zero, and this keeps the reported value from dropping.
    /// </summary>
    float m_MaxProgress;

    public AbJobDownloadData(AbSetup.Mode _mode, AbConfig.ABInfo _info)
    {
        this.mode = _mode;
        this.info = _info;
		m_MaxProgress = 0f;
    }

    public AbConfig.ABInfo abinfo { get { return this.info; } }

    override public bool isFinish { get { return this.m_bFinish; } }
    override public bool isError { get { return this.m_bError; } }
    override public float progress
    { 
        get
        {
            float progress = 0f;
            // Example: a finished download (1.0) with verification at 0.4 gives 0.5 + 0.2 = 0.7.
            if (this.dl != null) progress += this.dl.progress * 0.5f;
            if (this.m_VerifyJob != null) progress += this.m_VerifyJob.progress * 0.5f;
			if (m_MaxProgress < progress)
			{
				m_MaxProgress = progress;
			}
            return m_MaxProgress;
        }
    }
    public QmaRequestStatus.Code statusCode { get { return this.m_StatusCode; } }
    public WebException exception { get { return this.m_Exception; } }

    public override IEnumerator CoExecute()
    {
        bool bSuccess = false;
        int retry_cnt = 0;

        while (true)
        {
            // A fresh source object is created for each attempt because each one keeps its own
            // finish and error flags.
            if (this.mode == AbSetup.Mode.CDN)
            {
                dl = new AbDownLoadDataFromCDN();
            }
            else if (this.mode == AbSetup.Mode.StreamingAssets)
            {
                dl = new AbDownLoadDataFromStreamingAssets();
            }
            else
            {
                dl = new AbDownLoadDataFromExternal();      
            }

            yield return this.dl.CoDownload(info);
            if (this.dl.isError)
            {
                if (this.mode == AbSetup.Mode.StreamingAssets)
                {
                    break;
                }

                ++retry_cnt;
                // retry_cnt reaches 2 on the second failure, so there are at most two attempts.
                // The last source's status and exception are kept.
                if (retry_cnt >= 2)
                {
                    m_StatusCode = dl.statusCode;
                    m_Exception = dl.exception;
                    m_bError = true;
                    m_bFinish = true;
                    yield break;
                }
                //待機処理がないと走りきって失敗してしまう
                yield return new WaitForSeconds(5.0f);
            }
            else
            {
                bSuccess = true;
            }

            if (bSuccess)
            {
                break;
            }
        }

        //AssetBundleの検証
        {
            VerifyJobParam jobParam = new VerifyJobParamAssetSavePath(true);
            m_VerifyJob = new AbJobVerify(info, jobParam);
            Thread thread = new Thread(() => { m_VerifyJob.Execute(); });
            thread.Start();

            // スレッドが終了するまで待つ
            while (true)
            {
                // The coroutine polls IsAlive once per frame instead of blocking the main thread,
                // so the Join below returns without waiting.
                yield return new WaitForEndOfFrame();
                if (thread.IsAlive == false)
                {
                    break;
                }
            }
            thread.Join();

            // A failed verification is reported as StorageError with no exception, whichever
            // source was used.
            if (m_VerifyJob.isError)
            {
                m_StatusCode = QmaRequestStatus.Code.StorageError;
                m_Exception = null;
                m_bError = true;
                m_bFinish = true;
                yield break;
            }
        }

        m_bFinish = true;
    }
}
