/*
 * Shows an equipped-state label on a thumbnail. Assigning equipState or calling SetExplainType
 * stores the state and looks up a string key for it. With a key, the children are shown with the
 * localized text; without one, they are hidden. Initialize sets the slot index to 0, clears the
 * character and moves to NotEuquipped, which hides the label.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// 共通サムネイル - 装備
/// </summary>
namespace Thumbnail
{
    /// <summary>
    /// 装備
    /// </summary>
    public class ElementEquip : ThumbnailElement
    {
        /// <summary>
        /// 装備ステート
        /// </summary>
        public enum EquipState
        {
            /// <summary>
            /// 装備していない(フラグメント用)
            /// </summary>
            NotEuquipped = 0,

            /// <summary>
            /// 装備済み(フラグメント用)
            /// </summary>
            Used,


            /// <summary>
            /// 装備済み(交代要素用)
            /// </summary>
            UsedByParty,

            /// <summary>
            /// 装備済み。ただし、別パーティ枠なので交換後にはずれる(交代要素用)
            /// </summary>
            UsedByOutOfParty,

            /// <summary>
            /// パーティ内(交代要素用)
            /// </summary>
            PartyIn
        }

        /// <summary>
        /// 装備テキスト
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI m_text = null;

        /// <summary>
        /// フラグメント装備場所 0:装備していない、1～5:スロット
        /// 番号はサーバー送信の折に減らすため、
        /// 1～5の初期値は0,ベースカード用は-1
        /// </summary>
        private int m_fragmentsSlotIdx = -1;

        /// <summary>
        /// 装備ステート
        /// </summary>
        private EquipState m_equipState = EquipState.UsedByParty;

        /// <summary>
        /// 装着キャラ
        /// </summary>
        private QmaEnums.CharaId m_equipCharaId = QmaEnums.CharaId.Invalid;

        /// <summary>
        /// フラグメント装備場所 0:装備していない、1～5:スロット
        /// </summary>
        public int fragmentsSlotIdx
        {
            // Within this class only Initialize writes the field, setting it to 0, so it reads -1
            // until then.
            get { return this.m_fragmentsSlotIdx; }
        }

        /// <summary>
        /// 装備ステート 設定/取得
        /// </summary>
        public ElementEquip.EquipState equipState
        {
            get { return this.m_equipState; }
            set { SetExplainType(value); }
        }

        /// <summary>
        /// 装着キャラ設定/取得
        /// </summary>
        public QmaEnums.CharaId equipCharaId
        {
            get { return this.m_equipCharaId; }
            // Stored as given; nothing in this class reacts to it.
            set { this.m_equipCharaId = value; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_fragmentsSlotIdx = 0;
            m_equipCharaId = QmaEnums.CharaId.Invalid;

            // Until this runs the state is UsedByParty, the field's default.
            SetExplainType(EquipState.NotEuquipped);
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();

            // Takes the first TextMeshProUGUI on this object or an active child.
            m_text = GetComponentInChildren<TextMeshProUGUI>();
        }

        /// <summary>
        /// 装着状態を設定
        /// </summary>
        /// <param name="_state">装着状態</param>
        public void SetExplainType(EquipState _state)
        {
            m_equipState = _state;

            string key = null;
            // Two pairs share a text: Used and UsedByOutOfParty use THUMB_EQUIP_USED, and
            // UsedByParty and PartyIn use THUMB_EQUIP_PARTY_IN.
            switch (m_equipState)
            {
                case EquipState.NotEuquipped:
                    SetActiveChildren(false);
                    break;
                case EquipState.Used:
                    key = "THUMB_EQUIP_USED";
                    break;
                case EquipState.UsedByParty:
                    key = "THUMB_EQUIP_PARTY_IN";
                    break;
                case EquipState.UsedByOutOfParty:
                    key = "THUMB_EQUIP_USED";
                    break;
                case EquipState.PartyIn:
                    key = "THUMB_EQUIP_PARTY_IN";
                    break;
            }

            // A null key, from NotEuquipped or a value with no case, hides the children; otherwise
            // they are shown before the text is set.
            if (key != null)
            {
                SetActiveChildren(true);
                m_text.text = Master.StringAccessor.Get(key);
            }
            else
            {
                SetActiveChildren(false);
            }
        }
    }
}
