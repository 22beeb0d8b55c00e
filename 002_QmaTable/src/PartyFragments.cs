/*
 * Drives a Unity scene that lists the player's fragments and lets the player browse them, equip
 * one to a character slot, level one up with material fragments, or sell them. Start reads the
 * scene arguments and wires the buttons. It then requests one thumbnail node per cached fragment
 * through asynchronous creation callbacks and starts an endless coroutine that runs one mode
 * coroutine at a time. Each mode coroutine is a per-frame state machine that polls shared flags:
 * m_bCreatePrefubs for a finished node build, m_bRequestWait and m_bRequestSuccess for server
 * replies, and m_dialog with m_bDialogYes for confirmations. Handlers registered on the list view
 * and panels only change the local state or these flags. Changing currentMode ends the running
 * mode so the main loop can start the next one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using GameObjectExtensions;

/// <summary>
/// Serialized references and working fields are declared at the bottom. fragmentsNum,
/// m_fragmentsSerialId and m_charaId are static, so their values are shared by every instance of
/// the scene and outlive any one of them.
/// </summary>
public class PartyFragments : MyPageSceneBase
{
    /// <summary>
    /// Passed in through userData.sceneArg. Start replaces these defaults only when the argument
    /// really is of this type, so without arguments the scene opens in Normal mode on slot 1 for
    /// the default character id.
    /// </summary>
    public class FragmentsSceneArgs
    {
        public QmaEnums.CharaId charaId = default(QmaEnums.CharaId);
        /// <summary>
        /// Sets the first mode. It is also the mode that Normal mode's Select state switches to
        /// once the list is ready.
        /// </summary>
        public FragmentsMode setFragmentsMode = PartyFragments.FragmentsMode.Normal;

        public int targetSlotSet = 1;
        /// <summary>
        /// One-based and matched against the FragmentsSlotIndex values 1 to 4. Any other value
        /// makes GetEquipdFragmentsSerialID return 0 and makes SetFragmentsSerialID write nothing.
        /// </summary>
        public int targetFragmentsSlot = 1;

    }
    private FragmentsSceneArgs m_args = new FragmentsSceneArgs();
    /// <summary>
    /// Because this is static, its value when an instance is constructed sizes LoadFragments and
    /// FragmentsObj. InitialixeFragmentsList resizes both later.
    /// </summary>
    private static int fragmentsNum = 0;
    public GameObject Content;

    public GameObject IconPos;

    /// <summary>
    /// Counts the node-creation callbacks that have arrived since the last UpDateUserData. It is
    /// the array slot where the next arriving node is stored.
    /// </summary>
    private int fragmentsIndex;
    private int spriteIndex;
    /// <summary>
    /// Serial currently in the target slot. It is read when equip mode starts and is compared
    /// against each pick.
    /// </summary>
    private ulong m_equipdFragmentsID;
    private bool isRunning;

    public enum FragmentsMode
    {
        Normal = 0,
        EquipSelect = 1,
        LevelUp = 2,
        Sell = 3,
    }

    /// <summary>
    /// Each mode coroutine checks this in its loop condition and returns once it differs from its
    /// own mode.
    /// </summary>
    private FragmentsMode currentMode;

    /// <summary>
    /// Write-only. Assigning it has the same effect as calling SetFragnmentsMode.
    /// </summary>
    public FragmentsMode fragmentsMode
    {
        set
        {
            SetFragnmentsMode(value);
        }
    }

    /// <summary>
    /// Called once from Start, after the scene arguments are read and before the first
    /// UpDateUserData. The three buttons only change currentMode: level up, sell, and close, which
    /// returns to Normal.
    /// </summary>
    private void InitialixeFragmentsList()
    {
        m_buttonModeLevelUp.onClick.AddListener(() => SetFragnmentsMode(PartyFragments.FragmentsMode.LevelUp));
        m_buttonModeSell.onClick.AddListener(() => SetFragnmentsMode(PartyFragments.FragmentsMode.Sell));
        m_buttonPanelClose.onClick.AddListener(() => SetFragnmentsMode(PartyFragments.FragmentsMode.Normal));

        // FragmentsMainCorutine hides every panel in this array before each mode starts, so a
        // panel shows only while its own mode reactivates it.
        m_objPanels = new GameObject[] { m_panelLevelUp.gameObject, m_panelSell.gameObject };

        // This count is not clamped. UpDateUserData later clamps it to the trunk size, so with 30
        // fragments and a trunk size of 25 the arrays hold 30 entries but only 25 nodes are built.
        fragmentsNum = m_localData.FragmentsList.Count;

        // Array.Resize keeps the existing elements up to the new length and pads any extra slots
        // with null.
        System.Array.Resize<GameObject>(ref FragmentsObj, fragmentsNum);
        System.Array.Resize<FragmentsThumbnailPrefub>(ref LoadFragments, fragmentsNum);

        List<QmaFragmentsData> fragmentsList = ResponseCacheBase<FragmentsCache>.Instance.List;

        IconPos.SetActive(false);

        // モード差し込み.
        fragmentsMode = m_args.setFragmentsMode;
    }
    /// <summary>
    /// Creation callback for one list thumbnail. Nodes are stored in the order the callbacks
    /// arrive, and the node's data is taken from m_localData.FragmentsList at that arrival index
    /// rather than from _fragmentsData.
    /// </summary>
    private void AddFragmentsNode(GameObject assetObj, QmaFragmentsData _fragmentsData)
    {
        LoadFragments[fragmentsIndex] = assetObj.GetComponent<FragmentsThumbnailPrefub>();
        FragmentsObj[fragmentsIndex] = assetObj;
        // Each node stays hidden until a mode's WaitCreate state shows all of them at once through
        // SetDispFragmentsObject.
        FragmentsObj[fragmentsIndex].SetActive(false);

        FragmentsThumbnailPrefub fragmentsNode = FragmentsObj[fragmentsIndex].GetComponent<FragmentsThumbnailPrefub>();
        fragmentsNode.SetData(m_localData.FragmentsList[fragmentsIndex]);

        //カキコミ権を渡す.
        m_fragmentsListView.AddFragments(fragmentsNode);

        // Completion is detected when the callback for the last requested node arrives. Only then are
        // sort, experience, status and equip marks applied, and m_bCreatePrefubs raised for the
        // waiting states.
        if (fragmentsIndex + 1 == fragmentsNum)
        {
            m_bCreatePrefubs = true;

            m_fragmentsListView.SetSort();
            m_fragmentsListView.SetFragmentsNodesExp();
            m_fragmentsListView.SetStatusDispFlag(true);

            m_fragmentsListView.SetStatusInfo();
            m_fragmentsListView.SetEquipdData(m_localData.PartyData);
        }
        // The increment comes after the completion check, so the check compares index + 1 with the
        // count. With fragmentsNum 3, the third callback has index 2 and 2 + 1 == 3 finishes the
        // build. With fragmentsNum 0 no callback arrives, so m_bCreatePrefubs stays false and the
        // WaitCreate states keep waiting.
        fragmentsIndex++;
    }
    /// <summary>
    /// LvUpExp is fixed at 0, so the gauge comes from the fragment's Exp alone. That value is
    /// clamped to 0..100 and then again to 0..1. Exp 0 gives 0, and any Exp of 1 or more gives a
    /// full gauge of 1.
    /// </summary>
    public void SetLevelGauge(FragmentsThumbnailPrefub fragmentsPrefub, QmaFragmentsData data)
    {
        uint LvUpExp = 0;
        uint offsetExp = data.Exp;

        float targetExp = Mathf.Clamp(offsetExp + LvUpExp, 0f, 100f);

        float per = Mathf.Clamp01(targetExp);
        fragmentsPrefub.SetLvGauge(per);
    }

    /// <summary>
    /// Indexes FragmentsObj up to the number of built nodes, so the array must be at least that long when this
    /// runs.
    /// </summary>
    private void SetDispFragmentsObject(bool bDisp)
    {
        // Uses fragmentsNum, not the array length, so only the nodes of the current build are
        // shown or hidden.
        for (int i = 0; i < fragmentsNum; ++i)
        {
            FragmentsObj[i].SetActive(bDisp);
        }

    }
    /// <summary>
    /// Rebuilds the whole list from the fragment cache. It first clears the ready flag and the
    /// arrival counter, so callbacks from this build start at slot 0 and no waiting state proceeds
    /// on the old nodes. It is called at start, after a detail sub scene ends, after a successful
    /// sale and after the level-up animation.
    /// </summary>
    private void UpDateUserData()
    {
        m_bCreatePrefubs = false;
        fragmentsIndex = 0;

        // The possession counter shows the full fragment count against the trunk size, even when
        // the clamp below builds fewer nodes.
        m_fragmentsListView.SetPossessions(m_localData.FragmentsList.Count, (int)m_localData.UserData.FragmentsTrunkSize);
        HeaderStatus.SyncUserParameter();

        fragmentsNum = m_localData.FragmentsList.Count;
        // A count of 0 leaves fragmentsNum at 0. No node is then requested and m_bCreatePrefubs is
        // never raised.
        fragmentsNum = Mathf.Clamp(fragmentsNum, 0, (int)m_localData.UserData.FragmentsTrunkSize);

        List<QmaFragmentsData> fragmentsList = ResponseCacheBase<FragmentsCache>.Instance.List;

        m_fragmentsListView.ClearAllNode();
        for (var i = 0; i < fragmentsNum; ++i)
        {
            var fragmentsData = fragmentsList[i];

			// Creation is asynchronous, and callbacks may arrive after this method returns.
			// AddFragmentsNode therefore counts arrivals itself instead of using i.
			FragmentsThumbnailPrefub.CreateFragmentsNode(fragmentsData, (assetObj, _fragmentsData) =>
			{
				AddFragmentsNode(assetObj, _fragmentsData);
			});
        }
    }

    /// <summary>
    /// Enter and SelectIn share the value 0, so they are the same state.
    /// </summary>
    public enum NormalState
    {
        Enter = 0,
        SelectIn = 0,
        WaitCreate = 1,
        Select = 2,
    }

    /// <summary>
    /// Clears both request flags. Neither branch sets m_bRequestSuccess, and the error strings it
    /// reads go nowhere outside the method.
    /// </summary>
    private void ApiCallbackFragmentsRequest(RequestParameter _parameter)
    {
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMessage = QmaRequest.GetErrorMessage(_parameter);
            return;
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Runs for the lifetime of the scene. Each pass clears the list's selection handlers and hides
    /// the mode panels, then waits for the current mode's coroutine. That coroutine returns only
    /// after currentMode changes, and one more frame passes before the next mode starts.
    /// </summary>
    private IEnumerator FragmentsMainCorutine()
    {
        while (true)
        {
            // Runs before every mode coroutine registers its own handlers on the list view.
            m_fragmentsListView.ClearSelectEvents();
            for (int i = 0; i < m_objPanels.Length; ++i)
            {
                m_objPanels[i].SetActive(false);
            }
            switch (currentMode)
            {
                case FragmentsMode.Normal:
                    {
                        yield return StartCoroutine(CoNormal());
                    }
                    break;
                case FragmentsMode.EquipSelect:
                    {
                        yield return StartCoroutine(CoEquipSelect());
                    }
                    break;
                case FragmentsMode.LevelUp:
                    {
                        yield return StartCoroutine(CoLevelUp());
                    }
                    break;
                case FragmentsMode.Sell:
                    {
                        yield return StartCoroutine(CoSell());
                    }
                    break;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Browse mode. A long tap opens the detail sub scene, whose end callback rebuilds the list.
    /// The ready flag is cleared and the state drops back to WaitCreate so the list is shown again
    /// only after the new nodes arrive.
    /// </summary>
    private IEnumerator CoNormal()
    {
        NormalState state = NormalState.Enter;
        UnityAction<FragmentsThumbnailPrefub> onLongTap = (fragmentsNode) =>
            {
                Hashtable args = new Hashtable();
                args["fragmentsData"] = fragmentsNode.InstanceData;

                AddSubScene("FragmentsDetials", args, OnSceneEndCallback);

                m_bCreatePrefubs = false;

                state = PartyFragments.NormalState.WaitCreate;
            };
        m_fragmentsListView.OnLongTap.AddListener(onLongTap);
        while (currentMode == FragmentsMode.Normal)
        {
            switch (state)
            {
                case NormalState.Enter:
                    {
                        state = NormalState.WaitCreate;
                    }
                    break;
                case NormalState.WaitCreate:
                    {
                        if (m_bCreatePrefubs)
                        {
                            SetDispFragmentsObject(true);
                            m_fragmentsListView.SetInfoMode();
                            state = NormalState.Select;
                        }
                    }
                    break;
                case NormalState.Select:
                    {
                        // Once the nodes are shown, Normal hands over to the mode given in the
                        // scene arguments if that mode differs. For example, arguments with
                        // EquipSelect switch to equip mode on the frame after the list is ready.
                        // The same hand-over happens when the close button returns to Normal.
                        if (currentMode != m_args.setFragmentsMode)
                        {
                            SetFragnmentsMode(m_args.setFragmentsMode);
                        }
                    }
                    break;
            }
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// Enter and SelectIn share 0. APICall and APIWait cover the equip round trip.
    /// </summary>
    public enum EquipState
    {
        Enter = 0,
        SelectIn = 0,
        WaitCreate = 1,
        Select = 2,
        APICall = 3,
        APIWait = 4,
    }

    /// <summary>
    /// Slot numbers start at 1 to match targetFragmentsSlot. LocalData subtracts 1 to index its
    /// four-element serial array.
    /// </summary>
    public enum FragmentsSlotIndex
    {
        FragmentsSlotIndex01 = 1,
        FragmentsSlotIndex02 = 2,
        FragmentsSlotIndex03 = 3,
        FragmentsSlotIndex04 = 4,
    }

    /// <summary>
    /// Equip mode for the slot targetFragmentsSlot of the character m_args.charaId. One pick sets
    /// the new serial, rewrites the static slot array and waits for m_bRequestWait to drop, then
    /// leaves the scene.
    /// </summary>
    private IEnumerator CoEquipSelect()
    {
        EquipState state = EquipState.Enter;

        m_equipdFragmentsID = GetEquipdFragmentsSerialID();

        // Picking the fragment that is already equipped stores 0. Any other pick stores that
        // fragment's serial. In both cases APICall runs on the next loop pass.
        UnityAction<FragmentsThumbnailPrefub> onSingleSelect = (fragmentsNode) =>
            {
                if (m_equipdFragmentsID != fragmentsNode.FragmentsSerialId)
                {
                    changeFragmentsSerialID = fragmentsNode.FragmentsSerialId;
                }
                else
                {
                    changeFragmentsSerialID = 0;
                }

                // 装備する.
                state = EquipState.APICall;
            };

        m_fragmentsListView.OnSingleSelect.AddListener(onSingleSelect);

        UnityAction<FragmentsThumbnailPrefub> onLongTap = (fragmentsNode) =>
            {
                Hashtable args = new Hashtable();
                args["fragmentsData"] = fragmentsNode.InstanceData;

                AddSubScene("FragmentsDetials", args, OnSceneEndCallback);

                m_bCreatePrefubs = false;

                state = PartyFragments.EquipState.WaitCreate;
            };
        m_fragmentsListView.OnLongTap.AddListener(onLongTap);

        while (currentMode == FragmentsMode.EquipSelect)
        {
            switch (state)
            {
                case EquipState.Enter:
                    {
                        state = EquipState.WaitCreate;
                    }
                    break;
                case EquipState.WaitCreate:
                    {
                        // Also requires the list view to be active in the hierarchy, so after a
                        // detail sub scene this state waits until the list is visible again.
                        if (m_bCreatePrefubs && m_fragmentsListView.gameObject.activeInHierarchy)
                        {
                            SetDispFragmentsObject(true);
                            m_fragmentsListView.SetEquipdMode(m_equipdFragmentsID);
                            state = EquipState.Select;
                        }
                    }
                    break;
                case EquipState.Select:
                    {
                        // 待機状態でOnSelect入力を待つ.
                        state = EquipState.Select;

                    }
                    break;
                case EquipState.APICall:
                    {
                        // PartyData builds a fresh array from the character cache on each call. It
                        // is indexed by the integer value of charaId.
                        FragmentsSet fragmentsSerida = m_localData.PartyData[(int)m_args.charaId].GetFragmentsSet();

                        // All four current serials are loaded into the static array first.
                        // SetFragmentsSerialID then changes only the target slot, and the other
                        // three keep their equipped serials.
                        m_localData.fragmentsSerialId_01 = fragmentsSerida.Fragments1Serial;
                        m_localData.fragmentsSerialId_02 = fragmentsSerida.Fragments2Serial;
                        m_localData.fragmentsSerialId_03 = fragmentsSerida.Fragments3Serial;
                        m_localData.fragmentsSerialId_04 = fragmentsSerida.Fragments4Serial;

                        SetFragmentsSerialID();

                        // Set here and cleared by a request callback, each of which sets it false
                        // first. APIWait polls it.
                        m_bRequestWait = true;
                        state = EquipState.APIWait;
                    }
                    break;
                case EquipState.APIWait:
                    {
                        // Leaves the scene as soon as the flag drops, without checking
                        // m_bRequestSuccess.
                        if (!m_bRequestWait)
                        {
                            Exit();
                            state = EquipState.Enter;
                        }
                    }
                    break;
            }
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// Returns the serial equipped in targetFragmentsSlot for the argument character, or 0 when the
    /// slot number is outside 1 to 4.
    /// </summary>
    private ulong GetEquipdFragmentsSerialID()
    {
        ulong equipFragmentsSerialID = 0;

        FragmentsSet charaID = m_localData.PartyData[(int)m_args.charaId].GetFragmentsSet();

        switch (m_args.targetFragmentsSlot)
        {
            case (int)FragmentsSlotIndex.FragmentsSlotIndex01:
                {
                    equipFragmentsSerialID = charaID.Fragments1Serial;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex02:
                {
                    equipFragmentsSerialID = charaID.Fragments2Serial;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex03:
                {
                    equipFragmentsSerialID = charaID.Fragments3Serial;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex04:
                {
                    equipFragmentsSerialID = charaID.Fragments4Serial;
                }
                break;
        }

        return equipFragmentsSerialID;
    }
    /// <summary>
    /// Writes changeFragmentsSerialID into the static slot array at targetFragmentsSlot. The other
    /// slots keep the values APICall loaded.
    /// </summary>
    private void SetFragmentsSerialID()
    {
        switch (m_args.targetFragmentsSlot)
        {
            case (int)FragmentsSlotIndex.FragmentsSlotIndex01:
                {
                    m_localData.fragmentsSerialId_01 = changeFragmentsSerialID;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex02:
                {
                    m_localData.fragmentsSerialId_02 = changeFragmentsSerialID;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex03:
                {
                    m_localData.fragmentsSerialId_03 = changeFragmentsSerialID;
                }
                break;
            case (int)FragmentsSlotIndex.FragmentsSlotIndex04:
                {
                    m_localData.fragmentsSerialId_04 = changeFragmentsSerialID;
                }
                break;
        }
    }
    /// <summary>
    /// On an error reply, shows a Caution dialog with the server message and an OK button.
    /// m_bRequestSuccess stays false on both branches.
    /// </summary>
    private void ApiCallbackFragmentsEquipRequest(RequestParameter _parameter)
    {
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMessage = QmaRequest.GetErrorMessage(_parameter);

            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetTitle(Dialog.Title.Caution);
            dialog.SetMessage(errorMessage);
            dialog.AddButtonSetOK();

            return;
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Enter and SelectBaseIn share 0. The usual flow is Enter, SelectBase, SelectSozaiIn,
    /// SelectListWait, SelectSozai, then the confirm dialog, the request and the animation.
    /// </summary>
    private enum LevelUpState
    {
        Enter = 0,
        SelectBaseIn = 0,
        SelectBase = 1,
        SelectSozaiIn = 2,
        SelectListWait = 3,
        SelectSozai = 4,
        LvUpConfirmDialog = 5,
        LvUpConfirmDialogWait = 6,
        APICall = 7,
        APIWait = 8,
        LvUpAnimIn = 9,
        LvUpAnimWait = 10,
        Dialog = 11,
    }
    /// <summary>
    /// Level-up mode. Handlers for the panel buttons, list selections and the animation's Next
    /// button only change state. The loop yields WaitForEndOfFrame and removes the panel and
    /// animation listeners when the mode ends.
    /// </summary>
    private IEnumerator CoLevelUp()
    {
        LevelUpState state = LevelUpState.Enter;

        m_panelLevelUp.gameObject.SetActive(true);

        UnityAction onLevelUpButtonPush = () =>
            {
                state = PartyFragments.LevelUpState.LvUpConfirmDialog;
            };
        m_panelLevelUp.OnLevelUP.AddListener(onLevelUpButtonPush);

        UnityAction onRemoveAllButtonPush = () =>
            {
                state = LevelUpState.Enter;
            };
        m_panelLevelUp.OnRemoveAll.AddListener(onRemoveAllButtonPush);

        // Picking a base builds a separate thumbnail for the panel asynchronously. The state moves
        // to SelectSozaiIn immediately, not inside the creation callback.
        UnityAction<FragmentsThumbnailPrefub> onSingleSelect = (node) =>
            {
                FragmentsThumbnailPrefub.CreateFragmentsNode(node.InstanceData, (assetObj, _fragmentsData) =>
                {
                    m_panelLevelUp.SetBase(assetObj, _fragmentsData);

                    // Touching the base in the panel returns to Enter, which clears the panel and
                    // starts base selection again.
                    UnityAction onTouchBaseFragments = () =>
                    {
                        m_panelLevelUp.SetBaseFragmentsRemoveButton(false);
                        state = PartyFragments.LevelUpState.Enter;
                    };
                    m_panelLevelUp.OnTouchBaseFragments.AddListener(onTouchBaseFragments);

                    m_fragmentsListView.SetLevelUpBaseNode(_fragmentsData);
                });
                state = PartyFragments.LevelUpState.SelectSozaiIn;
            };
        m_fragmentsListView.OnSingleSelect.AddListener(onSingleSelect);

        // Keeps the panel's material list in step with the list's multi-selection. When the count
        // reaches MultiSelectLimitNum, BatchUnselections turns nodes non-interactive, and dropping
        // one below the limit turns them back on. With a limit of 5, the fifth pick locks them and
        // deselecting down to 4 unlocks them. NeedMagica is recomputed after every change.
        UnityAction<QMAListView.MultiSelectInfo<FragmentsThumbnailPrefub>> onMultiSelect = (info) =>
            {
                var fragmentData = info.selectedNode.InstanceData;
                if (info.selected)
                {
                    m_panelLevelUp.AddSozai(new FragmentsLevelUpPanel.LevelUpFragmentsInfo()
                    {
                        instanceData = info.selectedNode.InstanceData,
                        sprite = info.selectedNode.Icon,
                    });
                    if (info.selectedCount == m_fragmentsListView.MultiSelectLimitNum)
                    {
                        m_fragmentsListView.BatchUnselections(node => { node.Interactive = false; });
                    }
                }
                else
                {
                    m_panelLevelUp.RemoveSozai(info.selectedNode.InstanceData.SerialId);
                    if (info.selectedCount == m_fragmentsListView.MultiSelectLimitNum - 1)
                    {
                        m_fragmentsListView.BatchUnselections(node => { node.Interactive = true; });
                    }
                }
                m_panelLevelUp.NeedMagica = m_panelLevelUp.GetNeedMagica();
            };
        m_fragmentsListView.OnMultiSelect.AddListener(onMultiSelect);

        // Touching a material icon in the panel finds the selected list node with the same serial
        // and removes it from the multi-selection. Nothing happens when no node matches.
        UnityAction<FragmentsLevelUpPanel.LevelUpFragmentsInfo> onIconTouch = (info) =>
            {
                FragmentsThumbnailPrefub[] datas = m_fragmentsListView.GetSelections();
                var result = Array.Find(datas, node => node.FragmentsSerialId == info.instanceData.SerialId);

                if (null != result)
                {
                    m_fragmentsListView.RemoveMultiSelect(result, true);
                }
            };
        m_panelLevelUp.OnIconTouch.AddListener(onIconTouch);

        // After the animation's Next button, the list is rebuilt from the cache and the header is
        // re-enabled. The leveled base is found again by serial and reloaded into the panel with
        // the materials cleared, so another round continues on the same base.
        m_mixAnim.OnClickNext.AddListener(() =>
            {
                UpDateUserData();

                HeaderStatus.SetEnable(true);

                var baseData = m_localData.FragmentsList.Find(data => data.SerialId == m_panelLevelUp.GetBaseData().SerialId);

				FragmentsThumbnailPrefub.CreateFragmentsNode(baseData, (assetObj, _fragmentsData) =>
				{
					m_panelLevelUp.SetBase(assetObj, _fragmentsData);
					m_panelLevelUp.ClearSozai();

					UnityAction onTouchBaseFragments = () =>
					{
						m_panelLevelUp.SetBaseFragmentsRemoveButton(false);
						state = PartyFragments.LevelUpState.Enter;
					};
					m_panelLevelUp.OnTouchBaseFragments.AddListener(onTouchBaseFragments);

					state = PartyFragments.LevelUpState.SelectSozaiIn;
				});
				
			});


        while (currentMode == FragmentsMode.LevelUp)
        {
            switch (state)
            {
                // Full reset: the list goes into level-up mode, the panel is cleared and shows the
                // current magica, the remove button is hidden and the layout animator gets
                // "combine_base".
                case LevelUpState.Enter:
                    {
                        // モード設定.
                        m_fragmentsListView.SetLevelUpMode();

                        m_panelLevelUp.SetUserMagica(m_localData.Magica);
                        m_panelLevelUp.ClearAll();

                        m_panelLevelUp.SetBaseFragmentsRemoveButton(false);

                        m_animatorLayout.SetTrigger("combine_base");

                        state = PartyFragments.LevelUpState.SelectBase;
                    }
                    break;
                // Idle until a single select or a base touch changes the state.
                case LevelUpState.SelectBase:
                    {
                    }
                    break;
                case LevelUpState.SelectSozaiIn:
                    {
                        // Marks the chosen base in the list, clears the animation's thumbnails and
                        // triggers "combine_sozai".
                        m_fragmentsListView.SetLevelUpBaseNode(m_panelLevelUp.GetBaseData());

                        m_mixAnim.ClearFragmentsPrefub();
                        m_animatorLayout.SetTrigger("combine_sozai");

                        state = PartyFragments.LevelUpState.SelectListWait;
                    }
                    break;
                case LevelUpState.SelectListWait:
                    {
                        // Material mode is applied only once the list view is active, with the
                        // base data and LvUpCountMax as the selection cap.
                        if (m_fragmentsListView.gameObject.activeInHierarchy)
                        {
                            m_fragmentsListView.SetLevelUpMaterialMode(m_panelLevelUp.GetBaseData(), m_panelLevelUp.LvUpCountMax);
                            state = PartyFragments.LevelUpState.SelectSozai;
                        }
                    }
                    break;
                case LevelUpState.SelectSozai:
                    {
                        // 素材選択状態.
                    }
                    break;
                case LevelUpState.LvUpConfirmDialog:
                    {
                        // The yes flag is reset before the dialog opens so an earlier answer
                        // cannot carry over. Yes raises it, and No passes a null callback.
                        m_bDialogYes = false;
                        m_dialog = Dialog.CreateWithoutCanvas(m_canvas.gameObject);
                        m_dialog.SetMessage("本当に合成しますか？");
                        m_dialog.AddButtonSetYesNo(() => { m_bDialogYes = true; }, null);
                        state = LevelUpState.LvUpConfirmDialogWait;
                    }
                    break;
                case LevelUpState.LvUpConfirmDialogWait:
                    {
                        // Unity's overloaded bool operator makes !m_dialog true once the dialog
                        // object has been destroyed. The yes flag then decides whether to send or
                        // return to material selection.
                        if (!m_dialog)
                        {
                            if (m_bDialogYes)
                            {
                                state = PartyFragments.LevelUpState.APICall;
                            }
                            else
                            {
                                state = LevelUpState.SelectSozai;
                            }
                        }
                    }
                    break;
                case LevelUpState.APICall:
                    {
                        // Records the base as it is before the level-up for the animation.
                        m_bRequestWait = true;
                        m_mixAnim.SetBaseFragmentsBefore(m_panelLevelUp.GetBaseData());
                        state = PartyFragments.LevelUpState.APIWait;
                    }
                    break;
                case LevelUpState.APIWait:
                    {
                        // On failure the state returns to Enter, which clears the base and
                        // material selection.
                        if (!m_bRequestWait)
                        {
                            // 成功.
                            if (m_bRequestSuccess)
                            {
                                state = LevelUpState.LvUpAnimIn;
                            }
                            else
                            {
                                state = LevelUpState.Enter;
                            }

                        }
                    }
                    break;
                case LevelUpState.LvUpAnimIn:
                    {
                        // 合成情報を取り出す
                        List<Sprite> spriteList = new List<Sprite>();
                        // Collects the sprites of the panel's level-up items into spriteList.
                        List<FragmentsLevelUpPanel.LevelUpFragmentsInfo> lvItems = m_panelLevelUp.GetLvUpItemInfos();
                        for (int i = 0; i < lvItems.Count; ++i)
                        {
                            spriteList.Add(lvItems[i].sprite);
                        }

                        // The "after" data for the animation is looked up in the fragment cache by
                        // the base serial.
                        m_mixAnim.SetBaseFragmentsAfter(ResponseCacheBase<FragmentsCache>.Instance.Find(m_panelLevelUp.GetBaseData().SerialId));
                        m_mixAnim.SetSozaiFragments(m_panelLevelUp.GetSozaiDatas());

                        m_mixAnim.gameObject.SetActive(true);

                        // アニメスタート
                        m_animatorLayout.SetTrigger("combine_start");

                        // The header stays disabled during the animation. The OnClickNext handler
                        // enables it again.
                        HeaderStatus.SetEnable(false);

                        state = LevelUpState.LvUpAnimWait;
                    }
                    break;
                // Idle until OnClickNext moves the state to SelectSozaiIn.
                case LevelUpState.LvUpAnimWait:
                    break;
            }
            yield return new WaitForEndOfFrame();
        }
        // Reached only after currentMode leaves LevelUp.
        m_mixAnim.ClearEvents();
        m_panelLevelUp.ClearEvents();
    }

    /// <summary>
    /// On an error reply, shows a Caution dialog with the code and message on two lines. On success
    /// it reads three values by slash-separated nested paths, and it sets m_bRequestSuccess only
    /// when both cost and is_great are present. cost is only checked for presence.
    /// </summary>
    private void ApiCallbackFragmentsLvUp(RequestParameter _parameter)
    {
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMessage = QmaRequest.GetErrorMessage(_parameter);

            Dialog dialog = DialogManager.Instance.Create();
            dialog.SetTitle(Dialog.Title.Caution);
            dialog.SetMessage(errorCode + "\n" + errorMessage);

            return;
        }
        else
        {
            // 成功
            bool bSuccess = true;
            // 中身見る.
            const string FindExpString = "result/composite_info/cost";
            const string FindGreatString = "result/composite_info/is_great";
            const string FindReward = "result/composite_info/reward_list";

            object costObject = Utils.FindDictionaryValueNested(_parameter.Response, FindExpString);
            object isGreatObject = Utils.FindDictionaryValueNested(_parameter.Response, FindGreatString);
            // The as cast yields null when reward_list is missing or is not an IList.
            System.Collections.IList reward = Utils.FindDictionaryValueNested(_parameter.Response, FindReward)
                as System.Collections.IList;

            if (null == costObject || null == isGreatObject)
            {
                return;
            }
            else
            {
                // Convert.ToBoolean accepts a bool, a number (nonzero is true) or the strings
                // "True" and "False".
                m_mixAnim.SetIsDaiseikou(Convert.ToBoolean(isGreatObject));
                m_mixAnim.SetFragmentsReward(reward);

                m_bRequestSuccess = true;
            }
            return;
        }
    }

    /// <summary>
    /// Enter and SelectIn share 0.
    /// </summary>
    private enum SellState
    {
        Enter = 0,
        SelectIn = 0,
        WaitCreate = 1,
        Select = 2,
        Dialog = 3,
        DialogWait = 4,
        APICall = 5,
        APIWait = 6,
    }
    /// <summary>
    /// Sell mode. The player multi-selects fragments into the sell panel, confirms, and the sale
    /// request runs. On success the list is rebuilt, and either way the mode starts over at Enter.
    /// </summary>
    private IEnumerator CoSell()
    {
        SellState state = SellState.Enter;
        m_panelSell.gameObject.SetActive(true);
        m_panelSell.Clear();

        // Registered as the OnSellMultiSelect method rather than a lambda.
        m_fragmentsListView.OnMultiSelect.AddListener(OnSellMultiSelect);

        UnityAction onSellPushFunc = () =>
        {
            state = SellState.Dialog;
        };
        m_panelSell.OnSell.AddListener(onSellPushFunc);

        // Touching an icon in the sell panel finds the selected list node with the same serial and
        // removes it from the multi-selection.
        UnityAction<FragmentsSellPanel.SellFragmentsInfo> onSellIconClick = (info)=>
            {
                FragmentsThumbnailPrefub[] datas = m_fragmentsListView.GetSelections();
                var result = Array.Find(datas, node => node.FragmentsSerialId == info.serialId);

                if(null != result)
                {
                    m_fragmentsListView.RemoveMultiSelect(result, true);
                }
            };
        m_panelSell.OnSellIconClick.AddListener(onSellIconClick);

        UnityAction onReset = () =>
            {
                m_fragmentsListView.SetSelectAllUnselected();
            };
        // Reset clears every selection in the list.
        m_panelSell.OnReset.AddListener(onReset);

        while (currentMode == FragmentsMode.Sell)
        {
            switch (state)
            {
                case SellState.Enter:
                    {
                        // Waits until the list view is active, then triggers "sell" and clears the
                        // panel. This state is re-entered after every reply, so the panel is
                        // emptied each time.
                        if (m_fragmentsListView.gameObject.activeInHierarchy)
                        {
                            m_animatorLayout.SetTrigger("sell");
                            m_panelSell.Clear();
                            state = SellState.WaitCreate;
                        }
                    }
                    break;
                case SellState.WaitCreate:
                    {
                        // Waits for the current node build to finish before showing the nodes in
                        // sell mode, capped at SellCountMax.
                        if (m_bCreatePrefubs)
                        {
                            SetDispFragmentsObject(true);
                            m_fragmentsListView.SetFragmentsSellMode(m_localData.CharaData, m_panelSell.SellCountMax);
                            state = SellState.Select;
                        }
                    }
                    break;
                case SellState.Select:
                    {
                        // 素材選択状態.
                    }
                    break;
                case SellState.Dialog:
                    {
                        // Same confirmation pattern as level-up: the flag is reset, Yes raises it
                        // and No passes null.
                        m_bDialogYes = false;
                        m_dialog = Dialog.CreateWithoutCanvas(m_canvas.gameObject);
                        m_dialog.SetMessage("本当に売却しますか？");
                        m_dialog.AddButtonSetYesNo(() => { m_bDialogYes = true; }, null);
                        state = SellState.DialogWait;
                    }
                    break;
                case SellState.DialogWait:
                    {
                        if (!m_dialog)
                        {
                            if (m_bDialogYes)
                            {
                                state = SellState.APICall;
                            }
                            else
                            {
                                state = SellState.Select;
                            }
                        }
                    }
                    break;
                case SellState.APICall:
                    {
                        m_bRequestWait = true;
                        // Sends the serials selected in the panel. ApiCallbackFragmentsSell
                        // handles the reply, and the last callback leaves the scene through Exit.
                        GameRequest.Fragments.Sell(m_panelSell.GetSelectFragmentsSerialList(), ApiCallbackFragmentsSell, null, _parameter =>
                            {
                                Exit();
                            });
                        state = SellState.APIWait;
                    }
                    break;
                case SellState.APIWait:
                    {
                        if (!m_bRequestWait)
                        {
                            // 成功
                            if (m_bRequestSuccess)
                            {
                                // Rebuilds only on success. UpDateUserData clears
                                // m_bCreatePrefubs, so WaitCreate waits for the new nodes after
                                // Enter.
                                UpDateUserData();
                            }
                            state = SellState.Enter;
                        }
                    }
                    break;
            }
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// On an error reply, shows a Caution dialog with the code and message. Success is set only
    /// when the reply has a "result" entry that is a Dictionary&lt;string, object&gt;.
    /// </summary>
    private void ApiCallbackFragmentsSell(RequestParameter _parameter)
    {
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMessage = QmaRequest.GetErrorMessage(_parameter);

            Dialog dialog = DialogManager.Instance.Create();
            dialog.SetTitle(Dialog.Title.Caution);
            dialog.SetMessage(errorCode + "\n" + errorMessage);

            return;
        }
        else
        {
            if (_parameter.Response.Contains("result") && _parameter.Response["result"] is Dictionary<string, object>)
            {
                Dictionary<string, object> result = _parameter.Response["result"] as Dictionary<string, object>;
            }
            else
            {
                return;
            }
            m_bRequestSuccess = true;
            return;
        }
    }

    /// <summary>
    /// Mirrors the level-up multi-select for the sell panel. A pick adds the serial, the price cast
    /// to int and the icon, and a deselect removes by the serial cast to uint. The same lock and
    /// unlock around MultiSelectLimitNum applies.
    /// </summary>
    void OnSellMultiSelect(QMAListView.MultiSelectInfo<FragmentsThumbnailPrefub> info)
    {
        if (info.selected)
        {
            m_panelSell.Add(new FragmentsSellPanel.SellFragmentsInfo()
            {
                serialId = info.selectedNode.InstanceData.SerialId,
                price = (int)info.selectedNode.Price,
                sprite = info.selectedNode.Icon
            });
            if (info.selectedCount == m_fragmentsListView.MultiSelectLimitNum)
            {
                m_fragmentsListView.BatchUnselections(node => node.Interactive = false);
            }
        }
        else
        {
            m_panelSell.Remove((uint)info.selectedNode.InstanceData.SerialId);
            if (info.selectedCount == m_fragmentsListView.MultiSelectLimitNum - 1)
            {
                m_fragmentsListView.BatchUnselections(node => node.Interactive = true);
            }
        }
    }
    /// <summary>
    /// Only assigns the mode. The running mode coroutine sees the change on its next loop check and
    /// returns, after which the main loop clears handlers, hides panels and starts the new mode.
    /// </summary>
    void SetFragnmentsMode(FragmentsMode mode)
    {
        currentMode = mode;
    }

    /// <summary>
    /// Called when the detail sub scene ends. The list is rebuilt so any change made there shows.
    /// </summary>
    void OnSceneEndCallback(SceneFlowBase.UserData _userData)
    {
        UpDateUserData();
    }

    /// <summary>
    /// Order matters. The scene arguments are read before InitialixeFragmentsList applies their
    /// mode, and the first build is requested before the main loop starts its mode coroutines.
    /// </summary>
    protected override IEnumerator Start()
    {
        yield return base.Start();

        if (userData.sceneArg != null)
        {
            FragmentsSceneArgs new_args = userData.sceneArg as FragmentsSceneArgs;
            if (new_args != null)
            {
                m_args = new_args;
            }
        }

        m_fragmentsListView.ClearAllNode();

        // The Back button leaves the scene in every mode.
        gameObject.FindChildRecursively("Button_Back").GetComponent<Button>().onClick.AddListener(Exit);

        InitialixeFragmentsList();
        UpDateUserData();

        // The animation stays hidden until LvUpAnimIn activates it.
        m_mixAnim.gameObject.SetActive(false);

        StartCoroutine(FragmentsMainCorutine());
    }

    /// <summary>
    /// Read-through view of the response caches. Each property queries its cache on every access,
    /// and PartyData builds a new array each time.
    /// </summary>
    private class LocalData
    {
        public QmaCharacterInstanceData[] PartyData
        {
            get
            {
                return ResponseCacheBase<CharacterCache>.Instance.List.ToArray();
            }
        }

        private QmaCharacterInstanceData charaData = new QmaCharacterInstanceData();
        public QmaUserInstanceData UserData
        {
            get
            {
                return ResponseCacheBase<UserDataCache>.Instance.Get();
            }
        }
        public QmaCharacterInstanceData CharaData
        {
            get
            {
                // Looks up the character by the static m_charaId, which charaID sets.
                return ResponseCacheBase<CharacterCache>.Instance.Find(m_charaId);
            }
        }

        private List<QmaFragmentsData> fragments = new List<QmaFragmentsData>();
        public List<QmaFragmentsData> FragmentsList
        {
            get
            {
                return ResponseCacheBase<FragmentsCache>.Instance.List;
            }
        }

        uint m_magica = 0;
        public uint Magica
        {
            get
            {
                return ResponseCacheBase<UserDataCache>.Instance.Get().Magica;
            }
        }

        /// <summary>
        /// Slot N maps to index N - 1 of the static m_fragmentsSerialId array, shared by every
        /// LocalData and scene instance.
        /// </summary>
        public ulong fragmentsSerialId_01
        {
            get { return m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex01 - 1]; }
            set { m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex01 - 1] = value; }
        }
        public ulong fragmentsSerialId_02
        {
            get { return m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex02 - 1]; }
            set { m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex02 - 1] = value; }
        }
        public ulong fragmentsSerialId_03
        {
            get { return m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex03 - 1]; }
            set { m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex03 - 1] = value; }
        }
        public ulong fragmentsSerialId_04
        {
            get { return m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex04 - 1]; }
            set { m_fragmentsSerialId[(int)FragmentsSlotIndex.FragmentsSlotIndex04 - 1] = value; }
        }

        public QmaEnums.CharaId charaID
        {
            get
            {
                return m_charaId;
            }
            set
            {
                m_charaId = value;
            }
        }

    }
    /// <summary>
    /// Holds the four slot serials for the equip change: loaded from the character in APICall, then
    /// overwritten at the target slot.
    /// </summary>
    private static ulong[] m_fragmentsSerialId = new ulong[4];

    private static QmaEnums.CharaId m_charaId;

    [SerializeField, NotNull, Header("GameObjects")]
    private Button m_buttonModeLevelUp;
    [SerializeField, NotNull]
    private Button m_buttonModeSell;
    [SerializeField, NotNull]
    private Button m_buttonPanelClose;

    [SerializeField, NotNull]
    private FragmentsList m_fragmentsListView;

    [SerializeField, NotNull]
    private FragmentsLevelUpPanel m_panelLevelUp;

    [SerializeField, NotNull]
    private FragmentsSellPanel m_panelSell;

    [SerializeField, NotNull]
    private Canvas m_canvas;

    [SerializeField, NotNull]
    private Animator m_animatorLayout;

    [SerializeField, NotNull]
    private FragmentsListLevelUpAnim m_mixAnim;

    /// <summary>
    /// Sized from the static fragmentsNum at construction. InitialixeFragmentsList resizes it to
    /// the fragment count.
    /// </summary>
    FragmentsThumbnailPrefub[] LoadFragments = new FragmentsThumbnailPrefub[fragmentsNum];

    private GameObject[] m_objPanels; // ノード下部のメニューパネル.

    private GameObject[] FragmentsObj = new GameObject[fragmentsNum];

    private LocalData m_localData = new LocalData();

    /// <summary>
    /// m_bCreatePrefubs is raised by AddFragmentsNode when the last node arrives, and cleared by
    /// UpDateUserData and by long taps.
    /// </summary>
    bool m_bCreatePrefubs = false;
    /// <summary>
    /// Request handshake: the states set the wait flag, and the callbacks clear it and report
    /// success.
    /// </summary>
    bool m_bRequestWait = false;
    bool m_bRequestSuccess = false;

    bool m_bDialogYes = false;

    /// <summary>
    /// Current confirmation dialog. The dialog-wait states treat a destroyed object as closed.
    /// </summary>
    Dialog m_dialog = null;

    /// <summary>
    /// Serial to put in the target slot, or 0 when the equipped fragment is picked again.
    /// </summary>
    ulong changeFragmentsSerialID = 0;

    /// <summary>
    /// Only forwards to the base Update. All per-frame work runs in the coroutines.
    /// </summary>
    protected override void Update()
    {
        base.Update();
    }
}
