/*
 * Event exchange shop screen built on ShopChangeBase. Start reads the event cache for open state
 * and end date, places story buttons along the point gauge from the scenario master, and wires the
 * quest and detail buttons. It then fetches the merchandise list, reveals the screen and hands
 * over to base.Start. Update steps at most one dialog enumerator per frame through m_coDialog, and
 * refetches the list whenever m_flagUpdateList is set. Purchases go through CoDialog. ExecCallback
 * handles the reply, shows a notification and sets the refresh flag.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

using static ObjNullChecker;

public class ShopChangeEvent : ShopChangeBase
{
	// Inspectorの表示名に「 」をいれないこと！（外部ファイルから編集するため）
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textPoint;
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textPointGoal;
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textQuest;
	[SerializeField]
	[NotNull]
	UnityEngine.UI.Button m_buttonQuest;
	[SerializeField]
	[NotNull]
	UnityEngine.UI.Button m_buttonDetail;
	[SerializeField]
	[NotNull]
	QMAGauge m_gaugePoint;

	[SerializeField]
	[NotNull]
	ShopChangeEventStory m_buttonStoryBase;
	[SerializeField]
	[NotNull]
	RectTransform m_rectTransformbuttonStory;
	[SerializeField]
	[NotNull]
	RectTransform m_rectTransformGauge;
	
	string	m_itemNameUnit = "個";
	uint	m_itemNumGoal = 0;
	public uint m_itemNum = 100;
	public uint m_itemTotal = 300;

	System.DateTime m_endTime = new System.DateTime(0);

	string m_result;

	uint m_dispLayout = 1;

	bool m_flagUpdateList;

	System.Collections.Generic.List<ShopChangeEventStory> m_listStoryButton = new List<ShopChangeEventStory>();

	IEnumerator	m_coDialog;

	bool m_isOpenQuest = true;
	bool m_isOpenChange = true;
	bool m_isFirstAccess = false;

	/// <summary>
	/// Waits for MerchandiseList. On error it shows the error dialog and stops, leaving
	/// m_listExchange untouched. Otherwise it rebuilds the list from the nested "shop/refresh"
	/// value and redraws the display and the item nodes.
	/// </summary>
	private IEnumerator updateExchangeList()
	{
		ResponseCallback responseCallBack = new ResponseCallback();
		GameRequest.Shop.MerchandiseList( 0, responseCallBack.Callback, null, responseCallBack.CloseCallback );
		yield return responseCallBack.CoWaitForFinish();
		if (responseCallBack.isError) {
			yield return responseCallBack.CoErrorDialog();
			yield break;
		}

		m_listExchange.Clear();

		System.Collections.IList shop_list = Utils.FindDictionaryValueNested( responseCallBack.responseResult, "shop/refresh", false ) as System.Collections.IList;
		if (shop_list != null) {
			foreach( System.Object result_shop in shop_list ) {
				IDictionary<string, System.Object> info = result_shop as Dictionary<string, System.Object>;
				uint n_layout = 0;
				// Items are read only from shop entries that carry layout_id, and each item is
				// tagged with it. Any key missing on an item leaves that ExchangeParam field at
				// its default. A value that does not parse throws.
				if (info.ContainsKey( "layout_id" )) {
					n_layout = System.UInt32.Parse( info["layout_id"] + "" );
					if (info.ContainsKey( "item_list" )) {
						System.Collections.IList item_list = info["item_list"] as IList;
						if (item_list != null) {
							foreach( System.Object result_item in item_list ) {
								ExchangeParam param = new ExchangeParam();
								Dictionary<string, object> info_item = result_item as Dictionary<string, object>;
								param.layout_id = n_layout;
								param.exParam = null;

								if (info_item.ContainsKey( "category" )) {
									param.itemCategory = (QmaEnums.ItemCategory)int.Parse( info_item["category"] + "" );
								}
								if (info_item.ContainsKey( "id" )) {
									param.idx = uint.Parse( info_item["id"] + "" );
								}
								if (info_item.ContainsKey( "item_id" )) {
									param.id = uint.Parse( info_item["item_id"] + "" );
								}
								if (info_item.ContainsKey( "num" )) {
									param.num = uint.Parse( info_item["num"] + "" );
								}
								if (info_item.ContainsKey( "cost_type" )) {
									param.costType = uint.Parse( info_item["cost_type"] + "" );
								}
								if (info_item.ContainsKey( "cost" )) {
									param.cost = uint.Parse( info_item["cost"] + "" );
								}
								if (info_item.ContainsKey( "is_limit" )) {
									param.isLimit = bool.Parse( info_item["is_limit"] + "" );
								}
								if (info_item.ContainsKey( "limit_type" )) {
									param.limitType = int.Parse( info_item["limit_type"] + "" );
								}
								if (info_item.ContainsKey( "limit_num" )) {
									param.limitNum = int.Parse( info_item["limit_num"] + "" );
								}
								if (info_item.ContainsKey( "remain_count" )) {
									param.remainCount = int.Parse( info_item["remain_count"] + "" );
								}
								if (info_item.ContainsKey( "start_time" )) {
									param.startTime = System.DateTime.Parse( info_item["start_time"].ToString() );
								}
								if (info_item.ContainsKey( "end_time" )) {
									param.endTime = System.DateTime.Parse( info_item["end_time"].ToString() );
								}

								m_listExchange.Add( param );
							}
						}
					}
				}
			}
		}


		updateDisp();
		initSellList();

		yield return null;
	}

	/// <summary>
	/// Opens the detail page full screen. The close callback sets bOk, which the WaitWhile
	/// predicate checks.
	/// </summary>
	private IEnumerator CoDialogDetailWebView(string url)
	{
		bool bOk = false;
		SingletonBehaviour<WebviewManager>.Instance.Open(url, "詳細"
			, WebviewManager.WindowType.FullScreen, () =>
			{
				bOk = true;
			});
		yield return new WaitWhile(()=>{return !bOk;});
		yield return null;
	}

	/// <summary>
	/// The first line is the localized remaining-time text with the end date as "MM/dd HH時". The
	/// second line is the name of item 101 with m_itemNum. The gauge gets m_itemTotal, and every
	/// story button re-checks its unlock state against that same total.
	/// </summary>
	private void updateDisp()
	{
		var item = Master.ItemAccessor.Find( 101 );
		m_textPoint.text = string.Format( Master.StringAccessor.Get( "EVENT_QUEST_REMAIN_DAY" ), m_endTime.ToString( "MM/dd HH時" ) ) + "\n";
		m_textPoint.text += item.name + ":" + m_itemNum.ToString() + m_itemNameUnit;
		m_gaugePoint.value = (float)m_itemTotal;
		foreach( ShopChangeEventStory story in m_listStoryButton ) {
			story.SetCostTotal( m_itemTotal );
		}
	}

	private void OnExitButtonPush()
	{
		System.Action closeCallback = () =>
				{
					Exit();		// 開いてたシーンを閉じて1個前のシーンに戻る
				};
		closeCallback();
	}

	IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
		yield return ScreenInfo.WaitWipe();
	}

	/// <summary>
	/// The fade-out coroutine and the back-button handler are set before base.Awake runs.
	/// </summary>
	private void Awake()
	{
		CoPreExitUserProcess = CoFadeOut();
		SetBackButtonEvent( OnExitButtonPush );
		base.Awake();
	}

	protected override IEnumerator Start()
	{
		// Reads event entry 1. If it is missing, quest and shop stay open by their defaults and
		// the end time becomes the current server time.
		QmaEventListInstanceData evtData = ResponseCacheBase<EventListCache>.Instance.Find( 1 );
		System.DateTime timeNow = ServerTime.GetDateTime;
		if (evtData != null) {
			m_isOpenChange = evtData.IsOpenShop( timeNow );
			m_isFirstAccess = evtData.IsFirstAccess;
			m_isOpenQuest = evtData.IsOpenQuest( timeNow );
			m_endTime = evtData.ShopEndDate;
		}else{
			m_endTime = ServerTime.GetDateTime;
		}

		if (!m_isOpenChange) {
			OnExitButtonPush();
		}

		// The node template is hidden here; initSellList enables it only while cloning.
		m_nodeItem.gameObject.SetActive(false);
		// A tap starts the detail page only when no dialog enumerator is running, so repeated taps
		// don't restart it.
		m_buttonDetail.onClick.AddListener(() => {
			SoundPlayer.PlaySe( "SD_TOUCH" );
			if (m_coDialog == null) {
				string uri = Utils.CombineUri("tutorial/interrupt.php?id=" + 10).ToString();
				m_coDialog = CoDialogDetailWebView(uri); 
			}
		});

		// The goal is the largest need_open among all scenarios. Example: need_open values 100,
		// 250 and 500 give a goal of 500. The button for 250 then sits halfway along the gauge.
		var listEventSc = Master.EvEventScenarioAccessor.GetListSortedByNeedOpen();
		List<ShopChangeEventStory.StoryInfo> storyInfoList = new List<ShopChangeEventStory.StoryInfo>();
		foreach( var scenario_detail in listEventSc ) {
			if (m_itemNumGoal < scenario_detail.need_open) {
				m_itemNumGoal = scenario_detail.need_open;
			}
		}

		foreach( var scenario_detail in listEventSc ) {
			var param = new ShopChangeEventStory.StoryInfo();
			param.scenarioId = scenario_detail.scenario_id;
			param.needCost = scenario_detail.need_open;
			param.goalCost = m_itemNumGoal;
			// Since isRead is set true here, unlocked story buttons show no badge, and CoStoryPlay
			// is called with bFirst false.
			param.isRead = true;

			storyInfoList.Add( param );
		}

		foreach( var storyInfo in storyInfoList) {
			GameObject clone = (GameObject)UnityEngine.Object.Instantiate( m_buttonStoryBase.gameObject );
			clone.transform.SetParent( m_rectTransformbuttonStory, false  );
			clone.SetActive( true );
			var cloneStory = clone.GetComponent<ShopChangeEventStory>();
			storyInfo.goalCost = m_itemNumGoal;
			cloneStory.Init( m_rectTransformGauge, this, storyInfo );
			m_listStoryButton.Add( cloneStory );
		}

		m_textPointGoal.text = m_itemNumGoal.ToString() + m_itemNameUnit;

		// The quest button switches MyPage to the WorldMap sub-scene with openList true, and does
		// nothing when no MyPage instance exists.
		if (m_isOpenQuest) {
			m_buttonQuest.onClick.AddListener( () => {
				string subScene = string.Empty;
				object arg = null;

				Hashtable hash = new Hashtable();
				hash.Add("openList", true);
				arg = hash;
				subScene = "WorldMap";

				if (MyPage.instance != null) {
					MyPage.instance.SetSubSceneState(subScene, arg);
				}
			});
			var item = Master.ItemAccessor.Find( 101 );
			m_textQuest.text = string.Format( Master.StringAccessor.Get("SHOP_EVENT_QUEST"), item.name );
		} else {
			m_buttonQuest.gameObject.SetActive( false );
		}

		// The gauge range is 0 to goal, set before updateDisp writes the value.
		m_gaugePoint.maxValue = (float)m_itemNumGoal;
		m_gaugePoint.minValue = 0;

		// The screen wipes out only after the exchange list is fetched and the nodes are built.
		// base.Start runs last.
		updateDisp();
		yield return updateExchangeList();
		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();
		yield return base.Start();
	}

	protected override void Update()
	{
		// On first access the detail page is opened once, replacing any pending dialog enumerator.
		if (m_isFirstAccess) {
			string uri = Utils.CombineUri("tutorial/interrupt.php?id=" + 10).ToString();
			m_coDialog = CoDialogDetailWebView(uri); 
			m_isFirstAccess = false;
		}

		if (m_flagUpdateList) {
			StartCoroutine(updateExchangeList());
			m_flagUpdateList = false;
		}

		// The dialog enumerator is advanced by hand, one MoveNext per frame. Clearing it when it
		// ends lets CallCoDialog and the detail button start a new one.
		if (m_coDialog != null) {
			if (!m_coDialog.MoveNext()) {
				m_coDialog = null;
			}
		}
		base.Update();
	}

	/// <summary>
	/// Destroys the previous nodes, then clones the template once per exchange entry with the
	/// user's Magica. The template is enabled during cloning so the clones start active. All nodes
	/// share one CostParam with the small icon of item 101 and the unit text.
	/// </summary>
	private void initSellList()
	{
		var userData = ResponseCacheBase<UserDataCache>.Instance.Get();

		if (m_listNodeItem.Count > 0) {
			foreach( var item in m_listNodeItem ) {
				GameObject.Destroy( item.gameObject );
			}
		}
		m_listNodeItem.Clear();

		m_nodeItem.gameObject.SetActive( true );

		var param = new CostParam();
		param.spriteIcon = IconUtility.reward.GetSpriteFromId( IconUtility.IconSize.Small, QmaEnums.ItemCategory.Item, 101 );
		param.unitName = m_itemNameUnit;

		foreach (var item in m_listExchange) {
			GameObject clone = (GameObject)UnityEngine.Object.Instantiate( m_nodeItem.gameObject );
			clone.transform.SetParent( m_transformNodeRoot, false  );
			var node = clone.GetComponent<ShopChangeNode>();
			node.Init( this, userData.Magica, item, param );
			m_listNodeItem.Add( node );
		}
		SwitchSellList( m_dispLayout );

		m_nodeItem.gameObject.SetActive( false );
	}

	/// <summary>
	/// Every node gets the layout number through SetActive2 first. SetOrderLast is then called in
	/// list order in a second pass.
	/// </summary>
	public override void SwitchSellList( uint no ) {
		m_dispLayout = no;

		foreach (ShopChangeNode node in m_listNodeItem) {
			node.SetActive2( m_dispLayout );
		}

		foreach (ShopChangeNode node in m_listNodeItem) {
			node.SetOrderLast();
		}
	}

	private void onTapFinish()
	{
		m_flagUpdateList = true;

		foreach (ShopChangeNode node in m_listNodeItem) {
			node.SetActive2( 0 );
		}
	}

	/// <summary>
	/// An error response shows a dialog whose OK calls Exit. On success the header is synced and
	/// the m_result text, set in CoDialog before the request, is posted as a notification. The list
	/// refresh is then left to the next Update.
	/// </summary>
	private void ExecCallback( RequestParameter _parameter )
	{
		if( QmaRequest.IsErrorResponse( _parameter ) )
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas( _parameter, null );
			dialog.AddButtonSetOK( () =>{ Exit(); } );
			return;
		}

		HeaderStatus.SyncUserParameter();

		SingletonBehaviour<GameNotification>.Instance.Request( m_result );

		m_flagUpdateList = true;
	}

	private IEnumerator CoDialog(ExchangeParam param)
	{
		var userData = ResponseCacheBase<UserDataCache>.Instance.Get();
		// Item-category entries get a number dialog that passes limitNum as the upper count, and a
		// purchase is sent only when it is not closed. Other categories get a yes/no dialog with a
		// reward thumbnail and always buy a count of 1.
		if (param.itemCategory == QmaEnums.ItemCategory.Item) {
			var item = Master.ItemAccessor.Find( param.id );
			SingletonBehaviour<DialogNumber>.Instance.CreateFromDetail( item, 1, 0, (uint)param.limitNum, (bool isClose, uint cnt) => {
				if (!isClose) {
					m_result = string.Format( Master.StringAccessor.Get( "SHOP_RESULT_CHANGE" ), item.name, cnt );
					GameRequest.Shop.Purchase( param.idx, cnt, ExecCallback, null, (RequestParameter _parameter) =>{Exit();} );
				}
			} );
		}else{
			var mes = Master.StringAccessor.Get( "SHOP_CONFIRM" );
			var dialog = Dialog.Create( this.gameObject );
			dialog.SetTitle( Dialog.Title.Confirm );
			dialog.SetMessage( mes );
			dialog.AddButtonSetYesNo();
			var thumb = Thumbnail.Factory.CreateRewardThumbnail( m_nodeItem.m_thumbPos, param.itemCategory, param.id, 0, param.num, false, true, param.exParam );
			thumb.thumbnailNameVisible = true;
			dialog.AddUserContentsForThumbnail( thumb );
			// Because Update drives this by MoveNext, the loop re-checks the selection once per
			// frame.
			while (!dialog.IsSelected()) {
				yield return new WaitForEndOfFrame();
			}
			if (dialog.GetSelectedButton() == Dialog.Button.Yes) {
				m_result = string.Format( Master.StringAccessor.Get( "SHOP_RESULT_CHANGE" ), thumb.thumbnailName, 1 );
				GameRequest.Shop.Purchase( param.idx, 1, ExecCallback, null, (RequestParameter _parameter) =>{Exit();} );
			}
		}

		yield return null;
	}

	/// <summary>
	/// The touch sound plays even when a dialog is already running and the tap is ignored.
	/// </summary>
	public override void CallCoDialog( ExchangeParam param )
	{
		SoundPlayer.PlaySe( "SD_TOUCH" );
		if (m_coDialog == null) {
			m_coDialog = CoDialog( param );
		}
	}


	/// <summary>
	/// Wipes to black and waits for the sync, runs the Story sub-scene until its callback fires,
	/// then wipes back. Only on a first read does it send ReadScenario, and it throws if that
	/// request fails.
	/// </summary>
	public IEnumerator CoStoryPlay( QmaTableTypes.EvEventScenarioDetail scenario_detail, bool bFirst )
	{
		bool bStoryEnd = false;

		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
		yield return new WaitWhile( () => { return !ScreenInfo.IsWipeSync(); } );

		var args = new Story.Args();
		args.eventScenarilDetail = scenario_detail;
		AddSubScene( "Story", args, _userData =>
		{
			bStoryEnd = true;
		} );
		yield return new WaitWhile( () => { return !bStoryEnd; } );

		ScreenInfo.WipeOut();
		yield return new WaitWhile( () => { return !ScreenInfo.IsWipeSync(); } );

		if (bFirst) {
			ResponseCallback cbReadScenario = new ResponseCallback();
			GameRequest.EventItemDrop.ReadScenario( scenario_detail.scenario_id, cbReadScenario.Callback, null, cbReadScenario.CloseCallback );
			yield return cbReadScenario.CoWaitForFinish();

			if (cbReadScenario.isError) {
				throw new System.Exception( "ストーリー終了エラー" );
			}
		}

		yield return null;
	}
}
