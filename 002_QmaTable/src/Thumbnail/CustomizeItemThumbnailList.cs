/*
 * Builds a scrollable thumbnail list of avatar customization parts. Initialize registers six
 * filters, each keeping only thumbnails whose avatarPos equals one avatar position, and one
 * default sort, then selects the head filter in ascending order. Generation clears the list,
 * creates a thumbnail per data item, fills it from that item, runs the caller's setup callback on
 * it, and pauses after every few thumbnails. The end event reports how many thumbnails resulted.
 * The synchronous entry points drain the same coroutine in one call, so the pauses do not spread
 * work over frames there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Thumbnail
{
	//======================================================================
	/// <summary>
	/// カスタマイズアイテム一覧
	/// </summary>
	public class CustomizeItemThumbnailList : ThumbnailListBase
	{
		//----------------------------------------------------------------------
		#region enum
		/// <summary>絞り込みフィルター</summary>
		public enum FilterType
		{
			/// <summary>
			/// The integer of each value (Head 0 through Accessory2 5) is used as the flagIndex of
			/// the matching filter in Initialize and as the argument to SetFilterFlag, so
			/// reordering values changes which flag each filter answers to.
			/// </summary>
			Head,		// 頭部
			Face,		// 顔面
			AllHead,	// フルフェイス
			Body,		// 体
			Accessory1,	// アクセサリ1
			Accessory2,	// アクセサリ2
		}

		/// <summary>並び替え種別</summary>
		public enum SortType
		{
			None,
		}

		/// <summary>動作モード</summary>
		public enum Mode
		{
			Equip,		// 着せ替え
		}
		#endregion

		//----------------------------------------------------------------------
		/// <summary>動作モード</summary>
		private Mode m_mode = default(Mode);
		/// <summary>
		/// 動作モードの取得/設定
		/// </summary>
		public Mode mode { get { return m_mode; } set { SetMode(value); } }


		//------------------------------------------------------------
		/// <summary>
		/// 獲得済みリストの生成終了通知イベント
		/// </summary>
		private GeneratePossessionsListEndEvent
			m_onGeneratePossessionsListEndEvent = new GeneratePossessionsListEndEvent();

		/// <summary>
		/// Listeners receive the thumbnail count when a generation finishes: 0 for an empty data
		/// list, otherwise GetNumAll().
		/// </summary>
		public GeneratePossessionsListEndEvent OnGeneratePossessionsListEndEvent
		{
			get { return m_onGeneratePossessionsListEndEvent; }
		}

		//----------------------------------------
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="_listParent">ボタン一覧の親Transform</param>
		/// <returns>初期化に成功したらtrue</returns>
		public override bool Initialize(RectTransform _listParent = null)
		{
			// ここまでの初期化に成功したか。
			bool bSuccess = base.Initialize(_listParent);

			// ここまでの初期化に成功していたら。
			if (bSuccess)
			{
				//----------------------------------------
				// フィルターを追加する。
				this.AddFilter(new Filter()
				{
					name = "頭", flagIndex = (int)FilterType.Head,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.Head; },
				});
				// Every filter delegate casts its thumbnail to CustomizeItemThumbnail, so a
				// thumbnail of any other type in this list would throw InvalidCastException when
				// filtering.
				this.AddFilter(new Filter()
				{
					name = "顔", flagIndex = (int)FilterType.Face,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.Face; },
				});
				this.AddFilter(new Filter()
				{
					name = "フルフェイス", flagIndex = (int)FilterType.AllHead,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.AllHead; },
				});
				this.AddFilter(new Filter()
				{
					name = "体", flagIndex = (int)FilterType.Body,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.Body; },
				});
				this.AddFilter(new Filter()
				{
					name = "アクセサリ胸", flagIndex = (int)FilterType.Accessory1,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.Accessory1; },
				});
				this.AddFilter(new Filter()
				{
					name = "アクセサリ腰", flagIndex = (int)FilterType.Accessory2,
					func = delegate(ThumbnailBase _thumb) { return ((CustomizeItemThumbnail)_thumb).avatarPos == QmaEnums.AvatarPos.Accessory2; },
				});

				//----------------------------------------
				// 並び順を追加する。
				this.AddSort(new Sort() { id = (int)SortType.None, name = "デフォルト",
					func = SortCustomizeItemFunc.Default,
				});
			}
			
			//----------------------------------------
			// 初期状態 頭 昇順
			SetFilterFlag((int)FilterType.Head);
			SetSortOrder(ThumbnailListSortMenu.SortOrder.Ascend);

			// Listeners are wiped on every Initialize, so subscriptions must be made after
			// initializing or they are lost.
			m_onGeneratePossessionsListEndEvent.RemoveAllListeners();

			return (bSuccess);
		}

		//----------------------------------------------------------------------
		// 獲得済みリスト
		//----------------------------------------------------------------------
		/// <summary>
		/// 獲得済みリストの生成
		/// </summary>
		public void GeneratePossessionList()
		{
			// Uses the avatar cache's list as data and a callback that does nothing, so thumbnails
			// keep only what SetFromInstance sets.
			GeneratePossessionsList(ResponseCacheBase<AvatarCache>.Instance.List, delegate(CustomizeItemThumbnail _thumb) { return; });
		}

		/// <summary>
		/// 獲得済みリストの生成
		/// </summary>
		public void GeneratePossessionsList(
			List<QmaAvatarPartsInstanceData> generateDataList,
			UnityAction<CustomizeItemThumbnail> _thumbnailSettingFunc)
		{
			// Calling MoveNext until false runs the whole coroutine at once; each yield return
			// null only ends one MoveNext step, so no frame passes before this method returns.
			var ops = CoGeneratePossessionsList(generateDataList, _thumbnailSettingFunc);
			while(ops.MoveNext()){}
		}

		public IEnumerator CoGeneratePossessionsList(
			List<QmaAvatarPartsInstanceData> generateDataList,
			UnityAction<CustomizeItemThumbnail> _thumbnailSettingFunc,
			int oneFrameGenNum = 5)
		{
			ClearThumbnail();

			var dataList = generateDataList;

			// 0件の場合、コルーチンを終了する。
			if (dataList.Count == 0)
			{
				m_onGeneratePossessionsListEndEvent.Invoke(dataList.Count);

				yield break;
			}

			int createCount = 0;
			for (int i = 0; i < dataList.Count; ++i)
			{
				// サムネイル情報を設定する。
				CustomizeItemThumbnail thumb = Factory.CreateCustomizeItemThumbnail(content);

				// The thumbnail is registered before it is filled and before the caller's callback
				// runs, so the callback sees a thumbnail already in the list.
				AddThumbnail(thumb);

				thumb.SetFromInstance(dataList[i]);
				_thumbnailSettingFunc(thumb);

				// Effectの大量生成エラー対策
				// 一定数カードを生成する事にyield returnして1フレーム待つようにする。
				++createCount;
				// With the default oneFrameGenNum of 5 the loop pauses after the 5th and 10th
				// thumbnails, so 12 items take three steps; a value of 0 or less pauses after
				// every thumbnail.
				if (oneFrameGenNum <= createCount) {
					createCount = 0;
					yield return null;
				}
			}

			// 表示数を更新する。
			m_onGeneratePossessionsListEndEvent.Invoke(GetNumAll());
		}
		
		//----------------------------------------
		/// <summary>
		/// 動作モードの設定
		/// </summary>
		private void SetMode(Mode _mode)
		{
			// Only stores the value; changing the mode has no other effect here.
			m_mode = _mode;
		}
	}
}
