/*
 * Manages a scrollable list of ThumbnailBase items: it keeps them in a list, forwards their tap,
 * long-tap, selection and drag events to its own UnityEvents, and keeps a capped selection.
 * Initialize sets up the sort menu and buttons once, while each call clears the selection and
 * listeners; thumbnails are then added with AddThumbnail. Sorts and filters registered through
 * AddSort and AddFilter reorder the hierarchy or deactivate thumbnails. These are applied from the
 * sort/filter menu or by direct calls. Update hides the children of thumbnails scrolled out of
 * view. PlayIn and PlayOut run the slide animations around a session, PlayOut returning every
 * thumbnail to the pool, and CoSelect wraps that sequence into one selection round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.EventSystems;

namespace Thumbnail
{
	public class ThumbnailListBase : MonoBehaviour
	{		
		/// <summary>
		/// スクロールビュー.
		/// </summary>
		[SerializeField][Header("ゲームオブジェクト")]
		private ScrollRect				m_scrollRect              = null;
		/// <summary>
		/// 終了ボタン.
		/// </summary>
		[SerializeField]
		private Button					m_buttonExit              = null;
		/// <summary>
		/// Parent under which Initialize places its one copy of m_assetCycleButton.
		/// </summary>
		[SerializeField]
		private Transform				m_transformCycleButtonParent = null;
		/// <summary>
		/// Parent under which Initialize places the sort/filter button made from
		/// m_assetSortFilterButton.
		/// </summary>
		[SerializeField]
		private Transform				m_transformSrotFilterButton  = null;
		/// <summary>
		/// 終了スライドアニメーション.
		/// </summary>
		[SerializeField]
		private Animator				m_animatorSlide           = null;
		/// <summary>
		/// Prefab copied once on the first Initialize; the copy is not kept in a field.
		/// </summary>
		[SerializeField][Header("アセット")]
		private GameObject				m_assetCycleButton        = null;
		/// <summary>
		/// Prefab for the sort/filter button; its copy is kept in m_objSortFilterButton and its
		/// first child Button in m_buttonSortFilter.
		/// </summary>
		[SerializeField]
		private GameObject				m_assetSortFilterButton   = null;
		/// <summary>
		/// Prefab of the sort menu; Initialize makes one copy as a child of this object and stores
		/// it in m_sortMenu.
		/// </summary>
		[SerializeField]
		private ThumbnailListSortMenu	m_assetSortMenu           = null;
		/// <summary>
		/// シーンスタック.
		/// </summary>
		private SceneStackBase			m_scene                   = null;
		/// <summary>
		/// ソートメニュー.
		/// </summary>
		private ThumbnailListSortMenu	m_sortMenu                = null;
		/// <summary>
		/// サムネイル設定.
		/// </summary>
		private ThumbnailSettings		m_thumbnailSettings       = null;

		/// <summary>
		/// ソートモード.
		/// </summary>
		private int			m_sortMode                            = 0;
		/// <summary>
		/// フィルタ状態.
		/// </summary>
		private int			m_filterFlags                         = 0;
		/// <summary>
		/// ソート可能項目辞書.
		/// </summary>
		private Dictionary<int, Sort>	m_sorts                   = new Dictionary<int, Sort>();
		/// <summary>
		/// フィルタ可能項目辞書.
		/// </summary>
		private Dictionary<int, Filter>	m_filters                 = new Dictionary<int, Filter>();
		/// <summary>
		/// サムネイルリスト.
		/// </summary>
		private List<ThumbnailBase>		m_thumbnailList           = new List<ThumbnailBase>();
		/// <summary>
		/// 選択中リスト.
		/// </summary>
		private List<ThumbnailBase>			m_selectedList        = new List<ThumbnailBase>();
		/// <summary>
		/// 選択可能数.
		/// </summary>
		private int							m_maxSelectable = int.MaxValue;
		/// <summary>
		/// 初期化済みフラグ.
		/// </summary>
		private bool						m_bInitialized = false;
		/// <summary>
		/// ソート終了イベント.
		/// </summary>
		private UnityEvent					m_onSortEnd         = new UnityEvent();
		/// <summary>
		/// 終了ボタン入力イベント.
		/// </summary>
		private UnityEvent					m_onTapExit         = new UnityEvent();
		/// <summary>
		/// 終了時処理終了イベント.
		/// </summary>
		private UnityEvent					m_onExitComplete    = new UnityEvent();
		/// <summary>
		/// 最大選択時のイベント.
		/// </summary>
		private UnityEvent					m_onReachMaxEvent   = new UnityEvent();
		/// <summary>
		/// 上記以下になった.
		/// </summary>
		private UnityEvent					m_onBellowMaxEvent  = new UnityEvent();
		/// <summary>
		/// Event type for m_onReturnFromDetailEvent; Initialize adds a listener that reloads the
		/// thumbnail's data from its current id.
		/// </summary>
		public class OnReturnFromDetailEvent : UnityEvent<ThumbnailBase>
		{
		}
		/// <summary>
		/// Raised by OnEndDrag with the dragged thumbnail and the one it swapped places with.
		/// </summary>
		private OnThumbnailSwap	m_onSwapThumbnail           = new OnThumbnailSwap();
		/// <summary>
		/// サムネイルのスワップイベント.
		/// </summary>
		public class OnThumbnailSwap : UnityEvent<ThumbnailBase, ThumbnailBase>
		{
		}
		/// <summary>
		/// イベント.
		/// </summary>
		private ThumbnailBase.OnTapEvent					m_onTap        = new ThumbnailBase.OnTapEvent();
		/// <summary>
		/// Each of these is only invoked by this class, as a relay from the thumbnails' own events
		/// through OnTap, OnLongTap and OnChangeSelect.
		/// </summary>
		private ThumbnailBase.OnTapEvent					m_onLongTap    = new ThumbnailBase.OnTapEvent();
		private ThumbnailBase.OnSelectChangeEvent			m_onSelect     = new ThumbnailBase.OnSelectChangeEvent();
		private OnReturnFromDetailEvent						m_onReturnFromDetailEvent = new OnReturnFromDetailEvent();

		/// <summary>
		/// タップ入力イベント有効化.
		/// </summary>
		private bool		m_bEnableTapEvent             = true;
		/// <summary>
		/// ロングタップ入力イベント有効化.
		/// </summary>
		private bool		m_bEnableLongTapEvent         = true;
		/// <summary>
		/// サムネイルSE有効化.
		/// </summary>
		private bool		m_bEnableThumbnailSe          = false;
		/// <summary>
		/// Nearest ScrollRect at or above m_content, found in Initialize; while it stays null,
		/// Update does no visibility culling.
		/// </summary>
		private ScrollRect		m_scrollRectParent            = null;
		/// <summary>
		/// リスト親.
		/// </summary>
		private RectTransform	m_content                     = null;
		/// <summary>
		/// Button inside the sort/filter button copy; its click opens the sort menu, and PlayIn and
		/// PlayOut enable and disable it.
		/// </summary>
		private Button			m_buttonSortFilter            = null;
		/// <summary>
		/// ソート/フィルタボタン.
		/// </summary>
		private GameObject		m_objSortFilterButton         = null;

		/// <summary>
		/// Read by SortByFunc; with the default Descend, every sort result is reversed.
		/// </summary>
		private ThumbnailListSortMenu.SortOrder		m_sortOrder    = ThumbnailListSortMenu.SortOrder.Descend;
		/// <summary>
		/// ドラッグ中のサムネイル.
		/// </summary>
		private ThumbnailBase		m_draggingThumbnail       = null;
		/// <summary>
		/// ドラッグ終了時の入れ替え有効化.
		/// </summary>
		private bool				m_bOnDragEndSwap          = false;
		/// <summary>
		/// Empty RectTransform placeholder that holds the dragged thumbnail's old slot in the
		/// layout while it is dragged.
		/// </summary>
		private GameObject			m_swapSpacerObj           = null;
		/// <summary>
		/// LayoutElement added to the dragged thumbnail so that layout groups leave it out;
		/// OnEndDrag destroys it.
		/// </summary>
		private LayoutElement		m_draggingLayoutElement   = null;
		/// <summary>
		/// 終了問い合わせ関数.
		/// </summary>
		private Func<bool>			m_queryExitFunction       = null;

		/// <param name="_settings"></param>
		public void SetThumbnailSettings( ThumbnailSettings _settings )
		{
			// Only thumbnails passed to AddThumbnail afterwards get these settings; ones already
			// added keep theirs.
			m_thumbnailSettings	= _settings;
		}
		/// <summary>
		/// タップ入力イベント有効化.
		/// </summary>
		public bool EnableTapEvent
		{
			set{
				// Checked by OnTap at the moment of each tap; existing listeners stay registered.
				m_bEnableTapEvent	= value;
			}
		}
		/// <summary>
		/// ロングタップ入力イベント有効化.
		/// </summary>
		public bool EnableLongTapEvent
		{
			set{
				// Checked by OnLongTap at the moment of each long tap.
				m_bEnableLongTapEvent	= value;
			}
		}
		public int selectMax
		{
			set{
				// Only stores the limit; the current selection is not trimmed or rechecked against
				// it.
				SetSelectMaxNum( value );
			}
		}
		public UnityEvent onSortEnd
		{
			get{
				return m_onSortEnd;
			}
		}
		public UnityEvent onTapExit
		{
			get{
				return m_onTapExit;
			}
		} public UnityEvent onReachMaxEvent
		{
			get{
				return m_onReachMaxEvent;
			}
		} public UnityEvent onBellowMaxEvent
		{
			get{
				return m_onBellowMaxEvent;
			}
		} public OnThumbnailSwap onSwapThumbnail
		{
			get{
				return m_onSwapThumbnail;
			}
		} public SceneStackBase calledScene
		{
			get{
				return m_scene;
			}
		}
		public int sortMode
		{
			get{
				return m_sortMode;
			}
		} public int filterFlags
		{
			get{
				return m_filterFlags;
			}
		} public ThumbnailListSortMenu.SortOrder sortOrder
		{
			get{
				return m_sortOrder;
			}
		} public ThumbnailBase.OnTapEvent onTap
		{
			get{
				return m_onTap;
			}
		} public ThumbnailBase.OnTapEvent onLongTap
		{
			get{
				return m_onLongTap;
			}
		} public ThumbnailBase.OnSelectChangeEvent onSelect
		{
			get{
				return m_onSelect;
			}
		} public OnReturnFromDetailEvent onReturnFromDetailEvent
		{
			get{
				return m_onReturnFromDetailEvent;
			}
		}
		public bool visibleExitButton
		{
			set{
				// Toggles the button's parent object, so whatever else is under that parent is
				// shown or hidden with it.
				if ( m_buttonExit != null )
				{
					m_buttonExit.transform.parent.gameObject.SetActive( value );
				}
			}
		} public bool visibleSortFilterButton
		{
			set{
				if ( m_objSortFilterButton != null )
				{
					// Does nothing until the first Initialize has made the sort/filter button
					// copy.
					m_objSortFilterButton.SetActive( value );
				}
			}
		}
		/// <summary>
		/// リストのルートトランスフォーム.
		/// </summary>
		public RectTransform content 
		{
			get{
				// Falls back to the ScrollRect's content when no list parent was set; Update and
				// Initialize read m_content directly and do not use this fallback.
				return m_content ?? m_scrollRect.content;
			}
		}
		/// <summary>
		/// Exposed to subclasses as the live list, so changes to it affect sorting, filtering and
		/// culling.
		/// </summary>
		protected List<ThumbnailBase> thumbnailList
		{
			get{
				return m_thumbnailList;
			}
		}
		internal Dictionary<int, Sort> sorts
		{
			get
			{
				return m_sorts;
			}
		}
		internal Dictionary<int, Filter> filters
		{
			get
			{
				return m_filters;
			}
		}
		/// <param name="_listParent"></param>
		/// <returns></returns>
		public virtual bool Initialize( RectTransform _listParent = null )
		{
			// Given a parent, Initialize makes it the list root before the scroll-view search
			// below, which starts from it.
			if (_listParent != null)
			{
				SetListParent( _listParent );
			}
			// Walks up from m_content until a ScrollRect is found; GetComponentInParent already
			// checks t and its ancestors, so the loop normally ends after one step. When m_content
			// is null, as in the call from Awake, nothing is searched.
			for (Transform t = m_content; t != null && m_scrollRectParent == null; t = t.parent)
			{
				m_scrollRectParent = t.gameObject.GetComponentInParent<ScrollRect>();
			}
			//	選択クリア.
			ClearSelect();
			// Every call removes all listeners before re-adding the detail-return reload, so
			// Initialize can be called repeatedly without the reload being added more than once.
			ClearEvents();

			//	戻りイベント.
			m_onReturnFromDetailEvent.AddListener( (ThumbnailBase _thumb)=>
			{
				//	表示リロード.
				_thumb.ReloadDataFromCurrentId();
			});
			
		
			// Work in the block below runs only on the first call; later calls only clear
			// selection and events, and return false.
			bool	bInitFirst	= !m_bInitialized;
			//	初期化設定.
			if (bInitFirst)
			{
				//	ソートメニュー生成.
				if (m_sortMenu == null)
				{
					if (m_assetSortMenu != null)
					{
						// The sort menu copy is made a child of this object and put last among its
						// siblings, so it draws above the list.
						GameObject	objSortMenu	= GameObject.Instantiate( m_assetSortMenu.gameObject ) as GameObject;
						objSortMenu.transform.SetParent( transform, false );
						objSortMenu.transform.SetAsLastSibling();
						m_sortMenu	= objSortMenu.GetComponent<ThumbnailListSortMenu>();
					}
				}
				//	ソート/フィルタ初期化.
				m_filters.Clear();
				// Cleared before subclasses register entries, so a sort or filter added before the
				// first Initialize is dropped.
				m_sorts.Clear();
				//	サイクルボタン生成.
				if (m_assetCycleButton != null)
				{
					// This copy is not stored, so OnDestroy does not destroy it directly.
					GameObject objCycleButton	= GameObject.Instantiate( m_assetCycleButton.gameObject );
					objCycleButton.transform.SetParent( m_transformCycleButtonParent, false );
				}
				//	ソート/フィルタボタン.
				if (m_assetSortFilterButton != null)
				{
					m_objSortFilterButton	= GameObject.Instantiate( m_assetSortFilterButton.gameObject );
					m_objSortFilterButton.transform.SetParent( m_transformSrotFilterButton, false );
					// GetComponentInChildren also looks at the copy's root, so the Button can sit
					// on the root or deeper.
					m_buttonSortFilter	= m_objSortFilterButton.GetComponentInChildren<Button>();
				}
				if (m_buttonSortFilter != null)
				{
					// Clicking opens the sort menu as a coroutine; the callback only changes state
					// when the menu closes with OK.
					m_buttonSortFilter.onClick.AddListener( ()=>
					{
						StartCoroutine( m_sortMenu.CoPlay
						(
							(bool _bOk)=>
							{
								if (_bOk)
								{
									// The menu returns filter ids, which are the keys of
									// m_filters; each maps to its flagIndex bit. For example, ids
									// 0 and 2 give 1|4 = 5.
									int[]	aOnId	= m_sortMenu.GetSelectFilters();
									int		filterFlags	= 0;
									for (int i = 0; i < aOnId.Length; i++)
									{
										// An id missing from m_filters would throw
										// KeyNotFoundException, so the menu's filter entries must
										// match the registered filters.
										filterFlags |= ( 1 << m_filters[aOnId[i]].flagIndex );
									}
									SetFilterFlag( filterFlags );

									// The list is sorted with the chosen key, then SetSortOrder
									// stores the order and sorts again with that key, so it ends
									// in the chosen order.
									SortById( m_sortMenu.GetSelectSort() );
									SetSortOrder( m_sortMenu.GetSortOrder() );
								}
							}
						));
					});
				}
			}
			//	初期化済み.
			m_bInitialized	= true;

			// True only for the call that did the one-time setup, so subclass overrides can tell
			// whether to register their sorts and filters.
			return bInitFirst;
		}
		#region unity event
		protected void Awake()
		{
			// Runs before m_thumbnailSettings is set to the default, so this Initialize call sees
			// null settings. Settings given later through SetThumbnailSettings replace the
			// default.
			Initialize();
			m_thumbnailSettings	= ThumbnailSettings.Default;
		}
		protected void Start()
		{
		}
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
			//	ソートメニュー.
			if ( m_sortMenu != null )
			{
				// DestroyImmediate removes the sort menu and button copies at once, before
				// ClearThumbnail returns the thumbnails to the pool.
				DestroyImmediate( m_sortMenu.gameObject );
			}
			if ( m_objSortFilterButton != null )
			{
				DestroyImmediate( m_objSortFilterButton.gameObject );
			}
			ClearThumbnail();
		}
		protected void Reset()
		{
			// Editor reset fills the two references from this object's own hierarchy; inactive
			// children count for the ScrollRect.
			m_scrollRect	= GetComponentInChildren<ScrollRect>( true );
			m_animatorSlide	= GetComponent<Animator>();
		}
		protected void Update()
		{
			// Culling only runs once a scroll view has been found for m_content in Initialize,
			// which also ensures m_content is not null below.
			if (m_scrollRectParent == null)
			{
				return;
			}

			// The rectangle of m_content's parent, usually the viewport, is the visible area that
			// each thumbnail is tested against.
			RectTransform rtScrollView	= m_content.parent.GetComponent<RectTransform>();
			//	スクロールに合わせてサムネイルの表示を調整する.
			for (int i = thumbnailList.Count-1; 0 <= i; i--)
			{
				ThumbnailBase	thumb	= thumbnailList[i];
				//	生成調整後に追加された場合などNULLの状態は除外する.
				if (thumb == null)
				{
					thumbnailList.RemoveAt( i );
					continue;
				}
				RectTransform	rtThumb	= thumb.GetComponent<RectTransform>();
				if (rtThumb != null)
				{
					GameObject	objChild	= rtThumb.transform.GetChild( 0 ).gameObject;
					// Only the thumbnail's children are toggled, so it keeps its place in the
					// layout while its contents are hidden off-screen.
					if (IsRectOverlaps( rtScrollView, rtThumb ))
					{
						if (!thumb.GetActiveChildren())
						{
							thumb.SetActiveChildren( true );
						}
					}
					else
					{
						if (thumb.GetActiveChildren())
						{
							thumb.SetActiveChildren( false );
						}
					}
				}
			}
		}
		/// <param name="rectTrans1"></param>
		/// <param name="rectTrans2"></param>
		/// <returns></returns>
		private bool IsRectOverlaps( RectTransform rectTrans1, RectTransform rectTrans2 )
		{
			Vector3[] aRevCorners1	= new Vector3[ 4 ];
			// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corner 0
			// is the origin, 2 gives the width and 1 the height.
			rectTrans1.GetWorldCorners ( aRevCorners1 );
			Vector3[] aRevCorners2 = new Vector3[4];
			rectTrans2.GetWorldCorners ( aRevCorners2 );

			Rect	rect1	= new Rect(
				aRevCorners1[ 0 ].x, aRevCorners1[ 0 ].y,
				aRevCorners1[ 2 ].x - aRevCorners1[ 0 ].x,
				aRevCorners1[ 1 ].y - aRevCorners1[ 0 ].y );
			Rect	rect2	= new Rect(
				aRevCorners2[ 0 ].x, aRevCorners2[ 0 ].y,
				aRevCorners2[ 2 ].x - aRevCorners2[ 0 ].x,
				aRevCorners2[ 1 ].y - aRevCorners2[ 0 ].y );

			// Rect2's origin is tested against rect1 widened by rect2's size on the low sides.
			// Example on x: rect1 spans 0..100 and rect2 is 20 wide, so pos5 is -20 and pos6 is
			// 100; an origin at -25 is outside, one at -15 overlaps by 5.
			float pos1 = rect2.position.x;
			float pos2 = rect2.position.y;
			float pos3 = rect1.position.y - rect2.height;
			float pos4 = rect1.position.y + rect1.height;
			float pos5 = rect1.position.x - rect2.width;
			float pos6 = rect1.position.x + rect1.width;

			// Each branch rejects one side: rect2 fully below, fully above, fully left, or fully
			// right of rect1. Touching edges count as overlapping.
			if ( pos2 < pos3 )
			{
				return false;
			}
			else if ( pos4 < pos2 )
			{
				return false;
			}
			else if ( pos1 < pos5 )
			{
				return false;
			}
			else if ( pos6 < pos1 )
			{
				return false;
			}
			return true;
		}


		#endregion
		#region control api
		/// <param name="_rt"></param>
		public void SetListParent( RectTransform _rt )
		{
			// Only stores the root; the scroll view search for culling happens in Initialize, so
			// call this through Initialize for culling to work.
			m_content		= _rt;
		}
		/// <param name="_thumbnail"></param>
		public void AddThumbnail( ThumbnailBase _thumbnail )
		{
			if ( m_thumbnailSettings != null )
			{
				// Without settings the thumbnail keeps whatever it already has; Awake normally
				// ensures ThumbnailSettings.Default is set.
				_thumbnail.SetThumbnailSettings( m_thumbnailSettings );
			}
			//	イベント.
			_thumbnail.onTap.AddListener( OnTap );
			_thumbnail.onLongTap.AddListener( OnLongTap );
			_thumbnail.onDragBegin.AddListener( OnBeginDrag );
			_thumbnail.onDragging.AddListener( OnDrag );
			_thumbnail.onDragEnd.AddListener( OnEndDrag );
			_thumbnail.onSelectChange.AddListener( OnChangeSelect );
			_thumbnail.enableButtonSe	= m_bEnableThumbnailSe;
			//	リストに追加
			m_thumbnailList.Add( _thumbnail );
		}
		/// <param name="_thumbnail"></param>
		/// <returns></returns>
		public int GetThumbnailIndex( ThumbnailBase _thumbnail )
		{
			// Returns the position among the transform's siblings, which can differ from the
			// position in m_thumbnailList, for example while a drag spacer exists.
			int		index	= _thumbnail.transform.GetSiblingIndex();
			return index;
		}
		/// <param name="_max"></param>
		private void OnSelectionReachMax( int _max )
		{
			//	最大数になっても選んでいないものは選択可能を切る.
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				ThumbnailBase	thumb	= m_thumbnailList[ i ];
				if (m_selectedList.Contains( thumb ))
				{
					continue;
				}
				thumb.SetInteractable( false );
			}
			m_onReachMaxEvent.Invoke();
		}
		/// <param name="_max"></param>
		private void OnSelectionBellowMax( int _max )
		{
			//	その他のサムネイルを選択可能にする.
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				ThumbnailBase	thumb	= m_thumbnailList[i];
				// Thumbnails that stayed selected are skipped for interactability, but every
				// thumbnail refreshes its button state.
				if (!m_selectedList.Contains( thumb ))
				{
					thumb.SetInteractable( true );
				}
				thumb.UpdateButtonState( thumb.visibleSetting );
			}
			m_onBellowMaxEvent.Invoke();
		}
		/// <param name="_thumb"></param>
		private void OnTap( ThumbnailBase _thumb )
		{
			// With the flag off the tap is dropped, not queued.
			if (m_bEnableTapEvent)
			{
				m_onTap.Invoke( _thumb );
			}
		}
		/// <param name="_thumb"></param>
		private void OnLongTap( ThumbnailBase _thumb )
		{
			if (m_bEnableLongTapEvent)
			{
				m_onLongTap.Invoke( _thumb );
			}
		}
		/// <param name="_thumb"></param>
		/// <param name="_selected"></param>
		public void OnChangeSelect( ThumbnailBase _thumb, bool _selected )
		{
			// Selection bookkeeping happens before listeners are told, so onSelect handlers
			// already see the updated m_selectedList and select numbers.
			if ( _selected )
			{
				SelectionAdd( _thumb );
			}else{
				SelectionRemove( _thumb );
			}

			m_onSelect.Invoke( _thumb, _selected );
		}
		#region sort and filter
		/// <param name="sort"></param>
		protected void AddSort( Sort sort )
		{
			// A repeated id replaces the sort but adds no new menu entry, so the menu keeps the
			// first name registered for that id.
			if (m_sorts.ContainsKey( sort.id ))
			{
				m_sorts[sort.id]	= sort;
			}else{
				m_sorts.Add( sort.id, sort );
				if ( m_sortMenu != null )
				{
					m_sortMenu.AddSort( sort.name );
				}
			}
		}
		protected internal void SortById( int _id )
		{
			// Unknown ids are ignored and m_sortMode keeps its old value; this includes the
			// default mode 0 when no sort has id 0.
			if (!m_sorts.ContainsKey(_id))
			{
				return;
			}
			m_sortMode		= _id;
			SortByFunc( m_sorts[_id].func );
		}
		public void SortByFunc( Comparison<ThumbnailBase> sortFunc )
		{
			// The comparison sorts ascending. Descend is made by reversing afterwards, so equal
			// elements also come out in reversed order.
			m_thumbnailList.Sort( sortFunc );
			//	反転.
			if ( m_sortOrder == ThumbnailListSortMenu.SortOrder.Descend )
			{
				m_thumbnailList.Reverse();
			}
			//	ヒエラルキーのソート.
			for (int i = m_thumbnailList.Count-1; 0 <= i; i--)
			{
				m_thumbnailList[i].transform.SetSiblingIndex( i );
			}
			m_onSortEnd.Invoke();
		}
		public void SetSortOrder( ThumbnailListSortMenu.SortOrder _sortOrder )
		{
			m_sortOrder		= _sortOrder;
			// Re-sorts with the current mode at once; if that mode is not registered only the
			// stored order changes.
			SortById( m_sortMode );
		}
		/// <param name="_filter"></param>
		protected void AddFilter( Filter _filter )
		{
			// Filters are keyed by their bit position, so two filters with the same flagIndex
			// replace each other and only the first name stays in the menu.
			if (m_filters.ContainsKey(_filter.flagIndex))
			{
				m_filters[_filter.flagIndex]	= _filter;
			}else{
				m_filters.Add( _filter.flagIndex, _filter );
				if ( m_sortMenu != null )
				{
					m_sortMenu.AddFilter( _filter.name );
				}
			}
		}
		protected internal void SetFilterFlag( int _flag )
		{
			m_filterFlags	= _flag;
			UpdateFilter( m_filterFlags );
		}
		protected internal void AddFilterFlag( int _flag )
		{
			// Example: flags 0b001 plus 0b100 give 0b101, and every filter is reapplied.
			int		flags	= ( m_filterFlags | _flag );
			SetFilterFlag( flags );
		}
		protected internal void RemoveFilterFlag( int _flag )
		{
			// Example: flags 0b101 with 0b100 removed give 0b001.
			int		flags	= ( m_filterFlags & ( ~_flag ) );
			SetFilterFlag( flags );
		}
		protected internal void ClearFilterFlag()
		{
			SetFilterFlag( 0x00 );
		}
		private void UpdateFilter( int _filterFlags )
		{
			List<Filter>	listOnFilter	= new List<Filter>();
			foreach (KeyValuePair<int, Filter> pair in m_filters)
			{
				// A filter is on when its bit is set; bits without a registered filter are
				// ignored.
				if (( _filterFlags & ( 1 << pair.Key ) ) != 0)
				{
					listOnFilter.Add( pair.Value );
				}
			}
			for (int i = 0; i < m_thumbnailList.Count; i++)
			{
				bool	bActive	= false;
				// With no filter on, every thumbnail is shown; otherwise a thumbnail is shown if
				// any active filter accepts it (OR). Example: filters 0 and 2 on, a thumbnail
				// passing only filter 2 stays active.
				if (listOnFilter.Count == 0)
				{
					bActive	= true;
				}else{
					for (int j = 0; j < listOnFilter.Count; j++)
					{
						if (listOnFilter[j].func( m_thumbnailList[i] ))
						{
							bActive	= true;
							break;
						}
					}
				}
				// Filtering only toggles the GameObject; hidden thumbnails stay in m_thumbnailList
				// and in the selection.
				m_thumbnailList[i].gameObject.SetActive( bActive );
			}
		}
		protected void UpdateFilter()
		{
			UpdateFilter( m_filterFlags );
		}
		/// <summary>
		/// フィルタされてActiveになっているサムネイルの数.
		/// </summary>
		/// <returns></returns>
		public int GetNumActive()
		{
			int	num	= 0;
			for (int i = 0; i < m_thumbnailList.Count; i++)
			{
				ThumbnailBase	thumb	= m_thumbnailList[i];
				// activeSelf counts thumbnails the filter left on, even if a parent object is
				// inactive.
				if (thumb.gameObject.activeSelf)
				{
					num++;
				}
			}
			return num;
		}
		/// <summary>
		/// 登録されている全サムネイルの数.
		/// </summary>
		/// <returns></returns>
		public int GetNumAll()
		{
			return m_thumbnailList.Count;
		}
		#endregion
		/// <summary>
		/// イベント解除.
		/// </summary>
		public virtual void ClearEvents()
		{
			m_onSortEnd.RemoveAllListeners();
			m_onTapExit.RemoveAllListeners();
			m_onTap.RemoveAllListeners();
			m_onLongTap.RemoveAllListeners();
			m_onSelect.RemoveAllListeners();
			m_onReachMaxEvent.RemoveAllListeners();
			m_onBellowMaxEvent.RemoveAllListeners();
			m_onSwapThumbnail.RemoveAllListeners();
			// Removes the listeners of all these list events, including those added by CoSelect
			// and AddSingleSelectEvent; m_onExitComplete is cleared only by ClearOnExitComplete.
			m_onReturnFromDetailEvent.RemoveAllListeners();
			if ( m_buttonExit != null )
			{
				// Clears the exit listener that PlayIn adds, so a new PlayIn does not stack a
				// second one.
				m_buttonExit.onClick.RemoveAllListeners();
			}
		}
		/// <summary>
		/// リスト内のサムネイルを解放する.
		/// </summary>
		protected void ClearThumbnail()
		{
			for( int i = 0; i < m_thumbnailList.Count; i++ )
			{
				if( m_thumbnailList[ i ] != null )
				{
					// Thumbnails go back to the pool instead of being destroyed, and the selection
					// is dropped together with the list.
					Factory.ReturnPool( m_thumbnailList[ i ] );
				}
			}
			m_thumbnailList.Clear();
			m_selectedList.Clear();
		}
		/// <summary>
		/// 選択中リスト取得.
		/// </summary>
		/// <returns></returns>
		public List<ThumbnailBase> GetSelectedList()
		{
			// This is the live list, not a copy; the caller sees later changes, and changes made
			// by the caller alter the selection state.
			return m_selectedList;
		}
		public int GetSelectNum()
		{
			return GetSelectedList().Count;
		}
		/// <summary>
		/// 奥側から表示.
		/// </summary>
		/// <returns></returns>
		protected IEnumerator PlayIn()
		{
			if ( m_animatorSlide == null )
			{
				yield break;
			}
			// Starts the "in" animation trigger, then waits one frame so the animator has entered
			// the new state before its progress is read.
			m_animatorSlide.SetTrigger( "in" );
			yield return null;
			//	計算待ち(フレーム前に計算されないため、コルーチンが開始で実行された瞬間は計算されていない状態になる.
			yield return new WaitWhile( ()=> m_animatorSlide.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f );
			if (m_buttonSortFilter != null)
			{
				m_buttonSortFilter.enabled	= true;
			}
			if ( m_buttonExit != null )
			{
				// Buttons are enabled only after the animation, so they cannot be used while the
				// list slides in.
				m_buttonExit.enabled	= true;
				//	終了ボタンの登録.
				m_buttonExit.onClick.AddListener( ()=>
				{
					m_onTapExit.Invoke();
				});
				//	戻るキーの登録.
				BackKeyManager.Instance.Regist( "ThumbnailList:" + this.gameObject.scene.name, ()=>
					{
						m_buttonExit.onClick.Invoke();
					});
			}
		}
		/// <returns></returns>
		protected IEnumerator PlayOut()
		{
			//	全サムネイルのイベントを解除.
			ClearAllThumbEvent();
			//	問いかけの待機.
			if (m_queryExitFunction != null)
			{
				// Waits frame by frame until the query function returns true; with no function set
				// there is no wait.
				yield return new WaitWhile( ()=>
				{
					return !m_queryExitFunction();;
				});
			}

			if (m_animatorSlide != null)
			{
				// Waits 0.1 seconds in scaled time before the "out" trigger, then one more frame
				// before reading animator progress, as in PlayIn.
				yield return new WaitForSeconds( 0.1f );
				//	終了.
				m_animatorSlide.SetTrigger( "out" );
				yield return null;
				//	アニメーション待ち.
				yield return new WaitWhile( ()=> m_animatorSlide.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f );
				if (m_buttonSortFilter != null)
				{
					m_buttonSortFilter.enabled	= false;
				}
				if ( m_buttonExit != null )
				{
					m_buttonExit.enabled	= false;
					//	戻るキーの登録の解除.
					BackKeyManager.Instance.Unregist( "ThumbnailList:" + this.gameObject.scene.name );
				}
			}
			// Runs whether or not an animator exists; the thumbnails go back to the pool before
			// onExitComplete listeners run.
			ClearThumbnail();
			m_onExitComplete.Invoke();
		}
		/// <summary>
		/// Shows the list until the exit button, or with _bTapEnds a tap, ends the choice, then hides it and
		/// hands on the tapped thumbnail (null on exit) and the serials selected at that moment.
		/// </summary>
		protected IEnumerator CoSelect( bool _bTapEnds, UnityAction<ThumbnailBase, List<ulong>> _onEnd, UnityAction<ulong> _onLongTap )
		{
			bool			bExit	= false;
			ThumbnailBase	tapped	= null;
			// Listeners added here are not removed by CoSelect itself; the next Initialize or
			// ClearEvents removes them.
			onTapExit.AddListener( ()=> bExit = true );
			if (_bTapEnds)
			{
				onTap.AddListener( ( ThumbnailBase _thumb )=> { tapped = _thumb; bExit = true; } );
			}
			// Long taps never end the round; they only pass the thumbnail's serial id to
			// _onLongTap, which must not be null.
			onLongTap.AddListener( ( ThumbnailBase _thumb )=> _onLongTap( _thumb.serialId ) );
			gameObject.SetActive( true );
			yield return PlayIn();
			yield return new WaitUntil( ()=> bExit );
			// Serial ids are copied before PlayOut because PlayOut's ClearThumbnail empties the
			// selected list.
			List<ulong>	serialIds	= GetSelectedList().ConvertAll( ( ThumbnailBase _thumb )=> _thumb.serialId );
			yield return PlayOut();
			gameObject.SetActive( false );
			// The tapped thumbnail has already been returned to the pool by PlayOut when _onEnd
			// receives it.
			_onEnd( tapped, serialIds );
		}
		/// <summary>
		/// 終了完了時のイベントを設定する.
		/// </summary>
		/// <param name="_action"></param>
		public void AddOnExitComplete( UnityAction _action )
		{
			// Listeners stay across sessions; only ClearOnExitComplete removes them, ClearEvents
			// does not.
			m_onExitComplete.AddListener( _action );
		}
		/// <summary>
		/// 終了完了時のイベントを全解除.
		/// </summary>
		public void ClearOnExitComplete()
		{
			m_onExitComplete.RemoveAllListeners();
		}
		/// <summary>
		/// 全てのサムネイルのイベント解除.
		/// </summary>
		public void ClearAllThumbEvent()
		{
			// Drag listeners stay, so dragging and swapping still work after this.
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				thumbnailList[i].onTap.RemoveAllListeners();
				thumbnailList[i].onLongTap.RemoveAllListeners();
				thumbnailList[i].onSelectChange.RemoveAllListeners();
			}
		}
		/// <param name="_func"></param>
		public void SetExitQueryFunction( Func<bool> _func )
		{
			// The function is polled every frame by PlayOut and must return true to let the exit
			// go on.
			m_queryExitFunction	= _func;
		}
		/// <summary>
		/// 終了時の戻り先シーン.
		/// </summary>
		/// <param name="_scene"></param>
		public void SetStackScene( SceneStackBase _scene )
		{
			m_scene	= _scene;
		}
		#endregion
		/// <summary>
		/// 初期化処理.
		/// 呼ばれる前にリスト生成が済んでいること.
		/// </summary>
		public void Init()
		{
			ClearSelect();
		}
		/// <summary>
		/// 選択リストクリア.
		/// </summary>
		public void ClearSelect()
		{
			// Iterates over a copy, so the loop is unaffected if clearing a thumbnail's selected
			// flag changes m_selectedList.
			List<ThumbnailBase>		selectList	= new List<ThumbnailBase>( m_selectedList );
			for (int i = 0; i < selectList.Count; i++)
			{
				selectList[i].selected		= false;
			}
			m_selectedList.Clear();
		}
		/// <summary>
		/// 与えられたサムネイルが選ばれているかどうか.
		/// </summary>
		/// <param name="_thumb"></param>
		/// <returns></returns>
		public bool IsSelected( ThumbnailBase _thumb )
		{
			// Linear search by reference through the selection.
			return m_selectedList.Contains( _thumb );
		}
		/// <param name="_maxNum"></param>
		public void SetSelectMaxNum( int _maxNum )
		{
			// No check against the current count; the reach and below events fire only when a
			// later add or remove hits the limit exactly.
			m_maxSelectable	= _maxNum;
		}
		/// <returns></returns>
		public int GetSelectMaxNum()
		{
			return m_maxSelectable;
		}
		/// <summary>
		/// 選択中リストに追加.
		/// </summary>
		/// <param name="_thumb"></param>
		public void SelectionAdd( ThumbnailBase _thumb )
		{
			//	重複チェック.
			if (m_selectedList.Contains( _thumb ))
			{
				// Duplicates are ignored before the limit check, so a thumbnail is never counted
				// twice.
				return;
			}
			//	上限チェック.
			if (m_selectedList.Count < m_maxSelectable)
			{
				m_selectedList.Add( _thumb );
				if (m_selectedList.Count == m_maxSelectable)
				{
					OnSelectionReachMax( m_selectedList.Count );
				}
			}
			UpdateSelectNo();
		}
		/// <param name="_thumb"></param>
		public void SelectionRemove( ThumbnailBase _thumb )
		{
			if (m_selectedList.Contains( _thumb ))
			{
				m_selectedList.Remove( _thumb );

				//	最大選択数の一つ下になった.
				if (m_selectedList.Count == (m_maxSelectable-1))
				{
					OnSelectionBellowMax( (m_maxSelectable-1) );
				}
				UpdateSelectNo();
			}
		}
		/// <summary>
		/// Same live list as GetSelectedList.
		/// </summary>
		public List<ThumbnailBase> GetSelected()
		{
			return m_selectedList;
		}
		/// <summary>
		/// 選択番号の更新.
		/// </summary>
		public void UpdateSelectNo()
		{
			// A single selection is numbered 0; with two or more they are numbered 1 to n in
			// selection order. Example: selecting A then B gives A=1 and B=2, and after removing
			// A, B drops back to 0.
			if (m_selectedList.Count == 1)
			{
				m_selectedList[0].selectNo	= 0;
			}else{
				for (int i = 0; i < m_selectedList.Count; i++)
				{
					m_selectedList[i].selectNo	= i+1;
				}
			}
		}
		/// <summary>
		/// SE有効化.
		/// </summary>
		/// <param name="_enable"></param>
		public void SetEnableButtonSe( bool _enable )
		{
			// Stores the flag for later AddThumbnail calls and applies it to thumbnails already in
			// the list.
			m_bEnableThumbnailSe	= _enable;
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				thumbnailList[i].enableButtonSe	= m_bEnableThumbnailSe;
			}
		}
		/// <param name="_processFunc"></param>
		public void ProcessAllThumbnails( UnityAction<ThumbnailBase> _processFunc )
		{
			// A null action is ignored; each thumbnail is visited in list order, hidden ones
			// included.
			if (_processFunc == null)
			{
				return;
			}
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				_processFunc( thumbnailList[i] );
			}
		}
		/// <param name="_bSelect"></param>
		/// <param name="_matchFunc"></param>
		public void SetSelectedByMatchFunc( bool _bSelect,
			Func<ThumbnailBase, bool> _matchFunc )
		{
			if (_matchFunc == null)
			{
				return;
			}
			ProcessAllThumbnails( ( ThumbnailBase _thumbnail )=>
			{
				//	一致したら.
				if (_matchFunc( _thumbnail ))
				{
					//	選択処理を発行.
					_thumbnail.SetSelected( _bSelect, true );
				}
			});
		}
		/// <summary>
		/// ラムダ式が使えないためシリアルIDから一致判別する専用.
		/// </summary>
		/// <param name="_serialIds"></param>
		/// <param name="_bSelect"></param>
		public void SetSelectedBySerialIds( List<ulong> _serialIds, bool _bSelect )
		{
			//	0は削除しておく.
			_serialIds.Remove( 0 );
			SetSelectedByMatchFunc( _bSelect, ( ThumbnailBase _thumbnail ) =>
			{
				if (_serialIds.Contains( _thumbnail.serialId ))
				{
					return true;
				}
				return false;
			} );
		}
		/// <summary>
		/// ラムダ式が使えないためアイテムIDから一致判別する.
		/// 実行時に参照がない場合がある際は選択処理は行われません.
		/// </summary>
		/// <param name="_itemIds"></param>
		/// <param name="_bSelect"></param>
		public void SetSelectedByItemIds( List<uint> _itemIds, bool _bSelect )
		{
			// As with serial ids, this changes the caller's list and takes out only the first 0.
			_itemIds.Remove( 0 );
			SetSelectedByMatchFunc( _bSelect, ( ThumbnailBase _thumbnail ) =>
			{
				if (_itemIds.Contains( _thumbnail.itemId ))
				{
					return true;
				}
				return false;
			} );
		}
		/// <summary>
		/// オート設定を取ったサムネイルが勝手に押されたものになるように実装する.
		/// </summary>
		public void AddSingleSelectEvent()
		{
			// Shared by both closures below, which keep it pointing at the single current
			// selection.
			ThumbnailBase	selectNow	= null;
			onTap.AddListener((ThumbnailBase _selectThumb)=>
			{
				// A tap deselects the previous thumbnail and selects the tapped one; tapping the
				// same thumbnail again deselects and then reselects it.
				if (selectNow != null)
				{
					selectNow.SetSelected( false, true );
				}
				selectNow	= _selectThumb;
				selectNow.SetSelected( true, true );
			});
			//	外部CB用のロジック.
			onSelect.AddListener( ( ThumbnailBase _baseThumb, bool _selected ) =>
			{
				// Runs on every selection change passed on by OnChangeSelect; it clears the stored
				// thumbnail, then stores the changed one if it was selected or null if it was
				// deselected.
				if (selectNow != null)
				{
					selectNow.SetSelected( false, false );
				}

				if (_selected)
				{
					selectNow = _baseThumb;
				}
				else
				{
					selectNow	= null;
				}
			} );
		}
		//	ドラッグの割り当てをここで行う.
		/// <summary>
		/// 入れ替え有効化.
		/// </summary>
		/// <param name="_enable"></param>
		public void SetEnableDragEndSwap( bool _enable )
		{
			// Only read in OnEndDrag; drags reorder by the spacer either way.
			m_bOnDragEndSwap	= _enable;
		}
		/// <param name="thumbnail"></param>
		/// <param name="pointerEventData"></param>
		private void OnBeginDrag( ThumbnailBase thumbnail, PointerEventData pointerEventData )
		{
			//	新しいターゲットがタッチをしてきた場合はいらない.
			if (m_draggingThumbnail != null )
			{
				return;
			}
			m_draggingThumbnail		= thumbnail;
			//	最初の同じ並びに移動.
			int	siblingIndex		= m_draggingThumbnail.transform.GetSiblingIndex();
			//	ドラッグ中に解放をすると稀にスペーサーオブジェクトが残ったままになるため削除しておく.
			if (m_swapSpacerObj != null)
			{
				// Any leftover spacer is destroyed first, so at most one exists.
				GameObject.DestroyImmediate( m_swapSpacerObj );
			}
			m_swapSpacerObj			= new GameObject();
			m_swapSpacerObj.AddComponent<RectTransform>();
			// The spacer takes the thumbnail's old sibling index in the same parent, keeping its
			// slot in the layout.
			m_swapSpacerObj.transform.SetParent( m_draggingThumbnail.transform.parent, false );
			m_swapSpacerObj.transform.SetSiblingIndex( siblingIndex );
			//	入力を切って ignoreLayout = true にすると動かなくなる.
			m_draggingLayoutElement		= m_draggingThumbnail.gameObject.AddComponent<LayoutElement>();
			// With ignoreLayout the layout group no longer positions the thumbnail, so it can be
			// moved freely while dragged.
			m_draggingLayoutElement.ignoreLayout	= true;
			
			// Moving it last draws it above the other thumbnails during the drag.
			m_draggingThumbnail.transform.SetAsLastSibling();
		}
		/// <summary>
		/// ドラッグ中.
		/// </summary>
		/// <param name="thumbnail"></param>
		/// <param name="pointerEventData"></param>
		private void OnDrag( ThumbnailBase thumbnail, PointerEventData pointerEventData )
		{
		}
		/// <summary>
		/// ドラッグ.
		/// </summary>
		/// <param name="thumbnail"></param>
		/// <param name="pointerEventData"></param>
		private void OnEndDrag( ThumbnailBase thumbnail, PointerEventData pointerEventData )
		{
			//	SpacerObject とソートを入れ替えてお終い.
			if (m_swapSpacerObj != null)
			{
				// The thumbnail first returns to the spacer's slot, so without a swap target the
				// drag leaves the order unchanged.
				m_draggingThumbnail.transform.SetSiblingIndex( m_swapSpacerObj.transform.GetSiblingIndex() );
				GameObject.DestroyImmediate( m_swapSpacerObj );
			}
			if( m_bOnDragEndSwap )
			{
				//	新しく Graphic の Raycast に反応させる.
				PointerEventData		newData		= new PointerEventData( EventSystem.current );
				newData.position	= pointerEventData.position;
				List<RaycastResult>		results		= new List<RaycastResult>();
				EventSystem.current.RaycastAll( newData, results );
				//	反応した中から入れ替え先を探す.
				for (int i = 0; i < results.Count; i++)
				{
					//	ThumbnailBase 持ってないとだめ.
					ThumbnailBase	checkThumb	= results[i].gameObject.GetComponent<ThumbnailBase>(); 
					// Only the hit object itself is checked for ThumbnailBase; hits on its child
					// graphics are skipped.
					if ( checkThumb == null )
					{
						continue;
					}
					//	自分自身はパス.
					if( checkThumb.GetInstanceID() == m_draggingThumbnail.GetInstanceID() )
					{
						continue;
					}
					//	新しくSetしなくても入れ替える.
					int	checkIndex		= checkThumb.transform.GetSiblingIndex();
					checkThumb.transform.SetSiblingIndex( m_draggingThumbnail.transform.GetSiblingIndex() );
					m_draggingThumbnail.transform.SetSiblingIndex( checkIndex );
					m_onSwapThumbnail.Invoke( m_draggingThumbnail, checkThumb );
					//	処理終了.
					break;
				}
			}
			if ( m_draggingLayoutElement != null )
			{
				// Removing the LayoutElement hands the thumbnail back to the layout group, which
				// places it at its new sibling index.
				GameObject.DestroyImmediate( m_draggingLayoutElement );
				m_draggingLayoutElement	= null;
			}
			m_draggingThumbnail	= null;
		}
		/// <summary>
		/// フィルタ.
		/// </summary>
		public struct Filter
		{
			/// <summary>
			/// Both the m_filters key and the bit position in the filter flags; C# masks shift
			/// counts to five bits, so only 0 to 31 map to distinct bits.
			/// </summary>
			public	int								flagIndex;
			public	string							name;
			/// <summary>
			/// Returns true to keep the thumbnail shown while this filter is on.
			/// </summary>
			public	Func<ThumbnailBase, bool>		func;
		}
		/// <summary>
		/// ソート.
		/// </summary>
		public struct Sort
		{
			/// <summary>
			/// Key in m_sorts and the value stored in sortMode.
			/// </summary>
			public	int								id;
			public	string							name;
			/// <summary>
			/// Comparison used for an ascending sort; SortByFunc reverses the result for Descend.
			/// </summary>
			public	Comparison<ThumbnailBase>		func;
		}
	}
}
