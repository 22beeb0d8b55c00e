/*
 * Drives one entry of a scrolling weapon list. SetData takes a server weapon instance, stores its
 * master detail, and writes price, level and lock state into the UI. It also clears the icon and
 * equip state, and picks Remove mode when the weapon id is 0 or Normal mode otherwise. The icon
 * sprite is fetched only when the scroll rect reports that the node entered the viewport: an
 * iterator is created, Update advances it, and a loaded flag stops a second fetch until the next
 * SetData. The chosen layout size is stored and reapplied through animator triggers on every
 * OnEnable, and leaving the viewport stops drawing for the whole subtree.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QMAListView;
using QmaEnums;
using QmaTableTypes;
using static ObjNullChecker;
using GameObjectExtensions;

public class WeaponListNode : QMAListViewNode
	, IOnScrollRectIntersectNotifyHandler
{
	/// <summary>
	/// Sound effect key played by the listener that Awake adds to OnSelect, so every selection of
	/// this node plays it.
	/// </summary>
	private const string BUTTON_SELECT_SE = "SD_QUIZ_GENRE_SELECT";

	// グラフィック
	[SerializeField, NotNull] [Header("GameObjects")]
	private GameObject m_objRemoveMode;			// 売却モード
	[SerializeField, NotNull]
	private GameObject m_objSelected;			// 売却リスト選択中マーク
	[SerializeField, NotNull]
	private GameObject m_objSelectedBase;		// 売却リスト選択中マーク（回転しっぱなしのマーク）
	[SerializeField, NotNull]
	private Button m_buttonSelect;				// 売却選択ボタン
	[SerializeField, NotNull]
	private DisabledButtonEvent m_disabledButtonEventSelect;
	[SerializeField, NotNull]
	private Animator m_animatorLayout;			// レイアウト変更アニメーター
	[SerializeField, NotNull]
	private GameObject m_objStatus;				// ステータスエリア
	[SerializeField, NotNull]
	private GameObject m_objEquipIcon;			// 装備中アイコン
	[SerializeField, NotNull]
	private Image m_imageEquipIconFace;			// 装備しているキャラのフェイス
	[SerializeField, NotNull]
	private Text m_textEquipNow;				// 今誰かにつけられてます
	[SerializeField, NotNull]
	private GameObject m_objLockIcon;			// ロック中アイコン
	[SerializeField, NotNull]
	private Image m_imageLockIcon;				// ロック中の画像
	[SerializeField, NotNull]
	private Text m_textPrice;                   // 売却ゴールド額テキスト
	[SerializeField, NotNull]
	private GameObject m_objPrice;				// 売却ゴールド額
	[SerializeField, NotNull]
	private Text m_textWeaponLevel;				// 武器のレベルテキスト
	[SerializeField, NotNull]
	private Image m_imageWeapon;				// 武器アイコン
	[SerializeField, NotNull]
	private Text m_textAtk;                     // 攻撃力
	[SerializeField, NotNull]
	private Text m_textDef;                     // 防御力
	[SerializeField, NotNull]
	private Text m_textAct;                     // 行動回数
	[SerializeField, NotNull]
	private WeaponListSkillSlots m_skillSlots;	// 武器のスキルスロット

	/// <summary>
	/// Exposes the event raised when the select button is clicked while disabled, so callers can
	/// react to taps on an entry that cannot be chosen.
	/// </summary>
	public DisabledButtonEvent.OnClickDisabledEvent OnClickDisabledSelect { get { return m_disabledButtonEventSelect.OnClickDisabled; } }
	public WeaponListSkillSlots SkillSlots { get { return m_skillSlots; } }

	public QmaWeaponInstanceData InstanceData { get { return m_instanceData; } }		// サーバーの武器データ
	public WeaponDetail WeaponDetail { get { return m_weaponDetail; } }					// キャッシュされた武器マスター情報
	/// <summary>
	/// The setter goes through SetMode, so assigning Mode also switches the remove overlay and the
	/// status area, not just the stored value.
	/// </summary>
	public eMode Mode { get { return m_mode; } set { SetMode( value ); } }				// モード
	/// <summary>
	/// The equipped state is read back from the icon's active flag, not from a separate field, so
	/// anything that toggles that object also changes this value.
	/// </summary>
	public bool Equipped { get { return m_objEquipIcon.activeSelf; } set { m_objEquipIcon.SetActive( value ); } }	// 装備中か
    public bool PriceDisp { set { m_objPrice.SetActive( value ); } }						// 売却ゴールド額表示・非表示
	/// <summary>
	/// Assigning null hides the image object instead of drawing an empty sprite, and any non-null
	/// sprite shows it again.
	/// </summary>
	public Sprite Icon { get { return m_imageWeapon.sprite; } set { m_imageWeapon.sprite = value; if ( value == null ) { m_imageWeapon.gameObject.SetActive( false ); } else { m_imageWeapon.gameObject.SetActive( true ); } } }

	// 各種パラメータ
	public uint Price { get { return InstanceData.SellPrice; } }							// 売却額
	public uint WeaponLevel { get { return InstanceData.level; } }							// 武器のレベル
	/// <summary>
	/// Reads the master detail stored last by SetDataDetail, not the server instance, so the two
	/// can differ if SetDataDetail is called on its own.
	/// </summary>
	public WeaponType WeaponType { get { return WeaponDetail.category; } }					// 武器のカテゴリ（海賊とか魔女とか）
	public uint Attack { get { return InstanceData.Atk; } }									// 攻撃力
	public uint Deffence { get { return InstanceData.Def; } }								// 防御力
	public uint Tec { get { return InstanceData.Tec; } }									// テク
	public uint WeaponId { get { return InstanceData.WeaponId; } }							// 武器のID
	public ulong WeaponSerialId { get { return InstanceData.SerialId; } }					// インスタンスデータのID
	public bool Active { get { return gameObject.activeSelf; } set { gameObject.SetActive( value ); } }		// 表示・非表示
	
	public enum eMode
	{
		Normal,
		Remove,
	};

	public enum eSize
	{
		Thumbnail,
		Small,
		Middle,
		Large,
	};

	/// <summary>
	/// Starts as an empty instance, so the parameter properties read from this default object until
	/// SetData runs.
	/// </summary>
	private QmaWeaponInstanceData m_instanceData = new QmaWeaponInstanceData();		// サーバーの武器データ
	private QmaTableTypes.WeaponDetail m_weaponDetail = default( WeaponDetail );     // キャッシュされた武器マスター情報
	private eMode m_mode;					// 現在のモード
	/// <summary>
	/// Large is the default, and OnEnable reapplies the stored size, so a size set while the node
	/// was inactive takes effect once it is shown.
	/// </summary>
	private eSize m_size = eSize.Large;		// 現在のレイアウトサイズ
	/// <summary>
	/// SetData clears this flag and CoIconLoad sets it. IconLoadStart creates a new load only while
	/// it is false.
	/// </summary>
	private bool m_bIconLoaded = false;
	/// <summary>
	/// Update advances this iterator one MoveNext per frame and drops it once it has finished.
	/// </summary>
	private IEnumerator m_coIconLoad;
	/// <summary>
	/// Kept only so GetEquippedChara can return it. SetData resets it to Invalid when the node is
	/// given a new weapon.
	/// </summary>
	private CharaId m_equippedCharaId = CharaId.Invalid;
	
	/// <summary>
	/// Clears the icon and the equip mark so a new node shows nothing until data arrives, and hooks
	/// up the select sound.
	/// </summary>
	void Awake()
	{
		base.Awake();

		Icon = null;
		Equipped = false;
		OnSelect.AddListener( () =>
		{
			SoundPlayer.PlaySe( BUTTON_SELECT_SE );
		} );
	}

	void OnEnable()
	{
		SetSize( m_size );
	}


	// 武器マスター情報のセット
	public void SetDataDetail( QmaTableTypes.WeaponDetail detail )
	{
		m_weaponDetail = detail;
	}
	
	// サーバー武器データのセット
	public void SetData( QmaWeaponInstanceData data )
	{
		// The node can be reused for another weapon, so the equip owner, icon and loaded flag from
		// the previous weapon are reset here.
		m_equippedCharaId = CharaId.Invalid;
		m_instanceData = data;
		SetDataDetail( data.Detail );
		// Makes the icon for the new weapon load the next time the node enters the viewport.
		m_bIconLoaded = false;
		Equipped = false;
		m_textPrice.text = data.SellPrice.ToString();
		m_textWeaponLevel.text = data.level.ToString();
		m_imageLockIcon.gameObject.SetActive( data.Locked );
		
		Icon = null;

		// 空撃ちの武器を選択できないように
		if ( data.WeaponId == 0 )
		{
			SetMode( eMode.Remove );
		}
		else
		{
			SetMode( eMode.Normal );
		}
	}

	// ステータスエリア表示・非表示
	public void SetStatusVisible( bool bVisible )
	{
		m_objStatus.SetActive( bVisible );
	}

	// 攻撃力セット
	public void SetAtk( uint atk )
	{
		m_textAtk.text = atk.ToString();
	}

	// 防御力セット
	public void SetDef( uint def )
	{
		m_textDef.text = def.ToString();
	}

	// 行動回数セット
	public void SetAct( uint act )
	{
		m_textAct.text = act.ToString();
	}

	// 武器を装備中のキャラの指定
	public void SetEquipedChara( CharaId charaId )
	{
		m_equippedCharaId = charaId;

		// With Invalid, the face sprite is cleared and only the bare label is shown. Otherwise the
		// character's name from the master table goes on a line above the label.
		if ( charaId == CharaId.Invalid )
		{
			m_imageEquipIconFace.sprite = null;
			m_textEquipNow.text = "装備中";
		}
		else
		{
			m_imageEquipIconFace.sprite = IconUtility.charaPin.GetSpriteFromId( IconUtility.IconSize.Medium, charaId );
			m_textEquipNow.text = Master.CharacterAccessor.Find( charaId ).name + "\n装備中";
		}
	}

	// 武器を装備中のキャラを取得
	public CharaId GetEquippedChara()
	{
		return m_equippedCharaId;
	}

	// モードのセット
	private void SetMode( eMode mode )
	{
		m_mode = mode;
		// An unlisted mode value is still stored but leaves the visuals unchanged.
		switch ( mode )
		{
			case eMode.Normal: // 通常
				m_objRemoveMode.SetActive( false );
				SetStatusVisible( true );
				break;
			case eMode.Remove: // 売却
				m_objRemoveMode.SetActive( true );
				SetStatusVisible( false );
				break;
			default:
				break;
		}
	}

	// レイアウトサイズのセット（アニメーションで対応。小さいモードの時に不要なものを非表示にし、大きいモードで表示。
	public void SetSize( eSize mode )
	{
		m_size = mode;
		// Each size fires its own animator trigger. Only Thumbnail hides the skill slots, equip
		// face and lock icon; the other three sizes turn them back on.
		switch ( mode )
		{
			case eSize.Thumbnail: // 更にちっちゃいやつ
				m_animatorLayout.SetTrigger( "TH" );
				m_skillSlots.gameObject.SetActive( false );
				m_imageEquipIconFace.gameObject.SetActive( false );
				m_objLockIcon.SetActive( false );
				break;
			case eSize.Small: // ちっちゃいやつ
				m_animatorLayout.SetTrigger( "SS" );
				m_skillSlots.gameObject.SetActive( true );
				m_imageEquipIconFace.gameObject.SetActive( true );
				m_objLockIcon.SetActive( true );
				break;
			case eSize.Middle: // 中くらいのやつ
				m_animatorLayout.SetTrigger( "S" );
				m_skillSlots.gameObject.SetActive( true );
				m_imageEquipIconFace.gameObject.SetActive( true );
				m_objLockIcon.SetActive( true );
				break;
			case eSize.Large:	// 大きいやつ
				m_animatorLayout.SetTrigger( "L" );
				m_skillSlots.gameObject.SetActive( true );
				m_imageEquipIconFace.gameObject.SetActive( true );
				m_objLockIcon.SetActive( true );
				break;
		}
	}

	/// <summary>
	/// Called when the node becomes visible in the scroll rect. It starts the lazy icon load and
	/// turns drawing back on for every graphic under the node.
	/// </summary>
	public void OnScrollRectViewportEnter()
	{
		IconLoadStart();
		gameObject.SetGraphicsEnableRecursively( true );	// Visible状態にしておく
	}
	/// <summary>
	/// Stops drawing while off screen but keeps the icon and loaded flag, so entering the viewport
	/// again does not load the icon again.
	/// </summary>
	public void OnScrollRectViewportExit()
	{
		gameObject.SetGraphicsEnableRecursively( false );	// 描画しないようにオフにしておく
	}

	private void Update()
	{
		// Steps the icon iterator by hand instead of using StartCoroutine. When MoveNext returns
		// false the reference is dropped, so later frames skip this work.
		if ( m_coIconLoad != null )
		{
			if ( !m_coIconLoad.MoveNext() )
			{
				m_coIconLoad = null;
			}
		}
	}

	public void IconLoadStart()
	{
		// After a load has finished, further viewport entries do nothing until SetData clears the
		// flag. A second call before the iterator has run replaces it with a new one.
		if ( !m_bIconLoaded )
		{
			m_coIconLoad = CoIconLoad();
		}
	}

	private IEnumerator CoIconLoad()
	{
		// A detail with weapon id 0 has no icon. The icon is hidden and still marked as loaded, so
		// the load is not tried again.
		if ( WeaponDetail.weapon_id == 0 )
		{
			Icon = null;
			m_bIconLoaded = true;
			yield break;
		}

		// The iterator has no yield before this fetch, so the whole load runs in the first
		// MoveNext call, in a single frame.
		Icon = IconUtility.weapon.GetSpriteFromId( IconUtility.IconSize.Large, WeaponDetail.weapon_id );
		m_bIconLoaded = true;
	}

	public void SetEnableSelectIcon( bool bEnable )
	{
		m_objSelected.SetActive( bEnable );
		// Turning the selected mark off also turns off the rotating base mark. Turning it on
		// leaves the base mark alone; SetEnableBaseSelectIcon turns that on separately.
		if( bEnable == false )
		{
			m_objSelectedBase.SetActive( bEnable );
		}
	}
	public void SetEnableBaseSelectIcon( bool bEnable )
	{
		m_objSelectedBase.SetActive( bEnable );
	}
	/// <summary>
	/// The list view calls this for multi-select. Deselecting goes through SetEnableSelectIcon, so
	/// it also hides the base mark.
	/// </summary>
	public override void OnMultiselected( bool selected )
	{
		SetEnableSelectIcon( selected );
	}

	/// <summary>
	/// Reapplies the visibility that belongs to the current mode.
	/// </summary>
	private void UpdateDisplay()
	{
		SetMode( m_mode );
	}
}
