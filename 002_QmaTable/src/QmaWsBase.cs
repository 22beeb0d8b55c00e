/*
 * Abstract WebSocket client that carries encrypted JSON arrays. Connect builds the socket,
 * attaches the open, close, message and error handlers, applies any proxy from the NetEnvironment
 * singleton, installs the certificate callbacks for secure URLs, and then connects. Send
 * serializes a list to JSON and encrypts it before writing it. OnMessage does the reverse: it
 * decrypts and parses each incoming frame and hands the resulting list to the subclass's
 * OnJsonMessage. Two static members are shared by every instance: the last server certificate seen
 * and the request-id counter.
 */
using System;
using System.Collections;


using WebSocketSharp;
using System.Security.Cryptography.X509Certificates;


public abstract class QmaWsBase
{
    /// <summary>
    /// Static, so it is shared by every instance. ValidateServerCertificate fills it, and the next
    /// secure Connect adds it as a client certificate. A first secure connection therefore starts
    /// without one.
    /// </summary>
    private static X509Certificate _certificate = null;
    
    /// <summary>
    /// volatile because the socket's event handlers write these fields and the properties below
    /// read them, possibly from other threads.
    /// </summary>
    private volatile WebSocket m_Socket;
    private volatile CloseEventArgs m_CloseEvent;
    private volatile ErrorEventArgs m_Error;
    
    private NetEnvironmentKind m_NetEnv;

    // Crypt object.
    private Crypt m_CryptObject = new Crypt();
        

    public QmaWsBase(NetEnvironmentKind netEnv)
    {
        m_NetEnv = netEnv;
    }

    /// <summary>
    /// The certificate is stored in _certificate before validation runs, so it is kept even when
    /// CertificateValidation rejects it.
    /// </summary>
    public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        X509Certificate2 certificate2 = new X509Certificate2(certificate);
        _certificate = certificate;
        return CertificateValidation.RemoteCertificateValidationCallback(sender, certificate2, chain, sslPolicyErrors);
    }
    
    /// <summary>
    /// Answers the client-certificate request with the server's own certificate. It ignores
    /// localCertificates and acceptableIssuers.
    /// </summary>
    public X509Certificate LocalCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
    {
        return remoteCertificate;
    }

    static uint s_RequestCounter; 
    /// <summary>
    /// Returns 1 on the first call. After uint.MaxValue the counter wraps to 0, which is skipped,
    /// so the next id is 1 again and 0 is never returned.
    /// </summary>
    public static uint MakeRequestId()
    {
        ++s_RequestCounter;
        if (s_RequestCounter == 0)
        {
            s_RequestCounter = 1;
        }
        return s_RequestCounter;
    }

    public void Connect(string url)
    {
        // Each call replaces m_Socket. The handlers are attached before Connect so that no open or
        // message event fires before they are in place.
        m_Socket = new WebSocket(url);

        // Event Delegate.
        m_Socket.OnOpen += OnOpen;
        m_Socket.OnClose += OnClose;
        m_Socket.OnMessage += OnMessage;
        m_Socket.OnError += OnError;

        m_Socket.Log.Level = LogLevel.Debug;

        // proxy host.
        if (SingletonBehaviour<NetEnvironment>.Instance.ProxyHost.Length > 0)
        {
            string url2 = string.Empty;
            if (SingletonBehaviour<NetEnvironment>.Instance.ProxyHost.IndexOf("http") < 0)
            {
                // "http://" not found.
                url2 += "http://";
            }
            url2 += SingletonBehaviour<NetEnvironment>.Instance.ProxyHost;
            if (SingletonBehaviour<NetEnvironment>.Instance.ProxyPort > 0)
            {
                url2 += ":" + SingletonBehaviour<NetEnvironment>.Instance.ProxyPort.ToString();
            }
            m_Socket.SetProxy(url2, string.Empty, string.Empty);
        }

        
        // Applies to secure (wss) URLs only. The client-certificate collection may be null on a
        // fresh socket, so it is created before the stored certificate is added.
        if(m_Socket.IsSecure)
        {
        if(m_Socket.SslConfiguration.ClientCertificates == null)
        {
            m_Socket.SslConfiguration.ClientCertificates = new X509CertificateCollection();
        }
        
        if(_certificate != null)
        {
            m_Socket.SslConfiguration.ClientCertificates.Add(_certificate);
        }
        m_Socket.SslConfiguration.ClientCertificateSelectionCallback = LocalCertificateSelectionCallback;
        m_Socket.SslConfiguration.ServerCertificateValidationCallback = ValidateServerCertificate;
        }
        
        m_Socket.Connect();
    }
    
    /// <summary>
    /// Connect must have been called first, because m_Socket is read without a null check. When the
    /// socket is not open, the message is dropped without any error.
    /// </summary>
    public void Send(IList jsonStruct)
    {
        // Exception check.
        if (m_Socket.ReadyState != WebSocketState.Open)
        {
            return;
        }

        // Whatever Crypt.Encrypt returns goes on the wire, so the other end must reverse it, as
        // OnMessage does with Decrypt.
        string data = MiniJSON.Json.Serialize(jsonStruct);

        // Encrypt.
        m_Socket.Send(m_CryptObject.Encrypt(data));
    }

    /// <summary>
    /// Reports Closed before Connect and after Clear.
    /// </summary>
    public virtual WebSocketState state { get { return null == m_Socket ? WebSocketState.Closed : m_Socket.ReadyState; } }
    public ErrorEventArgs error { get { return m_Error; } }
    public CloseEventArgs closeEvent { get { return m_CloseEvent; } }

    /// <summary>
    /// Closing and nulling the socket makes state report Closed. A second call finds null and does
    /// nothing.
    /// </summary>
    public virtual void Clear()
    {
        if (null != m_Socket)
        {
            m_Socket.Close();
            m_Socket = null;
        }
    }

    //---------------------------------------
    // 通信イベントハンドラ
    protected virtual void OnOpen(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Subclasses that override this must call the base method, or closeEvent stays unset.
    /// </summary>
    protected virtual void OnClose(object sender, CloseEventArgs e)
    {
        m_CloseEvent = e;
    }
    
    /// <summary>
    /// メッセージチェック関数用のスレッド。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="message"></param>
    private void OnMessage(object sender, MessageEventArgs message)
    {
        // Any exception from decrypting, parsing or OnJsonMessage is swallowed, so a bad frame is
        // silently dropped. Valid JSON that is not an array reaches OnJsonMessage as null, because
        // of the "as IList" cast.
        try
        {
            // The raw frame bytes are passed by ref to Decrypt, which may replace them.
            byte[] data = message.RawData;
            // Decrypt.
            string decrypt = m_CryptObject.Decrypt(ref data);

            var jsonStruct = MiniJSON.Json.Deserialize(decrypt);

            OnJsonMessage(jsonStruct as IList);
        }
        catch (Exception)
        {
        }
    }

    protected virtual void OnError(object sender, ErrorEventArgs e)
    {
    }
    
    /// <summary>
    /// メッセージチェック関数。
    /// メインで動作するため、重い処理は分けること。
    /// </summary>
    /// <param name="message"></param>
    public abstract void OnJsonMessage(IList message);
}  
