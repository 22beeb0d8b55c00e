/*
 * Routes WAMP EVENT messages for one subscribed topic to registered handlers, and publishes tagged
 * data to that topic. A QmaWsSubscribeControl on the same connection holds the topic and state,
 * and the room-entry RPC can set them directly. Each publish carries the player uid, a
 * per-instance iid and a rising seq, and stays queued until the server echoes it back, so pending
 * publishes can be replayed through OfflinePacketControl. Incoming events go first to the general
 * event callbacks and then, if they carry tag and data, to the callbacks registered for that tag.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// WAMP EVENTの受信振り分けとPUBLISH
/// with Wamp1
/// </summary>
public class QmaWsEventRouter : System.IDisposable
{
    //==============================
    // 変数
    //==============================
    //--------------------
    // 受信コールバック
    private QmaWsEventRouter.EVENTCALLBACK m_EventCallbacks;

    //--------------------
    // 発火リクエストコールバック
    private QmaWsEventRouter.PUBLISHCALLBACK m_CbPublish;


    //==============================
    // 初期化＆解放
    //==============================
    public QmaWsEventRouter(QmaWsConnection con, uint uid)
    {
        // The subscribe control and the EVENT callback are set up here; with a null connection the
        // subscribe control ends every Subscribe or Unsubscribe in Error.
        m_Connection = con;

        // WAMPメッセージ受信コールバックを追加
        m_SubscribeControl = new QmaWsSubscribeControl(m_Connection);
        if (m_Connection != null)
        {
            m_Connection.AddRecvCallback(QmaWampDef.MSG_EVENT, this.Callback);
        }

        // 予備処理
        s_IidCounter++;
        m_Uid = uid;
        // iid is the static counter after the increment above, so the first router built in the
        // process gets 1 and the next gets 2; together with uid it tells this instance's own
        // echoed events apart.
        m_Iid = s_IidCounter;
        m_Seq = 0;
        // Every publish is queued here and entries up to the echoed seq are dequeued per echoed
        // event from this instance, keeping the queue matched to events still in flight.
        m_PublishQueue = new System.Collections.Generic.Queue<PUBLISHDATA>();
    }

    /// <summary>
    /// The subscribe control is disposed first and the EVENT callback removed afterwards; each step
    /// is skipped once done, so Dispose can run twice.
    /// </summary>
    public void Dispose()
    {
        if (m_SubscribeControl != null)
        {
            m_SubscribeControl.Dispose();
            m_SubscribeControl = null;
        }

        if (m_Connection != null)
        {
            m_Connection.RemoveRecvCallback(QmaWampDef.MSG_EVENT, this.Callback);
            m_Connection = null;
        }
    }

    //==============================
    // プロパティ
    //==============================
    /// <summary>
    /// SUBSCRIBE制御クラスにアクセス
    /// </summary>
    public QmaWsSubscribeControl subscribeControl
    {
        get
        {
            return m_SubscribeControl;
        }
    }

    /// <summary>
    /// 通信用交換所へアクセス
    /// </summary>
    public QmaWsConnection connection
    {
        get
        {
            return m_Connection;
        }
    }

    /// <summary>
    /// SocketClientとの接続状態
    /// </summary>
    public bool isSocketOpen
    {
        get
        {
            if (m_Connection == null)
            {
                return false;
            }
            // Checks the raw socket state rather than the WAMP session, so it can be true before
            // WELCOME has been received.
            return (m_Connection.socketState == WebSocketSharp.WebSocketState.Open);
        }
    }

    //==============================
    // コールバック関数
    //==============================
    /// <summary>
    /// 受信コールバック関数
    /// </summary>
    public delegate void EVENTCALLBACK(System.Collections.Generic.Dictionary<string, object> details, System.Collections.IList argments, System.Collections.Generic.Dictionary<string, object> argmentkw);

    /// <summary>
    /// サーバリクエスト発火処理（通信負荷をコントロールしてパフォーマンスを高めたい時用）
    /// </summary>
    /// <param name="param"></param>
    /// <param name="var"></param>
    public delegate void PUBLISHCALLBACK(System.Collections.Generic.Dictionary<string, object> param, object var);


    //==============================
    // SUBSCRIBE
    //==============================
    /// <summary>
    /// 指定のタグのDATAをSUBSCRIBE要求
    /// </summary>
    /// <param name="topic"></param>
    /// <returns></returns>
    public IEnumerator Subscribe(string topic)
    {
        yield return m_SubscribeControl.Subscribe(topic);
    }

    /// <summary>
    /// SUBSCRIBE解除
    /// </summary>
    /// <returns></returns>
    public IEnumerator Unsubscribe()
    {
        yield return m_SubscribeControl.Unsubscribe();
    }

    /// <summary>
    /// SUBSCRIBEの状態を強制変更
    /// </summary>
    /// <param name="topic"></param>
    /// <param name="subscriptionId"></param>
    public void SetSubscribed(string topic, ulong subscriptionId)
    {
        // Sets the subscription without a SUBSCRIBE exchange; QmaWs2CallEntryRoom uses this after
        // the entry RPC reports the topic.
        m_SubscribeControl.SetSubscribed(topic, subscriptionId);
    }

    /// <summary>
    /// SUBSCRIBEの状態を強制変更
    /// </summary>
    public void SetUnsubscribed()
    {
        m_SubscribeControl.SetUnsubscribed();
    }


    //==============================
    // PUBLISH
    //==============================
    /// <summary>
    /// 発火コールバック設定
    /// </summary>
    /// <param name="cb"></param>
    public void SetPublishFook(PUBLISHCALLBACK cb)
    {
        // When a hook is set, Publish hands the built parameters to it instead of sending them,
        // leaving the sending to the hook.
        m_CbPublish = cb;
    }


    public void OfflinePacketControl(PUBLISHCALLBACK cb)
    {
        // Works on a copy, so replaying leaves the pending queue intact; entries are removed only
        // when their echo arrives in Callback.
        System.Collections.Generic.Queue<PUBLISHDATA> queue = new System.Collections.Generic.Queue<PUBLISHDATA>(m_PublishQueue);
        while (queue.Count > 0)
        {
            PUBLISHDATA pub = queue.Dequeue();
            cb(pub.param, pub.var);
        }
    }


    /// <summary>
    /// タグ付きデータをPUBLISH
    /// </summary>
    /// <returns></returns>
    public void Publish(string tag, System.Collections.Generic.Dictionary<string, object> data, object var)
    {
        System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();

        // Nothing is numbered, queued or sent while the subscription is not in the Subscribed
        // state, so publishes made before entry or after exit are dropped.
        if (subscribeControl.state != QmaWsSubscribeControl.State.Subscribed)
        {
            return;
        }

        // seq rises only for publishes that pass the check, so queued entries stay in ascending
        // seq order, which the echo handling in Callback relies on.
        m_Seq++;
        param.Add("uid", m_Uid);
        param.Add("iid", m_Iid);
        param.Add("seq", m_Seq);
        param.Add("tag", tag);
        param.Add("data", data);
        m_PublishQueue.Enqueue(new PUBLISHDATA(m_Seq, param, var));

        // Without a hook, the publish goes out at once on the current topic and carries the same
        // param that was queued.
        if (m_CbPublish == null)
        {
            // 即時送信
            m_Connection.CommandEnqueue(new QmaWscPublish(m_SubscribeControl.topic, param, var));
        }
        else
        {
            // サーバリクエスト処理
            m_CbPublish(param, var);
        }
    }







    //==============================
    // RPC CALL
    //==============================
    /// <summary>
    /// ルーム入室
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    public IEnumerator CallEntry(QmaEnums.CharaId idChara, uint idFragments, CoroutineOutParameter<QmaWsCallControl.CallResult> result)
    {
        // On success, the entry call's reply handling records the returned topic and subscription
        // id in this router, so Publish and Callback then work for that topic; result.output
        // receives the CallResult in every case.
        QmaWs2CallEntryRoom call = new QmaWs2CallEntryRoom(this);
        yield return call.Call("multi.Entry", GameRequest.Multi.MakeParamEntry(idChara, idFragments));
        result.output = call.result;
    }

    /// <summary>
    /// サークル情報取得
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    public IEnumerator CallGetCircle(CoroutineOutParameter<QmaWsCallControl.CallResult> result)
    {
        // This call reuses the room-entry reply handling, so a successful reply must also carry
        // topic and subscribed entries; when it does, the router's subscription is set from them,
        // otherwise the call ends as a CAL-002 error.
        QmaWs2CallEntryRoom call = new QmaWs2CallEntryRoom(this);
        yield return call.Call("circle.GetCircle", new System.Collections.Hashtable());
        result.output = call.result;
    }

    /// <summary>
    /// ルーム退出
    /// </summary>
    /// <param name="result"></param>
    /// <returns></returns>
    public IEnumerator CallExitRoom(CoroutineOutParameter<QmaWsCallControl.CallResult> result)
    {
        // A plain call is used, and the subscription is cleared locally after the wait whether or
        // not the exit succeeded.
        QmaWsCallControl call = new QmaWsCallControl(m_Connection);
        yield return call.Call("multi.ExitRoom", new System.Collections.Hashtable());
        m_SubscribeControl.SetUnsubscribed();
        result.output = call.result;
    }




    //==============================
    // コールバック
    //==============================
    //--------------------
    public delegate void TAGEVENTCALLBACK(string tag, System.Collections.Generic.Dictionary<string, object> detail, System.Collections.Generic.Dictionary<string, object> data);

    private System.Collections.Generic.Dictionary<string, TAGEVENTCALLBACK> m_TagEventCallbacks = new System.Collections.Generic.Dictionary<string, TAGEVENTCALLBACK>();

    public void AddTagEventCallback(string tag, TAGEVENTCALLBACK cb)
    {
        // Handlers for the same tag are combined into one multicast delegate, so all of them run
        // for each event with that tag.
        if (true == m_TagEventCallbacks.ContainsKey(tag))
        {
            m_TagEventCallbacks[tag] += cb;
        }
        else
        {
            m_TagEventCallbacks.Add(tag, cb);
        }
    }

    public void RemoveTagEventCallback(string tag, TAGEVENTCALLBACK cb)
    {
        if (m_TagEventCallbacks.ContainsKey(tag))
        {
            m_TagEventCallbacks[tag] -= cb;
            // The key is removed once its last handler is gone, so the ContainsKey check in
            // Callback only finds tags that still have handlers.
            if (m_TagEventCallbacks[tag] == null)
            {
                m_TagEventCallbacks.Remove(tag);
            }
        }
    }

    //--------------------
    public void AddEventCallback(EVENTCALLBACK cb)
    {
        if (m_EventCallbacks == null)
        {
            m_EventCallbacks = cb;
        }
        else
        {
            m_EventCallbacks += cb;
        }
    }

    public void RemoveEventCallback(EVENTCALLBACK cb)
    {
        m_EventCallbacks -= cb;
    }

    ///--------------------------------------------
    /// Callback from WEBSocket message event
    /// Callback for Wamp1 message
    ///--------------------------------------------
    /// <summary>
    /// コールバック関数
    /// Wamp1メッセージを受信すると呼び出される
    /// </summary>
    /// <param name="command"></param>
    /// <param name="message"></param>
    public void Callback(int command, System.Collections.IList message)
    {
        // EVENT messages are read as details at index 3, positional arguments at index 4 and
        // keyword arguments at index 5, and the last two are optional. Any exception here, whether
        // from parsing or from a handler, is swallowed and the rest of the event is skipped.
        try
        {
            //----------------------------------------------
            // Get details argument
            //----------------------------------------------
            System.Collections.Generic.Dictionary<string, object> details = message[3] as System.Collections.Generic.Dictionary<string, object>;
            if (details == null)
            {
                return;
            }

            // Topicをチェックする
            if (details.ContainsKey("topic") == false)
            {
                return;
            }
            string topic = details["topic"].ToString();
            // Events for any topic other than the current subscription are ignored; after
            // SetUnsubscribed the topic is empty, so ordinary events stop being handled.
            if (topic.CompareTo(m_SubscribeControl.topic) != 0)
            {
                return;
            }

            //----------------------------------------------
            // Get argments argument
            //----------------------------------------------
            System.Collections.IList argments;
            if (message.Count >= 5)
            {
                argments = message[4] as System.Collections.IList;
            }
            else
            {
                // Absent arguments are replaced by shared empty containers, so a short message
                // still gives handlers an empty list and map instead of null.
                argments = s_EmptyArg;
            }

            //----------------------------------------------
            // Get argmentkw argument
            //----------------------------------------------
            System.Collections.Generic.Dictionary<string, object> argmentkw;
            if (message.Count >= 6)
            {
                argmentkw = message[5] as System.Collections.Generic.Dictionary<string, object>;
            }
            else
            {
                argmentkw = s_EmptyArgKw;
            }

            // General handlers see every event on the topic before any tag handling, including the
            // echoes of this instance's own publishes.
            if (m_EventCallbacks != null)
            {
                // イベント受信コールバック
                m_EventCallbacks(details, argments, argmentkw);
            }

            //----------------------------------------------
            // event
            //----------------------------------------------
            if (argmentkw.ContainsKey("tag") == true && argmentkw.ContainsKey("data") == true)
            {
                string tag = null;
                System.Collections.Generic.Dictionary<string, object> data = null;

                // uid, iid and seq must be present along with tag and data; a missing key or a
                // non-numeric value throws, and the event then skips the tag handlers.
                uint uid = uint.Parse(argmentkw["uid"].ToString());
                uint iid = uint.Parse(argmentkw["iid"].ToString());
                ulong seq = uint.Parse(argmentkw["seq"].ToString());
                tag = argmentkw["tag"].ToString();
                data = argmentkw["data"] as System.Collections.Generic.Dictionary<string, object>;

                //------------------------------
                // PUBLISH処理
                //------------------------------
                // ローカルのUIDと同一の場合のみ処理する

                if ((m_Uid == uid) && (m_Iid == iid))
                {
                    // パフォーマンスを高めるために先に処理
                    while ((m_PublishQueue.Count > 0) && (m_PublishQueue.Peek().seq <= seq))
                    {
                        // Drops every queued publish up to the echoed seq: with queued seq 3, 4
                        // and 5, an echo of seq 4 removes 3 and 4 and leaves 5 pending.
                        PUBLISHDATA pd = m_PublishQueue.Dequeue();
                    }
                }

                //------------------------------
                // 各タグのコールバックを呼ぶ
                //------------------------------
                if (m_TagEventCallbacks.ContainsKey(tag))
                {
                    // Tag handlers also run for echoes of this instance's publishes, so a publish
                    // reaches the local handlers through the server echo.
                    m_TagEventCallbacks[tag](tag, details, data);
                }
                else
                {
                    // 登録されていないタグはスルーしておく
                }
            }
        }
        catch (System.Exception)
        {
        }
    }



    //==============================
    // 変数
    //==============================
    //--------------------
    // 通信用交換所
    private QmaWsConnection m_Connection;

    // SUBSCRIBE制御クラス
    private QmaWsSubscribeControl m_SubscribeControl;

    //-----------------------------------------------
    // 以下、独自解釈によりPublishの二重処理を防ぐ手法
    //-----------------------------------------------

    // インスタンスごとのIID
    private static uint s_IidCounter = 0;

    // 引数なし受信時の空データ
    private static System.Collections.IList s_EmptyArg = new System.Collections.Generic.List<object>();
    private static System.Collections.Generic.Dictionary<string, object> s_EmptyArgKw = new System.Collections.Generic.Dictionary<string, object>();

    //-------------------------------
    // プレイヤー(接続端末)ごとに一意
    // ※不変
    private uint m_Uid;

    //-------------------------------
    // インスタンスに紐付く固有の識別値
    // ※不変
    private uint m_Iid;

    //-------------------------------
    // 増加番号
    // 自身が発火したイベントを通知した場合、
    // 直後にサーバから送られてくる同一通知を上書きする
    private ulong m_Seq;

    //-------------------------------
    // 発火と返却を検出
    private struct PUBLISHDATA
    {
        /// <summary>
        /// seq equals the value placed in param and is what the echo handling compares; var is
        /// passed on unchanged to the publish command or the hook.
        /// </summary>
        public ulong seq;
        public System.Collections.Generic.Dictionary<string, object> param;
        public object var;

        public PUBLISHDATA(ulong _seq, System.Collections.Generic.Dictionary<string, object> _param, object _var)
        {
            seq = _seq;
            param = _param;
            var = _var;
        }
    }
    private System.Collections.Generic.Queue<PUBLISHDATA> m_PublishQueue;
}
