/*
 * Handles a mailbox entry that asks to join a circle. The detail tap reports the sender's user id
 * through funcQuizRecord. The approve and decline buttons each show a confirmation dialog, then
 * send the reply from a coroutine, then show a result and run cbReload. The owner must set
 * cbReload and funcQuizRecord before any tap, because both are called without a null check.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MailBoxNode
{
    public class RequestNode : MailBoxNodeBase
    {
        private const string PrefabPath = "SceneData/MyPage/Node_MessageSyoutai.prefab";

        [SerializeField] private Button _approveBtn;
        [SerializeField] private Button _notApproveBtn;

        private UnityAction _cbReload;
        public UnityAction cbReload
        {
            set { _cbReload = value; }
        }

        public delegate void QuizRecordFunction(uint userid);
        private QuizRecordFunction _funcQuizRecord;
        public QuizRecordFunction funcQuizRecord
        {
            set { _funcQuizRecord = value; }
        }

        protected void Start()
        {
            detailCallback = new UnityAction(OnTapDetail);
            _approveBtn.onClick.AddListener(OnTapApprove);
            _notApproveBtn.onClick.AddListener(OnTapNotApprove);
        }

        /// <summary>
        /// Builds the object through the base Create for PrefabPath and then assigns info. The tap
        /// handlers read info.circle_id and info.send_user_id, so info must be set before
        /// Start-wired buttons are used.
        /// </summary>
        public static RequestNode Create(Transform parent, GameRequest.Mail.MailInfo info)
        {
            GameObject obj = MailBoxNodeBase.Create(parent, info, PrefabPath);

            RequestNode node = obj.GetComponent<RequestNode>();
            node.info = info;
            return node;
        }

        private void OnTapDetail()
        {
            _funcQuizRecord(info.send_user_id);
        }

        private void OnTapApprove()
        {
            // Runs only after the server reply succeeds: it shows the approval result and then
            // asks the owner to reload the list.
            UnityAction cbRequest = new UnityAction(() =>
            {
                ShowDialog("申請を承認しました。", null);
                _cbReload();
            });
            // The reply coroutine starts only when the confirmation dialog's accept action fires,
            // and it is started on this node.
            ShowDialog("申請を承認しますか？", () => StartCoroutine(CoRequestReply(true, cbRequest)), null);
        }

        private void OnTapNotApprove()
        {
            UnityAction cbRequest = new UnityAction(() =>
            {
                ShowDialog("申請を否認しました。", null);
                _cbReload();
            });
            ShowDialog("申請を否認しますか？", () => StartCoroutine(CoRequestReply(false, cbRequest)), null);
        }

        private IEnumerator CoRequestReply(bool isReply, UnityAction callback)
        {
            //ステータスパラメータ1:承認　2:否認
            int reply = isReply ? 1 : 2;
            // The cb object collects the server result; CoWaitForFinish lets the coroutine pause
            // until either the response or the close callback arrives.
            ResponseCallback cb = new ResponseCallback();
            GameRequest.Circle.Reply((int)info.circle_id, (int)info.send_user_id, reply, cb.Callback, null, cb.CloseCallback);
            yield return cb.CoWaitForFinish();
            // On an error the error dialog is shown and callback is skipped, so neither the result
            // message nor the reload happens.
            if (cb.isError)
            {
                QmaRequest.CreateErrorWithoutCanvas(cb.response, null).AddButtonSetOK();
                yield break;
            }
            callback();
        }
    }
}
