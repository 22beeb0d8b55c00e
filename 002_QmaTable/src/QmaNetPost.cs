/*
 * Performs one blocking HTTP POST for QmaNet subclasses and reports the outcome through the base
 * class's finish and error methods. ExecutePost optionally gzips the body, adds a SHA-256 hash
 * header and lets PreRequest adjust the request. It then sends the request and hands the response
 * to ResponseCallback. m_CodeCurrent records the current phase, so a failure carries the code of
 * the step that failed.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

// Net通信:POST
public abstract class QmaNetPost : QmaNet
{
    private bool m_bCompress = true;
    private HttpWebResponse m_Response = null;
    private byte[] m_PostData = null;
    /// <summary>
    /// Phase code used for errors: ConnectionBeginError until the request stream is opened,
    /// ResponseStreamFailed from then on.
    /// </summary>
    private QmaRequestStatus.Code m_CodeCurrent = QmaRequestStatus.Code.OK;

    // コンストラクタ
    protected QmaNetPost()
    {
    }

    // リクエスト圧縮
    protected bool compress {
        get { return m_bCompress; }
        set { m_bCompress = value; }
    }

    // リクエスト
    protected void ExecutePost(string uri, IWebProxy proxy, byte[] data)
    {
        try {
            m_CodeCurrent = QmaRequestStatus.Code.ConnectionBeginError;

            // HttpWebRequestの作成.
            m_Uri = uri;
            m_Request = (HttpWebRequest)WebRequest.Create(uri);

            // POST送信設定
            m_Request.Method = "POST";
            // プロキシ
            m_Request.Proxy = proxy;

            // データを生成して圧縮
            if(compress) {
                // If gzip encoding returns null, the raw bytes are sent and the compress header is
                // left off, so the header appears only when the body is actually compressed.
                m_PostData = Utils.EncodeGZip(data);
                if(m_PostData == null) {
                    m_PostData = data;
                } else {
                    m_Request.Headers.Add("x-qma-compress", "gzip");
                }
            } else {
                m_PostData = data;
            }
            {
                // The hash covers m_PostData after compression, so it matches the exact bytes
                // written to the stream.
                var sha = SHA256.Create();
                sha.ComputeHash(m_PostData);
                m_Request.Headers.Add("x-qma-hash", hash_string(sha.Hash));
            };

            // リクエストの前処理を呼ぶ.
            PreRequest(m_Request);

            // リクエストのデバッグ
            QmaNet.DumpHeaders(m_Request.Headers);

            // 証明書
            CertificateValidation.Init();
            // ServicePointManager's callback is process-wide, so this setting applies to every
            // request made after it, not only this one.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = CertificateValidation.RemoteCertificateValidationCallback;

            // タイムスタンプ
            m_TimestampBegin = DateTime.UtcNow;

            // タイムアウトタイマーのセット
            // タイムアウトを30秒に設定（任意）
            m_Request.Timeout = 30000;

            // 送信ストリーム.
            m_CodeCurrent = QmaRequestStatus.Code.ResponseStreamFailed;
            using (Stream sendStream = m_Request.GetRequestStream())
            {
                // リクエスト送信
                sendStream.Write(m_PostData,0, m_PostData.Length);
                sendStream.Close();
            }

            // レスポンス
            m_Response = (HttpWebResponse)m_Request.GetResponse();

            // レスポンス受け取り
            ResponseCallback(m_Response);

            // 完了のチェック、エラーが起きている場合もあり
            if(!IsFinish()) {
                // ResponseCallback may already have finished the request, for example with an
                // error; OK is set only when it has not.
                m_CodeCurrent = QmaRequestStatus.Code.OK;
                SetFinish(m_CodeCurrent);
            }
        } catch (WebException w) {
            m_Response = w.Response as HttpWebResponse;
            if (w.Status == WebExceptionStatus.ProtocolError)
            {
                // A 304 reply finishes as NotModified rather than as an error; other HTTP error
                // statuses are reported with the phase code.
                if (m_Response.StatusCode == HttpStatusCode.NotModified)
                {
                    SetFinish(QmaRequestStatus.Code.NotModified);
                }
                else
                {
                    SetError(m_CodeCurrent, w);
                }
            }
            else
            {
                SetError(m_CodeCurrent, w);
            }
            if (m_Response != null)
            {
                m_Response.Close();
            }
        } catch (Exception) {
            // An error already recorded, for example by ResponseCallback, is kept rather than
            // overwritten.
            if (!IsError()) {
                SetError(m_CodeCurrent, null);
            }
            OnFinish();
        }
    }
    // レスポンス
    protected abstract void ResponseCallback(HttpWebResponse response);
}
