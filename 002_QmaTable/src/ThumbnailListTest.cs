/*
 * A test scene that builds one thumbnail list component at a time into m_targetContent and logs
 * what is selected in it. Each Create method first calls Term to destroy the previous list, then
 * adds a list component, initializes it and fills it, either at once or through a coroutine. It
 * then attaches tap or select listeners and stores the list in m_thumbList, which SetListEvents,
 * SortFilterTest and OutputLogSelections act on. Base and sozai id fields carry selections from
 * one test to the next. For example, a base tapped in a combine-base list becomes the input to a
 * later sozai or limit-break list.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Thumbnail;
using QmaEnums;

	/// <summary>
	/// 共通リストテスト
	/// </summary>
	public class ThumbnailListTest : SceneStackBase {

    #region SerializeField Member
    [SerializeField]
    RectTransform m_targetContent;

    [SerializeField]
    CharaId m_charaId;

    [SerializeField]
    ScrollRect m_scrollRect;

    [SerializeField]
    [Range( 0, 3 )]
    int m_fragmentsSlot;

    [SerializeField]
    AvatarPos[] m_avatarPoses= new AvatarPos[0];
    #endregion


    #region Debug
    /// <summary>
    /// リストのサムネの状態表示テスト
    /// </summary>
    ThumbnailListBase m_thumbList;

    /// <summary>
    /// Written by sozai, limit-break and sell select listeners, and read back as input by the next
    /// fragments sozai, limit-break sozai or sell list.
    /// </summary>
    List<ulong> m_fragmentsSozaiIds = new List<ulong>();
    /// <summary>
    /// Set by tapping in a fragments base or equip list, and read as the base for combine and
    /// limit-break lists.
    /// </summary>
    ulong m_fragmentsBaseId;

    /// <summary>
    /// Weapon counterparts of the two fields above: written by weapon select and tap listeners and
    /// read by the next weapon list that is built.
    /// </summary>
    List<ulong> m_weaponSozaiIds = new List<ulong>();
    ulong m_weaponBaseId;

    /// <summary>
    /// The handle of the running generation coroutine, kept so the next coroutine-based Create can
    /// stop it before starting another.
    /// </summary>
    Coroutine m_listGenCoroutine;
    #endregion

    #region Create
    /// <summary>
    /// 所持アイテムリスト生成
    /// </summary>
    public void CreateItemListTest() {

        // Clears the previous list first, so m_thumbList only ever points at the newest list
        // component.
        Term();

        // The list is added as a component on this same GameObject, while its thumbnails go under
        // m_targetContent.
        var thumbList = gameObject.AddComponent<ThumbnailListBase>();
        thumbList.Initialize( m_targetContent );

        //すべてのアイテム
        var itemInstanceDatas = ResponseCacheBase<ItemCache>.Instance.List;
        // Builds the list synchronously, with one item thumbnail per cached item, so an empty
        // cache gives an empty list.
        for(int i=0; i<itemInstanceDatas.Count; i++ ){
            var thumb = Factory.CreateItemThumbnail( m_targetContent );
            thumb.SetFromInstance( itemInstanceDatas[i] );
            thumbList.AddThumbnail( thumb );
        }

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 所持アイテム沼テスト用リスト生成
    /// </summary>
    public void CreateItemMasterListTest() {
    }

    /// <summary>
    /// かけらリスト（かけら装備用）
    /// </summary>
    public void CreateFragmentsEquipTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        // The coroutine runs on this component, not on the list. Destroying the old list in Term
        // does not stop it, but this call does.
        if( null != m_listGenCoroutine) {
            StopCoroutine( m_listGenCoroutine );
        }
        // Builds the list over several frames for the chosen character and fragment slot.
        m_listGenCoroutine = StartCoroutine( thumbList.CoGeneratePossessionsListForEquip( m_charaId, m_fragmentsSlot ) );

        // サムネタップリスナー
        thumbList.onTap.AddListener( ( ThumbnailBase _selectThumb ) => 
        {
            // The tapped thumbnail's serial becomes the fragments base id that later combine and
            // limit-break lists read.
            m_fragmentsBaseId = _selectThumb.serialId;
            if (m_fragmentsBaseId == 0) {
            }
            OutputLogSelections();
        });

        m_thumbList = thumbList;
    }

    /// <summary>
    /// かけらリスト（装備かけら選択用）非同期生成版
    /// </summary>
    public void CreateFragmentsAsyncTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        var charaData = ResponseCacheBase<CharacterCache>.Instance.Find( CharaId.Leon );
        var fragmentsDatas = ResponseCacheBase<FragmentsCache>.Instance.List;

        RectTransform rt = null;

        // The callback runs once for each generated thumbnail and puts it in the EquipSelect
        // button state.
        StartCoroutine( thumbList.CoGeneratePossessionsList(
            fragmentsDatas,
            ( FragmentsThumbnail _thumb ) => {
                _thumb.buttonState = FragmentsThumbnail.ButtonState.EquipSelect;
                rt = _thumb.GetComponent<RectTransform>();
            },
            5)
        );

        //new
        var newThumb = Factory.CreateFragmentsThumbnail( m_targetContent, Factory.ThumbnailSize.Normal );
        // This extra thumbnail is added directly rather than through the generator.
        // SetAsFirstSibling moves it to the front of m_targetContent, ahead of the thumbnails the
        // coroutine adds.
        newThumb.buttonState = FragmentsThumbnail.ButtonState.EquipSelect;
        thumbList.AddThumbnail( newThumb );
        newThumb.transform.SetAsFirstSibling();

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 合成ベース選択用かけらリスト
    /// </summary>
    public void CreateFragmentsCombineBaseTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        if ( null != m_listGenCoroutine ) {
            StopCoroutine( m_listGenCoroutine );
        }
        // Uses whatever base id an earlier tap left. It is 0 if no base has been chosen yet.
        m_listGenCoroutine = StartCoroutine( thumbList.CoGeneratePossessionsListForCombineBase(m_fragmentsBaseId ) );

        // サムネタップリスナー
        thumbList.onTap.AddListener( ( ThumbnailBase _selectThumb ) =>
        {
          var thumb = _selectThumb as FragmentsThumbnail;
          if( thumb.serialId != 0 ) {
          }
            m_fragmentsBaseId = _selectThumb.serialId;
          OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 合成素材用かけらリスト
    /// </summary>
    public void CreateFragmentsCombineSozaiTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );
        // Allows up to 10 thumbnails to be selected at once.
        thumbList.SetSelectMaxNum( 10 );

        thumbList.SetStackScene( this );

        if( null != m_listGenCoroutine) {
            StopCoroutine( m_listGenCoroutine );
        }
        // The current base id and the previous sozai selection are both passed to the generator.
        m_listGenCoroutine = StartCoroutine( thumbList.CoGeneratePossessionsListForCombineSozai(m_fragmentsBaseId, m_fragmentsSozaiIds));

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {

			if( _bSelectState ) {
			}

            // Replaces the whole id list with the current selection on every select or deselect
            // event. Selecting serials 5 and 7 and then deselecting 5 leaves the list as [7].
            m_fragmentsSozaiIds = thumbList.GetSelectedList().ConvertAll( _thumb => _thumb.serialId );

            OutputLogSelections();
        } );

        // StartCoroutine returns once the generator reaches its first yield, so this list may not
        // yet hold thumbnails added later.
        var sellectList = thumbList.GetSelectedList();
        for( int i=0; i<sellectList.Count; i++ ) {
            var fragmentsThumb = sellectList[i] as FragmentsThumbnail;
            if (fragmentsThumb != null) {
            }
        }

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 限界突破ベース選択用かけらリスト
    /// </summary>
    public void CreateFragmentsLimitBreakBaseTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        // Unlike the combine variants, this list is generated synchronously, so there is no
        // coroutine to track.
        thumbList.GeneratePossessionsListForLimitBreakBase( m_fragmentsBaseId );

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) =>
        {
            if (_bSelectState) {
                var thumb = _selectThumb as FragmentsThumbnail;
                if (thumb.serialId != 0) {
                }
            }
            // The base id is overwritten on both select and deselect events, so it always ends as
            // the serial of the thumbnail touched last.
            m_fragmentsBaseId = _selectThumb.serialId;
            OutputLogSelections(); } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 限界突破素材用かけらリスト
    /// </summary>
    public void CreateFragmentsLimitBreakSozaiTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );
        thumbList.SetSelectMaxNum( 10 );

        thumbList.SetStackScene( this );

        // Reads the base id and sozai ids left by earlier tests, the same inputs the combine sozai
        // list uses.
        thumbList.GeneratePossessionsListForLimitBreakSozai( m_fragmentsBaseId, m_fragmentsSozaiIds );

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {

			if( _bSelectState ) {
			}

            m_fragmentsSozaiIds = thumbList.GetSelectedList().ConvertAll( _thumb => _thumb.serialId );

            OutputLogSelections();
        } );

        var sellectList = thumbList.GetSelectedList();
        for( int i=0; i<sellectList.Count; i++ ) {
            var fragmentsThumb = sellectList[i] as FragmentsThumbnail;
            if (fragmentsThumb != null) {
            }
        }

        m_thumbList = thumbList;
    }

    /// <summary>
    /// かけら売却
    /// </summary>
    public void CreateFragmentsSellListTest() {

        Term();

        var thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        thumbList.Initialize( m_targetContent );
        thumbList.SetSelectMaxNum( 10 );

        thumbList.SetStackScene( this );

        // The sell list receives the same shared sozai id list that the combine and limit-break
        // sozai lists write.
        thumbList.GeneratePossessionsListForSell( m_fragmentsSozaiIds );

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {
            // The log is written before the ids are copied. That order does not change the log,
            // because OutputLogSelections reads the selection directly from the list.
            OutputLogSelections();

            m_fragmentsSozaiIds = thumbList.GetSelectedList().ConvertAll( _thumb => _thumb.serialId );
        } );

        var sellectList = thumbList.GetSelectedList();
        for( int i=0; i<sellectList.Count; i++ ) {
            var fragmentsThumb = sellectList[i] as FragmentsThumbnail;
            if (fragmentsThumb != null) {
            }
        }

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 武器（合成ベース）
    /// </summary>
    public void CreateWeaponCombineBaseTest() {

        Term();

        var thumbList = gameObject.AddComponent<WeaponList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        // Uses m_weaponBaseId, which this list's own tap listener rewrites and which the weapon
        // sozai and weapon-fragments lists also read.
        thumbList.GeneratePossessionsListForCombineBase( m_weaponBaseId );

        // サムネタップリスナー
        thumbList.onTap.AddListener( ( ThumbnailBase _selectThumb ) =>
        {
			m_weaponBaseId = _selectThumb.serialId;
			if( m_weaponBaseId == 0 ) {
			}
            OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 武器（合成素材）
    /// </summary>
    public void CreateWeaponCombineSozai() {

        Term();

        var thumbList = gameObject.AddComponent<WeaponList>();
        thumbList.Initialize( m_targetContent );
        thumbList.SetSelectMaxNum( 10 );

        thumbList.SetStackScene( this );

        // Passes the weapon base and the previous weapon sozai ids, just as the fragments sozai
        // list does.
        thumbList.GeneratePossessionsListForCombineSozai( m_weaponBaseId, m_weaponSozaiIds );

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {

			if ( _bSelectState ) {
			}

            m_weaponSozaiIds = thumbList.GetSelectedList().ConvertAll(_thumb=>_thumb.serialId);

            OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }
    
    /// <summary>
    /// 武器（武器かけら合成ベース）
    /// </summary>
    public void CreateWeaponFragmentsCombineBaseTest() {
        Term();

        var thumbList = gameObject.AddComponent<WeaponList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        // Reads the same m_weaponBaseId as the weapon combine base list, so a base chosen in
        // either list carries over to the other.
        thumbList.GeneratePossessionsListForWeaponFragmentsCombineBase( m_weaponBaseId );

        // サムネタップリスナー
        thumbList.onTap.AddListener( ( ThumbnailBase _selectThumb ) => {
			m_weaponBaseId = _selectThumb.serialId;
			var thumb = _selectThumb as WeaponThumbnail;
			if( thumb.serialId != 0 ) {
			}
        	OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 武器（売却）
    /// </summary>
    public void CreateWeaponSellTest() {

        Term();

        var thumbList = gameObject.AddComponent<WeaponList>();
        thumbList.Initialize( m_targetContent );
        thumbList.SetSelectMaxNum( 10 );

        thumbList.SetStackScene( this );

        thumbList.GeneratePossessionsListForSell( m_weaponSozaiIds );

        // サムネタップリスナー
        thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {
            m_weaponSozaiIds = thumbList.GetSelectedList().ConvertAll(_thumb=>_thumb.serialId);

            OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// 着せ替え装備
    /// </summary>
    public void CreateKisekaeEquipTest() {

        Term();

        var thumbList = gameObject.AddComponent<CustomizeItemList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        // Takes the inspector's character and avatar poses.
        thumbList.GeneratePossessionsListForEquip( m_charaId, m_avatarPoses );

        // サムネタップリスナー
        thumbList.onTap.AddListener( ( ThumbnailBase _selectThumb ) => {
            OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }

    /// <summary>
    /// キャラ（パーティ編成）
    /// </summary>
    public void CreateCharaPartyEditTest() {

        Term();

        var thumbList = gameObject.AddComponent<CharacterList>();
        thumbList.Initialize( m_targetContent );

        thumbList.SetStackScene( this );

        thumbList.GeneratePossessionsListForPartyEdit( 1.0f, 1.0f, 1.0f );

        // サムネタップリスナー
        thumbList.onTap.AddListener( (ThumbnailBase _selectThumb) => {
            OutputLogSelections();
        } );

        m_thumbList = thumbList;
    }
    #endregion

    #region Events
    /// <summary>
    /// 共通リストでのリスナー処理のサンプル
    /// </summary>
    public void SetListEvents() {

        // Returns without doing anything unless one of the Create methods has built a list first.
        if (m_thumbList == null) return;

        m_thumbList.onTap.AddListener( ( ThumbnailBase _tappedThumb ) => {

            // The cast gives null for thumbnails of other list kinds, such as weapon or character
            // lists.
            var thumb = _tappedThumb as FragmentsThumbnail;

            if ( thumb != null ) {
            }

            // Only checked when the cast gave a fragment thumbnail.
            if( thumb != null && thumb.serialId == 0 ) {
            }

            OutputLogSelections();
        } );

		m_thumbList.onLongTap.AddListener( ( ThumbnailBase _tappedThumb ) => {
		} );

        m_thumbList.onSelect.AddListener( ( ThumbnailBase _selectThumb, bool _bSelectState ) => {
			if ( _bSelectState ) {
			}

            OutputLogSelections();
        } );

        m_thumbList.onReturnFromDetailEvent.AddListener( ( ThumbnailBase _tappedThumb ) => {
        } );

        m_thumbList.onSortEnd.AddListener( ( ) => {
        } );
    }
    #endregion

    #region Other
    /// <summary>
    /// ソートフィルタテスト
    /// </summary>
    public void SortFilterTest() {
        // Needs a list from a Create method, otherwise it does nothing.
        if (m_thumbList == null) return;

        m_thumbList.SortById( 2 );
        // Both orders are applied in turn, ascending first and then descending.
        m_thumbList.SetSortOrder( ThumbnailListSortMenu.SortOrder.Ascend );
        m_thumbList.SetSortOrder( ThumbnailListSortMenu.SortOrder.Descend );

        int fragments = 1;
        // The filter is passed as the int 1, held in a local named fragments.
        m_thumbList.SetFilterFlag( fragments );
    }

    /// <summary>
    ///	選択されているサムネを画面に出力します
    /// </summary>
    public void OutputLogSelections() {

        // Returns early with no list, so the select listeners can call it safely at any time.
        if (m_thumbList == null) return;
        StringBuilder log = new StringBuilder();

        var sellectList = m_thumbList.GetSelectedList();
        // Builds the log with one line per selected thumbnail name, in the order GetSelectedList
        // returns them.
        for( int i=0; i<sellectList.Count; i++ ) {
            log.AppendLine( sellectList[i].thumbnailName );
        }
    }

    /// <summary>
    /// 後始末（サムネイルリストは専用のGLでやるので）
    /// </summary>
    public void Term() {
        // Safe to call repeatedly: a second call finds null and returns.
        if (m_thumbList == null) return;

        // Unity destroys the component only at the end of the frame, so the old list and the one
        // the next Create adds can exist together briefly. Clearing the field right away keeps the
        // other methods from using the old list.
        Destroy( m_thumbList );
        m_thumbList = null;
    }

    #endregion
}
