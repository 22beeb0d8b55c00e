/*
 * Item thumbnail built on ThumbnailBase. SetFromInstance takes an owned-item record, shows its
 * count and looks up the master row by id; SetFromDetail and SetItem take a master row and set the
 * name, the illustration and a tooltip. Setting buttonState picks a row from a fixed table for
 * touch mode, collision and a visibility pattern, and UpdateButtonState then applies that pattern
 * and shows the count. ElementVisibleSettings turns a VisibleSetting into per-element flags.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

namespace Thumbnail
{
	/// <summary>
	/// アイテム用サムネイル.
	/// </summary>
	public class ItemThumbnail : ThumbnailBase
	{
		/// <summary>
		/// ロング・タップされた際のイベント引数.
		/// </summary>
		public class OnItemSelectEvent : UnityEvent<uint> { }

		/// <summary>
		/// ボタン挙動定義.
		/// </summary>
		public enum ButtonState
		{
			/// <summary>
			/// These values double as indexes into the table in SetButtonState, so their order and
			/// numbering must match its rows.
			/// </summary>
			Get = 0,           // 獲得画面
			CompositSozai,     // 合成素材
            LimitBrakeSozai,   // キャラ限界突破素材
		}

		/// <summary>
		/// システムボタンが無効になっている原因.
		/// </summary>
		public enum DisableReason
		{
			None = 0,
		}

		/// <summary>
		/// This must be set before itemNum, SetFromInstance, InitializeElements or
		/// UpdateButtonState run, since each of them uses it without a null check; Reset fills it
		/// from a child.
		/// </summary>
		[HeaderAttribute("アイテム")]
		[SerializeField]
		private ElementCountText m_count = null;

		/// <summary>
		/// アイテムの個数.
		/// </summary>
		private uint m_itemNum = 0;

		/// <summary>
		/// ボタンの挙動を定義.
		/// </summary>
		private ButtonState m_buttonState = ButtonState.Get;

		/// <summary>
		/// ロング・タップされた際に発火させるイベント.
		/// </summary>
		private OnItemSelectEvent m_onItemSelectEvent = new OnItemSelectEvent();

		/// <summary>
		/// アイテムの情報格納クラス.
		/// </summary>
		private QmaItemInstanceData m_instanceData = new QmaItemInstanceData();

		/// <summary>
		/// アイテムマスタ情報.
		/// </summary>
		private QmaTableTypes.ItemDetail m_itemDetail = default(QmaTableTypes.ItemDetail);

		/// <summary>
		/// アイテムの個数.
		/// </summary>
		public uint itemNum
		{
			get { return m_itemNum; }
			// The setter also writes the count text; SetFromInstance writes that text directly and
			// leaves this field as it was, so the two can differ.
			set { m_itemNum = value; m_count.count = m_itemNum; }
		}

		/// <summary>
		/// ボタンの挙動を定義.
		/// </summary>
		public ButtonState buttonState
		{
			get
			{
				return m_buttonState;
			}
			set
			{
				// Going through SetButtonState refreshes touch mode, collision and visibility as
				// well as the stored value.
				SetButtonState(value);
			}
		}

		/// <summary>
		/// アイテムの情報格納クラス
		/// </summary>
		public QmaItemInstanceData instanceData { get { return m_instanceData; } }

		/// <summary>
		/// アイテムマスタ情報格納クラス.
		/// </summary>
		public QmaTableTypes.ItemDetail detailData { get { return m_itemDetail; } }

		/// <summary>
		/// サムネイルの種類を取得する.
		/// </summary>
		public override ThumbnailBase.Kind kind { get { return Kind.Item; } }

		/// <summary>
		/// SerialIdを取得する
		/// </summary>
		public override ulong serialId { get { return m_instanceData.ItemId; } }

		/// <summary>
		/// ItemIdを取得する
		/// </summary>
		public override uint itemId { get { return m_itemDetail.item_id; } }

		/// <summary>
		/// Awake()は参照解決や自身の初期設定.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}
		/// <summary>
		/// リセット.
		/// </summary>
		private new void Reset ()
		{
			// 自身のコンポーネント解決
			base.Reset();

			// 子要素のコンポーネント解決
			m_count = GetComponentInChildren<ElementCountText>();
		}

		public override void InitializeElements()
		{
			base.InitializeElements();
			m_count.Initialize();
		}

		/// <summary>
		/// サムネイルの情報を、アイテムの情報格納クラスを使って設定する.
		/// </summary>
		/// <param name="_data">アイテムの情報格納クラス.</param>
		public void SetFromInstance(QmaItemInstanceData _data)
		{
			m_instanceData = _data;
			m_count.count = _data.Num;
			// The ulong ItemId is narrowed to uint for the master lookup; serialId keeps returning
			// the instance's own ItemId.
			SetFromDetail(Master.ItemAccessor.Find((uint)_data.ItemId));
		}


		/// <summary>
		/// サムネイルの情報を、マスタ情報格納クラスを使って設定する.
		/// </summary>
		/// <param name="_detail">詳細パラメータ.</param>
		public void SetFromDetail(QmaTableTypes.ItemDetail _detail)
		{
			thumbnailName = _detail.name;
			// パラメータの記録
			m_itemDetail = _detail;
			m_illust.SetFromItemId(_detail.item_id);

			// ツールチップ
			StringBuilder tipStr = new StringBuilder();
			// The tooltip is the name, a line break from Environment.NewLine, then the summary
			// after QMCRichTextParse.
			tipStr.AppendLine(_detail.name);
			tipStr.Append(StringUtil.QMCRichTextParse(_detail.summary));
			ToolTipText = tipStr.ToString();
		}

		public void SetItem( uint _itemID )
		{
			// instanceData is left unchanged, so serialId still reports the earlier instance, or
			// the default one.
			SetFromDetail( Master.ItemAccessor.Find( _itemID ) );
		}

		private void SetButtonState(ButtonState _buttonState)
		{
			// The table is built on each call, with one row per ButtonState in declaration order.
			// Get uses tooltip touch and Reward visibility; both material states use SelectLost
			// and List. All three rows enable collision.
			ButtonStateRow<ButtonMode, bool, VisibleSetting>[] visibleSettingArray =
			{
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, true, VisibleSetting.Reward),      // ButtonState.Get
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),	// ButtonState.CompositSozai
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),	// ButtonState.LimitBrakeSozai
			};

			// The state is stored before the size check, so the getter reports the new state even
			// when nothing is applied.
			m_buttonState = _buttonState;

			// If rows and enum members differ in count, nothing more is applied, so a row is never
			// read for the wrong state.
			if (visibleSettingArray.Length != System.Enum.GetValues( typeof( ButtonState ) ).Length)
			{
				return;
			}

			// A value cast outside 0 to 2 throws IndexOutOfRangeException here.
			ButtonStateRow<ButtonMode, bool, VisibleSetting> data = visibleSettingArray[(int)m_buttonState];
			touchMode = data.touchMode;
			SetCollisionEnable(data.collision);

			// For example, List gives bg, illust and isLock true and the other flags false.
			ElementVisibleSettings visibleSetting = ElementVisibleSettings.GetSetting(data.visibleSettings);
			UpdateButtonState(visibleSetting);
		}

		/// <summary>
		/// ボタンの状態更新
		/// </summary>
		public override void UpdateButtonState(ElementVisibleSettings _settings)
		{
			// The base applies the element flags first; the count is then hidden and shown again
			// per state.
			base.UpdateButtonState(_settings);

			m_count.Visible = false;

			//--------
			// ボタン
			//--------
			switch (buttonState)
			{
				// Every current state shows the count, so it stays hidden only for a value outside
				// the enum.
				case ButtonState.Get:
				case ButtonState.CompositSozai:
				case ButtonState.LimitBrakeSozai:
					m_count.Visible = true;
					break;
			}
		}
	}

	/// <summary>
	/// サムネイルのドラッグイベント.
	/// </summary>
	public class OnDragEvent : UnityEvent<ThumbnailBase, PointerEventData> { }


    /// <summary>
    /// サムネイルの各要素の表示設定をまとめた構造体
    /// </summary>
    public struct ElementVisibleSettings
    {
        public bool bg;
        public bool illust;
        public bool isLock;
        public bool name;
        public bool isNew;

        /// <summary>
        /// 用途毎の表示パターン
        /// 枠、イラストを必要としない仕様だったり、キャラとかけらでロックの使い方が違うことを考慮して用意した。
        /// </summary>
        /// <param name="_visibleSetting"></param>
        /// <returns></returns>
        public static ElementVisibleSettings GetSetting(VisibleSetting _visibleSetting)
        {
            var set = new ElementVisibleSettings();    // スタックで確保
            switch (_visibleSetting)
            {
                // Basic and Reward set the same flags. isLock comes only from List, and name and
                // isNew come from no pattern; any other value leaves all flags false.
                case VisibleSetting.Basic:  // 最初の予定
                    set.bg = true;
                    set.illust = true;
                    break;
                case VisibleSetting.List:   // リストなどで使用
                    set.bg = true;
                    set.illust = true;
                    set.isLock = true;
                    break;
                case VisibleSetting.Reward: // キャラとかけらの背景をあまり使用しない仕様だったため
                    set.bg = true;
                    set.illust = true;
                    break;
            }

            return set;
        }
    }


}
