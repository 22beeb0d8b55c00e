/*
 * Handles a mailbox entry for a join request the player has sent. Tapping it calls cbOnTapCancel
 * with the confirmation text, the result text and the mail ID. The owner must set cbOnTapCancel
 * before a tap, because the delegate is invoked without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RequestCancelNode : MailBoxNode.MailBoxNodeBase
{
    private const string PrefabPath = "SceneData/MyPage/Node_MessageSousin.prefab";

    public delegate void CbOnTapCancel(string confirmMessage, string resultMessage, List<int> ids);
    private CbOnTapCancel _cbOnTapCancel;
    public CbOnTapCancel cbOnTapCancel
    {
        set { _cbOnTapCancel = value; }
    }

    protected void Start()
    {
        detailCallback = new UnityAction(OnTapCancel);
    }

    /// <summary>
    /// Builds the object through the base Create with this node's prefab path, then assigns info
    /// for OnTapCancel to read.
    /// </summary>
    public static RequestCancelNode Create(Transform parent, GameRequest.Mail.MailInfo info)
    {
        GameObject obj = Create(parent, info, PrefabPath);

        RequestCancelNode node = obj.GetComponent<RequestCancelNode>();
        node.info = info;
        return node;
    }

    private void OnTapCancel()
    {
        // The mail ID is wrapped in a one-element list to fit the delegate's List<int> parameter.
        _cbOnTapCancel.Invoke("参加の申請をキャンセルしますか？", "申請をキャンセルしました", new List<int>() { (int)info.mail_id });
    }
}
