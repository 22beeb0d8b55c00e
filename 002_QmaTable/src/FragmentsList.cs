/*
 * Manages a scrolling list of fragment thumbnails built on QMAListViewBase. It fills the sort and
 * filter dropdowns from the enums, reorders nodes by the chosen sort key, and saves that key
 * through QmaSettingFile. It also switches every node between info, equip, level-up, material and
 * sell behaviour. The mode setters adjust the select mode, limits, price/level visibility and
 * per-node button state, and most end with m_intersectNotify.Initialized(). The Equipped flags
 * that material and sell modes read are written only by SetEquipdData, so it must run before those
 * modes can block equipped fragments. m_layoutMode keeps the last layout so mode and filter
 * changes can reapply it to every node.
 */
using UnityEngine;
using UnityEngine.UI;

public class FragmentsList : QMAListView.QMAListViewBase<FragmentsThumbnailPrefub> {

    /// <summary>
    /// Labels for fragmentsSort, looked up by the enum's int value in GetSortName. Entry order must
    /// match the enum declaration order; both hold nine entries.
    /// </summary>
    private static readonly string[] SORT_MODE_NAMES = {
        "なし",
        "レアリティ（高い）",
        "レアリティ（低い）",
        "入手順（早い）",
        "入手順（遅い）",
        "レベル（高い）",
        "レベル（低い）",
        "売却価格（高い）",
        "売却価格（低い）"
    };

    /// <summary>
    /// Labels for fragmentsFilter, looked up by int value in GetFilterName. Both hold twenty-two
    /// entries, with All at index 0.
    /// </summary>
    private static readonly string[] FILTER_MODE_NAMES = {
        "全員",
        "レオン",
        "セリオス",
        "カイル",
        "ラスク",
        "サンダース",
        "タイガ",
        "ユウ",
        "ハルト",
        "リック",
        "ルキア",
        "シャロン",
        "クララ",
        "アロエ",
        "マラリヤ",
        "ユリ",
        "ヤンヤン",
        "リエル",
        "アイコ",
        "メディア",
        "ミュー",
        "マヤ"
    };

    /// <summary>
    /// The order of these values is used three ways: as the index into SORT_MODE_NAMES, as the
    /// dropdown position in Awake, and as the int saved under "fragmentsSortType". Reordering them
    /// changes what a saved value means.
    /// </summary>
    public enum fragmentsSort {
        None,

        RareHigher,
        RareLower,
        GetEarly,
        GetLate,
        LevelHigher,
        LevelLower,
        PriceHigher,
        PriceLower,
    }

    /// <summary>
    /// Values double as indices into FILTER_MODE_NAMES and as dropdown positions. All (0) is the
    /// starting value of m_fragmentsFilter and is the one value that switches filtering off in
    /// SetFilter.
    /// </summary>
    public enum fragmentsFilter {
        All,  //全員

        Leon,  //レオン
        Serious,  //セリオス
        Kaile,  //カイル
        Lask,  //ラスク
        Thanders,  //サンダース
        Taiga,  //タイガ
        Yu,  //ユウ
        Hald,  //ハルト
        Rick,  //リック
        Ruquia,  //ルキア
        Shalon,  //シャロン
        Clala,  //クララ
        Aloe,  //アロエ
        Malariya,  //マラリヤ
        Yuri,  //ユリ
        Yangyang,  //ヤンヤン
        Riel,  //リエル
        Aiko,  //アイコ
        Media,  //メディア
        Myu,  //ミュー
        Maya  //マヤ
    }

    /// <summary>
    /// Large (0) is the initial m_layoutMode. Awake wires buttons only to the first three values,
    /// so SuperSmallSquare is reached only through a direct SetLayoutMode call.
    /// </summary>
    public enum FragmentsLayoutSize {
        Large,
        Small,
        SuperSmall,
        SuperSmallSquare,
    }

