/*
 * Runs a single HTTP request on HttpWebRequest's asynchronous Begin/End chain and lets a caller
 * poll its state instead of blocking. Request picks POST when a body was given and GET otherwise.
 * For POST, requestCallback writes the body and writeCallback asks for the response; GET goes
 * straight to responseCallback. readCallback then re-arms itself on a shared 1024-byte buffer
 * until a zero-byte read, collecting data in memoryStream and updating currentLength for Progress.
 * Each finishing path, success or failure, goes through done(), which sets isDone; each callback
 * checks isDone first and stops if it is already set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// HttpWebRequestor
/// HTTP通信を非同期で実行する。
/// </summary>
public class HttpWebRequestor
{
    /// <summary>
    /// コンテントタイプ.
    /// </summary>
    private const string ContentType = "application/json; charset=utf-8";

    #region プロパティ

    /// <summary>
    /// 終了判定
    /// </summary>
    public bool IsDone
    {
        // Set only inside done(). Once it is true, Request returns at once, so a finished instance
        // cannot be started again; a new instance is needed for each request.
        get { return this.isDone; }
    }

    /// <summary>
    /// エラー判定.
    /// </summary>
    public bool IsFailed
    {
        // Becomes true only when done receives a non-empty error or user message. The success path
        // calls done() with defaults, so this stays false after a normal download.
        get { return this.isFailed; }
    }

    /// <summary>
    /// エラーメッセージ.
    /// </summary>
    public string Error
    {
        get { return this.error; }
    }

    /// <summary>
    /// ユーザーに見せていいエラーメッセージ
    /// </summary>
    public string UserError
    {
        get { return this.userError; }
    }

    /// <summary>
    /// リクエストのコード.
    /// QmaRequestStatus.csを参照
    /// </summary>
    public QmaRequestStatus.Code StatusCode
    {
        // Holds OK before the request finishes as well as after a success, so it only means
        // something once IsDone is true.
        get { return this.statusCode; }
    }

    /// <summary>
    /// Stays null unless a WebException catch block passed its exception to done. Every call to
    /// done overwrites it, including with null.
    /// </summary>
    public WebException RequestWebException
    {   get { return requestWebException; }
    }

    /// <summary>
    /// 結果.テキスト
    /// </summary>
    public string Text
    {
        get { return this.text; }
    }

    /// <summary>
    /// ContentType.
    /// </summary>
    public string ResponceContentType
    {
        get { return this.responceContentType; }
    }

    /// <summary>
    /// 結果.バイナリ.
    /// </summary>
    public byte[] ResponceBytes
    {
        get { return this.responseBytes; }
    }

    /// <summary>
    /// 進捗率.
    /// </summary>
    public float Progress
    {
        get
        {
            // totalLength comes from the response's ContentLength, which is -1 when the server
            // sends no length, so progress then stays 0 until the end. For example, with 512 of
            // 2048 bytes read, the result is 0.25.
            float progress = 0.0f;

            // ダウンロードデータサイズ取得済み.
            if (1 <= this.totalLength)
            {
                // 進捗率算出.
                progress = (float)this.currentLength / (float)this.totalLength;
            }

            return progress;
        }
    }

    /// <summary>
    /// RequestContentType
    /// </summary>
    public string RequestContentType
    {
        get { return this.requestContentType; }
        // Must be set before Request, and it only affects POST. The GET branch always sends the
        // ContentType constant instead.
        set { this.requestContentType = value; }
    }
    #endregion

    /// <summary>
    /// Joins the operating system, device model, Unity version and graphics device name with
    /// slashes. The constructor caches the result in the static userAgent field.
    /// </summary>
    public static string UserAgent()
    {
        // Operating System設定
        string os = string.Format("{0}/{1}/{2}/{3}",
            UnityEngine.SystemInfo.operatingSystem,
            UnityEngine.SystemInfo.deviceModel,
            UnityEngine.Application.unityVersion,
            UnityEngine.SystemInfo.graphicsDeviceName);

        return os;
    }
    /// <summary>
    /// UserAgent
    /// </summary>
    private static string userAgent = string.Empty;

    /// <summary>
    /// プロキシホスト.
    /// </summary>
    private string proxyHost = string.Empty;

    /// <summary>
    /// プロキシポート.
    /// </summary>
    private int proxyPort = 0;

    /// <summary>
    /// リクエストURL.
    /// </summary>
    private string url = string.Empty;

    /// <summary>
    /// 送信データ.
    /// </summary>
    private byte[] form = null;

    /// <summary>
    /// HTTPリクエスト.
    /// </summary>
    private HttpWebRequest webRequest = null;

    #region レスポンス取得関連

    /// <summary>
    /// エラー内容.
    /// </summary>
    private string error = string.Empty;

    /// <summary>
    /// エラー内容.
    /// </summary>
    private string userError = string.Empty;

    /// <summary>
    /// リクエスト終了コード.
    /// 未終了時は無効.
    /// </summary>
    private QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.OK;

    /// <summary>
    /// trueなら終了.
    /// </summary>
    private bool isDone = false;

    /// <summary>
    /// trueならエラー.
    /// </summary>
    private bool isFailed = false;
    #region 結果取得.

    /// <summary>
    /// コンテンツ全体の長さ.
    /// </summary>
    private long totalLength = 0;

    /// <summary>
    /// 現在のダウンロード済みコンテンツの長さ.
    /// </summary>
    private long currentLength = 0;

    /// <summary>
    /// 一時バッファ.
    /// </summary>
    private byte[] bytes;

    /// <summary>
    /// 結果,バイナリ.
    /// </summary>
    private byte[] responseBytes = null;

    /// <summary>
    /// 結果,テキスト.
    /// </summary>
    private string text = string.Empty;

    /// <summary>
    /// サーバから帰ってきたデータのContentType.
    /// </summary>
    private string responceContentType = string.Empty;

    /// <summary>
    /// メモリストリーム.
    /// </summary>
    private MemoryStream memoryStream = null;

    /// <summary>
    /// リクエストのContentType
    /// defaultはContentType
    /// </summary>
    private string requestContentType = string.Empty;

    /// <summary>
    /// リクエスト失敗時のwebExceptionを返す
    /// WebExceptionには様々な情報が入っている。
    /// </summary>
    private WebException requestWebException;
    #endregion
    #endregion

    /// <summary>
    /// ログ出力するかどうか.
    /// </summary>
    private bool dispDebugLog = false;

    /// <summary>
    /// インスタンス化.
    /// </summary>
    /// <param name="_proxyHost">プロキシホスト名.</param>
    /// <param name="_proxyPort">プロキシポート.</param>
    /// <param name="_url">URL.</param>
    /// <param name="_form">送信データ.</param>
    public HttpWebRequestor(string _proxyHost, int _proxyPort, string _url, byte[] _form, bool _dispDebugLog = false)
    {
        try
        {
            this.proxyHost = _proxyHost;
            this.proxyPort = _proxyPort;
            this.url = _url;
            this.form = _form;
            // A single 1024-byte buffer is reused for every read. readCallback copies each chunk
            // into memoryStream before it issues the next BeginRead, so the reuse does not lose
            // data.
            this.bytes = new byte[1024];
            this.memoryStream = new MemoryStream();
            this.dispDebugLog = _dispDebugLog;
            // Requests default to the JSON content type until RequestContentType is assigned.
            this.requestContentType = ContentType;
            this.error = string.Empty;
            this.userError = string.Empty;
            this.statusCode = QmaRequestStatus.Code.OK;
            // The first instance computes the user agent string, and later instances reuse that
            // static value.
            if(userAgent == string.Empty)
            {
                userAgent = UserAgent();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// リクエスト.
    /// </summary>
    public void Request()
    {
        // Guards against restarting an instance whose request has already finished or failed.
        if (this.isDone)
        {
            return;
        }

        // URLがカラの場合はリクエスト不可.
        if (this.url.Length <= 0)
        {
            // No request is started here and done is not called, so IsDone stays false for an
            // empty URL.
            return;
        }

        try
        {
            // Assigning ServicePointManager.ServerCertificateValidationCallback is process-wide.
            // It changes certificate checks for every HttpWebRequest in the app, not only this
            // one.
            CertificateValidation.Init();
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidation.RemoteCertificateValidationCallback;

            // リクエストオブジェクトの生成.
            this.webRequest = (HttpWebRequest)HttpWebRequest.Create(this.url);

            // リクエストオブジェクトの生成に失敗.
            if (this.webRequest == null)
            {
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.UnConnectionError;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("HttpWebRequestor: WebRequest.Create(" + this.url + ") failed.", message, statusCode);
                return;
            }

            // UserAgent付与.
            this.webRequest.UserAgent = userAgent;

            // Cookieのクッキーコンテナを生成.
            this.webRequest.CookieContainer = new CookieContainer();

            // KeepAliveは明に指定しないとず-------- っと接続してしまう
            webRequest.KeepAlive = false;

            // Clearing Proxy makes the request connect directly instead of through a system or
            // default proxy; a proxy is used only when proxyHost is non-empty.
            this.webRequest.Proxy = null;

            // プロキシホストが設定されている場合は、プロキシ設定を行う.
            if (0 < this.proxyHost.Length)
            {
                // プロキシ用オブジェクトを生成.
                WebProxy proxy = new WebProxy(this.proxyHost, this.proxyPort);

                // リクエストのプロキシにプロキシオブジェクトを設定.
                this.webRequest.Proxy = proxy;
            }

            // リクエストメッセージボディのデータサイズを設定.
            this.webRequest.ContentLength = this.form == null ? 0 : this.form.Length;

            // Any non-null form, even a zero-length array, makes the request a POST with a request
            // body stage.
            if (this.form != null)
            {
                // 送信用データ有り.

                // メソッドをPOSTに変更
                this.webRequest.Method = "POST";

                // ContentType変更.
                this.webRequest.ContentType = this.requestContentType;

                // コンテントの長さを設定.
                this.webRequest.ContentLength = this.form.Length;

                // リクエスト本文の書き込みストリームを取得するリクエストをリクエストストリームに送信.
                IAsyncResult asyncResult = this.webRequest.BeginGetRequestStream(new AsyncCallback(this.requestCallback), this.webRequest);
                // Both Begin calls pass webRequest as the async state, which the callbacks read
                // back from ar.AsyncState.
                if (asyncResult == null)
                {
                    // リクエストに失敗.
                    QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ConnectionBeginError;
                    string message = QmaRequestStatus.GetStatusMessage(statusCode);
                    this.done("request: WebRequest.BeginGetRequest() failed.", message, statusCode);
                    return;
                }
            }
            else
            {
                // 送信用データ無し.

                // メソッドをGETに変更.
                this.webRequest.Method = "GET";

                // ContentType変更.
                this.webRequest.ContentType = ContentType;

                // ChankedResponseが苦手なAPIサーバ対応.
                this.webRequest.SendChunked = false;

                // リクエスト.
                IAsyncResult asyncResult = this.webRequest.BeginGetResponse(new AsyncCallback(this.responseCallback), this.webRequest);
                // In the GET path, requestCallback and writeCallback are skipped; the response is
                // requested directly.
                if (asyncResult == null)
                {
                    // リクエストに失敗.
                    QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ConnectionBeginError;
                    string message = QmaRequestStatus.GetStatusMessage(statusCode);
                    this.done("request: WebRequest.BeginGetRequest() failed.", message, statusCode);
                    return;
                }
            }
        }
        catch (WebException error)
        {
            // The final code comes from QmaRequestStatus.GetStatusCode, given
            // ConnectionBeginErrorWebException and the exception. The exception itself is kept for
            // RequestWebException.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.ConnectionBeginErrorWebException, error);
            string message = QmaRequestStatus.GetStatusMessage(statusCode, error);
            this.done("HttpWebRequestor: Request: " + error.ToString(), message, statusCode, error);
        }
        catch (Exception error)
        {
            // Other exceptions get a fixed code and no WebException, so RequestWebException stays
            // null on this path.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ConnectionBeginErrorException;
            string message = QmaRequestStatus.GetStatusMessage(statusCode);
            this.done("HttpWebRequestor: Request: " + error.ToString(), message, statusCode);
        }
    }

    /// <summary>
    /// 処理終了.
    /// </summary>
    /// <param name="error">エラーメッセージ.</param>
    private void done(string _error = "", string _userError = "", QmaRequestStatus.Code _statusCode = QmaRequestStatus.Code.OK, WebException _webException = null)
    {
        // Error texts are copied only when non-empty, and either one marks the request failed. For
        // example, done("x", "", code) sets isFailed while UserError keeps its earlier value. A
        // plain done() leaves both texts untouched and records OK.
        if (0 < _error.Length)
        {
            this.error = _error;
            this.isFailed = true;
        }
        if (0 < _userError.Length)
        {
            this.userError = _userError;
            this.isFailed = true;
        }

        this.statusCode = _statusCode;
        this.requestWebException = _webException;
        // isDone is set last, after the status and exception fields, because pollers and every
        // callback decide from this flag alone.
        this.isDone = true;
    }

    /// <summary>
    /// リクエスト準備完了のコールバック.
    /// </summary>
    /// <param name="ar">リクエストの非同期状態を含んだオブジェクト.</param>
    private void requestCallback(IAsyncResult ar)
    {
        Stream stream = null;

        // Reached only on the POST path, once the request stream is available.
        try
        {
            if (this.isDone)
            {
                return;
            }

            // リクエストオブジェクトを取得.
            HttpWebRequest httpWebRequest = (HttpWebRequest)ar.AsyncState;
            if (httpWebRequest == null)
            {
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ConnectFailure;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("requestCallback: IAsyncResult.AsyncState empty.", message, statusCode);
                return;
            }

            // 送信用データの書き込みストリームを取得.
            stream = httpWebRequest.EndGetRequestStream(ar);

            // 送信データのストリーム書き込み.
            stream.BeginWrite(this.form, 0, this.form.Length, new AsyncCallback(this.writeCallback), stream);
        }
        catch (WebException error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            QmaRequestStatus.Code statusCode = QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.ConnectFailureWebException, error);
            string message = QmaRequestStatus.GetStatusMessage(statusCode, error);
            this.done("RequestCallback: exception. " + error.ToString(), message, statusCode, error);
        }
        catch (Exception error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ConnectFailureException;
            string message = QmaRequestStatus.GetStatusMessage(statusCode);
            this.done("RequestCallback: exception. " + error.ToString(), message, statusCode);
        }
    }

    /// <summary>
    /// 送信完了.
    /// </summary>
    /// <param name="ar">送信の非同期状態を含んだオブジェクト.</param>
    private void writeCallback(IAsyncResult ar)
    {
        Stream stream = (Stream)ar.AsyncState;
        // EndWrite, then Close, then BeginGetResponse must stay in this order: HttpWebRequest
        // sends the complete body only once the request stream is closed, before the response is
        // read.
        try
        {
            if (this.isDone)
            {
                return;
            }

            // POSTデータを書き込む.
            stream.EndWrite(ar);

            // ストリームのクローズ.
            stream.Close();

            // レスポンスデータのストリームを取得するリクエストを端末に送信.
            IAsyncResult asyncResult = this.webRequest.BeginGetResponse(new AsyncCallback(this.responseCallback), this.webRequest);
            // A null result is treated as a send failure instead of waiting for a callback that
            // will not come.
            if (asyncResult == null)
            {
                // リクエストに失敗.
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.SendFailure;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("request: HttpWebRequest.writeCallback() failed.", message, statusCode);
                return;
            }
        }
        catch (System.Net.WebException error)
        {
            if (stream != null)
            {
                stream.Close();
            }
            // This code is built from SendFailureWebException and the exception, like the other
            // WebException handlers.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.SendFailureWebException, error);
            string message = QmaRequestStatus.GetStatusMessage(statusCode, error);
            // デバッグ用ログ出力.
            this.done("WriteCb : http Web error! msg[" + error.Message + "] type[" + error.GetType() + "] source [" + error.Source + "]", message, statusCode, error);
        }
        catch (Exception error)
        {
            QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.SendFailureException;
            string message = QmaRequestStatus.GetStatusMessage(statusCode);
            // デバッグ用ログ出力.
            this.done("WriteCb : http error! msg[" + error.Message + "] type[" + error.GetType() + "] source [" + error.Source + "]", message, statusCode);
            // In this handler the stream is closed after done has already marked the request
            // finished.
            if (stream != null)
            {
                stream.Close();
            }
        }
    }

    /// <summary>
    /// サーバからのレスポンス準備完了.
    /// </summary>
    /// <param name="ar">リクエストの非同期オブジェクト.</param>
    private void responseCallback(IAsyncResult ar)
    {
        Stream stream = null;
        // EndGetResponse below ends the wait for response headers. Reading the body is left to
        // readCallback.
        try
        {
            if (this.isDone)
            {
                return;
            }

            // 実体を取得.
            HttpWebRequest httpWebRequest = (HttpWebRequest)ar.AsyncState;
            if (httpWebRequest == null)
            {
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseBegineError;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("ResponseCallback: IAsyncResult.AsyncState empty.", message, statusCode);
                return;
            }

            // 応答要求を終了して抽象型WebResponseオブジェクトを返す.
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(ar);
            if (httpWebResponse == null)
            {
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseBegineError;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("ResponseCallback: HttpWebRequest.EndGetResponse empty.", message, statusCode);
                return;
            }

            // The ContentType is recorded but not used for decoding; Text is always decoded as
            // UTF-8.
            this.responceContentType = httpWebResponse.ContentType;

            // This value can be -1 when the response carries no length, which Progress treats as
            // unknown.
            this.totalLength = httpWebResponse.ContentLength;

            // 送信先から受信するStreamを取得.
            stream = httpWebResponse.GetResponseStream();
            // With no body stream to read, the response is closed here because readCallback will
            // never run to finish it.
            if (stream == null)
            {
                // レスポンス終了.
                httpWebResponse.Close();
                httpWebResponse = null;

                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseBegineError;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("ResponseCallback: HttpWebResponse.GetResponseStream empty.", message, statusCode);
                return;
            }

            // 送信先から受信する読み取りを開始.
            stream.BeginRead(this.bytes, 0, this.bytes.Length, new AsyncCallback(readCallback), stream);
        }
        catch (WebException error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            // HTTP error statuses such as 404 or 500 arrive here, because EndGetResponse throws a
            // WebException for non-success responses.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.ResponseBegineErrorWebException, error);
            string message = QmaRequestStatus.GetStatusMessage(statusCode, error);
            this.done("ResponseCallback: exception. " + error.ToString(), message, statusCode, error);
        }
        catch (Exception error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            // Non-network exceptions, such as a failed cast of the response, get a fixed code.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseBegineErrorException;
            string message = QmaRequestStatus.GetStatusMessage(statusCode);
            this.done("ResponseCallback: exception. " + error.ToString(), message, statusCode);
        }
    }

    /// <summary>
    /// 読み込み完了.
    /// </summary>
    /// <param name="ar">読み込みの非同期状態を含んだオブジェクト.</param>
    private void readCallback(IAsyncResult ar)
    {
        Stream stream = null;

        // Each call handles one chunk. A positive count is appended and another read is started;
        // zero means end of stream. For example, a 2500-byte body might arrive as 1024, 1024 and
        // 452, then 0, leaving currentLength at 2500.
        try
        {
            if (this.isDone)
            {
                return;
            }

            stream = (Stream)ar.AsyncState;
            // The async state is the response stream passed to BeginRead by responseCallback or by
            // the previous readCallback.
            if (stream == null)
            {
                QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseStreamFailed;
                string message = QmaRequestStatus.GetStatusMessage(statusCode);
                this.done("ReadCallback: IAsyncResult.AsyncState empty.", message, statusCode);
                return;
            }

            // ストリームで受信したデータを読み込みバイト数分取得.
            int readByte = stream.EndRead(ar);

            // まだ読み込み結果が残っていれば続きを読み込みを指示.
            if (0 < readByte)
            {
                // 結果のデータをメモリストリームに書き出す.
                this.memoryStream.Write(this.bytes, 0, readByte);

                // 現在のダウンロード済みデータサイズを更新.
                this.currentLength += readByte;

                // ストリーム読み込み.
                stream.BeginRead(this.bytes, 0, this.bytes.Length, new AsyncCallback(this.readCallback), stream);
            }
            else
            {
                // メモリストリームからバイトデータを取得.
                this.responseBytes = this.memoryStream.ToArray();

                // バイナリをテキストに変換.
                this.text = System.Text.Encoding.UTF8.GetString(this.responseBytes);

                // ダウンロード完了.
                this.done();

                // ストリームクローズ.
                stream.Close();
                // done() runs before the streams are closed, so a poller can see IsDone and read
                // Text while cleanup is still going on.
                stream = null;

                // メモリストリームクローズ.
                this.memoryStream.Close();
                // memoryStream is dropped after ToArray has copied its contents into
                // responseBytes, which remains the caller's result.
                this.memoryStream = null;
            }
        }
        catch (WebException error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            // Failures while reading the body map from ResponseFailedWebException, and any data
            // read so far is not published.
            QmaRequestStatus.Code statusCode = QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.ResponseFailedWebException, error);
            string message = QmaRequestStatus.GetStatusMessage(statusCode, error);
            this.done("ReadCallback: exception. " + error.ToString(), message, statusCode, error);
        }
        catch (Exception error)
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }

            QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.ResponseFailedException;
            string message = QmaRequestStatus.GetStatusMessage(statusCode);
            this.done("ReadCallback: exception. " + error.ToString(), message, statusCode);
        }
    }

    #region 証明書認証

    private static RemoteCertificateValidationCallback csy = null;

    #endregion

    private static bool RemoteCertificateValidationCallback(object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // Only SslPolicyErrors.None is accepted. Because the enum is a flag set, a combination
        // such as NameMismatch with ChainErrors matches no single case and falls to default, which
        // also rejects.
        bool validation = false;
        switch (sslPolicyErrors)
        {
            case SslPolicyErrors.None:				// 問題はない.
                validation = true;
                break;

            case SslPolicyErrors.RemoteCertificateNotAvailable:		// 証明書がない.
                validation = false;
                break;

            case SslPolicyErrors.RemoteCertificateNameMismatch:		// ホスト名が違う.
                validation = false;
                break;

            case SslPolicyErrors.RemoteCertificateChainErrors:		// 証明書がパスに問題がある.
                validation = false;
                break;

            // Any value other than None, single flag or combined, leaves validation false.
            default:
                validation = false;
                break;
        }
        return validation;
    }
}
