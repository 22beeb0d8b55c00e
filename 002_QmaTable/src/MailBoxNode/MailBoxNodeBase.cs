/*
 * Base for a mail list row. It fills title, list body, send date and, when a limit label is wired,
 * the days left until the mail's end date, then keeps the shown MailInfo. Setting info runs
 * SetInfo, so assigning the property is what refreshes the labels. Subclasses build their node
 * through Create, which loads a prefab by path and parents it. They can also raise confirm dialogs
 * with either an OK button or Yes/No buttons.
 */
using static GameRequest.Mail;
using static ObjNullChecker;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Master;

namespace MailBoxNode {
    public class MailBoxNodeBase : MonoBehaviour {
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI _title;
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI _description;
        [SerializeField]
        private TextMeshProUGUI _limit;
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI _receptionDate;        // 受信日時
        [SerializeField]
        [NotNull]
        private Button _detailBtn;


        private MailInfo _info = null;

        public MailInfo info {
            get { return _info; }
            set { SetInfo(value); }
        }

        /// <summary>
        /// Each assignment adds one more listener and removes none, so assigning twice makes one
        /// tap run both callbacks.
        /// </summary>
        public UnityEngine.Events.UnityAction detailCallback {
            set { _detailBtn.onClick.AddListener(value); }
        }

        /// <summary>
        /// Returns the raw GameObject, and the info argument is not read here. SetParent with false
        /// keeps the prefab's local values before the position is zeroed.
        /// </summary>
        protected static GameObject Create( Transform parent, MailInfo info, string path ) {

            var asset = AbUtil.CreateResourceDefault<GameObject>(path);
            var node = UnityEngine.Object.Instantiate<GameObject>(asset);
            node.transform.SetParent( parent, false );
            node.transform.localPosition = Vector3.zero;

            return node;
        }

        protected virtual void SetInfo(MailInfo mi) {
            _title.text = mi.title;
            _description.text = mi.list_body;
            _receptionDate.text = mi.send_date.ToString( Master.StringAccessor.Find( "DATE_FORMAT" ).str );

            if ( _limit != null ) {
                // Days is the whole-day part of the TimeSpan, cut toward zero. With 2 days 23
                // hours left it shows 2, and with under a day left it shows 0.
                var days = mi.end_date.Subtract( ServerTime.GetDateTime );
                _limit.text = string.Format( "期限　　あと{0}日", days.Days );
            }

            // The info is stored only after every label has been written.
            _info = mi;
        }

        protected void ShowDialog( string message, UnityEngine.Events.UnityAction callback ) {
            var d = DialogManager.Instance.Create();
            d.SetTitle( Dialog.Title.Confirm );
            d.SetMessage( message );
            d.AddButtonSetOK( callback );
        }

        protected void ShowDialog( string message, UnityEngine.Events.UnityAction cbYes, UnityEngine.Events.UnityAction cbNo ) {
            var d = DialogManager.Instance.Create();
            d.SetTitle( Dialog.Title.Confirm );
            d.SetMessage( message );
            d.AddButtonSetYesNo( cbYes, cbNo );
        }
    }
}
