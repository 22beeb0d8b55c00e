/*
 * Holds a mid-battle snapshot that is written to and read from battle_resume.xml in
 * Application.persistentDataPath through the QmaConfigFile base, which calls MakeXmlNode, Parse,
 * MakePass and IsDirty. SerializableList wraps a List so that JsonUtility, which does not take a
 * bare list at the top level, can turn the quiz id log into JSON. The gameStep value decides which
 * sections exist. Start adds start_data, Create also adds dungeon_data, and Main adds main_data as
 * well. Writing and parsing use the same >= thresholds, so a file is read back with the sections
 * that were written for its step.
 */
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

/// シリアライズ可能リスト
[System.Serializable]
public class SerializableList<T>
{
    /// <summary>
    /// A public field, so JsonUtility serializes it under the key "obj".
    /// </summary>
    public List<T> obj;
    public SerializableList() { obj = new List<T>(); }
    public SerializableList(IEnumerable<T> collection) { obj = new List<T>(collection); }
    public SerializableList(int capacity) { obj = new List<T>(capacity); }
    public int Count { get { return obj.Count; } }
    public T this[int index]
    {
        get { return this.obj[index]; }
        set { this.obj[index] = value; }
    }
    public void Add(T item) { this.obj.Add(item); }
    public void Clear() { this.obj.Clear(); }
}

/// <summary>
/// バトル中断時に途中のセーブデータ
/// </summary>
public class BattleResumeData : QmaConfigFile
{
    private static readonly string FILENAME = "battle_resume.xml";
    /// <summary>
    /// Written into the version node. Parse overwrites m_Version with whatever the file holds.
    /// </summary>
    private static readonly uint VERSION = 1;

    /// <summary>
    /// The sections are gated with &gt;= comparisons, so these numeric values must keep their Start
    /// &lt; Create &lt; Main order.
    /// </summary>
    public enum GameStep
    {
        Start = 1,
        Create = 2,
        Main = 3,
    }

    /// <summary>
    /// Returned by MakePass. The copy constructor carries over only this field.
    /// </summary>
    private string m_Pass;
    private uint m_Version;
    private GameStep m_GameStep;
    private StringBuilder m_QuizHistory;
    private StringBuilder m_QuizLog;
    private SerializableList<int> m_QuizIdLog;

    [System.Serializable]
    public class StartData
    {
        public QmaEnums.DungeonPlayType playType; // 探索種別
        public uint questId;       // クエストID
        public int seed;           // 乱数シード
        public QmaEnums.DungeonDifficulty difficulty;  // 選択した難易度
        public uint playerStep;        // 難易度最大段階
    }
    private StartData m_StartData;

    /// <summary>
    /// The object and its JSON text are kept side by side. The setter serializes once, so
    /// MakeXmlNode saves the object as it was when it was assigned, not any later changes to it.
    /// </summary>
    private object m_DungeonData;
    private string m_DungeonDataSerialized;

    [System.Serializable]
    public class MainData
    {
        /// <summary>
        ///  今戦闘の結果
        /// </summary>
        public BattleBase.BattleResult battleResult;
        /// <summary>
        /// 攻撃順で最後に攻撃したプレイヤーのインデックス
        /// </summary>
        public int idxAttackPlayerCur;
        /// <summary>
        /// 現在の残りHP
        /// </summary>
        public uint hp;
        /// <summary>
        /// ダンジョンのマスNO
        /// </summary>
        public int room_no;
        /// <summary>
        /// 現在のコンボ数
        /// </summary>
        public int combo;
        /// <summary>
        /// 「何問正解したら報酬」チャレンジイベントの成否履歴
        /// </summary>
        public List<object> challengeResult;

        /// <summary>
        /// Magic報酬に抽選する数
        /// </summary>
        public uint numMagica;
        /// <summary>
        /// 報酬リスト
        /// </summary>
        public List<QmaEnums.RewardRarity> rewardList;
        public GameSkillGaugeControl.SkillSerializeData skillGauge;
        /// <summary>
        /// 前問正解だったかのフラグ
        /// </summary>
        public bool correctPrev;
        /// <summary>
        /// 正解数
        /// </summary>
        public uint countCorrect;
        /// <summary>
        /// 不正解数
        /// </summary>
        public uint countWrong;
        /// <summary>
        /// 正解チェーン数
        /// </summary>
        public uint countChainCorrect;
        /// <summary>
        /// 全問解答に掛けた総経過時間(ms)
        /// </summary>
        public ulong msecTotalAnswerTime;
        /// <summary>
        /// スペシャルスキル発動回数
        /// </summary>
        public uint countSpecialSkill;
        /// <summary>
        /// ユニットごとの攻撃総ダメージ数
        /// </summary>
        public ulong[] totalDamage;
        /// <summary>
        /// ユニゾン解答結果リスト
        /// </summary>
        public List<UnisonQuizResult> unisonResult;
        
