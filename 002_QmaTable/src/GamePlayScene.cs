/*
 * Runs one quiz-dungeon quest from start to finish, in single play or in multiplayer over a
 * websocket game control, and can resume a quest that was left part-way. SetParameter or
 * SetParameterSingle must be called before Start runs, because Start reads the party and the
 * resume data they set up. Start loads the stage scene, then sets up the players, skill gauges,
 * charge skills, HP and background. It replays the room random seed for a resumed run, then starts
 * the normal scenario or one of the two tutorial scenarios. The scenario takes each room in turn,
 * runs its battle or event scene, and copies the results into BattleResumeData so the quest can
 * resume. EndProcess then fills GamePlaySceneOutput, unloads the scenes loaded after this one and
 * exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Xml;

using QmaEnums;

using MiniJSON;

[ExecuteInEditMode]
public class GamePlayScene : SceneFlowBase
{
    /// <summary>
    /// Found in Start only after the GamePlayStage scene is loaded, so it is null before then. This
    /// is why UpdateFukidashi and UpdateWindow return early while it is unset.
    /// </summary>
    private GamePlayStage m_Stage;
    private GameSkillGaugeControl m_SkillGaugeControl;
    private SkillGramManager m_SkillGramManager;
    private GamePlayEffect m_GamePlayEffect;
    private GameBgmManager m_BgmManager;
    private BattleVoice m_BattleVoice;
    private GamePlayResource m_GamePlayResource;
    private BuffIcon.GameBuffIconManager m_GameBuffIconManager;
    /// <summary>
    /// Source of AI units, which only the multiplayer host creates in UpdateCom.
    /// </summary>
    private BattleUnitComManager m_ComManager;
    /// <summary>
    /// Both COM lists are indexed by origin index and hold Const.Party.MemberMax slots. They are
    /// created only in Awake when a QmaWsGameControl exists, so they stay null in single play.
    /// </summary>
    private List<BattleUnitCom> m_ComList;
    /// <summary>
    /// True once a member's slot has been switched to computer control. A slot never goes back to
    /// false in this class.
    /// </summary>
    private List<bool> m_IsComList;
    /// <summary>
    /// Set after the room loop ends so that UpdateCom stops changing members to COM during the
    /// ending sequence.
    /// </summary>
    private bool m_bQuestFinish;

    public GamePlayStage stage
    {
        get { return m_Stage; }
    }
    public GameSkillGaugeControl skillGauge
    {
        get { return m_SkillGaugeControl; }
    }
    public SkillGramManager skillGramManager
    {
        get { return m_SkillGramManager; }
    }
    public GamePlayEffect playEffect
    {
        get { return m_GamePlayEffect; }
    }
    public GameBgmManager bgmManager
    {
        get
        {
            return m_BgmManager;
        }
    }
    public BattleVoice battleVoice
    {
        get
        {
            return m_BattleVoice;
        }
    }
    public BuffIcon.GameBuffIconManager buffIconManager
    {
        get { return m_GameBuffIconManager; }
    }

    public BattleParty party
    {
        get
        {
            return m_Party;
        }
    }

    /// <summary>
    /// Reads the multiplayer COM list by origin index. A slot is null until the host has created an
    /// AI for it.
    /// </summary>
    public BattleUnitCom GetCom(int idxOrigin)
    {
        return m_ComList[idxOrigin];
    }

    public bool IsCom(int idxOrigin)
    {
        return m_IsComList[idxOrigin];
    }

    /// <summary>
    /// Counts the origin slots marked as COM. For example, flags {false, true, true, false} give 2.
    /// </summary>
    public int GetComCount()
    {
        int count = 0;
        for (int i = 0; i < m_IsComList.Count; i++)
        {
            if (m_IsComList[i])
            {
                count++;
            }
        }
        return count;
    }

    public GameStatus playerStatus
    {
        get { return m_PlayerStatus; }
    }
    public GameStatus enemyStatus
    {
        get { return m_EnemyStatus; }
    }
    public GameEnemyAttackTimer enemyAttackTimer
    {
        get { return m_EnemyAttackTimer; }
    }
    public GameObject enemyWeakAttribute
    {
        get { return m_ObjEnemyWeakAttribute; }
    }
    public CoinManager coinManager
    {
        get { return m_CoinManager; }
    }
    public GameEventFlyText battleLogFlyText
    {
        get { return m_ObjBattleLogFlyText; }
    }
    public BattleRewardItemManager rewardItemManager
    {
        get { return m_ObjRewardItemManager; }
    }
    public GameChainInfo chainInfo
    {
        get { return m_ObjChainInfo; }
    }
    public GameFooter footer
    {
        get { return m_ObjFooter; }
    }
    public GameSerif serif
    {
        get { return m_ObjSerif; }
    }

    [HeaderAttribute("UI")]
    [SerializeField] public Transform transInfo;
    [SerializeField] public Canvas canvas;
    [SerializeField] private GameStatus m_PlayerStatus;
    [SerializeField] private GameStatus m_EnemyStatus;
    [SerializeField] private GameEnemyAttackTimer m_EnemyAttackTimer;
    [SerializeField] private GameObject m_ObjEnemyWeakAttribute;
    [SerializeField] private Image m_ImgEnemyAttribute;
    [SerializeField] private TextMeshProUGUI m_TxtRoomTitle;
    [SerializeField] private TextMeshProUGUI m_TxtBattleMode;
    [SerializeField] private CoinManager m_CoinManager;
    [SerializeField] private GameEventFlyText m_ObjBattleLogFlyText;
    [SerializeField] private BattleRewardItemManager m_ObjRewardItemManager;
    [SerializeField] private GameChainInfo m_ObjChainInfo;
    [SerializeField] private GameFooter m_ObjFooter;
    [SerializeField] private GameSerif m_ObjSerif;

    [HeaderAttribute("prefab")]
    [SerializeField] private GameObject skillWaitEffect;
    [SerializeField] private GameObject dungeonClearEffect;

    [HeaderAttribute("parameter")]
    [SerializeField] private float m_FirstRunTime;    // 初回の走る時間
    [SerializeField] private float m_NextRunTime1;    // 次の走る時間に行くまでのモーション１
    [SerializeField] private float m_NextRunTime2;    // 次の走る時間に行くまでのモーション２
    [SerializeField] private float m_NextRunTime3;    // 次の走る時間のモーション

    CanvasScaler canvasScaler;

    /// <summary>
    /// Non-null only when a QmaWsGameControl object is in the scenes. isMultiMode is decided by
    /// this alone.
    /// </summary>
    QmaWsGameControl m_WsGameControl;               //通信ゲーム用

    /// <summary>
    /// The whole saved state of the quest. Start holds what was fixed at quest start, and Main
    /// holds what is updated room by room and answer by answer. Main is what lets a resumed run
    /// continue from the last finished room.
    /// </summary>
    BattleResumeData m_ResumeData;
    BattleResumeData.StartData m_ResumeStartData;
    BattleResumeData.MainData m_ResumeMainData;

    BattleParty m_Party;    //!< パーティ
    QuizDataQueue m_QuizDataQueue;    //!< クイズキュー

    GamePlaySceneInput m_Input;
    GamePlaySceneOutput m_Output;

    /// <summary>
    /// m_RandBase is seeded from the saved start seed and gives one seed per room. m_RandRoom is
    /// rebuilt from it for each room and gives the seeds for that room's battle or event.
    /// </summary>
    System.Random m_RandBase;
    System.Random m_RandRoom;

    /// <summary>
    /// Set at the very end of Start. UpdateCom does nothing until it is true.
    /// </summary>
    private bool m_bInit;
    /// <summary>
    /// Backing field for idxAttackPlayerCur. Its setter also copies the value into the resume data.
    /// </summary>
    private int m_IdxAttackPlayerCur;
    /// <summary>
    /// m_MaxRoom is the number of rooms in the parsed dungeon data. m_RoomId is one-based: Start
    /// sets it to 1, and each loop pass sets it to loopRoom + 1.
    /// </summary>
    int m_MaxRoom;
    int m_RoomId;
    bool m_IsMvp;
    /// <summary>
    /// Countdowns for charge skills such as guts and charge saver. It is built from the party's
    /// skills on a fresh start, or restored from resume data, and serialized back after each room.
    /// </summary>
    ChargeSkillList m_ChargeSkillList;

    // 戻るボタン
    [SerializeField] private Button m_BtnRetire;
    /// <summary>
    /// m_IsRetireAsking is true while the retire dialogs are open. m_IsRetireConfirm becomes true
    /// only when the second dialog is answered yes. m_DialogRetire holds whichever retire dialog is
    /// currently shown.
    /// </summary>
    private bool m_IsRetireAsking;
    private bool m_IsRetireConfirm;
    private Dialog m_DialogRetire;

    [HeaderAttribute("scene")]
    [SerializeField]
    FukidashiAnswer[] fukidashi = new FukidashiAnswer[4];

    [HeaderAttribute("setting")]
    [SerializeField]
    Color32[] playerNameColor = new Color32[4];

    [SerializeField]
    Vector3 fukidashi_offset = Vector3.zero;

    private struct GENRE_LOT_INFO
    {
        public QmaEnums.QuizGenre genre;
        //! 魔導書の抽選かどうか
        public bool isLotSpellbook;

        public GENRE_LOT_INFO(QmaEnums.QuizGenre _genre, bool _isLotSpellbook)
        {
            genre = _genre;
            isLotSpellbook = _isLotSpellbook;
        }
    }

    //! ジャンル抽選
    private void LotGenre(out QmaEnums.QuizGenre genre, out bool lotSpellBook)
    {
        genre = QmaEnums.QuizGenre.Nongenre;
        lotSpellBook = false;
    }

    /// <summary>
    /// Output of CoGetQuiz and CoGetUnisonQuiz: the genre and spellbook flags from LotGenre, plus
    /// the quiz XML node fetched from the queue.
    /// </summary>
    public struct GET_QUIZ_RESULT
    {
        public QmaEnums.QuizGenre genre;
        public bool isLotSpellBook;

        public XmlNode node;
    }

    // 問題取得する。
    public IEnumerator CoGetQuiz(uint difficulty, CoroutineOutParameter<GET_QUIZ_RESULT> output)
    {
        // The genre is chosen before the fetch because the queue request takes it as an argument.
        // The node is copied out only after the queue coroutine has finished.
        LotGenre(out output.output.genre, out output.output.isLotSpellBook);
        CoroutineOutParameter<XmlNode> outNode = new CoroutineOutParameter<XmlNode>();
        yield return m_QuizDataQueue.CoGetQuiz(difficulty, output.output.genre, outNode);

        output.output.node = outNode.output;

        // When the queue reports its last communication, the pending answer log is sent at once
        // instead of waiting for EndProcess.
        if (m_QuizDataQueue.isLastComm)
        {
            yield return CoSendQuizLog();
        }
    }

    public IEnumerator CoGetUnisonQuiz(uint difficulty, CoroutineOutParameter<GET_QUIZ_RESULT> output)
    {
        // Unlike CoGetQuiz, the queue call does not take the genre, and no quiz log is sent
        // afterwards.
        LotGenre(out output.output.genre, out output.output.isLotSpellBook);

        CoroutineOutParameter<XmlNode> outNode = new CoroutineOutParameter<XmlNode>();
        yield return m_QuizDataQueue.CoGetUnisonQuiz(difficulty, outNode);

        output.output.node = outNode.output;
    }

    public IEnumerator CoGetTargetQuiz(uint idQuiz, CoroutineOutParameter<XmlNode> output)
    {
        yield return m_QuizDataQueue.CoGetTargetQuiz(idQuiz, output);
    }

    private IEnumerator CoSendQuizLog()
    {
        // Does nothing when no quiz ids are logged. After the request finishes, the log is cleared
        // and saved so a resumed run does not send the same entries again. Save is called directly
        // rather than through SaveResumeData, so the tutorial check is bypassed here.
        if (m_ResumeData.quizIdLog.Count > 0)
        {
            ResponseCallback cbSendLog = new ResponseCallback();
            GameRequest.Quiz.SendLog(m_ResumeData.quizIdLog, m_ResumeData.quizLog, new RequestDelegate(cbSendLog.Callback), null, new RequestDelegate(cbSendLog.CloseCallback));
            yield return cbSendLog.CoWaitForFinish();

            m_ResumeData.ClearQuizLog();
            m_ResumeData.Save();
        }
    }

    public FukidashiAnswer GetFukidashi(int idxPlayer)
    {
        return fukidashi[idxPlayer];
    }

    public FukidashiAnswer[] GetFukidashiList()
    {
        return fukidashi;
    }

    // idxView 0～3
    // 名前取得
    public string GetPlayerName(int idxView)
    {
        // Builds a hex colour from the view slot's colour. For example, (255, 128, 0) becomes
        // "#FF8000", which wraps the member name as <color=#FF8000>name</color>. idxView must be 0
        // to 3 because the colour array has four entries.
        string strColor = "#" + playerNameColor[idxView].r.ToString("X2") + playerNameColor[idxView].g.ToString("X2") + playerNameColor[idxView].b.ToString("X2");
        return "<color=" + strColor + ">" + party.GetStatusFromView(idxView).name + "</color>";
    }

    // idxOrg 0～3
    // 名前取得
    public string GetPlayerNameFromOrg(int idxOrg)
    {
        // Converts the origin index to a view index first, because colours and names are looked up
        // by view index.
        return GetPlayerName(party.ConvertIndexOriginToView(idxOrg));
    }

    // idPlayer ログインID
    public string GetPlayerName(string id)
    {
        // Looks up the view index of the player whose id matches, then uses the same colour
        // formatting.
        int idx = party.GetViewIndexFromPlayerId(id);
        return GetPlayerName(idx);
    }

    public bool isInitEnd
    {
        get
        {
            return m_bInit;
        }
    }

    public bool isBossRoom
    {
        get
        {
            // Because m_RoomId is one-based, room 1 reads m_Input.room[0]. Before Start sets
            // m_RoomId, it is 0, and this index would be out of range.
            if (m_Input.room[m_RoomId - 1].roomType == QmaEnums.DungeonRoomType.Boss)
            {
                return true;
            }
            return false;
        }
    }

    public bool isLastRoom
    {
        get
        {
            // True when the one-based room id equals the room count. For example, with 5 rooms it
            // holds only during loopRoom 4.
            return m_RoomId == m_MaxRoom;
        }
    }

    public int roomId
    {
        get { return m_RoomId; }
    }

    public int idxAttackPlayerCur
    {
        get { return m_IdxAttackPlayerCur; }
        // The value is also written into the resume main data, when it exists, so a resumed run
        // restores the current attacker in Start.
        set
        {
            m_IdxAttackPlayerCur = value;
            if (m_ResumeMainData != null)
            {
                m_ResumeMainData.idxAttackPlayerCur = m_IdxAttackPlayerCur;
            }
        }
    }

    public uint[] multiFragmentsId
    {
        get
        {
            // Collects FragmentsId from each multi-fragment entry of the quest property, in the
            // same order.
            List<uint> multiFragmentsIdList = new List<uint>();
            foreach (var multiFragment in multiFragments)
            {
                {
                    multiFragmentsIdList.Add(multiFragment.FragmentsId);
                }
            }
            return multiFragmentsIdList.ToArray();
        }
    }

    public QmaDungeonRoomInstanceData.QuestProperty.MultiFragmentsInstance[] multiFragments
    {
        get
        {
            return m_RoomInfo.GetQuestProperty().MultiFragments;
        }
    }

    public uint quizDifficulty
    {
        get { return m_Input.quizDifficulty; }
    }

    public uint playerStep
    {
        get { return m_ResumeStartData.playerStep; }
    }

    public ChargeSkillList chargeSkillList
    {
        get { return m_ChargeSkillList; }
    }

    public bool isMvp
    {
        set { m_IsMvp = value; }
    }

    private QmaDungeonRoomInstanceData m_RoomInfo = new QmaDungeonRoomInstanceData();

    /// <summary>
    /// Builds fresh resume data from raw dungeon data without touching any instance. Quest id, play
    /// type, difficulty and random seed are copied from the parsed quest property into StartData.
    /// MainData is empty, and gameStep is Create, so Start treats the run as new. The key is set as
    /// the crypto pass for later saves.
    /// </summary>
    public static BattleResumeData CreateResumeData(object dungeonData, string key, uint playerStep)
    {
        BattleResumeData resumeData = new BattleResumeData();
        QmaDungeonRoomInstanceData tmpRoomInfo = new QmaDungeonRoomInstanceData();
        tmpRoomInfo.Parse(dungeonData);

        QmaDungeonRoomInstanceData.QuestProperty questInfo = tmpRoomInfo.GetQuestProperty();

        resumeData.startData = new BattleResumeData.StartData();
        BattleResumeData.StartData start = resumeData.startData;
        start.playType = questInfo.DungeonPlayType;
        start.questId = questInfo.QuestId;
        start.difficulty = questInfo.Difficulty;
        start.playerStep = playerStep;
        start.seed = questInfo.RandSeed;

        resumeData.dungeonData = dungeonData;

        resumeData.mainData = new BattleResumeData.MainData();

        resumeData.gameStep = BattleResumeData.GameStep.Create;

        resumeData.SetCryptoPass(key);
        return resumeData;
    }

    /// <summary>
    /// Entry point for a new quest. It creates resume data, applies it, and saves it immediately,
    /// so a save file exists before the first room starts.
    /// </summary>
    public void SetParameterSingle(object dungeonData, string key, uint playerStep, GamePlaySceneOutput output)
    {
        SetParameter(CreateResumeData(dungeonData, key, playerStep), output);
        SaveResumeData();
    }

    /// <summary>
    /// Must run before Start. For a resume (gameStep Main or later), the saved MainData must be
    /// present, or a bare Exception is thrown. For an earlier step, a new MainData is created and
    /// attached so later snapshots have a place to go.
    /// </summary>
    public void SetParameter(BattleResumeData resumeData, GamePlaySceneOutput output)
    {
        m_ResumeData = resumeData;
        if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
        {
            if (m_ResumeData.mainData == null)
            {
                throw new Exception();
            }
            m_ResumeMainData = m_ResumeData.mainData;
        }
        else
        {
            m_ResumeMainData = new BattleResumeData.MainData();
            m_ResumeData.mainData = m_ResumeMainData;
        }
        m_ResumeStartData = m_ResumeData.startData;

        m_RoomInfo.Parse(m_ResumeData.dungeonData);

        m_Input = new GamePlaySceneInput();
        {
            // Dungeon
            var div = new QmaDungeonRoomInstanceData();
            m_Input.SetupFromDungeonData(m_RoomInfo);
        }

        m_Output = output;

        // The raw dungeon data must be a string-keyed dictionary with a "deck_info" list. The
        // party is built from that list, and the multi flag comes from the quest's play type.
        var member_dictionary = m_ResumeData.dungeonData as Dictionary<string, object>;
        bool isMulti = m_RoomInfo.GetQuestProperty().DungeonPlayType == QmaEnums.DungeonPlayType.Multi;
        m_Party = GamePlayUtil.MakeDeckMember(member_dictionary["deck_info"] as IList, isMulti);

        // Cleared so that the first correct answer after a resume does not add to the chain count
        // carried over from before.
        m_ResumeMainData.correctPrev = false;

        // Shared static value that the battle classes read.
        BattleBase.playerStep = m_ResumeStartData.playerStep;
    }

    public void AddQuizHistory(int idQuiz, string answer, QuizBase.JUDGE judge, ulong msecAnswer)
    {
        // Each answer appends '1' for correct or '0' otherwise to the history string. co_scenario
        // adds '2' for each cleared room that is not the last.
        char c = (judge == QuizBase.JUDGE.CORRECT) ? '1' : '0';

        m_ResumeData.SetQuizHistory(c);
        m_ResumeData.SetQuizLog(idQuiz, answer);
        // The chain count rises only when the previous answer was also correct. For answers C, C,
        // W, C, C, C: countCorrect is 5, countWrong is 1 and countChainCorrect is 3, from the 2nd,
        // 5th and 6th answers. The result is saved after every answer.
        if (judge == QuizBase.JUDGE.CORRECT)
        {
            if (m_ResumeMainData.correctPrev)
            {
                m_ResumeMainData.countChainCorrect++;
            }
            m_ResumeMainData.countCorrect++;
            m_ResumeMainData.correctPrev = true;
        }
        else
        {
            m_ResumeMainData.countWrong++;
            m_ResumeMainData.correctPrev = false;
        }
        m_ResumeMainData.msecTotalAnswerTime += msecAnswer;

        SaveResumeData();
    }

    public void AddUnisonQuizHistory(UnisonQuizResult result)
    {
        // Each unison result is added to the list and saved at once. EndProcess copies the full
        // list into the output.
        m_ResumeMainData.unisonResult.Add(result);
        SaveResumeData();
    }

    public UnisonQuizResult GetUnisonQuizHistory()
    {
        // 現状は最後のデータを示す
        if (m_ResumeMainData.unisonResult.Count != 0)
        {
            // Returns the most recently added unison result, or null when none has been recorded.
            return m_ResumeMainData.unisonResult[m_ResumeMainData.unisonResult.Count - 1];
        }
        return null;
    }

    protected bool isMultiMode
    {
        get
        {
            // Decided only by whether a QmaWsGameControl object was found. Awake and Start both
            // look it up.
            return (m_WsGameControl != null);
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Gets the sibling components that the public properties expose. Awake creates an empty
        // resume data in case SetParameter has not replaced it yet.
        m_ResumeData = new BattleResumeData();

        m_WsGameControl = FindObjectOfType<QmaWsGameControl>();

        m_SkillGaugeControl = GetComponent<GameSkillGaugeControl>();
        m_SkillGramManager = GetComponent<SkillGramManager>();
        m_GamePlayEffect = GetComponent<GamePlayEffect>();
        m_BgmManager = GetComponent<GameBgmManager>();
        m_BattleVoice = GetComponent<BattleVoice>();
        m_GamePlayResource = GetComponent<GamePlayResource>();
        m_GameBuffIconManager = GetComponent<BuffIcon.GameBuffIconManager>();
        m_ComManager = GetComponent<BattleUnitComManager>();

        // The COM lists are sized and filled with null and false only in multiplayer, so UpdateCom
        // can index every origin slot. In single play they stay null.
        if (m_WsGameControl != null)
        {
            m_ComList = new List<BattleUnitCom>((int)(Const.Party.MemberMax));
            m_IsComList = new List<bool>((int)(Const.Party.MemberMax));
            for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
            {
                m_ComList.Add(null);
                m_IsComList.Add(false);
            }
        }

        m_ChargeSkillList = new ChargeSkillList();

        canvasScaler = canvas.GetComponent<CanvasScaler>();

        m_bQuestFinish = false;
    }

    IEnumerator Start()
    {
        // Start runs as a coroutine. Each stage below must finish before the next, because later
        // steps use the stage, party and gauges set up by earlier ones.
        m_WsGameControl = FindObjectOfType<QmaWsGameControl>();

        // The stage scene is loaded only if it is not already present, so re-entering does not
        // load it twice.
        if (!SceneManager.GetSceneByName("GamePlayStage").IsValid())
        {
            yield return co_scene("GamePlayStage", CoSceneOption.LoadEnd);
        }

        // ここで必ず初期化する。
        {
            m_Stage = FindObjectOfType<GamePlayStage>();
        }

        if (isMultiMode)
        {
            if (!SceneManager.GetSceneByName("IngameChat").IsValid())
            {
                yield return co_scene("IngameChat", CoSceneOption.LoadEnd);
            }

        }
        // Chat stays disabled until co_scenario enables it.
        IngameChat.SetEnable(false);

        // 各キャラ Setupする
        yield return m_Stage.LoadPlayers(m_Party, this.isMultiMode);

        {
            // こっから
            GameStopManager gsm = FindObjectOfType<GameStopManager>();

            // Registers the animators of all four origin-index units with GameStopManager, so they
            // can be paused together.
            for (int i = 0; i < 4; i++)
            {
                var unit = m_Stage.GetBattlePlayerFromOriginIndex(i);
                gsm.SetAnimator(unit.m_UnitId, unit.transform.GetComponentsInChildren<Animator>());
            }
            // ここまで

            m_BattleVoice.Setup(party);

            // On a fresh start, every member's skills are scanned. A Guard-condition skill with
            // Guts in effect slot 1, 2 or 3 adds a KEY_GUTS countdown of that slot's value, once
            // per matching slot. Wrong-condition ChargeSaver skills add KEY_CHARGE_SAVER
            // countdowns the same way, but in multiplayer only for the player's own member. On
            // resume, the saved countdowns are restored instead.
            if (m_ResumeData.gameStep < BattleResumeData.GameStep.Main)
            {
                for (int j = 0; j < (int)(Const.Party.MemberMax); j++)
                {
                    BattleMemberStatus player = m_Party.GetStatusFromOrigin(j);

                    foreach (var fragment in player.fragments)
                    {
                        foreach (var skillId in fragment.skillList)
                        {
                            var skill = Master.SkillAccessor.Find(skillId);
                            if ((skill.condition_type == SkillConditionType.Guard) && (skill.effect_type1 == SkillEffectType.Guts))
                            {
                                m_ChargeSkillList.AddCountdown(SkillKeys.KEY_GUTS, (uint)skill.effect1);
                            }
                            if ((skill.condition_type == SkillConditionType.Guard) && (skill.effect_type2 == SkillEffectType.Guts))
                            {
                                m_ChargeSkillList.AddCountdown(SkillKeys.KEY_GUTS, (uint)skill.effect2);
                            }
                            if ((skill.condition_type == SkillConditionType.Guard) && (skill.effect_type3 == SkillEffectType.Guts))
                            {
                                m_ChargeSkillList.AddCountdown(SkillKeys.KEY_GUTS, (uint)skill.effect3);
                            }

                            if ((!this.isMultiMode) || (j == m_Party.GetMyselfOriginIndex()))
                            {
                                if ((skill.condition_type == SkillConditionType.Wrong) && (skill.effect_type1 == SkillEffectType.ChargeSaver))
                                {
                                    m_ChargeSkillList.AddCountdown(SkillKeys.KEY_CHARGE_SAVER, (uint)skill.effect1);
                                }
                                if ((skill.condition_type == SkillConditionType.Wrong) && (skill.effect_type2 == SkillEffectType.ChargeSaver))
                                {
                                    m_ChargeSkillList.AddCountdown(SkillKeys.KEY_CHARGE_SAVER, (uint)skill.effect2);
                                }
                                if ((skill.condition_type == SkillConditionType.Wrong) && (skill.effect_type3 == SkillEffectType.ChargeSaver))
                                {
                                    m_ChargeSkillList.AddCountdown(SkillKeys.KEY_CHARGE_SAVER, (uint)skill.effect3);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // チャージスキルを復活する
                m_ChargeSkillList.Deserialize(m_ResumeMainData.chargeSkill);
            }

            {
                // In single play the gauge gets -1 as its own index. In multiplayer it gets this
                // player's origin index. A resumed run passes the saved gauge state, while a fresh
                // run passes null.
                int idx = (this.isMultiMode) ? m_WsGameControl.party.GetMyselfOriginIndex() : -1;

                if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
                {
                    // ゲージを復活する
                    yield return m_SkillGaugeControl.Setup(party, idx, m_ResumeMainData.skillGauge, ChangeSkillLevelCallback);
                }
                else
                {
                    yield return m_SkillGaugeControl.Setup(party, idx, null, ChangeSkillLevelCallback);
                }
            }
        }

        // The skill gram manager must receive the gauge buttons after the gauge setup above has
        // created them.
        m_SkillGramManager.SetSkillGauges(m_SkillGaugeControl.skillGaugeButtons);

        yield return playEffect.CoLoadActiveSkillCutin(m_Party.GetArrayFromOrigin());

        // QuizDataQueue 作る
        m_QuizDataQueue = new QuizDataQueue(m_WsGameControl);

        // ここで必ず初期化する。
        {
            m_RoomId = 1;
        }

        dungeonClearEffect.SetActive(false);

        chainInfo.Clear();

        // 個人ダメージをクリアしておく
        for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
        {
            // Per-member damage and special-skill counts are static, so they are zeroed here to
            // stop values from an earlier quest leaking in.
            BattleBase.totalDamage[i] = 0;
        }

        // 必殺スキル発動数をクリアしておく
        BattleBase.countSpecialSkill = 0;

        // A resume restores chain, reward chests, battle result and current attacker from
        // MainData. A fresh run starts with no rewards and a Clear result, which the room loop
        // requires in order to enter its first pass.
        if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
        {
            // コンボを復活する
            chainInfo.SetChain(m_ResumeMainData.combo);

            // 宝箱を復活する
            footer.Init(m_ResumeMainData.rewardList);

            BattleBase.battleResult = m_ResumeMainData.battleResult;
            this.idxAttackPlayerCur = m_ResumeMainData.idxAttackPlayerCur;
        }
        else
        {
            footer.Init(new List<RewardRarity>());

            BattleBase.battleResult = BattleBase.BattleResult.Clear;
        }

        {
            uint totalHp = 0;

            // Maximum HP is the sum of every member's HP. For example, members with 100, 120, 90
            // and 110 HP give 420. A fresh run starts full, and a resume starts at the saved HP.
            for (int i = 0; i < m_Party.GetMemberCount(); i++)
            {
                totalHp += m_Party.GetStatusFromOrigin(i).hp;
            }

            if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
            {
                // HPを復活する
                playerStatus.InitHp(totalHp, m_ResumeMainData.hp);
            }
            else
            {
                playerStatus.InitHp(totalHp, totalHp);
            }
        }

        // The first background always comes from room 0 with TypeA. For a resumed run, the
        // background of later rooms is changed only by CoChangeBg.
        yield return m_Stage.stageBg.CoLoadFirst(m_Input.room[0].bg_id, GameStageBgManager.StageType.TypeA, m_Stage.stageCamera.CalcViewPortQuizMode(), m_Stage.stageCamera.stageCamera.orthographicSize);

        m_MaxRoom = m_RoomInfo.RoomList.Count;

        string questName = string.Empty;
        // When the dungeon is not tied to a weekday (WeekDay.All), the dungeon name is put before
        // the floor name.
        if (m_Input.weekDay == WeekDay.All)
        {
            questName = m_Input.dungeonName + " " + m_Input.floorName;
        }
        else
        {
            questName = m_Input.floorName;
        }

        // The title and mode are set up for room 0 here. The replay loop below and co_scenario
        // overwrite them for the actual room.
        m_Stage.roomNumber.Init(questName, m_MaxRoom);
        SetStageName(0, m_MaxRoom);
        SetStageMode(StageMode.None);
        InitRoom(0);

        if (this.isMultiMode)
        {
            // The initial shared variables are party HP, max HP, and the reciprocal of max HP (a
            // 400 max gives 0.0025). Fixed block and reflection factors of 1 and 0 are also sent.
            // For each member, the gauge max, the gauge value (0 on a fresh run, saved on resume)
            // and a zero correct count are sent.
            QmaList sendData = new QmaList();
            {
                QmaHashtable data = sendData.AddHashtable().AddHashtable("set");

                data.AddHashValue(QmaWsVarName.GamePlay.PartyHp, playerStatus.currentHp);
                data.AddHashValue(QmaWsVarName.GamePlay.PartyHpMax, playerStatus.maxHp);
                data.AddHashValue(QmaWsVarName.GamePlay.PartyHpMaxRev, (1.0f / (float)playerStatus.maxHp));

                data.AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageBlockEffect, 1.0f);
                data.AddHashValue(QmaWsVarName.GamePlay.SpSkillDamageReflectionEffect, 0.0f);

                for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
                {
                    data.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE_MAX[i], party.GetStatusFromOrigin(i).GetSpGaugeMax());

                    if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
                    {
                        data.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[i], m_ResumeMainData.skillGauge.gaugeCur[i]);
                    }
                    else
                    {
                        data.AddHashValue(QmaWsVarName.GamePlay.PROP_SP_GAUGE[i], 0);
                    }

                    data.AddHashValue(QmaWsVarName.GamePlay.PROP_QUIZ_CORRECT_CNT[i], 0);
                }
            }
            // For a resume, a second "set" table is appended after the defaults. It holds every
            // variable saved from the websocket variable manager at the end of the last room.
            if (m_ResumeData.gameStep >= BattleResumeData.GameStep.Main)
            {
                // ゲーム途中の再開ならＷＳ変数を復活させる
                QmaHashtable data = sendData.AddHashtable().AddHashtable("set");

                var dic = Json.Deserialize(m_ResumeData.mainData.wsVariable) as Dictionary<string, object>;
                foreach (var pair in dic)
                {
                    data.AddHashValue(pair.Key, pair.Value);
                }
            }

            // The game-init sync is awaited so that every client has these variables before the
            // scenario begins.
            yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlay.GameInit, sendData, true, null, true);
        }

        // ランダムのシードを作る
        {
            // Replays one Next call per finished room, so the next draw in co_scenario is the same
            // seed a fresh run would have used for that room. For example, with room_no 2, two
            // values are skipped and room index 2 gets the third. The same loop also applies each
            // finished room's title and room reset.
            m_RandBase = new System.Random(m_ResumeStartData.seed);
            for (int i = 0; i < m_ResumeMainData.room_no; i++)
            {
                m_RandBase.Next();

                SetStageName(i, m_MaxRoom);
                InitRoom(i);
            }

        }

        // The starting buff icons cover the whole party in single play, but only the player's own
        // member in multiplayer.
        if (!this.isMultiMode)
        {
            bool isResume = m_ResumeData.gameStep >= BattleResumeData.GameStep.Main;
            buffIconManager.CreateStartBuffIconSingle(party.GetArrayFromOrigin(), m_ChargeSkillList, isResume);
        }
        else
        {
            int idx = m_WsGameControl.party.GetMyselfOriginIndex();
            buffIconManager.CreateStartBuffIconMulti(idx, party.GetStatusFromOrigin(idx), m_ChargeSkillList);
        }

        m_BgmManager.Play(m_Input.room[0].bgm_id);

        InitRetire();
        SetRetireButtonEnable(false);

        // From this point UpdateCom may act. The tutorial step decides which scenario coroutine
        // runs.
        m_bInit = true;

        ScreenInfo.WipeOut();
        if (ResponseCacheBase<TutorialCache>.Instance.Step == TutorialStep.FirstBattle)
        {
            StartCoroutine(co_scenario_tutorial1());
        }
        else if (ResponseCacheBase<TutorialCache>.Instance.Step == TutorialStep.SecondBattle)
        {
            StartCoroutine(co_scenario_tutorial2());
        }
        else
        {
            StartCoroutine(co_scenario());
        }
    }

    private void Update()
    {
        // Update runs the base flow's update first and then checks COM takeover.
        base.Update();

        UpdateCom();
    }

    /// <summary>
    /// In multiplayer, every client marks a member as COM when that slot's index is beyond the
    /// channel's member count or the member is no longer alive. The player's own slot is never
    /// marked. On the first mark only, the stage unit is switched to COM. After that, only the host
    /// creates a BattleUnitCom for each marked slot that has none, parents it to this object, and
    /// switches the unit again.
    /// </summary>
    private void UpdateCom()
    {
        // マルチでない時は制御しない
        if (!isMultiMode) { return; }
        // バトルの情報が出来ていない
        if (!m_bInit) { return; }
        // 内部パラメータが出来ていない
        if ((m_ComList == null) || (m_IsComList == null)) { return; }
        // クエスト終了後は制御しない
        if (m_bQuestFinish) { return; }

        // まず、Memberの生存を確認する
        // また自身の生死は自身で判別する
        for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
        {
            bool isChange = false;    // CPU発生

            if (party.IsMyselfOriginIndex(i))
            {
            }
            else if (i >= m_WsGameControl.channel.memberList.memberCount)
            {
                // 居なくなると死体とみなしCPU発生なら
                isChange = true;
            }
            else if (!m_WsGameControl.channel.memberList.GetMember(party.GetStatusFromOrigin(i).idPlayer).bAlive)
            {
                // 倒れていたらCPU発生なら
                isChange = true;
            }

            // Switching happens only on the change from not COM to COM, so a slot that stays
            // absent is not switched again every frame.
            if ((!m_IsComList[i]) && isChange)
            {
                // 後はAI化すればいい
                m_Stage.GetBattlePlayerFromOriginIndex(i).ChangeCom();
                m_IsComList[i] = isChange;
            }
        }

        // The steps below create the AI objects, so only the host runs them. Other clients only
        // keep the flags.
        if (!m_WsGameControl.isHost)
        {
            // host専用なので返す
            return;
        }

        // CPUの状態を確認して、AIを作る
        for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
        {
            bool isMake = false;    // CPU発生

            if (m_ComList[i] != null)
            {
                // 既にCPU化してる。
                // この文はいらないが、丁寧に書いておく
                isMake = false;
            }
            else if (m_WsGameControl.channel.memberList.myIndex == i)
            {
                // 自身はCPU化できない
                isMake = false;
            }
            else if (m_IsComList[i])
            {
                isMake = true;
            }

            if (isMake)
            {
                // A slot whose COM already exists, or which is the player's own channel index, is
                // skipped. So each marked slot gets at most one AI.
                m_ComList[i] = m_ComManager.CreateCom();
                m_ComList[i].transform.SetParent(transform);
                m_Stage.GetBattlePlayerFromOriginIndex(i).ChangeCom();
            }

        }
    }

    /// <summary>
    /// Resets the room: enemy UI is hidden until the room shows it, all four units return to their
    /// idle positions by view index, the battle log text is cleared, and the charge skill list is
    /// told a room has started.
    /// </summary>
    void InitRoom(int idxRoom)
    {
        enemyStatus.gameObject.SetActive(false);
        enemyAttackTimer.gameObject.SetActive(false);
        enemyWeakAttribute.gameObject.SetActive(false);

        for (int i = 0; i < (int)Const.Party.MemberMax; i++)
        {
            var unit = m_Stage.GetBattlePlayerFromViewIndex(i);
            unit.transform.position = m_Stage.objPlayerIdlePositions[i].transform.position;
        }

        battleLogFlyText.Clear();

        chargeSkillList.RoomStart();
    }

    void SetStageName(int idx, int max)
    {
        // Shows a one-based room number. For example, idx 0 with max 5 gives "STAGE1/5".
        m_TxtRoomTitle.text = "STAGE" + (idx + 1).ToString() + "/" + max.ToString();
    }

    /// <summary>
    /// Sets the mode label from a localized string for each StageMode. Any other value throws a
    /// bare Exception.
    /// </summary>
    public void SetStageMode(StageMode mode)
    {
        switch (mode)
        {
            case StageMode.None:
                m_TxtBattleMode.text = Master.StringAccessor.Get("BATTLE_STAGE_MODE_NONE");
                break;
            case StageMode.Battle:
                m_TxtBattleMode.text = Master.StringAccessor.Get("BATTLE_STAGE_MODE_BATTLE");
                break;
            case StageMode.Challenge:
                m_TxtBattleMode.text = Master.StringAccessor.Get("BATTLE_STAGE_MODE_CHALLENGE");
                break;
            case StageMode.Unison:
                m_TxtBattleMode.text = Master.StringAccessor.Get("BATTLE_STAGE_MODE_UNISON");
                break;
            default:
                throw new Exception();
        }
    }

    /// <summary>
    /// Gets the emblem's sprite from GamePlayResource.
    /// </summary>
    public void SetEnemyAtribute(QmaEnums.Emblem idAttr)
    {
        m_ImgEnemyAttribute.sprite = m_GamePlayResource.GetAttributeImage(idAttr);
    }

    delegate void CALLBACK();

    /// <summary>
    /// Plays the entry sound, waits through the "enter" and then "neutral" animations, and calls
    /// back so CoStart can count finished units.
    /// </summary>
    IEnumerator CoCharaEnter(BattleUnitPlayer unit, CALLBACK cb)
    {
        SoundPlayer.PlaySeOverlap("SD_CHARA_EFFECT");
        yield return unit.WaitForAnim("enter");
        yield return unit.WaitForAnim("neutral");
        cb();
    }

    public enum StageMode
    {
        None,
        Battle,
        Challenge,
        Unison,
    }

    IEnumerator CoStart()
    {
        // Starts the four entry animations in parallel. After 0.9 seconds, room number 0 is shown.
        // The coroutine then waits until all four callbacks have counted to 4 and the wipe reports
        // sync, and only then starts the running scene.
        int cnt = 0;
        for (int i = 0; i < 4; i++)
        {
            var unit = m_Stage.GetBattlePlayerFromViewIndex(i);
            StartCoroutine(
                CoCharaEnter(unit, delegate { cnt++; })
            );
            unit.AnimEnter();
        }

        yield return new WaitForSeconds(0.9f);

        yield return m_Stage.roomNumber.CoDisp(0, false);

        yield return new WaitWhile(() => cnt != 4);

        yield return new WaitWhile(() => !m_Stage.wipe.Sync());


        m_Stage.RunScene();

        // In multiplayer, each member posts a greeting chat after its own random delay. This
        // happens only when the chat object exists.
        if (this.isMultiMode)
        {
            var chat = FindObjectOfType<IngameChat>();
            if (chat != null)
            {
                for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
                {
                    BattleMemberStatus player = m_Party.GetStatusFromOrigin(i);
                    StartCoroutine(CoProfileComment(player.idPlayer));
                }
            }
        }

        yield return playEffect.CoStartEffect();

        // しばらく走る。
        yield return new WaitForSeconds(m_FirstRunTime);
    }

    /// <summary>
    /// Only members with a host-created COM unit speak. Each speaks after its own delay of 0.5 to 2
    /// seconds, so in practice only the host sends these chats.
    /// </summary>
    void ComChat(uint idTalk)
    {
        if (!this.isMultiMode)
        {
            return;
        }
        var chat = FindObjectOfType<IngameChat>();
        if (chat != null)
        {
            for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
            {
                BattleMemberStatus player = m_Party.GetStatusFromOrigin(i);
                BattleUnitCom com = GetCom(i);
                if (com != null)
                {
                    StartCoroutine(CoComChat(player.idPlayer, idTalk));
                }
            }
        }
    }

    /// <summary>
    /// The chat object is looked up again after the delay, because it may be gone by then.
    /// </summary>
    IEnumerator CoComChat(string idPlayer, uint idTalk)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2.0f));
        var chat = FindObjectOfType<IngameChat>();
        if (chat != null)
        {
            chat.SendChat(idPlayer, idTalk);
        }
    }

    /// <summary>
    /// Picks a random multi-greeting voice entry. Range with integer bounds excludes the upper
    /// bound, so every index is valid. The coroutine ends quietly when no list exists, and the chat
    /// is posted locally with the player's profile comment.
    /// </summary>
    IEnumerator CoProfileComment(string idPlayer)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2.0f));

        var chat = FindObjectOfType<IngameChat>();
        if (chat != null)
        {
            int idxView = m_Party.GetViewIndexFromPlayerId(idPlayer);
            var player = m_Party.GetArrayFromView()[idxView];

            var list = Master.BattleVoiceAccessor.GetVoiceList(BattleVoiceSituationType.MultiGreeting);
            if (list == null)
            {
                yield break;
            }
            int rnd = UnityEngine.Random.Range(0, list.Count);
            chat.ChatWithoutSend(idxView, player.comment, list[rnd]);
        }
    }

    /// <summary>
    /// Normal quest flow. In multiplayer, all clients sync on game start first. A fresh run plays
    /// the entry sequence, while a resume just waits one second.
    /// </summary>
    IEnumerator co_scenario()
    {
        if (this.isMultiMode)
        {
            yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlay.GameStart, null, true, null, true);
        }

        m_Stage.wipe.Out(false);     // ここはwipeを無効にしても行けるはず

        IngameChat.SetEnable(true);

        if (m_ResumeMainData.room_no == 0)
        {
            // 初回だけスタートイベントを実施
            yield return CoStart();
        }
        else
        {
            yield return new WaitForSeconds(1.0f);
        }

        // The loop starts at the saved room number and runs while the battle result is still
        // Clear. A failed room ends it early. For a resume with room_no 3 out of 5, rooms at index
        // 3 and 4 are played.
        for (int loopRoom = m_ResumeMainData.room_no; (BattleBase.battleResult == BattleBase.BattleResult.Clear) && (loopRoom < m_MaxRoom); loopRoom++)
        {
            m_RoomId = loopRoom + 1;
            // Each room gets its own generator seeded from the base sequence. The room event then
            // takes one further seed from it for the battle or event scene.
            m_RandRoom = new System.Random(m_RandBase.Next());
            GameInfo.stage.SetCurrentRoomByIndex(loopRoom);

            SetStageName(loopRoom, m_MaxRoom);
            SetStageMode(StageMode.None);
            m_Stage.stageCamera.SetCameraModeNormalPlayer();
            InitRoom(loopRoom);
            // Rooms after the first play the run, room number and wait transition. The stage keeps
            // running after the wait unless this is the last room.
            if (loopRoom > 0)
            {
                m_Stage.stageBg.SetFever(false);
                m_Stage.RunScene();
                yield return m_Stage.roomNumber.CoDisp(loopRoom, isLastRoom);
                yield return new WaitForSeconds(m_NextRunTime1);
                if (!isLastRoom)
                {
                    m_Stage.RunScene();
                }
            }

            // Only the last room of a multi-room quest changes background and music. m_RoomId
            // already equals the room count here, so CoChangeBg sees isLastRoom and uses TypeC.
            if ((loopRoom > 0) && (loopRoom + 1 == m_MaxRoom))
            {
                yield return CoChangeBg(loopRoom);
            }
            // Retire is allowed only while the room event is running. It is disabled again right
            // after.
            SetRetireButtonEnable(true);

            // Static per-room counters are reset so the battle scene starts counting from zero for
            // this room.
            BattleBase.num_coin = 0;
            BattleBase.num_item = 0;
            BattleBase.countSpecialSkill = 0;

            QmaDungeonRoomInstanceData.Room room = m_RoomInfo.GetRoom(m_RoomId);
            CoroutineOutParameter<RoomEventResult> rer = new CoroutineOutParameter<RoomEventResult>();
            // The room event may reboot the app, so the rebooting check below stops the scenario
            // before it writes any resume data.
            yield return CoExecRoomEvent(room, rer);

            // CoExecRoomEventで再起動させることなどがあるため必要
            if (RootScene.IsRebooting())
            {
                yield break;
            }

            if (rer.output.happeningResult != null)
            {
                m_ResumeMainData.SetChallengeEventResult(rer.output.happeningResult);
            }

            // Per-member damage and special-skill counts from the room are added to the running
            // totals in MainData.
            for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
            {
                m_ResumeMainData.totalDamage[i] += BattleBase.totalDamage[i];
            }

            m_ResumeMainData.countSpecialSkill += BattleBase.countSpecialSkill;

            SetRetireButtonEnable(false);
            SetStageMode(StageMode.None);

            // Snapshot after the room. room_no becomes the number of rooms finished, including a
            // failed one, together with HP, chain, rewards, gauge and charge skills. The resume
            // run then starts at the next room.
            m_ResumeData.gameStep = BattleResumeData.GameStep.Main;
            m_ResumeMainData.battleResult = BattleBase.battleResult;
            m_ResumeMainData.room_no = loopRoom + 1;
            m_ResumeMainData.hp = playerStatus.currentHp;
            m_ResumeMainData.combo = chainInfo.chain;
            m_ResumeMainData.rewardList = footer.GetRewardList();
            m_ResumeMainData.skillGauge = m_SkillGaugeControl.Serialize();
            m_ResumeMainData.chargeSkill = m_ChargeSkillList.Serialize();

            // 結果履歴の保存
            // クリア
            if (BattleBase.battleResult == BattleBase.BattleResult.Clear)
            {
                // スルー
                // 最後の部屋ならクリア。最後の部屋でなければスルー
                if (loopRoom + 1 < m_MaxRoom)
                {
                    // '2' is added to the history only for cleared rooms that are not the last. A
                    // cleared final room adds nothing.
                    m_ResumeData.SetQuizHistory('2');
                }
            }

            if (this.isMultiMode)
            {
                // In multiplayer, the shared variables are saved as well, so Start can restore
                // them on resume.
                m_ResumeData.mainData.wsVariable = m_WsGameControl.variableManager.Serialize();
            }

            // ボスの再開情報はクリアしておく
            m_ResumeMainData.roomData = string.Empty;

            // The in-room boss data is cleared before the save, so a resume does not replay a
            // finished room's midpoint state.
            SaveResumeData();

            yield return new WaitForSeconds(1.0f);
        }

        // After the loop, COM handling stops and retire is turned off. Any retire dialog still
        // open is destroyed so it cannot start a second EndProcess.
        m_bQuestFinish = true;
        SetRetireButtonEnable(false);

        if (m_DialogRetire != null)
        {
            Destroy(m_DialogRetire.gameObject);
            m_DialogRetire = null;
        }

        if (BattleBase.battleResult == BattleBase.BattleResult.Failed)
        {
            Dialog dialog = Dialog.Create(gameObject);
            dialog.SetTitle(Master.StringAccessor.Get("GAMEPLAY_MESSAGE_GAMEOVER_TITLE"));
            dialog.SetMessage(Master.StringAccessor.Get("GAMEPLAY_MESSAGE_GAMEOVER"));
            dialog.AddButtonSetOK(null);
            // Waits until the game-over dialog has been closed and its reference compares equal to
            // null.
            yield return new WaitWhile(() => dialog != null);
        }

        // On a clear, COM members post a chat, and the win effect animation is allowed to finish
        // before ending.
        if (BattleBase.battleResult == BattleBase.BattleResult.Clear)
        {
            if (this.isMultiMode)
            {
                ComChat(1005);
            }
            SoundPlayer.PlaySe("SD_WIN");
            dungeonClearEffect.SetActive(true);

            yield return Utils.WaitAnimEnd(dungeonClearEffect);
            yield return new WaitForSeconds(0.8f);
        }

        yield return EndProcess(false);
    }

    /// <summary>
    /// Shared by the normal end and retire. Music stops, any pending quiz log is flushed, and the
    /// output is filled only when a GamePlaySceneOutput was given.
    /// </summary>
    IEnumerator EndProcess(bool bRetire)
    {
        m_BgmManager.End();

        yield return CoSendQuizLog();

        if (m_Output != null)
        {
            m_Output.dungeonPlayType = m_RoomInfo.GetQuestProperty().DungeonPlayType;
            m_Output.is_tutorial = !ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial;
            m_Output.is_multi = isMultiMode;
            m_Output.is_mvp = m_IsMvp;
            if (isMultiMode && m_WsGameControl)
            {
                m_Output.multi_use_charaId = m_Party.GetStatusMyself().idChara;
            }
            m_Output.quest_id = m_ResumeStartData.questId;
            m_Output.difficulty = m_ResumeStartData.difficulty;
            m_Output.quizHistory = m_ResumeData.quizHistory;
            // A retire always reports Failed with zero rooms and an empty challenge list, whatever
            // was played.
            if (bRetire)
            {
                m_Output.result = BattleBase.BattleResult.Failed;
                m_Output.numRoom = 0;
                m_Output.challengeEvent = new List<object>();
            }
            else
            {
                m_Output.result = BattleBase.battleResult;
                // On clear, the room count is room_no. On failure, the failed room is not counted.
                // For example, failing in the third room leaves room_no at 3, so 2 rooms are
                // reported.
                if (m_Output.result == BattleBase.BattleResult.Clear)
                {
                    m_Output.numRoom = (uint)m_ResumeMainData.room_no;
                }
                else
                {
                    //失敗の時は現在の部屋はクリアしていないので-1しておく。
                    m_Output.numRoom = (uint)(m_ResumeMainData.room_no - 1);
                }
                m_Output.challengeEvent = m_ResumeMainData.challengeResult;
            }
            m_Output.countCorrect = m_ResumeMainData.countCorrect;
            m_Output.countWrong = m_ResumeMainData.countWrong;
            // The output chain count is the stored count plus one.
            m_Output.countChainCorrect = m_ResumeMainData.countChainCorrect + 1;
            m_Output.msecTotalAnswerTime = m_ResumeMainData.msecTotalAnswerTime;
            m_Output.countSpecialSkill = m_ResumeMainData.countSpecialSkill;
            m_Output.unisonResult = m_ResumeMainData.unisonResult;
            m_Output.member = party.GetOrgList();
            m_Output.is_com = new bool[(int)(Const.Party.MemberMax)];
            // In single play no member is reported as COM. In multiplayer each slot's COM flag is
            // copied.
            if (isMultiMode)
            {
                for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
                {
                    m_Output.is_com[i] = IsCom(i);
                }
            }
            else
            {
                for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
                {
                    m_Output.is_com[i] = false;
                }
            }
            // Single play reports the party's total damage, adding all four members to the
            // output's existing value. Multiplayer reports only this player's member.
            if (!isMultiMode)
            {
                // 4人分のダメージ
                for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
                {
                    m_Output.totalDamage += m_ResumeMainData.totalDamage[i];
                }
            }
            else
            {
                // Myselfのダメージだけでいい。
                m_Output.totalDamage = m_ResumeMainData.totalDamage[m_WsGameControl.party.GetMyselfOriginIndex()];
            }
        }

        // The screen is wiped to black and the wipe awaited before scenes are unloaded, so the
        // unloading is not visible.
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
        yield return ScreenInfo.WaitWipe();

        // このシーンより後に読み込んだシーンを全て破棄する
        {
            // Walks the scene list from the newest back to this scene and collects the names of
            // later scenes, skipping websocket scenes so the multiplayer connection stays loaded.
            // Names are gathered first and unloaded afterwards, so unloading does not shift the
            // indices being walked.
            List<string> sceneList = new List<string>();
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
            {
                Scene scene = SceneManager.GetSceneAt(i);

                if (scene.name.CompareTo(gameObject.scene.name) == 0)
                {
                    break;
                }

                if (QmaWebsocketObject.IsWebsocketScene(scene))
                {
                    // マルチ通信中はアンロードしない
                    continue;
                }

                sceneList.Add(scene.name);
            }

            // A scene is unloaded only if it is still valid under its name, and each unload is
            // awaited in turn.
            for (int loopScene = 0; loopScene < sceneList.Count; loopScene++)
            {
                Scene scene = SceneManager.GetSceneByName(sceneList[loopScene]);
                if (scene.IsValid())
                {
                    yield return SceneManager.UnloadSceneAsync(scene.name);
                }
            }
        }

        // Hides any loading indicators that are still shown for sync or quiz fetch before this
        // scene exits.
        Loading.Instance.Hide("GameSync", true);
        Loading.Instance.Hide("GetQuiz", true);

        // 後は破棄して終了
        Exit();
    }

    /// <summary>
    /// Plays the room's music, then picks a background type. The last room uses TypeC and sets the
    /// stage to neutral. Other rooms alternate by index parity, so index 2 gets TypeA and index 3
    /// gets TypeB. The background changes between the two run waits, once it reports sync.
    /// </summary>
    IEnumerator CoChangeBg(int idxRoom)
    {
        m_BgmManager.Play(m_Input.room[idxRoom].bgm_id);

        GameStageBgManager.StageType bgType;
        if (isLastRoom)
        {
            bgType = GameStageBgManager.StageType.TypeC;
            m_Stage.NeutralScene();
        }
        else if ((idxRoom & 0x01) == 0)
        {
            bgType = GameStageBgManager.StageType.TypeA;
        }
        else
        {
            bgType = GameStageBgManager.StageType.TypeB;
        }

        m_Stage.stageCamera.SetCameraModeNormalPlayer();

        yield return new WaitForSeconds(m_NextRunTime2);

        yield return m_Stage.stageBg.CoChangeBg(
            m_Input.room[idxRoom].bg_id,
            bgType,
            m_Stage.stageCamera.CalcViewPortQuizMode(),
            m_Stage.stageCamera.stageCamera.orthographicSize
        );

        yield return new WaitWhile(() => !m_Stage.stageBg.Sync());

        yield return new WaitForSeconds(m_NextRunTime3);
    }

    /// <summary>
    /// Runs one room and fills result with a new RoomEventResult. A room without a challenge event
    /// runs a standard battle. A room with an event loads that event's scene and configures it. In
    /// multiplayer, unless a retire was confirmed, all clients then sync on room end with the
    /// current party HP.
    /// </summary>
    IEnumerator CoExecRoomEvent(QmaDungeonRoomInstanceData.Room room, CoroutineOutParameter<RoomEventResult> result)
    {
        result.output = new RoomEventResult();
        if (room.ChallengeEvent == null)
        {
            uint rewardNum = (uint)room.Battle.RewardList.Count;

            var monsterList = new List<BattleMonsterData>();
            // Up to three monsters are queued. The first is always added, and the second and third
            // only when present. All of them share the room's reward list and reward count.
            monsterList.Add(new BattleMonsterData(room.Battle.Monster, room.Battle.RewardList, rewardNum));
            if (room.Battle.Monster2 != null)
            {
                monsterList.Add(new BattleMonsterData(room.Battle.Monster2, room.Battle.RewardList, rewardNum));
            }
            if (room.Battle.Monster3 != null)
            {
                monsterList.Add(new BattleMonsterData(room.Battle.Monster3, room.Battle.RewardList, rewardNum));
            }

            // 通常部屋
            yield return CoBattleEvent(monsterList, new System.Random(m_RandRoom.Next()));
        }
        else
        {
            uint event_id = room.ChallengeEvent.EventId;
            string sceneName = string.Empty;

            QmaTableTypes.DungeonEventDetail eventDetail = Master.DungeonEventAccessor.Find(event_id);
            // The event type from the master table decides which scene is loaded. An unknown type
            // throws ArgumentException before any scene loads.
            switch (eventDetail.event_type)
            {
                case QmaEnums.DungeonEventType.Tarai:
                    {
                        sceneName = "BattleTarai";
                        break;
                    }
                case QmaEnums.DungeonEventType.TreasureBox:
                    {
                        sceneName = "BattleTakarabako";
                        break;
                    }
                case QmaEnums.DungeonEventType.Spear:
                    {
                        sceneName = "BattleLance";
                        break;
                    }
                case QmaEnums.DungeonEventType.Arrow:
                    {
                        sceneName = "BattleArrow";
                        break;
                    }
                case QmaEnums.DungeonEventType.Pickpocket:
                    {
                        sceneName = "BattlePickpocket";
                        break;
                    }
                case QmaEnums.DungeonEventType.BonusEnemy:
                    {
                        sceneName = "BattleBonusEnemy";
                        break;
                    }
                case QmaEnums.DungeonEventType.Sawtooth:
                    {
                        sceneName = "BattleSawtooth";
                        break;
                    }
                case QmaEnums.DungeonEventType.Script:
                    {
                        sceneName = "BattleCustomizeEvent";
                        break;
                    }
                default:
                    throw new System.ArgumentException();
            }

            // Once the event scene is loaded, the delegate builds one monster list for the random
            // battle and one for each of the three levels. These go to the first BattleEventBase
            // found. It needs at least one reward entry, because the first entry's box rarity is
            // passed in, and it takes a fresh seed from the room generator.
            yield return co_scene(sceneName, CoSceneOption.SceneEnd, delegate (Scene _scene, LoadSceneMode _mode)
            {
                BattleEventBase[] comps = FindObjectsOfType<BattleEventBase>();

                var monster = new List<BattleMonsterData>();
                monster.Add(new BattleMonsterData(
                    room.ChallengeEvent.BattleRand.Monster,
                    room.ChallengeEvent.RewardList,
                    (uint)(room.ChallengeEvent.BattleRand.RewardList.Count)));
                var level1 = new List<BattleMonsterData>();
                level1.Add(new BattleMonsterData(
                    room.ChallengeEvent.BattleLevel1.Monster,
                    room.ChallengeEvent.BattleLevel1.RewardList,
                    (uint)(room.ChallengeEvent.BattleLevel1.RewardList.Count)));
                var level2 = new List<BattleMonsterData>();
                level2.Add(new BattleMonsterData(
                    room.ChallengeEvent.BattleLevel2.Monster,
                    room.ChallengeEvent.BattleLevel2.RewardList,
                    (uint)(room.ChallengeEvent.BattleLevel2.RewardList.Count)));
                var level3 = new List<BattleMonsterData>();
                level3.Add(new BattleMonsterData(
                    room.ChallengeEvent.BattleLevel3.Monster,
                    room.ChallengeEvent.BattleLevel3.RewardList,
                    (uint)(room.ChallengeEvent.BattleLevel3.RewardList.Count)));

                comps[0].SetParameter(event_id, room.ChallengeEvent.RewardList[0].BoxRarity,
                                      monster, level1, level2, level3,
                                      (uint)(room.ChallengeEvent.RewardList.Count),
                                      new System.Random(m_RandRoom.Next()),
                                      result.output.happeningResult);
            });
        }

        // After a confirmed retire the room-end sync is skipped. Otherwise the party HP is
        // published, and match-named variables are cleared through "unsetmatch".
        if (this.isMultiMode && (!isRetireConfirm))
        {
            QmaHashtable data = new QmaHashtable();
            QmaHashtable set = data.AddHashtable("set");
            set.AddHashValue(QmaWsVarName.GamePlay.PartyHp, playerStatus.currentHp);
            data.AddHashValue("unsetmatch", QmaWsVarName.RoomEvent.Delete);     //「マッチ名を含む変数」をリセット

            yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.GamePlay.RoomEnd, data, true, null, true);
        }
        yield return null;
    }

    /// <summary>
    /// Unused assets are freed before the standard battle scene loads. The delegate then hands the
    /// monster list and seeded generator to the BattleStdCommon in that scene.
    /// </summary>
    IEnumerator CoBattleEvent(List<BattleMonsterData> monsterData, System.Random rnd)
    {
        yield return Utils.UnloadUnusedAssets();
        yield return co_scene("BattleStd", CoSceneOption.SceneEnd, delegate (Scene scene, LoadSceneMode mode)
        {
            BattleStdCommon comp = FindObjectOfType<BattleStdCommon>();
            comp.SetMonsterSettings(monsterData, rnd);
        });
    }

    /// <summary>
    /// Runs after the per-frame updates, so the info panel and bubbles follow the camera and unit
    /// positions for this frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateWindow();
        UpdateFukidashi();
    }

    /// <summary>
    /// Only visible bubbles are moved. Each one follows the view-index unit plus the offset,
    /// projected through the stage camera, and a missing unit leaves its bubble where it is.
    /// </summary>
    void UpdateFukidashi()
    {
        if (m_Stage == null)
        {
            return;
        }

        for (int i = 0; i < fukidashi.Length; i++)
        {
            if (fukidashi[i].IsVisible())
            {
                Transform anchorTrans = null;

                BattleUnitPlayer anchorUnit = m_Stage.GetBattlePlayerFromViewIndex(i);
                if (anchorUnit != null)
                {
                    anchorTrans = anchorUnit.transform;
                }

                if (anchorTrans != null)
                {
                    fukidashi[i].SetPosition(anchorTrans.position + fukidashi_offset, m_Stage.stageCamera.stageCamera);
                }
            }
        }
    }

    /// <summary>
    /// Moves the info panel vertically to match the camera's current height fraction h. With a
    /// reference height of 1920 and h of 0.3, the offset is 960 - 576 = 384.
    /// </summary>
    void UpdateWindow()
    {
        if (m_Stage == null)
        {
            return;
        }

        float h = m_Stage.stageCamera.GetCurrentH();
        float offset = canvasScaler.referenceResolution.y * 0.5f - canvasScaler.referenceResolution.y * h;
        // In Expand mode, when the reference aspect (width over height) exceeds the keeper's
        // screen ratio, the real screen height is used instead. It is scaled by reference width
        // over screen width.
        if (canvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand)
        {
            var info = AspectRatioKeeperManager.GetInfo();
            float a = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
            if (a > info.screenRatio)
            {
                // スクリーンの方が縦長
                float unit = canvasScaler.referenceResolution.x / info.screenW;
                offset = (info.screenH * 0.5f - info.screenH * h) * unit;
            }
        }

        transInfo.localPosition = new Vector3(transInfo.localPosition.x, offset, transInfo.localPosition.z);
    }

    /// <summary>
    /// Gives the wait effect prefab only when the gauge is full. Otherwise it gives null.
    /// </summary>
    GameObject GetSkillWaitEffectPrefab(bool isOn)
    {
        // 時間経過で溜まったときのエフェクト
        return (isOn) ? skillWaitEffect : null;
    }

    /// <summary>
    /// Passed to the gauge setup in Start as the level-change callback. It shows or clears the wait
    /// effect on the unit at that origin index.
    /// </summary>
    public void ChangeSkillLevelCallback(int idx, bool isFull)
    {
        GameObject effect = GetSkillWaitEffectPrefab(isFull);
        m_Stage.GetBattlePlayerFromOriginIndex(idx).SetSkillWaitEffect(isFull, effect);
    }

    /// <summary>
    /// Same effect as ChangeSkillLevelCallback, for callers outside the gauge setup.
    /// </summary>
    public void SetChangeSkillLevel(int idx, bool isFull)
    {
        GameObject effect = GetSkillWaitEffectPrefab(isFull);
        m_Stage.GetBattlePlayerFromOriginIndex(idx).SetSkillWaitEffect(isFull, effect);
    }

    /// <summary>
    /// Assigning the message is what displays the battle log text.
    /// </summary>
    public void AddBattleLog(string message)
    {
        battleLogFlyText.message = message;
    }

    /// <summary>
    /// Lets a room scene record its midpoint state with a snapshot of HP, chain, gauge and charge
    /// skills. room_no is left unchanged, so a resume re-enters the same room. Nothing is saved
    /// here, so the caller must call SaveResumeData. co_scenario clears roomData when the room
    /// ends.
    /// </summary>
    public void SetRoomResumeData(string data)
    {
        m_ResumeMainData.roomData = data;

        m_ResumeData.gameStep = BattleResumeData.GameStep.Main;
        m_ResumeMainData.battleResult = BattleBase.battleResult;
        m_ResumeMainData.hp = playerStatus.currentHp;
        m_ResumeMainData.combo = chainInfo.chain;
        m_ResumeMainData.skillGauge = m_SkillGaugeControl.Serialize();
        m_ResumeMainData.chargeSkill = m_ChargeSkillList.Serialize();
    }

    public string GetRoomResumeData()
    {
        return m_ResumeMainData.roomData;
    }

    /// <summary>
    /// Saving is skipped until the forced tutorial has ended.
    /// </summary>
    public void SaveResumeData()
    {
        if (!ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
        {
            return;
        }
        m_ResumeData.Save();
    }

    public bool isRetireAsking
    {
        get
        {
            return m_IsRetireAsking;
        }
    }
    public bool isRetireConfirm
    {
        get
        {
            return m_IsRetireConfirm;
        }
    }
    public void InitRetire()
    {
        m_IsRetireAsking = false;
        // This starts false; once a retire is confirmed, the room-end sync in CoExecRoomEvent is
        // skipped.
        m_IsRetireConfirm = false;

        if (ResponseCacheBase<TutorialCache>.Instance.Step == TutorialStep.FirstBattle
         || ResponseCacheBase<TutorialCache>.Instance.Step == TutorialStep.SecondBattle)
        {
            m_BtnRetire.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the button's enabled flag changes. In tutorials, InitRetire has already deactivated its
    /// object.
    /// </summary>
    public void SetRetireButtonEnable(bool bEnable)
    {
        m_BtnRetire.enabled = bEnable;
    }

    /// <summary>
    /// Marks the retire question as open and starts the two-step confirmation.
    /// </summary>
    public void OnRetireReqest()
    {
        m_IsRetireAsking = true;
        StartCoroutine(CoRetire());
    }

    IEnumerator CoRetire()
    {
        bool bRetire = false;

        // Two yes/no dialogs are shown in turn. Each wait lasts until the dialog reference
        // compares equal to null. A no at either step clears the asking flag and returns to play.
        m_DialogRetire = Dialog.Create(null);
        m_DialogRetire.SetMessage(Master.StringAccessor.Get("GAMEPLAY_RETIRE_ASK_MESSAGE"));
        m_DialogRetire.AddButtonSetYesNo(delegate
        {
            bRetire = true;
        }, delegate
        {
            bRetire = false;
        });
        yield return new WaitWhile(() => m_DialogRetire != null);

        // No回答が帰って来れば中断終了
        if (bRetire)
        {
            m_DialogRetire = Dialog.Create(null);
            m_DialogRetire.SetMessage(Master.StringAccessor.Get("GAMEPLAY_RETIRE_ASK_MESSAGE2"));
            // m_IsRetireConfirm is set only on the second yes. From then on, CoExecRoomEvent skips
            // its room-end sync.
            m_DialogRetire.AddButtonSetYesNo(delegate
            {
                bRetire = true;
                m_IsRetireConfirm = true;
            }, delegate
            {
                bRetire = false;
            });
            yield return new WaitWhile(() => m_DialogRetire != null);
        }

        // ２回目のNo回答でも中断終了
        if (bRetire)
        {
            // A confirmed retire ends the quest through EndProcess with the retire flag set.
            yield return EndProcess(true);
        }
        else
        {
            m_IsRetireAsking = false;
        }
    }

    /// <summary>
    /// Places each unit 6 units to the right of its idle position, for the tutorial run-in.
    /// </summary>
    public void TutorialEnterInit()
    {
        for (int i = 0; i < (int)Const.Party.MemberMax; i++)
        {
            var unit = m_Stage.GetBattlePlayerFromViewIndex(i);
            Vector3 offset = new Vector3(6.0f, 0f);
            unit.transform.position = m_Stage.objPlayerIdlePositions[i].transform.position + offset;
        }
    }

    /// <summary>
    /// Runs one unit from its current spot to its idle position at tutorialEntrySpeedPerSec. It
    /// then sets the unit to neutral and calls back.
    /// </summary>
    IEnumerator CoTutorialEnterMove(int idxView, CALLBACK cb)
    {
        var unit = m_Stage.GetBattlePlayerFromViewIndex(idxView);

        unit.AnimRun();

        yield return m_Stage.RunGlobal(unit.gameObject.transform, m_Stage.objPlayerIdlePositions[idxView].transform.position, tutorialEntrySpeedPerSec, true);

        unit.AnimNeutral();
        cb();
    }

    /// <summary>
    /// Speed used by the tutorial run-in, in world units per second.
    /// </summary>
    [SerializeField]
    float tutorialEntrySpeedPerSec = 3.0f;

    /// <summary>
    /// Starts the run-in for all four view slots and waits until all four have called back.
    /// </summary>
    public IEnumerator CoTutorialEnterMove()
    {
        int cnt = 0;
        for (int i = 0; i < (int)Const.Party.MemberMax; i++)
        {
            StartCoroutine(
                CoTutorialEnterMove(i, delegate { cnt++; })
            );
        }

        yield return new WaitWhile(() => cnt != 4);
    }

    /// <summary>
    /// First tutorial. The units start off to the right, with the camera on the enemy, and tutorial
    /// script cut 0 plays before room 0. After one room event it writes the same resume snapshot as
    /// co_scenario with room_no fixed at 1, but not charge skills. It then plays the win sequence
    /// and ends.
    /// </summary>
    IEnumerator co_scenario_tutorial1()
    {
        TutorialEnterInit();
        m_Stage.stageCamera.SetCameraModeNormalEnemy();
        m_Stage.wipe.Out(false);
        SetRetireButtonEnable(false);

        {
            TutorialScript ts = TutorialScript.GetInstance();
            ts.Initialize();
            ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial1_0.txt");
            yield return ts.CoPlayCutOne();
        }
        TutorialScript.DestroyInstance();

        {
            // 部屋0
            int loopRoom = 0;
            m_RoomId = loopRoom + 1;
            // Takes one seed from the base generator for room 0, as the first pass of the normal
            // loop would.
            m_RandRoom = new System.Random(m_RandBase.Next());
            GameInfo.stage.SetCurrentRoomByIndex(loopRoom);

            SetStageName(loopRoom, m_MaxRoom);
            SetStageMode(StageMode.None);
            InitRoom(loopRoom);
            TutorialEnterInit();

            // 2回目以降走る。
            if (loopRoom > 0)
            {
                m_Stage.stageBg.SetFever(false);
                m_Stage.RunScene();

                yield return m_Stage.roomNumber.CoDisp(loopRoom, isLastRoom);

                yield return new WaitForSeconds(m_NextRunTime1);
                if (!isLastRoom)
                {
                    m_Stage.RunScene();
                }
            }
        }

        BattleBase.num_coin = 0;
        BattleBase.num_item = 0;
        BattleBase.countSpecialSkill = 0;
        {
            // 部屋0
            QmaDungeonRoomInstanceData.Room room = m_RoomInfo.GetRoom(m_RoomId);

            // 戦闘開始。
            CoroutineOutParameter<RoomEventResult> rer = new CoroutineOutParameter<RoomEventResult>();
            // Runs room 0's event and records any challenge result. Unlike co_scenario, there is
            // no rebooting check afterwards.
            yield return CoExecRoomEvent(room, rer);
            if (rer.output.happeningResult != null)
            {
                m_ResumeMainData.SetChallengeEventResult(rer.output.happeningResult);
            }
        }

        for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
        {
            m_ResumeMainData.totalDamage[i] += BattleBase.totalDamage[i];
        }

        m_ResumeMainData.countSpecialSkill += BattleBase.countSpecialSkill;

        SetStageMode(StageMode.None);

        yield return new WaitForSeconds(1.0f);

        // Saved as one finished room, whatever the battle result.
        m_ResumeData.gameStep = BattleResumeData.GameStep.Main;
        m_ResumeMainData.battleResult = BattleBase.battleResult;
        m_ResumeMainData.room_no = 1;
        m_ResumeMainData.hp = playerStatus.currentHp;
        m_ResumeMainData.combo = chainInfo.chain;
        m_ResumeMainData.rewardList = footer.GetRewardList();
        m_ResumeMainData.skillGauge = m_SkillGaugeControl.Serialize();

        m_ResumeData.mainData = m_ResumeMainData;

        SaveResumeData();

        stage.stageCamera.SetCameraModeNormalPlayer();
        SoundPlayer.PlaySe("SD_WIN");
        dungeonClearEffect.SetActive(true);

        yield return m_Stage.PlayerPleasure(0.5f, 1.0f);
        yield return Utils.WaitAnimEnd(dungeonClearEffect);

        yield return EndProcess(false);
    }
    
    /// <summary>
    /// Second tutorial. It plays the normal entry sequence, then runs only room 0, with the same
    /// snapshot, save and win sequence as the first tutorial.
    /// </summary>
    IEnumerator co_scenario_tutorial2()
    {
        m_Stage.wipe.Out(false);
        SetRetireButtonEnable(false);

        yield return CoStart();

        {
            // 部屋0
            int loopRoom = 0;
            m_RoomId = loopRoom + 1;
            m_RandRoom = new System.Random(m_RandBase.Next());
            GameInfo.stage.SetCurrentRoomByIndex(loopRoom);

            SetStageName(loopRoom, m_MaxRoom);
            SetStageMode(StageMode.None);
            m_Stage.stageCamera.SetCameraModeNormalPlayer();
            InitRoom(loopRoom);

            // 2回目以降走る。
            if (loopRoom > 0)
            {
                m_Stage.stageBg.SetFever(false);
                m_Stage.RunScene();

                yield return m_Stage.roomNumber.CoDisp(loopRoom, isLastRoom);

                yield return new WaitForSeconds(m_NextRunTime1);
                if (!isLastRoom)
                {
                    m_Stage.RunScene();
                }
            }
        }

        BattleBase.num_coin = 0;
        BattleBase.num_item = 0;
        BattleBase.countSpecialSkill = 0;
        {
            // 部屋0
            QmaDungeonRoomInstanceData.Room room = m_RoomInfo.GetRoom(m_RoomId);
            
            // 戦闘開始。
            CoroutineOutParameter<RoomEventResult> rer = new CoroutineOutParameter<RoomEventResult>();
            // Runs room 0's event and records any challenge result, as in the first tutorial.
            yield return CoExecRoomEvent(room, rer);
            if (rer.output.happeningResult != null)
            {
                m_ResumeMainData.SetChallengeEventResult(rer.output.happeningResult);
            }
        }

        for (int i = 0; i < (int)(Const.Party.MemberMax); i++)
        {
            m_ResumeMainData.totalDamage[i] += BattleBase.totalDamage[i];
        }

        m_ResumeMainData.countSpecialSkill += BattleBase.countSpecialSkill;

        SetStageMode(StageMode.None);

        yield return new WaitForSeconds(1.0f);

        m_ResumeData.gameStep = BattleResumeData.GameStep.Main;
        m_ResumeMainData.battleResult = BattleBase.battleResult;
        m_ResumeMainData.room_no = 1;
        m_ResumeMainData.hp = playerStatus.currentHp;
        m_ResumeMainData.combo = chainInfo.chain;
        m_ResumeMainData.rewardList = footer.GetRewardList();
        m_ResumeMainData.skillGauge = m_SkillGaugeControl.Serialize();

        m_ResumeData.mainData = m_ResumeMainData;

        SaveResumeData();

        stage.stageCamera.SetCameraModeNormalPlayer();
        SoundPlayer.PlaySe("SD_WIN");
        dungeonClearEffect.SetActive(true);

        yield return m_Stage.PlayerPleasure(0.5f, 1.0f);
        yield return Utils.WaitAnimEnd(dungeonClearEffect);

        yield return EndProcess(false);
    }

    void tutorialCutEndEvent(TutorialScript _ts, int _localCount, int _cutNo)
    {
    }
}
