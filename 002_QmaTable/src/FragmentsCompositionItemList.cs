/*
 * Shows owned composite items for up to five rarity tiers as selectable thumbnails under
 * m_listRoot, and tracks how many of each tier are chosen as lists of repeated item IDs.
 * SetThumbnailSettings should run before ItemThumbnailListCreate, which builds thumbnails only
 * while m_thumbnailList is empty; ClearEvents destroys them so the next create call rebuilds them.
 * SetCompositionItemList records a tier's count, and GetCompositionUseItemIdList joins all tiers
 * into one ID list capped at 20 entries. ClearSelect and ClearMaterialList reset the counts, and
 * ClearSelect also deselects every thumbnail.
 */
using System.Collections.Generic;
using Thumbnail;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// かけら強化トップ画面用アイテムリスト
/// </summary>
public class FragmentsCompositionItemList : MonoBehaviour
{
	#region プライベート変数
	/// <summary>
	/// Parent transform that every created thumbnail is attached to.
	/// </summary>
	[SerializeField, ObjNullChecker.NotNull] private Transform m_listRoot;
	private ThumbnailSettings m_thumbnailSettings = null;
	private List<uint> m_normalItemIdList = new List<uint>();
	private List<uint> m_rareItemIdList = new List<uint>();
	private List<uint> m_superRareItemIdList = new List<uint>();
	private List<uint> m_superSuperRareItemIdList = new List<uint>();
	private List<uint> m_ultimateRareItemIdList = new List<uint>();
	/// <summary>
	/// Thumbnails in creation order (normal first). An empty list is what lets
	/// ItemThumbnailListCreate build them.
	/// </summary>
	private List<ThumbnailBase> m_thumbnailList = new List<ThumbnailBase>();
	private uint m_itemTypeNum = 5;
	#endregion	// プライベート変数

