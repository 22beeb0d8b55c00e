/*
 * Shows the weapons picked for selling as a fixed row of icon slots, with a total count and price.
 * The slots are the children of the icon root: Awake gives each one a click trigger and collects
 * its Image, so the number of children sets the selection cap. Add, Remove and Clear change the
 * ordered list of picked items, and each then calls UpdateDisplay. UpdateDisplay recomputes the
 * totals, fills the slots in list order, and enables the sell and reset buttons only while
 * something is picked. Clicking a filled slot raises OnSellIconClick with that item's info and
 * leaves any removal to the listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using static ObjNullChecker;

public class WeaponListSellPanel : MonoBehaviour
{
	private const string BUTTON_DECIDE_SE = "SD_YES1";
	private const string BUTTON_REMOVE_SE = "SD_NO1";

	[SerializeField, NotNull] [Header("GameObjects")]
	private Text m_textSellCount;			// 売却個数
	[SerializeField, NotNull]
	private Text m_textSellPrice;			// 売却金額
	[SerializeField, NotNull]
	private Button m_buttonSell;			// 売却ボタン
	[SerializeField, NotNull]
	private Button m_buttonReset;			// リセットボタン

	[SerializeField, NotNull]
	private Transform m_transformIconRoot;	// 親
	[SerializeField, NotNull]
	private GameObject m_objHelpMessage;	// 説明文

	[SerializeField, NotNull] [Header("Assets")]
	private Sprite m_emptySprite;			// 空アイコン

	public Button.ButtonClickedEvent OnSell	// 売却ボタン
	{
		get { return m_buttonSell.onClick; }
	}

	public Button.ButtonClickedEvent OnReset // リセットボタン
	{
		get { return m_buttonReset.onClick; }
	}

	public OnSellIconClickEvent OnSellIconClick
	{
		get { return m_onSellIconClick; }
	}

	public int SellCountMax	// 売却個数の上限
	{
		// Equals the number of child slots collected in Awake, so it is 0 until Awake has run.
		get { return m_imageSellItemIcons.Count; }
	}

	public class SellItemInfo
	{
		public ulong serialId;	// 武器ID
		public int price;		// 価格
		public Sprite sprite;	// アイコン
	}

	// 武器アイコンで変数
	public class OnSellIconClickEvent : UnityEvent<SellItemInfo> { }

	private OnSellIconClickEvent	m_onSellIconClick = new OnSellIconClickEvent();
	private List<Image>				m_imageSellItemIcons = new List<Image>();
	/// <summary>
	/// Items fill the slots in the order of this list, starting at slot 0. Removing an item moves
	/// the later items one slot to the left.
	/// </summary>
	private List<SellItemInfo>		m_itemInfos = new List<SellItemInfo>();

	void Awake()
	{
		foreach ( Transform child in m_transformIconRoot )
		{
			EventTrigger trigger = child.gameObject.AddComponent<EventTrigger>();
			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerClick;
			// The sibling index is read when the click happens, so the slot's current position in
			// the hierarchy decides which item is reported.
			entry.callback.AddListener( ( eventData ) => { OnPanelClick( child.GetSiblingIndex() ); } );
			trigger.triggers.Add( entry );
			m_imageSellItemIcons.Add( child.GetComponent< Image >() );
		}
		// This listener makes the reset button empty the panel. ClearEvents removes it along with
		// any others.
		OnReset.AddListener( () =>
		{
			Clear();
		} );
		UpdateDisplay();
	}

	void Start()
	{
		m_buttonSell.onClick.AddListener( () => { SoundPlayer.PlaySe( BUTTON_DECIDE_SE ); } );
		m_buttonReset.onClick.AddListener( () => { SoundPlayer.PlaySe( BUTTON_REMOVE_SE ); } );
	}

	// イベントの削除
	public void ClearEvents()
	{
		OnSell.RemoveAllListeners();
		OnSellIconClick.RemoveAllListeners();
		OnReset.RemoveAllListeners();
	}

	// 0番目のリストに詰めていく
	public void Add( SellItemInfo info )
	{
		// When the panel is full, a red popup is shown and the item is not added. Serial ids are
		// not checked here, so the same weapon can be added twice.
		if ( SellCountMax <= m_itemInfos.Count )
		{
			PopupMessage message = ScreenInfo.CreatePopupMessage();
			message.SetMessage( "同時に売却できる上限を超えています" );
			message.SetColor( PopupMessage.Color.Red );
			return;
		}

		m_itemInfos.Add( info );

		UpdateDisplay();
	}

	// 売却用のシリアルID
	public List< ulong > GetSelectWeaponSerialList()
	{
		List< ulong > list = new List< ulong >();
		foreach( SellItemInfo info in m_itemInfos )
		{
			list.Add( info.serialId );
		}

		return list;
	}

	// 指定要素を削除
	public void Remove( uint serialId )
	{
		// Removes every entry with this serial id, so duplicates go together. When nothing
		// matches, the list stays as it was but the display is still refreshed.
		m_itemInfos.RemoveAll( ( info ) => info.serialId == serialId );
		UpdateDisplay();
	}

	// 全てのアイテムを削除
	public void Clear()
	{
		m_itemInfos.Clear();
		UpdateDisplay();
	}

	// 選択中の武器の数を取得
	public int GetSelectedNum()
	{
		return m_itemInfos.Count;
	}

	// 0番目のリストから削除していく
	private void OnPanelClick( int siblingIdx )
	{
		// Clicks on empty slots, whose index is at or past the item count, are ignored.
		if ( siblingIdx < m_itemInfos.Count )
		{
			OnSellIconClick.Invoke( m_itemInfos[ siblingIdx ] );
		}
	}

	private void UpdateDisplay()
	{
		// Example: items priced 300 and 150 give a shown total of 450 and a count of 2. The clamp
		// shows any negative sum as 0.
		int totalPrice = 0;
		foreach ( SellItemInfo info in m_itemInfos)
		{
			totalPrice += info.price;
		}
		m_textSellPrice.text = UtilsMath.Clamp( totalPrice, 0, int.MaxValue ).ToString();
		m_textSellCount.text = UtilsMath.Clamp( m_itemInfos.Count, 0, int.MaxValue ).ToString();

		// アイコン更新
		for ( int i = 0; i < m_imageSellItemIcons.Count; i++ )
		{
			// Slots past the item count get the empty sprite, which also clears icons left behind
			// by removed items.
			if ( m_itemInfos.Count <= i )
			{
				m_imageSellItemIcons[ i ].sprite = m_emptySprite;
			}
			else
			{
				m_imageSellItemIcons[ i ].sprite = m_itemInfos[ i ].sprite;
			}
		}

		// 要素いっこでもボタンをtrueに
		if ( 0 < GetSelectedNum() )
		{
			m_buttonSell.interactable = true;
			m_buttonReset.interactable = true;

			m_objHelpMessage.SetActive( false );
		}
		else
		{
			m_buttonSell.interactable = false;
			m_buttonReset.interactable = false;

			m_objHelpMessage.SetActive( true );
		}
	}
}
