/*
 * Paged mailbox screen. Start wires the buttons, loads the first page and wipes the screen in.
 * Every server response, whether from listing or deleting, goes through ReloadScrollView. That
 * method destroys the old nodes, reads mail, mail_num, page and page_total, builds one node per
 * mail by type and updates the pager. Deletions pass through a yes/no dialog first, and the delete
 * response itself carries the refreshed page. _mailInfoList mirrors the current page, and "delete
 * all" builds its ID list from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class MailBox : MyPageSceneBase 
{
	/// <summary> スクロールビューのスクロールバー </summary>
	[SerializeField]
	private UnityEngine.UI.ScrollRect _scrollRect;
	/// <summary> スクロールビューのコンテンツ部分 </summary>
	[SerializeField]
	private Transform _scrollViewAttach;
	/// <summary> お知らせ、申請手紙を全ての削除ボタン </summary>
	[SerializeField]
	private UnityEngine.UI.Button _deleteAllBtn;
	/// <summary> ページ（現在） </summary>
	[SerializeField]
	private TextMeshProUGUI _currentPageText;
	/// <summary> ページ（最大） </summary>
	[SerializeField]
	private TextMeshProUGUI _maxPageText;
	/// <summary> メールボックス内のメール数 </summary>
	[SerializeField]
	private TextMeshProUGUI _mailNumText;
	/// <summary> 次ページ </summary>
	[SerializeField]
	private UnityEngine.UI.Button _nextPageBtn;
	/// <summary> 前ページ </summary>
	[SerializeField]
	private UnityEngine.UI.Button _prevPageBtn;
	/// <summary> メールが存在しなかった際表示するオブジェクト </summary>
	[SerializeField]
	private GameObject _emptyMailText;
	/// <summary> 1000文字以上のメール情報に関する説明文 </summary>
	[SerializeField]
	private Transform _cautionText;

	/// <summary> 現在が何ページ目か </summary>
	private int _currentPage;
	/// <summary> ページ数ここから何ページ目か決定する </summary>
	private int _pageTotal;
	/// <summary> メール数ここからページ数を決定する </summary>
	private int _mailNum;

	/// <summary> メール情報を格納したリスト </summary>
	private List<GameRequest.Mail.MailInfo> _mailInfoList;


	
	/// <summary>
	/// メールボックスを起動し、現在開いている状態に移動する
	/// </summary>
	private void Awake()
	{
		base.Awake();
		_currentPage = 1;
		_pageTotal = 0;
		_mailNum = 0;
		_mailInfoList = new List<GameRequest.Mail.MailInfo>();
		// Only the enumerator is stored here; coFadeOut's body runs when that enumerator is
		// iterated.
		CoPreExitUserProcess = coFadeOut();
	}

	// Use this for initialization
	protected override IEnumerator Start()
	{
		//共通の初期化処理
		yield return base.Start();
		_deleteAllBtn.onClick.AddListener(DeleteAllCallback);
		//データ接続
		_nextPageBtn.onClick.AddListener(() => 
		{
			//_currentPageが_pageTotalより小さいなら＋１、大きいなら、そのまま
			_currentPage = Mathf.Min(++_currentPage, _pageTotal);
			if (_currentPage > _pageTotal)
			{
				return;
			}
			// Requests the page and scrolls to the top. _currentPage is overwritten again from the
			// server's page value in ReloadScrollView.
			StartCoroutine(CoRequestMailInfo(_currentPage, true));
		});
		//データ接続
		_prevPageBtn.onClick.AddListener(() =>
		{
			//_currentPageが１より大きいなら−１、小さいなら、そのまま
			_currentPage = Mathf.Max(--_currentPage, 1);
			if(_currentPage < 1)
			{
				return;
			}
			// Same request as the next button, for the lowered page number.
			StartCoroutine(CoRequestMailInfo(_currentPage, true));
		});
		//データ接続
		yield return CoRequestMailInfo(_currentPage, true);
		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();
	}



	/// <summary> メール送信情報参照 </summary> 
	private IEnumerator CoRequestMailInfo(int sendPage, bool isResetScrollRect)
	{
		ResponseCallback cb = new ResponseCallback();
		// On error the dialog is shown and the current view stays as it was.
		GameRequest.Mail.GetMailList(sendPage, cb.Callback, null, cb.CloseCallback);
		yield return cb.CoWaitForFinish();
		if (cb.isError)
		{
			yield return cb.CoErrorDialog();
			yield break;
		}
		ReloadScrollView(cb, isResetScrollRect);
	}

	/// <summary> 実体化したプレハブの中身を埋める </summary> 
	private void ReloadScrollView(ResponseCallback cb, bool isResetScrollRect)
	{
		// 子要素を全部削除してからすべて再生成する
		ClearScrollViewContent();

		// 受け取ったメールの内容を取り出す
		// メール情報（プレハブ数）を取り出す
		IList mailList = Utils.FindDictionaryValueNested(cb.responseResult, "mail", false) as IList;
		// メール数
		object mailNum = Utils.FindDictionaryValueNested(cb.responseResult, "mail_num", true);
		// 現在のページ数
		object page = Utils.FindDictionaryValueNested(cb.responseResult, "page", true);
		// ページ数
		object pageTotal = Utils.FindDictionaryValueNested(cb.responseResult, "page_total", true);
		
		// MailBox上の必要な箇所をオブジェクトから要素を取り出してキャストしている
		_mailNum = System.Convert.ToInt32(mailNum);
		_currentPage = System.Convert.ToInt32(page);
		// Convert.ToInt32 turns a null value into 0. The clamp below turns page 3 with 2 pages
		// into 2, and with 0 pages the current page becomes 0.
		_pageTotal = System.Convert.ToInt32(pageTotal);
		//現在ページが最大ページよりも大きければ
		_currentPage = System.Math.Min(_currentPage, _pageTotal);
		_mailNumText.text = _mailNum.ToString();
		System.TimeSpan serverTime = new System.TimeSpan();
		var response = cb.response.Response;
		if ( response.ContainsKey("timestamp") )
		{
			// The timestamp is converted to a string and parsed as a long, then taken as TimeSpan
			// ticks. If the key is missing, serverTime stays zero.
			string timestampStr = "" + response["timestamp"];
			long timestamp = long.Parse(timestampStr);
			serverTime = new System.TimeSpan(timestamp);
		}

		// One MailInfo and one node are created per entry, in server order.
		for (int i = 0; i < mailList.Count; i++)
		{
			// お知らせ、申請、招待など情報を取得
			GameRequest.Mail.MailInfo info = new GameRequest.Mail.MailInfo();
			info.Parse(mailList[i], serverTime);
			_mailInfoList.Add(info);
			CreateNode(info);
		}

		//メールが取得できなければ無効にする
		_deleteAllBtn.interactable = ((mailList.Count == 0) ? false : true);
		//メールが取得できなければメール無しのオブジェクトにする
		_emptyMailText.SetActive((mailList.Count == 0) ? true : false);
		//スクロールビューのスクロールバー1.0
		if (isResetScrollRect)
		{
			// A vertical normalized position of 1 is the top of the list.
			_scrollRect.verticalNormalizedPosition = 1.0f;
		}
		//前のページと次ページに行けるかの処理
		UpdatePager();
	}

	/// <summary> 通知の種類によって処理を変更
	/// 文書、申請、表示
	/// </summary>
	private void CreateNode(GameRequest.Mail.MailInfo info)
	{
		//メールの種類によってノードの生成処理を切り替える
		switch (info.type)
		{
			// Each mail type gets different callbacks. A type not listed here gets no node but
			// still stays in _mailInfoList.
			case QmaEnums.MailType.Vendor:
				//お知らせノートを表示
				MailBoxNode.NoticeNode noticeNode = MailBoxNode.NoticeNode.Create(_scrollViewAttach, info);
				noticeNode.cbOnTapDelete = (confirmMsg, resultMsg, ids) => { RequestDeleteWithConfirm(confirmMsg, resultMsg, ids, false); };
				break;
			case QmaEnums.MailType.CircleRequest:
				//申請ノードを表示
				MailBoxNode.RequestNode requestNode = MailBoxNode.RequestNode.Create(_scrollViewAttach, info);
				// A request node reloads the same page after it acts.
				requestNode.cbReload = () => { StartCoroutine(CoRequestMailInfo(_currentPage, true)); };
				requestNode.funcQuizRecord = ShowPlayerQuizRecord;
				break;
			case QmaEnums.MailType.CircleInvite:
				// 招待ノードを表示
				MailBoxNode.InvitationNode invitationNode = MailBoxNode.InvitationNode.Create(_scrollViewAttach, info);
				invitationNode.cbOnTapCircleDetail = ShowCircleDetail;
				break;
			case QmaEnums.MailType.CircleMyRequest:
				//取り消し表示
				RequestCancelNode cancelNode = RequestCancelNode.Create(_scrollViewAttach, info);
				cancelNode.cbOnTapCancel = (confirmMsg, resultMsg, ids) => 
				{
					//音を再生
					SoundPlayer.PlaySe("SD_MODE_SELECT");

					RequestDeleteWithConfirm(confirmMsg, resultMsg, ids, false); 
				};
				break;
		}
	}

	/// <summary> スクロールビューの子要素を削除する </summary> 
	private void ClearScrollViewContent()
	{
		_mailInfoList.Clear();
		// Without an argument, GetComponentsInChildren returns the root and its active
		// descendants, so the root and the caution text are skipped.
		var transforms = _scrollViewAttach.GetComponentsInChildren<Transform>();
		foreach (Transform t in transforms)
		{
			if (t == _scrollViewAttach || t == _cautionText) continue;
			// Destroy only takes effect at the end of the frame. Deactivating first hides old
			// nodes at once, before the new ones are built.
			t.gameObject.SetActive(false);
			Destroy(t.gameObject);
		}
	}

	/// <summary> ページを動かすことが可能かフラグ管理 </summary> 
	private void UpdatePager()
	{
		// With 3 pages, page 2 shows both buttons, page 1 hides previous and page 3 hides next.
		// With 1 page or fewer, both are hidden.
		_currentPageText.text = _currentPage.ToString();
		_maxPageText.text = _pageTotal.ToString();
		//もし最大ページ数が1以下ならページを動かすボタンを無効にする
		if(_pageTotal <= 1)
		{
			//無効にする
			_nextPageBtn.gameObject.SetActive(false);
			_prevPageBtn.gameObject.SetActive(false);
			return;
		}
		//有効にする
		_nextPageBtn.gameObject.SetActive(true);
		_prevPageBtn.gameObject.SetActive(true);
		//現在のページが1で戻るボタンを無効にすまたその逆も同じ
		if (_currentPage == 1)
		{
			_prevPageBtn.gameObject.SetActive(false);
		}
		else if (_currentPage == _pageTotal)
		{
			_nextPageBtn.gameObject.SetActive(false);
		}
	}

	/// <summary> 申請、お知らせフレームを削除をする際のアラート発行 </summary> 
	private void DeleteAllCallback()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");

		// Yes starts the delete-all request; No leaves everything unchanged.
		Dialog dialog = DialogManager.Instance.Create();
		dialog.SetTitle(Dialog.Title.Confirm);
		dialog.SetMessage("招待通知、申請通知を全て削除します\n本当に削除しますか？");
		dialog.AddButtonSetYesNo(() => 
		{
			StartCoroutine(CoRequestDeleteAll());
		}, 
		() => 
		{
			//nothing to do
		});
	}

	/// <summary> 全削除：申請とお知らせ除く </summary> 
	private IEnumerator CoRequestDeleteAll()
	{
		yield return CoRequestDelete(GetMailIdsWithOutNotice(), true, "削除しました");
	}


	/// <summary> お知らせ情報を削除する情報を作成。（お知らせを削除してはいけない） </summary> 
	private List<int> GetMailIdsWithOutNotice()
	{
		// Vendor notices are skipped, and only mails from the loaded page are included. For
		// example, 2 notices and 3 requests give 3 IDs.
		List<int> ids = new List<int>();
		for (int i = 0; i < _mailInfoList.Count; i++)
		{
			//アドミンからのお知らせは削除しない
			if (_mailInfoList[i].type != QmaEnums.MailType.Vendor)
			{
				ids.Add((int)_mailInfoList[i].mail_id);
			}
		}
		return ids;
	}

	/// <summary> いらないメールボックス情報を削除する </summary>
	///  ids 		:	メール情報
	/// message 	:	削除後のメッセージ
	/// isResetScrollRect:	再読み込みしているときに使う。スクロールバーの設定を一番、上にして再描画する
	private IEnumerator CoRequestDelete(List<int> ids, bool isResetScrollRect, string message)
	{
		ResponseCallback cb = new ResponseCallback();
		// The current page is sent along, so the response can refill the list directly.
		GameRequest.Mail.Delete(ids, _currentPage, cb.Callback, null, cb.CloseCallback);
		yield return cb.CoWaitForFinish();
		if (cb.isError)
		{
			//エラーが発生したのでダイアログを開く
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(cb.response, null);
			dialog.AddButtonSetOK(null);
			yield break;
		}
		// The result dialog opens and the list reloads at once, without waiting for OK.
		Dialog dia = DialogManager.Instance.Create();
		dia.SetTitle(Dialog.Title.Confirm);
		dia.SetMessage(message);
		dia.AddButtonSetOK(()=> {

		});
		ReloadScrollView(cb, isResetScrollRect);
	}

	/// <summary> リクエストの内容を確認してから処理をする </summary> 
	private void RequestDeleteWithConfirm(string confirmMessage, string resultMessage, List<int> ids, bool isResetScrollRect)
	{
		// The delete request is sent only after Yes.
		Dialog dialog = DialogManager.Instance.Create();
		dialog.SetTitle(Dialog.Title.Confirm);
		dialog.SetMessage(confirmMessage);
		dialog.AddButtonSetYesNo(() => 
		{
			StartCoroutine(CoRequestDelete(ids, isResetScrollRect, resultMessage));
		}, 
		() => 
		{
			//nothing to do
		});
	}


	/// <summary> サークル詳細表示 </summary> 
	private void ShowCircleDetail(uint circleId)
	{
		//音を再生
		SoundPlayer.PlaySe("SD_MODE_SELECT");
	}

	/// <summary> 対戦結果詳細表示。未実装 </summary> 
	private void ShowPlayerQuizRecord(uint userid)
	{
	}

	/// <summary> フェードアウト処理 </summary> 
	private IEnumerator coFadeOut()
	{
		// Wipes to black, then waits for the wipe to finish.
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}
}
