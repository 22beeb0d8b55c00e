/*
 * Runs the fragment composition screen: the player picks a base fragment, then picks fragments and
 * experience items as materials, and sees a preview of experience, level, stats and skill before
 * confirming. Start builds the thumbnail list and launches FragmentsCompositionMainCorutine, which
 * polls currentState each frame and hands control to list-building, confirmation-dialog and API
 * sub-coroutines. UI callbacks only change currentState or the shared material lists, and the
 * coroutines react on the next frame. Each material change is recomputed in a fixed order: exp and
 * levels, then the merged material list, then level-up stats and skill bonus, then the
 * after-status display, because each step reads fields the previous one wrote. After the Composite
 * request succeeds, a result sub-scene plays, and its end callback returns the screen to material
 * or base choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// フラグメンツ合成
/// </summary>
public class FragmentsComposition : MyPageSceneBase
{
    /// <summary>
    /// Holds the values for one side of the before/after comparison. SetAfterStatus copies every
    /// field except rank into AfterStatus.cFragmentsParam.
    /// </summary>
    public struct FragmentsStatusParam
    {
        public uint level;
        public uint hp;
        public uint atk;
        public uint def;
        public uint tec;
        public uint mnd;
        /// <summary>
        /// Holds skill ids. It is a reference type inside a struct, so copying the struct shares
        /// the list. A param whose skill is m_nextSkillId sees that list change when
        /// CulcSkillBonusStatus clears and refills it.
        /// </summary>
        public List<uint> skill;
        public int rank;
        public uint maxlevel;
    };

    /// <summary>
    /// Counts of experience items in use per tier. SetUseItemNum writes them, picking the field by
    /// the item id's offset from 300001.
    /// </summary>
    public struct CompositionItemNum
    {
        public uint normal;
        public uint rare;
        public uint superRare;
        public uint superSuperRare;
        public uint ultimateRare;
    }

    /// <summary>
    /// The main coroutine acts only on Wait, WaitBaseChoice, WaitMaterialChoice, CreateDialog and
    /// Decided. In DecidedWait and Cancel it just yields each frame.
    /// </summary>
    public enum FragmentsCompositionMainState
    {
        Wait = 0,
        WaitBaseChoice,
        WaitMaterialChoice,
        CreateDialog,
        DecidedWait,
        Decided,
        Cancel
    }

    /// <summary>
    /// Sub-state of CoFragmentsMargeWait, local to one run of that loop.
    /// </summary>
    public enum FragmentsCompositionWaiteState
    {

        Wait = 0,
        CreateDialog,
        DecidedWait,
        Decided,
        Cancel
    }

    /// <summary>
    /// Sub-state of CoFragmentsMarge. AnimWait does nothing, so the loop idles there until
    /// something outside changes currentState.
    /// </summary>
    public enum FragmentsCompositionApiCallState
    {
        Wait = 0,
        APICall,
        APIWait,
        AnimIn,
        AnimWait
    }

    /// <summary>
    /// Serial ids of the fragments selected in the list, re-read from GetSelectedList on every
    /// selection event. They are sent to the Composite request as material fragments.
    /// </summary>
    private List<ulong> m_listFromFragmentsList = new List<ulong>();
    /// <summary>
    /// Item ids in use as materials, read back from m_itemList. They are sent to the Composite
    /// request next to the fragment list.
    /// </summary>
    private List<uint> m_listFromItemList = new List<uint>();

    /// <summary>
    /// Built by CulcMaterialNum from the fragment ids first and then the item ids widened to ulong.
    /// Its Count drives the material cap, the combine button's interactable state, the
    /// last-selected fallback and whether CoFragmentsMarge calls the API at all.
    /// </summary>
    private List<ulong> m_listFragmentsAndItemLists = new List<ulong>();

    /// <summary>
    /// Entries for the item being tapped. SetItemNum and SetExpItemNum append one id per unit
    /// added, and the count is then written back to the item list.
    /// </summary>
    private List<ulong> m_listItemIdList = new List<ulong>();

    /// <summary>
    /// Material cap. It is handed to m_combineUI in Start and compared against the merged count.
    /// The lock checks use "&gt; 19", which with this value means 20 or more.
    /// </summary>
    private uint m_materialNumMax = 20;

    /// <summary>
    /// Read every frame by the main coroutine and used as the exit condition of both sub-loops.
    /// Written through SetCompositionState.
    /// </summary>
    private FragmentsCompositionMainState currentState;

    //ゲームオブジェクト
    [SerializeField, ObjNullChecker.NotNull, Header("GameObjects")] private RectTransform m_baseListRect = null;
    [SerializeField, ObjNullChecker.NotNull] private ItemCombineUI m_combineUI = null;
    [SerializeField, ObjNullChecker.NotNull] private ExecutionButton m_combineButton = null;
    [SerializeField, ObjNullChecker.NotNull] private Transform m_afterStatusRoot = null;
    [SerializeField, ObjNullChecker.NotNull] private Transform m_gaugeRoot = null;
    [SerializeField, ObjNullChecker.NotNull] private FragmentsLimitBreakAfter m_limitBreakAfter = null;
    [SerializeField, ObjNullChecker.NotNull] private FragmentsCompositionItemList m_itemList = null;
    [SerializeField, ObjNullChecker.NotNull] private GameObject m_noneObj = null;

    /// <summary>
    /// Created from a prefab in Awake under m_afterStatusRoot. It shows the before and after status
    /// side by side.
    /// </summary>
    private AfterStatus m_afterStatus;
    /// <summary>
    /// Created from a prefab in Awake under m_gaugeRoot and set up as a preview gauge. Every exp
    /// recalculation resets it to the base exp and animates the added amount.
    /// </summary>
    private QMAGaugeExp m_gaugeExp;

    //フラグメンツ一覧
    private Thumbnail.FragmentsList m_fragmentsList = null;

    //選択フラグメンツ
    private ulong m_fragmentsBaseId = 0;//基準になっているフラグメンツ
    /// <summary>
    /// Null while no base is chosen. Most calculation methods read it without a check, so they are
    /// only reached after SetBaseFragmentsInfo or the scene argument has set it.
    /// </summary>
    private QmaFragmentsData m_baseFragmentsData = null;//基準になっているフラグメンツのクラスデータ

    /// <summary>
    /// Created empty in Awake and passed to CoGeneratePossessionsListForCombineSozai.
    /// SetMaterialFromFragments rebuilds m_materialFragmentsDataList from it.
    /// </summary>
    private List<ulong> m_idListfromFragmentsList;//素材になるフラグメンツが持つ

    /// <summary>
    /// Cleared whenever a list is rebuilt or materials are reset. In CulcLimitedExp it is indexed
    /// in parallel with m_materialItemIdList, so the two must be at least as long as each other.
    /// </summary>
    private List<ulong> m_materialIdList;//合成素材ID
    /// <summary>
    /// Filled by SetFragments in the same order as m_listFromFragmentsList. CulcExpFromMaterial
    /// loops over one list's count and indexes the other, so both must stay the same length.
    /// </summary>
    private List<QmaFragmentsData> m_materialFragmentsDataList;//合成素材クラスデータ
    private List<uint> m_materialItemIdList;//合成素材ID

    //アイテム関連
    private FragmentsStatusParam m_levelUpStatus = new FragmentsStatusParam();
    /// <summary>
    /// Rebuilt from zero by CulcBonusStatus on each recalculation. Only the stat named by the
    /// resolved skill's first effect becomes nonzero.
    /// </summary>
    private FragmentsStatusParam m_bonusStatus = new FragmentsStatusParam();

    /// <summary>
    /// Last result of CulcBaseFragmentsStatus. It is handed to the result scene as "baseStatus".
    /// </summary>
    private FragmentsStatusParam m_baseStatus;

    //スキル関連
    private List<uint> m_nextSkillId = new List<uint>();

    /// <summary>
    /// Id of the material shown as the latest one in m_combineUI. When an entry is removed, it
    /// falls back to the last id of m_listFragmentsAndItemLists, or to 0 when that list is empty.
    /// </summary>
    ulong m_lastSelectID = 0;

    /// <summary>
    /// Exp the current materials add on top of the base's exp. OverExp and GetNeedLevelMaxExp read
    /// it, and ResetMaterial sets it back to 0.
    /// </summary>
    private uint m_addExp = 0;

    /// <summary>
    /// Id of the item thumbnail tapped last. SelectItem, SetItemToMaterial and SetItemNum all act
    /// on this item.
    /// </summary>
    private ulong m_tapItemId = 0;

    private CompositionItemNum m_useItemNum = new CompositionItemNum();

    private List<ulong> m_itemIdListLocal;

    /// <summary>
    /// Sum of material exp before the limit-break rate is applied. CalcCompositionMagica multiplies
    /// it into its cost formula.
    /// </summary>
    private float m_mixExp = 0;
    /// <summary>
    /// Both level fields are clamped into [1, LevelMax] by SetLevelBefore and SetLevelAfter. The
    /// level gain shown on the gauge is m_lvAfter minus m_lvBefore.
    /// </summary>
    private uint m_lvBefore = 0;
    private uint m_lvAfter = 0;

    //Api通信
    private bool m_bRequestWait = false;
    /// <summary>
    /// These flags form a handshake between ApiCallbackFragmentsComposition and CoFragmentsMarge.
    /// The callback clears the wait flag, and success is true only when the response carried the
    /// is_great value.
    /// </summary>
    private bool m_bRequestSuccess = false;
    /// <summary>
    /// Set from the response's is_great value.
    /// </summary>
    private bool m_bMargeGreat = false;

    /// <summary>
    /// m_dialog is built by CreateDialogWindow. m_bdialog tells CoFragmentsMargeWait that the
    /// dialog is ready for its buttons, and m_bCheckBox chooses the checkbox variant of the Yes
    /// button.
    /// </summary>
    private Dialog m_dialog;
    private bool m_bdialog = false;
    private bool m_bCheckBox = false;

    /// <summary>
    /// Handle of the running list-building coroutine. It is stopped before a new one starts, so at
    /// most one of them fills m_baseListRect at a time.
    /// </summary>
    private Coroutine m_coroutine;

    /// <summary>
    /// Set when unselected thumbnails have been disabled at the cap, so the re-enable pass runs
    /// only after a lock.
    /// </summary>
    private bool m_bLimitChoice = false;
    private bool m_bLimitExp = false;

    /// <summary>
    /// 状態切り替え
    /// </summary>
    public FragmentsCompositionMainState SetCompositionState
    {
        // Write-only: the class reads currentState directly, and callers outside can only push a
        // new state.
        set { currentState = value; }
    }

    /// <summary>
    /// FragmentsCompositionのメインステート
    /// </summary>
    private IEnumerator FragmentsCompositionMainCorutine()
    {
        // Runs for the life of the component. WaitBaseChoice and WaitMaterialChoice start their
        // list coroutine once and drop back to Wait so it is not restarted next frame.
        // CreateDialog and Decided block this loop until the sub-coroutine ends, which happens
        // when currentState changes.
        while (true)
        {
            switch (currentState)
            {
                case FragmentsCompositionMainState.Wait:
                    break;
                case FragmentsCompositionMainState.WaitBaseChoice:
                    if (m_coroutine != null)
                    {
                        // Stops a list build still in progress before the next one starts, so two
                        // builders never add thumbnails to the same rect.
                        StopCoroutine(m_coroutine);
                    }
                    m_coroutine = StartCoroutine(CreateListFragmentsCombineBase());

                    SetCompositionState = FragmentsCompositionMainState.Wait;
                    break;
                case FragmentsCompositionMainState.WaitMaterialChoice:
                    if (m_coroutine != null)
                    {
                        StopCoroutine(m_coroutine);
                    }
                    m_coroutine = StartCoroutine(CreateListFragmentsCombineMaterial());
                    SetCompositionState = FragmentsCompositionMainState.Wait;
                    break;
                case FragmentsCompositionMainState.CreateDialog:
                    // Waits here until CoFragmentsMargeWait returns. That happens only after the
                    // Yes handler has switched the main state to Decided, and the next frame then
                    // starts CoFragmentsMarge.
                    yield return StartCoroutine(CoFragmentsMargeWait());
                    break;
                case FragmentsCompositionMainState.Decided:
                    yield return StartCoroutine(CoFragmentsMarge());
                    break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// 合成完了前のUI表示
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoFragmentsMargeWait()
    {
        // Starts in CreateDialog so the buttons are attached on the first frame in which m_bdialog
        // is true.
        FragmentsCompositionWaiteState state = FragmentsCompositionWaiteState.CreateDialog;
        while (currentState == FragmentsCompositionMainState.CreateDialog)
        {
            switch (state)
            {
                case FragmentsCompositionWaiteState.Wait:
                    break;
                case FragmentsCompositionWaiteState.CreateDialog:

                    // Buttons are added only after CreateDialogWindow has filled m_dialog and
                    // raised m_bdialog. The move to DecidedWait below makes sure they are added
                    // once per dialog.
                    if (m_bdialog) //同時に呼ばれないようにしたい
                    {
                        // The button handlers only set the local state variable. The change takes
                        // effect on the next pass of this loop.
                        m_dialog.AddButton(Dialog.Button.No, () =>
                        {
                            state = FragmentsCompositionWaiteState.Cancel;
                        });
                        // When any warning was shown, the Yes button is passed to
                        // SetActiveCheckBox together with the label string, instead of being added
                        // as a plain button.
                        if (m_bCheckBox)
                        {
                            List<Button> checkBoxButtons = new List<Button>();
                            checkBoxButtons.Add(m_dialog.AddButton(Dialog.Button.Yes, () =>
                            {
                                state = FragmentsCompositionWaiteState.Decided;
                            }));
                            m_dialog.SetActiveCheckBox(checkBoxButtons, Master.StringAccessor.Get("FRAGMENTS_MERGE_DECIDE"));
                        }
                        else
                        {
                            m_dialog.AddButton(Dialog.Button.Yes, () =>
                            {
                                state = FragmentsCompositionWaiteState.Decided;
                            });
                        }
                        state = FragmentsCompositionWaiteState.DecidedWait;
                    }
                    break;
                case FragmentsCompositionWaiteState.DecidedWait:
                    break;
                case FragmentsCompositionWaiteState.Decided:
                    // Changing the main state ends this while loop after the yield. The main
                    // coroutine then sees Decided and starts CoFragmentsMarge.
                    SetCompositionState = FragmentsCompositionMainState.Decided;
                    m_bdialog = false;
                        state = FragmentsCompositionWaiteState.CreateDialog;
                    break;
                // The main state stays CreateDialog on cancel, so this loop keeps running in its
                // CreateDialog sub-state. It does nothing until the next CreateDialogWindow call
                // raises m_bdialog again.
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
    /// 合成
    /// </summary>
    private IEnumerator CoFragmentsMarge()
    {
        // The Wait step checks the preconditions once before any request is made.
        FragmentsCompositionApiCallState state = FragmentsCompositionApiCallState.Wait;
        while (currentState == FragmentsCompositionMainState.Decided)
        {
            switch (state)
            {
                case FragmentsCompositionApiCallState.Wait:
                    // A request needs a base and at least one merged material. Otherwise the
                    // screen goes back to base choice, which rebuilds the base list.
                    if (m_baseFragmentsData != null && m_listFragmentsAndItemLists.Count != 0)
                    {
                        state = FragmentsCompositionApiCallState.APICall;
                    }
                    else
                    {
                        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;
                    }
                    break;
                case FragmentsCompositionApiCallState.APICall:
                    // The flag is raised before the request so APIWait cannot pass before the
                    // callback has run.
                    m_bRequestWait = true;
                    // Sends the base serial id, the selected fragment ids and the item ids. On a
                    // communication error the handler calls Exit, which leaves this screen.
                    GameRequest.Fragments.Composite(m_fragmentsBaseId, m_listFromFragmentsList, m_listFromItemList, ApiCallbackFragmentsComposition, null,
                                                                                (_parameter) =>
                                                                                    {
                                                                                        Exit(); //API通信エラー時の戻り先をマイページからフラメンツ一覧に変更
                                                                                    });
                    state = FragmentsCompositionApiCallState.APIWait;
                    break;
                case FragmentsCompositionApiCallState.APIWait:

                    // Moves on only after the callback has cleared the wait flag. On failure the
                    // loop idles in AnimWait while the main state stays Decided, and the
                    // callback's error dialog is the only feedback.
                    if (!m_bRequestWait)
                    {
                        if (m_bRequestSuccess)
                        {
                            state = FragmentsCompositionApiCallState.AnimIn;
                        }
                        else
                        {
                            state = FragmentsCompositionApiCallState.AnimWait;
                        }
                    }
                    break;
                case FragmentsCompositionApiCallState.AnimIn:
                    // Runs once. AnimWait then idles until OnSceneEndCallback changes the main
                    // state, which ends this loop.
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
    /// フラグメンツのレベルチェック
    /// </summary>
    /// <returns></returns>
    private bool CheckFragmentsLevel()
    {
        // Returns true at the first material whose Level is above 1. It returns false for an empty
        // material list. The next three checks follow the same early-exit pattern.
        bool check = false;
        for(int i = 0; i < m_materialFragmentsDataList.Count; i++)
        {
            if(m_materialFragmentsDataList[i].Level > 1)
            {
                check = true;
                break;
            }
        }

        return check;
    }

    /// <summary>
    /// フラグメンツの素材の限界突破チェック
    /// </summary>
    /// <returns></returns>
    private bool CheckLimitBreak()
    {
        bool check = false;
        for (int i = 0; i < m_materialFragmentsDataList.Count; i++)
        {
            // A Rank above 0 marks a material that has been through limit break.
            if (m_materialFragmentsDataList[i].Rank > 0)
            {
                check = true;
                break;
            }
        }

        return check;
    }

    /// <summary>
    /// フラグメンツの素材のレアリティチェック
    /// </summary>
    /// <returns></returns>
    private bool CheckFragmentsRarity()
    {
        bool check = false;
        for (int i = 0; i < m_materialFragmentsDataList.Count; i++)
        {
            // The enum is compared by its underlying value, so any rarity declared after Rare
            // counts.
            if (m_materialFragmentsDataList[i].Detail.rarity > QmaEnums.Rarity.Rare)
            {
                check = true;
                break;
            }
        }

        return check;
    }

    /// <summary>
    /// 素材にベースと同じフラグメンツがあるかチェック
    /// </summary>
    /// <returns></returns>
    private bool CheckSameFragments()
    {
        bool check = false;
        for (int i = 0; i < m_materialFragmentsDataList.Count; i++)
        {
            // Compares master fragments_id and not serial id, so a different copy of the same
            // fragment as the base matches.
            if (m_materialFragmentsDataList[i].Detail.fragments_id == m_baseFragmentsData.Detail.fragments_id)
            {
                check = true;
                break;
            }
        }

        return check;
    }

    /// <summary>
    /// ベースフラグメンツのレベルチェック
    /// 
    /// </summary>
    /// <returns></returns>
    private bool CheckBaseFragmentsLevel()
    {
        bool check = false;
        // m_lvAfter is clamped to LevelMax by SetLevelAfter, so equality here means the preview
        // already reaches the cap.
        if(m_lvAfter == m_baseFragmentsData.LevelMax)
        {
            check = true;
        }

        return check;
    }

    /// <summary>
    /// 合成確認ダイアログ生成
    /// </summary>
    private void CreateDialogWindow()
    {
        // All five checks run before the dialog exists. Each true result appends its warning
        // string in this fixed order, and the confirmation question is always appended last.
        bool bLevel = CheckFragmentsLevel();
        bool bLimitBreak = CheckLimitBreak();
        bool bRairity = CheckFragmentsRarity();
        bool bSame = CheckSameFragments();
        bool bBaseLevel = CheckBaseFragmentsLevel();

        m_dialog = DialogManager.Instance.Create();
        m_dialog.SetTitle(Dialog.Title.Confirm);

        string stringBuf = string.Empty;

        if(bLevel || bLimitBreak || bRairity || bSame || bBaseLevel)
        {
            if(bLevel)
            {
                stringBuf += Master.StringAccessor.Get("SELL_LEVEL_FRAGMENTS");
            }

            if(bLimitBreak)
            {
                stringBuf += Master.StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS");
            }

            if(bRairity)
            {
                stringBuf += Master.StringAccessor.Get("SELL_RARE_FRAGMENTS");
            }

            if(bSame)
            {
                stringBuf += Master.StringAccessor.Get("FRAGMENTS_MARGE_ALERT_LIMITBREAK");
            }

            if(bBaseLevel)
            {
                stringBuf += Master.StringAccessor.Get("FRAGMENTS_MERGE_ALERT_LEVEL_MAX");
            }

            // Any warning switches the Yes button to the checkbox variant in CoFragmentsMargeWait.
            m_bCheckBox = true;
        }
        else
        {
            m_bCheckBox = false;
        }

        stringBuf += Master.StringAccessor.Get("FRAGMENTS_MERGE_CHECK");
        m_dialog.SetMessage(stringBuf);
        
        // The flag and the state change come after the message is set, so the dialog loop only
        // attaches buttons to a finished dialog.
        m_bdialog = true;
        SetCompositionState = FragmentsCompositionMainState.CreateDialog;
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    public void Term()
    {
        // Returns early once the list is gone, so repeated calls do nothing.
        if (null == m_fragmentsList)
        {
            return;
        }

        Destroy(m_fragmentsList);
        m_fragmentsList = null;
    }

    /// <summary>一覧の生成</summary>
    private IEnumerator CreateListFragmentsCombineBase()
    {
        // Resets the base selection and material lists, wipes the screen, registers the tap
        // handler, clears old thumbnails and then generates the possessions list. Each step before
        // the yield runs in the same frame it starts.
        m_fragmentsList.Initialize(m_baseListRect);
        m_fragmentsList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        if (!IsParentSceneFragmentsDetail())
        {
            // The scene is pushed onto the list's stack only when this screen was not opened from
            // the fragment detail scene.
            m_fragmentsList.SetStackScene(this);
        }

        // Shows the empty-state object when the fragment cache holds no entries at all.
        bool bNoneCard = (ResponseCacheBase<FragmentsCache>.Instance.List.Count == 0) ? true : false;
        m_noneObj.SetActive(bNoneCard);

        m_fragmentsBaseId = 0;
        m_materialIdList.Clear();
        m_materialFragmentsDataList.Clear();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        m_fragmentsList.onTap.AddListener((_selectThumb) => //リスト内のサムネが選択されたときのイベント
        {
            Thumbnail.FragmentsThumbnail fragments = _selectThumb as Thumbnail.FragmentsThumbnail;

            // A thumbnail with serial id 0 clears the base and its slot instead of choosing a
            // base.
            if (fragments.serialId == 0)
            {
                m_baseFragmentsData = null;
                m_combineUI.ResetBaseFragmentsSlot();
            }
            else
            {
                // Choosing a base switches to material choice. On the next frame the main
                // coroutine rebuilds the list as a material list.
                SetBaseFragmentsInfo(fragments.serialId);
                SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;
            }
        });

        // Removes thumbnails left from a previous build before new ones are generated into the
        // same rect.
        foreach (Transform child in m_baseListRect)
        {
            Destroy(child.gameObject);
        }

        m_fragmentsList.SetEnableButtonSe(true);
        yield return m_fragmentsList.CoGeneratePossessionsListForCombineBase(m_fragmentsBaseId);
    }

    /// <summary>
    /// ベースフラグメンツを設定
    /// </summary>
    /// <param name="_serialId"></param>
    private void SetBaseFragmentsInfo(ulong _serialId)
    {
        // The base is looked up in the fragments cache by serial id. It then feeds the slot, the
        // limit-break view and the gauge. The gauge cap and the shown exp come from LevelMax and
        // the base's current Exp, and the level gain starts at 0.
        m_fragmentsBaseId = _serialId;
        m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
        m_combineUI.SetBaseFragmentsData(m_baseFragmentsData);
        m_limitBreakAfter.gameObject.SetActive(true);

        m_limitBreakAfter.SetBaseMaxLevel((uint)m_baseFragmentsData.LevelMax);
        m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
        m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
        m_gaugeExp.SetUpLv(0);

        FragmentsStatusParam temp = CulcBaseFragmentsStatus();

        // No materials are chosen yet, so before and after show the same status.
        SetAfterStatus(temp, temp);
    }

    /// <summary>一覧の生成</summary>
    private IEnumerator CreateListFragmentsCombineMaterial()
    {
        // Clears the material lists but not the base. It builds the item list with
        // SelectItemThumbnail as its callback, hooks SetThumbnailEvent to fragment selection, and
        // then generates the material list from the base id and m_idListfromFragmentsList.
        m_fragmentsList.Initialize(m_baseListRect);
        m_fragmentsList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        if (!IsParentSceneFragmentsDetail())
        {
            m_fragmentsList.SetStackScene(this);
        }

        m_materialIdList.Clear();
        m_materialFragmentsDataList.Clear();
        m_materialItemIdList.Clear();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        m_itemList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        m_itemList.ItemThumbnailListCreate((_thumbnail,_bSelectState) =>
        {
            SelectItemThumbnail(_thumbnail, _bSelectState);
        });

        m_fragmentsList.onSelect.AddListener((_selectThumb, _bSelectState) => //リスト内のサムネが選択されたときのイベント
        {
            SetThumbnailEvent(_bSelectState, _selectThumb);
        });
        
        m_fragmentsList.SetEnableButtonSe(true);
        yield return m_fragmentsList.CoGeneratePossessionsListForCombineSozai(m_fragmentsBaseId, m_idListfromFragmentsList);

        //フラグメンツが一つもないときは、表示を変える
        int itemCount = m_baseListRect.childCount;
        bool bNoneCard = (itemCount == 0) ? true : false;
        m_noneObj.SetActive(bNoneCard);
    }

    /// <summary>
    /// Re-reads both selections, recomputes everything through SetFragments, updates the latest
    /// material shown in m_combineUI, and finally locks or unlocks thumbnails against the cap.
    /// </summary>
    private void SetThumbnailEvent(bool _bSelectState, Thumbnail.ThumbnailBase _selectThumb)
    {
        m_listFromFragmentsList = m_fragmentsList.GetSelectedList().ConvertAll((_thumb) =>
        {
            return _thumb.serialId;
        });

        m_listFromItemList = m_itemList.GetCompositionUseItemIdList();

        SetFragments(_bSelectState);

        if (_bSelectState)
        {
            m_lastSelectID = _selectThumb.serialId;
        }
        else {
            // Picks the last merged entry. With 3 entries the index is 2. The clamp keeps an empty
            // list at 0, and the count check below handles that case.
            int lastIndex = (int)Mathf.Clamp(m_listFragmentsAndItemLists.Count - 1, 0, m_materialNumMax);

            if (m_listFragmentsAndItemLists.Count != 0)
            {
                m_lastSelectID = m_listFragmentsAndItemLists[lastIndex];
            }
            else
            {
                m_lastSelectID = 0;
            }
        }
        m_combineUI.SetCompositionMaterialFromID(m_lastSelectID, (uint)m_listFragmentsAndItemLists.Count);

        // At 20 or more materials, or once the exp already reaches the max-level need, every
        // thumbnail not in the merged list is disabled. Selected ones stay active so they can
        // still be deselected. Item thumbnails are matched by their serialId against the same
        // merged list.
        if (m_listFragmentsAndItemLists.Count > 19 || OverExp())
        {
            m_fragmentsList.ProcessAllThumbnails( (_thumb) =>
            {
                if(!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });

            m_itemList.ProcessAllThumbnails((_thumb) =>
            {
                if(!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });
        }
        else
        {
            // Re-enables and reloads every thumbnail, but only when a lock happened earlier and
            // the count is back under the cap.
            if(m_listFragmentsAndItemLists.Count < m_materialNumMax &&  m_bLimitChoice == true)
            {
                m_fragmentsList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });

                m_itemList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });
            }
        }
    }

    /// <summary>
    /// アイテム1つ当たりの必要数を算出する
    /// </summary>
    /// <param name="_itemId"></param>
    /// <returns></returns>
    private uint ClucItemExpLimit(uint _itemId)
    {
        // Number of this item needed to fill the remaining exp to the max level. With 10000 exp
        // remaining and an item worth 2400, it returns 1 + 10000/2400 = 1 + 4 = 5. When one item
        // already covers the rest, it returns 1.
        uint lvup = GetNeedLevelMaxExp();
        uint addExp = GetExpFromItem(_itemId);
        uint need = 1;
        if(lvup > addExp)
        {
            need += lvup / addExp;
        }

        return need;
    }

    /// <summary>
    /// アイテム選択時
    /// </summary>
    /// <param name="_bSelectState"></param>
    private void SelectItem(bool _bSelectState)
    {
        if (_bSelectState)
        {
            // The upper bound for the count dialog is the item list's configured count, clamped
            // between 1 and the owned count. The Mathf float overload is used here, and the cast
            // back truncates.
            uint itemMax = (uint)m_itemList.GetCompositionItemNum((QmaEnums.FragmentsLevelUpSetting)m_tapItemId);
            // Free material slots. For example, 15 materials with a cap of 20 leave 5.
            uint restMax = m_materialNumMax - (uint)m_listFragmentsAndItemLists.Count;
            uint itemNum = ResponseCacheBase<ItemCache>.Instance.Find((uint)m_tapItemId).Num;
            uint min = 1;

            itemMax = (uint)Mathf.Clamp(itemMax, 1, itemNum);

            // Caps the free slots at the owned count, keeping at least 1. In the example, owning 3
            // reduces 5 to 3, and an exp limit of 5 then leaves 3.
            if (restMax > itemNum)
            {
                restMax = (uint)Mathf.Max(1, itemNum);
            }

            uint limit = ClucItemExpLimit((uint)m_tapItemId);

            restMax = (uint)Mathf.Min(limit, restMax);

            // When only one unit is owned, the dialog allows 0 as its lower bound.
            if (itemNum == 1)
            {
                min = 0;
            }

            SingletonBehaviour<DialogNumber>.Instance.CreateFromDetail((uint)m_tapItemId,
                                                                        itemMax,
                                                                        min,
                                                                        restMax,
                                                                        (_isClose, _cnt) =>
                                                                        {
                                                                            SetItemToMaterial(_isClose, _cnt);
                                                                        });
        }
        else
        {
            // Deselecting: when nothing is left, all materials are reset first. SetItemToMaterial
            // then runs its close path for this item.
            if (m_listFragmentsAndItemLists.Count == 0)
            {
                ResetMaterial();
            }
            SetItemToMaterial(true, 0);
        }
    }

    /// <summary>
    /// アイテムから素材にセット
    /// </summary>
    /// <param name="_isClose"></param>
    /// <param name="_cnt"></param>
    private void SetItemToMaterial(bool _isClose, uint _cnt)
    {
        // A count of 0 is treated as 1 for the m_combineUI update at the end. When the dialog was
        // closed, SetItemNum still receives 0.
        uint cnt = _cnt;
        if (_cnt == 0)
        {
            cnt = 1;
        }

        if (null != m_baseFragmentsData)
        {
            // Exp from the current lists is recomputed first, so SetItemNum adds units on top of a
            // fresh m_addExp.
            CulcExpFromMaterial();
        }

        if (!_isClose)
        {
            SetItemNum(cnt, m_tapItemId, m_addExp);
        }
        else
        {
            SetItemNum(0, m_tapItemId, m_addExp);
        }

        // Runs after SetItemNum because SetItemNum updates the item list's counts, and
        // CulcMaterialNum reads the item ids back from that list.
        CulcMaterialNum();

        // Both calls read m_lvAfter and m_lvBefore, which SetItemNum has just set.
        SetLevelUpStatus();
        CulcBonusStatus();

        FragmentsStatusParam temp = CulcBaseFragmentsStatus();
        FragmentsStatusParam temp2 = CulucAfterParam();
        SetAfterStatus(temp, temp2);

        if (_isClose)
        {
            // When the closed item was the one shown as latest, falls back to the last merged
            // entry, or to 0 when nothing is left.
            if (m_lastSelectID == m_tapItemId)
            {
                int lastIndex = (int)Mathf.Clamp(m_listFragmentsAndItemLists.Count - 1, 0, m_materialNumMax);

                if (m_listFragmentsAndItemLists.Count != 0)
                {
                    m_lastSelectID = m_listFragmentsAndItemLists[lastIndex];
                }
                else
                {
                    m_lastSelectID = 0;
                }
            }

            if (m_listFragmentsAndItemLists.Count == 0)
            {
                ResetMaterial();
            }
        }

        m_combineUI.SetCompositionMaterialFromID(m_lastSelectID, (uint)m_listFragmentsAndItemLists.Count, cnt);

        // Same cap and exp lock as in SetThumbnailEvent. It is repeated here because the item
        // dialog's callback changes the counts without a selection event.
        if (m_listFragmentsAndItemLists.Count > 19 || OverExp())
        {
            m_fragmentsList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });

            m_itemList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });
        }
        else
        {
            if (m_listFragmentsAndItemLists.Count < m_materialNumMax && m_bLimitChoice == true)
            {
                m_fragmentsList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });

                m_itemList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });
            }
        }

        // The combine button is usable only while at least one material is merged.
        m_combineButton.Button.interactable = (m_listFragmentsAndItemLists.Count == 0) ? false : true;
    }

    /// <summary>
    /// フラグメンツからセット
    /// </summary>
    /// <param name="_bSelectState"></param>
    private void SetFragments(bool _bSelectState)
    {
        // Rebuilds the material data list from the cache in selection order, so index i matches
        // m_listFromFragmentsList[i].
        m_materialFragmentsDataList.Clear();
     
        for (int i = 0; i < m_listFromFragmentsList.Count; i++)
        {
            m_materialFragmentsDataList.Add(ResponseCacheBase<FragmentsCache>.Instance.Find(m_listFromFragmentsList[i]));
        }

        // Exp, material counts and stat gains are computed only when a base exists. The status
        // display below is refreshed either way.
        if (null != m_baseFragmentsData)
        {
            CulcExpFromMaterial();
            CulcMaterialNum();
            SetLevelUpStatus();
            CulcBonusStatus();
        }

        FragmentsStatusParam temp = CulcBaseFragmentsStatus();
        FragmentsStatusParam temp2 = CulucAfterParam();
        SetAfterStatus(temp, temp2);

        // Deselecting the last material clears all material state and restores the base-only
        // display.
        if (!_bSelectState && m_listFragmentsAndItemLists.Count == 0)
        {
            ResetMaterial();
        }

        m_combineUI.SetCompositionMaterialItemCount((uint)m_listFragmentsAndItemLists.Count);
        m_combineButton.Button.interactable = (m_listFragmentsAndItemLists.Count == 0) ? false : true;
    }

    /// <summary>
    /// 素材も含めて取得経験値を算出
    /// </summary>
    private void CulcExpFromMaterial()
    {     
        uint baseExp = 0;
        // A base with serial id 0 contributes no exp of its own.
        if (m_baseFragmentsData.SerialId != 0)
        {
            baseExp = m_baseFragmentsData.Exp;
        }

        float expRarity;
        uint addExp = 0;
        float addMixExp = 0.0f;

        // Each fragment adds floor((getExpRarity + 20% of its Exp) × LimitBreakExpRate / 100). For
        // example, 1000 rarity exp, 500 Exp and a rate of 150 give 1100 × 1.5 = 1650. The unscaled
        // 1100 goes into the mix sum.
        for (int i = 0; i < m_listFromFragmentsList.Count; ++i)
        {
            float rate = 0.01f * m_materialFragmentsDataList[i].LimitBreakExpRate;

            expRarity = m_materialFragmentsDataList[i].getExpRarity();

            float TempMixExp = expRarity + (float)m_materialFragmentsDataList[i].Exp * 0.2f;

            addExp += UtilsMath.FloorToUintParam(TempMixExp * rate);
            addMixExp += TempMixExp;
        }

        m_listItemIdList.Clear();

        //アイテム処理も追加する
        for (int i = 0; i < m_listFromItemList.Count; i++)
        {
            // Only ids 300001 to 300005 add exp. Each occurrence in the list adds the fixed
            // GetExpFromItem value, without the limit-break rate.
            if(m_listFromItemList[i] == 300001 || m_listFromItemList[i] == 300002 || m_listFromItemList[i] == 300003 || m_listFromItemList[i] == 300004 || m_listFromItemList[i] == 300005)
            {
                float temp = (float)GetExpFromItem(m_listFromItemList[i]);

                addExp += UtilsMath.FloorToUintParam(temp);
                addMixExp += temp;
            }
        }

        uint afterExp = baseExp + addExp;
        // m_mixExp is the sum before rates, and m_addExp is the sum after them.
        m_mixExp = addMixExp;

        //加算前の経験値値と最大レベルをもとに、現在の経験値とレベルを表示する
        m_addExp = addExp;
        // The gauge restarts at the base exp and animates the added amount. The before level is
        // the base Level, and the after level is CalcLv of the total, both clamped to LevelMax.
        // Their difference is the level gain shown.
        m_gaugeExp.setLvNow = true;
        m_gaugeExp.SetExp(baseExp);
        m_gaugeExp.PlaySetAddExp(addExp);
        SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
        SetLevelAfter(m_baseFragmentsData.CalcLv(afterExp), (uint)m_baseFragmentsData.LevelMax);
        uint up = m_lvAfter - m_lvBefore;
        m_gaugeExp.SetUpLv(up);
    }

    /// <summary>
    /// アイテム選択
    /// </summary>
    /// <param name="_selectThumb"></param>
    /// <param name="_bSelectState"></param>
    private void SelectItemThumbnail( Thumbnail.ThumbnailBase _selectThumb, bool _bSelectState)
    {
        // Starts each tap with an empty per-tap list, so SetItemNum counts only units added by
        // this tap.
        m_listItemIdList.Clear();

        m_listFromFragmentsList = m_fragmentsList.GetSelectedList().ConvertAll((_thumb) =>
        {
            return _thumb.serialId;
        });                

        m_tapItemId = _selectThumb.serialId;

        if(_bSelectState == true)
        {
            // On select, the tapped id is recorded once and becomes the latest material shown.
            m_listFromItemList = m_itemList.GetCompositionUseItemIdList();

            m_listItemIdList.Add(m_tapItemId);

            m_lastSelectID = m_tapItemId;//アイテム出力用
        }
        else
        {          
            // On deselect, the item's count is set to 0 in the item list before the ids are read
            // back, so the item no longer appears among them.
            m_itemList.SetCompositionItemList((QmaEnums.FragmentsLevelUpSetting)_selectThumb.itemId, 0);
            m_listFromItemList = m_itemList.GetCompositionUseItemIdList();
        }

        SelectItem(_bSelectState);
        // The lock check runs again after SelectItem. On the select path, SelectItem only opens
        // the count dialog, so this reflects the state before the dialog closes.
        if (m_listFragmentsAndItemLists.Count > 19 || OverExp())
        {
            m_fragmentsList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });

            m_itemList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(false);
                    m_bLimitChoice = true;
                }
            });
        }
        else
        {
            if (m_listFragmentsAndItemLists.Count < m_materialNumMax && m_bLimitChoice == true)
            {
                m_fragmentsList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });

                m_itemList.ProcessAllThumbnails((_thumb) =>
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = false;
                    _thumb.ReloadDataFromCurrentId();
                });
            }
        }
    }

    private void SetListItemId()
    {
    }

    /// <summary>
    /// 素材も含めて取得経験値を算出
    /// </summary>
    private void CulcLimitedExp()
    {
        //base
        uint baseExp = 0;
        // Uses the same per-fragment formula as CulcExpFromMaterial, but over
        // m_materialFragmentsDataList and m_materialItemIdList. It stores only the mix sum and, in
        // m_itemIdListLocal, the matching entries of m_materialIdList.
        if (m_baseFragmentsData.SerialId != 0)
        {
            baseExp = m_baseFragmentsData.Exp;
        }

        float expRarity;
        uint addExp = 0;
        float MixExpAdd = 0.0f;
        ulong BeforeLastId = 0;
        int i = 0;

        for (i = 0; i < m_materialFragmentsDataList.Count; ++i)
        {
            float rate = 0.01f * m_materialFragmentsDataList[i].LimitBreakExpRate;

            expRarity = m_materialFragmentsDataList[i].getExpRarity();

            //加算経験値 = (素材FragmentsのRarity毎の合成経験値+現在保持している合成経験値の20%)×各FragmentsのLimitBreakLvUpExpRate%
            float TempMixExp = expRarity + (float)m_materialFragmentsDataList[i].Exp * 0.2f;

            addExp += UtilsMath.FloorToUintParam(TempMixExp * rate);
            MixExpAdd += TempMixExp;
        }

        m_itemIdListLocal.Clear();

        //アイテム処理も追加する

        for (int j = 0; j < m_materialItemIdList.Count; j++)
        {
            if (m_materialItemIdList[j] == 300001 || m_materialItemIdList[j] == 300002 || m_materialItemIdList[j] == 300003 || m_materialItemIdList[j] == 300004 || m_materialItemIdList[j] == 300005)
            {
                float temp = (float)GetExpFromItem(m_materialItemIdList[j]);
                // Reads m_materialIdList at the item list's index j, so m_materialIdList must be
                // at least as long as m_materialItemIdList.
                m_itemIdListLocal.Add(m_materialIdList[j]);

                addExp += UtilsMath.FloorToUintParam(temp);
                MixExpAdd += temp;
            }
            BeforeLastId = m_materialIdList[j];
        }

        uint after = baseExp + addExp;
        m_mixExp = MixExpAdd;
    }

    /// <summary>
    /// アイテムから素材をセット
    /// </summary>
    /// <param name="_itemNum"></param>
    /// <param name="_serialId"></param>
    /// <param name="_addExp"></param>
    private void SetItemNum(uint _itemNum, ulong _serialId, uint _addExp)
    {
        // Adds _itemNum units of the item to the exp already collected. With base 5000, _addExp
        // 1650 and 2 units worth 7200 each, afterExp is 5000 + 1650 + 14400 = 21050 and addExp
        // becomes 16050.
        uint baseExp = m_baseFragmentsData.Exp;//基準現レベル
        QmaTableTypes.CommonLevelDetail commonDetail = Master.CommonLevelAccessor.Find((uint)m_baseFragmentsData.LevelMax);//レベルマスター
        uint baseNeedExp = commonDetail.need_exp - baseExp;// 次のレベルまで
        uint afterExp = baseExp + _addExp;//上がった経験値
        uint itemExp = GetExpFromItem(_serialId);//使用アイテムの経験値量
        QmaItemInstanceData data = ResponseCacheBase<ItemCache>.Instance.Find((uint)_serialId);//アイテムのインスタンスデータ
        uint cnt = 0;
        for (int i = 0; i < _itemNum; ++i)
        {
            afterExp += itemExp;
            cnt++;
            m_listItemIdList.Add(_serialId);
        }

        // The total counts selected fragments, item ids and the units added for this tap.
        int totalItem = m_listFromFragmentsList.Count + m_listFromItemList.Count + m_listItemIdList.Count;
        m_combineUI.SetCompositionMaterialItemCount((uint)totalItem);
        // The per-tap count goes both into the tier count and back into the item list.
        // CulcMaterialNum later reads the ids back from that list.
        SetUseItemNum(_serialId, (uint)m_listItemIdList.Count);
        m_itemList.SetCompositionItemList((QmaEnums.FragmentsLevelUpSetting)_serialId, (uint)m_listItemIdList.Count);
        uint addExp = afterExp - baseExp;

        m_gaugeExp.setLvNow = true;
        m_gaugeExp.SetExp(baseExp);
        m_gaugeExp.PlaySetAddExp(addExp);
        // Overwrites m_addExp with the total including the new units. OverExp and
        // GetNeedLevelMaxExp read this value.
        m_addExp = addExp;
        SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
        SetLevelAfter(m_baseFragmentsData.CalcLv(afterExp), (uint)m_baseFragmentsData.LevelMax);
        uint up = m_lvAfter - m_lvBefore;
        m_gaugeExp.SetUpLv(up);
    }

    /// <summary>
    /// アイテムから素材をセット
    /// </summary>
    /// <param name="_serialId"></param>
    /// <param name="_addExp"></param>
    private void SetExpItemNum(ulong _serialId, uint _addExp)
    {
        // Fills units one at a time, up to the owned count. It stops when the remaining exp to the
        // max level is no more than one item, when the total passes it, or when materials reach
        // the cap.
        uint baseExp = m_baseFragmentsData.Exp;//基準現レベル
        QmaTableTypes.CommonLevelDetail commonDetail = Master.CommonLevelAccessor.Find((uint)m_baseFragmentsData.LevelMax);//レベルマスター
        uint baseNeedExp = commonDetail.need_exp - baseExp;//次のレベルまで
        uint afterExp = baseExp + _addExp;//上がった経験値
        uint itemExp = GetExpFromItem(_serialId);//使用アイテムの経験値量
        QmaItemInstanceData data = ResponseCacheBase<ItemCache>.Instance.Find((uint)_serialId);//アイテムのインスタンスデータ
        uint cnt = 0;
        // Adds nothing when the base plus the materials already exceed the max-level need, or when
        // the id is not one of the five exp items.
        if(commonDetail.need_exp >= afterExp)
        {
            if (_serialId == 300001 || _serialId == 300002 || _serialId == 300003 || _serialId == 300004 || _serialId == 300005)
            {
                // For example, with need 30000, base 5000 and items of 7200: after 1 unit the
                // remaining exp is 17800, after 2 it is 10600, and after 3 it is 3400, which is
                // below 7200, so it stops at 3.
                for (int i = 0; i < data.Num; ++i)
                {
                    afterExp += itemExp;
                    cnt++;
                    m_listItemIdList.Add(_serialId);
                    if (commonDetail.need_exp >= afterExp)
                    {
                        uint needExp = commonDetail.need_exp - afterExp;
                        if (needExp <= itemExp)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    // Counts fragments, items and the units added so far. The loop stops as soon
                    // as this reaches m_materialNumMax.
                    int restMate = m_listFromFragmentsList.Count + m_listFromItemList.Count + (i + 1);
                    if (restMate == m_materialNumMax)
                    {
                        break;
                    }
                }
            }
        }
        
        int totalItem = m_listFromFragmentsList.Count + m_listFromItemList.Count + m_listItemIdList.Count;
        m_combineUI.SetCompositionMaterialItemCount((uint)totalItem);
        SetUseItemNum(_serialId, (uint)m_listItemIdList.Count);
        m_itemList.SetCompositionItemList((QmaEnums.FragmentsLevelUpSetting)_serialId, (uint)m_listItemIdList.Count);
        uint addExp = afterExp - baseExp;
        m_gaugeExp.setLvNow = true;
        m_gaugeExp.SetExp(baseExp);
        m_gaugeExp.PlaySetAddExp(addExp);
        SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
        SetLevelAfter(m_baseFragmentsData.CalcLv(afterExp), (uint)m_baseFragmentsData.LevelMax);
        uint up = m_lvAfter - m_lvBefore;
        m_gaugeExp.SetUpLv(up);
    }

    /// <summary>
    /// アイテムの素材数をセット
    /// </summary>
    /// <param name="_itemId"></param>
    /// <param name="_itemNum"></param>
    private void SetUseItemNum(ulong _itemId, uint _itemNum)
    {
        // Ids outside 300001 to 300005 leave every count unchanged.
        if (_itemId >= 300001 && _itemId <= 300005)
        {
            switch (_itemId - 300001)
            {
                case 0:
                    m_useItemNum.normal = _itemNum;
                    break;
                case 1:
                    m_useItemNum.rare = _itemNum;
                    break;
                case 2:
                    m_useItemNum.superRare = _itemNum;
                    break;
                case 3:
                    m_useItemNum.superSuperRare = _itemNum;
                    break;
                case 4:
                    m_useItemNum.ultimateRare = _itemNum;
                    break;
            }
        }
    }

    /// <summary>
    /// フラグメンツとアイテムをマージ
    /// </summary>
    private void CulcMaterialNum()
    {
        // Fragments come first and then items, so the last entry is the item added most recently
        // when one exists. For example, fragments a and b with item 300001 twice give a count of
        // 4.
        m_listFragmentsAndItemLists.Clear();
        m_listFragmentsAndItemLists.AddRange(m_listFromFragmentsList);

        List<ulong> tempList = new List<ulong>();
        // Also refreshes m_listFromItemList from the item list as a side effect.
        m_listFromItemList = m_itemList.GetCompositionUseItemIdList();
        for(int i = 0; i < m_listFromItemList.Count; i++)
        {
            tempList.Add((ulong)m_listFromItemList[i]);
        }

        m_listFragmentsAndItemLists.AddRange(tempList);
    }

    /// <summary>
    /// 素材のアイテム変化
    /// </summary>
    /// <param name="_bSelectState"></param>
    /// <param name="_itemId"></param>
    private void SetMaterialFromItem(bool _bSelectState, uint _itemId)
    {
        // Variant driven by the older id lists. The button state here depends on m_materialIdList
        // rather than the merged list.
        CulcLimitedExp();
        CulcMaterialNum();

        SetLevelUpStatus();
        CulcBonusStatus();

        if (_bSelectState)
        {
            FragmentsStatusParam temp = CulcBaseFragmentsStatus();
            FragmentsStatusParam temp2 = CulucAfterParam();
            SetAfterStatus(temp, temp2);
        }
        else if (m_idListfromFragmentsList.Count == 0)
        {
            ResetMaterial();
        }

        m_combineButton.Button.interactable = (m_materialIdList.Count == 0) ? false : true;
    }

    /// <summary>
    /// 素材のフラグメンツ変化
    /// </summary>
    /// <param name="_bSelectState"></param>
    private void SetMaterialFromFragments(bool _bSelectState)
    {
        // Rebuilds the data list from m_idListfromFragmentsList instead of the selection, then
        // recomputes exp, counts and stats when a base exists.
        m_materialFragmentsDataList.Clear();
        for (int i = 0; i < m_idListfromFragmentsList.Count; i++)
        {
            m_materialFragmentsDataList.Add(ResponseCacheBase<FragmentsCache>.Instance.Find(m_idListfromFragmentsList[i]));
        }

        if (null != m_baseFragmentsData)
        {
            CulcLimitedExp();
            CulcMaterialNum();

            SetLevelUpStatus();
            CulcBonusStatus();
        }

        if (_bSelectState)
        {
            FragmentsStatusParam temp = CulcBaseFragmentsStatus();
            FragmentsStatusParam temp2 = CulucAfterParam();
            SetAfterStatus(temp, temp2);
        }
        else if (m_idListfromFragmentsList.Count == 0)
        {
            ResetMaterial();
        }

        m_combineButton.Button.interactable = (m_idListfromFragmentsList.Count == 0) ? false : true;
        m_combineUI.SetCompositionMaterialFromID(m_lastSelectID, (uint)m_listFragmentsAndItemLists.Count);
    }

    /// <summary>
    /// 経験値を算出
    /// </summary>
    private void CalcCompositionExp()
    {
        // Uses the same per-fragment formula as CulcExpFromMaterial, without items and without
        // updating levels. It only sets m_mixExp and the gauge.
        uint baseExp = 0;
        if (m_baseFragmentsData.SerialId != 0)
        {
            baseExp = m_baseFragmentsData.Exp;
        }

        float expRarity;
        uint addExp = 0;
        float addMixExp = 0.0f;

        for (int i = 0; i < m_materialFragmentsDataList.Count; ++i)
        {
            float rate = 0.01f * m_materialFragmentsDataList[i].LimitBreakExpRate;

            expRarity = m_materialFragmentsDataList[i].getExpRarity();

            float TempMixExp = expRarity + (float)m_materialFragmentsDataList[i].Exp * 0.2f;

            addExp += UtilsMath.FloorToUintParam(TempMixExp * rate);
            addMixExp += TempMixExp;
        }

        uint afterExp = baseExp + addExp;

        m_mixExp = addMixExp;
        //加算前の経験値値と最大レベルをもとに、現在の経験値とレベルを表示する
        m_gaugeExp.setLvNow = true;
        m_gaugeExp.SetExp(baseExp);
        m_gaugeExp.PlaySetAddExp(addExp);
    }

    /// <summary>
    /// ヒューリスティック関数にそって必要魔核数を計算
    /// </summary>
    private void CalcCompositionMagica()
    {
        float k = 5;

        //合成必要Gold = ( 現在のレベル / Maxレベル  +  定数k) × 合成の加算経験値
        float needGold = (((float)m_baseFragmentsData.Level / (float)m_baseFragmentsData.LevelMax) + k) * m_mixExp;

        uint price = UtilsMath.FloorToUintParam(needGold);

        m_combineButton.Price = 0;
    }

    //Beforeを設定
    public void SetLevelBefore(uint beforeLv, uint level)
    {
        // Clamps into [1, level], so a CalcLv result of 57 with a cap of 50 becomes 50, and 0
        // becomes 1.
        m_lvBefore = UtilsMath.Clamp(beforeLv, 1, level);
    }

    //Afterを設定
    public void SetLevelAfter(uint afterLv, uint level)
    {
        m_lvAfter = UtilsMath.Clamp(afterLv, 1, level);
    }

    /// <summary>
    /// レベル上限の経験値を算出
    /// </summary>
    /// <returns></returns>
    private uint GetNeedLevelMaxExp()
    {
        // Exp still needed to reach the max level. For example, need 30000, base 5000 and added
        // 6600 leave 18400.
        uint baseExp = m_baseFragmentsData.Exp;//基準現レベル
        uint addExp = m_addExp;//合成素材からの経験値
        uint afterExp = baseExp + addExp;//総合経験値
        uint lvMaxExp = Master.CommonLevelAccessor.Find((uint)m_baseFragmentsData.LevelMax).need_exp;//レベル上限の経験値

        uint restExp = 0;

        // Returns 0 once the total reaches the need, which keeps the unsigned subtraction from
        // wrapping.
        if (lvMaxExp > baseExp + addExp)
        {
            restExp = lvMaxExp - afterExp;
        }

        return restExp;
    }

    /// <summary>
    /// レベル上限まで選択時、素材を結合したとき
    /// </summary>
    private bool OverExp()
    {
        bool isOver = false;
        uint baseExp = m_baseFragmentsData.Exp;//基準現レベル
        uint addExp = m_addExp;//合成素材からの経験値
        uint afterExp = baseExp + addExp;//総合経験値
        uint lvMaxExp = Master.CommonLevelAccessor.Find((uint)m_baseFragmentsData.LevelMax).need_exp;//レベル上限の経験値

        // True once base plus added exp reaches the max-level need. The selection handlers then
        // lock every unselected thumbnail.
        if (afterExp >= lvMaxExp)
        {
            isOver = true;
        }

        return isOver;
    }

    /// <summary>
    /// 素材選択後の経験値、ベースのレベルを求める
    /// </summary>
    private void CulcAfterLevel()
    {
        uint baseExp = 0;
        if (m_baseFragmentsData.SerialId != 0)
        {
            baseExp = m_baseFragmentsData.Exp;
        }

        uint addExp = 0;

        uint addMixExp = 0;

        // Adds floor(MixExp × LimitBreakExpRate / 100) per material and sets the before and after
        // levels and the gauge gain. It indexes m_materialIdList in step with the data list, so
        // both must have the same length.
        for (int i = 0; i < m_materialFragmentsDataList.Count; ++i)
        {
            if (m_materialIdList[i] != 300001 || m_materialIdList[i] != 300002 || m_materialIdList[i] != 300003 || m_materialIdList[i] != 300004 || m_materialIdList[i] != 300005)
            {
                float rate = 0.01f * m_materialFragmentsDataList[i].LimitBreakExpRate;
                float temp = (float)m_materialFragmentsDataList[i].MixExp * rate;

                addExp += UtilsMath.FloorToUintParam(temp);
                addMixExp += m_materialFragmentsDataList[i].MixExp;
            }
            else
            {
                float temp = (float)GetExpFromItem(m_materialIdList[i]);
                addExp += UtilsMath.FloorToUintParam(temp);
                addMixExp += m_materialFragmentsDataList[i].MixExp;
            }
        }

        uint afterExp = baseExp + addExp;

        SetLevelBefore((uint)m_baseFragmentsData.Level, (uint)m_baseFragmentsData.LevelMax);
        SetLevelAfter(m_baseFragmentsData.CalcLv(afterExp), (uint)m_baseFragmentsData.LevelMax);
        uint up = m_lvAfter - m_lvBefore;
        m_gaugeExp.SetUpLv(up);
    }

    /// <summary>
    /// アイテムマスターから取得経験値を返す
    /// </summary>
    /// <param name="_itemId"></param>
    /// <returns></returns>
    private uint GetExpFromItem(ulong _itemId)
    {
        uint exp = 0;
        // The offset from 300001 picks the case. For example, 300003 gives offset 2 and returns
        // 14400. Any other id returns 0, so it adds no exp.
        if (_itemId >= 300001 && _itemId <= 300005)
        {
            switch (_itemId - 300001)
            {
                case 0:
                    exp = 2400;
                    break;
                case 1:
                    exp = 7200;
                    break;
                case 2:
                    exp = 14400;
                    break;
                case 3:
                    exp = 36000;
                    break;
                case 4:
                    exp = 108000;
                    break;
            }
        }

        return exp;
    }

    /// <summary>
    /// ベースのステータスをAfterStatusにのせる
    /// </summary>
    /// <param name="_base"></param>
    /// <param name="_after"></param>
    private void SetAfterStatus(FragmentsStatusParam _base, FragmentsStatusParam _after )
    {
        // Rank is not passed on, so the status panel compares level, stats, skills and max level
        // only.
        AfterStatus.cFragmentsParam FormerParam = new AfterStatus.cFragmentsParam(_base.level,
                                                                                _base.hp,
                                                                                _base.atk,
                                                                                _base.def,
                                                                                _base.tec,
                                                                                _base.mnd,
                                                                                _base.skill,
                                                                                _base.maxlevel);

        AfterStatus.cFragmentsParam LatterParam = new AfterStatus.cFragmentsParam(_after.level,
                                                                                _after.hp,
                                                                                _after.atk,
                                                                                _after.def,
                                                                                _after.tec,
                                                                                _after.mnd,
                                                                                _after.skill,
                                                                                _after.maxlevel);
        m_gaugeExp.gameObject.SetActive(true);
        m_afterStatus.gameObject.SetActive(true);

        m_afterStatus.SetNode(FormerParam, LatterParam, false);
    }

    /// <summary>
    /// 基準のフラグメンツのステータスを算出
    /// </summary>
    private FragmentsStatusParam CulcBaseFragmentsStatus()
    {
        FragmentsStatusParam Fragmentsvalue = new FragmentsStatusParam();
        QmaTableTypes.SkillDetail skillCheck = new QmaTableTypes.SkillDetail();
        // Reads the master record of the first skill. With no skills, skillCheck keeps its
        // default-constructed values.
        if(m_baseFragmentsData.GetAllSkillList().Count != 0)
        {
            skillCheck = Master.SkillAccessor.Find(m_baseFragmentsData.SkillDetails[0]);
        }
        
        if(null != m_baseFragmentsData)
        {
            Fragmentsvalue.level = (uint)m_baseFragmentsData.Level;
            Fragmentsvalue.skill = m_baseFragmentsData.GetAllSkillList();
            Fragmentsvalue.rank = m_baseFragmentsData.Rank;
            Fragmentsvalue.maxlevel = (uint)m_baseFragmentsData.LevelMax;

            // Uses the cache util's full status when the first skill's condition type is None.
            // Otherwise it uses the fragment's own stat fields.
            if (skillCheck.condition_type == QmaEnums.SkillConditionType.None)
            {
                Fragmentsvalue.hp = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Hp);
                Fragmentsvalue.atk = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Atk);
                Fragmentsvalue.def = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Def);
                Fragmentsvalue.tec = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Tec);
                Fragmentsvalue.mnd = ResponseCacheUtil.GetFragmentsFullStatus(m_baseFragmentsData.SerialId, ResponseCacheUtil.Status.Mnd);
            }
            else
            {
                Fragmentsvalue.hp = m_baseFragmentsData.Hp;
                Fragmentsvalue.atk = m_baseFragmentsData.Atk;
                Fragmentsvalue.def = m_baseFragmentsData.Def;
                Fragmentsvalue.tec = m_baseFragmentsData.Tec;
                Fragmentsvalue.mnd = m_baseFragmentsData.Mnd;
            }
        }

        // Stored so the result scene can show the status from before the composition.
        m_baseStatus = Fragmentsvalue;
        return m_baseStatus;
    }

    /// <summary>
    /// 強化後のフラグメンツステータスを算出
    /// </summary>
    private void SetLevelUpStatus()
    {
        QmaTableTypes.FragmentsDetail d = m_baseFragmentsData.Detail;
        uint rarity = Master.FragmentsLimitBreakAccessor.Find((uint)d.rarity, 4).max_level;

        // ステータスカーブ情報
        FragmentsLevelupStatusInfoFloat create = m_baseFragmentsData.LvUpStatusInfo;

        // 攻撃/防御力算出用
        uint max_lv = Master.FragmentsLimitBreakAccessor.Find((uint)d.rarity, 4).max_level;
        // Linear growth from min to max over the rank-4 max level. With min 100, max 595 and
        // max_lv 100, each level adds 5, so level 21 gives 100 + floor(5 × 20) = 200.
        float atk_diff = (float)(d.max_atk - d.min_atk) / (float)(max_lv - 1);
        float def_diff = (float)(d.max_def - d.min_def) / (float)(max_lv - 1);
        m_levelUpStatus = new FragmentsStatusParam();
        // Only a level rise fills attack and defence, as the difference from the current value. In
        // the example a current Atk of 150 gives +50. Hp, tec and mnd gains stay 0.
        if (m_lvAfter > m_lvBefore)
        {
            m_levelUpStatus.atk = d.min_atk + UtilsMath.FloorToUintParam(atk_diff * (m_lvAfter - 1)) - m_baseFragmentsData.Atk;
            m_levelUpStatus.def = d.min_def + UtilsMath.FloorToUintParam(def_diff * (m_lvAfter - 1)) - m_baseFragmentsData.Def;
        }
    }

    /// <summary>
    /// 強化後のステータスを算出
    /// </summary>
    private FragmentsStatusParam CulucAfterParam()
    {
        FragmentsStatusParam after = new FragmentsStatusParam();

        // With no materials, the after side equals the base status.
        if (m_listFragmentsAndItemLists.Count != 0)
        {
            after.level = m_lvAfter;

            after.hp = m_baseFragmentsData.Hp + m_levelUpStatus.hp + m_bonusStatus.hp;
            after.atk = m_baseFragmentsData.Atk + m_levelUpStatus.atk + m_bonusStatus.atk;
            after.def = m_baseFragmentsData.Def + m_levelUpStatus.def + m_bonusStatus.def;
            after.tec = m_baseFragmentsData.Tec + m_levelUpStatus.tec + m_bonusStatus.tec;
            after.mnd = m_baseFragmentsData.Mnd + m_levelUpStatus.mnd + m_bonusStatus.mnd;
            after.rank = m_baseFragmentsData.Rank;
            after.maxlevel = (uint)m_baseFragmentsData.LevelMax;

            // Uses the skill resolved by CulcSkillBonusStatus when there is one, else the base's
            // current skills.
            if (m_nextSkillId.Count != 0)
            {
                after.skill = m_nextSkillId;
            }
            else
            {
                after.skill = m_baseFragmentsData.GetAllSkillList();
            }

        }
        else
        {
            after = CulcBaseFragmentsStatus();
        }
        return after;
    }

    /// <summary>
    /// 強化後のスキルを算出
    /// </summary>
    private void CulcBonusStatus()
    {
        // The bonus is rebuilt from zero each time, so gains from an earlier preview do not add
        // up.
        m_bonusStatus = new FragmentsStatusParam();
        uint lvBonusId = m_baseFragmentsData.Detail.lv_bonus_id;
        List<QmaTableTypes.FragmentsBonusDetail> list = Master.FragmentsBonusAccessor.GetLevelBonusList(lvBonusId);
        CulcSkillBonusStatus(list);
    }

    /// <summary>
    /// 現在、次のレベルの状態を算出
    /// </summary>
    private void CulcSkillBonusStatus(List<QmaTableTypes.FragmentsBonusDetail> _list)
    {
        List<uint> statusNowList = new List<uint>();

        // Only the first skill is considered. The bonus list must be non-empty and sorted by
        // ascending level, since the code reads _list[0] and stops at the first entry above
        // m_lvAfter.
        statusNowList = m_baseFragmentsData.GetAllSkillList();

        if(statusNowList.Count != 0)
        {
            QmaTableTypes.SkillDetail skillD = Master.SkillAccessor.Find(statusNowList[0]);
            uint skillId = skillD.skill_id;
            uint Bonus = 0;

            // Cleared only when the base has a skill. With no skills, m_nextSkillId keeps its
            // previous contents.
            m_nextSkillId.Clear();
            if (_list[0].level <= m_lvAfter)
            {
                if (_list[0].level <= m_lvAfter)
                {
                    // Subtracts the current skill level from its id and later adds the bonus. For
                    // example, id 1003 at level 3 gives 1000, and with SkillLevelUp entries at
                    // levels 10 (bonus 4) and 20 (bonus 5), an after level of 15 picks bonus 4,
                    // giving 1004.
                    skillId = skillD.skill_id - skillD.level;
                    for (int i = 0; i < _list.Count; ++i)
                    {
                        if (_list[i].category == QmaEnums.LevelBonusType.SkillLevelUp)
                        {
                            if (m_lvAfter == _list[i].level)
                            {
                                Bonus = _list[i].bonus;
                                break;
                            }
                            else if (m_lvAfter < _list[i].level)
                            {
                                // The after level lies below this entry, so the previous entry's
                                // bonus applies. The index is clamped to [0, 15], which gives
                                // index 0 when the first entry is already above.
                                int k = Mathf.Clamp(i - 1, 0, 15);
                                Bonus = _list[k].bonus;
                                break;
                            }
                            else
                            {
                                Bonus = _list[i].bonus;
                            }
                        }
                    }
                    // Limits the bonus to the range 1 to 15 before it is added to the id.
                    Bonus = (uint)Mathf.Clamp((float)Bonus, 1.0f,15.0f);
                    skillId += Bonus;
                    m_nextSkillId.Add(skillId);
                }
            }

            // The resolved skill's first effect is added to the matching stat only when it has no
            // activation condition.
            QmaTableTypes.SkillDetail skillNowData = Master.SkillAccessor.Find(skillId);
            if (skillNowData.condition_type == QmaEnums.SkillConditionType.None)
            {
                switch (skillNowData.effect_type1)
                {
                    case QmaEnums.SkillEffectType.Atk:
                        m_bonusStatus.atk += (uint)skillNowData.effect1;
                        break;

                    case QmaEnums.SkillEffectType.Def:
                        m_bonusStatus.def += (uint)skillNowData.effect1;
                        break;

                    case QmaEnums.SkillEffectType.Tec:
                        m_bonusStatus.tec += (uint)skillNowData.effect1;
                        break;

                    case QmaEnums.SkillEffectType.Mnd:
                        m_bonusStatus.mnd += (uint)skillNowData.effect1;
                        break;

                    case QmaEnums.SkillEffectType.Hp:
                        m_bonusStatus.hp += (uint)skillNowData.effect1;
                        break;

                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// ベースフラメンツ選択状態に
    /// </summary>
    private void SetMainStateBaseChoice()
    {
        // Clears and hides the gauge, the status panel and the limit-break view, and drops item
        // selections and events. The state change then makes the main coroutine rebuild the base
        // list.
        m_gaugeExp.setLvNow = false;
        m_gaugeExp.Clear();
        m_gaugeExp.SetUpLv(0);
        m_combineButton.Price = 0;

        m_gaugeExp.gameObject.SetActive(false);
        m_afterStatus.gameObject.SetActive(false);
        m_limitBreakAfter.gameObject.SetActive(false);

        m_itemList.ClearSelect();
        m_itemList.ClearEvents();

        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;
    }

    /// <summary>
    /// ベースフラメンツ選択後、素材フラメンツ選択状態に
    /// </summary>
    private void SetMainStateMaterialChoice()
    {
        // The button stays disabled until a material is chosen, and the base display is refreshed
        // when a base exists.
        m_combineUI.SetCompositionMaterialFromID(m_lastSelectID, (uint)m_listFragmentsAndItemLists.Count);
        m_combineButton.Button.interactable = false;
        m_combineButton.Price = 0;

        SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;

        if (null != m_baseFragmentsData)
        {
            #region GUI表示
            FragmentsStatusParam temp = CulcBaseFragmentsStatus();
            SetAfterStatus(temp, temp);
            m_limitBreakAfter.ResetDisp();
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
            m_gaugeExp.SetUpLv(0);
            #endregion
        }
    }

    /// <summary>
    /// 素材を全て消去
    /// </summary> 
    private void ResetMaterial()
    {
        // Clears every material list and the added exp, so the next recalculation starts from the
        // base alone.
        m_materialIdList.Clear();
        m_materialFragmentsDataList.Clear();
        m_materialItemIdList.Clear();

        m_listFromFragmentsList.Clear();
        m_listFromItemList.Clear();
        m_listFragmentsAndItemLists.Clear();
        m_listItemIdList.Clear();

        m_addExp = 0;
        m_combineButton.Button.interactable = false;

        // m_itemList is cleared inside the same check as m_fragmentsList, so neither list is
        // touched before Start has created the fragments list.
        if (null != m_fragmentsList)
        {
            m_itemList.ClearSelect();
            m_itemList.ClearEvents();
            m_fragmentsList.ClearEvents();
            m_fragmentsList.ClearSelect();
        }


        if (null != m_baseFragmentsData)
        {
            #region GUI表示
            // Restores the base-only display: identical before and after status, the base exp on
            // the gauge and no level gain.
            FragmentsStatusParam temp = CulcBaseFragmentsStatus();
            SetAfterStatus(temp, temp);
            m_limitBreakAfter.ResetDisp();
            m_gaugeExp.setLvNow = false;
            m_gaugeExp.Clear();
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);
            m_gaugeExp.SetUpLv(0);
            #endregion
        }
    }

    /// <summary>
    /// [SE]決定ボタン押した際のコールバック
    /// </summary>
    private void OnTapCompositionButton(ExecutionButton.Result result)
    {
        // A failed button result opens no dialog.
        if (result.IsFailed)
        {
            return;
        }

        // Builds the dialog and switches to CreateDialog. The main coroutine then runs the dialog
        // loop.
        CreateDialogWindow();
    }

    /// <summary>
    /// 合成素材Api通信用
    /// </summary>
    /// <param name="_parameter">通信結果</param>
    private void ApiCallbackFragmentsComposition(RequestParameter _parameter)
    {
        // Both flags are reset first, so CoFragmentsMarge moves on whatever the outcome. Success
        // becomes true only at the end.
        m_bRequestWait = false;
        m_bRequestSuccess = false;

        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string code = QmaRequest.GetErrorCode(_parameter);
            string msg = QmaRequest.GetErrorMessage(_parameter);
            // On an error response a dialog with an OK button is shown, and success stays false.
            Dialog errorDialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
            errorDialog.AddButtonSetOK(null);

            return;
        } 
        // A missing is_great value leaves success false even though the response was not an error.
        var dataList = Utils.FindDictionaryValueNested(_parameter.Response, "result/composite_info/is_great", false);
        if (null == dataList)
        {
            return;
        }

        m_bMargeGreat = System.Convert.ToBoolean(dataList);
        m_bRequestSuccess = true;
    }

    /// <summary>
    /// 合成演出処理コール
    /// </summary>
    private void CallFragmentsCompositionResultScene()
    {
        // Builds the scene argument only while the main state is still Decided.
        if (currentState == FragmentsCompositionMainState.Decided)
        {
            System.Collections.Hashtable hash = new System.Collections.Hashtable();

            // The base entry is the object held since selection, while the after entry is looked
            // up from the cache again by the same serial id.
            hash["baseFragmentsData"] = m_baseFragmentsData;
            hash["baseFragmentsDataAfter"] = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
            hash["materialFragmentsData"] = m_materialFragmentsDataList;
            hash["baseStatus"] = m_baseStatus;
            // Purchase buttons stay disabled while the result scene runs. OnSceneEndCallback
            // enables them again.
            HeaderStatus.EnableGemBuyButton(false);
            HeaderStatus.EnableStaminBuyButton(false);

            AddSubScene("FragmentsMargeResult", hash, OnSceneEndCallback);
            StartCoroutine(CoFadeOut());
        }
    }

    /// <summary>
    /// 合成演出処理終了コールバック
    /// </summary>
    private void OnSceneEndCallback(SceneFlowBase.UserData _userData)
    {
        // Reloads the base from the cache and clears every material list, so the next preview
        // starts empty.
        m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
        m_materialIdList.Clear();
        m_materialFragmentsDataList.Clear();

        m_listFromFragmentsList.Clear();
        m_listFromItemList.Clear();
        m_listFragmentsAndItemLists.Clear();
        m_listItemIdList.Clear();

        HeaderStatus.SyncUserParameter();
        HeaderStatus.EnableGemBuyButton(true);
        HeaderStatus.EnableStaminBuyButton(true);
        m_lastSelectID = 0;
        // Max level for the base's rarity at its current rank. Below it, the base stays selected
        // and material choice restarts. At it, the base is cleared and base choice restarts.
        uint level = Master.FragmentsLimitBreakAccessor.Find((uint)m_baseFragmentsData.Detail.rarity, (uint)m_baseFragmentsData.Rank).max_level;
        if (m_baseFragmentsData.Level != level)  //ランク上限までのとき
        {
            m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_fragmentsBaseId);
            m_combineUI.SetBaseFragmentsData(m_baseFragmentsData);
            m_combineUI.SetCompositionMaterialFromID(m_lastSelectID, (uint)m_listFragmentsAndItemLists.Count);

            m_gaugeExp.setLvNow = false;
            m_gaugeExp.Clear();
            m_gaugeExp.SetExp(m_baseFragmentsData.Exp);
            m_gaugeExp.SetLvCap((uint)m_baseFragmentsData.LevelMax);

            m_itemList.ClearSelect();
            m_itemList.ClearEvents();

            m_fragmentsList.ClearEvents();
            m_fragmentsList.ClearSelect();

            // Changing the main state here also ends the loop of CoFragmentsMarge that is idling
            // in AnimWait.
            SetMainStateMaterialChoice();
        }
        else //ランク上限値に達したとき：ベースを再選択するように促す
        {
            m_baseFragmentsData = null;
            m_combineUI.ResetBaseFragmentsSlot();
            m_combineUI.ResetMaterialFragmentsSlot();

            m_gaugeExp.setLvNow = false;
            m_gaugeExp.Clear();

            SetMainStateBaseChoice();
        }
    }

    /// <summary>
    /// 戻るボタン用
    /// 終了処理
    /// </summary>
    private void OnExitButtonPush()
    {
        // Opened from the fragment detail scene: go to MyPage on its Lab page. Otherwise leave
        // through Exit.
        if (IsParentSceneFragmentsDetail())
        {
            Hashtable sceneArg = new Hashtable();

            sceneArg.Add("defaultPage", MyPage.Page.Lab);

            TransitScene("MyPage", sceneArg);
        }
        else
        {
            Exit();
        }
    }

    /// <summary>
    /// FragmentsDetailsからの画面遷移かどうかを確認
    /// </summary>
    private bool IsParentSceneFragmentsDetail()
    {
        // Matches the parent's scene name exactly against this literal string.
        if (null != parentScene && parentScene.GetSceneName() == "FragmentsDetials")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// サムネイル再ロード
    /// </summary>
    public void ResetMaterialThumbnail()
    {
        // Passed to m_combineUI in Start. Listeners are registered again after the ClearEvents
        // calls in ResetMaterial, and with the merged list now empty every thumbnail is re-enabled
        // and reloaded.
        ResetMaterial();

        if (null != m_fragmentsList)
        {
            m_itemList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
            m_itemList.ItemThumbnailListCreate((_thumbnail, _bSelectState) =>
            {
                SelectItemThumbnail(_thumbnail, _bSelectState);
            });

            m_fragmentsList.onSelect.AddListener((_selectThumb, _bSelectState) => //リスト内のサムネが選択されたときのイベント
            {
                SetThumbnailEvent(_bSelectState, _selectThumb);
            });

            m_fragmentsList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(true);
                    // Sets the flag to true, so the next selection under the cap runs the
                    // re-enable pass once more.
                    m_bLimitChoice = true;
                    _thumb.ReloadDataFromCurrentId();
                }
            });

            m_itemList.ProcessAllThumbnails((_thumb) =>
            {
                if (!m_listFragmentsAndItemLists.Contains(_thumb.serialId))
                {
                    _thumb.SetInteractable(true);
                    m_bLimitChoice = true;
                    _thumb.ReloadDataFromCurrentId();
                }
            });
        }
    }

    /// <summary>
    /// シーンアウトトランジション
    /// </summary>
    /// <returns>待機</returns>
    IEnumerator CoFadeOut()
    {
        // Also registered as the pre-exit process in Awake, so leaving the scene first wipes to
        // black.
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
        yield return ScreenInfo.WaitWipe();
    }

    //------初期化

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // Lists are created before anything can read them, since several methods call Clear
        // without a null check.
        m_idListfromFragmentsList = new List<ulong>();
        m_materialIdList = new List<ulong>();
        m_materialFragmentsDataList = new List<QmaFragmentsData>();
        m_materialItemIdList = new List<uint>();
        m_itemIdListLocal = new List<ulong>();

        // The gauge and the after-status panel are loaded from resource prefabs and placed under
        // their serialized roots without keeping world position.
        GameObject obj = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/ExpGauge.prefab");
        GameObject objBase = Object.Instantiate(obj);
        objBase.transform.SetParent(m_gaugeRoot, false);
        m_gaugeExp = objBase.GetComponent<QMAGaugeExp>();

        GameObject objAfter = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/afterStatus.prefab");
        GameObject objA2= Object.Instantiate(objAfter);
        objA2.transform.SetParent(m_afterStatusRoot, false);
        m_afterStatus = objA2.GetComponent<AfterStatus>();

        m_gaugeExp.setLvNow = false;

        m_limitBreakAfter.gameObject.SetActive(false);
        m_noneObj.SetActive(false);

        m_gaugeExp.Clear();
        // Sets the gauge up as a preview: it shows the level and the remaining exp but plays no
        // level-up effects.
        m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Common);
        m_gaugeExp.SetPreviewMode(true);
        m_gaugeExp.SetDispLevel(true);
        m_gaugeExp.SetDispLestExp(true);
        m_gaugeExp.SetDispPlayLvUp(false);
        m_gaugeExp.SetDispPlayLvUpParam(false);

        // The base initialisation runs after the local setup, and then the exit coroutine and the
        // back-button handler are registered.
        base.Awake();
        CoPreExitUserProcess = CoFadeOut();
        SetBackButtonEvent(OnExitButtonPush);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <returns></returns>
    override protected IEnumerator Start()
    {
        // Gives m_combineUI the material cap and the callbacks for going back to base choice and
        // for resetting thumbnails.
        m_combineUI.SetFragmentsCompositionData(m_materialNumMax, QmaEnums.CompositinMode.FragmentsComposition, SetMainStateBaseChoice, ResetMaterialThumbnail);

        Thumbnail.FragmentsList thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        m_fragmentsList = thumbList;

        // Starts a base list directly. The main coroutine, started below, sees WaitBaseChoice or
        // WaitMaterialChoice on its first pass and stops this one through m_coroutine before
        // starting its own build.
        m_coroutine = StartCoroutine(CreateListFragmentsCombineBase());

        //参照
        SetCompositionState = FragmentsCompositionMainState.Wait;

        //合成決定ボタン
        m_combineButton.Initialize((_result) =>
        {
            OnTapCompositionButton(_result);
        });
        m_combineButton.Button.interactable = false;

        HeaderStatus.SyncUserParameter();
        SetCompositionState = FragmentsCompositionMainState.WaitBaseChoice;

        //シーン遷移用
        Hashtable sceneArg = userData.sceneArg as Hashtable;
        // A fragment passed in the scene argument becomes the base, and the screen opens in
        // material choice.
        if (null != sceneArg && sceneArg.ContainsKey("fragmentsData"))
        {
            m_baseFragmentsData = (QmaFragmentsData)sceneArg["fragmentsData"];
            SetBaseFragmentsInfo(m_baseFragmentsData.SerialId);
            SetCompositionState = FragmentsCompositionMainState.WaitMaterialChoice;
        }

        StartCoroutine(FragmentsCompositionMainCorutine());

        // The base start runs after the main coroutine is already polling the state.
        yield return base.Start();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        // The tutorial window opens only on the first visit to this screen.
        TutorialPopWindow popWindow = new TutorialPopWindow();
        bool bFirst = TutorialPopWindow.isFirstAccess(QmaEnums.TutorialInterruptType.FragmentsMerge);
        if (bFirst)
        {
            popWindow.OpenWindow(QmaEnums.TutorialInterruptType.FragmentsMerge);
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // Only forwards to the base update; all per-frame logic of this screen runs in the
        // coroutines.
        base.Update();
    }
}
