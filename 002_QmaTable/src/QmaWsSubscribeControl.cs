/*
 * Tracks one WAMP subscription on a shared connection. Subscribe and Unsubscribe enqueue their
 * request, remember its request id and wait while the state shows the request in flight. Callback,
 * registered for SUBSCRIBED, UNSUBSCRIBED and ERROR, moves the state when a reply with that id
 * arrives. SetSubscribed and SetUnsubscribed change the state directly without any exchange, and
 * the event router reads topic and state to filter events and to allow publishing.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// WAMP SUBSCRIBE & UNSUBSCRIBEを管理
/// </summary>
public class QmaWsSubscribeControl : System.IDisposable
{
    //==============================
    // SUBSCRIBE状態
    //==============================
    public enum State
    {
        /// <summary>
        /// None holds until the first request or direct set; Subscribe and Unsubscribe mean a
        /// request is in flight, and Error covers a missing connection or an ERROR reply to the
        /// current request.
        /// </summary>
        None = 0,
        Subscribe,
        Subscribed,
        Unsubscribe,
        Unsubscribed,
        Error
    }

    //==============================
    // 変数
    //==============================
    //--------------------
    // Wamp1接続インスタンス
    private QmaWsConnection m_Con;
    // SUBSCRIBE時のリクエストID
    private uint m_RequestId;
    // SUBSCRIBEトピック
    private string m_Topic;
    // SUBSCRIBE ID
    private ulong m_SubscriptionId;
    // SUBSCRIBEの状態
    private volatile State m_State;

    //==============================
    // 初期化&解放
    //==============================
    public QmaWsSubscribeControl(QmaWsConnection con)
    {
        m_Con = con;

        if (m_Con != null)
        {
            // WAMPメッセージ受信コールバックを追加
            m_Con.AddRecvCallback(QmaWampDef.MSG_SUBSCRIBED, this.Callback);
            m_Con.AddRecvCallback(QmaWampDef.MSG_UNSUBSCRIBED, this.Callback);
            m_Con.AddRecvCallback(QmaWampDef.MSG_ERROR, this.Callback);
        }
    }

    public void Dispose()
    {
        if (m_Con != null)
        {
            // WAMPメッセージ受信コールバックを削除
            m_Con.RemoveRecvCallback(QmaWampDef.MSG_SUBSCRIBED, this.Callback);
            m_Con.RemoveRecvCallback(QmaWampDef.MSG_UNSUBSCRIBED, this.Callback);
            m_Con.RemoveRecvCallback(QmaWampDef.MSG_ERROR, this.Callback);
        }

        m_Con = null;
    }

    //==============================
    // プロパティ
    //==============================
    /// <summary>
    /// SUBSCRIBEの状態
    /// </summary>
    public State state
    {
        get
        {
            return m_State;
        }
    }

    /// <summary>
    /// SUBSCRIBE ID
    /// </summary>
    public ulong subscriptionId
    {
        get
        {
            return m_SubscriptionId;
        }
    }

    /// <summary>
    /// SUBSCRIBE中のトピック文字列
    /// </summary>
    public string topic
    {
        get
        {
            return m_Topic;
        }
    }

    //==============================
    // SUBSCRIBE制御
    //==============================
    /// <summary>
    /// サーバにSUBSCRIBE要求を送信
    /// 
    /// ※SocketClientにRequest送信とStateを設定するだけ
    /// ※SUBSCRIEBされるのはSocketClient処理終了タイミングになる
    /// 　応答はCallback()で解釈可能
    /// </summary>
    /// <param name="topic"></param>
    /// <returns></returns>
    public IEnumerator Subscribe(string topic)
    {
        //------------------
        // SocketClient生死確認
        if (m_Con == null)
        {
            m_State = State.Error;
            yield break;
        }

        //------------------
        // SUBSCRIBE要求送信
        m_Topic = topic;
        // The topic is stored before any reply, so it is already set while the request is in
        // flight and stays set if the request fails.
        m_State = State.Subscribe;

        // SocketClientに送信
        QmaWscSubscribe cmd = new QmaWscSubscribe(topic);
        // Subscribe and Unsubscribe share this id, so only the reply to the most recent request is
        // recognised.
        m_RequestId = cmd.requestId;
        m_Con.CommandEnqueue(cmd);

        //------------------
        // SUBSCRIBE応答待機
        yield return new WaitWhile(() =>
        {
            // This wait has no socket check, so only a reply handled by Callback or a direct
            // SetSubscribed or SetUnsubscribed call ends it.
            if (m_State == State.Subscribe)
            {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// サーバにUNSUBSCRIBE要求を送信
    /// 
    /// ※SocketClientにRequest送信とStateを設定するだけ
    /// ※UNSUBSCRIBEされるのはSocketClient処理終了タイミングになる
    /// 　応答はCallback()で解釈可能
    /// </summary>
    /// <returns></returns>
    public IEnumerator Unsubscribe()
    {
        //------------------
        // SocketClient生死確認
        if (m_Con == null)
        {
            m_State = State.Error;
            yield break;
        }

        //------------------
        // UNSUBSCRIBE要求送信
        m_State = State.Unsubscribe;

        // SocketClientに送信
        QmaWscUnsubscribe cmd = new QmaWscUnsubscribe(m_SubscriptionId);
        // The request names the subscription id from the last recorded subscribe, which is 0 if
        // none was recorded.
        m_RequestId = cmd.requestId;
        m_Con.CommandEnqueue(cmd);

        //------------------
        // UNSUBSCRIBE応答待機
        yield return new WaitWhile(() =>
        {
            if (m_State == State.Unsubscribe)
            {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// SUBSCRIBEの状態を強制変更
    /// </summary>
    /// <param name="topic"></param>
    /// <param name="subscriptionId"></param>
    public void SetSubscribed(string topic, ulong subscriptionId)
    {
        // QmaWs2CallEntryRoom calls this after the entry RPC, so no request id is involved; a
        // pending Subscribe wait also ends here because the state leaves Subscribe.
        m_Topic = topic;
        m_State = State.Subscribed;
        m_SubscriptionId = subscriptionId;
    }

    /// <summary>
    /// SUBSCRIBEの状態を強制変更
    /// </summary>
    public void SetUnsubscribed()
    {
        // Clearing the topic also stops the event router from accepting events, since it compares
        // each event's topic with this one.
        m_Topic = string.Empty;
        m_SubscriptionId = 0;
        m_State = State.Unsubscribed;
    }

    //==============================
    // コールバック
    //==============================
    /// <summary>
    /// コールバック
    /// </summary>
    private void Callback(int command, System.Collections.IList message)
    {
        if (command == QmaWampDef.MSG_SUBSCRIBED)
        {
            // SUBSCRIBED carries the request id at index 1 and the new subscription id at index 2.
            uint reqId = uint.Parse(message[1].ToString());
            if (reqId == m_RequestId)
            {
                m_SubscriptionId = ulong.Parse(message[2].ToString());
                m_State = State.Subscribed;
            }
        }
        else if (command == QmaWampDef.MSG_UNSUBSCRIBED)
        {
            uint reqId = uint.Parse(message[1].ToString());
            if (reqId == m_RequestId)
            {
                // A matching UNSUBSCRIBED clears the topic and id just as SetUnsubscribed does.
                m_Topic = string.Empty;
                m_SubscriptionId = 0;
                m_State = State.Unsubscribed;
            }
        }
        else if (command == QmaWampDef.MSG_ERROR)
        {
            //----------------------------------------------
            // SUBSCRIBEまたはUNSUBSCRIBE要求に対するエラー
            //----------------------------------------------
            int requestCommand = int.Parse(message[1].ToString());
            // ERROR carries the failed request's message type at index 1 and its id at index 2;
            // errors for CALL requests are left to the call control.
            if (requestCommand == QmaWampDef.MSG_SUBSCRIBE)
            {
                uint reqId = uint.Parse(message[2].ToString());
                if (reqId == m_RequestId)
                {
                    m_State = State.Error;
                }
            }
            else if (requestCommand == QmaWampDef.MSG_UNSUBSCRIBE)
            {
                uint reqId = uint.Parse(message[2].ToString());
                if (reqId == m_RequestId)
                {
                    m_State = State.Error;
                }
            }
        }
    }
}
