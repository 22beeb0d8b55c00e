/*
 * Drives the WAMP session on one socket. Hello sends the opening message and waits for WELCOME,
 * and Goodby sends a closing message and waits for the session to end. Callback, registered for
 * WELCOME, GOODBYE and ABORT, sets the flags those waits poll each frame. The connection reads
 * isSessionEnd, isAbort and reason after Hello to decide whether to dispose itself.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// WAMP接続のセッション開始ハンドシェイク
/// </summary>
public class QmaWsSessionControl : System.IDisposable
{
    //==============================
    // 変数
    //==============================
    //--------------------
    // WAMP1送受信クラスへの参照
    private QmaWsGame m_Ws;
    // セッションID
    private ulong m_SessionId;
    // WelcomeReceive flag
    private volatile bool m_bRecvWelcome;
    // Goodby送信中
    private bool m_bSendGoodBye;
    // セッションステータス
    private volatile bool m_bSessionEnd;
    private volatile bool m_bAbort;
    private volatile string m_Reason = string.Empty;

    //==============================
    // 初期化＆解放
    //==============================
    public QmaWsSessionControl(QmaWsGame ws)
    {
        // A null socket leaves the instance unregistered, and Hello and Goodby then return at once
        // because isAliveSocket is false.
        m_Ws = ws;
        if (m_Ws != null)
        {
            // WAMPメッセージ受信コールバックを追加
            m_Ws.AddRecvCallback(QmaWampDef.MSG_WELCOME, this.Callback);
            m_Ws.AddRecvCallback(QmaWampDef.MSG_GOODBYE, this.Callback);
            m_Ws.AddRecvCallback(QmaWampDef.MSG_ABORT, this.Callback);
        }
    }

    public void Dispose()
    {
        if (m_Ws != null)
        {
            // WAMPメッセージ受信コールバックを削除
            m_Ws.RemoveRecvCallback(QmaWampDef.MSG_WELCOME, this.Callback);
            m_Ws.RemoveRecvCallback(QmaWampDef.MSG_GOODBYE, this.Callback);
            m_Ws.RemoveRecvCallback(QmaWampDef.MSG_ABORT, this.Callback);
            m_Ws = null;
        }
    }

    //==============================
    // プロパティ
    //==============================
    /// <summary>
    /// セッションID
    /// </summary>
    public ulong sessionId
    {
        get
        {
            return m_SessionId;
        }
    }

    /// <summary>
    /// セッションが終了状態か
    /// </summary>
    public bool isSessionEnd
    {
        get
        {
            return m_bSessionEnd;
        }
    }

    /// <summary>
    /// Abort受信状態（サーバからAbortが通知された）か
    /// </summary>
    public bool isAbort
    {
        get
        {
            return m_bAbort;
        }
    }

    /// <summary>
    /// Goodby/Abort受信した場合の理由
    /// </summary>
    public string reason
    {
        get
        {
            return m_Reason;
        }
    }

    private bool isAliveSocket
    {
        get
        {
            if (m_Ws == null)
            {
                return false;
            }
            if (m_Ws.isOpen == false)
            {
                return false;
            }
            return true;
        }
    }

    //==============================
    // WAMPセッション開始処理
    //==============================
    /// <summary>
    /// サーバにHelloを送信しWelcomeを待機する
    /// </summary>
    /// <returns></returns>
    public IEnumerator Hello()
    {
        bool bPing = true;

        // websocket生死確認
        if (this.isAliveSocket == false)
        {
            yield break;
        }

        // サーバにHello送信
        m_Ws.CommandEnqueue(new QmaWscHello(bPing));

        // Welcome受信待機
        yield return new WaitWhile(() =>
        {
            // websocket生死確認
            if (this.isAliveSocket == false)
            {
                // The wait ends on a dead socket, an ended session or a received WELCOME; Connect
                // disposes only when isSessionEnd is true, so a socket that died here does not
                // take that path.
                return false;
            }

            // サーバからAbortを受信したか
            if (m_bSessionEnd)
            {
                return false;
            }

            // Welcome受信しループ終了
            if (m_bRecvWelcome)
            {
                return false;
            }

            // Welcomeまだ
            return true;
        });
    }

    /// <summary>
    /// サーバにGoodbyを送信(上がり)
    /// </summary>
    /// <returns></returns>
    public IEnumerator Goodby(string reason)
    {
        // 送信中なら終了
        if (m_bSendGoodBye)
        {
            // m_bSendGoodBye is never cleared, so only the first Goodby on an instance sends
            // anything and later calls return at once.
            yield break;
        }

        // websocket生死確認
        if (this.isAliveSocket == false)
        {
            yield break;
        }

        // サーバにGoodbye送信
        m_bSendGoodBye = true;
        // Because the flag above is already set, a GOODBYE reply ends the session in Callback
        // instead of causing another GOODBYE to be sent.
        QmaWscGoodBye cmd = new QmaWscGoodBye(reason, null);
        m_Ws.CommandEnqueue(cmd);

        // Goodbye完了待機
        yield return new WaitWhile(() =>
        {
            // websocket生死確認
            if (this.isAliveSocket == false)
            {
                // Ends when the socket closes or when Callback marks the session ended on a
                // GOODBYE or ABORT.
                return false;
            }

            // セッションステータスが終了したか
            if (m_bSessionEnd)
            {
                return false;
            }
            return true;
        });
    }

    //==============================
    // WAMPメッセージハンドラ
    //==============================
    /// <summary>
    /// メッセージ受信コールバック
    /// </summary>
    private void Callback(int command, System.Collections.IList message)
    {
        if (command == QmaWampDef.MSG_WELCOME)
        {
            // WELCOME carries the session id at index 1 and a details map at index 2; the id is
            // kept only when the details' ssid equals the session held by QmaRequest, otherwise it
            // is set to 0, and the welcome flag is raised in both cases.
            System.Collections.Generic.Dictionary<string, object> param = message[2] as System.Collections.Generic.Dictionary<string, object>;
            if (param["ssid"].ToString() == SingletonBehaviour<QmaRequest>.Instance.GetSession())
            {
                m_SessionId = ulong.Parse(message[1].ToString());  // SessionIdを記憶
            }
            else
            {
                m_SessionId = 0;
            }
            m_bRecvWelcome = true;
        }
        else if (command == QmaWampDef.MSG_GOODBYE)
        {
            // The reason is taken from index 2 when present; otherwise the previous reason stays.
            if (message.Count >= 3)
            {
                m_Reason = message[2].ToString();
            }

            // ローカルからGoodby送信済み状態なら受信成功でおわる
            if (m_bSendGoodBye)
            {
                m_bSessionEnd = true;
            }
            // ローカル未送信ならサーバにGoodby送信してからセッション終了
            else
            {
                // For a GOODBYE the server started, a reply GOODBYE is queued, and the session is
                // marked ended and aborted only when that command invokes the delegate given to
                // it, so isAbort is true for server-started goodbyes as well.
                QmaWscGoodBye cmd = new QmaWscGoodBye("goodbye!", () =>
                {
                    m_bAbort = true;
                    m_bSessionEnd = true; // セッション終了
                });
                m_Ws.CommandEnqueue(cmd);
            }
        }
        else if (command == QmaWampDef.MSG_ABORT)
        {
            if (message.Count >= 3)
            {
                m_Reason = message[2].ToString();
            }
            // ABORT ends the session at once; during Hello this makes Connect copy the reason into
            // its error and dispose itself.
            m_bAbort = true;
            m_bSessionEnd = true; // セッション終了
        }
    }
}
