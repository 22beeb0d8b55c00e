/*
 * Runs the world map screen: it chooses the world and the playable dungeons, shows a sequence of
 * unlock notices, and then steps a finite-state machine through dungeon choice, quest choice, an
 * optional pre-quest story and departure confirmation before leaving for stage play. Awake wires
 * the buttons and finds the newest Normal quest. Start registers the states, builds the
 * quest-select panel, reads the scene arguments and sets the first focused and selected dungeon
 * ids. Update then ticks the machine every frame. Each state's Enter starts a coroutine that does
 * the work and ends by calling SetState, and the matching Exit stops that coroutine, so leaving a
 * state cancels its work; the static Args and scenario cache outlive one scene instance, while
 * Result carries the chosen quest to the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using QuestSelect;

namespace WorldMapScene
{
    public class WorldMapMain : MyPageSceneBase
    {
        /// <summary>
        /// Static, so a value assigned through Args survives across scene instances; Start replaces
        /// it when a Hashtable scene argument is present, and OnDestroy resets it to a fresh
        /// SceneArgs so one visit's request does not leak into the next.
        /// </summary>
        static SceneArgs m_args = new SceneArgs();
        public static SceneArgs Args
        {
            set { m_args = value; }

            get { return m_args; }
        }

        /// <summary>
        /// Scenario ids whose pre-quest story has already played; CoStateSceneQuestSelectExecute
        /// skips the story for any id in here, and CoStateSceneStoryExecute adds the id after
        /// playback, so each story plays at most once while this static list lives.
        /// </summary>
        static List<uint> ms_scenarioPlayCache = new List<uint> { };

        // 確定している項目状態
        QmaEnums.DungeonDifficulty m_selectDifficulty = QmaEnums.DungeonDifficulty.Normal;

        [SerializeField, ObjNullChecker.NotNull,Header("GameObjects")] WorldMapScroll              m_worldMapScroll;
        [SerializeField, ObjNullChecker.NotNull          ] Transform                m_parentQuestSelect;
        [SerializeField, ObjNullChecker.NotNull          ] Animator                 m_stageAnimator;
        [SerializeField, ObjNullChecker.NotNull          ] Button                   m_buttonNewestDungeon;
        [SerializeField, ObjNullChecker.NotNull          ] Button                   m_buttonArasuji;
        [SerializeField, ObjNullChecker.NotNull          ] Button                   m_buttonPartyEdit;
        [SerializeField, ObjNullChecker.NotNull          ] Button                   m_buttonZoom;
        [SerializeField, ObjNullChecker.NotNull          ] PinchInOut               m_pinchInOut;

        /// <summary>
        /// Dungeon of the newest Normal quest, or 0 when there is none, in which case the
        /// newest-dungeon button does nothing; the tutorial replaces it with TutorialDungeonId.
        /// </summary>
        uint                       m_newestDungeonId;
        /// <summary>
        /// Dungeon the map centres on when the opening sequence did not scroll, and the one
        /// selected automatically when bDefaultOpen is set.
        /// </summary>
        uint                       m_firstFocusedDungeonId;
        uint                       m_currentWorldId;
        QuestSelect.QuestSelect    m_questSelect;
        /// <summary>
        /// A nonzero value makes StateSelectDungeonExecute move on to SelectQuest;
        /// StateSelectDungeonEnter clears it so a fresh tap is needed.
        /// </summary>
        uint                       m_selectDungeonId;
        /// <summary>
        /// 0 means no quest was chosen in the quest panel, which sends the flow back to dungeon
        /// selection.
        /// </summary>
        uint                       m_selectQuestId;
        /// <summary>
        /// Name and arguments of the sub scene opened by the SceneSubScene state;
        /// StateSceneSubSceneExit clears both after each run.
        /// </summary>
        string                     m_subSceneName;
        object                     m_subSceneArgs;
        /// <summary>
        /// While the tutorial step is active the map shows only this world and enables only this
        /// dungeon.
        /// </summary>
        const uint                 TutorialWorldId   = 10100;
        const uint                 TutorialDungeonId = 10010;
        /// <summary>
        /// Handle of the coroutine started by the Start and SubScene states so their Exit can stop
        /// it; the other states start and stop their coroutines by method name instead.
        /// </summary>
        Coroutine                  m_stateCoroutine;

        /// <summary>
        /// State names are used as string keys for the machine via ToString, so the enum member
        /// names must match what AddState and SetState receive.
        /// </summary>
        enum State
        {
            Start          ,
            SelectDungeon  ,
            SelectQuest    ,
            QuestComfirm   ,
            SceneSubScene  ,
            SceneStory   ,
            Tutorial       ,
            EndToQuest     ,
        }

        FSM.StateMachine m_fsm = new FSM.StateMachine();

        /// <summary>
        /// Multi-touch tag enabled only while in SelectDungeon and disabled again on leaving that
        /// state and in OnDestroy.
        /// </summary>
        const string MultiTouchTag = "WorldMap";

        void Awake()
        {
            base.Awake();

            // The BGM starts here and keeps playing until CoExitWorldMap stops it.
            PlayBgm("BGM_STORY");

            // May return null when no Normal quest exists; the ids then keep their default of 0.
            QmaDungeonInstanceData.QuestData newest_quest_data = DungeonCache.Instance.GetNewestQuestOfDifficulty( QmaEnums.DungeonDifficulty.Normal );
            if( newest_quest_data!=null )
            {
                m_newestDungeonId       = newest_quest_data.DungeonId;   // ひとつめ
                m_firstFocusedDungeonId = m_newestDungeonId;
            }

            // The listener reads m_newestDungeonId at click time, so the tutorial value set later
            // in Start is the one used.
            m_buttonNewestDungeon.onClick.AddListener(() => {
                if(m_newestDungeonId != 0) {
                    m_worldMapScroll.SelectDungeon(m_newestDungeonId);
                }
            });

            // The name must be set before SetState because StateSceneSubSceneEnter reads
            // m_subSceneName when the state starts.
            m_buttonArasuji.onClick.AddListener(() => {
                SoundPlayer.PlaySe("SD_MODE_SELECT");
                m_subSceneName = "WorldMapStory";
                m_fsm.SetState(State.SceneSubScene.ToString());
            });

            // Party editing runs as its own coroutine and not as a state, so it can be opened from
            // the map, the quest panel or the confirmation without leaving the current state.
            m_buttonPartyEdit.onClick.AddListener(() => {
                StartCoroutine("CoGosubEditParty");
            });

            m_buttonZoom.onClick.AddListener(() => {
                SoundPlayer.PlaySe("SD_TEACHER2");
            });

            // Scrolling stays off during the opening sequence; CoStateStartExecute turns it on
            // after the final wipe.
            m_worldMapScroll.SetScrollEnable(false);
        }

        override protected IEnumerator Start()
        {
            // Each FSM.State takes a name plus enter, per-frame execute and exit callbacks; only
            // SelectDungeon has an execute step, and the rest drive themselves through coroutines.
            var stateStart = new FSM.State(
                State.Start.ToString(),
                StateStartEnter,
                null,
                StateStartExit);

            var stateSelectDungeon = new FSM.State(
                State.SelectDungeon.ToString(),
                StateSelectDungeonEnter,
                StateSelectDungeonExecute,
                StateSelectDungeonExit);

            var stateSelectQuest = new FSM.State(
                State.SelectQuest.ToString(),
                StateSceneQuestSelectEnter,
                null,
                StateSceneQuestSelectExit);

            var stateQuestComfirm = new FSM.State(
                State.QuestComfirm.ToString(),
                StateSceneQuestComfirmEnter,
                null,
                StateSceneQuestComfirmExit);

            var stateSceneStory      = new FSM.State(State.SceneStory.ToString(), StateSceneStoryEnter, null, StateSceneStoryExit);
            var stateSceneSubScene = new FSM.State(  State.SceneSubScene.ToString(), StateSceneSubSceneEnter, null, StateSceneSubSceneExit);
            var stateTutorial     = new FSM.State(State.Tutorial.ToString(),     StateTutorialEnter,     null, StateTutorialExit);
            // EndToQuest needs no exit because it ends by leaving the scene.
            var stateEndToQuest   = new FSM.State(State.EndToQuest.ToString(),   StateEndToQuestEnter,   null, null);
            
            m_fsm.AddState(stateStart);
            m_fsm.AddState(stateSelectDungeon);
            m_fsm.AddState(stateSelectQuest);
            m_fsm.AddState(stateQuestComfirm);
            m_fsm.AddState(stateSceneStory);
            m_fsm.AddState(stateSceneSubScene);
            m_fsm.AddState(stateTutorial);
            m_fsm.AddState(stateEndToQuest);
            // All states are added before the first SetState, so the machine can resolve the Start
            // name.
            m_fsm.SetState(State.Start.ToString());

            // クエスト選択シーンの設定
            m_questSelect = QuestSelect.QuestSelect.Create(m_parentQuestSelect);
            // The panel is built hidden and is shown only by the SelectQuest state or the tutorial
            // script.
            m_questSelect.gameObject.SetActive(false);
            m_questSelect.SetActiveDropComplete(false);

            // 出撃確認画面作成
            m_questSelect.CreateDepartureConfirm(m_parentQuestSelect);

            // Each Hashtable key is optional; the casts unbox, so the stored values must be
            // exactly bool, uint and DungeonDifficulty. When a Hashtable is present it replaces
            // m_args completely, dropping anything assigned earlier through Args.
            if (userData.sceneArg != null)
            {
                var hash = userData.sceneArg as Hashtable;
                if (hash != null)
                {
                    m_args = new SceneArgs();
                    if (hash.ContainsKey("openList"))
                        m_args.bDefaultOpen = (bool)hash["openList"];
                    if (hash.ContainsKey("openQuestId"))
                        m_args.defaultOpenQuestId = (uint)hash["openQuestId"];
                    if (hash.ContainsKey("openDifficulty"))
                    {
                        // Also seeds m_selectDifficulty so the quest panel opens on the requested
                        // tab.
                        m_args.defaultOpenTab = (QmaEnums.DungeonDifficulty)hash["openDifficulty"];
                        m_selectDifficulty = m_args.defaultOpenTab;
                    }
                }
            }

            // Tutorial mode pins the map to one world and one playable dungeon and skips the
            // scene-argument selection below.
            if (IsTutorialNow())
            {
                m_currentWorldId = TutorialWorldId;

                m_newestDungeonId = TutorialDungeonId;
                m_firstFocusedDungeonId = m_newestDungeonId;

                // ワールドマップ名表示を更新
                m_worldMapScroll.Initialize(m_currentWorldId);

                // プレイ可能なダンジョン制限
                m_worldMapScroll.SetDungeonEnables(new uint[] { TutorialDungeonId });
            }
            else
            {
                // The world shown is the one that contains the newest dungeon.
                QmaTableTypes.WorldDungeonDetail worldDungeon = Master.WorldDungeonAccessor.FindDungeon(m_newestDungeonId);
                m_currentWorldId = worldDungeon.world_id;

                // ワールドマップ名表示を更新
                m_worldMapScroll.Initialize(m_currentWorldId);

                // プレイ可能なダンジョン制限
                uint[] instances = DungeonCache.Instance.GenerateDungeonUniqList().ConvertAll(_data => _data.DungeonId).ToArray();
                
                m_worldMapScroll.SetDungeonEnables(instances);

                m_worldMapScroll.SetNewestDungeon(m_newestDungeonId);

                // With bDefaultOpen, the first cache entry whose QuestId matches
                // defaultOpenQuestId decides the dungeon; for example a match at index 3 makes
                // entry 3's DungeonId both the selected and the focused dungeon, while no match
                // (index -1) leaves the ids unchanged.
                if ( m_args.bDefaultOpen )
                {
                    List<QmaDungeonInstanceData> quest_list = DungeonCache.Instance.List;
                    int index = quest_list.FindIndex(data => data.QuestId == m_args.defaultOpenQuestId);
                    if ( 0 <= index )
                    {
                        m_selectDungeonId = quest_list[ index ].DungeonId;
                        m_firstFocusedDungeonId = m_selectDungeonId;
                    }
                }
                else
                {
                    m_selectDungeonId = m_newestDungeonId;
                }
            }

            // Waits one frame before Start finishes.
            yield return null;
        }

        override protected void Update()
        {
            base.Update();
            // Ticking the machine here is what runs StateSelectDungeonExecute every frame.
            m_fsm.Update();

            if (Input.GetKeyUp(KeyCode.A))
            {
                // Releasing the A key scrolls the map to the newest dungeon over 1.0 second.
                StartCoroutine(m_worldMapScroll.CoFocusDungeon(m_newestDungeonId, 1.0f));
            }
        }

        void OnDestroy()
        {
            // Resets the shared static arguments and the multi-touch tag so nothing from this
            // scene stays active after it is destroyed.
            m_args = new SceneArgs();
            QmaMultiTouch.Invalid(MultiTouchTag);
        }

        public void Next()
        {
            // Leaves through the MyPage flow straight to stage play.
            ExitWithMyPage(MyPage.NextScene.StagePlay);
        }

        public void Back()
        {
            Exit();
        }

        /// <summary>
        /// パーティーエディットのサブシーン起動
        /// </summary>
        IEnumerator CoGosubEditParty()
        {
            // Wipes to black and waits before pushing the sub scene so the switch is hidden.
            SoundPlayer.PlaySe("SD_MODE_SELECT");

            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false);
            yield return ScreenInfo.WaitWipe();

            bool flag_wait = true;
            // The close callback refreshes the quest panel's party info before releasing the wait,
            // so the panel shows the edited party when the wipe lifts.
            AddSubScene("PartyCreate", null, (SceneFlowBase.UserData _userData)=>
                {
                    m_questSelect.UpdataPartyInfo();
                    flag_wait = false;
                }
            );

            yield return new WaitWhile(() => flag_wait);

            // Wipes back out once the sub scene has closed.
            ScreenInfo.WipeOut();
            yield return ScreenInfo.WaitWipe();
        }

        /// <summary>
        /// ダイアログ演出
        /// </summary>
        void StateStartEnter()
        {
            // The handle is kept so StateStartExit can stop the sequence if the state changes
            // early.
            m_stateCoroutine = StartCoroutine(CoStateStartExecute());
        }

        IEnumerator CoStateStartExecute()
        {
            // The base class start-up runs first, so the opening dialogs only begin after it has
            // completed.
            yield return base.Start();

            bool bMapScrolled = false;
            // The callback reports whether any notice scrolled the map.
            yield return StartCoroutine(CoOpenDialogSequence((bool mapScrolled)=> bMapScrolled = mapScrolled));

            // スクロール演出がなかった場合は最初のダンジョンにフォーカスしておく
            if (bMapScrolled)
            {
                // A notice already moved the map, so the automatic selection of the requested
                // dungeon is dropped to leave the view where the notice put it.
                m_args.bDefaultOpen = false;
            }
            else
            {
                // Otherwise centre on the first focused dungeon and wait a frame so the map
                // settles before the wipe lifts.
                m_worldMapScroll.FocusDungeon( m_firstFocusedDungeonId );
                yield return null;
            }

            ScreenInfo.WipeOut();
            yield return ScreenInfo.WaitWipe();

            m_worldMapScroll.SetScrollEnable( true );

            // The tutorial takes its own state; all other cases go to normal dungeon selection.
            if (IsTutorialNow())
            {
                m_fsm.SetState(State.Tutorial.ToString());
            }
            else
            {
                m_fsm.SetState(State.SelectDungeon.ToString());
            }
        }

        static bool IsTutorialNow()
        {
            // Tutorial mode holds only while the tutorial is unfinished and its current step is
            // MypageToWorldmap; any other step returns false.
            if (TutorialCache.Instance.EndTutorial)
            {
                return false;
            }

            if (TutorialCache.Instance.Step != QmaEnums.TutorialStep.MypageToWorldmap)
            {
                return false;
            }

            return true;
        }

        void StateStartExit()
        {
            if (m_stateCoroutine != null)
            {
                StopCoroutine(m_stateCoroutine);
                m_stateCoroutine = null;
            }
        }

        /// <summary>
        /// ダンジョン選択
        /// </summary>
        void StateSelectDungeonEnter()
        {
            // Cleared so StateSelectDungeonExecute waits for a new pick; the select callback below
            // stores the picked id and turns the select sound back on.
            m_selectDungeonId = 0;

            // Badges are refreshed each time the map becomes interactive, including returns from
            // quest selection or a sub scene.
            m_worldMapScroll.UpdateDungeonBadge();

            m_worldMapScroll.SetOnDungeonSelectEvent((_dungeonId)=>
                {
                    m_selectDungeonId = _dungeonId;
                    m_worldMapScroll.SetSelectSeEnable(true);
                }
            );

            m_buttonArasuji.       interactable = true;
            m_buttonNewestDungeon. interactable = true;

            // 起動直後にリスト表示の指定があれば、SEなしでダンジョンを選択する
            if( m_fsm.GetStatePrev().name==State.Start.ToString() && m_args.bDefaultOpen )
            {
                // Runs only when coming straight from Start with bDefaultOpen set, not on later
                // returns; the sound is muted for this automatic selection and the select callback
                // turns it back on.
                m_worldMapScroll.SetSelectSeEnable( false );
                m_worldMapScroll.SelectDungeon( m_firstFocusedDungeonId );
            }

            // Pinch zoom and multi-touch are enabled only while this state is active.
            QmaMultiTouch.Valid( MultiTouchTag );
            m_pinchInOut.enabled = true;
        }

        void StateSelectDungeonExecute()
        {
            // Any nonzero selection moves on to quest selection on the next tick of the machine.
            if (m_selectDungeonId != 0)
            {
                m_fsm.SetState(State.SelectQuest.ToString());
            }

            // ピンチ操作してる間はworld mapのスクロールをoff
            if (2 <= QMAInput.GetTouchCount())
            {
                m_worldMapScroll.SetScrollEnable(false);
            }
            else
            {
                m_worldMapScroll.SetScrollEnable(true);
            }
        }

        void StateSelectDungeonExit()
        {
            // Reverses what StateSelectDungeonEnter enabled, so the map and its buttons ignore
            // input in every other state.
            QmaMultiTouch.Invalid(MultiTouchTag);
            m_pinchInOut.enabled = false;
            m_buttonArasuji. interactable = false;
            m_buttonNewestDungeon. interactable = false;
        }

        /// <summary>
        /// クエスト選択ダイアログを表示
        /// </summary>
        void StateSceneQuestSelectEnter()
        {
            m_questSelect.gameObject.SetActive(true);
            // Started by name so that StateSceneQuestSelectExit can stop it by the same name.
            StartCoroutine("CoStateSceneQuestSelectExecute");
        }

        IEnumerator CoStateSceneQuestSelectExecute()
        {
            // After a cancel in the confirmation the panel is still open, so initialisation and
            // the opening animation are skipped and selection resumes directly.
            if (!m_questSelect.IsOpened())
            {
                // 選択したクエストに対してサブクエストの取得
                List<QmaDungeonInstanceData> questList = DungeonCache.Instance.Find(m_selectDungeonId);
                // Loads every quest of the chosen dungeon into the panel.
                m_questSelect.Initialize(questList,this);
                m_questSelect.SetOnEditPartyEvent(()=>
                    {
                        StartCoroutine("CoGosubEditParty");
                    }
                );

                yield return m_questSelect.PlayIn();
            }

            QmaDungeonInstanceData selectData = null;
            // A null button means the player backed out; the quest id becomes 0 and the tab falls
            // back to defaultOpenTab.
            yield return m_questSelect.CoStepSelectQuest((QuestButtonBase _selectBtn)=>
                {
                    if(_selectBtn != null)
                    {
                        m_selectQuestId = _selectBtn.instanceData.QuestId;
                        m_selectDifficulty = _selectBtn.Difficulty;
                        selectData = _selectBtn.instanceData;
                    }
                    // 選択されなかった場合は0
                    else
                    {
                        m_selectQuestId = 0;
                        m_selectDifficulty = m_args.defaultOpenTab;
                    }
                },
                m_selectDifficulty
            );
            
            if (m_selectQuestId != 0)
            {
                bool scenarioFlag = false;
                QmaTableTypes.DungeonFloorScenarioDetail scenarioData = Master.DungeonFloorScenarioAccessor.Find(m_selectQuestId, QmaEnums.ScenarioPlayTiming.QuestBefore);
                // The story plays first only when all four hold: a scenario is linked before this
                // quest, the choice is Normal, the quest is not yet cleared on Normal, and the
                // story has not already played; for example picking Hard goes straight to
                // confirmation.
                if (
                    scenarioData.scenario_id != 0 &&
                    m_selectDifficulty == QmaEnums.DungeonDifficulty.Normal &&
                    !selectData.GetQuestData(m_selectDifficulty).Clear &&
                    !ms_scenarioPlayCache.Contains(scenarioData.scenario_id)
                    )
                {
                    scenarioFlag = true;
                }

                if (scenarioFlag)
                {
                    m_fsm.SetState(State.SceneStory.ToString());
                }
                else
                {
                    m_fsm.SetState(State.QuestComfirm.ToString());
                }
            }
            else
            {
                // On backing out the panel plays its closing animation before control returns to
                // the map.
                yield return m_questSelect.PlayOut();
                m_fsm.SetState(State.SelectDungeon.ToString());
            }
        }

        /// <summary>
        /// クエスト選択ダイアログを閉じる
        /// </summary>
        void StateSceneQuestSelectExit()
        {
            StopCoroutine("CoStateSceneQuestSelectExecute");
        }

        /// <summary>
        /// ストーリーサブシーンに移動
        /// </summary>
        void StateSceneStoryEnter()
        {
            StartCoroutine("CoStateSceneStoryExecute");
        }

        IEnumerator CoStateSceneStoryExecute()
        {
            // シナリオ情報の取得
            QmaTableTypes.DungeonFloorScenarioDetail scenarioDetail = Master.DungeonFloorScenarioAccessor.Find(m_selectQuestId, QmaEnums.ScenarioPlayTiming.QuestBefore);
            // Looks up the same pre-quest scenario as the check in quest selection, then its full
            // story data by scenario id.
            QmaTableTypes.QuestScenarioDetail scenarioData = Master.QuestScenarioAccessor.Find(scenarioDetail.scenario_id);
            // Waits for the wipe to sync before switching to the story scene.
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, true);
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

            // シーン起動時にシナリオパラメータを渡す
            Story.Args args = new Story.Args();
            args.questScenarilDetail = scenarioData;
            bool bSceneEnd = false;
            // Stacks the Story scene with the scenario; the flag flips in its close callback and
            // the wait below holds until then.
            yield return co_scene_stack("Story", args, (SceneFlowBase.UserData _userData)=>
                {
                    bSceneEnd = true;
                }
            );
            yield return new WaitWhile(() => !bSceneEnd);
            // The id is recorded only after playback, and the Contains check keeps the cache free
            // of duplicates.
            if (!ms_scenarioPlayCache.Contains(scenarioDetail.scenario_id))
            {
                ms_scenarioPlayCache.Add(scenarioDetail.scenario_id);
            }

            ScreenInfo.WipeOut();
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

            // After the story the flow always continues to the departure confirmation.
            m_fsm.SetState(State.QuestComfirm.ToString());
        }

        /// <summary>
        /// ストーリーシーンを閉じる
        /// </summary>
        void StateSceneStoryExit()
        {
            StopCoroutine("CoStateSceneStoryExecute");
        }

        /// <summary>
        /// クエスト出発確認
        /// </summary>
        void StateSceneQuestComfirmEnter()
        {
            StartCoroutine("CoStateSceneQuestComfirmExecute");
        }

        IEnumerator CoStateSceneQuestComfirmExecute()
        {
            // Finds the quest's cache entry and picks the quest data whose difficulty matches the
            // chosen tab.
            QmaDungeonInstanceData story_data = DungeonCache.Instance.FindQuest(m_selectQuestId);
            var quest_data = story_data.QuestDataList.Find(data => m_selectDifficulty == data.Difficulty);
            m_questSelect.CreateQuestConfirm(story_data, quest_data);
            m_questSelect.DepartureConfirm.gameObject.SetActive(true);
            // The confirmation opens before its edit-party handler is attached.
            yield return m_questSelect.DepartureConfirm.CoPlayIn();
            
            m_questSelect.DepartureConfirm.SetOnEditPartyEvent(()=>
                {
                    StartCoroutine("CoGosubEditParty");
                }
            );

            // 出撃確認
            DepartureConfirm.DepartureConfirm.Result confirmResult = new DepartureConfirm.DepartureConfirm.Result();
            // Waits for the player's answer; the callback keeps the result for the checks below.
            yield return m_questSelect.DepartureConfirm.CoConfirm((DepartureConfirm.DepartureConfirm.Result _result)=>
                {
                    confirmResult = _result;
                }
            );
                        
            // On OK the chosen quest, difficulty and next scene go into Result, which
            // CoExitWorldMap reads through Result.nextScene.
            if (confirmResult.bOk)
            {
                Result.questId    = m_selectQuestId;
                Result.difficulty = m_selectDifficulty;
                Result.nextScene  = MyPage.NextScene.StagePlay;
                m_fsm.SetState(State.EndToQuest.ToString());
            }

            yield return m_questSelect.DepartureConfirm.CoPlayOut();
            
            // On cancel the confirmation is hidden and the flow returns to quest selection, where
            // the still-open panel skips reinitialising.
            if (confirmResult.bCancel)
            {
                m_questSelect.DepartureConfirm.gameObject.SetActive(false);
                m_fsm.SetState(State.SelectQuest.ToString());
            }
        }

        /// <summary>
        /// クエスト出発画面を閉じる
        /// </summary>
        void StateSceneQuestComfirmExit()
        {
            StopCoroutine("CoStateSceneQuestComfirmExecute");
        }

        /// <summary>
        /// サブシーンの実行
        /// </summary>
        void StateSceneSubSceneEnter()
        {
            // Runs whichever sub scene m_subSceneName names, keeping the handle for
            // StateSceneSubSceneExit.
            m_stateCoroutine = StartCoroutine(CoStateSceneStorySummaryExecute());
        }

        IEnumerator CoStateSceneStorySummaryExecute()
        {
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false);
            yield return ScreenInfo.WaitWipe();

            // With no name set, the state only wipes in and out and returns to the map.
            if (m_subSceneName != null)
            {
                bool bSubSceneEnd = false;
                AddSubScene(m_subSceneName, m_subSceneArgs, (_userData)=>
                    {
                        bSubSceneEnd = true;
                    }
                );
                yield return new WaitWhile(() => !bSubSceneEnd);
            }

            ScreenInfo.WipeOut();
            yield return ScreenInfo.WaitWipe();
            // Every sub scene returns to dungeon selection.
            m_fsm.SetState(State.SelectDungeon.ToString());
        }

        void StateSceneSubSceneExit()
        {
            if (m_stateCoroutine != null)
            {
                StopCoroutine(m_stateCoroutine);
            }
            // Clearing the name and arguments means a later entry without a new name opens
            // nothing.
            m_subSceneName = null;
            m_subSceneArgs = null;
        }


        /// <summary>
        /// チュートリアル
        /// </summary>
        void StateTutorialEnter()
        {
            // Centres on the tutorial dungeon and locks the map buttons; the script below drives
            // the rest.
            m_worldMapScroll.FocusDungeon(TutorialDungeonId);
            m_buttonNewestDungeon.interactable = false;
            m_buttonArasuji.interactable = false;

            StartCoroutine("CoStateTutorialExecute");
        }

        IEnumerator CoStateTutorialExecute()
        {
            // チュートリアルスクリプト入手
            TutorialScript ts = TutorialScript.GetInstance();
            ts.Initialize();
            ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial8_1.txt");

            // 選択したクエストに対してサブクエストの取得
            List<QmaDungeonInstanceData> questList = DungeonCache.Instance.List;
            QmaEnums.DungeonDifficulty difficulty = QmaEnums.DungeonDifficulty.Normal;
            // The first cache entry is used as the tutorial quest, and its Normal data fills the
            // confirmation.
            QmaDungeonInstanceData tutorialQuest = questList[0];
            QmaDungeonInstanceData.QuestData questData = tutorialQuest.GetQuestData(difficulty);

            ts.SetCutEndEvent((TutorialScript _ts, int _localCount, int _cutNo) =>
                {
                    switch (_cutNo)
                    {
                        case 801:
                            {
                                m_worldMapScroll.SelectDungeon(TutorialDungeonId);
                                m_questSelect.Initialize(questList, this);
                                m_questSelect.gameObject.SetActive(true);
                                m_questSelect.patchTutorial();
                                // The panel animation is started without waiting so the script
                                // keeps playing.
                                StartCoroutine(m_questSelect.PlayIn());
                                break;
                            }
                    }
                }
            );
            yield return ts.CoPlayCutAll();

            ts.Initialize();
            ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial8_2.txt");
            ts.SetCutEndEvent((TutorialScript _ts, int _localCount, int _cutNo) =>
            {
                switch (_cutNo)
                {
                    case 805:
                        {
                            SoundPlayer.PlaySe("SD_MODE_SELECT");

                            m_questSelect.CreateQuestConfirm(tutorialQuest, questData);
                            m_questSelect.DepartureConfirm.SetOkButtonTutrial();
                            m_questSelect.DepartureConfirm.gameObject.SetActive(true);
                            StartCoroutine(m_questSelect.DepartureConfirm.CoPlayIn());
                            break;
                        }
                }
            }
            );

            yield return ts.CoPlayCutAll();

            ts.Initialize();
            ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial8_3.txt");
            ts.SetCutEndEvent((TutorialScript _ts, int _localCount, int _cutNo) =>
            {
                switch (_cutNo)
                {
                    case 809:
                        {
                            SoundPlayer.PlaySe("SD_YES1");

                            Result.questId    = tutorialQuest.QuestId;
                            // The difficulty comes from the quest's first QuestDataList entry.
                            Result.difficulty = tutorialQuest.QuestDataList[0].Difficulty;
                            Result.nextScene  = MyPage.NextScene.StagePlay;
                            break;
                        }
                }
            }
            );

            yield return ts.CoPlayCutAll();

            // Leaves once all three scripts have finished.
            m_fsm.SetState(State.EndToQuest.ToString());
        }

        void StateTutorialExit()
        {
            StopCoroutine("CoStateTutorialExecute");
        }

        void StateEndToQuestEnter()
        {
            // Started without a stored handle because this state only ends by leaving the scene.
            StartCoroutine( CoExitWorldMap() );
        }

        IEnumerator CoExitWorldMap()
        {
            // A back-key handler that does nothing is registered for the length of the exit wipe,
            // and removed just before leaving, so the back key is ignored during the transition.
            BackKeyManager.Instance.Regist("QuestDecideGuard:" + GetSceneName(), BackKeyEmptyFunction);

            //曲停止
            BgmManager.instance.Stop();
            QmaEnums.TipsType tipsType = QmaEnums.TipsType.StartBattle;
            // While the forced tutorial is unfinished, the loading wipe shows the Tutorial002 tips
            // in place of StartBattle.
            if (!TutorialCache.Instance.EndForceTutorial)
            {
                tipsType = QmaEnums.TipsType.Tutorial002;
            }
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, true, true, tipsType);
            
            // ワイプが終わるのを待つ
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());
            
            BackKeyManager.Instance.Unregist("QuestDecideGuard:" + GetSceneName());
            // Leaves for the scene stored in Result by the confirmation or the tutorial.
            ExitWithMyPage(Result.nextScene);
        }

        /// <summary>
        /// 開封レター,クエスト開放演出
        /// </summary>
        IEnumerator CoOpenDialogSequence(System.Action<bool> actionMapScrolled)
        {
            // Builds one message in three passes over the cache (newly opened dungeons, newly
            // opened difficulties, coming soon), records what was shown in OpenDialogData, saves
            // it once, then shows the message in a dialog and reports through the callback whether
            // the map was scrolled.
            OpenDialogData worldMapOpenData = OpenDialogData.Instance;

            // ダンジョン開放トピックを見せる
            bool bMapScrolled = false;
            bool bDisplayedCongratulation = false;
            var message = new StringBuilder();

            // ストーリー開放
            for (int i = 0; i < DungeonCache.Instance.StoryList.Count; ++i)
            {
                // 開いたダンジョンを確認する
                var dungeonDataOpen = DungeonCache.Instance.StoryList[i];
                // No open record means this dungeon has never been announced.
                var openData = worldMapOpenData.GetOpenData(dungeonDataOpen.DungeonId);
                // ダイアログオープン情報からみて、見せられてないstoryをメッセージ作成
                if (openData == null)
                {
                    QmaTableTypes.WorldDungeonDetail worldDungeon = Master.WorldDungeonAccessor.FindDungeon(dungeonDataOpen.DungeonId);
                    // Only dungeons that have a clear_quest_id get a notice and a scroll; the
                    // others are recorded without a message.
                    if (worldDungeon.clear_quest_id != 0)
                    {
                        // The header line is added once, before the first notice of any pass.
                        if (!bDisplayedCongratulation)
                        {
                            message.AppendLine(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_CLEAR_DUNGEON").str);
                            bDisplayedCongratulation = true;
                        }

                        // メッセージ
                        message.AppendFormat(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_DUNGEON_OPEN").str, worldDungeon.name);
                        message.AppendLine();

                        //ストーリーのフォーカス演出
                        bMapScrolled = true;

                        // The camera starts on the dungeon holding the quest that unlocks this one
                        // (first floor's Normal quest, then its clear_quest_id, then that quest's
                        // dungeon) and then pans to the new dungeon.
                        var floors = Master.DungeonFloorAccessor.FindDungeonFloors(dungeonDataOpen.DungeonId);
                        var newQuest   = Master.DungeonFloorAccessor.Find(dungeonDataOpen.DungeonId, floors[0].quest_id, QmaEnums.DungeonDifficulty.Normal);
                        var clearQuest = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty(newQuest.clear_quest_id, QmaEnums.DungeonDifficulty.Normal);
                        m_selectDungeonId = clearQuest.dungeon_id;
                        m_worldMapScroll.FocusDungeon( clearQuest.dungeon_id );

                        // The first wipe-out reveals the map; then 0.3 s pause, a 0.5 s pan and a
                        // 0.5 s hold are repeated for each newly announced dungeon.
                        ScreenInfo.WipeOut();
                        yield return ScreenInfo.WaitWipe();

                        yield return new WaitForSeconds( 0.3f );
                        yield return StartCoroutine(m_worldMapScroll.CoFocusDungeon(dungeonDataOpen.DungeonId, 0.5f));
                        yield return new WaitForSeconds( 0.5f );
                    }

                    // 登録
                    OpenDialogData.DungeonOpenData newOpenData = new OpenDialogData.DungeonOpenData();
                    newOpenData.dungeonId = dungeonDataOpen.DungeonId;
                    newOpenData.openDifficulty = QmaEnums.DungeonDifficulty.Normal;
                    worldMapOpenData.SetOpenData(newOpenData);
                    worldMapOpenData.SetAllPreviousDungeonOpen(dungeonDataOpen.DungeonId);
                }
            }

            // 難易度開放
            for (int i = 0; i < DungeonCache.Instance.StoryList.Count; ++i)
            {
                // Only dungeons that already have an open record are checked, including those
                // recorded in the first pass.
                var dungeon_data_open = DungeonCache.Instance.StoryList[i];
                var open_data = worldMapOpenData.GetOpenData(dungeon_data_open.DungeonId);
                if (open_data == null)
                    continue;

                foreach (QmaEnums.DungeonDifficulty difficulty in Enum.GetValues(typeof(QmaEnums.DungeonDifficulty)))
                {
                    // Normal is skipped because the first pass covers it; a difficulty is
                    // announced only when it has at least one open quest and is above the recorded
                    // openDifficulty, so with Normal recorded and a Hard quest open, Hard is
                    // announced and recorded.
                    List<QmaDungeonInstanceData.QuestData> quest_datas = dungeon_data_open.GetQuestDatasFilterdDifficulty(difficulty);
                    if (difficulty == QmaEnums.DungeonDifficulty.Normal)
                        continue;

                    if (quest_datas == null)
                        continue;

                    if (!quest_datas.Exists(_questData => _questData.Open))
                        continue;

                    if (difficulty <= open_data.openDifficulty)
                        continue;

                    // 難易度開くやつ
                    if (!bDisplayedCongratulation)
                    {
                        bDisplayedCongratulation = true;
                        // The header names the difficulty one enum value below the opened one and
                        // also focuses the map on that dungeon, but it appears only if no earlier
                        // notice already set bDisplayedCongratulation.
                        message.AppendFormat(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_CLEAR_DIFFICULTY").str, Master.StringAccessor.GetDifficulty((QmaEnums.DungeonDifficulty)(difficulty - 1)));
                        message.AppendLine();

                        m_worldMapScroll.FocusDungeon(dungeon_data_open.DungeonId);
                    }

                    // メッセージ
                    QmaTableTypes.WorldDungeonDetail worldDungeon = Master.WorldDungeonAccessor.FindDungeon(dungeon_data_open.DungeonId);
                    message.AppendFormat(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_DIFFICULTY_OPEN").str, worldDungeon.name, Master.StringAccessor.GetDifficulty(difficulty));
                    message.AppendLine();

                    // 保存しておく
                    open_data.dungeonId = dungeon_data_open.DungeonId;
                    open_data.openDifficulty = difficulty;
                    worldMapOpenData.SetOpenData(open_data);
                }
            }

			// Set when the coming-soon notice is added; it triggers the extra tutorial window
			// after the dialog.
			bool bcalledCommingSoon = false;
            // coming soon
            QmaDungeonInstanceData.QuestData newestQuestData = DungeonCache.Instance.GetNewestQuestOfDifficulty(QmaEnums.DungeonDifficulty.Normal);
            if (newestQuestData != null)
            {
                var comingSoonData = worldMapOpenData.GetCommingSoonData(newestQuestData.DungeonId);
                // The coming-soon notice appears once the newest Normal quest is cleared and only
                // if that dungeon has no coming-soon record yet.
                if (newestQuestData.Clear && comingSoonData == null)
                {
                    m_worldMapScroll.FocusDungeon(newestQuestData.DungeonId);
                    bMapScrolled = true;

                    message.AppendLine(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_COMMING_SOON").str);

                    message.AppendLine();

                    bDisplayedCongratulation = true;

                    bcalledCommingSoon = true;
                    // 登録
                    OpenDialogData.CommingSoonData newComingSoonData = new OpenDialogData.CommingSoonData();
                    newComingSoonData.dungeonId = newestQuestData.DungeonId;
                    // Records the dungeon and all earlier ones as coming-soon shown, so the notice
                    // does not repeat.
                    worldMapOpenData.SetCommingSoonData(newComingSoonData);
                    worldMapOpenData.SetAllPreviousDungeonCommingSoon(newestQuestData.DungeonId);
                }
            }

            // Saved once after all three passes, before the dialog is shown.
            worldMapOpenData.Save();

            // メッセージを見せる
            if (message.Length > 0)
            {
                // The wipe is lifted here only when there is a message; otherwise it stays for
                // CoStateStartExecute to lift.
                ScreenInfo.WipeOut();
                yield return ScreenInfo.WaitWipe();

                bool bCloseDialog = false;
                // The dialog's close callback flips the flag, and the wait below holds the
                // sequence until the player closes it.
                DialogMetisManager.Instance.Create(Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_TITLE").str,
                    message.ToString(),
                    () =>
                    {
                        bCloseDialog = true;
                    },
                    Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_BUTTON").str);

                yield return new WaitWhile(() => !bCloseDialog);
            }

			// tutorial
			if(bcalledCommingSoon)
		     {
		     	// Opens the ChallangeHard tutorial window and waits until its close callback
		     	// clears the flag.
		     	bool bWebViewAlive = true;
                TutorialPopWindow popWindow = new TutorialPopWindow();
                SoundPlayer.PlaySe("SD_MODE_SELECT");
                popWindow.OpenWindow(QmaEnums.TutorialInterruptType.ChallangeHard, () =>
                {
                    bWebViewAlive = false;
		     	});
		     	yield return new WaitWhile(() => bWebViewAlive);
		     }

            // The callback is optional; when given it receives whether any notice moved the map.
            if (null != actionMapScrolled)
            {
                actionMapScrolled(bMapScrolled);
            }
        }
    }
}
