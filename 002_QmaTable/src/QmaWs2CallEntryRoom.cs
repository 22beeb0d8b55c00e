/*
 * Handles the reply to a room-entry style RPC: after the base class accepts a successful result,
 * it reads the topic and its subscription id from that result and writes them into the event
 * router's subscription state, without a separate SUBSCRIBE exchange.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ルーム入室
/// </summary>
public class QmaWs2CallEntryRoom : QmaWsCallControl
{
    //==============================
    // 初期化&解放
    //==============================
    public QmaWs2CallEntryRoom(QmaWsEventRouter group)
        : base(group.connection)
    {
        m_Group = group;
    }

    public override void Dispose()
    {
        base.Dispose();
        m_Group = null;
    }

    //==============================
    // プロパティ
    //==============================
    private QmaWsEventRouter m_Group;

    //==============================
    // RPC応答処理
    //==============================
    /// <summary>
    /// RPC CALL実行に対する応答を処理
    /// </summary>
    /// <param name="command"></param>
    /// <param name="message"></param>
    protected override void SuccessCallback(int command, System.Collections.IList message)
    {
        // Missing keys or a non-numeric id throw, which the base class turns into a CAL-002 error;
        // for topic "t" with subscribed {"t": 42} the router records subscription 42.
        System.Collections.Generic.Dictionary<string, object> hashResult = this.result.result as System.Collections.Generic.Dictionary<string, object>;
        string topic = hashResult["topic"].ToString();

        System.Collections.Generic.Dictionary<string, object> hashParam = hashResult["subscribed"] as System.Collections.Generic.Dictionary<string, object>;
        ulong subscriptionId = ulong.Parse(hashParam[topic].ToString());

        m_Group.SetSubscribed(topic, subscriptionId);
    }
}