    #region ゲームオブジェクト
    /// <summary>
    /// Count label written by both the NumberOfPossessions setter and SetPossessions.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    [Header("GameObjects")]
    private Text m_textNumberOfPossessions;
    [SerializeField, ObjNullChecker.NotNull]
    private Button m_ButtonLarge;
    [SerializeField, ObjNullChecker.NotNull]
    private Button m_ButtonSmall;
    /// <summary>
    /// Awake wires this button to the SuperSmall layout.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Button m_ButtonExSmall;
    /// <summary>
    /// Rewritten by SetFragmentsSort with GetSortName whenever the sort actually changes.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Text m_textSrotMode;
    [SerializeField, ObjNullChecker.NotNull]
    public DropDown m_dropDownSort;
    /// <summary>
    /// Rewritten by SetFilter with GetFilterName. Awake disables the matching dropdown component.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Text m_textFilterMode;
    [SerializeField, ObjNullChecker.NotNull]
    public DropDown m_dropDownFilter;
    [SerializeField, ObjNullChecker.NotNull]
    private Text m_textDispInfoMode;
    [SerializeField, ObjNullChecker.NotNull]
    public DropDown m_dropDownDispInfo;
    /// <summary>
    /// Re-initialized at the end of the mode setters, after node states have been changed.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private ScrollRectIntersectNotifyEx m_intersectNotify;
    #endregion

    #region パラメータ・アクセサ

    [SerializeField]
    [Header("Parameters")]
    int m_numberOfPossessions;
    /// <summary>
    /// Write-only. The value passes through UtilsMath.Clamp with 0 and the current limit as bounds,
    /// so the limit should be set first; changing the limit later does not re-clamp the stored
    /// count or the label.
    /// </summary>
    public int NumberOfPossessions {
        set {
            m_numberOfPossessions =
                UtilsMath.Clamp(value, 0, m_numberOfPossessionsLimit);
            m_textNumberOfPossessions.text = m_numberOfPossessions.ToString();
        }
    }
    [SerializeField]
    int m_numberOfPossessionsLimit;
    /// <summary>
    /// Bounds are 0 and int.MaxValue, so a negative limit is stored as 0.
    /// </summary>
    public int NumberOfPossessionsLimit {
        set { m_numberOfPossessionsLimit =
            UtilsMath.Clamp(value, 0, int.MaxValue);
        }
    }

    /// <summary>
    /// Starts as None. SetFragmentsSort compares against it to skip a repeated request.
    /// </summary>
    fragmentsSort m_sortType;
    /// <summary>
    /// Write-only; assigning routes straight into SetFragmentsSort, including its same-value guard.
    /// </summary>
    public fragmentsSort sortType {
        set { SetFragmentsSort(value); }

    }

    /// <summary>
    /// Starts as All, so a first SetFilter(All) returns at its guard.
    /// </summary>
    fragmentsFilter m_fragmentsFilter;
    public fragmentsFilter FragmentsFilter {
        set { SetFilter(value); }
    }

    /// <summary>
    /// Last layout applied. It is reapplied by the mode setters and SetFilter; it stays Large until
    /// a button or SetLayoutMode call changes it.
    /// </summary>
    FragmentsLayoutSize m_layoutMode;

    #endregion

