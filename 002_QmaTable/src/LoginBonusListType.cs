/*
 * Drives the login bonus screen as two nested coroutine state machines. CoLoginBonusListTypeMain
 * checks m_currentState every frame. In SetLoginBonusCount it copies the bonus IDs from
 * LoginBonusListTypeCache, then either moves to StartScene or exits when there are none.
 * CoStartScene then shows one bonus at a time. SetData picks the entry at m_loginBonusSceneCount,
 * SetScrollItem rebuilds the scrolling day list, SetOtherItem fills the total-login and
 * speech-bubble panels, and the view is centred on today's item. Button presses page through
 * SetNextItemInfo, which after the last page raises m_bNextSceneStart and advances
 * m_loginBonusSceneCount, so the inner loop loads the next bonus or leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// ログインボーナス表示
/// </summary>
public class LoginBonusListType : MyPageSceneBase
{
	/// <summary> ログインボーナスの状態 </summary>
	public enum LoginBonusListTypeState
	{
		/// <summary>
		/// This member is 0, the enum default, so a new component starts in this state without any
		/// assignment.
		/// </summary>
		SetLoginBonusCount = 0,			// ログインボーナスの数を設ける
		StartScene,						// シーン開始
		/// <summary>
		/// CoLoginBonusListTypeMain only yields in this state and the two below, so the main loop
		/// idles until the state changes.
		/// </summary>
		StateWait,						// 状態待機
		SetNextScene,					// 次シーンをセットする
		SceneEnd,						// シーン終了
	}

	[SerializeField, ObjNullChecker.NotNull, Header( "GameObjects" )]
	private GameObject m_titleObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Text m_titleText = null;
	
	[SerializeField, ObjNullChecker.NotNull]
	private Text m_titleDate = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Transform m_listRootObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_listItemObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button m_listUpRightButton = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button m_listUpLeftButton = null;

	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_todayObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Image m_todayItemImage = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TMPro.TextMeshProUGUI m_todayItemNumTextMeshPro = null;
	
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_fukidashiObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Text m_fukidashiText01 = null;
	
	[SerializeField, ObjNullChecker.NotNull]
	private Text m_fukidashiText02 = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Text m_fukidashiText03 = null;

	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_tuusanDispObject = null;
	
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_tuusanItemObject = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Text m_tuusanItemText01 = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Text m_tuusanItemText02 = null;


	[SerializeField, ObjNullChecker.NotNull]
	private ScrollRectAdsorbEx m_itemScrollRect = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button m_nextButton = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button m_allSkipButton = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Animator m_animator = null;

	/// <summary>
	/// m_itemIndex counts pages 0 to 2 for SetNextItemInfo; m_todayDate is the current bonus's
	/// 1-based Step and is used as today's index plus one.
	/// </summary>
	private uint m_step;
	private int m_bonusNum;
	private int m_TodaybonusCount;
	private uint m_todayDate;
	private int m_tuusanLoginDate;

	private List<Sprite> m_itemSpriteList;
	private List<uint> m_itemNumList;
	private int m_itemIndex;
	private PageState m_pageState;
	private bool m_bTotalBonusGet;
	/// <summary> 表示ログインボーナスのGameObject </summary>
	private List<GameObject> m_bonusItemList;
	/// <summary> 取得したログインボーナスから必要な情報を入れておく </summary>
	private List<LoginBonusItemInfo> m_bonusItemInfo;
	/// <summary> 受信したログインボーナスのリスト </summary>
	private List<QmaLoginBonusListInstanceData> m_loginBonusList;
	
	private Sprite m_todayItemSprite;
	private uint m_todayItemNum;

	/// <summary> ログインボーナスのリソース </summary>
	public QmaLoginBonusListInstanceData InstanceData;
	/// <summary> ログインボーナスデータ </summary> 
	private QmaLoginBonusListInstanceData m_loginBonusData;
	/// <summary> ログインボーナスのIDを入れる </summary>
	private List<uint> m_loginBonusIdList;

	/// <summary> ログイン開始からの日付 </summary>
	private uint m_nowUserStep;
	/// <summary> アイテム数 </summary>
	private int m_itemCount;

	/// <summary> 状態 </summary>
	private LoginBonusListTypeState m_currentState;
	/// <summary> ログインボーナスの数 </summary>
	private int m_loginBonusNum;
	/// <summary> ログインボーナスを見た回数 </summary>
	private int m_loginBonusSceneCount;
	/// <summary> 他に表示するシーンがあるか </summary>
	private bool m_bNextSceneStart;

	
	/// <summary>
	/// ログインボーナス表示ページのコンテンツ数 1大枠　2アイテム詳細　3通算成功時アイテム詳細
	/// </summary>
	public enum PageState
	{
		/// <summary> 1大枠 </summary>
		First = 0,
		/// <summary> 2アイテム詳細 </summary>
		Second,
		/// <summary> 3通算成功時アイテム詳細 </summary>
		Third,
	}

	/// <summary>
	/// Inner states of CoStartScene. The normal flow is SetBonusInfo, then SetCenterTarget, then
	/// PlayScene, then NexctSceneSet, which returns to SetBonusInfo or goes to ExitScene.
	/// </summary>
	private enum ListTypeSceneState
	{
		SetBonusInfo = 0,
		PlayScene,
		SetCenterTarget,
		NexctSceneSet,
		ExitScene,
	}

	private void Awake()
	{
		// CoStartScene creates these lists again, so this only covers access before the scene
		// starts.
		m_bonusItemList = new List<GameObject>();
		m_itemSpriteList = new List<Sprite>();
		m_itemNumList = new List<uint>();
		base.Awake();
	}

	// Use this for initialization
	protected override IEnumerator Start()
	{
		// The base start-up must finish before the state loop starts polling.
		yield return base.Start();
		//ボーナス表示の開始
		StartCoroutine( CoLoginBonusListTypeMain() );
	}

	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// ログインボーナスの状態にあわせて
	/// 表示を切り替える
	/// </summary>
	/// <param name="state">Login bonus list type state.</param>
	private void SetLoginBonusListTypeState( LoginBonusListTypeState state )
	{
		m_currentState = state;
	}

	/// <summary>
	/// ログインボーナスの数を取得する
	/// </summary>
	public void GetOpenLoginBonusListType()
	{
		// The IDs keep the cache order, and SetData indexes them with m_loginBonusSceneCount, so
		// this order decides the display order.
		m_loginBonusNum = ResponseCacheBase<LoginBonusListTypeCache>.Instance.List.Count;

		m_loginBonusIdList = new List<uint>();

		for ( int i = 0; i < m_loginBonusNum; i++ )
		{
			m_loginBonusIdList.Add( ResponseCacheBase<LoginBonusListTypeCache>.Instance.List[i].LoginBonusID );
		}

		// With zero bonuses the screen exits at once; otherwise the outer loop sees StartScene
		// after its next yield.
		if ( m_loginBonusNum != 0 )
		{
			SetLoginBonusListTypeState( LoginBonusListTypeState.StartScene );
		}
		else
		{
			Exit();
		}
	}

	/// <summary>
	/// ログインボーナス表示開始
	/// </summary>
	public void StartLoginBonusScene()
	{
		// Starts the same state loop that Start launches.
		StartCoroutine( CoLoginBonusListTypeMain() );
	}

	/// <summary>
	/// ボーナス表示を制御
	/// </summary>
	private IEnumerator CoLoginBonusListTypeMain()
	{
		// The loop never ends by itself; it runs until the coroutine is stopped along with the
		// component.
		while ( true )
		{
			switch ( m_currentState )
			{
				//ボーナスの数を更新
				case LoginBonusListTypeState.SetLoginBonusCount:
					GetOpenLoginBonusListType();
					break;
				case LoginBonusListTypeState.StartScene:
					// CoStartScene keeps looping while the state is StartScene, so the outer loop
					// waits here until that state changes.
					yield return StartCoroutine( CoStartScene() );
					break;
				case LoginBonusListTypeState.StateWait:
					break;
				case LoginBonusListTypeState.SetNextScene:
					break;
				case LoginBonusListTypeState.SceneEnd:
					break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// 通算の取得情報があるか
	/// </summary>
	private void SetTotalLoginBonus()
	{
		//通算ログインの情報があるかどうか
		m_bTotalBonusGet = false;

		// The flag becomes true if any bonus has master type 0; for example, types {1, 0, 1} give
		// true.
		for ( int i = 0; i < m_loginBonusIdList.Count; i++ )
		{
			if ( Master.LoginBonusAccessor.Find( m_loginBonusIdList[i] ).type == 0u )
			{
				m_bTotalBonusGet = true;
			}
		}

		//通算があればプレハブを表示
		m_tuusanDispObject.SetActive( m_bTotalBonusGet );
	}

	/// <summary>
	/// 各シーンの遷移状態
	/// </summary>
	/// <returns>The start scene.</returns>
	private IEnumerator CoStartScene()
	{
		// Each call starts again from SetBonusInfo, so the first bonus's data is loaded before
		// anything is centred.
		var state = ListTypeSceneState.SetBonusInfo;
		
		//ボーナス表示のGameObjectを保存するためのリストを初期化
		m_bonusItemList = new List<GameObject>();
		m_itemSpriteList = new List<Sprite>();
		m_itemNumList = new List<uint>();

		
		//次へボタン
		m_nextButton.onClick.AddListener( SetNextItemInfo );
		//全部見るボタン
		m_allSkipButton.onClick.AddListener
			( () => 
				{
					SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");	//選ぶ音を再生
					Exit();
				} 
		);
		//右移動ボタン
		m_listUpRightButton.onClick.AddListener( TouchRightButton );
		//左移動ボタン
		m_listUpLeftButton.onClick.AddListener( TouchLeftButton );

		while ( m_currentState == LoginBonusListTypeState.StartScene )
		{
			switch ( state )
			{
				//ボーナス表示の数量が変化した場合はここからはじめる
				case ListTypeSceneState.SetBonusInfo:
					//貰っているボーナスの情報を入手する
					SetData();
					//ボーナス表示を行う
					SetScrollItem();
					//ボーナス表示のほかの情報を入手する
					SetOtherItem();

					// On the next frame the view centres on today's item. m_todayDate is 1-based,
					// so step 3 targets m_bonusItemList[2].
					state = ListTypeSceneState.SetCenterTarget;
					break;
				//ボーナス表示の中心を調整
				case ListTypeSceneState.SetCenterTarget:
					//今日受け取るアイテムを最初に表示するように中央にもってくる
					m_itemScrollRect.SetTargetImmediate( m_bonusItemList[(int)m_todayDate - 1].transform);

					//ページ開く音再生
					SoundPlayer.PlaySe("SD_LOGIN_BONUS1");

					state = ListTypeSceneState.PlayScene;
					break;
				//メインの表示
				case ListTypeSceneState.PlayScene:
					//次へ表示を行っていいか
					if ( m_bNextSceneStart == true )
					{
						// SetNextItemInfo sets this flag. Clearing it here makes one flag raise
						// cause exactly one transition.
						m_bNextSceneStart = false;
						// m_loginBonusSceneCount has already been incremented by SetNextItemInfo.
						// With 2 bonuses, a count of 1 reloads for index 1, and a count of 2 leads
						// to ExitScene.
						state = ListTypeSceneState.NexctSceneSet;
					}

					break;
				//次への表示を設定する
				case ListTypeSceneState.NexctSceneSet:
					//ボーナスがまだあるか
					if ( m_loginBonusNum > m_loginBonusSceneCount )
					{
						//ボーナスがまだ残っているので次へ
						state = ListTypeSceneState.SetBonusInfo;
					}
					else
					{
						//ボーナスがもうない
						state = ListTypeSceneState.ExitScene;
					}
					break;
				//ログインボーナス表示から抜ける
				case ListTypeSceneState.ExitScene:
					Exit();
					break;

			}
			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// 貰しているボーナスの情報を入手
	/// </summary>
	private void SetData()
	{
		// Depends on m_loginBonusSceneCount being below the ID count, which the NexctSceneSet
		// comparison keeps true. The bonus's Step becomes today's day number.
		m_loginBonusData = ResponseCacheBase<LoginBonusListTypeCache>.Instance.Find( m_loginBonusIdList[m_loginBonusSceneCount] );
		m_todayDate = m_loginBonusData.Step;
	}

	/// <summary>
	/// ボーナス情報を表示
	/// </summary>
	private void SetScrollItem()
	{
		// Destroy is deferred to the end of the frame, but clearing the list means indexes refer
		// only to the new items.
		foreach ( Transform tr in m_listRootObject )
		{
			Destroy( tr.gameObject );
		}
		m_bonusItemList.Clear();

		//ログイン開始日からの日付
		m_nowUserStep = m_loginBonusData.Step;
		// Each reward row becomes one item, and row i stands for day i + 1.
		List<QmaTableTypes.LoginBonusRewardDetail> detailList = new List<QmaTableTypes.LoginBonusRewardDetail>();
		//ログインボーナスの報酬を入手するリスト、4ライフなど
		detailList = Master.LoginBonusRewardAccessor.FindLoginBonusToRewardId(Master.LoginBonusAccessor.Find(m_loginBonusData.LoginBonusID).reward_id);

		for ( int i = 0; i < detailList.Count; i++ )
		{
			//プレハブを生成しリストに追加しておく
			m_bonusItemList.Add( Instantiate( m_listItemObject ) );
			//スクロールビューの子にする
			m_bonusItemList[i].transform.SetParent( m_listRootObject, false );
			m_bonusItemList[i].SetActive( true ); //プレハブを表示
			//プレハブの情報を入手
			LoginBonusListPrefub bonusListPrefub = m_bonusItemList[i].GetComponent<LoginBonusListPrefub>();

			//リストから情報を取得
			//表示する画像
			string path = string.Empty;
			// The icon path comes from the row's category type and ID at medium size.
			path = IconUtility.reward.GetPath(IconUtility.IconSize.Medium, detailList[i].category_type,detailList[i].category_id);
			var reward = AbUtil.CreateResourceDefault<Sprite>(path);
			bonusListPrefub.ItemImage = reward;
			//過去のアイテム取得情報かどうかを書き出す
			if ( i + 1 < m_todayDate )
			{
				// Days before today are marked as already received; with today at step 3, items 0
				// and 1 are marked.
				bonusListPrefub.GetItem = true;
			}
		
			//アイテムの数、4とか
			bonusListPrefub.ItemNum = detailList[i].num;
			//ログインしてから何日目か
			bonusListPrefub.Date = detailList[i].step;
			//もし今日のアイテムなら今日の情報として画像、と数と保存しておく
			//保持するログインボーナスはすべて表示
			//アイテムはログインボーナスの日付を過ぎたら取得可能にする
			if ( m_todayDate == ( i + 1 ) )
			{
				// Only the item at index m_todayDate - 1 is stored as today's reward, which makes
				// it the first entry of both the sprite list and the number list.
				m_todayItemSprite = reward;
				m_todayItemNum = detailList[i].num;
				m_itemSpriteList.Add( reward );
				m_itemNumList.Add( detailList[i].num );
			}
		}
	}

	/// <summary>
	/// 通算ログインのアイテム情報
	/// </summary>
	private void SetOtherItem()
	{
		//通算の情報があるか
		m_tuusanDispObject.SetActive( m_bTotalBonusGet );
		//通算ログイン情報があるか機内チェック
		SetTotalLoginBonus();

		// When a type-0 bonus exists, the total-login panel shows the reward row looked up with
		// step 1 for this bonus's reward_id.
		if ( m_bTotalBonusGet )
		{
			//ログインボーナスの情報を取得
			LoginBonusListPrefub bonusListPrefub = m_tuusanItemObject.GetComponent<LoginBonusListPrefub>();
			//ログインボーナスの報酬を取得
			QmaTableTypes.LoginBonusRewardDetail rete = new QmaTableTypes.LoginBonusRewardDetail();
			rete = Master.LoginBonusRewardAccessor.Find( Master.LoginBonusAccessor.Find( m_loginBonusData.LoginBonusID ).reward_id, 1, 1 );
			//表示する画像

			string path = "SceneData/Icon/medium/item_time.png";
			path = IconUtility.reward.GetPath(IconUtility.IconSize.Medium, rete.category_type,rete.category_id);
			var reward = AbUtil.CreateResourceDefault<Sprite>(path);
			bonusListPrefub.ItemImage = reward;
			//アイテムの数
			bonusListPrefub.ItemNum = rete.num;
			//ログインしてから何日目か
			bonusListPrefub.Date = rete.step;
			//通算ログインの情報を取得
			m_tuusanItemText01.text = m_loginBonusData.LoginBonusTitle;
			// The second line of the total-login text is left blank.
			m_tuusanItemText02.text = string.Empty;
			//スプライトと数をリストに格納する
			m_itemSpriteList.Add( reward );
			m_itemNumList.Add( rete.num );
		}
		else
		{
		}

		//吹き出しの情報
		//今日のアイテムの最初のアイテムの詳細を表示するからここで入手した情報を渡す
		m_todayItemImage.sprite = m_todayItemSprite;
		// The count is shown with a "×" prefix; 4 becomes "×4".
		m_todayItemNumTextMeshPro.text = "×" + m_todayItemNum.ToString();
		m_fukidashiText01.text = m_loginBonusData.LoginBonusTitle;
		//期間の情報
		SetDate( m_loginBonusData );

		//次追加するアイテムの情報、未定の場合は次もよろしくなど
		//アイコン画像を置いておく
		string nextPath = "SceneData/Icon/medium/item_time.png";
		var reward1 = AbUtil.CreateResourceDefault<Sprite>(nextPath);
		SetNextLoginBonusItemInfo();
		// Only a sprite is added for the next item; m_itemNumList gets no matching number.
		m_itemSpriteList.Add( reward1 );
	}

	/// <summary>
	/// 次追加される予定のアイテム
	/// </summary>
	private void SetNextLoginBonusItemInfo()
	{
		//ログイン何日目情報
		uint nextNum = m_nowUserStep + 1;
		// nextNum is today's step plus one. If it is larger than the number of reward rows, for
		// example 8 with 7 rows, the completion message is shown. Otherwise the row for that step
		// gives a category_id, which is looked up directly in the item master to get the name.
		List<QmaTableTypes.LoginBonusRewardDetail> detailList = Master.LoginBonusRewardAccessor.FindLoginBonusToRewardId( Master.LoginBonusAccessor.Find( m_loginBonusData.LoginBonusID ).reward_id );
		//もしカウント数がログインボーナスより多かった場合達成文を表示
		if ( nextNum > detailList.Count )
		{
			//ログイン達成
			m_fukidashiText03.text = "ログイン達成！次もよろしくね！";
		}
		else
		{
			//ログインボーナスの報酬を取得
			QmaTableTypes.LoginBonusRewardDetail rete = new QmaTableTypes.LoginBonusRewardDetail();
			rete = Master.LoginBonusRewardAccessor.Find( Master.LoginBonusAccessor.Find( m_loginBonusData.LoginBonusID ).reward_id, nextNum, 1 );
			//リストに格納されているボーナス報酬から次に取得する予定のアイテムのIDを取得
			uint id = rete.category_id;
			//報酬IDからマスタより取得する
			string name = Master.ItemAccessor.Find( id ).name;
			//用意しているコメントテキストを表示
			m_fukidashiText03.text = "次は" + name + "をプレゼント！\n必ず手に入れようね！";
		}
	}

	/// <summary>
	/// ログインボーナスの期間を入れる
	/// </summary>
	/// <param name="itemData">Item data.</param>
	private void SetDate( QmaLoginBonusListInstanceData itemData )
	{
		// Both ends are formatted as year年month月day日 followed by ToShortTimeString, which follows
		// the current culture. Month 3, day 5 gives 3月5日 with no zero padding.
		int year;
		int month;
		int day;
		string time;
		string dateStart;

		//開始日時
		year = itemData.StartDate.Year;
		month = itemData.StartDate.Month;
		day = itemData.StartDate.Day;
		time = itemData.StartDate.ToShortTimeString();
		dateStart = year + "年" + month + "月" + day + "日" + time;
		
		//終了日時
		year = itemData.EndDate.Year;
		month = itemData.EndDate.Month;
		day = itemData.EndDate.Day;
		time = itemData.EndDate.ToShortTimeString();
		string dateEnd = year + "年" + month + "月" + day + "日" + time;

		m_titleDate.text = "期間：" + dateStart + "～" + dateEnd;
	}

	/// <summary>
	/// スクロールビューで右にスクロールする処理
	/// </summary>
	private void TouchRightButton()
	{
		// The reward list is fetched again on each tap. It comes from the same reward_id as
		// m_bonusItemList, so its count matches the built items, and the last index stops the
		// move.
		int index = m_itemScrollRect.GetCurrentIndex();
		List<QmaTableTypes.LoginBonusRewardDetail> detailList = Master.LoginBonusRewardAccessor.FindLoginBonusToRewardId( Master.LoginBonusAccessor.Find( m_loginBonusData.LoginBonusID ).reward_id );
		//音を再生
		SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT" );

		//ボーナスの最後の要素でない場合は処理を実行する
		if ( index < detailList.Count - 1 )
		{
			m_itemScrollRect.SetTarget( m_bonusItemList[index + 1].transform );
		}
	}

	/// <summary>
	/// スクロールビューで左にスクロールする処理
	/// </summary>
	private void TouchLeftButton()
	{
		// Index 0 is the first item, so the left move stops there.
		int index = m_itemScrollRect.GetCurrentIndex();
		//音を再生
		SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT" );
		//ボーナスの最初の要素でない場合は処理を実行する
		if ( index > 0 )
		{
			m_itemScrollRect.SetTarget( m_bonusItemList[index - 1].transform );
		}
	}

	/// <summary>
	/// 次のページに進む
	/// もし今日の報酬がすでに開かれているようだったら次ページ
	/// </summary>
	private void SetNextItemInfo()
	{
		// With a total-login bonus, presses go from index 1 (moreTodayItem) to index 2 (nextItem)
		// to index 3. Without one, the first press also skips index 2, so the second press reaches
		// 3. The total-login page is skipped, and each bonus takes two presses.
		m_itemIndex ++;

		if ( m_itemIndex < 3 )
		{
			//通算ボーナスのある状況
			if ( m_bTotalBonusGet )
			{
				//今日のボーナスのすぐあとのページかどうか
				if ( m_itemIndex < 2 )
				{
					//すぐあとなら次ページで退避
					m_animator.SetTrigger( "moreTodayItem" );
				}
				else
				{
					//すぐあとじゃなかったら少し離れているので次ページを表示
					m_animator.SetTrigger( "nextItem" );
				}
			}
			else
			{
				//通算ボーナスがない
				//次ページなのでページを移動し
				m_animator.SetTrigger( "nextItem" );
				//通算ボーナスがない場合は次のページまで飛ばす
				m_itemIndex++;
			}
		}

		//3ループ目
		if ( m_itemIndex == 3 )
		{
			// At index 3 the pages wrap. The counter resets to 0, and the flag plus the raised
			// scene count are read by CoStartScene's NexctSceneSet.
			m_animator.SetTrigger( "moreTodayItem" );
			m_itemIndex = 0;
			//次ログインボーナスを表示する準備を行う
			m_bNextSceneStart = true;
			//ログインボーナスを何回見たかを記録しておく
			m_loginBonusSceneCount++;
		}

		//ページをめくる音再生
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
	}
}