        /// <summary>
        /// チャージ済みスキルの状態
        /// </summary>
        public string chargeSkill;
        /// <summary>
        /// WebSocket用変数
        /// </summary>
        public string wsVariable;
        /// <summary>
        /// あそびゴコロ部屋番号
        /// </summary>
        public string roomData;
        
        public MainData()
        {
            rewardList = new List<QmaEnums.RewardRarity>();
            challengeResult = new List<object>();
            unisonResult = new List<UnisonQuizResult>();
            // These defaults are the JSON literals for an empty array and an empty object.
            chargeSkill = "[]";
            wsVariable = "{}";
            roomData = string.Empty;
            // One damage total per unit slot, with four slots.
            totalDamage = new ulong[4];
        }

        /// <summary>
        /// Appends without clearing, so calling this twice keeps both sets of results.
        /// </summary>
        public void SetChallengeEventResult(List<object> result)
        {
            for (int i = 0; i < result.Count; i++) {
                this.challengeResult.Add(result[i]);
            }
        }
    }
    private MainData m_MainData;

    /// コンストラクタ
    public BattleResumeData() : base(QmaConfigFile.Mode.DummyHeader, Application.persistentDataPath, Filename())
    {
        m_Version = VERSION;

        m_QuizHistory = new StringBuilder(128);
        m_QuizLog = new StringBuilder(512);
        m_QuizIdLog = new SerializableList<int>();
    }

    /// <summary>
    /// Copies only the crypto pass. The step, logs and data sections all start empty.
    /// </summary>
    public BattleResumeData(BattleResumeData data) : base(QmaConfigFile.Mode.DummyHeader, Application.persistentDataPath, Filename())
    {
        m_Pass = data.m_Pass;
        m_Version = VERSION;

        m_QuizHistory = new StringBuilder(128);
        m_QuizLog = new StringBuilder(512);
        m_QuizIdLog = new SerializableList<int>();
    }

    /// ファイル名
    private static string Filename()
    {
        return FILENAME;
    }

    /// ファイル消去
    public static void RemvoeFile()
    {
        // Any exception from path building or deletion is swallowed, so a failed delete goes
        // unreported.
        try {
            string pathname = System.IO.Path.Combine(Application.persistentDataPath, FILENAME);
            if (System.IO.File.Exists(pathname)) {
                System.IO.File.Delete(pathname);
            }
        } catch (System.Exception) { }
    }

    /// <summary>
    /// Returns whatever SetCryptoPass last stored, which is null if it was never called.
    /// </summary>
    protected override string MakePass()
    {
        return m_Pass;
    }

    /// パス設定
    public void SetCryptoPass(string _pass)
    {
        m_Pass = _pass;
    }

    /// ゲームステップを設定
    public GameStep gameStep
    {
        set { m_GameStep = value; }
        get { return m_GameStep; }
    }

    /// 各画面のダンジョンデータ
    public object dungeonData
    {
        set {
            this.m_DungeonData = value;
            this.m_DungeonDataSerialized = Json.Serialize(m_DungeonData);
        }
        get { return m_DungeonData; }
    }

    /// クイズ状況　
    public string quizHistory { get { return m_QuizHistory.ToString(); } }
    public List<int> quizIdLog { get { return m_QuizIdLog.obj; } }
    /// クイズログ
    public string quizLog { get { return m_QuizLog.ToString(); } }

    /// 状況設定
    public void SetQuizHistory(char code)
    {
        // Each call adds one character, so the history grows by one code per call.
        m_QuizHistory.Append(code);
    }

    /// ログ設定
    public void SetQuizLog(int idQuiz, string answer)
    {
        // Both branches record the id. Only the first answer is written without the "::"
        // separator. For example, (5,"A") and then (8,"B") give ids [5,8] and the log "A::B".
        if (m_QuizIdLog.obj.Count > 0) {
            m_QuizIdLog.obj.Add(idQuiz);
            m_QuizLog.Append("::" + answer);
        } else {
            m_QuizIdLog.obj.Add(idQuiz);
            m_QuizLog.Append(answer);
        }
    }
    /// ログをクリア
    public void ClearQuizLog()
    {
        m_QuizIdLog.obj.Clear();
        // The answer log gets a fresh builder while the id list is cleared in place.
        m_QuizLog = new StringBuilder(512);
    }

