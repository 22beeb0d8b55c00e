/*
 * Wraps the game socket and its WAMP session handshake behind one object that the call,
 * subscription and event classes share. Connect opens the socket, waits out the Connecting state
 * and then runs the Hello exchange. If the server ends or aborts the session, the instance
 * disposes itself and error reports the reason. After Dispose the pass-through methods do nothing,
 * so holders of the connection see no further traffic.
 */
using UnityEngine;
using System.Collections;
using WebSocketSharp;

/// <summary>
/// WebSocket+WAMPへ接続
/// </summary>
public class QmaWsConnection : System.IDisposable
{
    //==============================
    // 変数
    //==============================
    //--------------------
    private QmaWsGame m_Ws;

    //--------------------
    // セッション管理クラス
    private QmaWsSessionControl m_SessionControl;

    //--------------------
    // socket自身からエラーを通知された場合
    private string m_Error = string.Empty;

    //==============================
    // 初期化
    //==============================
    public QmaWsConnection()
    {
        // The environment comes from a NetEnvironment object found in the scene, and the session
        // control is built on the same socket so it can register for WELCOME, GOODBYE and ABORT.
        NetEnvironment env = GameObject.FindObjectOfType<NetEnvironment>();
        m_Ws = new QmaWsGame(env.Environment);
        m_SessionControl = new QmaWsSessionControl(m_Ws);
    }

    //==============================
    // プロパティ
    //==============================
    //--------------------------------------------
    private QmaWsGame socket
    {
        get
        {
            return m_Ws;
        }
    }


    //--------------------------------------------
    public bool isOpen
    {
        get
        {
            if (m_Ws == null)
            {
                return false;
            }
            return m_Ws.isOpen;
        }
    }

    //--------------------------------------------
    public WebSocketState socketState
    {
        get
        {
            if (this.socket != null)
            {
                return this.socket.state;
            }
            return WebSocketState.Closed;
        }
    }

    //--------------------------------------------
    public string error
    {
        get
        {
            // Sources are checked in order: an abort reason recorded by Connect, then a socket
            // error message, then an unclean close with its reason and code, and finally a generic
            // connection message from the string table.
            if (m_Error != string.Empty)
            {
                return m_Error;
            }

            if (this.socket != null)
            {
                //--------------------
                if (this.socket.error != null)
                {
                    return this.socket.error.Message;
                }
                //--------------------
                else if ((this.socket.closeEvent != null) && (this.socket.closeEvent.WasClean == false))
                {
                    return Master.StringAccessor.Get("DIALOG_CONNECTION_MESSAGE_ERROR") + "\n" + this.socket.closeEvent.Reason + "(" + this.socket.closeEvent.Code + ")";
                }
            }

            return Master.StringAccessor.Get("DIALOG_CONNECTION_MESSAGE_ERROR");
        }
    }

    //==============================
    // Disposeインターフェース
    //==============================
    public void Dispose()
    {
        // The session control is disposed first, so its callbacks are removed from the socket
        // before the socket is cleared and dropped.
        if (m_SessionControl != null)
        {
            m_SessionControl.Dispose();
            m_SessionControl = null;
        }

        if (m_Ws != null)
        {
            m_Ws.Clear();
            m_Ws = null;
        }
    }

    //==============================
    // 接続
    //==============================
    //--------------------------------
    // 接続&ルーター切り離し
    //--------------------------------
    /// <summary>
    /// WAMP1への接続＋セッション確立
    /// ※エラー時はDispose済みになる
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public IEnumerator Connect(string url)
    {
        // Once disposed, Connect returns at once, because the socket is created only in the
        // constructor.
        if (m_Ws == null)
        {
            yield break;
        }
        m_Ws.Connect(url);

        // The wait ends as soon as the state leaves Connecting, whether it became Open or failed,
        // or when the instance is disposed in the meantime.
        yield return new WaitWhile(() =>
        {
            if (m_Ws == null)
            {
                return false;
            }

            if (m_Ws.state == WebSocketState.Connecting)
            {
                return true;
            }

            return false;
        });

        // 接続処理完了後のwebsocket生存確認
        if (m_Ws == null)
        {
            yield break;
        }
        // A socket that did not reach Open ends the coroutine here, without the handshake and
        // without disposing the instance.
        if (m_Ws == null || m_Ws.state != WebSocketState.Open)
        {
            yield break;
        }

        //--------------------
        // websocket上のセッション確立開始
        if (m_SessionControl != null)
        {
            yield return m_SessionControl.Hello();
        }

        // セッション確立失敗時
        if (m_SessionControl != null && m_SessionControl.isSessionEnd)
        {
            // サーバがabortした場合
            if (m_SessionControl.isAbort)
            {
                // Only an abort records its reason; a session ended by GOODBYE is disposed without
                // setting m_Error, so error then returns the generic message because the socket is
                // gone.
                m_Error = m_SessionControl.reason;
            }
            this.Dispose();
        }
    }


    /// <summary>
    /// WAMP1からの切断
    /// </summary>
    /// <returns></returns>
    public IEnumerator Disconnect()
    {
        // GOODBYE is sent and awaited first while the socket is still there, then the instance is
        // disposed whatever the outcome.
        if (m_SessionControl != null)
        {
            // GoodBye送信
            yield return m_SessionControl.Goodby("normally end");
        }
        this.Dispose();
    }



    //==============================
    // メッセージ送受信
    //==============================
    //--------------------------------
    // WAMP1送信
    //--------------------------------
    public void CommandEnqueue(QmaWsCommand com)
    {
        // Commands given after Dispose are dropped silently.
        if (this.socket == null)
        {
            return;
        }
        this.socket.CommandEnqueue(com);
    }

    public void AddRecvCallback(int command, QmaWsGame.COMMANDRECEIVECALLBACK cb)
    {
        if (this.socket == null)
        {
            return;
        }
        this.socket.AddRecvCallback(command, cb);
    }

    public void RemoveRecvCallback(int command, QmaWsGame.COMMANDRECEIVECALLBACK cb)
    {
        if (this.socket == null)
        {
            return;
        }
        this.socket.RemoveRecvCallback(command, cb);
    }

    public void RecvProcess()
    {
        if (this.socket == null)
        {
            return;
        }
        this.socket.RecvProcess();
    }
}
