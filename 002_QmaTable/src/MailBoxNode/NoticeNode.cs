/*
 * Shows one notice mail as a list node. Start sets the base class's detailCallback to the tap
 * handler. A tap plays a sound, starts a set-read request and opens a dialog with the mail's title
 * and body. The dialog's delete button passes a confirm text, a result text and a list holding
 * only this mail's id to the callback given through cbOnTapDelete, so that callback must be set
 * before delete is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameRequest;

namespace MailBoxNode
{
	public class NoticeNode : MailBoxNodeBase
	{
		private const string PrefabPath = "SceneData/MyPage/Node_Message.prefab";

		public delegate void CbOnTapDelete(string confirmMessage, string resultMessage, List<int> ids);

		private CbOnTapDelete _cbOnTapDelete;

		public CbOnTapDelete cbOnTapDelete
		{
			set { _cbOnTapDelete = value; }
		}

		protected void Start()
		{
			detailCallback = OnTapDetail;
		}

		public static NoticeNode Create(Transform parent, Mail.MailInfo info)
		{
			var go = MailBoxNodeBase.Create(parent, info, PrefabPath);

			var node = go.GetComponent<NoticeNode>();
			node.info = info;

			return node;
		}

		private void OnTapDetail()
		{
			SoundPlayer.PlaySe("SD_MODE_SELECT");

			RequestSetRead();

			var d = DialogManager.Instance.Create();
			d.SetTitle(info.title);
			d.SetMessage(info.body);
			d.AddButton("削除", RequestDelete);
			d.AddButton("閉じる");
		}

		private void RequestDelete()
		{
			_cbOnTapDelete("本当に削除しますか？", "削除しました", new List<int>() { (int)info.mail_id });
		}

		private void RequestSetRead()
		{
			StartCoroutine(CoRequestSetRead());
		}

		private IEnumerator CoRequestSetRead()
		{
			var cb = new ResponseCallback();

			Mail.SetRead((int)info.mail_id,
				cb.Callback,
				null,
				cb.CloseCallback);

			yield return cb.CoWaitForFinish();

			// An error shows an error dialog with an OK button. A successful response needs no
			// further step here.
			if (cb.isError)
			{
				var err = QmaRequest.CreateErrorWithoutCanvas(cb.response);
				err.AddButtonSetOK(null);

				yield break;
			}
		}
	}
}