    /// <summary>
    /// Labels and close callbacks both walk Enum.GetValues in the same order, so dropdown index i
    /// maps to the i-th declared value.
    /// </summary>
    void Awake() {
        // ドロップダウンのラベルを埋める
        m_dropDownSort.Labels.Clear();
        System.Array sortModes = System.Enum.GetValues(typeof(fragmentsSort));
        for(int Index = 0; Index < sortModes.Length; Index++) {
            m_dropDownSort.Labels.Add(GetSortName((fragmentsSort)sortModes.GetValue(Index)));
        }

        // ドロップダウンのUIを初期化
        m_dropDownSort.CloseCallBack = (int index) => {
            // The index the dropdown reports is looked up in the same GetValues array used to
            // build the labels. The nullable cast yields null only if the boxed value is not a
            // fragmentsSort.
            var sortMode =
                System.Enum.GetValues(typeof(fragmentsSort)).GetValue(index) as fragmentsSort?;

            if(sortMode != null) {
                SetFragmentsSort(sortMode.Value);
            }
        };

        // ドロップダウンのラベルを埋める
        m_dropDownFilter.Labels.Clear();
        System.Array filterModes = System.Enum.GetValues(typeof(fragmentsFilter));
        for(int Index = 0; Index < filterModes.Length; Index++) {
            m_dropDownFilter.Labels.Add(GetFilterName((fragmentsFilter)filterModes.GetValue(Index)));
        }

        // ドロップダウンのUIを初期化
        m_dropDownFilter.CloseCallBack = (int index) => {
            // Same lookup as for sorting, against fragmentsFilter; the local keeps the name
            // sortMode.
            var sortMode =
                System.Enum.GetValues(typeof(fragmentsFilter)).GetValue(index) as fragmentsFilter?;

            if(sortMode != null) {
                SetFilter(sortMode.Value);
            }
        };

        // 機能制限中のドロップダウンを無効化する
        m_dropDownFilter.enabled = false;
        m_dropDownDispInfo.enabled = false;

        // イベントセット
        m_ButtonLarge.onClick.AddListener(() => {
            SetLayoutMode(FragmentsLayoutSize.Large);
        });

        // イベントセット
        m_ButtonSmall.onClick.AddListener(() => {
            SetLayoutMode(FragmentsLayoutSize.Small);
        });

        // イベントセット
        m_ButtonExSmall.onClick.AddListener(() => {
            SetLayoutMode(FragmentsLayoutSize.SuperSmall);
        });

        // Runs last so the list starts empty; nodes arrive later through AddFragments.
        ClearAllNode();
    }

    /// <summary>
    /// IsDefined guards the array index. A value cast from a saved int outside the enum, for
    /// example (fragmentsSort)9, gets the fallback label instead of an index exception.
    /// </summary>
    public static string GetSortName(fragmentsSort sort) {
        if(System.Enum.IsDefined(typeof(fragmentsSort), sort)) {
            return SORT_MODE_NAMES[(int)sort];
        } else {
            return "未定義";
        }
    }

    /// <summary>
    /// Same guard as GetSortName, for filter labels.
    /// </summary>
    public static string GetFilterName(fragmentsFilter filter) {
        if(System.Enum.IsDefined(typeof(fragmentsFilter), filter)) {
            return FILTER_MODE_NAMES[(int)filter];
        } else {
            return "未定義";
        }
    }



    /// <summary>
    /// かけら一覧に挿入
    /// </summary>
    /// <param name="node"></param>
    public void AddFragments(FragmentsThumbnailPrefub node) {
        AddNode(node);
    }

    /// <summary>
    /// 表示する所持数の変更
    /// </summary>
    /// <param name="now"></param>
    /// <param name="max"></param>
    public void SetPossessions(int now, int max) {
        // Only the label changes; m_numberOfPossessions and the limit are left untouched. max is
        // bounded below by 0, then now is bounded by 0 and that result, and the value goes through
        // float before ToString.
        int nomMax = UtilsMath.Clamp(max, 0, int.MaxValue);
        float value = UtilsMath.Clamp(now, 0, nomMax);
        m_textNumberOfPossessions.text = value.ToString();
    }

    /// <summary>
    /// かけらレイアウト変更
    /// </summary>
    /// <param name="mode"></param>
    public void SetLayoutMode(FragmentsLayoutSize mode) {
        // Walks Nodes directly rather than through BatchNodes. Storing m_layoutMode afterwards
        // lets later calls pass it back in.
        for(int Index = 0; Index < Nodes.Length; Index++)
        {
            FragmentsThumbnailPrefub node = Nodes[Index] as FragmentsThumbnailPrefub;
            node.LayoutMode = mode;
        }

        m_layoutMode = mode;
    }

