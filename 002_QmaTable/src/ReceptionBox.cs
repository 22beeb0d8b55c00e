/*
 * Shows the player's presents one page at a time, lets them claim a single present or every
 * present on the page, change category and sort, and view a claim history. Start wires the buttons
 * and loads the first page through RequestPresentsInfo, which hands each reply to ReloadScrollView
 * to rebuild the nodes and the pager. Claims go through CoRequestReceiveInfo. That method sends
 * the current category, sort and page, and the reply redraws the list in place before the
 * character and reward dialogs play in sequence. _categoryType, _sortType and _currentPage are
 * shared by every request and by the check that drops mismatched replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene controller for the present box. Each ReceptionNode it spawns calls back into
/// ReceiveButtonCallback.
/// </summary>
public class ReceptionBox : MyPageSceneBase
{
	/*
	 * @brief スクロールビューのRect
	*/
	[SerializeField]
	private ScrollRect _scrollRect;

	/*
	 * @brief スクロールビューにアタッチするTransform
	*/
	[SerializeField]
	private RectTransform _scrollViewAttach;

	/*
	 * @brief 現在の全体数のテキスト
	*/
	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI _totalNumCText;

	/*
	 * @brief 全体数の最大部分のテキスト
	*/
	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI _totalNumBText;

	/*
	 * @brief 次のページへ進むボタン
	*/
	[SerializeField]
	private Button _nextPageBtn;

	/*
	 * @brief 前のページへ戻るボタン
	*/
	[SerializeField]
	private Button _prevPageBtn;

	/*
	 * @brief 現在のページテキスト
	*/
	[SerializeField]
	private TextMeshProUGUI _currecntPageText;

	/*
	 * @brief 一番最後のページテキスト
	*/
	[SerializeField]
	private TextMeshProUGUI _maxPageText;

	/*
	 * @brief 一括受取のボタン
	*/
	[SerializeField]
	private Button _receptAllBtn;

	/*
	 * @brief 受取履歴を見るボタン
	*/
	[SerializeField]
	private Button _receiveHistoryBtn;

	/*
	 * @brief 受取履歴を閉じるボタン
	*/
	[SerializeField]
	private Button _closeReceiveHistoryBtn;

    /*
     * @brief 空のプレゼント時のテキスト
    */
    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI _emptyPresentText;

    /*
     * @brief 受け取り時の注意テキスト
    */
    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI _TipsText;

    /// <summary>
    /// Opens _sortFilterDialog; the dialog's choice comes back through RequestSort.
    /// </summary>
    [SerializeField]
    private Button _sortButton;

    [SerializeField]
    private SortFilterDialog _sortFilterDialog;

	/*
	 * @brief プレゼントノードプレハブ
	*/
	[Header("node")]
	[SerializeField]
	private ReceptionNode _objReceptionNode;

	/*
	 * @brief 受取履歴のスクロールビュー
	*/
	[Header("history")]
	[SerializeField, ObjNullChecker.NotNull]
	private ScrollRect _historyScrollRect;

	/*
	 * @briefブ 受取履歴が何もない時のテキスト
	*/
	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI _emptyHistoryText;

	/*
	 * @brief 受取履歴の表示テキスト
	*/
	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI _receiveHistoryText;

    /*
     * @brief ソートラベル名テーブル
    */
    Dictionary<string, GameRequest.Present.SortType> _sortLabelTable;

	/*
	 * @brief プレゼントの総数
	*/
	private uint _totalPresentNum;

	/*
	 * @brief 現在のページ数
	*/
	private uint _currentPage;

	/*
	 * @brief 最大のページ数
	*/
	private uint _maxPage;

	/*
	 * @brief プレゼントのカテゴリタイプ
	*/
	private GameRequest.Present.SortCategory _categoryType;

	/*
	 * @brief プレゼントのソートタイプ
	*/
	private GameRequest.Present.SortType _sortType = GameRequest.Present.SortType.Obtain_Descend;

	/*
	 * @brief プレゼントのインスタンスを管理するリスト
	*/
	private List<PresentInfo> _presentInfoList = new List<PresentInfo>();

    /// <summary>
    /// Hides the empty-list label and removes any node objects already placed under the list
    /// content before the first fetch.
    /// </summary>
    protected void Awake()
    {
        base.Awake();

        // Calling the iterator only creates the fade-to-black enumerator; nothing runs until it is
        // iterated.
        CoPreExitUserProcess = this.CoFadeOut();

        _emptyPresentText.gameObject.SetActive(false);

        //  デバッグのためUI上に作っているプレゼントを削除しておく
        Transform[] allChildren = _scrollViewAttach.GetComponentsInChildren<Transform>();
        // GetComponentsInChildren also returns the root itself, and every nested descendant, so
        // the root is skipped and everything else is destroyed.
        foreach (Transform child in allChildren)
        {
            // scrollviewattachは消してはいけない
            if (child.gameObject == _scrollViewAttach.gameObject) continue;

            GameObject.Destroy(child.gameObject);
        }
    }

    /*
	 * @brief 起動時処理
	 * @note 通信開始->起動演出->通信完了待ち->画面フェードアウトの順で行われる
	*/
    protected override IEnumerator Start()
	{
		// Waits for the base start-up, then resets the paging and filter state so that the first
		// request asks for page 1 of all categories, newest first.
		yield return base.Start();

		//  初期化
		_currentPage = 1;
		_maxPage = 0;
		_categoryType = GameRequest.Present.SortCategory.All;
		_sortType = GameRequest.Present.SortType.Obtain_Descend;

		_totalNumCText.text = "0";
		_receptAllBtn.interactable = false;
        _TipsText.text = Master.StringAccessor.Find("RECEPTION_TIPS").str;

        // The page is advanced and then clamped with Mathf.Min. For example, with current 2 and
        // max 3 the result is 3, and with current 3 and max 3 it stays 3.
        _nextPageBtn.onClick.AddListener(
			() =>
			{
				_currentPage = (uint)Mathf.Min(++_currentPage, _maxPage);
				if (_currentPage > _maxPage)
					return;

				StartCoroutine(RequestPresentsInfo(_currentPage, true));
			}
		);

		_prevPageBtn.onClick.AddListener(
			() =>
			{
				// The page is decremented and then clamped to at least 1, so pressing previous on
				// page 1 keeps page 1.
				_currentPage = (uint)Mathf.Max(--_currentPage, 1);
				if (_currentPage < 1)
					return;
				
				StartCoroutine(RequestPresentsInfo(_currentPage, true));
			}
		);

		// Claims every present on the current page in a single request. A null itemName is passed,
		// so the reward dialog is created with auto-delete off.
		_receptAllBtn.onClick.AddListener(
			() =>
			{
				// リストに入ってないならリターン
				if (_presentInfoList.Count <= 0)
					return;
                
                SoundPlayer.PlaySe("SD_MODE_SELECT");

                // IDs come from _presentInfoList, which ReloadScrollView refills, so they match
                // the nodes currently shown.
                var ids = new List<int>();
                for (int i = 0; i < _presentInfoList.Count; i++)
                {
                    ids.Add( (int)_presentInfoList.ToArray()[i].presentId );
                }
                StartCoroutine(CoRequestReceiveInfo(ids, _currentPage, null));
                
			}
		);

		_receiveHistoryBtn.onClick.AddListener(
			() =>
			{
				StartCoroutine(RequestReceiveHistory());
			}
		);

		_closeReceiveHistoryBtn.onClick.AddListener(
			() =>
			{
                SoundPlayer.PlaySe("SD_TEACHER2");
                ClearReceiveHistory();
			}
		);

        _sortButton.onClick.AddListener(
            () => { _sortFilterDialog.PopIn(); }
        );

        // Resolves to whichever RequestSort overload fits the dialog's callback type.
        _sortFilterDialog.callback = this.RequestSort;

        //  受取履歴を消す
        ClearReceiveHistory();

		//  プレゼントの一覧を取得してスクロールビューに追加
		yield return RequestPresentsInfo(_currentPage, true);

        // The screen wipe is removed only after the first page has loaded or its error dialog has
        // closed.
        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();
	}

	/*
	 * @brief プレゼントの一覧を取得
	 * @param sendPage[in] 取得するページ数
	 * @param isResetScrollRect[in] スクロールビューをリセットするかどうか
	*/
	private IEnumerator RequestPresentsInfo(uint sendPage, bool isResetScrollRect)
	{
		// Asks for one page with the current category and sort. The reply echoes these values so
		// that ReloadScrollView can reject it if the selection has changed meanwhile.
		ResponseCallback responseCallback = new ResponseCallback();
		GameRequest.Present.GetPresentList((int)_categoryType, (int)_sortType, (int)sendPage, responseCallback.Callback, null, responseCallback.CloseCallback);

		yield return responseCallback.CoWaitForFinish();

		// On failure the error dialog is awaited and the existing list is left as it was.
		if (responseCallback.isError)
		{
			yield return responseCallback.CoErrorDialog();
			yield break;
		}

		ReloadScrollView(responseCallback, isResetScrollRect);
	}

	/*
	 * @brief スクロールビューのリロード
	 * @param responseCallback[in] 通信から返ってきたデータ
	 * @param isResetScrollRect[in] スクロールビューをリセットするかどうか
	*/
	private void ReloadScrollView(ResponseCallback responseCallback, bool isResetScrollRect)
	{
		// The list is cleared before the reply is checked. A reply whose category_type or
		// sort_type differs from the current selection is then dropped with the list empty.
		ClearScrollViewContent();

		IList presentList = Utils.FindDictionaryValueNested(responseCallback.responseResult, "present_list", false) as IList;
		object presentNum = Utils.FindDictionaryValueNested(responseCallback.responseResult, "present_num", true);
		object category = Utils.FindDictionaryValueNested(responseCallback.responseResult, "category_type", true);
		object sort = Utils.FindDictionaryValueNested(responseCallback.responseResult, "sort_type", true);
		object page = Utils.FindDictionaryValueNested(responseCallback.responseResult, "page", true);
		object pageMax = Utils.FindDictionaryValueNested(responseCallback.responseResult, "page_max", true);

		if((int)_categoryType != Convert.ToUInt32(category))
			return;

		if((int)_sortType != Convert.ToUInt32(sort))
			return;

		//  プレゼント全体数
		_totalPresentNum = presentNum == null ? 0 : Convert.ToUInt32(presentNum);
		// A missing present_num shows as 0.
		_totalNumCText.text = string.Format("{0}", _totalPresentNum.ToString());

        _totalNumBText.text = string.Format("{0}", 1000);

        //  ページ最大数
        _maxPage = pageMax == null ? 0 : Convert.ToUInt32(pageMax);
		// The current page is clamped to the new maximum. If claiming the last present on page 3
		// drops page_max to 2, the page becomes 2; a page_max of 0 makes it 0.
		_currentPage = (uint)Mathf.Min(_currentPage, _maxPage);

		//  持ってるプレゼント一覧を表示
		if(presentList != null)
		{
			for(int i = 0; i < presentList.Count; ++i)
			{
				PresentInfo info = new PresentInfo();
				info.Parse(presentList[i]);

				// One node is instantiated from the template for each entry and parented without
				// keeping world position, so the layout under _scrollViewAttach positions it.
				ReceptionNode node = Instantiate<ReceptionNode>(_objReceptionNode);
				node.SetParam(info, this);
                node.transform.SetParent(_scrollViewAttach, false);

				_presentInfoList.Add( info );
			}
		}

		// A null present_list and an empty one are treated alike: claim-all is disabled and the
		// empty label is shown.
		bool isEmpty = presentList == null || presentList.Count == 0;
		_receptAllBtn.interactable = isEmpty ? false : true;
        _emptyPresentText.gameObject.SetActive(isEmpty ? true : false);

		// After a claim the caller passes false, so the scroll position stays where the player
		// was.
		if(isResetScrollRect)
			_scrollRect.verticalNormalizedPosition = 1f;

        UpdatePager();

        HeaderStatus.SyncUserParameter();
	}

	/*
	 * @brief ページャーの表示更新
	*/
	private void UpdatePager()
	{
		// With _maxPage 3: on page 1 only next is visible, on page 2 both buttons are visible, and
		// on page 3 only previous is visible. A maximum of 0 or 1 hides both buttons.
		_currecntPageText.text = _currentPage.ToString();
		_maxPageText.text = _maxPage.ToString();

		if(_maxPage <= 1)
		{
			_nextPageBtn.gameObject.SetActive(false);
			_prevPageBtn.gameObject.SetActive(false);
		}
		else
		{
			_nextPageBtn.gameObject.SetActive(true);
			_prevPageBtn.gameObject.SetActive(true);

			//  最初のページならprevボタンは非アクティブ
			if(_currentPage == 1)
				_prevPageBtn.gameObject.SetActive(false);
			//  最後のページならnextボタンは非アクティブ
			else if(_currentPage == _maxPage)
				_nextPageBtn.gameObject.SetActive(false);
		}
	}

	/*
	 * @brief スクロールビューのコンテンツをクリア
	*/
	private void ClearScrollViewContent()
	{
		// Emptied together with the nodes so that claim-all never sends IDs of nodes that are
		// gone.
		_presentInfoList.Clear();

		Transform[] allChildren = _scrollViewAttach.GetComponentsInChildren<Transform>();
		foreach(Transform child in allChildren)
		{
			if(child == _scrollViewAttach)
				continue;

			// Destroy only takes effect at the end of the frame, so the node is deactivated first
			// to vanish at once.
			child.gameObject.SetActive(false);
			GameObject.Destroy(child.gameObject);
		}
	}

    /*
	 * @brief ソートボタンのコールバック
	 * @param idx[in] 選択されたインデックス
	*/
    private void SortButtonCallback(int idx)
	{
		// Picking the sort that is already active sends no request. Any other index becomes the
		// sort type and restarts from page 1.
		if((int)_sortType == idx)
			return;

		_sortType = (GameRequest.Present.SortType)idx;
		_currentPage = 1;
		StartCoroutine(RequestPresentsInfo(_currentPage, true));
	}

    /// <summary>
    /// Applies a new category and sort and returns to page 1, because the previous page number may
    /// not exist under the new filter.
    /// </summary>
    public void RequestSort_Impl(GameRequest.Present.SortCategory category, GameRequest.Present.SortType sort)
    {
        this._currentPage = 1;
        this._categoryType = category;
        this._sortType = sort;
        StartCoroutine(RequestPresentsInfo(_currentPage, true));
    }

    /*
	 * @brief 受取ボタンのコールバック
	 * @param[in] presentIds プレゼントのIDリスト
	 * @param[in] itemName プレゼントの名前
	*/
    public void ReceiveButtonCallback(List<int> presentIds, string itemName)
	{
		// Called by a node with its single ID and its displayed name. The non-null name turns on
		// auto-delete in the reward dialog.
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		StartCoroutine(CoRequestReceiveInfo(presentIds, _currentPage, itemName));
	}

	/*
	 * @brief プレゼントを受け取ったことを通知+受け取りダイアログを表示
	 * @param presentIds[in] プレゼントのIDリスト
	 * @param page[in] 受け取り後のページ
	 * @param itemName[in] プレゼントの名前
	*/
	private IEnumerator CoRequestReceiveInfo(List<int> presentIds, uint page, string itemName)
	{
		ResponseCallback responseCallback = new ResponseCallback();
        // Sends the current category, sort and page along with the IDs, so the reply also carries
        // the refreshed present list for that page.
        GameRequest.Present.ReceivePresent(presentIds, _categoryType, _sortType, page, responseCallback.Callback, itemName, responseCallback.CloseCallback);

		yield return responseCallback.CoWaitForFinish();

        // この実装 企画書だと はみ出るなら受け取らない となっているが
        //  ゴミを確実に処分できるようにするため

        if (responseCallback.isError)
        {
            // Any request error is answered with the stack-over confirmation message. The method
            // then ends without reloading the list or showing rewards.
            Dialog dialog = DialogManager.Instance.Create();
            dialog.SetTitle(Dialog.Title.Confirm);
            dialog.SetMessage(Master.StringAccessor.Get("RECEPTION_ITEM_STACK_OVER"));
            dialog.AddButtonSetOK();
            yield break;
        }

        // The list is redrawn from the claim reply itself, without a separate list request and
        // without resetting the scroll position.
        ReloadScrollView(responseCallback, false);

        //  新しいキャラ取得チェック
        List<QmaEnums.CharaId> newcharalist = UtilsEnum.GetCharacterRewardListFromRespons(responseCallback.responseResult);

        //  新しいキャラを取得していたら、演出出力
        if (newcharalist.Count > 0)
        {
            // Each dialog below waits on a flag that only its close callback sets, so the
            // new-student effect, the reward dialog and the character message play one after
            // another.
            bool bOk1 = false;
            NewStudent.Instance.Create(() => { bOk1 = true; });
            yield return new WaitWhile(() => { return !bOk1; });
        }
        //  入手したアイテム表示ダイアログ
        {
            IDictionary resultdic = responseCallback.responseResult;
            if (resultdic != null)
            {
                // The reply dictionary is copied into a Hashtable so that ContainsKey and the
                // indexer can be used on it.
                System.Collections.Hashtable resulthash = new System.Collections.Hashtable(resultdic);
                if (resulthash.ContainsKey("reward_list"))
                {
                    // Single claims pass the node name, and claim-all passes null, so auto-delete
                    // is on only for single claims.
                    bool bautodelete = itemName != null;
                    //  受け取りダイアログの表示
                    bool bOk2 = false;
                    RewardDialog.Instance.Create(resulthash["reward_list"], bautodelete, () => { bOk2 = true; });
                    yield return new WaitWhile(() => { return !bOk2; });
                }
            }
        }
        //  新しいキャラ取得チェック
        if (newcharalist.Count > 0)
        {
            // Runs only when the reply granted new characters, and after the reward dialog has
            // closed.
            bool bOk3 = false;
            OpenCharacterMessage.Instance.Create(newcharalist, () => { bOk3 = true; });
            yield return new WaitWhile(() => { return !bOk3; });

            newcharalist.Clear();
        }
	}

	#region NG処理

	/*
	 * @brief プレゼントを受け取ったことを通知+受け取りダイアログを表示
	 * @param responseCallback[in] 通信から返ってきたデータ
	*/
	private Dialog ShowReceiveDialog(ResponseCallback responseCallback)
	{
		// Turns reward_list into instance data and builds a summary dialog. The caller owns the
		// returned dialog, or gets null when there is nothing to show.
		IList rewardList = Utils.FindDictionaryValueNested(responseCallback.responseResult, "reward_list", false) as IList;
		List<QmaRewardInstanceData> rewardInstanceList = new List<QmaRewardInstanceData>();
		for(int i = 0; i < rewardList.Count; ++i)
		{
			QmaRewardInstanceData instanceData = new QmaRewardInstanceData();
			instanceData.Parse(rewardList[i]);
			rewardInstanceList.Add(instanceData);
		}

		if(rewardInstanceList.Count == 0)
			return null;

        //  文字列の生成
		StringBuilder sb = new StringBuilder();
		// Starts at 1 so that the single-reward branch reports a total of 1 without counting.
		int total = 1;
		// With exactly one reward, the text uses the string in response.UserData. If it is not a
		// string, no dialog is built.
		if(rewardInstanceList.Count == 1)
		{
			// 空のデータが来たら戻る
			string message = responseCallback.response.UserData as string;
			if(message == null)
				return null;

			sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_INDIVIDUAL"), message, rewardInstanceList[0].Num).AppendLine();
			sb.AppendLine();
		}
		else
		{
			// Counts rewards per category. Rewards in any other category are left out of every
			// line and out of total. For example, two fragments and one stone give two lines and a
			// total of 3.
			int frag = 0;
			int avatar = 0;
			int weapon = 0;
			int stone = 0;
			int item = 0;
            int magica = 0;
            for (int i = 0; i < rewardInstanceList.Count; ++i)
			{
				switch(rewardInstanceList[i].Category)
				{
				case QmaEnums.ItemCategory.Fragments:
					frag += 1;
					break;

				case QmaEnums.ItemCategory.Avatar:
					avatar += 1;
					break;

				case QmaEnums.ItemCategory.Weapon:
					weapon += 1;
					break;

				case QmaEnums.ItemCategory.Stone:
					stone += 1;
					break;

				case QmaEnums.ItemCategory.Item:
					item += 1;
					break;

                case QmaEnums.ItemCategory.Magica:
                    magica += 1;
                    break;

            }
			}
			total = frag + avatar + weapon + stone + item + magica;

			if(frag > 0)
				sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_FRAGMENTS"), frag).AppendLine();

			if(avatar > 0)
				sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_AVATAR"), avatar).AppendLine();
            
			if(weapon > 0)
				sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_WEAPON"), weapon).AppendLine();

			if(stone > 0)
				sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_STONE"), stone).AppendLine();

			if(item > 0)
				sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_ITEM"), item).AppendLine();

            if (magica > 0)
                sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_MAGICA"), magica).AppendLine();

            sb.AppendLine().Append(Master.StringAccessor.Get("RECEPTION_RECEIVE_TOTAL"));
		}
		// Both branches end with the bulk result line formatted with total.
		sb.AppendFormat(Master.StringAccessor.Get("RECEPTION_RECEIVE_RESULT_BULK"), total);
		Dialog dialog = DialogManager.Instance.Create();
        dialog.SetTitle(Master.StringAccessor.Get("RECEPTION_RECEIVE_TITLE"));
        dialog.SetMessage(sb.ToString());
		// The OK button closes the dialog itself.
		dialog.AddButtonSetOK(() => { dialog.Exit(); });
		return dialog;
	}

	#endregion

	/*
	 * @brief 受け取り履歴の取得
	*/
	private IEnumerator RequestReceiveHistory()
	{
		// Fetches the full claim history and lays it out under the history view.
		SoundPlayer.PlaySe("SD_MODE_SELECT");

		ResponseCallback responseCallback = new ResponseCallback();
		GameRequest.Present.GetHistory(responseCallback.Callback, null, responseCallback.CloseCallback);

		yield return responseCallback.CoWaitForFinish();

		if (responseCallback.isError)
		{
			yield return responseCallback.CoErrorDialog();
			yield break;
		}

		// The reply is read only when the request succeeded.
		IList receiveList = Utils.FindDictionaryValueNested(responseCallback.responseResult, "receive_list", false) as IList;

		// Each receive_list entry is parsed into a HistoryInfo in server order.
		List<HistoryInfo> historyList = new List<HistoryInfo>();
		for(int i = 0; i < receiveList.Count; ++i)
		{
			HistoryInfo info = new HistoryInfo();
			info.Parse(receiveList[i]);
			historyList.Add(info);
		}

		ShowReceiveHistory(historyList);
	}

	/*
	 * @brief 受け取り履歴の表示
	 * @param historyList[in] 受け取り履歴のリスト
	*/
	private void ShowReceiveHistory(List<HistoryInfo> historyList)
	{
		// With no history, only the empty label is shown and the existing text objects are not
		// touched.
		if (historyList.Count == 0)
		{
			_emptyHistoryText.gameObject.SetActive(true);
			return;
		}

		_emptyHistoryText.gameObject.SetActive(false);

		// _receiveHistoryText is the template line. Every other sibling under its parent is
		// destroyed before the new lines are written.
		GameObject orgObj = _receiveHistoryText.gameObject;

		Transform parent = orgObj.transform.parent;
		for (int i = 0; i < parent.GetChildCount(); ++i)
		{
			GameObject child = parent.GetChild(i).gameObject;
			if (child == orgObj)
				continue;

			child.gameObject.SetActive(false);
			GameObject.Destroy(child.gameObject);
		}

		string format = Master.StringAccessor.Get("RECEPTION_RECEIVE_HISTORY");
		TextMeshProUGUI setText = _receiveHistoryText;

		// The entry is written first, then a clone of the line is made for the next entry. With 3
		// entries the template gets entry 0, the first clone entry 1 and the second clone entry 2.
		// The check on i stops a surplus clone after the last entry.
		for (int i = 0; i < historyList.Count; ++i)
		{
			HistoryInfo info = historyList[i];
			setText.text = string.Format(format, info.name, info.num, info.receiveDate, info.description);

			if (i < historyList.Count - 1)
			{
				GameObject clone = GameObject.Instantiate(orgObj);
				clone.transform.SetParent(orgObj.transform.parent, false);
				setText = clone.GetComponent<TextMeshProUGUI>();
			}
		}
	}

	/*
	 * @brief 受け取り履歴後始末
	*/
	private void ClearReceiveHistory()
	{
		// Scrolls the history to the top, blanks the template line and hides the empty label, so
		// the next display starts from a clean view.
		_historyScrollRect.verticalNormalizedPosition = 1f;

		_receiveHistoryText.text = string.Empty;
		_emptyHistoryText.gameObject.SetActive(false);
	}

    /// <summary>
    /// Overload taking an already-decoded category and sort; it forwards to RequestSort_Impl.
    /// </summary>
    private void RequestSort(GameRequest.Present.SortCategory category, GameRequest.Present.SortType sortType)
    {
        this.RequestSort_Impl(category, sortType);
    }

    /// <summary>
    /// Overload taking index choices from the dialog. It needs at least three elements, and it
    /// reads the first as a category index through category_tbl.
    /// </summary>
    private void RequestSort(int[] selectedIndexes)
    {
        int x = selectedIndexes[0];
        int y = selectedIndexes[1];
        int z = selectedIndexes[2];  // unsed

        System.Collections.Generic.Dictionary<int, GameRequest.Present.SortCategory> category_tbl =
            new Dictionary<int, GameRequest.Present.SortCategory>() {
                { 0, GameRequest.Present.SortCategory.All},
                { 1, GameRequest.Present.SortCategory.Fragments},
                { 2, GameRequest.Present.SortCategory.Avatar},
                { 3, GameRequest.Present.SortCategory.Stone},
                { 4, GameRequest.Present.SortCategory.Weapon},
                { 5, GameRequest.Present.SortCategory.Magica},
            };

        // An index outside 0 to 5 returns at once.
        if (category_tbl.ContainsKey(x) == false)
        { return; }

    }

	/// <summary>
	/// Fades the screen to black and waits until the wipe finishes.
	/// </summary>
	private IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);

		yield return ScreenInfo.WaitWipe();
	}
}
