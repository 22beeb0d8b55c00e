/*
 * Shows one customize (avatar) item as a thumbnail and keeps its touch mode, equip marker,
 * illustration and background in step with a display state. SetFromDetail, or SetFromInstance,
 * which forwards the instance's master detail, stores the detail record. itemId, avatarId and
 * detailData all read that record, and the same call fills the name, illustration, body part and
 * tooltip. Assigning state runs SetState, which picks a touch mode and a visibility preset and
 * then calls UpdateButtonState to show or hide the marker, illustration and background for that
 * state. Awake runs Initialize, so each thumbnail starts in State.Select, and a long press raises
 * onLongTap with the avatar id.
 */
using static ObjNullChecker;
using Qma;
using System.Text;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Thumbnail
{
    /// <summary>
    /// 変身着せ替えサムネイル
    /// </summary>
    public class CustomizeItemThumbnail : ThumbnailBase
    {
        /// <summary>
        /// 装備した変身着せ替え Eventクラス
        /// </summary>
        public class OnCustomizeItemSelectEvent : UnityEvent<uint> { }

        /// <summary>
        /// サムネイルの状態
        /// </summary>
        public enum State
        {
            /// <summary>
            /// 選択用
            /// </summary>
            Select = 0,

            /// <summary>
            /// 装備スロット用
            /// </summary>
            EquipSlot,

            /// <summary>
            /// 入手用
            /// </summary>
            Get
        }

        /// <summary>
        /// 装備要素
        /// </summary>
        [SerializeField, Header("ゲームオブジェクト")]
        private ElementEquip m_equip = null;

        /// <summary>
        /// 状態
        /// </summary>
        private State m_state;

        /// <summary>
        /// 変身着せ替えの部位
        /// </summary>
        private QmaEnums.AvatarPos m_avatarPos = QmaEnums.AvatarPos.Head;

        /// <summary>
        /// 色番号（0～5まで。0はデフォルト配色で、1～5は追加染料によって決まる配色）
        /// </summary>
        private int m_colorNum = 0;

        /// <summary>
        /// 詳細データ
        /// </summary>
        private QmaTableTypes.AvatarItemDetail m_detailData;

        /// <summary>
        /// 変身着せ替え選択/装着時に発火
        /// </summary>
        private OnCustomizeItemSelectEvent m_onCustomizeItemSelectEvent = new OnCustomizeItemSelectEvent();

        /// <summary>
        /// 変身着せ替え タップ時に発火
        /// </summary>
        private OnCustomizeItemSelectEvent m_onTap = new OnCustomizeItemSelectEvent();

        /// <summary>
        /// 変身着せ替え 長押し時に発火
        /// </summary>
        private OnCustomizeItemSelectEvent m_onLongTap = new OnCustomizeItemSelectEvent();
        /// <summary>
        /// 変身着せ替え 長押し時に発火
        /// </summary>
        public CustomizeItemThumbnail.OnCustomizeItemSelectEvent onLongTap
        {
            // Listeners receive this thumbnail's avatar id; OnButtonLongPress invokes it after the
            // base long-press handling.
            get { return this.m_onLongTap; }
        }
        /// <summary>
        /// 変身着せ替えID
        /// </summary>
        public uint avatarId
        {
            // Same value as itemId, the avatar_id of the stored detail record. 0 marks the entry
            // for removing an item, which SetColorFromCharaId skips and UpdateButtonState labels
            // 'はずす'.
            get { return this.itemId; }
        }

        /// <summary>
        /// 色番号取得
        /// </summary>
        public int colorNum
        {
            get { return this.m_colorNum; }
        }

        /// <summary>
        /// 着せ替え部位 取得
        /// </summary>
        public QmaEnums.AvatarPos avatarPos
        {
            // Copied from the detail's kind in SetFromDetail; reads Head until that runs.
            get { return this.m_avatarPos; }
        }

        /// <summary>
        /// 状態設定/取得
        /// </summary>
        public State state { get { return m_state; } set { SetState(value); } }

        /// <summary>
        /// 装備済みフラグ設定/取得
        /// </summary>
        public bool isEquipped { get { return !(m_equip.equipState == ElementEquip.EquipState.NotEuquipped); } set { SetEquipped(value); } }

        /// <summary>
        /// 詳細データ
        /// </summary>
        public QmaTableTypes.AvatarItemDetail detailData
        {
            get { return this.m_detailData; }
        }

        /// <summary>
        /// Kind
        /// </summary>
        public override Kind kind
        {
            // Fixed to Avatar for every instance of this thumbnail.
            get { return Kind.Avatar; }
        }

        /// <summary>
        /// シリアルID
        /// </summary>
        public override ulong serialId
        {
            // Always 0, so this thumbnail is told apart only by itemId.
            get { return 0; }
        }

        /// <summary>
        /// 変身着せ替えID
        /// </summary>
        public override uint itemId
        {
            get { return m_detailData.avatar_id; }
        }

        /// <summary>
        /// 初期化前処理
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Initialize runs from Awake so the Select touch mode and visibility preset are in
            // place before any caller sets data or state.
            Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Going through the state property rather than the field runs SetState, which applies
            // the touch mode and the element visibility.
            state = State.Select;
        }

        /// <summary>
        /// Reset
        /// </summary>
        private void Reset()
        {
            base.Reset();

            // Unity's editor Reset hook; passing true lets the lookup find an ElementEquip on an
            // inactive child.
            m_equip = GetComponentInChildren<ElementEquip>(true);
        }

        /// <summary>
        /// インスタンスから変身着せ替え設定
        /// </summary>
        /// <param name="_instance">変身着せ替え</param>
        public void SetFromInstance(QmaAvatarPartsInstanceData _instance)
        {
            // Only the instance's MasterDetail is used; nothing else on the instance is read here.
            SetFromDetail(_instance.MasterDetail);
        }

        /// <summary>
        /// 詳細データから変身着せ替え設定
        /// </summary>
        /// <param name="_detail">詳細データ</param>
        public void SetFromDetail(QmaTableTypes.AvatarItemDetail _detail)
        {
            // The record must be stored first: avatarId, itemId and detailData all read
            // m_detailData, and the illustration call below uses avatarId.
            this.m_detailData = _detail;

            // For avatar_id 0 in Select, UpdateButtonState overwrites this name with 'はずす'. This
            // method does not reapply the state, so that label and the empty or default background
            // only follow a new record once state is assigned again.
            thumbnailName = this.m_detailData.name;

            m_illust.SetFromAvatarId(this.avatarId);

            m_avatarPos = _detail.kind;

            // The removal entry (avatar_id 0) gets no tooltip, so its ToolTipText keeps whatever
            // was set before.
            if (detailData.avatar_id != 0)
            {
                StringBuilder sb = new StringBuilder();
                // The tooltip is the item name plus a line break, followed by a gender line for
                // All, Female or Male. For example, a Female item named X gives X, a new line,
                // then 女性用. Any other sex value leaves only the name line.
                sb.AppendLine(detailData.name);
                if (detailData.sex == QmaEnums.SexType.All) 
                {
                    sb.Append("男女共用");
                }
                else if (detailData.sex == QmaEnums.SexType.Female) 
                {
                    sb.Append("女性用");
                }
                else if (detailData.sex == QmaEnums.SexType.Male) 
                {
                    sb.Append("男性用");
                }

                ToolTipText = sb.ToString();
            }
        }

        /// <summary>
        /// キャラクターが装備している色で変身着せ替えのサムネイルを設定する
        /// </summary>
        /// <param name="_charaId">着せ替えを行なうキャラクターID</param>
        public void SetColorFromCharaId(QmaEnums.CharaId _charaId)
        {
            if (avatarId == 0)
            {
                // はずすコマンドは何もしない
                return;
            }

            // キャラクターの情報を取得
            QmaCharacterInstanceData current_chara = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);

            // 色情報を取得
            uint avatarColor = 0;
            if (avatarId == current_chara.EquipSet.HeadId) { avatarColor = current_chara.EquipSet.HeadAcId; }
            else if (avatarId == current_chara.EquipSet.FaceId) { avatarColor = current_chara.EquipSet.FaceAcId; }
            else if (avatarId == current_chara.EquipSet.BodyId) { avatarColor = current_chara.EquipSet.BodyAcId; }
            else if (avatarId == current_chara.EquipSet.AvtAcc1Id) { avatarColor = current_chara.EquipSet.AvtAcc1AcId; }
            else if (avatarId == current_chara.EquipSet.AvtAcc2Id) { avatarColor = current_chara.EquipSet.AvtAcc2AcId; }
        }

        /// <summary>
        /// 装備済みフラグ設定
        /// </summary>
        /// <param name="_equipped">装備済みならtrue</param>
        private void SetEquipped(bool _equipped)
        {
            // The isEquipped setter lands here and only ever writes Used or NotEuquipped. The
            // getter treats every state except NotEuquipped as equipped, so UsedByParty set
            // directly on m_equip also reads as true.
            if (_equipped)
            {
                m_equip.SetExplainType(ElementEquip.EquipState.Used);
            }
            else
            {
                m_equip.SetExplainType(ElementEquip.EquipState.NotEuquipped);
            }
        }

        /// <summary>
        /// 状態設定
        /// </summary>
        /// <param name="_state">状態</param>
        private void SetState(State _state)
        {
            // ★Note 状態ごとのタッチモードと表示設定
            ButtonStateRow<ButtonMode, VisibleSetting>[] states = new ButtonStateRow<ButtonMode, VisibleSetting>[]
            {
                new ButtonStateRow<ButtonMode, VisibleSetting>(ButtonMode.Button , VisibleSetting.List),
                new ButtonStateRow<ButtonMode, VisibleSetting>(ButtonMode.Button , VisibleSetting.Basic),
                new ButtonStateRow<ButtonMode, VisibleSetting>(ButtonMode.ToolTip , VisibleSetting.Reward)
            };

            // m_state is written before UpdateButtonState runs because that override branches on
            // m_state.
            m_state = _state;

            // ★Note タッチモードの設定
            ButtonStateRow<ButtonMode, VisibleSetting> setting = states[(int)m_state];
            // setting is states[(int)m_state], so the rows must follow enum order: Select (0)
            // gives Button with List, EquipSlot (1) gives Button with Basic, and Get (2) gives
            // ToolTip with Reward. A new State member needs a row, or the index falls outside the
            // array.
            touchMode = setting.touchMode;
            // GetSetting turns the preset into an ElementVisibleSettings, which the override below
            // applies.
            UpdateButtonState(ElementVisibleSettings.GetSetting(setting.visibleSettings));
        }

        /// <summary>
        /// ボタン状態更新
        /// </summary>
        /// <param name="_settings">表示設定</param>
        public override void UpdateButtonState(ElementVisibleSettings _settings)
        {
            // The base applies the visibility settings first; the per-state lines below then
            // override them.
            base.UpdateButtonState(_settings);

            // The equip marker is hidden on every call; only the Select branch with a real item
            // turns it back on.
            m_equip.Visible = false;

            // Note:状態ごとに表示設定
            switch (m_state)
            {
                case State.Get:
                    // m_bg may be unassigned on some thumbnails, so every background change is
                    // guarded.
                    if (m_bg != null)
                    {
                        m_bg.SetDefault();
                    }
                    break;
                case State.Select:
                    // A real item shows the equip marker with the default background. avatar_id 0
                    // is the removal entry instead: it is relabelled and gets the empty
                    // background.
                    if (detailData.avatar_id != 0)
                    {
                        m_equip.Visible = true;
                        if (m_bg != null)
                        {
                            m_bg.SetDefault();
                        }
                    }
                    else
                    {
                        thumbnailName = "はずす";
                        if (m_bg != null)
                        {
                            m_bg.SetEmpty();
                        }
                    }
                    break;
                case State.EquipSlot:
                    // EquipSlot hides the illustration for an empty slot (avatar_id 0) and shows
                    // it otherwise, with the matching empty or default background.
                    if (detailData.avatar_id != 0)
                    {
                        m_illust.Visible = true;
                        if (m_bg != null)
                        {
                            m_bg.SetDefault();
                        }
                    }
                    else
                    {
                        m_illust.Visible = false;
                        if (m_bg != null)
                        {
                            m_bg.SetEmpty();
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// 長押し処理
        /// </summary>
        protected override void OnButtonLongPress()
        {
            base.OnButtonLongPress();

            // Passes avatarId, which is 0 for the removal entry.
            m_onLongTap.Invoke(avatarId);
        }
    }
}