	#region 関数
	public void SetThumbnailSettings( ThumbnailSettings _settings )
	{
		// Only thumbnails created after this call get these settings; existing thumbnails are not
		// updated.
		m_thumbnailSettings = _settings;
	}
	/// <summary>
	/// Resets all tier counts on every call, even when the thumbnails already exist and are
	/// therefore not rebuilt.
	/// </summary>
	public void ItemThumbnailListCreate( UnityAction<ThumbnailBase,bool> _materialSelectAction )
	{
		//サムネイル作成前に材料リストのクリア
		m_normalItemIdList.Clear();
		m_rareItemIdList.Clear();
		m_superRareItemIdList.Clear();
		m_superSuperRareItemIdList.Clear();
		m_ultimateRareItemIdList.Clear();

		// Each tier is looked up by its own enum value as an item ID. A null result or a Num of
		// zero skips that tier, so anywhere from 0 to 5 thumbnails may be built.
		QmaItemInstanceData normal = ResponseCacheBase<ItemCache>.Instance.Find( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemNormal );
		QmaItemInstanceData rare = ResponseCacheBase<ItemCache>.Instance.Find( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemRare );
		QmaItemInstanceData superRare = ResponseCacheBase<ItemCache>.Instance.Find( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperRare );
		QmaItemInstanceData superSuperRare = ResponseCacheBase<ItemCache>.Instance.Find( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperSuperRare );
		QmaItemInstanceData ultimateRare = ResponseCacheBase<ItemCache>.Instance.Find( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemUltimateRare );

		// サムネイル未作成時に作成.
		if ( m_thumbnailList.Count == 0 )
		{
			// アイテム.
			if ( normal != null && 0 < normal.Num )
			{
				ItemThumbnail thumbnail = Factory.CreateItemThumbnail( m_listRoot );
				thumbnail.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
				thumbnail.SetFromInstance( normal );
				// Each new thumbnail moves to the front of m_listRoot, so display order is the
				// reverse of creation order. For example, with normal and rare owned, the sibling
				// order is rare then normal, while m_thumbnailList holds normal then rare.
				thumbnail.transform.SetAsFirstSibling();
				// The handler receives the thumbnail and a bool on each selection change;
				// ClearEvents removes it.
				thumbnail.onSelectChange.AddListener( _materialSelectAction );
				thumbnail.SeLongTap = null;

				// Settings are optional; without them the thumbnail keeps whatever the factory
				// gave it.
				if( m_thumbnailSettings != null )
				{
					thumbnail.SetThumbnailSettings( m_thumbnailSettings );
				}
				
				m_thumbnailList.Add( thumbnail );
			}

			// アイテム.
			if ( rare != null && 0 < rare.Num )
			{
				ItemThumbnail thumbnail = Factory.CreateItemThumbnail( m_listRoot );
				thumbnail.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
				thumbnail.SetFromInstance( rare );
				thumbnail.transform.SetAsFirstSibling();
				thumbnail.onSelectChange.AddListener( _materialSelectAction );
				thumbnail.SeLongTap = null;

				if( m_thumbnailSettings != null )
				{
					thumbnail.SetThumbnailSettings( m_thumbnailSettings );
				}
				
				m_thumbnailList.Add( thumbnail );
			}

			// アイテム.
			if ( superRare != null && 0 < superRare.Num )
			{
				ItemThumbnail thumbnail = Factory.CreateItemThumbnail( m_listRoot );
				thumbnail.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
				thumbnail.SetFromInstance( superRare );
				thumbnail.transform.SetAsFirstSibling();
				thumbnail.onSelectChange.AddListener( _materialSelectAction );
				thumbnail.SeLongTap = null;

				if( m_thumbnailSettings != null )
				{
					thumbnail.SetThumbnailSettings( m_thumbnailSettings );
				}
				
				m_thumbnailList.Add( thumbnail );
			}

			// アイテム.
			if ( superSuperRare != null && 0 < superSuperRare.Num )
			{
				ItemThumbnail thumbnail = Factory.CreateItemThumbnail( m_listRoot );
				thumbnail.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
				thumbnail.SetFromInstance( superSuperRare );
				thumbnail.transform.SetAsFirstSibling();
				thumbnail.onSelectChange.AddListener( _materialSelectAction );
				thumbnail.SeLongTap = null;

				if( m_thumbnailSettings != null )
				{
					thumbnail.SetThumbnailSettings( m_thumbnailSettings );
				}
				
				m_thumbnailList.Add( thumbnail );
			}

			// アイテム.
			if ( ultimateRare != null && 0 < ultimateRare.Num )
			{
				ItemThumbnail thumbnail = Factory.CreateItemThumbnail( m_listRoot );
				thumbnail.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
				thumbnail.SetFromInstance( ultimateRare );
				thumbnail.transform.SetAsFirstSibling();
				thumbnail.onSelectChange.AddListener( _materialSelectAction );
				thumbnail.SeLongTap = null;

				if( m_thumbnailSettings != null )
				{
					thumbnail.SetThumbnailSettings( m_thumbnailSettings );
				}
				
				m_thumbnailList.Add( thumbnail );
			}
		}
	}
	/// <summary>
	/// 強化素材リストの設定
	/// </summary>
	public void SetCompositionItemList( QmaEnums.FragmentsLevelUpSetting _lvSetting, uint _itemNum  )
	{
		// Replaces the tier's list rather than adding to it. For example, CompositeItemRare with
		// _itemNum 3 leaves three copies of the rare ID, and 0 empties it. Values other than the
		// five tiers change nothing.
		switch ( _lvSetting )
		{
			case QmaEnums.FragmentsLevelUpSetting.CompositeItemNormal:
				m_normalItemIdList.Clear();
				for ( int i = 0; i < _itemNum; i++ )
				{
					m_normalItemIdList.Add( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemNormal );
				}
				break;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemRare:
				m_rareItemIdList.Clear();
				for ( int i = 0; i < _itemNum; i++ )
				{
					m_rareItemIdList.Add( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemRare );
				}
				break;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperRare:
				m_superRareItemIdList.Clear();
				for ( int i = 0; i < _itemNum; i++ )
				{
					m_superRareItemIdList.Add( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperRare );
				}
				break;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperSuperRare:
				m_superSuperRareItemIdList.Clear();
				for ( int i = 0; i < _itemNum; i++ )
				{
					m_superSuperRareItemIdList.Add( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperSuperRare );
				}
				break;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemUltimateRare:
				m_ultimateRareItemIdList.Clear();
				for ( int i = 0; i < _itemNum; i++ )
				{
					m_ultimateRareItemIdList.Add( (uint)QmaEnums.FragmentsLevelUpSetting.CompositeItemUltimateRare );
				}
				break;

			default:
				break;
		}
	}
	/// <summary>
	/// リストから対象の個数を取得
	/// </summary>
	public int GetCompositionItemNum( QmaEnums.FragmentsLevelUpSetting _lvSetting )
	{
		// Returns the count last set for the tier through SetCompositionItemList, or 0 after a
		// clear or for any other enum value.
		switch ( _lvSetting )
		{
			case QmaEnums.FragmentsLevelUpSetting.CompositeItemNormal:
				return m_normalItemIdList.Count;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemRare:
				return m_rareItemIdList.Count;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperRare:
				return m_superRareItemIdList.Count;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemSuperSuperRare:
				return m_superSuperRareItemIdList.Count;

			case QmaEnums.FragmentsLevelUpSetting.CompositeItemUltimateRare:
				return m_ultimateRareItemIdList.Count;

			default:
				return 0;
		}
	}
	public void ProcessAllThumbnails( UnityAction<ThumbnailBase> _processFunc )
	{
		// A null callback is ignored rather than invoked.
		if ( _processFunc == null )
		{
			return;
		}

		for ( int i = 0; i < m_thumbnailList.Count; ++i )
		{
			_processFunc( m_thumbnailList[i] );
		}
	}
	/// <summary>
	/// 強化素材アイテムのリストを取得
	/// </summary>
	public List<uint> GetCompositionUseItemIdList( )
	{
		// A new list is built on each call, so callers can change it without touching the stored
		// tier lists. Entries follow tier order: normal, rare, super rare, super super rare,
		// ultimate rare.
		List<uint> tempList = new List<uint>();

		if ( m_normalItemIdList.Count != 0 )
		{
			tempList.AddRange( m_normalItemIdList );
		}

		if ( m_rareItemIdList.Count != 0 )
		{
			tempList.AddRange( m_rareItemIdList );
		}

		if ( m_superRareItemIdList.Count != 0 )
		{
			tempList.AddRange( m_superRareItemIdList );
		}

		if ( m_superSuperRareItemIdList.Count != 0 )
		{
			tempList.AddRange( m_superSuperRareItemIdList );
		}

		if ( m_ultimateRareItemIdList.Count != 0 )
		{
			tempList.AddRange( m_ultimateRareItemIdList );
		}

		// The limit covers all tiers together. For example, 15 normal plus 6 rare gives 21 and
		// returns null, while exactly 20 is returned. Callers must handle a null result.
		if ( tempList.Count > 20 )
		{
			return null;
		}

		return tempList;
	}
	/// <summary>
	/// 素材リストのクリア
	/// </summary>
	public void ClearMaterialList( )
	{
		// Only the counts are cleared; thumbnails keep their selected state, unlike in
		// ClearSelect.
		m_normalItemIdList.Clear();
		m_rareItemIdList.Clear();
		m_superRareItemIdList.Clear();
		m_superSuperRareItemIdList.Clear();
		m_ultimateRareItemIdList.Clear();
	}
	/// <summary>
	/// サムネイル選択のクリア
	/// </summary>
	public void ClearSelect( bool _bevent = false )
	{
		// サムネイルの選択を解除.
		if ( m_thumbnailList.Count != 0 )
		{
			for ( int i = 0; i < m_thumbnailList.Count; i++ )
			{
				// Every thumbnail is deselected, not only those whose tiers have a count.
				m_thumbnailList[i].SetSelected( false, false );
			}
		}

		//選択リストをクリア.
		ClearMaterialList();
	}
	/// <summary>
	/// サムネイルイベント解除
	/// </summary>
	public void ClearEvents()
	{
		// サムネイルリストをクリア.
		if ( m_thumbnailList.Count != 0 )
		{
			for ( int i = 0; i < m_thumbnailList.Count; i++ )
			{
				// Listeners are removed before the GameObject is destroyed, so a pending selection
				// change cannot reach the handler. Unity runs Destroy at the end of the frame.
				m_thumbnailList[i].onSelectChange.RemoveAllListeners();
				Destroy( m_thumbnailList[i].gameObject );
			}
			// Emptying the list makes the next ItemThumbnailListCreate call create fresh
			// thumbnails.
			m_thumbnailList.Clear();
		}
	}
	#endregion // 関数
}
