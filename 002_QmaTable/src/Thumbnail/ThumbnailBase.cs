/*
 * Drives one thumbnail button. It finds its optional overlay parts (select, disable, alert, new,
 * present, lock, background) under itself, resets them in Initialize, and turns LongTapButton
 * input into tap, long-tap, select-change, tooltip and drag events for outside listeners. A tap is
 * routed by touchMode: Button raises onTap, Select and SelectLost toggle the selection and raise
 * onSelectChange, and ToolTip spawns a tooltip prefab. A long tap raises onLongTap and sets a flag
 * that makes OnClickBase ignore a tap until the next Update clears it. Awake fills the part
 * references and records the default rect that SetRectType uses, then calls Initialize; subclasses
 * supply the id and kind and may extend Initialize, InitializeElements and UpdateButtonState.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GameObjectExtensions;

namespace Thumbnail
{
    public abstract class ThumbnailBase : MonoBehaviour, IScrollRectConveyorItem
    {
        /// <summary>　ボタン以下パーツ群　</summary>
        [SerializeField, Header("共通")]
        LongTapButton m_button;
        [SerializeField]
        protected ElementIllust m_illust;
        [SerializeField]
        ElementName m_name;
        [SerializeField]
        NoImage m_collisionNoImage;
        [SerializeField, Header("アセット")]
        GameObject m_prefabToolTip;
        /// <summary>
        /// These parts are found under this object in Awake rather than serialized, and each may be
        /// null when the prefab lacks that part; the properties below return false or do nothing
        /// when their part is missing.
        /// </summary>
        ElementSelect m_select;
        ElementDisable m_disable;
        ElementAlert m_allert;
        ElementNew m_new;
        ElementPresent m_present;
        ElementLock m_lock;
        protected ElementBackGround m_bg;

        /// <summary>　ドラッグコンポーネント　</summary>
        ThumbnailDraggable m_compoDraggable;

        /// <summary>
        /// Holds the interactable state last requested through SetInteractable;
        /// SetInteractableInner changes the button and the disable overlay without touching it, and
        /// subclasses read it back through interactableOuter.
        /// </summary>
        bool m_interactableOuter = true;

        RectTransform m_rectTransform;
        /// <summary>
        /// Holds the size of this object's rect, captured in Awake before Initialize runs;
        /// SetRectType either restores this size or squares it.
        /// </summary>
        Rect m_defaultRect = new Rect();
        bool m_bInitialized = false;
        /// <summary>
        /// Set by a long tap so that a click arriving right after it is swallowed in OnClickBase;
        /// Update clears it again.
        /// </summary>
        bool m_longTapRecently = false;
        string m_toolTipText = null;
        /// <summary>　ボタンタッチモード（通常・選択できない・選択できる）　</summary>
        ButtonMode m_touchMode = ButtonMode.Button;
        bool m_bEnableButtonSe = true;
        bool m_bDragEnable = false;

        // 表示しているElement情報をひとまとめに
        ElementVisibleSettings m_currentVisibleSetting = new ElementVisibleSettings();


        /// <summary>　ボタン押下音　</summary>
        string m_seOnTap = "SD_QUIZ_GENRE_SELECT";
        /// <summary>　ON化音　</summary>
        string m_seSelectOn = "SD_QUIZ_GENRE_SELECT";
        /// <summary>　OFF化音　</summary>
        string m_seSelectOff = "SD_NO1";
        /// <summary>　ロングタップ音　</summary>
        string m_seLongTap = "SD_MODE_SELECT";

        /// <summary>　タップされたら投げるイベント型　</summary>
        public class OnTapEvent : UnityEvent<ThumbnailBase>
        {
            /// <summary>
            /// Equals the number of non-null listeners added minus the number of non-null listeners
            /// removed through these wrappers, and is reset to zero by RemoveAllListeners;
            /// OnLongClickBase uses it to play the long-tap sound only when something is
            /// subscribed.
            /// </summary>
            int m_eventCount;

            public int EventCount
            {
                get { return m_eventCount; }
            }

            /// <summary>
            /// Hides the UnityEvent method with new so the count can be kept; a call made through a
            /// UnityEvent-typed reference reaches the base method and bypasses the count.
            /// </summary>
            public new void AddListener(UnityAction<ThumbnailBase> call)
            {
                base.AddListener(call);
                if (call == null) { return; }
                m_eventCount++;
            }

            public new void RemoveListener(UnityAction<ThumbnailBase> call)
            {
                base.RemoveListener(call);
                if (call == null) { return; }
                m_eventCount--;
            }

            public new void RemoveAllListeners()
            {
                base.RemoveAllListeners();
                m_eventCount = 0;
            }
        }
        /// <summary>　選択状態が変化されたら投げるイベント型　</summary>
        public class OnSelectChangeEvent : UnityEvent<ThumbnailBase, bool> { }

        /// <summary>　ボタンタッチモード　</summary>
        public enum ButtonMode
        {
            /// <summary>　通常のボタン　</summary>
            Button,
            /// <summary>　押下で選択可能状態　no1トグルOFF状態</summary>
            Select,
            /// <summary>　押下で選択可能状態　no1トグルON状態</summary>
            SelectLost,
            /// <summary>　押下で補足表示　></summary>
            ToolTip,
        }

        /// <summary>　ボタン種別　</summary>
        public enum Kind
        {
            /// <summary>
            /// Invalid is -1, so the real kinds start at 0.
            /// </summary>
            Invalid = -1,
            Item,
            Weapon,
            Fragments,
            Avatar,
            Character,
        }

        /// <summary>　矩形タイプ　</summary>
        public enum RectType
        {
            /// <summary>　初期値　</summary>
            Default,
            /// <summary>　正方形（シルエットが横長の場合、高さと横幅を合わせて縦横を正方形にする）　</summary>
            Square,
        }

        /// <summary>　Tap時のイベント　</summary>
        OnTapEvent m_onTap = new OnTapEvent();
        /// <summary>　長押し時のイベント　</summary>
        OnTapEvent m_onLongTap = new OnTapEvent();
        /// <summary>　ドラッグ開始時のイベント　</summary>
        OnDragEvent m_onDragBegin = new OnDragEvent();
        /// <summary>　ドラッグ中のイベント　</summary>
        OnDragEvent m_onDragging = new OnDragEvent();
        /// <summary>　ドラッグ終了時のイベント　</summary>
        OnDragEvent m_onDragEnd = new OnDragEvent();
        /// <summary>　Toggleボタンの状態が変化した時のイベント　</summary>
        OnSelectChangeEvent m_onSelectChange = new OnSelectChangeEvent();

        public abstract ulong serialId { get; }
        public abstract uint itemId { get; }
        public abstract Kind kind { get; }

        /// <summary>
        /// Re-enables graphics under this object through the SetGraphicsEnableRecursively
        /// extension; OnAddTail disables them again.
        /// </summary>
        public void OnAddHead(int itemIdx) {
            this.gameObject.SetGraphicsEnableRecursively(true);
        }

        public void OnAddTail(int itemIdx) {
            this.gameObject.SetGraphicsEnableRecursively(false);
        }

        public ElementAlert Alert { get { return m_allert; } }

        public string ToolTipText
        {
            get { return m_toolTipText; }
            set { m_toolTipText = value; }
        }

        public bool enableButtonSe
        {
            get { return m_bEnableButtonSe; }
            set { m_bEnableButtonSe = value; }
        }

        public ElementVisibleSettings visibleSetting
        {
            get { return m_currentVisibleSetting; }
        }

        public string SeTap { set { m_seOnTap = value; } }
        public string SeSelectOn { set { m_seSelectOn = value; } }
        public string SeSelectOff { set { m_seSelectOff = value;  } }
        public string SeLongTap { set { m_seLongTap = value; } }

        /// <summary>
        /// Reports the value passed to the last SetDragEnable call.
        /// </summary>
        public bool DragEnable { get { return m_bDragEnable; } }

        /// <summary>
        /// Setting isNew also shows or hides the badge to match, whereas isNewVisible changes only
        /// the display; with no ElementNew the getter returns false and the setter does nothing.
        /// </summary>
        public bool isNew
        {
            get { return m_new != null ? m_new.isNew : false; }
            set { if (m_new != null) { m_new.isNew = value; isNewVisible = value; } }
        }

        public bool isNewVisible
        {
            get { return m_new != null ? m_new.Visible : false; }
            set { if (m_new != null) { m_new.Visible = value; } }
        }

        /// <summary>
        /// Like isNew, the setter also sets the badge's visibility to the same value.
        /// </summary>
        public bool isPresent
        {
            get { return m_present != null ? m_present.isPresent : false; }
            set { if (m_present != null) { m_present.isPresent = value; m_present.Visible = value; } }
        }

        public bool isPresentVisible
        {
            get { return m_present != null ? m_present.Visible : false; }
            set { if (m_present != null) { m_present.Visible = value; } }
        }

        /// <summary>
        /// Unlike isNew and isPresent, setting isLock leaves the lock badge's visibility unchanged;
        /// use isLockVisible for that.
        /// </summary>
        public bool isLock
        {
            get { return m_lock != null ? m_lock.Lock : false; }
            set { if (m_lock != null) { m_lock.Lock = value; } }
        }

        public bool isLockVisible
        {
            get { return m_lock != null ? m_lock.Visible : false; }
            set { if (m_lock != null) { m_lock.Visible = value; } }
        }

        /// <summary>　アバター名　</summary>
        public string thumbnailName
        {
            // m_name must be assigned, either serialized or found by Reset, because it is used
            // here without a null check.
            get { return m_name.thumbnailName; }
            set { m_name.thumbnailName = value; }
        }
        /// <summary>　アバター名表示切り替え　</summary>
        public bool thumbnailNameVisible
        {
            get { return m_name.Visible; }
            set { m_name.Visible = value; }
        }

        /// <summary>　無効表示切り替え　</summary>
        public bool thumbnailDisableVisible
        {
            get { return m_disable != null ? m_disable.Visible : false; }
            set { if (m_disable != null) { m_disable.Visible = value; } }
        }

        /// <summary>
        /// 選択状態フラグ
        /// </summary>
        public bool selected
        {
            get
            {
                // Without an ElementSelect the thumbnail reports itself unselected, and selectType
                // reports NotSelect.
                if (m_select == null) { return false; }
                return m_select.selected;
            }
            // Assigning through this property raises onSelectChange whenever the value changes;
            // call SetSelected(value, false) to change it without the event.
            set { SetSelected(value, true); }
        }

        public ElementSelect.SelectType selectType
        {
            get
            {
                if (m_select == null) { return ElementSelect.SelectType.NotSelect; }
                return m_select.selectType;
            }
        }

        /// <summary>　決定時の説明文を指定する　</summary>
        public string selectNormalExplain { set { if (m_select == null) { return; } m_select.SetExplainNormal(value); } }
        /// <summary>　非決定時の説明文を指定する　</summary>
        public string selectLostExplain { set { if (m_select == null) { return; } m_select.SetExplainLost(value);} }

        /// <summary>　選択された順番番号表示（広告スロット設定用）　</summary>
        public int selectNo
        {
            get
            {
                // Returns 0 when there is no ElementSelect, and assignments are then dropped.
                if (m_select == null) { return 0; }
                return m_select.number;
            }
            set
            {
                if (m_select == null) { return; }
                m_select.number = value;
            }
        }
        public bool collision
        {
            // Reports whether the NoImage on this object is enabled, which SetCollisionEnable
            // toggles.
            get { return m_collisionNoImage.enabled; }
        }

        public OnTapEvent onTap
        {
            get { return m_onTap; }
        }

        public OnTapEvent onLongTap
        {
            get { return m_onLongTap; }
        }

        public OnDragEvent onDragBegin
        {
            get { return m_onDragBegin; }
        }

        public OnDragEvent onDragging
        {
            get { return m_onDragging; }
        }

        public OnDragEvent onDragEnd
        {
            get { return m_onDragEnd; }
        }

        public OnSelectChangeEvent onSelectChange
        {
            get { return m_onSelectChange; }
        }

        public ButtonMode touchMode
        {
            get { return m_touchMode; }
            set { SetTouchMode(value); }
        }

        protected bool interactableOuter
        {
            get { return m_interactableOuter; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected virtual void Awake()
        {
            // Each reference is looked up only when it is not already set, so serialized values
            // win; the true argument makes the search include inactive children.
            m_rectTransform = m_rectTransform??GetComponent<RectTransform>();
            if (m_collisionNoImage == null)
            {
                // Ensures a NoImage exists on this object itself, reusing one if present and
                // adding one otherwise, so collision and SetCollisionEnable can rely on it.
                m_collisionNoImage = gameObject.GetComponent<NoImage>() ?? gameObject.AddComponent<NoImage>();
            }
            m_new = m_new ?? GetComponentInChildren<ElementNew>(true);
            m_present = m_present ?? GetComponentInChildren<ElementPresent>(true);
            m_lock = m_lock ?? GetComponentInChildren<ElementLock>(true);
            m_bg = m_bg ?? GetComponentInChildren<ElementBackGround>(true);
            m_select = m_select ?? GetComponentInChildren<ElementSelect>(true);
            m_disable = m_disable ?? GetComponentInChildren<ElementDisable>(true);
            m_allert = m_allert ?? GetComponentInChildren<ElementAlert>(true);

            // GetComponentInChildren checks this object before its children, so when this object
            // has a RectTransform this records the thumbnail's own starting size, before
            // Initialize can change anything.
            RectTransform childRect = this.GetComponentInChildren<RectTransform>();
            m_defaultRect = childRect.rect;

            // Initialize runs here once and can be called again later to return the thumbnail to
            // its default state.
            Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public virtual void Initialize()
        {
            // Children are activated first, and InitializeElements then hides each part
            // individually.
            SetActiveChildren(true);

            InitializeElements();

            if (m_button != null)
            {
                // Clearing onClick first keeps a repeated Initialize from stacking OnClickBase.
                // OnLongClickBase is removed before being added again for the same reason.
                m_button.onClick.RemoveAllListeners();
                m_button.onClick.AddListener(OnClickBase);
                m_button.onLongTap.RemoveListener(OnLongClickBase);
                m_button.onLongTap.AddListener(OnLongClickBase);
                // Long taps are set to fire even while the button is not interactable.
                SetLongTapFollowInteractable(false);
            }

            /// 表示状態を元に戻す.
            SetTouchMode(ButtonMode.Button);
            SetInteractable(true);
            // Passing false keeps a reset from raising onSelectChange.
            SetSelected(false, false);

            // Clears the tooltip text and the long-tap flag, so a reinitialized thumbnail shows no
            // tooltip and does not swallow its first tap.
            m_toolTipText = null;
            m_longTapRecently = false;
        }

        public virtual void InitializeElements()
        {
            // name and illust are required and are initialized unconditionally; the other parts
            // are optional and skipped when absent. Each part is hidden after its Initialize,
            // except the background, which gets only Initialize here and leaves its visibility to
            // UpdateButtonState.
            m_name.Initialize();
            m_name.Visible = false;

            m_illust.Initialize();
            m_illust.Visible = false;

            if(m_new != null)
            {
                m_new.Initialize();
                m_new.Visible = false;
            }

            if(m_present != null)
            {
                m_present.Initialize();
                m_present.Visible = false;
            }

            if(m_lock != null)
            {
                m_lock.Initialize();
                m_lock.Visible = false;
            }

            if(m_bg != null)
            {
                m_bg.Initialize();
            }

            if(m_select != null)
            {
                m_select.Initialize();
                m_select.Visible = false;
            }

            if(m_disable != null)
            {
                m_disable.Initialize();
                m_disable.Visible = false;
            }

            if(m_allert != null)
            {
                m_allert.Initialize();
                m_allert.Visible = false;
            }
        }

        void Update()
        {
            // The flag set by OnLongClickBase lasts only until the next Update, so only a click
            // that comes before then is swallowed.
            if (m_longTapRecently)
            { // N.B. 安全のため1フレだけ遅延をかける.
                m_longTapRecently = false;
            }

        }

        /// <summary>
        /// 初期状態を設定する.
        /// </summary>
        protected void Reset()
        {
            // Runs when the component is added or reset in the editor. It fills the serialized
            // references from children, including inactive ones, and takes the collision NoImage
            // from the child looked up by FindChildWithComponent with "collision".
            m_button = GetComponentInChildren<LongTapButton>(true);
            m_bg = GetComponentInChildren<ElementBackGround>(true);
            m_illust = GetComponentInChildren<ElementIllust>(true);
            m_name = GetComponentInChildren<ElementName>(true);
            m_collisionNoImage = gameObject.FindChildWithComponent<NoImage>("collision");
        }

        public void SetInteractable(bool _interactable)
        {
            // The requested state is stored before it is applied, so interactableOuter reflects
            // the caller's choice even if SetInteractableInner later overrides the look.
            m_interactableOuter = _interactable;
            SetInteractableInner(m_interactableOuter);
        }

        protected void SetInteractableInner(bool _interactable)
        {
            // When not interactable the disable overlay is shown, and when interactable it is
            // hidden; m_button must be assigned because it is used without a check.
            if (_interactable)
            {
                if (m_disable != null)
                {
                    m_disable.Visible = false;
                }
            }
            else
            {
                if (m_disable != null)
                {
                    m_disable.Visible = true;
                }
            }

            m_button.interactable = _interactable;
        }

        /// <summary>
        /// ロングタップ時のイベントを発生させるかどうかを指定する.
        /// </summary>
        /// <param name="bEnable">
        /// trueの場合、親（ThumbnailBase）の操作可能状態に従う.
        /// falseの場合はボタンの状態に関わらずイベントを受ける（長押しでイベントを発生させDisableへの移行を防ぐ）.
        /// </param>
        public void SetLongTapFollowInteractable(bool bEnable)
        {
            if(m_button == null)
            {
                return;
            }

            m_button.bLongTapFollowInteractable = bEnable;
        }

        private void OnClickBase()
        {
            // The == null and Equals(null) tests use Unity's object equality, which treats a
            // destroyed component as null, so a click delivered after destruction returns without
            // doing anything.
            if (this == null || this.Equals(null) || this.transform == null)
            {
                return;
            }

            // 直前にロングタップ・スワイプイベントが発生した場合は何もしない.
            if (m_longTapRecently)
            {
                m_longTapRecently = false;
                return;
            }

            if (touchMode == ButtonMode.Button )
            {
                if(m_bEnableButtonSe)
                {
                    PlaySe(m_seOnTap);
                }

                m_onTap.Invoke(this);
            }
            else if( touchMode == ButtonMode.Select || m_touchMode == ButtonMode.SelectLost)
            {
                // The sound reflects the state being left: tapping a selected thumbnail plays
                // m_seSelectOff because the tap deselects it, and then SetSelected(false, true)
                // raises onSelectChange(this, false).
                if(m_bEnableButtonSe)
                {
                    if(m_select.selected)    PlaySe(m_seSelectOff);
                    else PlaySe(m_seSelectOn);
                }

                SetSelected(m_select.selected ? false : true, true);
            }
            else if (touchMode == ButtonMode.ToolTip)
            {
                // ツールチップ表示
                var toolTipText = this.m_toolTipText;
                // Nothing happens for a null or empty tooltip text; otherwise each tap creates a
                // new tooltip instance, parented to this thumbnail without keeping its world
                // position.
                if( toolTipText != null && 0 < toolTipText.Length )
                {
                    GameObject goToolTip = Instantiate(m_prefabToolTip);
                    goToolTip.transform.SetParent(this.transform, false);
                    Tooltip tooltipScript = goToolTip.GetComponent<Tooltip>();
                    RectTransform buttonRect = this.GetComponent<RectTransform>();
                    Vector2 offset = Vector2.zero;
                    // offset.y is a fifth of the button height (for example 20 for a thumbnail 100
                    // units tall) and is passed to the tooltip together with the thumbnail's rect
                    // and its parent canvas.
                    offset.y = buttonRect.rect.height * 0.2f;
                    tooltipScript.SetParameter(buttonRect, offset, null, this.GetComponentInParent<Canvas>(), toolTipText);
                }
            }
        }

        /// <summary>
        /// 選択状態を切り替える.
        /// </summary>
        public void SetSelected(bool _selected, bool _invokeEvent)
        {
            if(m_select == null) { return; }
            // The event fires only when requested and only when the value actually changes, and it
            // fires before m_select.selected is updated, so a listener that reads selected still
            // sees the old value. Example: starting from false, SetSelected(true, true) invokes
            // onSelectChange(this, true) and then stores true; a second identical call raises
            // nothing.
            if(_invokeEvent && m_select.selected != _selected)
            {
                m_onSelectChange.Invoke(this, _selected);
            }
            m_select.selected = _selected;
        }

        private void SetTouchMode(ButtonMode _touchMode)
        {
            // Maps each mode onto the select element and the button transition. Button sets
            // NotSelect and leaves the select element's visibility as it was, ToolTip hides the
            // select element and turns off button transitions, and Select and SelectLost show it
            // with Normal or Lost. m_button must be assigned.
            m_touchMode = _touchMode;
            if (m_touchMode == ButtonMode.Button)
            {
                if (m_select != null)
                {
                    m_select.selectType = ElementSelect.SelectType.NotSelect;
                }
                m_button.transition = Selectable.Transition.Animation;
            }
            else if(m_touchMode == ButtonMode.ToolTip)
            {
                if (m_select != null)
                {
                    m_select.Visible = false;
                    m_select.selectType = ElementSelect.SelectType.NotSelect;
                }
                m_button.transition = Selectable.Transition.None;
            }
            else if (m_touchMode == ButtonMode.Select)
            {
                if (m_select != null)
                {
                    m_select.Visible = true;
                    m_select.selectType = ElementSelect.SelectType.Normal;
                }
                m_button.transition = Selectable.Transition.Animation;
            }
            else if (m_touchMode == ButtonMode.SelectLost)
            {
                if (m_select != null)
                {
                    m_select.Visible = true;
                    m_select.selectType = ElementSelect.SelectType.Lost;
                }
                m_button.transition = Selectable.Transition.Animation;
            }
        }

        public void SetCollisionEnable(bool _enable)
        {
            m_collisionNoImage.enabled = _enable;
        }

        /// <summary>
        /// シルエット上にテキスト情報を追加する.
        /// </summary>
        public void AddAlert(ElementAlert.Alert _alert)
        {
            // Every alert method here does nothing when the thumbnail has no ElementAlert.
            if (m_allert == null) { return; }
            m_allert.AddAlert(_alert);
        }
        public void SetAlert(ElementAlert.Alert _alert)
        {
            if (m_allert == null) { return; }
            m_allert.SetAlert(_alert);
        }
        public void SetAlert(string _alertStr)
        {
            if (m_allert == null) { return; }
            m_allert.SetAlert(_alertStr);
        }

        public void RemoveAlert(ElementAlert.Alert _alert)
        {
            if (m_allert == null) { return; }
            m_allert.RemoveAlert(_alert);
        }

        public void ClearAlert()
        {
            if (m_allert == null) { return; }
            m_allert.ClearAlert();
        }

        internal protected void SetRectType(RectType _rectType)
        {
            // Uses this object's RectTransform together with the size recorded in Awake, so a call
            // made before Awake works from an empty rect.
            RectTransform rectTransform = GetComponent<RectTransform>();
            if(rectTransform == null)
            {
                return;
            }

            // 掲載する矩形によって処理を切り替える.
            if(_rectType == RectType.Square)
            {
                // Square sets both sides to the default width and sets the illustration's
                // fillAmount to width divided by height. Example: a 100 x 150 default gives a 100
                // x 100 rect and a fillAmount of 100/150, about 0.67; a default height of zero
                // makes the ratio infinite or NaN.
                float width = m_defaultRect.width;
                float fillRate = m_defaultRect.width / m_defaultRect.height;
                rectTransform.sizeDelta = new Vector2(width, width);
                m_illust.fillAmount = fillRate;
            }
            else
            {
                // とりあえずデフォルトになる前提で.
                rectTransform.sizeDelta = new Vector2(m_defaultRect.width, m_defaultRect.height);
                // Any type other than Square restores the recorded size and shows the whole
                // illustration.
                m_illust.fillAmount = 1.0f;
            }
        }

        /// <summary> アバターボタンの各種Scaleを切り替える de:一括指定用関数 </summary>
        public virtual void SetThumbnailSettings(ThumbnailSettings _settings)
        {
            // Scale applies to the whole thumbnail and ScaleName to the name part; ScaleAlert is
            // applied to the text of the disable and alert parts through SetTextScales.
            this.transform.localScale = _settings.Scale;
            m_name.transform.localScale = _settings.ScaleName;

            SetTextScales(_settings.ScaleAlert);
        }

        /// <summary> アバターボタンの各種Scaleを切り替える de:一括指定用関数 </summary>
        public void SetTextScales(float _scale)
        {
            // Missing parts are skipped. In each part only the first Text and the first
            // TextMeshProUGUI found are scaled, on x and y with z kept at 1, so 0.8 gives (0.8,
            // 0.8, 1).
            Component[] settings = { m_disable, m_allert };

            for (int i = 0; i < settings.Length; i++)
            {
                //テキストUI
                if (settings[i] == null) continue;
                Text textUi = settings[i].GetComponentInChildren<Text>();
                if (textUi != null) textUi.transform.localScale = new Vector3(_scale, _scale, 1f);

                //テキストメッシュプロ
                TMPro.TextMeshProUGUI textMP = settings[i].GetComponentInChildren<TMPro.TextMeshProUGUI>();
                if (textMP != null) textMP.transform.localScale = new Vector3(_scale, _scale, 1f);
            }
        }

        /// <summary>
        /// 含まれる子要素の表示状態を切り替えます
        /// </summary>
        public void SetActiveChildren(bool enable)
        {
            // Only direct children are switched; their own children keep their activeSelf flags.
            for (int i = 0; i < this.transform.childCount; i++)
            {
                var go_avatar = this.transform.GetChild(i).gameObject;
                go_avatar.SetActive(enable);
            }
        }

        /// <summary>
        /// 含まれる子要素の表示状態を問い合わせます
        /// </summary>
        public bool GetActiveChildren()
        {
            // Answers from the first child alone, which matches the other children only while
            // SetActiveChildren keeps them in step; an object with no children counts as active.
            if (this.transform.childCount == 0) return true;
            return this.transform.GetChild(0).gameObject.activeSelf;
        }

        /// <summary>
        /// アバター類の要素を分解したもの(Illust)の読み込みが完了した時に呼ばれます（Callback登録）
        /// </summary>
        public void SetOnIllustLoadEndEvent(UnityAction _onLoadEnd)
        {
            m_illust.SetOnImageLoadEndEvent(_onLoadEnd);
        }

        private void OnLongClickBase()
        {
            // The long-tap sound plays only when sounds are enabled and onLongTap has listeners
            // added through OnTapEvent.AddListener.
            if(m_bEnableButtonSe && 0 < m_onLongTap.EventCount)
            {
                PlaySe(m_seLongTap);
            }

            // The flag is set before any listener runs, so a click handled during or right after
            // them is swallowed; OnButtonLongPress then gives subclasses a hook that runs after
            // the external listeners.
            m_longTapRecently = true;
            m_onLongTap.Invoke(this);
            OnButtonLongPress();
        }

        public virtual void ReloadDataFromCurrentId(){}

        /// <summary>
        /// サムネイルの状態を1箇所で更新します(SELECTボタン状態を取りこぼすとナドいので纏めました)
        /// </summary>
        public virtual void UpdateButtonState(ElementVisibleSettings _settings)
        {
            // Stores the settings object so visibleSetting returns it.
            m_currentVisibleSetting = _settings;

            // SELECTの表示状態を初期化する.
            if (m_select != null)
            {
                // The select element is made visible on every update, whatever the settings say;
                // the present, disable and alert parts are left untouched.
                m_select.Visible = true;
            }

            if (m_bg != null)
            {
                m_bg.Visible = _settings.bg;
            }

            if (m_illust != null)
            {
                m_illust.Visible = _settings.illust;
            }

            // These go through the properties, so missing lock or new parts are skipped, while the
            // name part must exist.
            isLockVisible = _settings.isLock;
            isNewVisible = _settings.isNew;
            thumbnailNameVisible = _settings.name;
        }

        /// <summary>
        /// 情報ダンプ用の文字列を返します。
        /// </summary>
        public virtual string GetDumpStr()
        {
            // Returns an empty string once the component has been destroyed; otherwise it returns
            // the name plus the sibling index, for example "Sword(idx:3)" for the fourth child.
            if (this == null || this.Equals(null) || this.transform == null)
            {
                return string.Empty;
            }

            return string.Format("{0}(idx:{1})", thumbnailName, this.transform.GetSiblingIndex());
        }

        protected virtual void OnButtonLongPress()
        {
        }

        /// <summary>
        /// ドラッグできるかどうか設定する
        /// </summary>
        public void SetDragEnable(bool _enable, bool _freezeAxizX = false, bool _freezeAxizY = false)
        {
            // Enabling reuses an existing ThumbnailDraggable or adds one, sets its axis locks, and
            // forwards its three drag events to this thumbnail's own events so listeners can
            // subscribe here. Disabling destroys that component.
            m_bDragEnable = _enable;
            if (_enable)
            {
                m_compoDraggable = m_compoDraggable??gameObject.AddComponent<ThumbnailDraggable>();
                m_compoDraggable.DragFreezAxizX = _freezeAxizX;
                m_compoDraggable.DragFreezAxizY = _freezeAxizY;
                m_compoDraggable.onDragBegin.AddListener(delegate(ThumbnailBase _thumbnail, UnityEngine.EventSystems.PointerEventData _eventData)
                {
                    m_onDragBegin.Invoke(_thumbnail, _eventData);
                });
                m_compoDraggable.onDragging.AddListener(delegate (ThumbnailBase _thumbnail, UnityEngine.EventSystems.PointerEventData _eventData)
                {
                    m_onDragging.Invoke(_thumbnail, _eventData);
                });
                m_compoDraggable.onDragEnd.AddListener(delegate (ThumbnailBase _thumbnail, UnityEngine.EventSystems.PointerEventData _eventData)
                {
                    m_onDragEnd.Invoke(_thumbnail, _eventData);
                });
            }
            else
            {
                if (m_compoDraggable != null) { Destroy(m_compoDraggable); }
            }
        }

        /// <summary>
        /// ラベル名でSE再生、ラベル名が無効なら何もしない.
        /// </summary>
        /// <param name="label">Sound label name.</param>
        private void PlaySe(string label)
        {
            // Null and empty labels are skipped, so setting SeTap or another sound label to null
            // or "" silences that sound.
            if( label == null ){ return; }
            if( label == string.Empty ){ return; }

            // ラベル名でSE再生.
            SoundPlayer.PlaySe(label);
        }
    }
}