    public StartData startData
    {
        set { m_StartData = value; }
        get { return m_StartData; }
    }
    public MainData mainData
    {
        set { this.m_MainData = value; }
        get { return m_MainData; }
    }

    /// 読み込み
    public void Load()
    {
        Load(Application.persistentDataPath, "battle_resume.xml");
    }

    protected override bool IsDirty()
    {
        // Reports dirty on every query.
        return true;
    }

    protected override void PostSave()
    {
        // 何もしない
    }

    /// <summary>
    /// XMLのパース
    /// </summary>
    protected override bool Parse(System.Xml.XmlDocument xml)
    {
        // The root element must be named battle_resume, matching the element MakeXmlNode creates.
        System.Xml.XmlNode root = xml.SelectSingleNode("battle_resume");

        // version
        m_Version = ReadXmlNode<uint>(root, "version");

        // status ノード
        System.Xml.XmlNode conf = root.SelectSingleNode("status");

        // Read as an enum name, which matches the gameStep.ToString() text that MakeXmlNode
        // writes.
        gameStep = ReadXmlNodeEnum<GameStep>(conf, "game_step");
        // Appends onto the existing builders, so parsing into an instance that already holds logs
        // concatenates the file text onto them.
        m_QuizHistory.Append(ReadXmlNode<string>(conf, "quiz_history"));
        m_QuizLog.Append(ReadXmlNode<string>(conf, "quiz_log"));
        // Unlike the two builders, the id list is replaced entirely by the deserialized one.
        m_QuizIdLog = JsonUtility.FromJson<SerializableList<int>>(ReadXmlNode<string>(conf, "quiz_id_log"));

        // スタートデータ
        if (gameStep >= GameStep.Start)
        {
            System.Xml.XmlNode startData = root.SelectSingleNode("start_data");
            m_StartData = JsonUtility.FromJson<StartData>(startData.InnerText);
        }
        if (gameStep >= GameStep.Create)
        {
            m_DungeonDataSerialized = ReadXmlNode<string>(root, "dungeon_data");
            // Both the raw JSON and its deserialized object are restored, so saving again writes
            // the same text back.
            m_DungeonData = Json.Deserialize(m_DungeonDataSerialized);
        }

        // メインデータ
        if (gameStep >= GameStep.Main)
        {
            System.Xml.XmlNode mainDataConf = root.SelectSingleNode("main_data");
            m_MainData = JsonUtility.FromJson<MainData>(mainDataConf.InnerText);
        }

        return true;
    }


    protected override System.Xml.XmlNode MakeXmlNode(System.Xml.XmlDocument xml)
    {
        PcTimer PCT = new PcTimer();

        // root ノード
        System.Xml.XmlNode root = xml.CreateElement("battle_resume");

        // version ノード
        System.Xml.XmlNode version = root.AppendChild(xml.CreateElement("version"));
        version.InnerText = m_Version.ToString();

        // conf ノード
        System.Xml.XmlNode conf = root.AppendChild(xml.CreateElement("status"));
        // Writes the enum name, for example "Main", not its number.
        conf.AppendChild(xml.CreateElement("game_step")).InnerText = gameStep.ToString();
        conf.AppendChild(xml.CreateElement("quiz_history")).InnerText = m_QuizHistory.ToString();
        conf.AppendChild(xml.CreateElement("quiz_log")).InnerText = m_QuizLog.ToString();
        conf.AppendChild(xml.CreateElement("quiz_id_log")).InnerText = JsonUtility.ToJson(m_QuizIdLog);

        // 開始ノード
        if (gameStep >= GameStep.Start)
        {
            System.Xml.XmlNode startData = root.AppendChild(xml.CreateElement("start_data"));
            startData.InnerText = JsonUtility.ToJson(m_StartData);
        }

        if (gameStep >= GameStep.Create)
        {
            System.Xml.XmlNode dungeonData = root.AppendChild(xml.CreateElement("dungeon_data"));
            // Stores the string cached by the dungeonData setter rather than serializing again
            // now.
            dungeonData.InnerText = this.m_DungeonDataSerialized;
        }

        if (gameStep >= GameStep.Main)
        {
            System.Xml.XmlNode mainData = root.AppendChild(xml.CreateElement("main_data"));
            mainData.InnerText = JsonUtility.ToJson(m_MainData);
        }

        return root;
    }
}
