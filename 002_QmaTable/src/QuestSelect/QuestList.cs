/*
 * Builds and drives the quest list for one dungeon, with quests grouped by the three difficulties
 * Normal, Hard and Extreme. Awake pairs each difficulty with its inspector button, check mark and
 * cursor by array index, and wires the difficulty and drop-complete buttons. Initialize destroys
 * any earlier quest buttons and spawns one button per open quest. It then fills per-difficulty
 * drop lists from master data and cached progress, and finally shows the Normal tab.
 * ChangeDifficulty, CheckPower and the selection helpers all read the per-difficulty button lists
 * that Initialize filled. A click on any button is forwarded to the single listener set through
 * SetOnSelectEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static ScrollRectExtensions.Extensions;
using System.Collections.Generic;
using TMPro;

namespace QuestSelect
{
    /// <summary>
    /// クエスト出撃メニュー用クエストリスト
    /// </summary>
    public class QuestList : MonoBehaviour
    {
        #region Field

        // Prefab/Scene側でSetしているUI
        [SerializeField]
        Button[] m_buttonDifficulty;
        /// <summary>
        /// This array and the cursor array below are indexed in step with m_buttonDifficulty: entry
        /// i belongs to the i-th difficulty of m_difficultyList, so each array needs at least three
        /// entries.
        /// </summary>
        [SerializeField]
        GameObject[] m_objDifficultyCheckMark;
        [SerializeField]
        GameObject[] m_objDifficultyCursor;
        [SerializeField]
        ScrollRect m_scrollRect;
        [SerializeField]
        Image m_imageDungeon;
        [SerializeField]
        TextMeshProUGUI m_textDungeonName;
        [SerializeField]
        Button m_buttonOpenDropComplete;
        [SerializeField]
        Button m_buttonBackDropComplete;
        /// <summary>
        /// Receives the dungeon id in Initialize, and the difficulty and three drop lists in
        /// ChangeDifficulty.
        /// </summary>
        [SerializeField]
        QuestDropComplete m_questDropComplete;
        /// <summary>
        /// Shown when the current difficulty's completion reward is in the Complete state and
        /// hidden otherwise; ChangeDifficulty and SetCompleteReceived set it.
        /// </summary>
        [SerializeField]
        GameObject m_objCheck;
        /// <summary>
        /// Shown when the current difficulty's completion reward is in the Received state.
        /// </summary>
        [SerializeField]
        Image m_imageSumi;

        // 選択肢検索用キー
        readonly List<QmaEnums.DungeonDifficulty> m_difficultyList = new List<QmaEnums.DungeonDifficulty>();

        // クエスト選択時に発火する
        readonly QuestSelectEvent m_onSelect = new QuestSelectEvent();

        // クエストリストリスト
        readonly Dictionary<QmaEnums.DungeonDifficulty, List<QuestButtonBase>> m_questListDict = 
            new Dictionary<QmaEnums.DungeonDifficulty, List<QuestButtonBase>>();

        //難易度ボタン情報
        Dictionary<QmaEnums.DungeonDifficulty, Button> m_difficultyButtonDic = 
            new Dictionary<QmaEnums.DungeonDifficulty, Button>();
        Dictionary<QmaEnums.DungeonDifficulty, GameObject> m_difficultyCheckMarkDic = 
            new Dictionary<QmaEnums.DungeonDifficulty, GameObject>();
        Dictionary<QmaEnums.DungeonDifficulty, GameObject> m_difficultyCursorDic =
            new Dictionary<QmaEnums.DungeonDifficulty, GameObject>();

        // 報酬情報
        Dictionary<QmaEnums.DungeonDifficulty, List<DropData>> m_dropListDic = 
            new Dictionary<QmaEnums.DungeonDifficulty, List<DropData>>();
        /// <summary>
        /// All three drop dictionaries are rebuilt for every difficulty on each Initialize;
        /// SetCompleteReceived overwrites the entries of the completion list in place.
        /// </summary>
        Dictionary<QmaEnums.DungeonDifficulty, List<DropData>> m_dropListBossDic = 
            new Dictionary<QmaEnums.DungeonDifficulty, List<DropData>>();
        Dictionary<QmaEnums.DungeonDifficulty, List<DropData>> m_dropListCompleteDic = 
            new Dictionary<QmaEnums.DungeonDifficulty, List<DropData>>();

#pragma warning disable 0414
        /// <summary>
        /// Prefab instantiated once per open quest; it must carry a QuestButtonBase, and CheckPower
        /// also expects a QuestButton on it.
        /// </summary>
        [HeaderAttribute("Assets")]
        [SerializeField]
        GameObject m_objQuestButton;
#pragma warning restore 0414

        //表示中のダンジョンID
        uint m_dungeonId;
        /// <summary>
        /// Dungeon used for the header image and name during the tutorial step handled in
        /// Initialize; the drop lists still use m_dungeonId.
        /// </summary>
        readonly uint TutorialDungeonId = 10010;
        /// <summary>
        /// Tab last accepted by ChangeDifficulty; SelectQuest, SetFocusButton and SelectNewestQuest
        /// search only this difficulty's list.
        /// </summary>
        QmaEnums.DungeonDifficulty m_currentDifficulty;

        #endregion

        #region MonoBehaviour

        void Awake()
        {
            // The order of these three adds fixes which inspector array slot each difficulty uses.
            m_difficultyList.Add(QmaEnums.DungeonDifficulty.Normal);
            m_difficultyList.Add(QmaEnums.DungeonDifficulty.Hard);
            m_difficultyList.Add(QmaEnums.DungeonDifficulty.Extreme);

            for (int i = 0; i < m_difficultyList.Count; i++)
            {
                // Copied into a per-iteration local so each listener captures its own difficulty;
                // capturing i would leave every listener reading the final value 3 and indexing
                // past the list.
                var diff = m_difficultyList[i];
                m_buttonDifficulty[i].onClick.AddListener(() =>
                {
                    SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                    ChangeDifficulty(diff);
                });

                m_difficultyButtonDic.Add(diff, m_buttonDifficulty[i]);
                m_difficultyCheckMarkDic.Add(diff, m_objDifficultyCheckMark[i]);
                m_difficultyCursorDic.Add(diff, m_objDifficultyCursor[i]);
                // These lists are created once here and afterwards only cleared, so every
                // difficulty key always exists for the lookups in ChangeDifficulty, CheckPower and
                // Clear.
                m_questListDict.Add(diff, new List<QuestButtonBase>());
            }
            // Opening the drop-complete panel registers a back-key handler that simulates a click
            // on the panel's back button. That button's own listener unregisters the handler, so
            // the back key and the button close the panel the same way.
            m_buttonOpenDropComplete.onClick.AddListener(() =>
            {
                SoundPlayer.PlaySe("SD_MODE_SELECT");
                SingletonBehaviour<BackKeyManager>.Instance
                    .Regist("QuestDropComplete", () => {
                        m_buttonBackDropComplete.onClick.Invoke();
                    });
            });
            m_buttonBackDropComplete.onClick.AddListener(() =>
            {
                SoundPlayer.PlaySe("SD_TEACHER2");
                SingletonBehaviour<BackKeyManager>.Instance
                    .Unregist("QuestDropComplete");
            });
        }

        #endregion

        /// <summary>
        /// リスト初期化
        /// </summary>
        /// <param name="_dungeonInstanceList">選んだダンジョンのインスタンスリスト</param>
        public void Initialize(List<QmaDungeonInstanceData> _dungeonInstanceList)
        {
            //多重初期化回避用
            Clear();

            //リストが空なら何もしない
            if (_dungeonInstanceList.Count <= 0)
            {
                // An empty list returns after the old buttons are destroyed, so the header, tab
                // interactability and drop lists keep whatever the previous call set.
                return;
            }
            // Only the first instance's DungeonId is read; the drop lists, check marks and
            // drop-complete panel use it for all instances.
            m_dungeonId = _dungeonInstanceList[0].DungeonId;
            m_questDropComplete.DungeonId = m_dungeonId;

            //チュートリアル終わったあとかステップがチュートリアル
            QmaTableTypes.WorldDungeonDetail dungeon;
            // Once the tutorial has ended, or at any step other than MypageToWorldmap, the header
            // shows the real dungeon; during that one step it shows TutorialDungeonId instead.
            if (ResponseCacheBase<TutorialCache>.Instance.EndTutorial ||
                ResponseCacheBase<TutorialCache>.Instance.Step != QmaEnums.TutorialStep.MypageToWorldmap)
            {
                //ダンジョン情報取得
                dungeon = Master.WorldDungeonAccessor.FindDungeon(m_dungeonId);
            }
            else
            {
                //チュートリアル
                dungeon = Master.WorldDungeonAccessor.FindDungeon(TutorialDungeonId);
            }

            //画像差し替え
            if (dungeon.dungeon_id != 0)
            {
                // A lookup that yields dungeon_id 0 skips this, so the image and name keep what
                // they showed before. The icon field is joined into a path under
                // SceneData/MyPage/WorldMap with a .png suffix.
                m_imageDungeon.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/MyPage/WorldMap/" + dungeon.icon + ".png");
                m_textDungeonName.text = dungeon.name;
            }

            // クエストボタン生成
            for (int j = 0; j < _dungeonInstanceList.Count; j++)
            {
                var instanceData = _dungeonInstanceList[j];
                var questList = instanceData.QuestDataList;

                for (int i = 0; i < questList.Count; i++)
                {
                    var questData = questList[i];

                    //フロアオープンはここで弾く
                    if (!questData.Open)
                    {
                        // Closed quests get no button at all, so a difficulty whose quests are all
                        // closed ends up with an empty list and a disabled tab.
                        continue;
                    }

                    // オブジェクト生成
                    var btn = Instantiate(m_objQuestButton);
                    // Passing false for worldPositionStays makes the button take its layout from
                    // the scroll content instead of keeping its prefab world position.
                    btn.transform.SetParent(m_scrollRect.content, false);
                    var ctrl = btn.GetComponent<QuestButtonBase>();

                    // ボタン初期化
                    ctrl.Initialize(instanceData, questData.Difficulty);
                    ctrl.AddOnSelectEvent(OnSelectEvent);
                    // Throws if a quest's difficulty is not one of the three keys added in Awake.
                    m_questListDict[questData.Difficulty].Add(ctrl);
                }
            }

            // ソート
            for (int j = 0; j < m_difficultyList.Count; j++)
            {
                //リストがあるならボタンつける
                if (0 < m_questListDict[m_difficultyList[j]].Count)
                {
                    // A tab is clickable only when its difficulty has at least one open quest;
                    // this is recomputed on every Initialize.
                    m_difficultyButtonDic[m_difficultyList[j]].interactable = true;
                }
                else　//最初はfalse
                {
                    m_difficultyButtonDic[m_difficultyList[j]].interactable = false;
                }
                var questList = m_questListDict[m_difficultyList[j]];
                for (int i = 0; i < questList.Count; i++)
                {
                    // Moving each button to the front in list order reverses that order: buttons
                    // added as A, B, C end up as C, B, A, so the last-added quest sits at the top.
                    // Difficulties are processed as Normal, Hard, Extreme, so in the shared
                    // content Extreme buttons end up before Hard and Normal ones.
                    questList[i].transform.SetAsFirstSibling();
                }

                //ダンジョン報酬リスト
                m_dropListDic[m_difficultyList[j]] = GetDropNormalData(m_dungeonId, m_difficultyList[j]);
                m_dropListBossDic[m_difficultyList[j]] = GetDropBossData(m_dungeonId, m_difficultyList[j]);
                m_dropListCompleteDic[m_difficultyList[j]] = GetDropCompleteData(m_dungeonId, m_difficultyList[j]);
            }

            // Runs after all buttons exist, so each new button gets the current party power. The
            // check-mark step below must also follow the loop above, because it reads
            // m_dropListCompleteDic.
            CheckPower();

            //難易度ごとのCheckMark表示
            SetDifficultyCheckMark(m_dungeonId);

            // Opens the Normal tab; if Normal has no open quests, ChangeDifficulty returns early
            // and the spawned buttons keep their instantiated visibility.
            ChangeDifficulty(QmaEnums.DungeonDifficulty.Normal);
        }

        /// <summary>
        /// 表示難易度変更
        /// </summary>
        /// <param name="_difficulty"></param>
        public void ChangeDifficulty(QmaEnums.DungeonDifficulty _difficulty)
        {
            // A tab with no quests is ignored: the current difficulty, the cursor and the drop
            // panel all stay unchanged.
            var questList = m_questListDict[_difficulty];
            if (questList.Count == 0)
            {
                return;
            }
            m_currentDifficulty = _difficulty;
            m_questDropComplete.Difficulty = _difficulty;

            // オブジェクト切り替え
            for (int i = 0; i < m_difficultyList.Count; i++)
            {
                // Buttons of all three difficulties share one scroll content, so only the chosen
                // difficulty's buttons are activated and all others are hidden.
                bool isActive = _difficulty == m_difficultyList[i];
                var list = m_questListDict[m_difficultyList[i]];
                for (int j = 0; j < list.Count; j++)
                {
                    list[j].gameObject.SetActive(isActive);
                }
            }
            // All cursors are turned off before the chosen one is turned on, so exactly one cursor
            // is visible.
            for (int i = 0; i < m_objDifficultyCursor.Length; i++)
            {
                m_objDifficultyCursor[i].SetActive(false);
            }
            m_difficultyCursorDic[_difficulty].SetActive(true);
            m_questDropComplete.UpdateDropIcons(m_dropListDic[_difficulty], m_dropListBossDic[_difficulty], m_dropListCompleteDic[_difficulty]);
            var dropComp = m_dropListCompleteDic[_difficulty];
            // Each entry overwrites both indicators, so the last entry decides what stays shown,
            // and an empty list leaves both indicators as they were. GetDropCompleteData gives
            // every entry of one difficulty the same state.
            for (int i = 0; i < dropComp.Count; i++)
            {
                if (dropComp[i].complete == QmaEnums.DropCompleteState.Complete)
                {
                    m_objCheck.gameObject.SetActive(true);
                }
                else
                {
                    m_objCheck.gameObject.SetActive(false);
                }

                if (dropComp[i].complete == QmaEnums.DropCompleteState.Received)
                {
                    m_imageSumi.gameObject.SetActive(true);
                }
                else
                {
                    m_imageSumi.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 全ボタンの戦闘力表記チェックを走らせる
        /// </summary>
        public void CheckPower()
        {
            // Party power is the sum of the deck's five status totals, for example 1000 HP + 300
            // ATK + 200 DEF + 150 TEC + 150 MND = 1800. Every button is compared against that one
            // value.
            var hpArray = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Hp);
            var atkArray = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Atk);
            var defArray = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Def);
            var tecArray = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Tec);
            var mndArray = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Mnd);
            uint power = hpArray + atkArray + defArray + tecArray + mndArray;

            foreach (var difficulty in m_questListDict.Keys)
            {
                var questList = m_questListDict[difficulty];
                for (var i = 0; i < questList.Count; i++)
                {
                    // Assumes every quest button object also carries a QuestButton; if it does
                    // not, GetComponent returns null and the call throws.
                    questList[i].GetComponent<QuestButton>().CheckPower(power);
                }
            }
        }

        /// <summary>
        /// 全ボタンの操作可能設定
        /// </summary>
        /// <param name="_interactable">操作可能ならtrue</param>
        public void SetAllButtonInteractable(bool _interactable)
        {
            foreach (var difficulty in m_questListDict.Keys)
            {
                var questList = m_questListDict[difficulty];
                for (var i = 0; i < questList.Count; i++)
                {
                    questList[i].SetButtonInteractable(_interactable);
                }
            }
        }

        /// <summary>
        /// スクロールの有効無効
        /// </summary>
        /// <param name="_enable">有効ならtrue</param>
        public void SetScrollEnable(bool _enable)
        {
            // Only vertical scrolling is toggled; CoStepSelectQuest turns it on while it waits for
            // a choice and off afterwards.
            m_scrollRect.vertical = _enable;
        }

        /// <summary>
        /// 指定したクエストボタンを選択
        /// ルート表示用
        /// </summary>
        public void SelectQuest(uint _questId)
        {
            // Searches only the current difficulty: the first button whose instance has this
            // QuestId is selected as if clicked, and an unknown id does nothing.
            var btnList = m_questListDict[m_currentDifficulty];
            for (var i = 0; i < btnList.Count; i++)
            {
                if (btnList[i].instanceData.QuestId == _questId)
                {
                    btnList[i].SelectButtonInvoke();
                    break;
                }
            }
        }

        public void SetOnSelectEvent(UnityAction<QuestButtonBase> _onSelect)
        {
            // Only one outside listener is kept; each call replaces the previous one.
            m_onSelect.RemoveAllListeners();
            m_onSelect.AddListener(_onSelect);
        }
        void OnSelectEvent(QuestButtonBase _selectedButton)
        {
            // Every quest button click passes through here, so the selection sound plays before
            // the outside listener runs.
            SoundPlayer.PlaySe("SD_MODE_SELECT");
            m_onSelect.Invoke(_selectedButton);
        }

        void SetFocusButton(QuestButtonBase _selectedButton)
        {
            // Scrolls only to buttons of the current difficulty; the easing curve runs from 0 to 1
            // over 0.2 time units.
            var buttonList = m_questListDict[m_currentDifficulty];
            if (buttonList.Contains(_selectedButton))
            {
                StartCoroutine(m_scrollRect.CoStartScroll(
                    _selectedButton.transform,
                    AnimationCurve.EaseInOut(0f, 0f, 0.2f, 1f)
                    ));
            }
        }

        /// <summary>
        /// 最新のクエストを選択状態にする
        /// </summary>
        public void SelectNewestQuest()
        {
            var list = m_questListDict[m_currentDifficulty];
            if (list.Count == 0)
            {
                return;
            }
            // The last-added button is the one that the sibling reversal in Initialize moved to
            // the top of the list.
            var button = list[list.Count - 1];
            // Unity's overloaded null check also catches a button whose object has already been
            // destroyed.
            if(button == null)
            {
                return;
            }
            button.SelectButtonInvoke();
        }

        /// <summary>
        /// 報酬を受け取ったかどうか
        /// </summary>
        /// <param name="_dungeonId"></param>
        /// <param name="_difficulty"></param>
        /// <param name="_drop_id"></param>
        /// <returns></returns>
        bool isRecievedDrop(uint _dungeonId, QmaEnums.DungeonDifficulty _difficulty, uint _drop_id)
        {
            // Returns true when the cached story's reward records for this difficulty contain the
            // drop id; a matching id recorded under another difficulty does not count.
            var storyData = ResponseCacheBase<DungeonCache>.Instance.FindStory(_dungeonId);
            for (int i = 0; i < storyData.RewardDataList.Count; i++)
            {
                if (_difficulty == storyData.RewardDataList[i].Difficulty)
                {
                    for (int j = 0; j < storyData.RewardDataList[i].Drop.Count; j++)
                    {
                        if (_drop_id == storyData.RewardDataList[i].Drop[j])
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// ドロップリストからドロップデータへ
        /// </summary>
        /// <param name="_dropList"></param>
        /// <returns></returns>
        List<DropData> GetDropData(List<QmaTableTypes.DungeonDropDetail> _dropList)
        {
            var retList = new List<DropData>();

            for (int i = 0; i < _dropList.Count; i++)
            {
                //リワードを取得
                var dropDataList = Master.DungeonRewardAccessor.FindByRewardId(_dropList[i].reward_id);
                for (int j = 0; j < dropDataList.Count; j++)
                {
                    var item = Master.DungeonRewardAccessor.Find(dropDataList[j].reward_id, dropDataList[j].no);

                    var isSameFunc = false;
                    // A reward already added under an earlier drop row is skipped. If drop rows 1
                    // and 2 both point at reward group 5, its items appear once, tagged with
                    // drop_id 1.
                    for (int order = 0; order < retList.Count; order++)
                    {
                        if (retList[order].detail.reward_id == item.reward_id &&
                            retList[order].detail.no == item.no)
                        {
                            isSameFunc = true;
                            break;
                        }
                    }
                    if (isSameFunc)
                    {
                        continue;
                    }

                    var dropData = new DropData();
                    dropData.drop_id = _dropList[i].drop_id;
                    dropData.detail = item;
                    dropData.is_received = false;
                    // Entries start unreceived and Uncomplete; the three Get methods below then
                    // fill in the real states.
                    dropData.complete = QmaEnums.DropCompleteState.Uncomplete;
                    retList.Add(dropData);
                }
            }

            return retList;
        }

        /// <summary>
        /// 通常アイテムドロップリスト取得
        /// </summary>
        /// <param name="_dungeonId"></param>
        /// <param name="_difficulty"></param>
        /// <returns></returns>
        List<DropData> GetDropNormalData(uint _dungeonId, QmaEnums.DungeonDifficulty _difficulty)
        {
            var dropList = Master.DungeonDropAccessor.FindDrops(_dungeonId, _difficulty);

            //データに変換する
            var retList = GetDropData(dropList);

            //受け取り状態を格納する
            for (int i = 0; i < retList.Count; i++)
            {
                // The received state comes from the cached story reward records, matched by
                // difficulty and drop id.
                retList[i].is_received = isRecievedDrop(_dungeonId, _difficulty, retList[i].drop_id);
            }

            return retList;
        }

        /// <summary>
        /// ボスアイテムドロップリスト取得
        /// </summary>
        /// <param name="_dungeonId"></param>
        /// <param name="_difficulty"></param>
        /// <returns></returns>
        List<DropData> GetDropBossData(uint _dungeonId, QmaEnums.DungeonDifficulty _difficulty)
        {
            var dropList = Master.DungeonDropAccessor.FindBossDrops(_dungeonId, _difficulty);

            //データに変換する
            var retList = GetDropData(dropList);

            //受け取り状態を格納する
            for (int i = 0; i < retList.Count; i++)
            {
                // Uses the same received check as normal drops, applied to the boss drop rows.
                retList[i].is_received = isRecievedDrop(_dungeonId, _difficulty, retList[i].drop_id);
            }

            return retList;
        }

        /// <summary>
        /// フィールド踏破ドロップリスト取得
        /// </summary>
        /// <param name="_dungeonId"></param>
        /// <param name="_difficulty"></param>
        /// <returns></returns>
        List<DropData> GetDropCompleteData(uint _dungeonId, QmaEnums.DungeonDifficulty _difficulty)
        {
            var dropList = new List<QmaTableTypes.DungeonDropDetail>();
            // Completion rewards have no drop rows of their own, so rows are made up here with
            // drop_id numbered 1, 2, 3 and so on in list order, only to feed GetDropData.
            var completeList = Master.DungeonDropCompleteAccessor.FindList(_dungeonId, _difficulty);
            for (int i = 0; i < completeList.Count; i++)
            {
                QmaTableTypes.DungeonDropDetail drop;
                drop = new QmaTableTypes.DungeonDropDetail();
                drop.reward_id = completeList[i].reward_id;
                drop.drop_id = (uint)(i + 1);
                dropList.Add(drop);
            }

            //データに変換する
            var retList = GetDropData(dropList);

            for (int i = 0; i < retList.Count; i++)
            {
                // Every entry of one dungeon and difficulty gets the same cached completion state;
                // Complete and Received both set is_received, while Uncomplete leaves it false.
                retList[i].complete = ResponseCacheBase<DungeonCache>.Instance.CompleteList.Get(_dungeonId, _difficulty);
                if (retList[i].complete == QmaEnums.DropCompleteState.Complete || retList[i].complete == QmaEnums.DropCompleteState.Received)
                {
                    retList[i].is_received = true;
                }
 
            }

            return retList;
        }

        /// <summary>
        /// 多重初期化回避用クリア関数
        ///  > Initialize
        /// </summary>
        void Clear()
        {
            // Destroys the spawned button objects and empties the lists but keeps the keys, so
            // later lookups by difficulty still succeed.
            foreach (var difficulty in m_questListDict.Keys)
            {
                var questList = m_questListDict[difficulty];
                for (int i = 0; i < questList.Count; i++)
                {
                    Destroy(questList[i].gameObject);
                }
                questList.Clear();
            }
        }

        /// <summary>
        /// チュートリアル情報をたたくとき
        ///  > UpdateTutorial
        /// </summary>
        public void patchTutorial()
        {
            // Hides every difficulty check mark and both completion indicators; nothing shows them
            // again until SetDifficultyCheckMark, ChangeDifficulty or SetCompleteReceived runs.
            foreach (var difficulty in m_questListDict.Keys)
            {
                m_difficultyCheckMarkDic[difficulty].SetActive(false);
            }
            m_imageSumi.gameObject.SetActive(false);
            m_objCheck.SetActive(false);
        }

        /// <summary>
        /// 該当のダンジョンにクエストの難易度ごとのチェックマークを表示
        /// </summary>
        /// <param name="_dungeonId"></param>
        public void SetDifficultyCheckMark(uint _dungeonId)
        {
            //全ての難易度のチェックマークを初期化
            foreach(var difficulty in m_questListDict.Keys)
            {
                // Every mark starts shown, and either test below can hide it, so a mark survives
                // only when both tests pass.
                m_difficultyCheckMarkDic[difficulty].SetActive(true);
            }

            //ダンジョンの情報を取得
            QmaDungeonInstanceStoryData storyData = ResponseCacheBase<DungeonCache>.Instance.FindStory(_dungeonId);
            // Reads quest progress from the cached story, not from the list given to Initialize,
            // so quests that were skipped there as closed still count.
            List<QmaDungeonInstanceData> Data = storyData.DungeonDataList;
            for (int i = 0; i < Data.Count; i++)
            {
                //クエストがあれば
                for (int j = 0; j < Data[i].QuestDataList.Count; j++)
                {
                    //クエスト内のフロアの数分
                    for (int k = 0; k < Data[i].QuestDataList[j].MissionList.Count; k++)
                    {
                        //未クリアならチェックマークを消す
                        if (!Data[i].QuestDataList[j].MissionList[k].Clear)
                        {
                            // A single uncleared mission in any quest of a difficulty hides that
                            // difficulty's mark. For example, two quests whose missions are
                            // cleared/cleared and cleared/uncleared hide it.
                            QmaEnums.DungeonDifficulty diff = Data[i].QuestDataList[j].Difficulty;

                            m_difficultyCheckMarkDic[diff].SetActive(false);

                        }
                    }
                }
            }

            //踏破報酬の回収
            for (int i = 0; i < m_difficultyList.Count; i++)
            {
                // The mark also needs every completion reward of the difficulty to be in the
                // Received state; a difficulty with no completion rewards passes this test.
                var complete = m_dropListCompleteDic[m_difficultyList[i]];
                for (int j = 0; j < complete.Count; j++)
                {
                    if (complete[j].complete != QmaEnums.DropCompleteState.Received)
                    {
                        m_difficultyCheckMarkDic[m_difficultyList[i]].SetActive(false);
                    }
                }
            }

        }

        /// <summary>
        /// 報酬受取後に報酬リストを書き換える
        /// </summary>
        /// <param name="_difficulty"></param>
        public void SetCompleteReceived(QmaEnums.DungeonDifficulty _difficulty)
        {
            //キャッシュ情報書き換え
            ResponseCacheBase<DungeonCache>.Instance.CompleteList.Update(m_dungeonId, _difficulty, QmaEnums.DropCompleteState.Received);

            //保存している情報も書き換え
            var drop = m_dropListCompleteDic[_difficulty];
            // The local entries are changed too, so switching tabs with ChangeDifficulty keeps
            // showing Received without a new Initialize.
            for (int i = 0; i < drop.Count; i++)
            {
                drop[i].complete = QmaEnums.DropCompleteState.Received;
            }

            //ウィンドウに登録
            m_imageSumi.gameObject.SetActive(true);
            // Matches what ChangeDifficulty shows for a Received entry: the received image on and
            // the complete check off.
            m_objCheck.SetActive(false);

        }
    }
}
