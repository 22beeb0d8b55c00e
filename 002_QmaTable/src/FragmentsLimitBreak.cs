/*
 * Drives a scene where a base fragment is chosen, then one material (another fragment or
 * limit-break items), and a limit-break request is sent to the server. Start sets up the UI and
 * launches FragmentsCompositionMainCorutine, which polls currentState every frame; the thumbnail
 * listeners, the combine button and the result-scene callback move the scene forward only by
 * writing that state. Selection handlers fill the shared material lists and base/material data,
 * then run CulcAfterLevel, SetLevelUpStatus, CulcBonusStatus and CulRankAfter in that order so
 * CulucAfterParam can build the preview. Confirming the dialog moves to Decided, where
 * CoFragmentsMarge calls the API, waits for ApiCallbackFragmentsComposition and opens the result
 * sub-scene, whose end callback returns to material or base choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// マイページ-フラグメント素材選択シーンクラス
/// </summary>
public class FragmentsLimitBreak : MyPageSceneBase {
    /// <summary>
    /// Top-level states read by FragmentsCompositionMainCorutine; WaitBaseChoice and
    /// WaitMaterialChoice each rebuild a list once and fall back to Wait, CreateDialog and Decided
    /// hand control to nested coroutines.
    /// </summary>
    public enum FragmentsCompositionMainState {
        Wait, // 待機
        WaitBaseChoice, // ベース選択待ち
        WaitMaterialChoice, // 素材選択待ち
        CreateDialog, // ダイアログ作成中
        DecidedWait, // ダイアログ作成中から値を受け取る
        Decided, // マージ実行中
        Cancel, // キャンセル

    }

    /// <summary>
    /// Inner states of CoFragmentsMargeWait, changed by the dialog button callbacks rather than by
    /// the main state.
    /// </summary>
    public enum FragmentsCompositionWaiteState {
        Wait, // 待機
        CreateDialog, // ダイアログ作成中
        DecidedWait, // ダイアログ作成中から値を受け取る
        Decided, // マージ実行中
        Cancel, // キャンセル
    }

    /// <summary>
    /// Inner states of CoFragmentsMarge, moving from request to result-scene launch; AnimWait only
    /// idles until the main state leaves Decided.
    /// </summary>
    public enum FragmentsCompositionApiCallState {
        Wait, // 待機
        APICall, // API呼び出し
        APIWait, // API結果待ち
        AnimIn, // アニメパラメータをSceneに渡して遷移
        AnimWait, // アニメ再生待ち
    }

    /// <summary>
    /// Written only through SetCompositionState; the main coroutine and both nested loops decide
    /// what to do each frame by reading it.
    /// </summary>
    private FragmentsCompositionMainState currentState;

    /// <summary>
    /// Write-only, so every state change in the class goes through this one setter.
    /// </summary>
    public FragmentsCompositionMainState SetCompositionState {
        set { this.currentState = value; }
    }

    /// <summary>
    /// [ヘッダー] 素材・ベース選択一覧領域
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    [Header("GameObjects")]
    private RectTransform m_baseListRect;

    /// <summary> 合成UI基底 </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private ItemCombineUI m_combineUI;

    /// <summary>
    /// 素材合成ボタン
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private ExecutionButton m_combineButton;

    /// <summary>
    /// 能力値表示制御
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Transform m_afterStatusRoot;
    /// <summary>
    /// ゲージ制御
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Transform m_gaugeRoot;

    /// <summary>
    /// 上限解放後表示
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private FragmentsLimitBreakAfter m_limitBreakAfter;

    /// <summary>
    /// 対象なし表示
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_noneObj;

    /// <summary>
    /// 能力値
    /// </summary>
    private AfterStatus m_afterStatus;
    /// <summary>
    /// 経験値
    /// </summary>
    private QMAGaugeExp m_gaugeExp;

    /// <summary>
    /// Serial ids of the selected material fragments; at most one entry because the material list
    /// sets a max selection of 1, and it is emptied whenever an item is picked instead.
    /// </summary>
    private List<ulong> m_materialSerialIdList = new List<ulong>();
    /// <summary>
    /// Ids passed to the result scene as "materialFragmentsIds"; holds a fragment id or an item id,
    /// and CulucAfterParam treats a non-empty list as "a material is set".
    /// </summary>
    private List<uint> m_materialList = new List<uint>();
    /// <summary>
    /// Added as a component in Start and reused for both the base list and the material list; Term
    /// destroys it.
    /// </summary>
    private Thumbnail.FragmentsList m_fragmentsList;

    /// <summary>
    /// Base fragment snapshot from the cache; null means no base is chosen, and CoFragmentsMarge
    /// checks it before calling the API.
    /// </summary>
    private QmaFragmentsData m_baseFragmentsData;
    /// <summary>
    /// Base serial id sent to the API and used to re-read the base from the cache after the merge.
    /// </summary>
    private ulong m_fragmentsBaseId;
    /// <summary>
    /// Material serial id sent to the API; 0 when the material is an item.
    /// </summary>
    private ulong m_materialId;
    private QmaFragmentsData m_materialFragmentsData;
    /// <summary>
    /// Item id sent to the API; CoFragmentsMarge zeroes it when the material is a fragment.
    /// </summary>
    private int m_materialItemID;
    /// <summary>
    /// Number of items consumed, taken from LimitBreakFromItemNeedCount when an item is selected.
    /// </summary>
    private int m_materialItemCount;
    /// <summary>
    /// Item ids of the selected item thumbnails; emptied whenever a fragment is picked instead.
    /// </summary>
    private List<ulong> m_materialItemIdList = new List<ulong>();
    private QmaItemInstanceData m_materialItemData;
    
    /// <summary>
    /// Gain from the new level plus the rank increase set by CulRankAfter; rebuilt in
    /// SetLevelUpStatus, so CulRankAfter must run after it.
    /// </summary>
    private FragmentsStatusParam m_levelUpStatus = new FragmentsStatusParam();
    /// <summary>
    /// Stat bonus from the skill effect reached at the new level, rebuilt by CulcBonusStatus.
    /// </summary>
    private FragmentsStatusParam m_bonusStatus = new FragmentsStatusParam();
    /// <summary>
    /// Last result of CulcBaseFragmentsStatus, sent to the result scene as "baseStatus".
    /// </summary>
    private FragmentsStatusParam m_baseStatus = new FragmentsStatusParam();

    private float m_mixExp;
    private uint m_lvBefore;
    private uint m_lvAfter;

    /// <summary>
    /// Set before the request and cleared by ApiCallbackFragmentsComposition; CoFragmentsMarge
    /// polls it each frame.
    /// </summary>
    private bool m_bRequestWait;
    /// <summary>
    /// Result of the last request; read only after m_bRequestWait turns false.
    /// </summary>
    private bool m_bRequestSuccess;
    private bool m_bMargeGreat;

    /// <summary>
    /// Skill id that the base will have after the level change, filled by CulcSkillBonusStatus;
    /// when empty the preview keeps the current skills.
    /// </summary>
    private List<uint> m_nextSkillId = new List<uint>();

    /// <summary>
    /// Dialog built by CreateDialogWindow; its buttons are added later by CoFragmentsMargeWait.
    /// </summary>
    private Dialog m_dialog;

    /// <summary>
    /// Raised by CreateDialogWindow so CoFragmentsMargeWait adds the buttons once; lowered again on
    /// Yes or No.
    /// </summary>
    private bool m_bdialog;
    /// <summary>
    /// True when at least one warning was added to the dialog message, so the Yes button is tied to
    /// the dialog check box.
    /// </summary>
    private bool m_bCheckBox;

    /// <summary>
    /// Coroutine that builds the current thumbnail list; stopped before a new list starts so two
    /// builds never run at once.
    /// </summary>
    private Coroutine m_coroutine;

    /// <summary>
    /// Stat set used for both the "before" and "after" columns of the preview and for the level-up
    /// and bonus increments.
    /// </summary>
    public struct FragmentsStatusParam {
        public uint level; // レベル
        public uint hp; // hp
        public uint atk; // 攻撃
        public uint def; // 防御
        public uint tec; // 技
        public uint mnd; // 知力
        public List<uint> skill; // スキル
        public int rank; // ランク
        public uint maxlevel; // 最大レベル
    };



    /// <summary>
    /// Runs for the whole life of the scene and checks currentState once per frame; list builds
    /// start in the background, while the dialog and merge coroutines are awaited, so the loop
    /// stays blocked until they return.
    /// </summary>
    private IEnumerator FragmentsCompositionMainCorutine() {


        while (true) {

            switch (currentState) {
                case FragmentsCompositionMainState.Wait:
                    break;
                case FragmentsCompositionMainState.WaitBaseChoice:
                    // Stops a list build that may still be running before rebuilding the list.
                    if (m_coroutine != null) {
                        StopCoroutine(m_coroutine);
                    }
                    m_coroutine = StartCoroutine(CreateListFragmentsLimitBreakBase());
                    // Returning to Wait at once makes sure the list is built only once per
                    // request.
                    SetCompositionState = FragmentsCompositionMainState.Wait;
                    break;
                case FragmentsCompositionMainState.WaitMaterialChoice:

                    if (m_coroutine != null) {
                        StopCoroutine(m_coroutine);
                    }

                    m_coroutine = StartCoroutine(CreateListFragmentsCombineMaterial());
                    SetCompositionState = FragmentsCompositionMainState.Wait;

                    break;

                case FragmentsCompositionMainState.CreateDialog:
                    // Blocks until currentState leaves CreateDialog, which only the Yes button in
                    // the dialog does.
                    yield return StartCoroutine(CoFragmentsMargeWait());
                    break;
                case FragmentsCompositionMainState.Decided:
                    yield return StartCoroutine(CoFragmentsMarge());
                    break;
            }

            // One pass per frame, so a state written during a frame is handled on the next pass.
            yield return null;
        }

    }

    /// <summary>
    /// ダイアログ確認から合成開始までの処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoFragmentsMargeWait() {
        // Starts in CreateDialog but adds buttons only after CreateDialogWindow has raised
        // m_bdialog.
        FragmentsCompositionWaiteState state = FragmentsCompositionWaiteState.CreateDialog;
        // A No press leaves currentState in CreateDialog, so this loop keeps idling with m_bdialog
        // false until the player taps the combine button again and CreateDialogWindow raises the
        // flag.
        while (currentState == FragmentsCompositionMainState.CreateDialog) {
            switch (state) {
                case FragmentsCompositionWaiteState.Wait:
                    break;
                case FragmentsCompositionWaiteState.CreateDialog:
                    if (m_bdialog == true) {
                        // The callbacks only set the local state; the reaction happens on the next
                        // frame of this loop.
                        m_dialog.AddButton(Dialog.Button.No, () => {
                            state = FragmentsCompositionWaiteState.Cancel;
                        });

                        // With warnings shown, the Yes button is handed to the dialog check box
                        // together with a confirmation text.
                        if (m_bCheckBox) {
                            List<Button> btnlist = new List<Button>();
                            btnlist.Add(m_dialog.AddButton(Dialog.Button.Yes, () => {
                                state = FragmentsCompositionWaiteState.Decided;
                            }));
                            m_dialog.SetActiveCheckBox(btnlist, Master.StringAccessor.Get("FRAGMENTS_LIMITBREAK_DECIDE"));
                        }
                        else {
                            m_dialog.AddButton(Dialog.Button.Yes, () => {
                                state = FragmentsCompositionWaiteState.Decided;
                            });
                        }

                        // Moves to DecidedWait at once, so the buttons are added only once per
                        // dialog.
                        state = FragmentsCompositionWaiteState.DecidedWait;
                    }
                    break;
                case FragmentsCompositionWaiteState.DecidedWait:
                    break;
                case FragmentsCompositionWaiteState.Decided:
                    // Makes the outer loop end this coroutine and start CoFragmentsMarge on its
                    // next pass.
                    SetCompositionState = FragmentsCompositionMainState.Decided;
                    m_bdialog = false;
                    state = FragmentsCompositionWaiteState.CreateDialog;
                    break;
                case FragmentsCompositionWaiteState.Cancel:
                    m_bdialog = false;
                    state = FragmentsCompositionWaiteState.CreateDialog;
                    break;
            }


            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// フラグメント合成
    /// </summary>
    private IEnumerator CoFragmentsMarge() {

        // Local step counter; it restarts at Wait every time the main loop enters Decided.
        FragmentsCompositionApiCallState state = FragmentsCompositionApiCallState.Wait;
      
        while (currentState == FragmentsCompositionMainState.Decided) {

            switch (state) {

                case FragmentsCompositionApiCallState.Wait:
                    // A fragment material wins over an item: the item id is zeroed so the request
                    // carries only the material serial id.
                    if (m_baseFragmentsData != null && m_materialSerialIdList.Count != 0) {
                        m_materialItemID = 0;
                        m_materialId = m_materialSerialIdList[0];
                        state = FragmentsCompositionApiCallState.APICall;
                    }
                    else if (m_baseFragmentsData != null  && m_materialItemIdList.Count != 0)
                    {
                        m_materialId = 0;
                        state = FragmentsCompositionApiCallState.APICall;
                    }
                    else {
                        // With no base or no material, the request is skipped and the scene goes
                        // back to base selection.
                        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;
                    }
                    break;
                case FragmentsCompositionApiCallState.APICall:
                    m_bRequestWait = true;
                        // The failure callback passed last leaves the scene through Exit; the
                        // success path reports through ApiCallbackFragmentsComposition.
                        GameRequest.Fragments.LimitBreak(m_fragmentsBaseId,m_materialId, m_materialItemID,m_materialItemCount,ApiCallbackFragmentsComposition, null, (_parameter) => { Exit(); });
                        state = FragmentsCompositionApiCallState.APIWait;
                break;
                case FragmentsCompositionApiCallState.APIWait:
                    // Waits until the callback has cleared the flag; then success leads to the
                    // result scene, and failure leads straight to AnimWait.
                    if (!m_bRequestWait) {
                        if (m_bRequestSuccess == true) {
                            state = FragmentsCompositionApiCallState.AnimIn;
                        }
                        else {
                            state = FragmentsCompositionApiCallState.AnimWait;
                        }
                    }
                    break;
                case FragmentsCompositionApiCallState.AnimIn:
                    // Runs once; the loop then idles in AnimWait until OnSceneEndCallback changes
                    // currentState.
                    CallFragmentsCompositionResultScene();
                    state = FragmentsCompositionApiCallState.AnimWait;
                    break;
                case FragmentsCompositionApiCallState.AnimWait:
                    break;

            }
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// 素材フラグメントのレベル確認
    /// </summary>
    /// <returns>true.素材フラグメントのレベルが1より大きい時</returns>
    private bool CheckFragmentsLevel() {
        // True when the material fragment is above level 1; used to add a warning to the
        // confirmation message.
        bool bwait = false;

        if (m_materialFragmentsData.Level > 1) {
            bwait = true;
        }
       

        return bwait;
    }

    /// <summary>
    /// True when the material fragment has already been limit-broken at least once (rank above 0).
    /// </summary>
    private bool CheckLimitBreak() {

        bool bwait = false;


        if (m_materialFragmentsData.Rank > 0) {
            bwait = true;
        }

        return bwait;
    }

    /// <summary>
    /// True for a material rarer than Rare, or when an item id is set.
    /// </summary>
    private bool CheckRarity() {
        bool bwait = false;


        if (m_materialFragmentsData.Detail.rarity > QmaEnums.Rarity.Rare) {
            bwait = true;
        }
        else if (m_materialItemID != 0) {
            bwait = true;
        }


        return bwait;
    }

    /// <summary>
    /// True when base rank plus the rank gain from CulRankAfter reaches 4, for example base rank 3
    /// and an item material (+1) gives 4.
    /// </summary>
    private bool CheckMaxBreak() {
        bool bwait = false;


        // Uses the unclamped sum, so a sum above 4 also raises the warning.
        int rank = m_baseFragmentsData.Rank + m_levelUpStatus.rank;

        if (rank >= 4) {
            bwait = true;
        }


        return bwait;
    }

    /// <summary>
    /// True when the predicted level after the merge equals the base's current level cap.
    /// </summary>
    private bool CheckBaseFragmentsLevel() {
        bool bwait = false;
        if (m_lvAfter == m_baseFragmentsData.LevelMax) {
            bwait = true;
        }
        return bwait;
    }

    /// <summary>
    /// 操作者に対して確認を求めるためのダイアログ、再表示しない場合は
    /// </summary>
    private void CreateDialogWindow() {

        bool bLevelOver = false;
        bool bLimitBreak = false;
        bool bRarity = false;
        bool bMaxBreak = false;
        bool bBaseLevelOver = false;

        // Item materials have no level, rank or rarity of their own, so these checks apply only to
        // fragment materials.
        if (m_materialSerialIdList.Count != 0) {
             bLevelOver = CheckFragmentsLevel();
             bLimitBreak = CheckLimitBreak();
             bRarity = CheckRarity();
            bBaseLevelOver = CheckBaseFragmentsLevel();
        }

        // The rank-cap check reads m_levelUpStatus.rank, so it depends on CulRankAfter having run
        // for the current selection.
        bMaxBreak = CheckMaxBreak();

        m_dialog = DialogManager.Instance.Create();
        m_dialog.SetTitle(Dialog.Title.Confirm);
        string str = string.Empty;

        if (bLevelOver || bLimitBreak || bRarity || bMaxBreak || bBaseLevelOver) {

            if (bLevelOver) {
                str += Master.StringAccessor.Get("SELL_LEVEL_FRAGMENTS");
            }

            if (bLimitBreak) {
                str += Master.StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS");
            }

            if (bRarity) {
                str += Master.StringAccessor.Get("SELL_RARE_FRAGMENTS");
            }

            if (bMaxBreak) {
                str += Master.StringAccessor.Get("FRAGMENTS_LIMITBREAK_ALERT_LIMITORVER");
            }

            if (bBaseLevelOver) {
                str += Master.StringAccessor.Get("FRAGMENTS_MERGE_ALERT_LEVEL_MAX");
            }

            // Remembered so CoFragmentsMargeWait knows to tie the Yes button to the check box.
            m_bCheckBox = true;
        }
        else {
            m_bCheckBox = false;
        }

         // The closing confirmation text is always appended, with or without warnings.
         str += Master.StringAccessor.Get("FRAGMENTS_MERGE_CHECK");


        m_dialog.SetMessage(str);

        m_bdialog = true;
        // Must come after the dialog is built, because the nested coroutine adds buttons to
        // m_dialog on its first frame.
        SetCompositionState = FragmentsCompositionMainState.CreateDialog;
    }



    /// <summary>
    /// Safe to call twice: the first call destroys the list component and nulls the field, later
    /// calls return early.
    /// </summary>
    public void Term() {
        if (m_fragmentsList == null) {
            return; // 解放済
        }

        Destroy(m_fragmentsList);
        m_fragmentsList = null;

    }

    /// <summary>
    /// Display objects for the three limit-break item types, created once by SetItemNum and
    /// refreshed afterwards.
    /// </summary>
    private List<FragmentsLimitBreakItemInfo> m_itemNumObjList = new List<FragmentsLimitBreakItemInfo>();

    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_itemNumObj;

    [SerializeField, ObjNullChecker.NotNull]
    private GameObject m_itemTypeObj;

    /// <summary>
    /// Guards SetItemNum so the three item objects are created only on the first call.
    /// </summary>
    private bool m_bCreateItemNumObj;

    /// <summary>
    /// Shows how many of each limit-break item the player holds, reading counts from the item
    /// cache; an item missing from the cache shows 0.
    /// </summary>
    private void SetItemNum() {
        m_itemNumObj.SetActive(true);
        if (!m_bCreateItemNumObj) { 
            // The three item ids are consecutive, starting at RedItemId: RedItemId, RedItemId + 1
            // and RedItemId + 2.
            for (int i = 0; i < 3; i++) {
                GameObject obj = Instantiate(m_itemTypeObj);
                obj.transform.SetParent(m_itemNumObj.transform, false);
                FragmentsLimitBreakItemInfo info = obj.GetComponent<FragmentsLimitBreakItemInfo>();
                uint itemId = (uint)((int)QmaEnums.FragmentsLimitBreakItemSetting.RedItemId + i);
                QmaItemInstanceData data = ResponseCacheBase<ItemCache>.Instance.Find(itemId);
                uint itemNum = 0;
                if(data != null) {
                    itemNum = data.Num;
                }

                info.SetItemType((QmaEnums.FragmentsLimitBreakItemSetting)itemId, itemNum);
                m_itemNumObjList.Add(info);
            }

            m_bCreateItemNumObj = true;
        }
        else {
            // Later calls reuse the created objects and only update their counts, for example
            // after items were spent in a merge.
            for (int i = 0; i < m_itemNumObjList.Count; i++) {
                uint itemId = (uint)((int)QmaEnums.FragmentsLimitBreakItemSetting.RedItemId + i);
                QmaItemInstanceData data = ResponseCacheBase<ItemCache>.Instance.Find(itemId);
                uint itemNum = 0;
                if (data != null) {
                    itemNum = data.Num;
                }
                m_itemNumObjList[i].SetItemType((QmaEnums.FragmentsLimitBreakItemSetting)itemId, itemNum);
            }

        }
        // The template is only for cloning, so it is hidden after use.
        m_itemTypeObj.SetActive(false);
    }

    /// <summary>
    /// Builds the base-choice list: resets all material state, wipes the screen in, and registers a
    /// select listener that either clears the base (serial 0) or sets it and moves on to material
    /// choice.
    /// </summary>
    private IEnumerator CreateListFragmentsLimitBreakBase() {

        m_fragmentsList.Initialize(m_baseListRect);
        m_fragmentsList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        if (!IsParentSceneFragmentsDetail())
            m_fragmentsList.SetStackScene(this);


        // The "none" display depends on the whole fragment cache here, not on the generated list.
        bool bNoneCard = ResponseCacheBase<FragmentsCache>.Instance.List.Count == 0 ? true : false;

        m_noneObj.SetActive(bNoneCard);

        m_fragmentsBaseId = 0;
        m_materialId = 0;
        m_materialFragmentsData = null;
        m_materialItemID = 0;
        m_materialItemCount = 0;
        m_materialSerialIdList.Clear();
        m_materialList.Clear();
        SetItemNum();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        m_fragmentsList.onSelect.AddListener((_selectThumb, _bSelectState) => {

            if (_bSelectState) {
                Thumbnail.FragmentsThumbnail thumb = _selectThumb as Thumbnail.FragmentsThumbnail;
                // A serial id of 0 stands for an empty selection, so the base slot is cleared
                // instead of being filled.
                if (thumb.serialId == 0) {
                    m_baseFragmentsData = null;
                    m_combineUI.ResetBaseFragmentsSlot();
                }
                else {
                    SetBaseFragmentsInfo(thumb.serialId);
                    // Selecting a real base moves straight to material choice; the main loop
                    // rebuilds the list on its next pass.
                    SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;
                }
            }

            // Runs on both select and deselect, so the base id always follows the last thumbnail
            // touched.
            m_fragmentsBaseId = _selectThumb.serialId;
        });


        m_fragmentsList.SetEnableButtonSe(true);
        // The current base id is passed to the list generator together with the base-list build.
        yield return m_fragmentsList.CoGeneratePossessionsListForLimitBreakBase(m_fragmentsBaseId);

    }

    /// <summary>
    /// Fills the base slot from the cache and resets the preview to "no change": gauge gain 0 and
    /// identical before/after stats.
    /// </summary>
    private void SetBaseFragmentsInfo(ulong _serialId) {
        m_fragmentsBaseId = _serialId;
        m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
        m_combineUI.SetBaseFragmentsData(m_baseFragmentsData);

        m_limitBreakAfter.gameObject.SetActive(true);
        // Shows the base's current level cap in the limit-break display before any material is
        // chosen.
        m_limitBreakAfter.SetBaseMaxLevel((uint)m_baseFragmentsData.LevelMax);

        // 経験値計算
        m_gaugeExp.setLvNow = false;
        m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
        m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
        m_gaugeExp.SetUpLv(0);

        FragmentsStatusParam status = CulcBaseFragmentsStatus();

        // ステータス表示
        SetAfterStatus(status, status);
    }

    /// <summary>
    /// Builds the material list for the chosen base with a single allowed selection and routes
    /// every select or deselect to SetThumbnailEvent.
    /// </summary>
    private IEnumerator CreateListFragmentsCombineMaterial() {

        m_fragmentsList.Initialize(m_baseListRect);
        m_fragmentsList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        m_fragmentsList.SetSelectMaxNum(1);
        if (!IsParentSceneFragmentsDetail())
            m_fragmentsList.SetStackScene(this);

        m_materialId = 0;
        m_materialFragmentsData = null;
        m_materialItemID = 0;
        m_materialItemCount = 0;
        m_materialSerialIdList.Clear();
        m_materialList.Clear();
        SetItemNum();
        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        m_fragmentsList.onSelect.AddListener((_selectThumb, _bSelectState) => {
            SetThumbnailEvent(_bSelectState, _selectThumb);
        });


        m_fragmentsList.SetEnableButtonSe(true);
        // The selected material serial ids are passed to the generator along with the base id.
        yield return m_fragmentsList.CoGeneratePossessionsListForLimitBreakSozai(m_fragmentsBaseId,m_materialSerialIdList);

        // Here the "none" display is decided by how many thumbnails were actually created under
        // the list area.
        int itemCount = m_baseListRect.transform.childCount;

        bool bNoneCard = itemCount == 0 ? true : false;

        m_noneObj.SetActive(bNoneCard);
    }

    /// <summary>
    /// Item and fragment materials never mix: picking one kind clears the other list before the
    /// preview is recalculated.
    /// </summary>
    private void SetThumbnailEvent(bool _bSelectState, Thumbnail.ThumbnailBase _selectThumb) {
        if (_selectThumb.kind == Thumbnail.ThumbnailBase.Kind.Item) {
            // The list is rebuilt from the current selection, so on a deselect it becomes empty.
            m_materialItemIdList = m_fragmentsList.GetSelectedList().ConvertAll(_thumb => (ulong)_thumb.itemId);
            m_materialSerialIdList.Clear();
            SetMaterialFromItem(_bSelectState);
        }
        else {
            m_materialSerialIdList = m_fragmentsList.GetSelectedList().ConvertAll(_thumb => _thumb.serialId);
            m_materialItemIdList.Clear();
            SetMaterialFromFragments(_bSelectState);

        }
    }

    /// <summary>
    /// アイテムを使って上限解放時の消費アイテム数
    /// </summary>
    /// <returns></returns>
    private uint LimitBreakFromItemNeedCount() {
        uint itemCount = 0;
        itemCount = (uint)(QmaEnums.FragmentsLimitBreakItemSetting.LimitBreakNeedNum);

        return itemCount;
    }


    /// <summary>
    /// Item material path: records the first selected item and the count to spend, recalculates the
    /// preview, and enables the combine button only while an item is selected.
    /// </summary>
    private void SetMaterialFromItem(bool _bSelectState) {
        if (m_materialItemIdList.Count != 0) {
            m_materialItemID = (int)m_materialItemIdList[0];
            m_materialItemCount = (int)LimitBreakFromItemNeedCount();
            m_materialItemData = ResponseCacheBase<ItemCache>.Instance.Find((uint)m_materialItemID);
            // Appends rather than replaces; the list is cleared by ResetMaterial, which a deselect
            // runs through ResetMaterialThumbnail.
            m_materialList.Add((uint)m_materialItemID);
        }
        else {
            m_materialFragmentsData = null;
        }


        // Order matters: the level must be known before level-up stats and bonuses, and the rank
        // before CulucAfterParam reads it.
        CulcAfterLevel();
        SetLevelUpStatus();
        CulcBonusStatus();
        CulRankAfter();

        FragmentsStatusParam baseStatus = CulcBaseFragmentsStatus();
        FragmentsStatusParam after = CulucAfterParam();

        //ステータス表示
        SetAfterStatus(baseStatus, after);

        if (_bSelectState) {
            m_combineUI.SetMaterialMaxCount(LimitBreakFromItemNeedCount());
        }
        else {
            // A deselect clears every material selection and adds the select listener back.
            ResetMaterialThumbnail();
        }
        m_combineUI.SetLimitBreakMaterialItemData(m_materialItemIdList, LimitBreakFromItemNeedCount());
        m_combineButton.Button.interactable = m_materialItemIdList.Count == 0 ? false : true;
    }

    /// <summary>
    /// Fragment material path: looks up the first selected fragment, recalculates the preview only
    /// when a base exists, and enables the button only while a fragment is selected.
    /// </summary>
    private void SetMaterialFromFragments(bool _bSelectState) {
        if (m_materialSerialIdList.Count != 0) {
            m_materialFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_materialSerialIdList[0]);
            m_materialList.Add(m_materialFragmentsData.FragmentsId);
        }
        else {
            m_materialFragmentsData = null;
        }

        if (m_baseFragmentsData != null) {
            CulcAfterLevel();
            SetLevelUpStatus();
            CulcBonusStatus();
            CulRankAfter();
        }
       

        FragmentsStatusParam baseStatus = CulcBaseFragmentsStatus();
        FragmentsStatusParam after = CulucAfterParam();

        //ステータス表示
        SetAfterStatus(baseStatus, after);

        if (_bSelectState) {
            // A fragment material slot takes exactly one fragment.
            m_combineUI.SetMaterialMaxCount(1);
        }
        else {
            ResetMaterialThumbnail();
        }
        m_combineUI.SetMaterialFragmentsData(m_materialSerialIdList);


        m_combineButton.Button.interactable = m_materialSerialIdList.Count == 0 ? false : true;
    }


    /// <summary>
    /// フラグメント変化前のレベルを設定
    /// </summary>
    /// <param name="beforeLv">変化前のレベル</param>
    /// <param name="level">目標レベル</param>
    public void SetLevelBefore(uint beforeLv, uint level) {
        m_lvBefore = UtilsMath.Clamp(beforeLv, 1, level);
    }

    /// <summary>
    /// フラグメント変化後のレベルを設定
    /// </summary>
    /// <param name="afterLv">変化後のレベル</param>
    /// <param name="level">目標レベル</param>
    public void SetLevelAfter(uint afterLv, uint level) {
        m_lvAfter = UtilsMath.Clamp(afterLv, 1, level);
    }


    /// <summary>
    /// 合成後のレベルを計算
    /// </summary>
    private void CulcAfterLevel() {
        uint baseExp = 0;

        if (m_baseFragmentsData != null) {
            // A base with serial id 0 counts as having no experience.
            if (m_baseFragmentsData.SerialId != 0) {
                baseExp = m_baseFragmentsData.Exp;
            }
            uint materailExp = 0;
            uint afterExp = 0;
            // Item materials leave m_materialFragmentsData null, so they add no experience and the
            // level does not change.
            if (m_materialFragmentsData != null) {
                materailExp = m_materialFragmentsData.Exp;
            } 
            // For example base Exp 500 plus material Exp 300 gives 800, which CalcLv turns into
            // the new level before clamping to LevelMax.
            afterExp = baseExp + materailExp;

            // レベル計算
            SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
            SetLevelAfter(m_baseFragmentsData.CalcLv(afterExp), (uint)m_baseFragmentsData.LevelMax);



            // For example a level of 10 before and 14 after gives an upLevel of 4.
            uint upLevel = m_lvAfter - m_lvBefore;
            upLevel = (uint)Mathf.Clamp((float)upLevel, 0f, (float)m_baseFragmentsData.LevelMax);

            // 経験値計算
            if (materailExp != 0) {
                // The gauge's setLvNow flag is raised only when experience is actually added.
                m_gaugeExp.setLvNow = true;
            }
            else {
                m_gaugeExp.setLvNow = false;
            }
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetUpLv(upLevel);
            m_gaugeExp.PlaySetAddExp(materailExp);
        }
    }


    /// <summary>
    /// 能力値加算のセット
    /// </summary>
    /// <param name="_base">ベース</param>
    /// <param name="_after">加算値</param>
    private void SetAfterStatus(FragmentsStatusParam _base, FragmentsStatusParam _after) {
        // Both sides use the same conversion so AfterStatus can compare them field by field; the
        // rank is set afterwards because it is not a constructor argument.
        AfterStatus.cFragmentsParam param1 = new AfterStatus.cFragmentsParam(_base.level, _base.hp, _base.atk, _base.def, _base.tec, _base.mnd, _base.skill, _base.maxlevel, -1);
        AfterStatus.cFragmentsParam param2 = new AfterStatus.cFragmentsParam(_after.level, _after.hp, _after.atk, _after.def, _after.tec, _after.mnd, _after.skill, _after.maxlevel, -1);

        param1.rank = _base.rank;
        param2.rank = _after.rank;

        m_gaugeRoot.gameObject.SetActive(true);
        m_afterStatus.gameObject.SetActive(true);
        m_afterStatus.SetNode(param1, param2, false);
    }

    /// <summary>
    /// Builds the base's current stats; when its first skill has no condition, the full stats from
    /// ResponseCacheUtil are shown, otherwise the raw stored stats.
    /// </summary>
    private FragmentsStatusParam CulcBaseFragmentsStatus() {
        FragmentsStatusParam status = new FragmentsStatusParam();
        QmaTableTypes.SkillDetail skillDetail = new QmaTableTypes.SkillDetail();

        if (m_baseFragmentsData.GetAllSkillList().Count != 0) {
             skillDetail = Master.SkillAccessor.Find(m_baseFragmentsData.SkillDetails[0]);
        }

        if (m_baseFragmentsData != null) {
            status.level = (uint)m_baseFragmentsData.Level;
            status.skill = m_baseFragmentsData.GetAllSkillList();
            status.rank = m_baseFragmentsData.Rank;
            status.maxlevel = (uint)m_baseFragmentsData.LevelMax;

            if (skillDetail.condition_type == QmaEnums.SkillConditionType.None) {
                status.hp = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Hp);
                status.atk = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Atk);
                status.def = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Def);
                status.tec = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Tec);
                status.mnd = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Mnd);
            }
            else {
                status.hp = m_baseFragmentsData.Hp;
                status.atk = m_baseFragmentsData.Atk;
                status.def = m_baseFragmentsData.Def;
                status.tec = m_baseFragmentsData.Tec;
                status.mnd = m_baseFragmentsData.Mnd;
            }

        }

        // Stored so the result scene receives the stats as they were before the merge.
        m_baseStatus = status;
        return status;
    }

    /// <summary>
    /// Predicts the atk and def of the base at m_lvAfter by linear interpolation from min to max
    /// over the rank-4 level cap of its rarity, then keeps only the difference from the current
    /// values.
    /// </summary>
    private void SetLevelUpStatus() {
        QmaTableTypes.FragmentsDetail fragmentsDetail = m_baseFragmentsData.Detail;
        uint lvMax = Master.FragmentsLimitBreakAccessor.Find((uint)fragmentsDetail.rarity, 4).max_level; //ランク４の時のレベルMAX

        FragmentsLevelupStatusInfoFloat baseFandLStatus = m_baseFragmentsData.LvUpStatusInfo;
        
        uint buffCount = Master.FragmentsLimitBreakAccessor.Find((uint)fragmentsDetail.rarity, 4).max_level;

        // Per-level step; for example min_atk 100, max_atk 200 and a rank-4 cap of 51 give (200 -
        // 100) / 50 = 2 per level.
        float bAtk = (float)(fragmentsDetail.max_atk - fragmentsDetail.min_atk) / (float)(buffCount - 1);
        float bDef = (float)(fragmentsDetail.max_def - fragmentsDetail.min_def) / (float)(buffCount - 1);

        m_levelUpStatus = new FragmentsStatusParam();

        // Without a level gain, the increments stay zero and the preview keeps the current atk and
        // def.
        if (m_lvAfter > m_lvBefore) {

            // Continuing the example with m_lvAfter 11 and current Atk 110: 100 + floor(2 × 10) -
            // 110 = 10.
            m_levelUpStatus.atk = fragmentsDetail.min_atk + UtilsMath.FloorToUintParam(bAtk * (m_lvAfter - 1)) - m_baseFragmentsData.Atk;
            m_levelUpStatus.def = fragmentsDetail.min_def + UtilsMath.FloorToUintParam(bDef * (m_lvAfter - 1)) - m_baseFragmentsData.Def;

        }
    }

    /// <summary>
    /// 合成後の能力値計算
    /// </summary>
    /// <returns>計算した値</returns>
    private FragmentsStatusParam CulucAfterParam() {
        // Adds level-up and bonus increments to the base stats and clamps the rank to 0–4; without
        // a material it returns the base stats unchanged.
        FragmentsStatusParam after = new FragmentsStatusParam();

        if (m_materialList.Count != 0) {
            after.level = m_lvAfter;

            after.hp = m_baseFragmentsData.Hp + m_levelUpStatus.hp + m_bonusStatus.hp;
            after.atk = m_baseFragmentsData.Atk + m_levelUpStatus.atk + m_bonusStatus.atk;
            after.def = m_baseFragmentsData.Def + m_levelUpStatus.def + m_bonusStatus.def;
            after.tec = m_baseFragmentsData.Tec + m_levelUpStatus.tec + m_bonusStatus.tec;
            after.mnd = m_baseFragmentsData.Mnd + m_levelUpStatus.mnd + m_bonusStatus.mnd;
            // For example base rank 2 plus a gain of 3 gives 5, which is clamped to 4.
            int rank = (int)Mathf.Clamp(m_baseFragmentsData.Rank + m_levelUpStatus.rank, 0, 4);
            after.rank = rank;
            after.maxlevel = (uint)m_baseFragmentsData.LevelMax;

            if (m_nextSkillId.Count != 0) {
                after.skill = m_nextSkillId;
            }
            else {
                after.skill = m_baseFragmentsData.GetAllSkillList();
            }

            // Looks up the level cap for the rarity and the new rank, so the display shows the old
            // and new caps side by side.
            uint MaxLv = Master.FragmentsLimitBreakAccessor.Find((uint)m_baseFragmentsData.Detail.rarity, (uint)after.rank).max_level;

            m_limitBreakAfter.SetUpLimitBreakLevel((uint)m_baseFragmentsData.LevelMax, MaxLv);
        }
        else {
            after = CulcBaseFragmentsStatus();
        }

        return after;
    }

    /// <summary>
    /// Resets the bonus and fills it from the level-bonus table that matches the base's detail
    /// data.
    /// </summary>
    private void CulcBonusStatus() {
        m_bonusStatus = new FragmentsStatusParam();

        uint bonusId = m_baseFragmentsData.Detail.lv_bonus_id;
        List<QmaTableTypes.FragmentsBonusDetail> list = Master.FragmentsBonusAccessor.GetLevelBonusList(bonusId);
        CulcSkillBonusStatus(list);
    }

    /// <summary>
    /// Finds the skill level the base reaches at m_lvAfter from SkillLevelUp entries and adds that
    /// skill's unconditional stat effect to m_bonusStatus; reads _list[0], so the table must hold
    /// at least one entry when the base has a skill.
    /// </summary>
    private void CulcSkillBonusStatus(List<QmaTableTypes.FragmentsBonusDetail> _list) {
        List<uint> skillList = new List<uint>();
        skillList = m_baseFragmentsData.GetAllSkillList();

        if (skillList.Count != 0) {

            QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find(skillList[0]);

            uint newSkillId = skillDetail.skill_id;
            uint bonusLevel = 0;

            m_nextSkillId.Clear();

            // Below the first bonus level, m_nextSkillId stays empty and the current skill is used
            // for the bonus.
            if (_list[0].level <= m_lvAfter) {
                    if (_list[0].level <= m_lvAfter) {
                        // Skill ids are assumed to be consecutive per level, so subtracting the
                        // level gives the id for level 0 of the same skill.
                        newSkillId = skillDetail.skill_id - skillDetail.level;
                    
                        // With SkillLevelUp entries at levels 10, 20 and 30 with bonuses 1, 2 and
                        // 3, and m_lvAfter 25, the loop takes 1, then 2, then stops at 30 and uses
                        // entry i - 1, giving bonus 2.
                        for (int i = 0; i < _list.Count; i++) {
                            if (_list[i].category == QmaEnums.LevelBonusType.SkillLevelUp) {

                                // 現在のレベル
                                if (m_lvAfter == _list[i].level) {
                                    bonusLevel = _list[i].bonus;
                                    break;
                                }
                                else if (m_lvAfter < _list[i].level) {
                                    // Entry i is the first level above the target, so the previous
                                    // entry holds the bonus that applies; the clamp keeps the
                                    // index at 0 or above.
                                    int bonusNum = (int)Mathf.Clamp(i -1, 0, 15);
                                    bonusLevel = _list[bonusNum].bonus;
                                    break;
                                }
                                else {
                                    bonusLevel = _list[i].bonus;
                                }

                            }
                        }

                        // The skill level is kept within 1–15, and the new id is the skill's
                        // level-0 id plus that level.
                        bonusLevel = (uint)Mathf.Clamp(bonusLevel, 1, 15);

                        newSkillId = newSkillId + bonusLevel;
                        m_nextSkillId.Add(newSkillId);
                    }
            }

            QmaTableTypes.SkillDetail newSkilldetail = Master.SkillAccessor.Find(newSkillId);

            // Only skills without a condition change the preview stats; conditional skills add
            // nothing here.
            if (newSkilldetail.condition_type == QmaEnums.SkillConditionType.None) {

                switch (newSkilldetail.effect_type1) {
                    case QmaEnums.SkillEffectType.Atk:
                        m_bonusStatus.atk += (uint)newSkilldetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Def:
                        m_bonusStatus.def += (uint)newSkilldetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Tec:
                        m_bonusStatus.tec += (uint)newSkilldetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Mnd:
                        m_bonusStatus.mnd += (uint)newSkilldetail.effect1;
                        break;
                    case QmaEnums.SkillEffectType.Hp:
                        m_bonusStatus.hp += (uint)newSkilldetail.effect1;
                        break;

                    default:
                        break;
                }

            }
        }
    }

    /// <summary>
    /// Rank gain of the selected material: an item always adds 1, a fragment adds 1 plus its own
    /// rank, for example a rank-2 material adds 3.
    /// </summary>
    private void CulRankAfter() {
        if (m_materialItemIdList.Count != 0) {
            m_levelUpStatus.rank = 1;
        }
        else if (m_materialSerialIdList.Count != 0) {
            QmaFragmentsData data = ResponseCacheBase<FragmentsCache>.Instance.Find(m_materialSerialIdList[0]);
            m_levelUpStatus.rank = 1 + data.Rank;
        }
    }

    /// <summary>
    /// Hides the gauge, the stat preview and the limit-break display, resets the price, and lets
    /// the main loop rebuild the base list.
    /// </summary>
    private void SetMainStateBaseChoice() {
        m_gaugeExp.setLvNow = false;
        m_gaugeExp.Clear();
        m_combineButton.Price = 0;
        m_gaugeRoot.gameObject.SetActive(false);
        m_afterStatus.gameObject.SetActive(false);
        m_limitBreakAfter.gameObject.SetActive(false);
        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;
    }

    /// <summary>
    /// Keeps the chosen base, clears the material slot and the button, and resets the preview to
    /// the base's current values before the material list is rebuilt.
    /// </summary>
    private void SetMainStateMaterialChoice() {
        m_combineUI.SetMaterialFragmentsData(m_materialSerialIdList);

        m_combineButton.Button.interactable = false;
        m_combineButton.Price = 0;

        SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;

        if (m_baseFragmentsData != null) {
            FragmentsStatusParam status = CulcBaseFragmentsStatus();

            // ステータス表示
            SetAfterStatus(status, status);

            m_limitBreakAfter.ResetDisp();
            m_gaugeExp.Clear();
            m_gaugeExp.setLvNow = false;
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
            m_gaugeExp.SetUpLv(0);
        }



    }

    /// <summary>
    /// Clears every material selection and the list's select handlers, then resets the preview to
    /// the base alone; ResetMaterialThumbnail adds the handler back afterwards.
    /// </summary>
    private void ResetMaterial() {
        m_materialSerialIdList.Clear();
        m_materialItemIdList.Clear();
        m_materialList.Clear();
        m_materialFragmentsData = null;

        m_combineButton.Button.interactable = false;


        if (m_fragmentsList != null) {
            // ClearEvents removes the select listener, which is why ResetMaterialThumbnail
            // registers it again after this call.
            m_fragmentsList.ClearEvents();
            m_fragmentsList.ClearSelect();
        }

        if (m_baseFragmentsData != null) {
            FragmentsStatusParam status = CulcBaseFragmentsStatus();

            // ステータス表示
            SetAfterStatus(status, status);

            m_limitBreakAfter.ResetDisp();
            m_gaugeExp.setLvNow = false;
            m_gaugeExp.Clear();
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
            m_gaugeExp.SetUpLv(0);
            m_limitBreakAfter.SetBaseMaxLevel((uint)m_baseFragmentsData.LevelMax);
        }
    }


    /// <summary>
    /// 素材合成ボタン
    /// </summary>
    /// <param name="result"></param>
   void OnTapCompositionButton(ExecutionButton.Result result) {

        // A failed button result does nothing; otherwise the confirmation dialog is built and the
        // state moves to CreateDialog.
        if (result.IsFailed) {
            return;
        }
        CreateDialogWindow();

    }
    /// <summary>
    /// フラグメント上限解放のコールバック
    /// </summary>
    /// <param name="_parameter">リクエストパラメーター</param>
    private void ApiCallbackFragmentsComposition(RequestParameter _parameter) {


        // Both flags are set before any branch, so CoFragmentsMarge always sees a finished request
        // with a definite result.
        m_bRequestWait = false;
        m_bRequestSuccess = false;

        if (QmaRequest.IsErrorResponse(_parameter) == true) {

            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMsg = QmaRequest.GetErrorMessage(_parameter);

            // The error dialog gets only an OK button; CoFragmentsMarge then moves to AnimWait
            // without opening the result scene.
            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
        }
        else {
            m_bRequestSuccess = true;
        }

        return;
    }

    /// <summary>
    /// 合成結果画面へ遷移
    /// </summary>
    void CallFragmentsCompositionResultScene() {
        // Runs only while the merge is still in the Decided state.
        if (currentState == FragmentsCompositionMainState.Decided) {
            Hashtable tableParam = new Hashtable();

            tableParam["baseSerialId"] = m_fragmentsBaseId;
            tableParam["materialFragmentsIds"] = m_materialList;
            tableParam["itemCount"] = m_materialItemCount;
            tableParam["lvUpStatusInfo"] = string.Empty;
            tableParam["limitBreakLvUpStatusInfo"] = string.Empty;
            // m_baseFragmentsData still holds the snapshot from before the merge, while the
            // "after" entry is read from the cache at this point.
            tableParam["baseFragmentsData"] = m_baseFragmentsData;
            tableParam["baseFragmentsDataAfter"] = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
            tableParam["baseStatus"] = m_baseStatus;
            // Same rank clamp as CulucAfterParam, so the result scene shows the rank that was
            // previewed.
            int rank = (int)Mathf.Clamp(m_baseFragmentsData.Rank + m_levelUpStatus.rank, 0, 4);
            tableParam["upRank"] = rank;
          
            
            // Header purchase buttons are turned off during the result scene and turned on again
            // in OnSceneEndCallback.
            HeaderStatus.EnableGemBuyButton(false);
            HeaderStatus.EnableStaminBuyButton(false);
            AddSubScene("FragmentsLimitBreakResult", tableParam, OnSceneEndCallback);
            StartCoroutine(CoFadeOut());
        }
    }

    /// <summary>
    /// Runs when the result scene closes: re-reads the base, clears the fragment material selection
    /// and returns to material choice, or to base choice when the base has reached rank 4.
    /// </summary>
    private void OnSceneEndCallback(SceneFlowBase.UserData _userData) {

        //所持画面呼び直す
        
        m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
       
        m_materialSerialIdList.Clear();
        m_materialList.Clear();
        m_materialFragmentsData = null;

        HeaderStatus.SyncUserParameter();
        HeaderStatus.EnableGemBuyButton(true);
        HeaderStatus.EnableStaminBuyButton(true);

        uint b = 4;

        // A base at rank 4 cannot be limit-broken further, so it is dropped and the player chooses
        // a new base.
        if (m_baseFragmentsData.Rank != b) {
            m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
            m_combineUI.SetBaseFragmentsData(m_baseFragmentsData);
            m_limitBreakAfter.SetBaseMaxLevel((uint)m_baseFragmentsData.LevelMax);
            m_fragmentsList.ClearEvents();
            m_fragmentsList.ClearSelect();
            // Changing currentState here also ends the CoFragmentsMarge loop that was idling in
            // AnimWait.
            SetMainStateMaterialChoice();
        }
        else {
            m_baseFragmentsData = null;
            m_combineUI.ResetBaseFragmentsSlot();
            SetMainStateBaseChoice();
        }
    }

    private void OnExitButtonPush() {
        // When the scene was opened from "FragmentsDetials", back leads to MyPage on the Lab page
        // instead of returning to the parent.
        if (IsParentSceneFragmentsDetail()) {
            Hashtable ret = new Hashtable();
            ret.Add("defaultPage", MyPage.Page.Lab);
            TransitScene("MyPage", ret);
        }
        else
            Exit();
    }

    /// <summary>
    /// Also checked by both list builders, which skip SetStackScene when the parent is that scene.
    /// </summary>
    private bool IsParentSceneFragmentsDetail() {
        if (parentScene != null && parentScene.GetSceneName() == "FragmentsDetials")
            return true;
        else
            return false;
    }

    /// <summary>
    /// Clears the materials and registers the material select listener again, since ResetMaterial
    /// cleared all list events.
    /// </summary>
    public void ResetMaterialThumbnail() {
        ResetMaterial();
        if(m_fragmentsList != null){
            m_fragmentsList.onSelect.AddListener((_selectThumb, _bSelectState) => {
                SetThumbnailEvent(_bSelectState, _selectThumb);
            });
        }
    }

    /// <summary>
    /// Black wipe that covers the screen; used when the result scene opens and as the pre-exit
    /// process set in Awake.
    /// </summary>
    private IEnumerator CoFadeOut() {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// Creates the exp gauge and stat preview from prefabs under their roots; this must happen
    /// before Start, because SetBaseFragmentsInfo and the preview methods use m_gaugeExp and
    /// m_afterStatus.
    /// </summary>
    private void Awake() {
        m_materialSerialIdList = new List<ulong>();
        m_materialList = new List<uint>();
        m_materialItemIdList = new List<ulong>();
        m_materialFragmentsData = null;

        GameObject expAsset = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge.prefab");
        GameObject expValue = Instantiate(expAsset);
        expValue.transform.SetParent(m_gaugeRoot, false);
        m_gaugeExp = expValue.GetComponent<QMAGaugeExp>();
        // The gauge starts in preview mode showing level and remaining exp, with the level-up
        // displays turned off.
        m_gaugeExp.setLvNow = false;
        GameObject asset = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/afterStatus.prefab");
        GameObject unit = Instantiate(asset);
        unit.transform.SetParent(m_afterStatusRoot, false);
        m_afterStatus = unit.GetComponent<AfterStatus>();
        m_limitBreakAfter.gameObject.SetActive(false);

        m_noneObj.SetActive(false);

        m_gaugeExp.Clear();
        m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);
        m_gaugeExp.SetPreviewMode(true);
        m_gaugeExp.SetDispLevel(true);
        m_gaugeExp.SetDispLestExp(true);
        m_gaugeExp.SetDispPlayLvUp(false);
        m_gaugeExp.SetDispPlayLvUpParam(false);
        base.Awake();
        // The scene base class is given the fade-out to run before the scene exits, and back is
        // routed to OnExitButtonPush.
        CoPreExitUserProcess = CoFadeOut();
        SetBackButtonEvent(OnExitButtonPush);
    }

    protected override IEnumerator Start() {
        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        // Connects the combine UI to this scene in limit-break mode and hands it two callbacks,
        // one returning to base choice and one resetting the material selection.
        m_combineUI.SetFragmentsCompositionData(20, QmaEnums.CompositinMode.FragmentsLimitBreak,
            new UnityEngine.Events.UnityAction(SetMainStateBaseChoice), 
            new UnityEngine.Events.UnityAction(ResetMaterialThumbnail)
            );

        // The thumbnail list lives on this GameObject and is shared by the base and material
        // lists.
        Thumbnail.FragmentsList thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        m_fragmentsList = thumbList;
        CreateListFragmentsLimitBreakBase();

        SetCompositionState = FragmentsCompositionMainState.Wait;

        m_combineButton.Initialize(OnTapCompositionButton);
        m_combineButton.Button.interactable = false;

        HeaderStatus.SyncUserParameter();

        // Ensures the first pass of the main loop builds the base list.
        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;

        Hashtable sceneArg = userData.sceneArg as Hashtable;

        // When the caller passes a fragment, it becomes the base at once and the scene skips to
        // material choice; this overrides the WaitBaseChoice just set.
        if (sceneArg != null && sceneArg.ContainsKey("fragmentsData"))
        {
            m_baseFragmentsData = (QmaFragmentsData)sceneArg["fragmentsData"];
            SetBaseFragmentsInfo(m_baseFragmentsData.SerialId);
            SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;

        }

        // Started last, so its first pass sees the final state and base set by the code above.
        StartCoroutine(FragmentsCompositionMainCorutine());

        yield return base.Start();
    }

    void Update() {
        base.Update();
    }
}
