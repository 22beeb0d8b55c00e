/*
 * Copies one file on a worker thread while the calling coroutine waits frame by frame for the
 * volatile finish flag, then joins the thread. The worker copies in 4 MiB blocks and updates
 * progress after each block. Any exception sets the error flag, and finish is set after the catch,
 * so the coroutine's wait ends on both success and failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;

public class AbFileCopy : AbJobBase
{
    string m_PathSrc;
    string m_PathDst;
    volatile bool m_bFinish = false;
    volatile bool m_bError = false;
    volatile float m_fProgress = 0f;

    override public bool isFinish { get { return m_bFinish; } }
    override public bool isError { get { return m_bError; } }
    override public float progress { get { return m_fProgress; } }

    /// <summary>
    /// The destination comes first in the parameters. Both paths are stored in fields before the
    /// thread starts so that the worker can read them.
    /// </summary>
    public IEnumerator CoExecuteCopy(string pathDst, string pathSrc)
    {
        this.m_PathSrc = pathSrc;
        this.m_PathDst = pathDst;
        Thread thread = new Thread(ThreadFunc);
        thread.Start();
        yield return new UnityEngine.WaitWhile(() =>
        {
            return (isFinish == false);
        });
        thread.Join();
    }

    void ThreadFunc()
    {
        try
        {
            byte[] buf = new byte[4 * 1024 * 1024];
            using (Stream stream_w = new FileStream(this.m_PathDst, FileMode.Create, FileAccess.Write))
            using (Stream stream_r = new FileStream(this.m_PathSrc, FileMode.Open, FileAccess.Read))
            {
                long fileSize = stream_r.Length;
                // Example: a 10 MiB file copies as 4, 4 and 2 MiB blocks, with progress 0.4, 0.8
                // and 1.0. A zero-length file skips the loop and leaves progress at 0.
                while (fileSize != 0)
                {
                    int readSize = (buf.Length < fileSize) ? buf.Length : (int)fileSize;
                    stream_r.Read(buf, 0, readSize);
                    stream_w.Write(buf, 0, readSize);
                    fileSize -= readSize;
                    m_fProgress = (float)((double)(stream_r.Length - fileSize) / (double)stream_r.Length);
                }
            }
        }
        catch (Exception)
        {
            m_bError = true;
        }

        m_bFinish = true;
    }
}
