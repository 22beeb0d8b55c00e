/*
 * Drives one fragment card thumbnail in a list view, showing level, price, rank stars, equip pin,
 * status values, tips and selection marks for one QmaFragmentsData. Static factories pick the base
 * prefab by rarity and an icon sprite by size. They work either synchronously or through two
 * asynchronous loads that meet in a shared Hashtable before the instance is set up and passed to a
 * callback. Layout size goes through Animator triggers, applied at once when active or caught up
 * in Update. ResetFragmentsDisp must create the level gauge before SetData or SetLvGauge can fill
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameObjectExtensions;

public class FragmentsThumbnailPrefub
	: QMAListView.QMAListViewNode , IOnScrollRectIntersectNotifyHandler
{
	//------------------------------------
	// data
	//------------------------------------
	private enum FragmentsRank
	{
		/// <summary>
		/// These values match the integer Rank stored on the fragment data; SetFragmentsRank
		/// compares against them to choose a star texture.
		/// </summary>
		Rank1 = 1,
		Rank2 = 2,
		Rank3 = 3,
	}

	/// <summary>
	/// This is the icon resolution used by GetThumbnailPrefubFilePath: S selects the _th_s suffix
	/// and SS selects the _th_ss suffix.
	/// </summary>
	public enum Size
	{
		S = 1,
		SS = 2,
	}

	//------------------------------------
	// member
	//------------------------------------
	[SerializeField] [ObjNullChecker.NotNull][Header("GameObjects")] private GameObject m_fragmentsObj;
	[SerializeField] [ObjNullChecker.NotNull] private Button m_buttonSelect;
	[SerializeField] [ObjNullChecker.NotNull] private Image m_cardImage;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_selectedMark;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_selectedLostMark;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_levelObj;
	/// <summary>
	/// This field is not marked NotNull, and every gauge method below returns early when it is
	/// unassigned.
	/// </summary>
	[SerializeField] private QMAGauge m_levelExpGauge;
	[SerializeField] [ObjNullChecker.NotNull] private Transform m_levelGaugeExpRoot;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_levelText;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_priceObj;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_priceText;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_equipObj;
	[SerializeField] [ObjNullChecker.NotNull] private Image m_equipIcon;
	[SerializeField] [ObjNullChecker.NotNull] private Image m_rankImage;
	
	/// <summary>
	/// This is optional: the LvUp setter does nothing when it is unassigned.
	/// </summary>
	[SerializeField] private GameObject m_LevelUpObj;
	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_statusObj;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_statusHpText;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_statusAtkText;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_statusDefText;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_statusPowText;

	[SerializeField] [ObjNullChecker.NotNull] private Animator m_animatorLayout;

	[SerializeField] [ObjNullChecker.NotNull] private GameObject m_TipsObj;
	[SerializeField] [ObjNullChecker.NotNull] private Text m_TipsText;

	// input flags
	private bool	m_bDataInputed = false;
	private bool	m_bIconLoaded = false;

	// UI display flags
	private bool	m_bDispFragmentsStatus = false;
	/// <summary>
	/// This is the requested layout. It differs from m_layoutCurrentMode until SetLayoutMode
	/// applies it, and Update checks for that difference every frame.
	/// </summary>
	[SerializeField] private FragmentsList.FragmentsLayoutSize	m_layoutMode;
	/// <summary>
	/// This is the layout last applied through the Animator. Because it starts at Small, a
	/// serialized m_layoutMode with any other value fires its trigger on the first active Update.
	/// </summary>
	private FragmentsList.FragmentsLayoutSize	m_layoutCurrentMode	= FragmentsList.FragmentsLayoutSize.Small;

	// fragments data
	private QmaFragmentsData	m_instanceData	= new QmaFragmentsData();
	private QmaEnums.CharaId	m_equippedCharaId	= QmaEnums.CharaId.Invalid;

	// レベルゲージ
	private QMAGaugeExp			m_levelGaugeExp;
	/// <summary>
	/// These gauge values are kept by StartGaugeCoroutine when the node is inactive and cannot
	/// start a coroutine; m_bGaudeFlag marks them as pending.
	/// </summary>
	private QMAGauge.MultiValueSet[]			m_valueSets = null;
	private float m_gaugeExtendTime = 0f;
	private bool m_bGaudeFlag = false;

	//---------------------------------
	// method
	//---------------------------------
	public UnityEngine.UI.Button.ButtonClickedEvent		OnTouchBaseFragments { get { 	return m_buttonSelect.onClick;	} }
	public uint		FragmentsId { get { 	return m_instanceData.FragmentsId;	} } 
	public ulong	FragmentsSerialId { get { 	return m_instanceData.SerialId;	} } 
	public uint		Price { get {	return m_instanceData.SellPrice;	} }
	/// <summary>
	/// These setters only toggle objects and keep no state, so PriceDisp and LevelDisp cannot be
	/// read back.
	/// </summary>
	public bool		PriceDisp { set { m_priceObj.SetActive( value ); } }
	public bool		LevelDisp { set { m_levelGaugeExpRoot.gameObject.SetActive( value ); } }
	public bool		Active { get { return this.gameObject.activeSelf;	}	set { this.gameObject.SetActive( value );	} }

	public bool LvUp
	{
		set
		{
			if( null == m_LevelUpObj )	return;
			m_LevelUpObj.SetActive( value );
		}
	}
	
	public bool Status
	{
		set
		{
			m_statusObj.SetActive( value );
		}
	}
	
	/// <summary>
	/// This only decides whether SetLayoutMode shows or hides the status panel; setting it does not
	/// change the panel at once.
	/// </summary>
	public bool DispStatusFlag
	{
		set
		{
			m_bDispFragmentsStatus = value;
		}
	}
	
	public bool Rank
	{
		set
		{
			m_rankImage.gameObject.SetActive( value );
		}
	}
	
	public bool Tips
	{
		set
		{
			m_TipsObj.gameObject.SetActive( value );
		}
	}

	public Sprite	Icon { get { return m_cardImage.sprite;	} 	set {	m_cardImage.sprite = value;	} }
	public FragmentsList.FragmentsLayoutSize LayoutMode { set { SetFragmentsLayoutMode( value ); } }
	public QmaFragmentsData InstanceData { get { return m_instanceData; } }
	
	/// <summary>
	/// The equip marker is hidden on creation, and SetData hides it again for each new data.
	/// </summary>
	public void Awake()
	{
		base.Awake();
		Equipped = false;
	}

	//---------------------------------
	// 生成用static
	//---------------------------------
	public static string GetFragmentsPrefubThumbnailPath( QmaEnums.Rarity rarity )
	{
		// The card base prefab path is built from the rarity; for example Rare gives
		// SceneData/Common/Card_R_th.prefab. Any rarity not listed keeps the Normal prefab name.
		string strRoot = "SceneData/Common/";
		string strExtension = ".prefab";
		
		string prefubName = "Card_N_th";
		
		string strResult = string.Empty;
		switch( rarity )
		{
		case QmaEnums.Rarity.Normal: prefubName = "Card_N_th"; break;
		case QmaEnums.Rarity.Rare: prefubName = "Card_R_th"; break;
		case QmaEnums.Rarity.SuperRare: prefubName = "Card_SR_th"; break;
		// カードレアリティ統一対応	2016.06.28
		case QmaEnums.Rarity.SuperSuperRare: prefubName = "Card_SSR_th"; break;
		case QmaEnums.Rarity.UltimateRare: prefubName = "Card_UR_th"; break;
			
		}
		
		strResult = strRoot + prefubName + strExtension;
		return strResult;
	}

	/// <summary>
	/// This prefab is used when there is no fragment data: SceneData/Common/EmptySlot.prefab.
	/// </summary>
	public static string GetFragmentsEmptyPath()
	{
		string strRoot = "SceneData/Common/";
		string strExtension = ".prefab";
		
		string prefubName = "EmptySlot";
		
		string strResult = string.Empty;
		strResult = strRoot + prefubName + strExtension;
		return strResult;
	}

	/// <summary>
	/// This overload defaults to the small icon size.
	/// </summary>
	public static GameObject GetFragmentsThumbnailPrefub( QmaFragmentsData fragmentsData )
	{
		return GetFragmentsThumbnailPrefub( fragmentsData, Size.S );
	}

	/// <summary>
	/// This is the synchronous build: it loads and instantiates the base prefab. Only when data is
	/// given does it load the icon into the child at button/card_image/Image, call SetData and add
	/// the touch sound. With null data the empty slot is returned untouched.
	/// </summary>
	public static GameObject GetFragmentsThumbnailPrefub( QmaFragmentsData fragmentsData, Size size )
	{
		string prefubPath = string.Empty;

		// データがない場合は空パーツを生成
		if( null == fragmentsData )
		{
			prefubPath = GetFragmentsEmptyPath();
		}
		else
		{
			prefubPath = GetFragmentsPrefubThumbnailPath( fragmentsData.Detail.rarity );
		}
		
		// フラグメンツ台座のプレハブを生成
		GameObject prefub = AbUtil.CreateResourceDefault<GameObject>( prefubPath );
		GameObject obj = GameObject.Instantiate( prefub ) as GameObject;

        if (fragmentsData != null)
        {
            // フラグメンツのアイコンをロード
            string IconPath = GetThumbnailPrefubFilePath(fragmentsData.Detail.prefab_name, size);
            Sprite dispObj = AbUtil.CreateResourceDefault<Sprite>(IconPath);

            // The prefab must contain this child path with an Image. The sprite is set directly
            // here rather than through SetIconSprite.
            GameObject goImage = obj.transform.Find("button/card_image/Image").gameObject as GameObject;
            Image image = goImage.GetComponent<Image>();
            image.sprite = dispObj;

            FragmentsThumbnailPrefub fragment = obj.GetComponent<FragmentsThumbnailPrefub>();
            fragment.SetData(fragmentsData);

            // ボタンタッチでSE
            fragment.m_buttonSelect.onClick.AddListener(PlayFragmentsSE);
        }

		return obj;
	}

	/// <summary>
	/// This waits for the asynchronous load one frame at a time, instantiates the prefab and passes
	/// the new instance to the callback. The instance is created even when the callback is null.
	/// </summary>
	public static System.Collections.IEnumerator
		LoadAsyncFragmentsObject( string path, System.Action<GameObject> callback )
	{
		AbAsyncLoadRequest resReq = AbUtil.CreateResourceDefaultAsync<GameObject>( path );
		while( !resReq.isDone )
		{
			yield return 0;
		}

		GameObject fragmentsObj = GameObject.Instantiate( resReq.GetAsset<GameObject>() ) as GameObject;
		if( callback != null )
		{
			callback( fragmentsObj );
		}
	}

	/// <summary>
	/// This works like LoadAsyncFragmentsObject but passes on the loaded sprite itself without
	/// creating an instance, and it waits one extra frame after the request is done.
	/// </summary>
	public static System.Collections.IEnumerator
		LoadAsyncFragmentsSprite( string path, System.Action<Sprite> callback )
	{
		AbAsyncLoadRequest resReq = AbUtil.CreateResourceDefaultAsync<Sprite>( path );
		while( !resReq.isDone )
		{
			yield return 0;
		}
		yield return 0;

		Sprite cardSprite = resReq.GetAsset<Sprite>();
		if( callback != null )
		{
			callback( cardSprite );
		}
	}

	// 画像ファイル名の指定
	public static string                GetThumbnailPrefubFilePath( string cardPath, Size size )
	{
		// For example, cardPath x with Size.SS gives Card/x_th_ss.png. A size value other than S
		// or SS leaves the path without a suffix or extension.
		string IconPath = "Card/" + cardPath;

		switch( size )
		{
        // 72 x 72
        case Size.S:
        {
			IconPath += "_th_s.png";                
            break;
        }
        // 106 x 106
        case Size.SS:
        {
			IconPath += "_th_ss.png";
            break;
        }
		}
        
        return IconPath;
	}

	//---------------------------------
	// フラグメンツアイコン
	//---------------------------------
	// アイコン（画像）設定
	public void SetIconSprite( Sprite cardSprite )
	{
		// A null sprite is ignored, so a failed load keeps whatever sprite the prefab already had.
		if( m_cardImage && cardSprite )
		{
			m_cardImage.sprite = cardSprite;
		}
	}

	// 装備時マーク
	public void SetSelectedMark( bool bSelect )
	{
		// This is the single-selection marker; SetSelectedMultiMark drives the separate marker
		// used by OnMultiselected.
		m_selectedMark.SetActive( bSelect );
	}
	public void SetSelectedMultiMark( bool bSelect )
	{
		m_selectedLostMark.SetActive( bSelect );
	}

	// フラグメンツ価格（売値）の表示
	public void SetFragmentsPrice( bool bDisp )
	{
		// The flag only shows or hides the price. The text is always refreshed from SellPrice,
		// cast to int before formatting.
		PriceDisp = bDisp;

		// 一時表示
		QmaEnums.Rarity rarity = m_instanceData.Detail.rarity;
		uint fragmentsPrice = m_instanceData.SellPrice;
		m_priceText.text = ( (int)fragmentsPrice ).ToString();
	}

	// 装備中
	public bool Equipped { get { return m_equipObj.activeInHierarchy; } set { m_equipObj.SetActive( value ); } }
	/// <summary>
	/// Equipped reads activeInHierarchy, so it returns false while the thumbnail itself is inactive
	/// even if the marker is switched on. This method only writes, like the setter.
	/// </summary>
	public void SetFragmentsEquipStatus( bool bEquip )
	{
		m_equipObj.SetActive( bEquip );
	}

	// データ設定
	public void SetData( QmaFragmentsData data )
	{
		// The data is replaced and the equip, level-up and tips marks and the equipped character
		// are cleared; then the level text, price text and rank stars are refreshed. The gauge is
		// filled only if ResetFragmentsDisp has already created it.
		m_instanceData = data;
		m_bDataInputed = true;
		Equipped = false;
		LvUp = false;
		Tips = false;
		m_equippedCharaId = QmaEnums.CharaId.Invalid;

		m_levelText.text = data.Level.ToString();
		SetFragmentsPrice( false );
		SetFragmentsRank();
		if( null != m_levelGaugeExp )
		{
			SetLvGauge( data.Exp );
		}
	}

	public void SetEquipedChara( QmaEnums.CharaId charaId )
	{
		// The id is stored even when it is Invalid, but the pin icon is only replaced for a valid
		// id. The visibility of the equip marker is left to Equipped.
		m_equippedCharaId = charaId;

		if( charaId == QmaEnums.CharaId.Invalid )
		{
			return;
		}

		// アイコン更新
		m_equipIcon.sprite = IconUtility.charaPin.GetSpriteFromId(
			IconUtility.IconSize.Medium, charaId
		);
	}

	public QmaEnums.CharaId	GetEquippedChara()
	{
		return m_equippedCharaId;
	}

	// フラグメンツ表示方法の設定を行う
	public void SetFragmentsLayoutMode( FragmentsList.FragmentsLayoutSize mode )
	{
		// Inactive objects get no Update, so a stored mode is applied by Update once the object is
		// active again.
		m_layoutMode = mode;

		if( this.gameObject.activeInHierarchy )
		{
			SetLayoutMode( mode );
		}
	}

	void SetLayoutMode( FragmentsList.FragmentsLayoutSize mode )
	{
		// Large and Small fire the L and S triggers and allow the status panel; SuperSmall and
		// SuperSmallSquare fire SS and SSS and hide it. An unknown mode fires nothing but is still
		// recorded as current, so Update does not retry it every frame.
		bool bStatusMode = false;
		
		switch( mode )
		{
		case FragmentsList.FragmentsLayoutSize.Large:
			m_animatorLayout.SetTrigger( "L" );
			bStatusMode = true;
			break;
			
		case FragmentsList.FragmentsLayoutSize.Small:
			m_animatorLayout.SetTrigger( "S" );
			bStatusMode = true;
			break;
			
		case FragmentsList.FragmentsLayoutSize.SuperSmall:
			m_animatorLayout.SetTrigger( "SS" );
			bStatusMode = false;
			break;

		case FragmentsList.FragmentsLayoutSize.SuperSmallSquare:
			m_animatorLayout.SetTrigger( "SSS" );
			bStatusMode = false;
			break;
			
		default:
			break;
		}

		m_layoutCurrentMode = mode;
		
		// When DispStatusFlag is off, the status panel is left as it is.
		if( m_bDispFragmentsStatus )
		{
			Status = bStatusMode;
		}
	}

	void Update()
	{
		// 表示モードの違いを検出して、レイアウトモード設定メソッドを呼び出す
		if( m_layoutMode != m_layoutCurrentMode )
		{
			SetLayoutMode( m_layoutMode );
		}
	}
	
	/// <summary>
	/// The list view calls this for multi-selection, and it drives the marker that is separate from
	/// SetSelectedMark.
	/// </summary>
	public override void OnMultiselected( bool selected )
	{
		SetSelectedMultiMark( selected );
	}
	
	public void SetStatusInfo()
	{
		Status = true;
		
		// The values are truncated to int before display, and Tec fills the text field named Pow.
		int hp  = (int)m_instanceData.Hp;
		int atk = (int)m_instanceData.Atk;
		int def = (int)m_instanceData.Def;
		int tec = (int)m_instanceData.Tec;
		
		m_statusHpText.text  = hp.ToString();
		m_statusAtkText.text = atk.ToString();
		m_statusDefText.text = def.ToString();
		m_statusPowText.text = tec.ToString();
	}
	
	public void SetTipsText( string text )
	{
		// This shows the tips panel as well, so no separate Tips call is needed.
		Tips = true;
		
		m_TipsText.text = text;
	}
	
	/// <summary>
	/// Every optional display is hidden and DispStatusFlag is cleared, so later layout changes
	/// leave the status panel alone. This is also where the level gauge is created under
	/// m_levelGaugeExpRoot, once per instance; SetData and SetLvGauge depend on it.
	/// </summary>
	public void ResetFragmentsDisp()
	{
		SetSelectedMark( false );
		SetSelectedMultiMark( false );
		LevelDisp = false;
		SetFragmentsPrice( false );
		Equipped = false;
		Rank = false;
		LvUp = false;
		Status = false;
		DispStatusFlag = false;
		Tips = false;
		
		if( m_levelGaugeExp == null )
		{
			m_levelGaugeExp = QMAGaugeExp.CreateThumbnailGauge( m_levelGaugeExpRoot );
		}
		
		if( null != m_levelObj )
		{
			// もう見せないので、表示を行うオブジェクトを非表示
			m_levelObj.SetActive( false );
		}
	}

	// フラグメンツボタンタッチSEの再生
	static void PlayFragmentsSE()
	{
		// This is the shared static handler that the factories add to the select button.
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
	}

	// フラグメンツランクの表示設定
	public void SetFragmentsRank()
	{
		// The rank image is shown, then the star texture for Rank 1 to 3 is loaded; for example
		// Rank 2 loads SceneData/Common/texture/point_star_on_2.png. Any other rank leaves the
		// file name empty and passes only the folder path to the loader.
		Rank = true;
		
		string strRoot = "SceneData/Common/texture/";
		
		string fileName = string.Empty;
		string path     = string.Empty;
		
		switch( m_instanceData.Rank )
		{
		case (int)FragmentsRank.Rank1: fileName = "point_star_on_1.png"; break;
		case (int)FragmentsRank.Rank2: fileName = "point_star_on_2.png"; break;
		case (int)FragmentsRank.Rank3: fileName = "point_star_on_3.png"; break;
		}

		path = strRoot + fileName;
		
		m_rankImage.sprite = AbUtil.CreateResourceDefault<Sprite>( path );
	}
	
	
	/// <summary>
	/// This overload defaults to the small icon size.
	/// </summary>
	public static void CreateFragmentsNode( QmaFragmentsData _fragmentsData, System.Action<GameObject,QmaFragmentsData> _callback )
	{
		CreateFragmentsNode( _fragmentsData, _callback, Size.S );
	}

	// 画面上にポンポン出ていくのでハッシュテーブルにしました
	public static void CreateFragmentsNode( QmaFragmentsData _fragmentsData, System.Action<GameObject,QmaFragmentsData> _callback, Size _size )
	{
		// prefabと表示用画像データを追加
		string prefubPath = string.Empty;
		// データがない場合は空パーツを生成
		if( null == _fragmentsData )
		{
			prefubPath = GetFragmentsEmptyPath();
		}
		else
		{
			prefubPath = GetFragmentsPrefubThumbnailPath( _fragmentsData.Detail.rarity );
		}

		// データを保存するハッシュテーブルを作ります
		System.Collections.Hashtable fragmentsInfo = new System.Collections.Hashtable();

		// コールバックと受け渡すデータを保存します
		fragmentsInfo[ "callback" ] = _callback;
		// The table is the only state shared by the two load callbacks. Each callback fills its
		// slot, and loadEndNode proceeds only when both prefab and sprite are non-null, so the
		// order in which the loads finish does not matter.
		fragmentsInfo[ "fragmentsData" ] = _fragmentsData;
		fragmentsInfo[ "prefab" ] = null;
		fragmentsInfo[ "sprite" ] = null;

		// それぞれリクエスト
		AbAsyncLoadRequest rFragmentsPrefub = AbUtil.CreateResourceDefaultAsync<GameObject>( prefubPath );
		// Each request completes independently through LoadAsyncCallback. The closure captures
		// this call's own table, so nodes created at the same time do not mix their results.
		SingletonBehaviour<LoadAsyncCallback>.Instance.Request(
			rFragmentsPrefub, null, (_info) =>
			{
				loadEndNode( _info, fragmentsInfo, "prefab" );
			}
		);

		// データがない場合は画像データは作成不要。
		if( null != _fragmentsData )
		{
			string IconPath = GetThumbnailPrefubFilePath( _fragmentsData.Detail.prefab_name, _size );
			AbAsyncLoadRequest rFragmentsSprite = AbUtil.CreateResourceDefaultAsync<Sprite>( IconPath );
			SingletonBehaviour<LoadAsyncCallback>.Instance.Request(
				rFragmentsSprite, null, (_info) =>
				{
					loadEndNode( _info, fragmentsInfo, "sprite" );
				}
			);
		}
		// データがない場合は両方あると見なす
		else
		{
			// Any non-null value marks the sprite slot as filled. With null data no sprite is
			// loaded, so loadEndNode only needs the prefab.
			fragmentsInfo[ "sprite" ] = "done";
		}
	}
	
	/// <summary>
	/// This runs for each finished load. The prefab is instantiated as soon as it arrives, and the
	/// call that finds both slots filled sets up the node; with null data the empty slot is passed
	/// on unchanged.
	/// </summary>
	private static void loadEndNode( LoadAsyncCallback.RequestInfo _info, System.Collections.Hashtable _data, string _type )
	{
		// どちらが読み込まれたか確認
		if( _type == "prefab" )
		{
			GameObject prefub = _info.Request.GetAsset<GameObject>();
			GameObject objPrefab = GameObject.Instantiate( prefub ) as GameObject;
			_data[ "prefab" ] = objPrefab;
		}
		else if( _type == "sprite" )
		{
			Sprite dispObj = _info.Request.GetAsset<Sprite>();
			_data[ "sprite" ] = dispObj;
		}

		// 両方あるか確認
		if( _data[ "prefab" ] == null || _data[ "sprite" ] == null )
			return;
		
		// 情報取得
		QmaFragmentsData _fragmentsData = _data[ "fragmentsData" ] as QmaFragmentsData;
		System.Action<GameObject,QmaFragmentsData> _callback = _data[ "callback" ] as System.Action<GameObject,QmaFragmentsData>;
		
		GameObject obj = _data[ "prefab" ] as GameObject;
		FragmentsThumbnailPrefub fragment = obj.GetComponent<FragmentsThumbnailPrefub>();
		
		if( null != _fragmentsData )
		{
			// ResetFragmentsDisp runs after SetData, so it hides the rank stars and price that
			// SetData set up and creates the gauge; callers turn on what they need afterwards.
			fragment.SetData( _fragmentsData );
			fragment.ResetFragmentsDisp();
			
			// ボタンタッチでSE
			fragment.m_buttonSelect.onClick.AddListener( PlayFragmentsSE );
			
			Sprite dispObj = _data[ "sprite" ] as Sprite;
			fragment.SetIconSprite( dispObj );
		}
		
		// コールバックはダミーにすり替わっていることもあるので、確認してダメならUnload
		if( _callback != null && !_callback.Target.Equals( null ) )
		{
			// Unity objects compare equal to null once destroyed, so a callback whose owner is
			// gone is skipped. In that case the instance is destroyed rather than left in the
			// scene.
			_callback( obj, _fragmentsData );
		}
		else
		{
			GameObject.DestroyObject( obj );
			obj = null;
		}
	}
	
	// フラグメンツIDからフラグメンツプレハブを生成する
	public static void CreateFragmentsNodeFromId( uint _fragmentsId, System.Action<GameObject,FragmentsThumbnailPrefub> _callback )
	{
		// This overload defaults to the small icon size.
		CreateFragmentsNodeFromId( _fragmentsId, _callback, Size.S );
	}
	
	// フラグメンツIDからフラグメンツプレハブを生成する
	public static void CreateFragmentsNodeFromId( uint _fragmentsId, System.Action<GameObject,FragmentsThumbnailPrefub> _callback, Size _size )
	{
		// prefabと表示用画像データを追加
		QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find( _fragmentsId );
		// A detail with fragments_id 0 counts as missing and gets the empty slot prefab, but the
		// icon is still requested from its prefab_name.
		string prefubPath = string.Empty;

		// データがない場合は空パーツを生成
		if( detail.fragments_id > 0 )
		{
			prefubPath = GetFragmentsPrefubThumbnailPath( detail.rarity );
		}
		else
		{
			prefubPath = GetFragmentsEmptyPath();
		}

		// データを保存するハッシュテーブルを作ります
		System.Collections.Hashtable fragmentsInfo = new System.Collections.Hashtable();

		// コールバックと受け渡すデータを保存します
		fragmentsInfo[ "callback" ] = _callback;
		// This is the same two-slot table as in CreateFragmentsNode, but it stores the master
		// detail instead of instance data, and both loads are always requested.
		fragmentsInfo[ "detail" ] = detail;
		fragmentsInfo[ "prefab" ] = null;
		fragmentsInfo[ "sprite" ] = null;
		
		// それぞれリクエスト
		AbAsyncLoadRequest rFragmentsPrefub = AbUtil.CreateResourceDefaultAsync<GameObject>( prefubPath );
		SingletonBehaviour<LoadAsyncCallback>.Instance.Request(
			rFragmentsPrefub, null, (_info) =>
			{
				loadEndNodeFromId( _info, fragmentsInfo, "prefab" );
			}
		);
		
		string IconPath = GetThumbnailPrefubFilePath(detail.prefab_name, _size);
		AbAsyncLoadRequest rFragmentsSprite = AbUtil.CreateResourceDefaultAsync<Sprite>( IconPath );
		SingletonBehaviour<LoadAsyncCallback>.Instance.Request(
			rFragmentsSprite, null, (_info) =>
			{
				loadEndNodeFromId( _info, fragmentsInfo, "sprite" );
			}
		);
	}

	/// <summary>
	/// This is the completion handler for the id-based path. It sets no data; it only hides
	/// selection, level and price, adds the touch sound, sets the icon and runs ResetFragmentsDisp.
	/// The callback receives the component, which is null if the prefab has none.
	/// </summary>
	private static void loadEndNodeFromId( LoadAsyncCallback.RequestInfo _info, System.Collections.Hashtable _data, string _type )
	{
		// どちらが読み込まれたか確認
		if( _type == "prefab" )
		{
			var prefub = _info.Request.GetAsset<GameObject>();
			var objPrefab = GameObject.Instantiate( prefub ) as GameObject;
			_data[ "prefab" ] = objPrefab;
		}
		else if( _type == "sprite" )
		{
			Sprite dispObj = _info.Request.GetAsset<Sprite>();
			_data[ "sprite" ] = dispObj;
		}
		
		// 両方あるか確認
		if( _data[ "prefab" ] == null || _data[ "sprite" ] == null )
			return;
		
		// 情報取得
		GameObject obj = _data[ "prefab" ] as GameObject;
		
		// 無い時の取得方法に注意
		QmaTableTypes.FragmentsDetail detail = (QmaTableTypes.FragmentsDetail)_data[ "detail" ];

		// コンポーネント取得
		FragmentsThumbnailPrefub fragment = obj.GetComponent<FragmentsThumbnailPrefub>();
		
		System.Action<GameObject,FragmentsThumbnailPrefub> _callback = _data[ "callback" ] as System.Action<GameObject,FragmentsThumbnailPrefub>;
		
		if( null != fragment )
		{
			fragment.SetSelectedMark( false );
			fragment.LevelDisp = false;
			fragment.PriceDisp = false;

			// ボタンタッチでSE
			fragment.m_buttonSelect.onClick.AddListener( PlayFragmentsSE );
			
			if( null != fragment )
			{
				Sprite dispObj = _data[ "sprite" ] as Sprite;
				fragment.SetIconSprite( dispObj );
			}
			
			fragment.ResetFragmentsDisp();
		}
		
		// コールバックはダミーにすり替わっていることもあるので、確認してダメならUnload
		if( _callback != null && !_callback.Target.Equals( null ) )
		{
			_callback( obj, fragment );
		}
		else
		{
			GameObject.DestroyObject( obj );
			obj = null;
		}
	}
	
	//---------------------------------
	// [ゲージ関係]
	//---------------------------------
	public void GaugeRemoveAllListeners()
	{
		// This and the other gauge hooks below return early when m_levelExpGauge is unassigned.
		if( null == m_levelExpGauge ) return;
		
		m_levelExpGauge.OnValueExtendCompleteEnd.RemoveAllListeners();
	}

	public void GaugeAddListener()
	{
		if( null == m_levelExpGauge ) return;
		
		// Each completed extension converts the exp reached into a level through the master table,
		// so the level text follows the gauge rather than SetData.
		m_levelExpGauge.OnValueExtendCompleteEnd.AddListener( (gaugeExp) => {
			// 同時に複数のゲージの更新が行われるとレベルの表示が狂うため、
			// レベルの表示の更新はここで行います
			var data = Master.CommonLevelAccessor.FindFromExp( (uint)gaugeExp );
			m_levelText.text = data.level.ToString();
		});
	}

	public void StartGaugeCoroutine( QMAGauge.MultiValueSet[] valueSets, float gaugeExtendTime )
	{
		if( null == m_levelExpGauge ) return;
		
		// A coroutine cannot start on an inactive object, so in that case the values are stored
		// and m_bGaudeFlag marks them as pending.
		if( this.gameObject.activeInHierarchy )
		{
			m_levelExpGauge.gameObject.SetActive( true );
			StartCoroutine( m_levelExpGauge.CoExtendValueMulti( valueSets, gaugeExtendTime ) );
			m_bGaudeFlag = false;
		}
		else
		{
			m_valueSets = valueSets;
			m_gaugeExtendTime = gaugeExtendTime;
			m_bGaudeFlag = true;
		}
	}
	
	/// <summary>
	/// This clears the pending flag without starting anything, and the stored value sets are kept.
	/// </summary>
	public void StartGaugeCoroutine()
	{
		if( null == m_levelExpGauge ) return;
		
		m_bGaudeFlag = false;
	}
	
	public void GaugeReset()
	{
		if( null == m_levelExpGauge ) return;
		
		// All three values are zeroed, which leaves an empty gauge.
		m_levelExpGauge.minValue = 0f;
		m_levelExpGauge.maxValue = 0f;
		m_levelExpGauge.value = 0f;
	}
	
	/// <summary>
	/// This requires the gauge created by ResetFragmentsDisp. It sets the gauge to common exp in
	/// preview mode, showing the level but not the remaining exp, then sets the exp truncated to
	/// uint.
	/// </summary>
	public void SetLvGauge( float exp )
	{
		m_levelGaugeExp.Clear();
		m_levelGaugeExp.SetExpKind( QMAGaugeExp.ExpKind.Common );
		m_levelGaugeExp.SetPreviewMode( true );
		m_levelGaugeExp.SetDispLevel( true );
		m_levelGaugeExp.SetDispLestExp( false );
		
		m_levelGaugeExp.SetExp( (uint)exp );
	}
	
	/// <summary>
	/// This applies the same configuration and exp as SetLvGauge.
	/// </summary>
	public void SetExpGauge( float exp )
	{
		m_levelGaugeExp.Clear();
		m_levelGaugeExp.SetExpKind( QMAGaugeExp.ExpKind.Common );
		m_levelGaugeExp.SetPreviewMode( true );
		m_levelGaugeExp.SetDispLevel( true );
		m_levelGaugeExp.SetDispLestExp( false );
		m_levelGaugeExp.SetExp( (uint)exp );
	}
	
	public QMAGaugeExp GetGeugeExp()
	{
		return m_levelGaugeExp;
	}

	//---------------------------------
	// ScrollRect内描画スキップ処理
	//---------------------------------

	// 内外判定
	// 外側→内側
	public void OnScrollRectViewportEnter()
	{
		// This is called when the node enters the ScrollRect viewport, and it switches graphics
		// under this object back on.
		this.gameObject.SetGraphicsEnableRecursively( true );
	}
	// 内側→外側
	public void OnScrollRectViewportExit()
	{
		// Graphics under this object are switched off while it lies outside the viewport, so
		// off-screen cards are not drawn.
		this.gameObject.SetGraphicsEnableRecursively( false );
	}
}
