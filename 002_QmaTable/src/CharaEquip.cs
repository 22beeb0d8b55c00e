/*
 * Runs the character equipment screen. It shows the selected character's 3D model, weapon and
 * equipped cards, plus a tabbed list of owned weapons, cards or customization items, in either
 * Equip or Avatar mode. Start reads the scene arguments, wires the buttons, creates changeInfo and
 * calls createView. createView starts the model load and runs switchMode, which goes through
 * onTapTabButton to createTabList. Thumbnail taps write the pending choice into changeInfo and
 * preview it in afterStatus. The equip button sends a request whose callback resets changeInfo
 * from the character cache and rebuilds the view. charaId, mode, tabIndex and makeListInfo are
 * shared by all of these steps, and Update refreshes button states every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using GameObjectExtensions;

/// <summary>
/// キャラ装備シーン
/// </summary>
public class CharaEquip : MyPageSceneBase
{
    /// <summary>
    /// Registered with BackKeyManager when the recommend window opens and unregistered with the
    /// same key when it closes, so the back-key closure is removed again.
    /// </summary>
    private const string BACK_KEY = "CharaEquipRecommendKey"; // 動的に戻る処理を行うためのキー

    /// <summary>
    /// Equip mode uses tab 0 for the weapon and tabs 1 to 4 for card slots. Avatar mode uses all
    /// five tabs for customization positions, mapped in getAvatarPos.
    /// </summary>
    public enum Mode
    {
        Equip = 0,
        Avatar,
    }

    /// <summary>
    /// Pending equipment for the current character. Taps edit these sets, and isChange compares
    /// them with the cached character data to decide whether the equip button has anything to send.
    /// </summary>
    private class ChangeInfo
    {
        public EquipSet         EquipSet;
        public FragmentsSet     FragmentsSet;
        /// <summary>
        /// Set from the last tapped thumbnail's equipCharaId. Reset does not touch it, so it keeps
        /// the last tapped value until another tap overwrites it. onTapEquipButton asks for
        /// confirmation when it names a different, valid character.
        /// </summary>
        public QmaEnums.CharaId equipedCharaId = QmaEnums.CharaId.Invalid;

        public ChangeInfo(){}       

        /// <summary>
        /// Only delegates to Reset, so construction and later resets rebuild both sets the same
        /// way.
        /// </summary>
        public void Initialize(QmaCharacterInstanceData _characterInstanceData) { Reset(_characterInstanceData); }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset(QmaCharacterInstanceData _characterInstanceData)
        {
            // Rebuilds both pending sets from the character's current cached data. It is called on
            // every tab switch and after every successful equip or avatar request, so unsent edits
            // are discarded at those points.
            EquipSet = new EquipSet(_characterInstanceData.EquipSet);
            FragmentsSet = new FragmentsSet(_characterInstanceData.GetFragmentsSet());
        }

        /// <summary>
        /// Returns true when either the equip set or the fragments set differs from the target
        /// according to those types' != operator. Both updateButton and onTapEquipButton rely on
        /// this result.
        /// </summary>
        public bool isChange(QmaCharacterInstanceData _target)
        {
            bool result = false;

            if (this.EquipSet != _target.EquipSet) { result = true; }
            if (this.FragmentsSet != _target.GetFragmentsSet()) { result = true; }

            return result;
        }

        /// <summary>
        /// Checks positions in the order Head, Face, Body, Accessory1, Accessory2 and reports only
        /// the first that differs. For example, if both Head and Body changed, only Head is
        /// returned. When nothing differs it returns false and leaves both ref arguments as they
        /// were.
        /// </summary>
        public bool GetChangeAvatar(QmaCharacterInstanceData _target, ref QmaEnums.AvatarPos _avatarPos, ref uint _avatarId)
        {
            bool result = false;

            if (this.EquipSet.HeadId != _target.EquipSet.HeadId)
            {
                // The pending id is looked up in the avatar item master, and its avatar_id is what
                // gets reported back for the request.
                var data = Master.AvatarItemAccessor.Find(this.EquipSet.HeadId);
                _avatarPos = QmaEnums.AvatarPos.Head;
                _avatarId = data.avatar_id;
                result = true;
            }
            else if (this.EquipSet.FaceId != _target.EquipSet.FaceId)
            {
                var data = Master.AvatarItemAccessor.Find(this.EquipSet.FaceId);
                _avatarPos = QmaEnums.AvatarPos.Face;
                _avatarId = data.avatar_id;
                result = true;
            }
            else if (this.EquipSet.BodyId != _target.EquipSet.BodyId)
            {
                var data = Master.AvatarItemAccessor.Find(this.EquipSet.BodyId);
                _avatarPos = QmaEnums.AvatarPos.Body;
                _avatarId = data.avatar_id;
                result = true;
            }
            else if (this.EquipSet.AvtAcc1Id != _target.EquipSet.AvtAcc1Id)
            {
                var data = Master.AvatarItemAccessor.Find(this.EquipSet.AvtAcc1Id);
                _avatarPos = QmaEnums.AvatarPos.Accessory1;
                _avatarId = data.avatar_id;
                result = true;
            }
            else if (this.EquipSet.AvtAcc2Id != _target.EquipSet.AvtAcc2Id)
            {
                var data = Master.AvatarItemAccessor.Find(this.EquipSet.AvtAcc2Id);
                _avatarPos = QmaEnums.AvatarPos.Accessory2;
                _avatarId = data.avatar_id;
                result = true;
            }

            return result;
        }
    }

    /// <summary>
    /// Snapshot of charaId, mode and tabIndex taken when a select list was last built or refreshed.
    /// The isCreate checks compare the current state with it to decide between rebuilding and
    /// refreshing.
    /// </summary>
    private class MakeInfo
    {
        public Mode             Mode;
        public int              TabIndex;
        public QmaEnums.CharaId CharaId = QmaEnums.CharaId.Invalid;
    }

    /// <summary>
    /// Uniform scale given to the highlighted deck icon in pickupCharaIcon. With 1.3, the matching
    /// icon gets localScale (1.3, 1.3, 1.3) while the others go back to 1.
    /// </summary>
    [SerializeField]
    public float            charaIconScale = 1.3f;

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      avatarRoot;             // 3Dモデルのルート

    /// <summary>
    /// Its TapAction is replaced on every model load in createModel, so a tap on the model always
    /// reaches the newest unit.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private ObjectControllEvent avatarControll;

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      weaponRoot;             // 武器のルート

    [SerializeField] [ObjNullChecker.NotNull]
    private Image           weaponIcon;             // 武器アイコン

    [SerializeField] [ObjNullChecker.NotNull]
    private TextMeshProUGUI weaponName;             // 武器名テキスト

    [SerializeField] [ObjNullChecker.NotNull]
    private RectTransform   cardRoot;               // 装備中のカードのルート

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      deckRoot;               // デッキのルート

    /// <summary>
    /// Indexed in parallel with the deck by setDeck and pickupCharaIcon, so it needs at least as
    /// many entries as the deck has characters.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private List<Image>     charaIconList;          // デッキのキャラアイコン

    [SerializeField] [ObjNullChecker.NotNull]
    private TextMeshProUGUI level;                  // Lvテキスト

    [SerializeField] [ObjNullChecker.NotNull]
    private TextMeshProUGUI charaName;              // キャラ名テキスト

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          deckChangeButtonL;      // デッキ変更ボタン(L)

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          deckChangeButtonR;      // デッキ変更ボタン(R)

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      strengthButtonRoot;     // 強化ボタンのルート

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          strengthButton;         // 強化ボタン

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      recommendButtonRoot;    // おすすめセットボタンのルート

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          recommendButton;        // おすすめセットボタン

    /// <summary>
    /// Its close buttons and decide event are wired once in Start. The back-key closure invokes
    /// CloseButton so the back key follows the same path as a tap.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private RecommendWindow recommendWindow;        // おすすめセット専用画面
    
    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      recommendWindowRoot;    // おすすめセット専用画面のルート

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          modeChangeButton;       // モード切り替えボタン

    /// <summary>
    /// Receives the "soubi" or "kisekae" trigger only when switchView is called with animation,
    /// which happens from the mode change button.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private Animator        modeChangeAnimator;     // モード切り替えアニメーター

    /// <summary>
    /// Parent for whichever select list currently exists. Every create path calls deleteSelectList
    /// first, so a new list never shares this root with an older one.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private RectTransform   content;                // 所持リストのルート

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          equipButton;            // 装備ボタン

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          sortButton;             // ソートボタン

    [SerializeField] [ObjNullChecker.NotNull] [Header("TabButton")]
    private Button          tabButton1;             // タブボタン1

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          tabButton2;             // タブボタン2

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          tabButton3;             // タブボタン3

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          tabButton4;             // タブボタン4

    [SerializeField] [ObjNullChecker.NotNull]
    private Button          tabButton5;             // タブボタン5

    /// <summary>
    /// Preview of the status before and after the pending change. Each tab switch sets it to the
    /// empty state first, and thumbnail taps fill it.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private AfterStatus     afterStatus;            // 変更後のステータス

    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      statusRoot;             // ステータス表示のルート

    [SerializeField] [ObjNullChecker.NotNull]
    private StatusTable     statusTable;            // ステータステーブル

    /// <summary>
    /// Toggled by each list's generation-end event: shown when zero thumbnails were generated and
    /// hidden when a rebuild starts.
    /// </summary>
    [SerializeField] [ObjNullChecker.NotNull]
    private GameObject      textNone;               // なしのテキスト

    /// <summary>
    /// True from the start of createModel until loadCheck has placed the model. While it is set,
    /// deck change taps are ignored and updateButton disables the left and right buttons.
    /// </summary>
    private bool loadingModel = false;              // モデルのロードフラグ

    /// <summary>
    /// Component added to this GameObject that shows the character's equipped cards under cardRoot.
    /// setEquipFragments destroys and recreates it every time the view is built in Equip mode.
    /// </summary>
    private Thumbnail.FragmentsList                 equipFragmentsList              = null; // 装備カード一覧
    private Thumbnail.WeaponList                    weaponSlectList                 = null; // 武器選択一覧
    /// <summary>
    /// Coroutine handles are kept beside each list so that deleting a list can also stop a
    /// generation that is still running.
    /// </summary>
    private IEnumerator                             weaponSlectListCoroutine        = null;
    private Thumbnail.FragmentsList                 fragmentsSelectList             = null; // カード選択一覧
    private IEnumerator                             fragmentsSelectListCoroutine    = null;
    private Thumbnail.CustomizeItemList             customizedItemSelectList        = null; // コーデ選択一覧
    private IEnumerator                             customizedItemSelectListCoroutine = null;

    /// <summary>
    /// Index 0 to 4 of the selected tab button. In Equip mode, card tabs map to slots through
    /// getSlot, for example tab 3 to slot 2.
    /// </summary>
    private int         tabIndex    = 0;
    private Mode        mode        = Mode.Equip;
    /// <summary>
    /// Null until the first list is built, so the first createTabList call always creates a list
    /// instead of refreshing one.
    /// </summary>
    private MakeInfo    makeListInfo = null;    // 生成時の情報

    private ChangeInfo changeInfo = null;      // 変更予定の情報

    private QmaEnums.CharaId charaId = QmaEnums.CharaId.Invalid;    // 選択中のキャラID

    /// <summary>
    /// Model visibility saved when the recommend window opens and restored when it closes.
    /// </summary>
    private bool beforeDispModel = false;   // 他の画面から戻ってきたときの3Dモデルの表示状態

    private void Awake()
    {
        // CoFadeOut is assigned to the base class's CoPreExitUserProcess, making the black wipe
        // coroutine available to it.
        base.Awake();

        // フェードアウト
        CoPreExitUserProcess = CoFadeOut();
    }

    /// <summary>
    /// The default character is the first deck entry, so the deck must hold at least one character.
    /// A "chara" or "party" entry in the scene argument Hashtable overrides the defaults.
    /// </summary>
    protected override IEnumerator Start()
    {
        // 初期設定
        charaId = ResponseCacheBase<CharacterCache>.Instance.Deck[0].CharaId;

        var party = true;
        var sceneArg = userData.sceneArg as Hashtable;
        if (sceneArg != null)
        {
            // デフォルトモード
            if(sceneArg.ContainsKey("chara")) { charaId = (QmaEnums.CharaId)sceneArg["chara"]; }
            // Both values are cast directly, so an entry of another type throws here.
            if(sceneArg.ContainsKey("party")) { party = (bool)sceneArg["party"]; }
        }

        // おすすめ画面を非表示にしておく
        recommendWindowRoot.SetActive(false);

        // ボタン設定
        deckChangeButtonL.onClick.AddListener(() => { onTapDeckChangeButton(_isLeft: true); });
        // Every listener is added once here. Later view rebuilds reuse these bindings instead of
        // adding new ones.
        deckChangeButtonR.onClick.AddListener(() => { onTapDeckChangeButton(_isLeft: false); });
        strengthButton.onClick.AddListener(onTapStrengthButton);
        recommendButton.onClick.AddListener(onTapRecommendButton);
        recommendWindow.CloseButton.onClick.AddListener(() => { onTapRecommendCloseButton(_playSE: true); });
        recommendWindow.CloseButton2.onClick.AddListener(() => { onTapRecommendCloseButton(_playSE: true); });
        recommendWindow.SetDecideButtonEvent(onTapRecommendSetButton);
        modeChangeButton.onClick.AddListener(onTapModeChange);
        tabButton1.onClick.AddListener(()=> { onTapTabButton(0, true); });
        tabButton2.onClick.AddListener(()=> { onTapTabButton(1, true); });
        tabButton3.onClick.AddListener(()=> { onTapTabButton(2, true); });
        tabButton4.onClick.AddListener(()=> { onTapTabButton(3, true); });
        tabButton5.onClick.AddListener(()=> { onTapTabButton(4, true); });
        equipButton.onClick.AddListener(onTapEquipButton);

        // デッキ情報を取得
        if (party) { setDeck(); }
        // With party false, the icons are never filled and the whole deck row is hidden.
        deckRoot.SetActive(party);
 
        // チェンジインフォを生成
        changeInfo = new ChangeInfo();
        // Must exist before the first createView, because onTapTabButton resets it and the refresh
        // branches of the list builders call tap handlers that write into it.
        changeInfo.Initialize(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));

        // タブの初期状態を決定
        if (mode == Mode.Equip) { tabIndex = 1; } else { tabIndex = 0; }

        //  ワイプインを待つ
        yield return ScreenInfo.WaitWipe();

		// チュートリアル処理
		PlayTutorial(_enablePattern : false);

        //  生成処理開始
        yield return createView(charaId, mode, tabIndex, false);

        // The base Start runs only after the wipe has finished and the first view has been built.
        yield return base.Start();
    }

    /// <summary>
    /// ビュー生成
    /// </summary>
    private IEnumerator createView(QmaEnums.CharaId _charaId, Mode _mode, int _tabIndex, bool _playAnimation)
    {
        // The model load runs as its own coroutine and is not awaited, so the mode and list setup
        // proceed while the model is still loading.
        var routine = createModel(_charaId);                        // 3Dモデル生成
        StartCoroutine(routine);
        yield return switchMode(_charaId, _mode, _tabIndex, _playAnimation);    // モードを変更
        // Runs after switchMode's one-frame yield, so the deck highlight appears a frame after the
        // lists begin to build.
        pickupCharaIcon(_charaId);  // キャラアイコンのハイライト表示
    }

    /// <summary>
    /// モード変更
    /// </summary>
    private IEnumerator switchMode(QmaEnums.CharaId _charaId, Mode _mode, int _tabIndex, bool _playAnimation)
    {
        // Order of work: labels and visibility, then name and level, then, only in Equip mode,
        // weapon and equipped cards. Last comes a silent tab tap that resets changeInfo and builds
        // or refreshes the list.
        var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        switchView(_mode, _playAnimation);
        setCaharaStatus(_charaId);

        // 装備モードの場合武器とカードの情報を設定する
        if (_mode == Mode.Equip)
        {
            // A serial of 0 makes setWeapon show the character's default weapon from the master
            // instead.
            setWeapon(charaInstance.EquipSet.EquipWeaponSerial, _charaId);  // 武器情報の取得
            setEquipFragments(_charaId);        // 装備カードの生成
        }

        onTapTabButton(_tabIndex, false);
        // The single yield is what lets createView wait one frame before highlighting the deck
        // icon. onTapModeChange starts this routine without waiting for it.
        yield return null;
    }

    /// <summary>
    /// ビュー切り替え
    /// </summary>
    /// <param name="_mode"></param>
    private void switchView(Mode _mode, bool _playAnimation)
    {
        // タブボタン
        TextMeshProUGUI tabLabel1 = tabButton1.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");
        // Every tab button and the mode button must have a child named "TextMeshPro Text" carrying
        // a TextMeshProUGUI. The labels are looked up by name on every call.
        TextMeshProUGUI tabLabel2 = tabButton2.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");
        TextMeshProUGUI tabLabel3 = tabButton3.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");
        TextMeshProUGUI tabLabel4 = tabButton4.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");
        TextMeshProUGUI tabLabel5 = tabButton5.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");

        // モード変更ボタン
        TextMeshProUGUI modeButtonLabel = modeChangeButton.gameObject.FindChildWithComponent<TextMeshProUGUI>("TextMeshPro Text");

        // 装備モード
        if (_mode == Mode.Equip)
        {
            // アニメーション開始
            if (_playAnimation) { modeChangeAnimator.SetTrigger("soubi"); }

            // モードをわかりやすいように、現在のモードの要素は非表示にしておく
            weaponRoot.SetActive(true);
            // Weapon, strength and recommend controls are shown only in Equip mode and hidden in
            // Avatar mode.
            strengthButtonRoot.SetActive(true);
            recommendButtonRoot.SetActive(true);

            // タブラベル
            tabLabel1.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_WEAPON");
            tabLabel2.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_CARD1");
            tabLabel3.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_CARD2");
            tabLabel4.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_CARD3");
            tabLabel5.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_CARD4");

            // ボタンラベル
            modeButtonLabel.text = Master.StringAccessor.Get("CHARAEQUIP_AVATAREDIT");
        }
        // アバターモード
        else
        {
            // アニメーション開始
            if (_playAnimation) { modeChangeAnimator.SetTrigger("kisekae"); }

            // モードをわかりやすいように、現在のモードの要素は非表示にしておく
            weaponRoot.SetActive(false);
            strengthButtonRoot.SetActive(false);
            recommendButtonRoot.SetActive(false);

            // タブラベル
            tabLabel1.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_HEAD");
            tabLabel2.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_FACE");
            tabLabel3.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_BODY");
            tabLabel4.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_WAIST");
            tabLabel5.text = Master.StringAccessor.Get("CHARAEQUIP_TAB_BACK");
            modeButtonLabel.text = Master.StringAccessor.Get("CHARAEQUIP_CHANGE_EQUIP");
        }

        // 通常時、きせかえ時で背景を変更
        if (_mode == Mode.Equip)
        {
            // Each tab button must have both an "Image" and an "Image_kisekae" child. Exactly one
            // of the two is active, depending on the mode.
            tabButton1.gameObject.FindChild("Image").SetActive(true); //背景(通常)On
            tabButton2.gameObject.FindChild("Image").SetActive(true);
            tabButton3.gameObject.FindChild("Image").SetActive(true);
            tabButton4.gameObject.FindChild("Image").SetActive(true);
            tabButton5.gameObject.FindChild("Image").SetActive(true);

            tabButton1.gameObject.FindChild("Image_kisekae").SetActive(false); //背景(きせかえ)Off
            tabButton2.gameObject.FindChild("Image_kisekae").SetActive(false);
            tabButton3.gameObject.FindChild("Image_kisekae").SetActive(false);
            tabButton4.gameObject.FindChild("Image_kisekae").SetActive(false);
            tabButton5.gameObject.FindChild("Image_kisekae").SetActive(false);
        }
        else
        {
            tabButton1.gameObject.FindChild("Image").SetActive(false); //背景(通常)Off
            tabButton2.gameObject.FindChild("Image").SetActive(false);
            tabButton3.gameObject.FindChild("Image").SetActive(false);
            tabButton4.gameObject.FindChild("Image").SetActive(false);
            tabButton5.gameObject.FindChild("Image").SetActive(false);

            tabButton1.gameObject.FindChild("Image_kisekae").SetActive(true); //背景(きせかえ)On
            tabButton2.gameObject.FindChild("Image_kisekae").SetActive(true);
            tabButton3.gameObject.FindChild("Image_kisekae").SetActive(true);
            tabButton4.gameObject.FindChild("Image_kisekae").SetActive(true);
            tabButton5.gameObject.FindChild("Image_kisekae").SetActive(true);
        }
    }

    /// <summary>
    /// 武器情報をセット
    /// </summary>
    private void setWeapon(ulong _serial, QmaEnums.CharaId _charaId)
    {
        // An equipped weapon (serial above 0) is read from the weapon cache. Otherwise the
        // character's default weapon is read from the master by default_weapon_id.
        QmaTableTypes.WeaponDetail weaponDetail;

        // カード付き
        if (_serial > 0)
        {
            QmaWeaponInstanceData weaponInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(_serial);
            weaponDetail = weaponInstanceData.Detail;
        }
        // カード無し
        else
        {
            QmaTableTypes.CharacterDetail charaDetail = Master.CharacterAccessor.Find(_charaId);
            weaponDetail = Master.WeaponAccessor.Find(charaDetail.default_weapon_id);
        }

        // When the weapon id is 0 or less, name and icon are left as they were from the previous
        // call.
        if (weaponDetail.weapon_id <= 0) { return; }

        // 名前
        weaponName.text = weaponDetail.name;

        // アイコン
        Sprite sprite = IconUtility.equipType.GetSpriteFromId(IconUtility.IconSize.Small, weaponDetail.equip_category);
        weaponIcon.sprite = sprite;
    }

    /// <summary>
    /// カード情報をセット
    /// </summary>
    private void setEquipFragments(QmaEnums.CharaId _charaId)
    {
        // The previous list component is destroyed immediately, so a stale component cannot still
        // answer taps when the new one is added.
        if (equipFragmentsList != null)
        {
            DestroyImmediate(equipFragmentsList);
            equipFragmentsList = null;
        }

        equipFragmentsList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        equipFragmentsList.Initialize(cardRoot);
        equipFragmentsList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        // A tap on an equipped card jumps to that slot's tab through onTapEquipFragments. A long
        // tap opens the card detail scene.
        equipFragmentsList.onTap.AddListener(onTapEquipFragments);
        equipFragmentsList.onLongTap.AddListener(onLongTapFragmentsThumbnail);
        equipFragmentsList.GeneratePossessionsListForEquipSet(_charaId);
    }

    /// <summary>
    /// キャラ情報をセット
    /// </summary>
    private void setCaharaStatus(QmaEnums.CharaId _charaId)
    {
        var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        // Level comes from the cached character instance and the name from its master detail.
        level.text = ("Lv " + charaInstance.Level + "");
        charaName.text = charaInstance.MasterDetail.name;
    }

    /// <summary>
    /// デッキ情報をセット
    /// </summary>
    private void setDeck()
    {
        var deckCharaList = ResponseCacheBase<CharacterCache>.Instance.Deck;

        // Icons are assigned by deck position. Any icon beyond the deck count keeps its previous
        // sprite.
        for (int i = 0; i < deckCharaList.Count; i++)
        {
            var deckChara = deckCharaList[i];

            // アイコンのスプライトを取得
            var sprite = IconUtility.chara.GetSpriteFromId(IconUtility.IconSize.Small, deckChara.CharaId);

            charaIconList[i].sprite = sprite;
        }
    }

    /// <summary>
    /// キャラアイコンをピックアップ表示
    /// </summary>
    private void pickupCharaIcon(QmaEnums.CharaId _charaId)
    {
        // The icon of the matching character is moved to the last sibling so it draws above the
        // others, and it is scaled and shown in full color. All other icons are reset to scale 1
        // and dimmed to half brightness. If charaId is not in the deck, every icon is dimmed.
        var deckCharaList = ResponseCacheBase<CharacterCache>.Instance.Deck;

        for (int i = 0; i < deckCharaList.Count; i++)
        {
            var deckChara   = deckCharaList[i];
            var charaId    = deckChara.CharaId;
            bool highlight  = _charaId == charaId;

            if (highlight)
            {
                // ピックアップを表示
                charaIconList[i].transform.SetAsLastSibling(); // 最後方に移動し前面に表示
                // The scale is multiplied into Vector3.one, so charaIconScale applies equally on
                // all three axes.
                charaIconList[i].transform.localScale = charaIconScale * Vector3.one;
                charaIconList[i].color = Color.white;
            }
            else
            {
                // 通常表示
                charaIconList[i].transform.localScale = Vector3.one;
                charaIconList[i].color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }
        }
    }

    /// <summary>
    /// リスト生成を開始
    /// </summary>
    private void createTabList(Mode _mode, int _tabIndex)
    {
        // 装備モード
        if(_mode == Mode.Equip)
        {
            // In Equip mode, tab 0 builds the weapon list and tabs 1 to 4 share one card list
            // builder. In Avatar mode, all five tabs share the customization builder. Any other
            // index builds nothing.
            switch(_tabIndex)
            {
                case 0: cerateWeaponSelectList(); break;
                case 1: createFragmentsSelectList(); break;
                case 2: createFragmentsSelectList(); break;
                case 3: createFragmentsSelectList(); break;
                case 4: createFragmentsSelectList(); break;
            }
        }
        else
        {
            switch(_tabIndex)
            {
                case 0: createCustomizedItemSelectList(); break;
                case 1: createCustomizedItemSelectList(); break;
                case 2: createCustomizedItemSelectList(); break;
                case 3: createCustomizedItemSelectList(); break;
                case 4: createCustomizedItemSelectList(); break;
            }
        }
    }

    /// <summary>
    /// モデル生成
    /// </summary>
    IEnumerator createModel(QmaEnums.CharaId _charaId)
    {
        // Set before anything else so that deck changes are blocked for the whole load, until
        // loadCheck clears it.
        loadingModel = true;

        //  情報取得
        var charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);

        // 3Dモデルを削除
        for (int i = avatarRoot.transform.childCount - 1; i >= 0; i--)
        {
            // Children are removed from the last index down, so each DestroyImmediate leaves the
            // remaining lower indices valid.
            Transform child = avatarRoot.transform.GetChild(i);
            DestroyImmediate(child.gameObject);
            child = null;
        }

        // 生成開始
        GameObject              root        = new GameObject("AvatarRoot");
        // A new GameObject is created in the active scene, so it is moved into this scene before
        // components are added.
        SceneManager.MoveGameObjectToScene(root, this.gameObject.scene);
        QmaAvatarGameUnit       unit        = root.AddComponent<QmaAvatarGameUnit>();
        root.AddComponent<AvatarUnitAddMotion>();
        // The load uses the character's current cached EquipSet. Pending, unsent changes in
        // changeInfo do not show on the model.
        QmaAvatarUnit.AsyncParameter parameter
                                            = unit.LoadWithGameSettingAsync(charaInstanceData.CharaId, charaInstanceData.EquipSet, false, CharaVoiceController.LoadType.Menu);

        //  生成完了チェック開始
        var func = loadCheck(avatarRoot, root, parameter, unit);
        StartCoroutine(func);

        // Binding the tap to this particular unit keeps taps from reaching a unit that a later
        // load has replaced.
        avatarControll.TapAction = () => OnTapChara(unit);

        // Yields once and returns. Placing the model and clearing loadingModel happen in
        // loadCheck.
        yield return null;
    }

    /// <summary>
    /// キャラクタータップ
    /// </summary>
    private void OnTapChara(QmaAvatarGameUnit _unit)
    {
        // Plays the tap voice for the unit's character and triggers its "otsukare" animation.
        // loadCheck also calls this once after every load.
        Utils.PlayTapVoice(_unit.idChara);
        _unit.SetAnimationTrigger("otsukare");
    }

    /// <summary>
    /// ロードチェック
    /// </summary>
    private IEnumerator loadCheck(GameObject _avatarPosition, GameObject _avatarRoot, QmaAvatarUnit.AsyncParameter _paramter, QmaAvatarGameUnit _unit)
    {
        // Waits until the loader is past the settings-loading stage before reparenting. The enum
        // order of AsyncState matters here.
        while (_paramter.state <= QmaAvatarUnit.AsyncState.None) { yield return null; }

        //  所定の位置にセット
        _avatarRoot.transform.SetParent(_avatarPosition.transform, false);

        // デフォルトレイヤーのキャラはアイコンが生成されないためUIレイヤに変更してアイコンが生成されるようにしている
        _avatarRoot.SetLayerRecursively("UI");

        // 表示を復元
        bool disp = true;
        // The model stays hidden when it finishes loading while the status panel or the recommend
        // window is open, so it does not appear over them.
        if (statusRoot.activeSelf || recommendWindowRoot.activeSelf) { disp = false; }
        dispModel(disp);

        OnTapChara(_unit);
        // Cleared only after the model has been placed and its visibility set. The wipe-out here
        // is what ends the wipe Start waited for, and the wipe of each later reload.
        loadingModel = false;
        ScreenInfo.WipeOut();
    }

    /// <summary>
    /// 3Dモデルの表示切替
    /// </summary>
    private void dispModel(bool _active)
    {
        // Returns without doing anything when avatarRoot is missing, so callers need no null check
        // of their own.
        if (avatarRoot == null) { return; }
        avatarRoot.SetActive(_active);
    }

    /// <summary>
    /// カードルートの他のオブジェクト数を取得
    /// </summary>
    private int cardRootOtherObjectCount()
    {
        // Counts children of cardRoot that are not FragmentsThumbnail components, for example 5
        // children with 4 card thumbnails gives 1. It returns 0 when cardRoot is missing.
        // onTapEquipFragments subtracts this to turn a thumbnail index into a tab.
        var result = 0;

        if (cardRoot == null) { return result; }
        
        result = cardRoot.transform.childCount - cardRoot.gameObject.GetComponentsInChildren<Thumbnail.FragmentsThumbnail>().Length;

        return result;
    }

    /// <summary>
    /// 3Dモデルの表示フラグを取得
    /// </summary>
    private bool getDispModel()
    {
        // Reports the model as visible when avatarRoot is missing, so a caller that saves and
        // later restores visibility will show it.
        var result = true;

        if (avatarRoot == null) { return result; }

        return avatarRoot.activeSelf;
    }

    /// <summary>
    /// カードルートの選択状態を更新
    /// </summary>
    private void selectEquipFragments(Mode _mode, int _tabIndex)
    {
        // カードモードのみ対象
        if(_mode == Mode.Equip && _tabIndex > 0)
        {
            // Marks one equipped card as selected by its position in ProcessAllThumbnails order.
            // Tab 3 gives targetIndex 2, so the third thumbnail is selected and all others are
            // cleared. The weapon tab and Avatar mode clear every selection.
            int targetIndex = _tabIndex - 1;
            int tmp = 0;

            equipFragmentsList.ProcessAllThumbnails(_thumbnail =>
            {
                Thumbnail.FragmentsThumbnail fragmentsThumb = _thumbnail as Thumbnail.FragmentsThumbnail;
                fragmentsThumb.selected = tmp == targetIndex;
                tmp++;
            });
        }
        else
        {
            equipFragmentsList.ProcessAllThumbnails(_thumbnail =>
            {
                Thumbnail.FragmentsThumbnail fragmentsThumb = _thumbnail as Thumbnail.FragmentsThumbnail;
                fragmentsThumb.selected = false;
            });
        }
    }

    /// <summary>
    /// タブ表示切り替え
    /// </summary>
    private void switchTab(QmaEnums.CharaId _charaId, Mode _mode, int _tabIndex)
    {
        // Card tabs 2 to 5 are re-enabled first, then, in Equip mode, disabled beyond the
        // character's FragmentsSlot. With FragmentsSlot 2, tabs 2 and 3 stay usable and tabs 4 and
        // 5 are disabled. Tab 1 is never disabled, and Avatar mode keeps all five enabled.
        tabButton2.interactable = true;
        tabButton3.interactable = true;
        tabButton4.interactable = true;
        tabButton5.interactable = true;

        // 装備モード
        if (_mode == Mode.Equip)
        {
            var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);

            if (charaInstance.FragmentsSlot <= 0) { tabButton2.interactable = false; }
            if (charaInstance.FragmentsSlot <= 1) { tabButton3.interactable = false; }
            if (charaInstance.FragmentsSlot <= 2) { tabButton4.interactable = false; }
            if (charaInstance.FragmentsSlot <= 3) { tabButton5.interactable = false; }
        }

        // Every tab button needs a "Cursol" child. All are hidden, then only the selected tab's
        // cursor is shown.
        tabButton1.gameObject.FindChild("Cursol").SetActive(false);
        tabButton2.gameObject.FindChild("Cursol").SetActive(false);
        tabButton3.gameObject.FindChild("Cursol").SetActive(false);
        tabButton4.gameObject.FindChild("Cursol").SetActive(false);
        tabButton5.gameObject.FindChild("Cursol").SetActive(false);

        switch (_tabIndex)
        {
            case 0: tabButton1.gameObject.FindChild("Cursol").SetActive(true); break;
            case 1: tabButton2.gameObject.FindChild("Cursol").SetActive(true); break;
            case 2: tabButton3.gameObject.FindChild("Cursol").SetActive(true); break;
            case 3: tabButton4.gameObject.FindChild("Cursol").SetActive(true); break;
            case 4: tabButton5.gameObject.FindChild("Cursol").SetActive(true); break;
        }
    }

    /// <summary>
    /// Removes all three select lists and stops their generation coroutines before a new list is
    /// added under content.
    /// </summary>
    private void deleteSelectList()
    {
        deleteWeaponSelectList();
        deleteFragmentsSelectList();
        deleteCustomizedItemSelectList();
    }

    private void deleteWeaponSelectList()
    {
        // The component and its coroutine field are both nulled, because the refresh branches and
        // the thumbnail update helpers test these fields for null.
        if(weaponSlectList != null)
        {
            DestroyImmediate(weaponSlectList);
            weaponSlectList = null;
        }

        if(weaponSlectListCoroutine != null)
        {
            StopCoroutine(weaponSlectListCoroutine);
            weaponSlectListCoroutine = null;
        }
    }

    private void deleteFragmentsSelectList()
    {
        if(fragmentsSelectList != null)
        {
            DestroyImmediate(fragmentsSelectList);
            fragmentsSelectList = null;
        }

        if(fragmentsSelectListCoroutine != null)
        {
            StopCoroutine(fragmentsSelectListCoroutine);
            fragmentsSelectListCoroutine = null;
        }
    }

    private void deleteCustomizedItemSelectList()
    {
        if(customizedItemSelectList != null)
        {
            DestroyImmediate(customizedItemSelectList);
            customizedItemSelectList = null;
        }

        if(customizedItemSelectListCoroutine != null)
        {
            StopCoroutine(customizedItemSelectListCoroutine);
            customizedItemSelectListCoroutine = null;
        }
    }

    /// <summary>
    /// Rebuilds the weapon list when the character, mode or tab differs from the last snapshot.
    /// Otherwise it refreshes the thumbnails already shown against current cache data.
    /// </summary>
    private void cerateWeaponSelectList()
    {
        if (isCreateWeaponList(makeListInfo))
        {
            textNone.SetActive(false);
            deleteSelectList();

            weaponSlectList = gameObject.AddComponent<Thumbnail.WeaponList>();
            weaponSlectList.Initialize(content);
            weaponSlectList.SetThumbnailSettings(ThumbnailSettings.WeponList);
            weaponSlectList.onSelect.AddListener(onTapWeaponThumbnail);
            weaponSlectList.onLongTap.AddListener(onLongTapWeaponThumbnail);
            weaponSlectList.SetEnableButtonSe(true);
            weaponSlectList.AddSingleSelectEvent();
            // Shows the "none" text when generation ends with zero thumbnails.
            weaponSlectList.OnGeneratePossessionsListEndEvent.AddListener((int _generateNum) =>
            {
                textNone.SetActive(_generateNum <= 0);
            });
            // The handle is kept so deleteWeaponSelectList can stop a generation that is still
            // running.
            weaponSlectListCoroutine = weaponSlectList.CoGeneratePossessionsListForSelectEquip(charaId);
            StartCoroutine(weaponSlectListCoroutine);
        }
        else
        {
            var charaInstanceData       = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
            var defaultSelectSerialId   = charaInstanceData.EquipSet.EquipWeaponSerial;

            // Thumbnails whose recorded owner no longer matches the cache are reloaded before the
            // equipped weapon is checked.
            weaponSlectList.ProcessAllThumbnails(_thumbnail =>
            {
                Thumbnail.WeaponThumbnail weaponThumb = _thumbnail as Thumbnail.WeaponThumbnail;

                var weaponInstance = ResponseCacheBase<WeaponCache>.Instance.Find(weaponThumb.serialId);
                if (weaponInstance != null)
                {
                    // 別のキャラに設定されていたら
                    if (weaponThumb.equipCharaId != weaponInstance.EquipCharaId)
                    {
                        // 再度データを取得して表示
                        weaponThumb.ReloadDataFromCurrentId();
                    }
                }

                // Only the weapon the character currently has equipped is preselected and locked.
                // onTapWeaponThumbnail is then called with it, so changeInfo and the preview match
                // the selection. A serial of 0 is never preselected.
                if (weaponThumb.instanceData != null && weaponThumb.instanceData.SerialId != 0 && weaponThumb.instanceData.SerialId == defaultSelectSerialId)
                {
                    weaponThumb.SetSelected(true, true);
                    weaponThumb.SetInteractable(false);
                    onTapWeaponThumbnail(weaponThumb, true);
                }
                else
                {
                    weaponThumb.SetSelected(false, true);
                    weaponThumb.SetInteractable(true);
                }
            });
        }
        // The snapshot is taken after either branch, so the next call compares against this state.
        makeListInfo = saveMakeListInfo();
    }

    /// <summary>
    /// カード選択リスト生成
    /// </summary>
    private void createFragmentsSelectList()
    {
        // Switching between card tabs 1 to 4 for the same character and mode keeps the list and
        // only refreshes it. For example, going from tab 1 to tab 3 refreshes, while going from
        // tab 0 to tab 1 or changing character rebuilds.
        if (isCreateFragmentsList(makeListInfo))
        {
            textNone.SetActive(false);
            deleteSelectList();

            fragmentsSelectList = gameObject.AddComponent<Thumbnail.FragmentsList>();
            fragmentsSelectList.Initialize(content);
            fragmentsSelectList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
            fragmentsSelectList.onSelect.AddListener(onTapFragmentsThumbnail);
            fragmentsSelectList.onLongTap.AddListener(onLongTapFragmentsThumbnail);
            fragmentsSelectList.SetEnableButtonSe(true);
            fragmentsSelectList.AddSingleSelectEvent();
            fragmentsSelectList.OnGeneratePossessionsListEndEvent.AddListener((int _generateNum) =>
            {
                textNone.SetActive(_generateNum <= 0);
            });
            // The slot passed here is the one selected when the list is built. Later card tab
            // switches reuse the list through the refresh branch.
            fragmentsSelectListCoroutine = fragmentsSelectList.CoGeneratePossessionsListForEquip(charaId, getSlot());
            StartCoroutine(fragmentsSelectListCoroutine);
        }
        else
        {
            var charaData = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
            // The card in the selected slot (tabIndex minus 1) is the one preselected and sent
            // through onTapFragmentsThumbnail, so the preview shows it against itself.
            var defaultSelectSerialId = charaData.GetFragmentsSet().GetSerialByIndex(getSlot());

            fragmentsSelectList.ProcessAllThumbnails(_thumbnail =>
            {
                Thumbnail.FragmentsThumbnail fragmentsThumb = _thumbnail as Thumbnail.FragmentsThumbnail;

                var fragmentsInstance = ResponseCacheBase<FragmentsCache>.Instance.Find(fragmentsThumb.serialId);
                if (fragmentsInstance != null)
                {
                    // 別のキャラに設定されていたら
                    if (fragmentsThumb.equipCharaId != fragmentsInstance.EquipCharaId)
                    {
                        // 再度データを取得して表示
                        fragmentsThumb.ReloadDataFromCurrentId();
                    }
                }

                if (fragmentsThumb.instanceData != null && fragmentsThumb.instanceData.SerialId != 0 && fragmentsThumb.instanceData.SerialId == defaultSelectSerialId)
                {
                    fragmentsThumb.SetSelected(true, true);
                    onTapFragmentsThumbnail(fragmentsThumb, true);
                }
                else
                {
                    fragmentsThumb.SetSelected(false, true);
                }

                // Every nonzero card that sits in any slot of this character is locked, not only
                // the card in the current slot. All other cards remain tappable.
                var isIndex = charaData.GetFragmentsSet().GetSlotIndex(fragmentsThumb.serialId);
                if (isIndex >= 0 && fragmentsThumb.serialId > 0)
                {
                    fragmentsThumb.SetInteractable(false);
                }
                else
                {
                    fragmentsThumb.SetInteractable(true);
                }
            });
        }

        makeListInfo = saveMakeListInfo();
    }

    /// <summary>
    /// コーデリスト生成
    /// </summary>
    private void createCustomizedItemSelectList()
    {
        // The selected tab's position is always searched. Head and Face tabs also search AllHead,
        // so tab 0 searches Head and AllHead, while tab 2 searches only Body.
        var avatarPos = getAvatarPos();
        var searchPositionList = new List<QmaEnums.AvatarPos> { avatarPos };

        if (avatarPos == QmaEnums.AvatarPos.Head || avatarPos == QmaEnums.AvatarPos.Face)
        {
            searchPositionList.Add(QmaEnums.AvatarPos.AllHead);
        }

        if(isCreateAvatarList(makeListInfo))
        {
            textNone.SetActive(false);
            deleteSelectList();

            customizedItemSelectList = gameObject.AddComponent<Thumbnail.CustomizeItemList>();
            customizedItemSelectList.Initialize(content);
            customizedItemSelectList.SetThumbnailSettings(ThumbnailSettings.AvatarList);
            customizedItemSelectList.onSelect.AddListener(onTapCustomizedItemThumbnail);
            customizedItemSelectList.SetEnableButtonSe(true);
            customizedItemSelectList.AddSingleSelectEvent();
            customizedItemSelectList.OnGeneratePossessionsListEndEvent.AddListener((int _generateNum) =>
            {
                textNone.SetActive(_generateNum <= 0);
            });
            // The search positions are passed as an array in list order, so the selected position
            // comes first.
            customizedItemSelectListCoroutine = customizedItemSelectList.CoGeneratePossessionsListForEquip(charaId, searchPositionList.ToArray());
            StartCoroutine(customizedItemSelectListCoroutine);
        }
        else
        {
            var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
            // Holds one equipped id per searched position, in the same order. An id of 0 stands
            // for an empty position.
            var equippedList = GetEquippdList(charaInstance, searchPositionList.ToArray());

            customizedItemSelectList.ProcessAllThumbnails(_thumbnail =>
            {
                Thumbnail.CustomizeItemThumbnail avaThumb = _thumbnail as Thumbnail.CustomizeItemThumbnail;
                // isEquipped follows list membership alone. Selecting and locking an item also
                // requires a nonzero avatarId.
                avaThumb.isEquipped = equippedList.Contains(avaThumb.avatarId);

                if (avaThumb.avatarId > 0 && equippedList.Contains(avaThumb.avatarId))
                {
                    // The item that is already equipped is locked and passed to the tap handler,
                    // so changeInfo and the preview start from it.
                    avaThumb.SetSelected(true, true);
                    avaThumb.SetInteractable(false);
                    onTapCustomizedItemThumbnail(avaThumb, true);
                }
                else
                {
                    avaThumb.SetSelected(false, true);
                    avaThumb.SetInteractable(true);
                }
            });
        }

        makeListInfo = saveMakeListInfo();
    }

    /// <summary>
    /// 保存用の生成情報を返す
    /// </summary>
    private MakeInfo saveMakeListInfo()
    {
        // Captures the current values of the shared fields, not the arguments that createTabList
        // received.
        return new MakeInfo
        {
            CharaId = charaId,
            Mode = mode,
            TabIndex = tabIndex
        };
    }

    /// <summary>
    /// 武器選択リストを生成する必要があるかの判定処理
    /// </summary>
    /// <param name="_beforeInfo"></param>
    /// <returns></returns>
    private bool isCreateWeaponList(MakeInfo _beforeInfo)
    {
        // Returns true on the first call and on any change of character, mode or tab, because the
        // weapon list exists only on tab 0.
        bool result = false;

        if(_beforeInfo == null) { return true; }
        if(charaId != _beforeInfo.CharaId) { result = true; }
        else if(mode != _beforeInfo.Mode) { result = true; }
        else if(tabIndex != _beforeInfo.TabIndex) { result = true; }

        return result;
    }

    /// <summary>
    /// カード選択リストを生成する必要があるかの判定処理
    /// </summary>
    private bool isCreateFragmentsList(MakeInfo _beforeInfo)
    {
        // Same as the weapon check, except that tab changes rebuild only when either the old or
        // the new tab lies outside 1 to 4.
        bool result = false;

        if(_beforeInfo == null) { return true; }
        if(charaId != _beforeInfo.CharaId) { result = true; }
        else if(mode != _beforeInfo.Mode) { result = true; }
        else if(tabIndex < 1 || tabIndex > 4 || _beforeInfo.TabIndex < 1 || _beforeInfo.TabIndex > 4) { result = true; }

        return result;
    }

    /// <summary>
    /// Each avatar tab searches different positions, so any tab change rebuilds the list.
    /// </summary>
    private bool isCreateAvatarList(MakeInfo _beforeInfo)
    {
        bool result = false;

        if(_beforeInfo == null) { return true; }
        if(charaId != _beforeInfo.CharaId) { result = true; }
        else if(mode != _beforeInfo.Mode) { result = true; }
        else if(tabIndex != _beforeInfo.TabIndex) { result = true; }

        return result;
    }

    /// <summary>
    /// 指定した位置の装備一覧を取得する
    /// </summary>
    private List<uint> GetEquippdList(QmaCharacterInstanceData _charaData, QmaEnums.AvatarPos[] _positions)
    {
        // Returns one id per requested position, in the same order. A position not handled in the
        // switch contributes 0.
        List<uint> result = new List<uint>();

        for(int i = 0; i < _positions.Length; i++)
        {
            uint tmp = 0;

            switch(_positions[i])
            {
                case QmaEnums.AvatarPos.Accessory1: tmp = _charaData.EquipSet.AvtAcc1Id; break;
                case QmaEnums.AvatarPos.Accessory2: tmp = _charaData.EquipSet.AvtAcc2Id; break;
                // AllHead counts as equipped only when head and face hold the same nonzero id.
                // Head 12 with Face 12 gives 12, and Head 12 with Face 0 gives 0.
                case QmaEnums.AvatarPos.AllHead: tmp = (_charaData.EquipSet.HeadId != 0 && _charaData.EquipSet.HeadId == _charaData.EquipSet.FaceId) ? _charaData.EquipSet.HeadId : 0; break;
                case QmaEnums.AvatarPos.Body: tmp = _charaData.EquipSet.BodyId; break;
                case QmaEnums.AvatarPos.Face: tmp = _charaData.EquipSet.FaceId; break;
                case QmaEnums.AvatarPos.Head: tmp = _charaData.EquipSet.HeadId; break;
            }

            result.Add(tmp);
        }

        return result;
    }

    /// <summary>
    /// 空のAfterStatusの設定
    /// </summary>
    private void setEmptyAfterStatus()
    {
        // Used on every tab switch, and by the preview setters when neither a current nor a target
        // item exists. The node content depends only on the mode.
        if(mode == Mode.Equip)
        {
            afterStatus.SetNode(4);
        }
        else
        {
            afterStatus.SetNodeAvatarParts(0, 0);
        }
    }

    /// <summary>
    /// カード装備のAfterStatus
    /// </summary>
    private void setFragmentsAfterStatus(ulong _current, ulong _target)
    {
        // Both serials are looked up in the fragments cache. If only one is found, the other is
        // passed to SetNode as null.
        var currentFragments = ResponseCacheBase<FragmentsCache>.Instance.Find(_current);
        var targetFragments = ResponseCacheBase<FragmentsCache>.Instance.Find(_target);

        if(currentFragments == null && targetFragments == null)
        {
            setEmptyAfterStatus();
        }
        else
        {
            afterStatus.SetNode(currentFragments, targetFragments, true, false);
        }
    }

    /// <summary>
    /// 武器カード装備のAfterStatus
    /// </summary>
    private void setWeaponAfterStatus(QmaEnums.CharaId _charaId, ulong _current, ulong _target)
    {
        // Always delegates, even for serial 0, so an empty weapon selection is previewed by
        // SetNodeSwapWepon itself.
        afterStatus.SetNodeSwapWepon(_charaId, _current, _target);
    }

    /// <summary>
    /// きせかえアイテムのAfterStatus
    /// </summary>
    private void setCustomizedItemAfterAtatus(uint _current, uint _target)
    {
        // The ids are unsigned, so "<= 0" is true only when they equal 0.
        if(_current <= 0 && _target <= 0)
        {
            setEmptyAfterStatus();
        }
        else
        {
            afterStatus.SetNodeAvatarParts(_current, _target);
        }
    }

    /// <summary>
    /// 装備ボタンのラベル設定
    /// </summary>
    private void setEquipButtonLabel(bool _isEquip)
    {
        string message = string.Empty;

        // A tap on a nonzero item shows the equip label. A tap on the empty entry (id 0) shows the
        // removal label.
        if(_isEquip)
        {
            message = Master.StringAccessor.Get("CHARAEQUIP_EQUIP");
        }
        else
        {
            message = Master.StringAccessor.Get("CHARAEQUIP_DELETE");
        }

        // The equip button needs a "TextMeshPro Text" child holding a TextMeshProUGUI.
        equipButton.gameObject.FindChild("TextMeshPro Text").GetComponent<TextMeshProUGUI>().text = message;
    }

    /// <summary>
    /// 武器のサムネイルを更新
    /// </summary>
    private void updateThumbnailForWeaponSlectList(ulong _serial)
    {
        // After the weapon detail scene closes, thumbnails with this serial are reloaded from the
        // weapon cache. Nothing happens if the weapon list has been deleted.
        if(weaponSlectList == null) { return; }
        
        weaponSlectList.ProcessAllThumbnails((_thumbnail) =>
        {
            if(_thumbnail.serialId == _serial)
            {
                Thumbnail.WeaponThumbnail w = _thumbnail as Thumbnail.WeaponThumbnail;
                var instance = ResponseCacheBase<WeaponCache>.Instance.Find(_serial);
                w.SetFromInstance(instance, QmaEnums.CharaId.Invalid);
            }
        });
    }

    /// <summary>
    /// カードのサムネイルを更新
    /// </summary>
    private void updateThumbnailForFragmentsSelectList(ulong _serial)
    {
        // Same refresh for the card select list, used after the card detail scene returns.
        if(fragmentsSelectList == null) { return; }
        
        fragmentsSelectList.ProcessAllThumbnails((_thumbnail) =>
        {
            if(_thumbnail.serialId == _serial)
            {
                Thumbnail.FragmentsThumbnail f = _thumbnail as Thumbnail.FragmentsThumbnail;
                var instance = ResponseCacheBase<FragmentsCache>.Instance.Find(_serial);
                f.SetFromInstance(instance);
            }
        });
    }

    /// <summary>
    /// 所持リストのカードのサムネイルを更新
    /// </summary>
    private void updateThumbnailForFragmentsSet(ulong _serial)
    {
        // Same refresh for the equipped-card list under cardRoot, so both card lists show the
        // cache state after detail edits.
        if(equipFragmentsList == null) { return; }

        equipFragmentsList.ProcessAllThumbnails((_thumbnail) =>
        {
            if(_thumbnail.serialId == _serial)
            {
                Thumbnail.FragmentsThumbnail f = _thumbnail as Thumbnail.FragmentsThumbnail;
                var instance = ResponseCacheBase<FragmentsCache>.Instance.Find(_serial);
                f.SetFromInstance(instance);
            }
        });
    }

    /// <summary>
    /// 強化ボタン押下時の処理
    /// </summary>
    private void onTapStrengthButton()
    {
        // Toggles the status panel. Opening it initializes the table for the current character and
        // hides the model. Closing it always shows the model again.
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        var isActive = statusRoot.gameObject.activeSelf;

        if(isActive)
        {
            statusRoot.SetActive(false);
            dispModel(true);
        }
        else
        {
            statusTable.Init();
            statusTable.SetCharaId(charaId);
            statusRoot.SetActive(true);
            dispModel(false);
        }
    }

    /// <summary>
    /// おすすめセットボタン押下時の処理
    /// </summary>
    private void onTapRecommendButton()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // 動的に戻る処理を行うためにクロージャを登録する
        // クロージャ内で画面を閉じる処理をしている
        SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY, () =>
        {
            recommendWindow.CloseButton.onClick.Invoke();
        });

        var anim = recommendWindowRoot.GetComponent<Animator>();
        // The root is activated before the "in" trigger is set, so its Animator is active when it
        // receives the trigger.
        recommendWindowRoot.SetActive(true);
        recommendWindow.Initialized(charaId);
        anim.SetTrigger("in");

        // Visibility is saved before hiding the model, and onTapRecommendCloseButton restores it.
        beforeDispModel = getDispModel();
        dispModel(false);
    }

    /// <summary>
    /// おすすめセット画面の閉じるボタン押下時の処理
    /// </summary>
    private void onTapRecommendCloseButton(bool _playSE)
    {
        // The sound is skipped when the window closes after a successful recommend request.
        if (_playSE) { SoundPlayer.PlaySe("SD_TEACHER2"); }

        // 戻る処理削除
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY);

        // Unregistering the key here pairs with the registration in onTapRecommendButton,
        // whichever path closes the window.
        recommendWindowRoot.SetActive(false);
        dispModel(beforeDispModel);
    }

    /// <summary>
    /// おすすめセットを設定ボタン押下時の処理
    /// </summary>
    private void onTapRecommendSetButton(ulong _weaponSerial, List<ulong> fragmentsSerial)
    {
        // Sends the recommended weapon and the first four entries of fragmentsSerial. The list
        // needs at least four entries, or indexing throws.
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        GameRequest.Character.Equip(charaId, _weaponSerial,
            fragmentsSerial[0], fragmentsSerial[1], fragmentsSerial[2],fragmentsSerial[3],
            recommendEndCallback, null, Close);
    }

    /// <summary>
    /// おすすめセット設定時の通信完了
    /// </summary>
    private void recommendEndCallback(RequestParameter _parameter)
    {
        // On an error only an OK dialog appears, and the recommend window stays open with nothing
        // else changed.
        if(QmaRequest.IsErrorResponse(_parameter))
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            return;
        }

        // On success the pending state is rebuilt from the updated cache, the header is synced and
        // an open status table is refreshed. The window then closes silently and the whole view,
        // model included, is rebuilt.
        changeInfo.Reset(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));
        HeaderStatus.SyncUserParameter();

        if(statusRoot.activeSelf)
        {
            statusTable.Init();
            statusTable.SetCharaId(charaId);
        }

        // 画面を閉じる
        onTapRecommendCloseButton(_playSE: false);

        // 画面を再生成する
        StartCoroutine(createView(charaId, mode, tabIndex, false));
    }

    /// <summary>
    /// モード切り替え
    /// </summary>
    private void onTapModeChange()
    {
        // Switches between the two modes. The tab resets to 1 (first card slot) in Equip mode and
        // to 0 (Head) in Avatar mode. Then switchMode runs with animation, and the model is not
        // reloaded.
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        if (mode == Mode.Equip) { mode = Mode.Avatar; }
        else if (mode == Mode.Avatar) { mode = Mode.Equip; }

        if(mode == Mode.Equip) { tabIndex = 1; } else { tabIndex = 0; }

        StartCoroutine(switchMode(charaId, mode, tabIndex, true));
    }

    /// <summary>
    /// 他のキャラへ切り替え
    /// </summary>
    /// <param name="_isLeft"> 左ボタンか </param>
    private void onTapDeckChangeButton(bool _isLeft)
    {
        // Ignored while a model is loading, so two overlapping loads cannot compete for
        // avatarRoot.
        if(loadingModel) { return; }
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        QmaEnums.CharaId beforeId   = QmaEnums.CharaId.Invalid;
        QmaEnums.CharaId nextId     = QmaEnums.CharaId.Invalid;

        // 現在のキャラの位置を特定
        var deckList    = ResponseCacheBase<CharacterCache>.Instance.Deck;
        int index       = -1;
        // Finds the current character's deck position. It stays -1 when the character is not in
        // the deck.
        for(int i = 0; i < deckList.Count; ++i)
        {
            if(deckList[i].CharaId != charaId) { continue; }
            index = i;
            break;
        }

        if(index >= 0)
        {
            // 前後のデッキインストを取得
            int beforeIndex = index - 1;
            int nextIndex = index + 1;
            if(beforeIndex < 0)
            {
                // The previous and next positions wrap around. In a deck of 3 at index 0, left
                // goes to index 2 and right to index 1. With one character, both buttons select it
                // again.
                beforeIndex = deckList.Count + beforeIndex;
            }

            if(nextIndex >= deckList.Count)
            {
                nextIndex -= deckList.Count;
            }

            beforeId = deckList[beforeIndex].CharaId;
            nextId = deckList[nextIndex].CharaId;

            // 選択ボタンに応じてキャラ切り替え
            if(_isLeft) { charaId = beforeId; }
            else { charaId = nextId; }
        }
        else
        {
            // A character outside the deck jumps to the first deck entry, whichever button was
            // pressed.
            charaId = deckList[0].CharaId;
        }

        // An open status panel is switched to the new character before the view is rebuilt with
        // the current mode and tab.
        if(statusRoot.activeSelf)
        {
            statusTable.Init();
            statusTable.SetCharaId(charaId);
        }

        StartCoroutine(createView(charaId, mode, tabIndex, false));
    }

    /// <summary>
    /// タブ切り替え
    /// </summary>
    private void onTapTabButton(int _tabIndex, bool _playSe)
    {
        // Central refresh for a tab change. It runs silently when called from switchMode and with
        // sound when called from the tab buttons or the tutorial.
        if (_playSe) { SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT"); }

        tabIndex = _tabIndex;
        selectEquipFragments(mode, _tabIndex);  // カードルートの選択状態を更新
        switchTab(charaId, mode, tabIndex);
        // Pending edits are discarded and the preview cleared before createTabList. Its refresh
        // branch then calls the tap handlers for the equipped item, which write into this fresh
        // changeInfo.
        changeInfo.Reset(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));
        setEmptyAfterStatus();
        createTabList(mode, tabIndex);
    }

    /// <summary>
    /// 武器サムネイルタップ
    /// </summary>
    private void onTapWeaponThumbnail(Thumbnail.ThumbnailBase _thumbnail, bool _select)
    {
        // タップしたときのみ反応する
        if(_select == false) { return; }

        // Only real selections (_select true) are handled. The tapped serial replaces the weapon
        // in changeInfo and is previewed against the equipped one.
        Thumbnail.WeaponThumbnail thumbnail = _thumbnail as Thumbnail.WeaponThumbnail;
        ulong serial = thumbnail.serialId;

        // 装備ボタンのラベル変更
        setEquipButtonLabel(serial != 0);

        var aftCard = 0ul;
        var befCard = 0ul;
        var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
        befCard = charaInstance.EquipSet.EquipWeaponSerial;
        aftCard = serial;

        // The tapped weapon's owner is recorded so onTapEquipButton can warn when it belongs to
        // another character.
        changeInfo.equipedCharaId                   = thumbnail.equipCharaId;
        changeInfo.EquipSet.EquipWeaponSerial       = serial;

        setWeaponAfterStatus(charaId, befCard, aftCard);
    }

    /// <summary>
    /// 武器サムネイルロングタップ
    /// </summary>
    private void onLongTapWeaponThumbnail(Thumbnail.ThumbnailBase _thumbnail)
    {
        // Long taps on empty entries (no data or WeaponId 0 or less) are ignored.
        Thumbnail.WeaponThumbnail weaponThumb = _thumbnail as Thumbnail.WeaponThumbnail;
        var data = weaponThumb.instanceData;

        // 空きチェック
        if(data == null || data.WeaponId <= 0) { return; }

        // The detail scene opens only after the black wipe has finished. The model is hidden while
        // it is open and put back to its previous visibility afterwards.
        StartCoroutine(startWipe(() =>
        {
            var beforeActive = getDispModel();
            dispModel(false);

            Hashtable sceneArg = new Hashtable();
            sceneArg["weaponSerialId"] = data.SerialId;
            sceneArg["weaponId"] = weaponThumb.weaponId;

            AddSubScene("WeaponDetail", sceneArg, (userData) =>
            {
                ScreenInfo.WipeOut();
                dispModel(beforeActive);
                // Refreshes the thumbnail for the serial captured at the long tap, because the
                // detail scene can change the cached weapon.
                updateThumbnailForWeaponSlectList(_thumbnail.serialId);
            });
        }));
    }

    /// <summary>
    /// カードサムネイルタップ
    /// </summary>
    private void onTapFragmentsThumbnail(Thumbnail.ThumbnailBase _thumbnail, bool _select)
    {
        // タップしたときのみ反応する
        if(_select == false) { return; }

        Thumbnail.FragmentsThumbnail thumbnail = _thumbnail as Thumbnail.FragmentsThumbnail;
        ulong serial = thumbnail.serialId;

        // 装備ボタンのラベル変更
        setEquipButtonLabel(serial != 0);

        // The slot is tabIndex minus 1. It decides which of the four serial fields of
        // changeInfo.FragmentsSet is replaced and which equipped card is compared. For example,
        // tab 2 gives slot 1 and Fragments2Serial.
        var index = getSlot();
        var aftCard = 0ul;
        var befCard = 0ul;
        var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
        changeInfo.equipedCharaId = thumbnail.equipCharaId;
        aftCard = serial;
        // For any slot outside 0 to 3 (for example -1 on the weapon tab), nothing in the set
        // changes and befCard stays 0. The label and equipedCharaId are still updated.
        switch(index)
        {
            case 0:
                befCard = charaInstance.GetFragmentsSet().Fragments1Serial;
                changeInfo.FragmentsSet.Fragments1Serial = serial;
                break;
            case 1:
                befCard = charaInstance.GetFragmentsSet().Fragments2Serial;
                changeInfo.FragmentsSet.Fragments2Serial = serial;
                break;
            case 2:
                befCard = charaInstance.GetFragmentsSet().Fragments3Serial;
                changeInfo.FragmentsSet.Fragments3Serial = serial;
                break;
            case 3:
                befCard = charaInstance.GetFragmentsSet().Fragments4Serial;
                changeInfo.FragmentsSet.Fragments4Serial = serial;
                break;
        }

        setFragmentsAfterStatus(befCard, aftCard);
    }

    /// <summary>
    /// 装備カードタップ
    /// </summary>
    private void onTapEquipFragments(Thumbnail.ThumbnailBase _thumbnail)
    {
        // The thumbnail index, minus the non-thumbnail children of cardRoot, plus 1 gives the tab.
        // For example, index 3 with one extra child gives 3 - 1 + 1 = 3, which is the third slot.
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        // インデックスを取得
        var index = equipFragmentsList.GetThumbnailIndex(_thumbnail) - cardRootOtherObjectCount() + 1;

        // タブ変更
        onTapTabButton(index, _playSe : false);
    }

    /// <summary>
    /// 装備カードサムネイルロングタップ
    /// </summary>
    private void onLongTapFragmentsThumbnail(Thumbnail.ThumbnailBase _thumbnail)
    {
        // Only cards found in the fragments cache open details. Empty slots are ignored.
        var fragmentsInstance = ResponseCacheBase<FragmentsCache>.Instance.Find(_thumbnail.serialId);

        // 空きチェック
        if(fragmentsInstance == null) { return; }

        StartCoroutine(startWipe(() =>
        {
            var beforeActive = getDispModel();
            dispModel(false);

            Hashtable sceneArg = new Hashtable();
            sceneArg["fragmentsData"] = fragmentsInstance;
            sceneArg["enableCompositionButton"] =  true;
            sceneArg["enableLimitBreakButton"] =  true;

            // Both the composition and limit break buttons are enabled for the detail scene. On
            // return, both card lists are refreshed for this serial.
            AddSubScene("FragmentsDetials", sceneArg, (userData) =>
            {
                ScreenInfo.WipeOut();
                dispModel(beforeActive);
                updateThumbnailForFragmentsSet(_thumbnail.serialId);
                updateThumbnailForFragmentsSelectList(_thumbnail.serialId);
            });
        }));
    }

    /// <summary>
    /// きせかえアイテムサムネイルタップ
    /// </summary>
    private void onTapCustomizedItemThumbnail(Thumbnail.ThumbnailBase _thumbnail, bool _select)
    {
        // タップしたときのみ反応する
        if(_select == false) { return; }

        // The position comes from the current tab. Tab 3 maps to Accessory2 and tab 4 to
        // Accessory1.
        Thumbnail.CustomizeItemThumbnail thumbnail = _thumbnail as Thumbnail.CustomizeItemThumbnail;
        var pos = getAvatarPos();
        var serial = thumbnail.avatarId;

        // 装備ボタンのラベル変更
        setEquipButtonLabel(serial != 0);

        // デフォルトきせかえ
        if(serial <= 0 && pos == QmaEnums.AvatarPos.Body)
        {
            var defaultCharaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
            serial = defaultCharaInstance.MasterDetail.default_avatar_id;
        }

        var befCard = 0u;
        var aftCard = 0u;
        var charaInstance = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);
        aftCard = serial;

        // AllHead is not a case here, so a tap can change only one of the five single positions.
        switch(pos)
        {
            case QmaEnums.AvatarPos.Body:
                befCard = charaInstance.EquipSet.BodyId;
                changeInfo.EquipSet.BodyId = serial;
                break;
            case QmaEnums.AvatarPos.Head:
                befCard = charaInstance.EquipSet.HeadId;
                changeInfo.EquipSet.HeadId = serial;
                break;
            case QmaEnums.AvatarPos.Face:
                befCard = charaInstance.EquipSet.FaceId;
                changeInfo.EquipSet.FaceId = serial;
                break;
            case QmaEnums.AvatarPos.Accessory1:
                befCard = charaInstance.EquipSet.AvtAcc1Id;
                changeInfo.EquipSet.AvtAcc1Id = serial;
                break;
            case QmaEnums.AvatarPos.Accessory2:
                befCard = charaInstance.EquipSet.AvtAcc2Id;
                changeInfo.EquipSet.AvtAcc2Id = serial;
                break;
        }

        setCustomizedItemAfterAtatus(befCard, aftCard);
    }

    /// <summary>
    /// 装備ボタンタップ
    /// </summary>
    private void onTapEquipButton()
    {
        // Does nothing when the pending sets match the cache. updateButton also keeps the button
        // disabled in that state.
        if(!changeInfo.isChange(ResponseCacheBase<CharacterCache>.Instance.Find(charaId))) { return; }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // 保有リストのとき
        if(mode == Mode.Equip)
        {
            // 他のキャラが装備しているとき
            if(changeInfo.equipedCharaId != QmaEnums.CharaId.Invalid && changeInfo.equipedCharaId != charaId)
            {
                var dialog = Dialog.CreateWithoutCanvas();

                if(tabIndex == 0)
                {
                    dialog.SetMessage(string.Format(Master.StringAccessor.Get("WEAPON_LIST_EQUIP_DIALOG_CONFIRM_EQUIPPED_OTHER"), Master.CharacterAccessor.Find(changeInfo.equipedCharaId).name));
                }
                else
                {
                    dialog.SetMessage(string.Format(Master.StringAccessor.Get("FRAGMENTS_LIST_EQUIP_DIALOG_CONFIRM_EQUIPPED_OTHER"), Master.CharacterAccessor.Find(changeInfo.equipedCharaId).name));
                }

                dialog.AddButtonSetYesNo(
                    () =>
                    {
                        // The full weapon and four-card set is sent, including slots the user did
                        // not change in this tab.
                        GameRequest.Character.Equip(charaId, changeInfo.EquipSet.EquipWeaponSerial,
                        changeInfo.FragmentsSet.Fragments1Serial, changeInfo.FragmentsSet.Fragments2Serial,
                        changeInfo.FragmentsSet.Fragments3Serial, changeInfo.FragmentsSet.Fragments4Serial,
                        equipEndCallback, null, Close);
                    },
                    () =>
                    {

                    }
                );

                // A view-only thumbnail of the current owner, without its name, is added to the
                // confirmation dialog.
                var changedThumb = Thumbnail.Factory.CreateCharacterThumbnail(dialog.transform);
                changedThumb.SetFromDetail(Master.CharacterAccessor.Find(changeInfo.equipedCharaId));
                changedThumb.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
                changedThumb.buttonState = Thumbnail.CharacterThumbnail.ButtonState.View;
                changedThumb.thumbnailNameVisible = false;
                dialog.AddUserContents(changedThumb.gameObject);
            }
            else
            {
                GameRequest.Character.Equip(charaId, changeInfo.EquipSet.EquipWeaponSerial,
                    changeInfo.FragmentsSet.Fragments1Serial, changeInfo.FragmentsSet.Fragments2Serial,
                    changeInfo.FragmentsSet.Fragments3Serial, changeInfo.FragmentsSet.Fragments4Serial,
                    equipEndCallback, null, Close);
            }

        }
        // きせかえ所持リストのとき
        else
        {
            // Head and 0 are placeholders that GetChangeAvatar overwrites when it finds a change.
            // Otherwise the method returns without a request.
            var equipPos = QmaEnums.AvatarPos.Head;
            uint id = 0;

            var state = changeInfo.GetChangeAvatar(ResponseCacheBase<CharacterCache>.Instance.Find(charaId), ref equipPos, ref id);
            if(!state) { return; }

            var targetCharaId = this.charaId;
            // Only the first changed position is sent, as parallel one-element lists of position
            // and id.
            var list = new List<int>() { (int)equipPos };
            GameRequest.Character.SetAvatar(targetCharaId, list, new List<uint>() { id }, setAvatarCallback, null, Close);
        }
    }

    /// <summary>
    /// カードの装備通信完了コールバック
    /// </summary>
    private void equipEndCallback(RequestParameter _parameter)
    {
        // On an error only an OK dialog appears, and pending changes stay in changeInfo.
        if(QmaRequest.IsErrorResponse(_parameter))
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            return;
        }

        changeInfo.Reset(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));
        HeaderStatus.SyncUserParameter();

        if(statusRoot.activeSelf)
        {
            statusTable.Init();
            statusTable.SetCharaId(charaId);
        }

        // The rebuild reloads the model with the new equipment and keeps the current mode and tab.
        StartCoroutine(createView(charaId, mode, tabIndex, false));

        // At the TotalPower step the tutorial replays with the alternate pattern. Every other step
        // replays without it.
        if (ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.TotalPower)
        {
            PlayTutorial(_enablePattern : true);
        }
        else
        {
            PlayTutorial(_enablePattern : false);
        }
    }

    /// <summary>
    /// アバター設定通信完了コールバック
    /// </summary>
    private void setAvatarCallback(RequestParameter _parameter)
    {
        // Unlike equipEndCallback, this does not sync the header or refresh the status table. It
        // only resets the pending state and rebuilds the view.
        if(QmaRequest.IsErrorResponse(_parameter))
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            return;
        }

        changeInfo.Reset(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));

        StartCoroutine(createView(charaId, mode, tabIndex, false));
    }

    /// <summary>
    /// 装備スロット位置の取得
    /// </summary>
    private int getSlot()
    {
        // Tabs 1 to 4 give slots 0 to 3. Tab 0 gives -1, which matches no slot case in
        // onTapFragmentsThumbnail.
        return tabIndex - 1;
    }

    /// <summary>
    /// アバター位置の取得
    /// </summary>
    private QmaEnums.AvatarPos getAvatarPos()
    {
        // Any tab index outside 0 to 4 falls back to Head.
        var result = QmaEnums.AvatarPos.Head;

        switch(tabIndex)
        {
            case 0:result = QmaEnums.AvatarPos.Head; break;
            case 1:result = QmaEnums.AvatarPos.Face; break;
            case 2:result = QmaEnums.AvatarPos.Body; break;
            case 3:result = QmaEnums.AvatarPos.Accessory2; break;
            case 4:result = QmaEnums.AvatarPos.Accessory1; break;
        }

        return result;
    }

	/// <summary>
	/// チュートリアル再生開始
	/// </summary>
	/// <param name="_enablePattern"> 選択肢の設定 </param>
	private void PlayTutorial(bool _enablePattern)
	{
        // Tutorial scripts start only while the forced tutorial is not finished. The coroutine is
        // started without waiting for it.
        if(!ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
        {
            StartCoroutine(playTutorial(_enablePattern));
        }
	}

	/// <summary>
	/// チュートリアル再生開始
	/// </summary>
	/// <param name="_enablePattern"> 選択肢の設定 </param>
	/// <returns></returns>
	private IEnumerator playTutorial(bool _enablePattern)
	{
		//  情報取得
		var step = ResponseCacheBase<TutorialCache>.Instance.Step;
		// Each handled step loads a script and plays all its cuts, and every cut end reaches
		// tutorialCutEndEvent. _enablePattern chooses between two scripts for a step. Steps not
		// listed do nothing.
		switch (step)
		{
			/// カードをセットしよう
		case QmaEnums.TutorialStep.SetFragments:
			{
				var ts = TutorialScript.GetInstance();
				ts.Initialize();
				ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial6_0.txt");
				ts.SetCutEndEvent(tutorialCutEndEvent);
				yield return ts.CoPlayCutAll();
			}
			break;
			/// キャラの総合力をみよう
		case QmaEnums.TutorialStep.TotalPower:
			{
				if(_enablePattern)
				{
					var ts = TutorialScript.GetInstance();
					ts.Initialize();
					ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial6_1.txt");
					ts.SetCutEndEvent(tutorialCutEndEvent);
					yield return ts.CoPlayCutAll();
				}
				else
				{
					// With no pattern at the TotalPower step, no script is played. The end handler
					// for CutNo_608 runs directly, which requests the next tutorial step.
					tutorialCutEndEvent(null, 0, (int)QmaEnums.TutorialCutNo.CutNo_608);
				}
			}
			break;
			/// ぶきそうびをしてみよう
		case QmaEnums.TutorialStep.SetWeapon:
			{
				if(_enablePattern)
				{
					var ts = TutorialScript.GetInstance();
					ts.Initialize();
					ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial7_2.txt");
					ts.SetCutEndEvent(tutorialCutEndEvent);
					yield return ts.CoPlayCutAll();
				}
				else
				{
					var ts = TutorialScript.GetInstance();
					ts.Initialize();
					ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial7_0.txt");
					ts.SetCutEndEvent(tutorialCutEndEvent);
					yield return ts.CoPlayCutAll();
				}
			}
			break;
			/// ぶきにそうりょくをくわえてみよう
		case QmaEnums.TutorialStep.MypageToWorldmap:
			{
				if(_enablePattern)
				{
					var ts = TutorialScript.GetInstance();
					ts.Initialize();
					ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial7_4.txt");
					ts.SetCutEndEvent(tutorialCutEndEvent);
					yield return ts.CoPlayCutAll();
				}
				else
				{
					var ts = TutorialScript.GetInstance();
					ts.Initialize();
					ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial7_3.txt");
					ts.SetCutEndEvent(tutorialCutEndEvent);
					yield return ts.CoPlayCutAll();
				}
			}
			break;
		default:
			{
			}
			break;
		}
	}

	/// <summary>
	/// チュートリアル毎のカットの終了時の処理
	/// </summary>
	/// <param name="_ts"></param>
	/// <param name="_localCount"> TutorialScriptの指定した番号までのカウント </param>
	/// <param name="_cutNo"> 終了位置CutNo </param>
	private void tutorialCutEndEvent(TutorialScript _ts, int _localCount, int _cutNo)
	{
		// Drives the screen for specific cut numbers by calling the same handlers a user would
		// trigger: tab taps, thumbnail selection, the equip and strength buttons, step requests
		// and closing the scene. Any other cut number does nothing.
		switch (_cutNo)
		{
			/// カードを選択のフラグを戻す
		case (int)QmaEnums.TutorialCutNo.CutNo_601:
			{
				// Switches to the first card slot, then selects only the first thumbnail with a
				// nonzero serial in the card list. The flag stops selection after that first
				// match.
				bool selectFragments = false;
				//Tab切り替え
				onTapTabButton(1, true);
				//チェクボックアニメーション再生
				selectFragments = false;
				fragmentsSelectList.ProcessAllThumbnails((Thumbnail.ThumbnailBase _thumbnail) => 
				{
					if(!selectFragments && _thumbnail.serialId > 0)
					{
						_thumbnail.SetSelected (true, true);
						selectFragments = true;
					}
				});
			}
			break;
			/// ロックのカードを装備しようと誘導
		case (int)QmaEnums.TutorialCutNo.CutNo_603:
			{
			}
			break;
			/// カードを装備する
		case (int)QmaEnums.TutorialCutNo.CutNo_605:
			{
				//ボタンSEを鳴らさないために、スクリプトに接続させないためにトグルを止める
				SingletonBehaviour<TotalPower>.Instance.StopFlg = true;

				//カードを装備ボタンイベント発生
				onTapEquipButton();
			}
			// The preceding cut stops the TotalPower toggle before pressing the equip button.
			// CutNo_607 sets StopFlg back to false.
			break;
			/// ロックのカードを装備しようと誘導
		case (int)QmaEnums.TutorialCutNo.CutNo_607:
			{
				//トグル再開
				SingletonBehaviour<TotalPower>.Instance.StopFlg = false;
			}
			break;
		// Requests the SetWeapon tutorial step. setSetpEndCallback then replays the tutorial
		// without the pattern.
		case (int)QmaEnums.TutorialCutNo.CutNo_608:
			{
				GameRequest.Tutorial.SetStep(QmaEnums.TutorialStep.SetWeapon, setSetpEndCallback, null, null);
			}
			break;
			/// ぶきを選ばせる
		case (int)QmaEnums.TutorialCutNo.CutNo_700:
			{
				// Switches to the weapon tab with sound, building or refreshing the weapon list.
				onTapTabButton(0, true);
			}
			break;
			/// ロックのぶきを装備しようと誘導
		case (int)QmaEnums.TutorialCutNo.CutNo_702:
			{
			}
			break;
			/// チュートリアル（7-1）再生
		case (int)QmaEnums.TutorialCutNo.CutNo_703:
			{
				// Replays the tutorial with the pattern, which for the SetWeapon step loads the
				// alternate script.
				PlayTutorial(true);
			}
			break;
			/// ロック解除の武器を装備させる
		case (int)QmaEnums.TutorialCutNo.CutNo_706:
			{
				// Selects only the first nonzero weapon thumbnail, the same way CutNo_601 does for
				// cards.
				bool selectFragments = false;
				//チェクボックアニメーション再生
				weaponSlectList.ProcessAllThumbnails((Thumbnail.ThumbnailBase _thumbnail) => 
				{
					if(!selectFragments && _thumbnail.serialId > 0)
					{
						_thumbnail.SetSelected (true, true);
						selectFragments = true;
					}
				});
			}
			break;
			/// そうびボタンを押す
		case (int)QmaEnums.TutorialCutNo.CutNo_707:
			{
				// Presses the equip button in code, so it is skipped when nothing is pending.
				onTapEquipButton();
			}
			break;
			/// 強化ボタンを押す
		case (int)QmaEnums.TutorialCutNo.CutNo_708:
			{
				// Toggles the status panel open, or closed if it is already open.
				onTapStrengthButton();
			}
			break;
			/// 強化３ページにとぶ
		case (int)QmaEnums.TutorialCutNo.CutNo_711:
			{
				// Toggles the status panel a second time, then replays the tutorial with the
				// pattern.
				onTapStrengthButton();
				PlayTutorial(true);
			}
			break;
			/// ロック解除カードの装備
		case (int)QmaEnums.TutorialCutNo.CutNo_714:
			{
				// Exits the scene directly through Close with no request result.
				Close(null);
			}
			break;
		default:
			{
			}
			break;
		}
	}

	/// <summary>
	/// カード装備チュートリアル終了通知
	/// </summary>
	/// <param name="_parameter"> 通信結果 </param>
	private void setSetpEndCallback(RequestParameter _parameter)
	{
		// Both paths end in PlayTutorial(false). On an error it runs only after the OK button is
		// pressed.
		if(QmaRequest.IsErrorResponse(_parameter))
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(
				() =>
				{
					PlayTutorial(false);
				}
			);
			return;
		}

		// チュートリアル再生完了
		PlayTutorial(false);
	}

    /// <summary>
    /// ワイプイン開始
    /// </summary>
    private IEnumerator startWipe(UnityAction _action)
    {
        // Wipe
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false);
        // Runs the action only after the black wipe has finished.
        yield return ScreenInfo.WaitWipe();

        // Skips the action when the delegate has no target or its target compares equal to null,
        // as a destroyed Unity object does.
        if (_action != null && _action.Target != null && !_action.Target.Equals(null)) { _action(); }
    }

    /// <summary>
    /// 退場準備
    /// </summary>
    private IEnumerator CoFadeOut()
    {
        // Starts the same black wipe as startWipe and waits for it, with no action afterwards.
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false);
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// ボタンの状態更新
    /// </summary>
    private void updateButton()
    {
        // Runs every frame from Update. Deck buttons follow loadingModel, and the equip button is
        // enabled only while the pending sets differ from the cache.
        deckChangeButtonL.interactable = !loadingModel;
        deckChangeButtonR.interactable = !loadingModel;
        equipButton.interactable = changeInfo.isChange(ResponseCacheBase<CharacterCache>.Instance.Find(charaId));
    }

    private void Update()
    {
        updateButton();
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public override void Exit()
    {
        base.Exit();

        // After the base exit, unused assets are unloaded and Utils.GCMemory runs.
        Resources.UnloadUnusedAssets();
        Utils.GCMemory();
    }

    /// <summary>
    /// Has the RequestParameter signature so it can be passed as the last callback of the equip and
    /// avatar requests. It ignores the parameter and exits the scene.
    /// </summary>
    private void Close(RequestParameter _parameter)
    {
        Exit();
    }
}
