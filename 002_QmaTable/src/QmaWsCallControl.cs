/*
 * Runs one WAMP CALL as a coroutine and turns its reply into a CallResult. Call checks the
 * connection, enqueues the request and remembers its request id, then waits while the state stays
 * Call. Callback is registered on the connection for RESULT and ERROR messages; it matches replies
 * by that id, builds the result, runs the SuccessCallback hook for subclasses and moves the state
 * to Success or Error. Until Dispose unregisters it, each instance sees every RESULT and ERROR
 * message on the connection and filters them by request id.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// WAMP CALL処理時の応答を処理する
/// </summary>
public class QmaWsCallControl : System.IDisposable
{
    //==============================
    // 1度のCALLに対する応答
    //==============================
    public class CallResult
    {
        /// <summary>
        /// Parses a reply payload step by step, starting from an error result; each missing key
        /// returns early and keeps what was read so far. Only status 200 with a non-null result
        /// clears the error flag. For example, {resultCode: 200, timestamp: 5} with no result key
        /// gives statusCode 200, timestamp 5 and isError true.
        /// </summary>
        public CallResult(object obj)
        {
            m_StatusCode = -1;
            m_Timestamp = 0;
            m_Result = null;
            m_bError = true;
            m_ErrorCode = string.Empty;
            m_ErrorMessage = string.Empty;
            m_DebugMessage = string.Empty;

            try
            {
                if (obj == null)
                {
                    return;
                }

                System.Collections.Generic.Dictionary<string, object> dic = obj as System.Collections.Generic.Dictionary<string, object>;
                if (dic == null)
                {
                    return;
                }

                if (dic.ContainsKey("resultCode") == false)
                {
                    return;
                }
                m_StatusCode = int.Parse(dic["resultCode"].ToString());

                if (dic.ContainsKey("timestamp") == false)
                {
                    return;
                }
                m_Timestamp = ulong.Parse(dic["timestamp"].ToString());

                if (dic.ContainsKey("result") == false)
                {
                    return;
                }
                m_Result = dic["result"];
                if (m_Result == null)
                {
                    return;
                }

                // Error details are copied only here, so they are filled only when a non-200 reply
                // also carried a non-null result.
                if (m_StatusCode != 200)
                {
                    if (dic.ContainsKey("errorCode"))
                    {
                        m_ErrorCode = dic["errorCode"].ToString();
                    }
                    if (dic.ContainsKey("errorMessage"))
                    {
                        m_ErrorMessage = dic["errorMessage"].ToString();
                    }
                    if (dic.ContainsKey("debugMessage"))
                    {
                        m_DebugMessage = dic["debugMessage"].ToString();
                    }
                    return;
                }

                m_bError = false;
            }
            catch(System.Exception)
            {
                // A non-numeric resultCode or timestamp, or a null value under an error key, lands
                // here; the error flag stays true and the numeric fields return to their defaults.
                m_StatusCode = -1;
                m_Timestamp = 0;
                m_Result = null;
            }
        }

        /// <summary>
        /// Builds an error result made locally, which Call and Callback use for a closed
        /// connection, a failing success hook and server ERROR messages; no payload is attached.
        /// </summary>
        public CallResult(int statusCode, string errorCode, string errorMessage)
        {
            m_StatusCode = statusCode;
            m_Timestamp = 0;
            m_Result = null;
            m_bError = true;
            m_ErrorCode = errorCode;
            m_ErrorMessage = errorMessage;
            m_DebugMessage = string.Empty;
        }

        private int m_StatusCode;
        private ulong m_Timestamp;
        private object m_Result;
        private bool m_bError;
        private string m_ErrorCode;
        private string m_ErrorMessage;
        private string m_DebugMessage;

        public bool isError
        {
            get
            {
                return m_bError;
            }
        }

        public int statusCode
        {
            get
            {
                return m_StatusCode;
            }
        }


        public ulong timestamp
        {
            get
            {
                return m_Timestamp;
            }
        }

        public object result
        {
            get
            {
                return m_Result;
            }
        }

        public string errorCode
        {
            get
            {
                return m_ErrorCode;
            }
        }

        public string errorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
        }

        public string debugMessage
        {
            get
            {
                return m_DebugMessage;
            }
        }
    }

    //==============================
    // CALL実行状態
    //==============================
    public enum State
    {
        /// <summary>
        /// None is the state before Call starts, Call means a request is in flight, and Success and
        /// Error are set by Callback, or by Call when the connection is not alive.
        /// </summary>
        None = 0,
        Call,
        Success,
        Error,
    }

    //==============================
    // 変数
    //==============================
    //--------------------
    // Wamp1接続インスタンス
    private QmaWsConnection m_Con;
    // API
    private string m_ApiName = string.Empty;
    // CALL時のリクエストID
    private ulong m_RequestId;
    // CALL時の引数
    private System.Collections.Hashtable m_Parameter;
    // CALL時の応答
    private CallResult m_Result;
    // CALLの状態
    private volatile State m_State;

    //==============================
    // 初期化&解放
    //==============================
    public QmaWsCallControl(QmaWsConnection con)
    {
        // A null connection leaves the instance unregistered, so Call later fails at once with
        // CAL-001 because isAlive is false.
        m_Con = con;

        if (m_Con != null)
        {
            // WAMPメッセージ受信コールバックを追加
            m_Con.AddRecvCallback(QmaWampDef.MSG_RESULT, this.Callback);
            m_Con.AddRecvCallback(QmaWampDef.MSG_ERROR, this.Callback);
        }
    }

    public virtual void Dispose()
    {
        if (m_Con != null)
        {
            // WAMPメッセージ受信コールバックを削除
            m_Con.RemoveRecvCallback(QmaWampDef.MSG_RESULT, this.Callback);
            m_Con.RemoveRecvCallback(QmaWampDef.MSG_ERROR, this.Callback);
            m_Con = null;
        }
    }

    //==============================
    // プロパティ
    //==============================
    /// <summary>
    /// CALLの状態
    /// </summary>
    public State state
    {
        get
        {
            return m_State;
        }
    }

    /// <summary>
    /// CALLの応答
    /// </summary>
    public CallResult result
    {
        get
        {
            return m_Result;
        }
    }

    /// <summary>
    /// CALLが失敗したか
    /// </summary>
    public bool isError
    {
        get
        {
            // True unless the call reached Success with a result that is itself not an error; a
            // call still waiting when the socket died stays in Call and so counts as failed.
            if (this.state != State.Success)
            {
                return true;
            }

            if (this.result == null)
            {
                return true;
            }

            return this.result.isError;
        }
    }

    private bool isAlive
    {
        get
        {
            // False after Dispose, because Dispose nulls the connection.
            if (m_Con == null)
            {
                return false;
            }
            return m_Con.isOpen;
        }
    }

    //==============================
    // CALL
    //==============================
    /// <summary>
    /// CALL実行
    /// </summary>
    /// <param name="apiName"></param>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public IEnumerator Call(string apiName, System.Collections.Hashtable parameter)
    {
        //--------------------------------
        // SocketClient生死確認
        //--------------------------------
        if (this.isAlive == false)
        {
            // Status 610 with code CAL-001 marks a call that was never sent because the connection
            // was closed or disposed.
            m_Result = new CallResult(610, "CAL-001",
                                      Master.StringAccessor.Get("DIALOG_CONNECTION_MESSAGE_ERROR"));
            m_State = State.Error;
            yield break;
        }

        //--------------------------------
        // CALL実行
        //--------------------------------
        m_ApiName = apiName;
        m_Parameter = parameter;
        m_State = State.Call;

        // SocketClientにRequestメッセージ送信
        QmaWscCall cmd = new QmaWscCall(m_ApiName, m_Parameter);
        // The request id is kept so Callback can pick out this call's reply among all RESULT and
        // ERROR messages on the connection.
        m_RequestId = cmd.requestId;
        m_Con.CommandEnqueue(cmd);

        //--------------------------------
        // CALLの応答を待機
        //--------------------------------
        yield return new WaitWhile(() =>
        {
            // The wait ends when the connection stops being alive or when Callback moves the state
            // off Call; in the first case the state stays Call and result keeps its previous
            // value.
            if (this.isAlive == false)
            {
                return false;
            }

            if (m_State == State.Call)
            {
                return true;
            }

            return false;
        });
    }

    //==============================
    // コールバック
    //==============================
    ///--------------------------------------------
    /// Callback from WEBSocket message event
    /// Callback for Wamp1 message
    ///--------------------------------------------
    protected void Callback(int command, System.Collections.IList message)
    {
        // RESULT messages carry the request id at index 1 and the reply payload at index 4; ERROR
        // messages carry the failed request's message type at index 1, its request id at index 2
        // and details at index 4.
        if (command == QmaWampDef.MSG_RESULT)
        {
            //----------------------------------------------
            // 送信したCALLに対する応答
            //----------------------------------------------
            uint reqId = uint.Parse(message[1].ToString());
            // Replies for other calls on the same connection are ignored here.
            if (reqId == m_RequestId)
            {
                // The result is stored before the state changes, so a coroutine that sees Success
                // or Error already finds it in result.
                m_Result = new CallResult(message[4]);

                // エラーか確認
                if (m_Result.isError)
                {
                    m_State = State.Error;
                    return;
                }

                // The subclass hook runs before Success is set, so a hook that throws turns an
                // otherwise good reply into a CAL-002 error.
                try
                {
                    //--------------------------
                    // CALLの応答処理
                    //--------------------------
                    this.SuccessCallback(command, message);
                    m_State = State.Success;
                }
                catch (System.Exception)
                {
                    // CALLの応答処理で例外が発生した場合
                    m_Result = new CallResult(610, "CAL-002",
                                          Master.StringAccessor.Get("DIALOG_CONNECTION_MESSAGE_ERROR"));
                    m_State = State.Error;
                }
            }
        }
        else if (command == QmaWampDef.MSG_ERROR)
        {
            //----------------------------------------------
            // 送信したCALLに対するエラー
            //----------------------------------------------
            int requestCommand = int.Parse(message[1].ToString());
            // Only errors for CALL requests are handled here; SUBSCRIBE and UNSUBSCRIBE errors on
            // the same connection are handled by the subscription control.
            if (requestCommand == QmaWampDef.MSG_CALL)
            {
                uint reqId = uint.Parse(message[2].ToString());

                if (reqId == m_RequestId)
                {
                    // リクエストメッセージ文字列化
                    string details = message[4].ToString();

                    // A server-side error becomes status 500 with CAL-003, and the stringified
                    // details from index 4 serve as the error message.
                    m_Result = new CallResult(500, "CAL-003",
                                              details);
                    m_State = State.Error;
                }
            }
        }
    }

    /// <summary>
    /// CALL実行に対する応答
    ///   overrideして応答に対する処理を追加する
    /// </summary>
    /// <param name="command"></param>
    /// <param name="message"></param>
    protected virtual void SuccessCallback(int command, System.Collections.IList message)
    {
    }
}