    /// <summary>
    /// Sets node.Active, not ButtonEnable.
    /// </summary>
    public void SetButtonEnable(bool bEnable) {
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.Active = bEnable;
            }
        );
    }



    /// <summary>
    /// かけらのステータスアイコンを裏でセットする
    /// </summary>
    public void SetStatusInfo() {
        // Delegates to each node's own SetStatusInfo.
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.SetStatusInfo();
            }
        );
    }

    public void SetStatusDispFlag(bool bFlag) {
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.DispStatusFlag = bFlag;
            }
        );
    }

    #region 各モードのセット
    /// <summary>
    /// かけらのマテリオを見る
    /// </summary>
    public void SetInfoMode() {
        // Display flags come first, then selections are cleared and the layout reapplied. Node
        // buttons, marks and tips are reset before Initialized runs.
        SetSelectMode(QMAListView.eSelectMode.Single);
        SetFragmentsNodesPriceEnable(false);
        SetFragmentsNodesLevelEnable(true);
        SetSelectAllUnselected();
        SetLayoutMode(m_layoutMode);
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                // セットする（選択状態ではない）とき.すべてのノードを通常選択できるようにする.
                node.ButtonEnable = true;
                node.ButtonInteractable = true;
                node.SetSelectedMark(false);
                node.SetTipsText(string.Empty);
                node.Tips = false;
            }
        );

        m_intersectNotify.Initialized();
    }


    /// <summary>
    /// Equip済みかけらを状態表示.
    /// </summary>
    /// <param name="characterData"></param>
    public void SetEquipdData(QmaCharacterInstanceData[] characterData) {
        // Every Equipped flag is cleared first, so fragments no longer in any set lose the flag
        // before the sets are re-marked.
        SetSelectAllUnselected();
        SetFragmentsNodesPriceEnable(false);
        SetFragmentsNodesLevelEnable(true);

        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.Equipped = false;
            }
        );

        //持っているキャラ数がループ回数
        for(var i = 0; i < characterData.Length; i++) {
            // Each character costs up to four matching passes over all nodes. A character with
            // slots (12, 0, 0, 0) triggers one pass, for serial 12.
            var chara = characterData[i];

            {
                FragmentsSet set = chara.GetFragmentsSet();

                // A zero serial means an empty slot and is skipped. If two characters list the
                // same serial, the later character's CharaId is the last one set on that node.
                if(set.Fragments1Serial != 0) {
                    BatchMatchNodes(
                        node => {
                            if(set.Fragments1Serial == node.FragmentsSerialId) {
                                return true;
                            } else {
                                return false;
                            }
                        },
                        (FragmentsThumbnailPrefub node) => {
                            node.Equipped = true;
                            node.SetEquipedChara(chara.CharaId);
                        }
                    );
                }

                if(set.Fragments2Serial != 0) {
                    BatchMatchNodes(
                        node => {
                            if(set.Fragments2Serial == node.FragmentsSerialId) {
                                return true;
                            } else {
                                return false;
                            }
                        },
                        (FragmentsThumbnailPrefub node) => {
                            node.Equipped = true;
                            node.SetEquipedChara(chara.CharaId);
                        }
                    );
                }

                if(set.Fragments3Serial != 0) {
                    BatchMatchNodes(
                        node => {
                            if(set.Fragments3Serial == node.FragmentsSerialId) {
                                return true;
                            } else {
                                return false;
                            }
                        },
                        (FragmentsThumbnailPrefub node) => {
                            node.Equipped = true;
                            node.SetEquipedChara(chara.CharaId);
                        }
                    );
                }

                if(set.Fragments4Serial != 0) {
                    BatchMatchNodes(
                        node => {
                            if(set.Fragments4Serial == node.FragmentsSerialId) {
                                return true;
                            } else {
                                return false;
                            }
                        },
                        (FragmentsThumbnailPrefub node) => {
                            node.Equipped = true;
                            node.SetEquipedChara(chara.CharaId);
                        }
                    );
                }
            }
        }
    }


    /// <summary>
    /// Equipするかけらの選択.
    /// </summary>
    public void SetEquipdMode(ulong ID) {
        // The node whose InstanceData.SerialId equals ID becomes child 0 of its parent transform;
        // if several match, the last one processed ends first. Selection and button states are
        // kept from the previous mode.
        SetSelectMode(QMAListView.eSelectMode.Single);
        SetLayoutMode(m_layoutMode);
        BatchMatchNodes(
            (FragmentsThumbnailPrefub NodefData) => {
                if(ID == NodefData.InstanceData.SerialId) {
                    return true;
                } else {
                    return false;
                }
            },
            (FragmentsThumbnailPrefub nd) => {
                nd.gameObject.transform.SetSiblingIndex(0);
            }
        );
        m_intersectNotify.Initialized();
    }



    /// <summary>
    /// かけらの強化モードにする
    /// </summary>
    public void SetLevelUpMode() {
        // Select mode is Single even though the multi-select limit is raised to int.MaxValue. Tips
        // text is loaded but hidden, and all selected marks are cleared, so SetLevelUpBaseNode has
        // to be called after this method or its marking is undone.
        SetSelectMode(QMAListView.eSelectMode.Single);
        SetMultiSelectLimitNum(int.MaxValue);
        SetFragmentsNodesPriceEnable(false);
        SetFragmentsNodesLevelEnable(true);
        SetInteractableAll(true);
        SetSelectAllUnselected();

        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.Active = true;
                node.ButtonEnable = true;
                node.ButtonInteractable = true;
                node.SetTipsText("ベース選択中");
                node.Tips = false;
                node.SetSelectedMark(false);
            }
        );

        m_intersectNotify.Initialized();
    }

    /// <summary>
    /// かけらの強化モードにする（ベースデータの指定あり+素材選択モード）
    /// </summary>
    public void SetLevelUpBaseNode(QmaFragmentsData baseFragmentsData) {
        // Matches on FragmentsSerialId and sets Interactive, a different property from the
        // ButtonInteractable used elsewhere. The select mode is left unchanged.
        BatchMatchNodes(
            (FragmentsThumbnailPrefub node) => {
                if(baseFragmentsData.SerialId == node.FragmentsSerialId) {
                    return true;
                } else {
                    return false;
                }
            },
            node => {
                node.Interactive = false;
                node.SetSelectedMark(true);
                node.SetTipsText("ベース選択中");
            }
        );

        m_intersectNotify.Initialized();
    }

    public void SetLevelUpMaterialMode(QmaFragmentsData baseFragmentsData, int multiSelectLimitNum) {
        // Price and level visibility are not touched here and keep whatever the previous mode set.
        SetSelectMode(QMAListView.eSelectMode.Multi);
        SetMultiSelectLimitNum(multiSelectLimitNum);
        SetSelectAllUnselected();
        SetLayoutMode(m_layoutMode);
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.Active = true;
                node.ButtonEnable = true;
                node.ButtonInteractable = true;

                // The base node, a locked fragment and an equipped fragment all stay visible
                // (ButtonEnable true) but cannot be pressed. Equipped reflects the last
                // SetEquipdData call.
                if(baseFragmentsData.SerialId == node.InstanceData.SerialId) {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = false;
                } else if(node.InstanceData.Locked) {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = false;
                } else if(node.Equipped) {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = false;
                } else {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = true;
                }
            }
        );
        m_intersectNotify.Initialized();
    }


    /// <summary>
    /// かけらを売却するモードにする
    /// </summary>
    public void SetFragmentsSellMode(QmaCharacterInstanceData charaData, int multiSelectLimitNum) {
        // Shows prices instead of levels and caps multi-selection at multiSelectLimitNum.
        SetSelectMode(QMAListView.eSelectMode.Multi);
        SetFragmentsNodesPriceEnable(true);
        SetFragmentsNodesLevelEnable(false);
        SetMultiSelectLimitNum(multiSelectLimitNum);
        SetLayoutMode(m_layoutMode);
        SetSelectAllUnselected();
        BatchNodes(
            (FragmentsThumbnailPrefub node) => {
                node.Active = true;
                node.ButtonEnable = true;
                node.ButtonInteractable = true;

                // Equipped or locked fragments are shown but not pressable; unlike material mode,
                // there is no base-node check here.
                if(node.Equipped) {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = false;
                } else if(node.InstanceData.Locked) {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = false;
                } else {
                    node.ButtonEnable = true;
                    node.ButtonInteractable = true;
                }
            }
        );
        m_intersectNotify.Initialized();
    }

    /// <summary>
    /// Sets PriceDisp on every node by index.
    /// </summary>
    public void SetFragmentsNodesPriceEnable(bool enable) {
        for(int i = 0; i < Nodes.Length; i++) {
            FragmentsThumbnailPrefub node = Nodes[i] as FragmentsThumbnailPrefub;
            node.PriceDisp = enable;
        }
    }

    /// <summary>
    /// Sets LevelDisp on every node by index.
    /// </summary>
    public void SetFragmentsNodesLevelEnable(bool enable) {
        for(int i = 0; i < Nodes.Length; i++) {
            FragmentsThumbnailPrefub node = Nodes[i] as FragmentsThumbnailPrefub;
            node.LevelDisp = enable;
        }
    }

    private QMAGauge.MultiValueSet[] valueSets = new QMAGauge.MultiValueSet[1];

    /// <summary>
    /// 経験値ゲージを更新
    /// </summary>
    public void SetFragmentsNodesExp() {
        // Each node's gauge receives its own InstanceData.Exp through SetExpGauge.
        for(int i = 0; i < Nodes.Length; ++i){
            FragmentsThumbnailPrefub node = Nodes[i] as FragmentsThumbnailPrefub;
            uint exp = node.InstanceData.Exp;
            uint expMax = node.InstanceData.NeedTotalExpNextLevel;   //自身の経験値+次のレベルまでに必要な経験値＝次のレベルになるための経験値
            uint expMin = node.InstanceData.NeedTotalExpCurrentLevel;    //自身の経験値+現在のレベルになるのに必要だった経験値=ゲージを最初に表示する時の最小値
            valueSets[0].min = expMin;
            valueSets[0].max = expMax;
            valueSets[0].valueFrom = exp;
            valueSets[0].valueTo = exp;
            node.SetExpGauge(exp);
        }
    }

    /// <summary>
    /// ソートを保存から更新
    /// </summary>
    public void SetSort() {
        // Restores the saved sort. For example, a stored 5 parses to LevelHigher; m_sortType is
        // then forced to None so the guard in SetFragmentsSort lets LevelHigher through, relabels
        // and sorts.
        object data = QmaSettingFile.GetInstance().GetSaveData("fragmentsSortType");

        fragmentsSort sortType = m_sortType;

        if(data != null)
        {
            // Parses the value's string form. A non-numeric value throws FormatException, while an
            // out-of-range int casts to an undefined enum value.
            int enumData = int.Parse(data + string.Empty);
            sortType = (fragmentsSort)enumData;
        }

        // If the saved value is None, SetFragmentsSort stops at its guard and the label is not
        // refreshed.
        m_sortType = fragmentsSort.None;
        QmaSettingFile.GetInstance().SetSaveData("fragmentsSortType", (int)sortType);
        QmaSettingFile.GetInstance().Save();

        SetFragmentsSort(sortType);
    }


    #endregion

    /// <summary>
    /// 入力イベントをきれいにする
    /// 挿しかえを画面表示中に行ったとき、お互い意図しないデータが変更される不具合が出た。
    /// </summary>
    public void ClearSelectEvents() {
        // Removes every listener, including ones added by other callers, so each user must re-add
        // its own handlers afterwards.
        OnSingleSelect.RemoveAllListeners();
        OnMultiSelect.RemoveAllListeners();
    }

    /// <summary>
    /// Sets only ButtonInteractable on every node; ButtonEnable and Active are untouched.
    /// </summary>
    public void SetInteractableAll(bool bInteractable) {
        BatchNodes(
      (FragmentsThumbnailPrefub node) => {
          node.ButtonInteractable = bInteractable;
      }
    );
    }

    /// <summary>
    /// かけらの並び順の変更機能.
    /// </summary>
    public void SetFragmentsSort(fragmentsSort sortType) {
        // Requesting the current sort again does nothing; to re-sort with the same key, m_sortType
        // has to be changed first, as SetSort does.
        if(sortType == m_sortType) {
            return;
        }

        m_sortType = sortType;

        m_textSrotMode.text = GetSortName(m_sortType);

        // Every accepted change is saved immediately, so a later SetSort restores it.
        QmaSettingFile.GetInstance().SetSaveData("fragmentsSortType", (int)sortType);
        QmaSettingFile.GetInstance().Save();

        switch(sortType) {
            // No comparison runs, so the order stays as the previous sort left it.
            case fragmentsSort.None:
                break;
            case fragmentsSort.RareHigher:
                // The Higher variants pass obj2 before obj1, reversing the ordering of the
                // matching Lower variants. Rarity and level are cast to uint for the comparison.
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt((uint)obj2.InstanceData.Detail.rarity, (uint)obj1.InstanceData.Detail.rarity);
                    }
                );
                break;
            case fragmentsSort.RareLower:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt((uint)obj1.InstanceData.Detail.rarity, (uint)obj2.InstanceData.Detail.rarity);
                    }
                );
                break;
            case fragmentsSort.GetEarly:
                // GetEarly and GetLate compare GetTime with opposite argument orders, so each is
                // the other's reverse.
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonDatetimeToInt(obj2.InstanceData.GetTime, obj1.InstanceData.GetTime);
                    }
                );
                break;
            case fragmentsSort.GetLate:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonDatetimeToInt(obj1.InstanceData.GetTime, obj2.InstanceData.GetTime);
                    }
                );
                break;
            case fragmentsSort.LevelHigher:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt((uint)obj2.InstanceData.Level, (uint)obj1.InstanceData.Level);
                    }
                );
                break;
            case fragmentsSort.LevelLower:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt((uint)obj1.InstanceData.Level, (uint)obj2.InstanceData.Level);
                    }
                );
                break;
            case fragmentsSort.PriceHigher:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt(obj2.InstanceData.SellPrice, obj1.InstanceData.SellPrice);
                    }
                );
                break;
            case fragmentsSort.PriceLower:
                Sort(
                    (FragmentsThumbnailPrefub obj1, FragmentsThumbnailPrefub obj2) => {
                        return UtilsMath.ComparisonUintToInt(obj1.InstanceData.SellPrice, obj2.InstanceData.SellPrice);
                    }
                );
                break;
            // An undefined value has already been stored and saved above; the nodes are not
            // reordered.
            default:
                break;
        }
    }

    /// <summary>
    /// かけらの絞り込み機能.
    /// </summary>
    public void SetFilter(fragmentsFilter filter) {
        // Returns early for an unchanged filter. Unlike the sort, the filter is not written to
        // QmaSettingFile.
        if(filter == m_fragmentsFilter) {
            return;
        }

        m_fragmentsFilter = filter;

        m_textFilterMode.text = GetFilterName(m_fragmentsFilter);

        bool isEnabled = true;

        // ClearFilter always runs first. All also turns filtering off, while every other value
        // goes straight to SetEnableFilter(true).
        ClearFilter();
        switch(filter) {
            case fragmentsFilter.All:
                ClearFilter();
                isEnabled = false;
                break;
            default:
                break;
        }

        SetEnableFilter(isEnabled);
        // Layout is reapplied after the filter state changes.
        SetLayoutMode(m_layoutMode);
    }

    /// <summary>
    /// Assigns through the sortType setter, which hands the value to SetFragmentsSort; that method
    /// compares it against m_sortType before doing any work.
    /// </summary>
    private void UpdateDisplay() {
        // 各更新を呼び出す.
        sortType = m_sortType;
    }

}
