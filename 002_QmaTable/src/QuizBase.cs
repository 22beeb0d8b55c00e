/*
 * Provides the shared base for a quiz question screen. It wraps a blackboard component that shows
 * the question lines and owns the countdown timer. It offers helpers to load question text from an
 * XML node, shuffle association-quiz lines, compute the early-answer bonus, and play judge effects
 * and one magic circle per question. Subclasses run Awake and Start through Unity, then load data,
 * drive their own step machine with QuizTimer, and report results through the static jJudge and
 * bIsQuizEnd, which every quiz instance shares.
 */
using System.Xml;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Serializable holder that pairs a quiz type with an array of correct counts.
/// </summary>
[System.Serializable]
public class UnisonQuizResult {
    public QmaEnums.QuizType quizType;
    public uint[] countCorrect;
}

public abstract class QuizBase : MonoBehaviour
{
	/// <summary>
	/// Steps for subclass state machines; a subclass may use only some of them.
	/// </summary>
	public enum STEP
	{
		SYNC_INIT,
		SYNC,
		IDLE,
		COUNTDOWN_INIT,
		COUNTDOWN,
		CHOOSING,
		HINT,
		DECIDE,
		JUDGE_TIME,
		JUDGE,
		JUDGE_ANIM,
		OUT_ANIM,
		END,
	};

    public enum JUDGE : int
    {
        NOT_INPUT = 0,
        CORRECT   = 1,
        WRONG     = 2,
        TIME_UP   = 3,

    }

    /// <summary>
    /// Both are static, so the judgement and the end flag outlive the quiz object until Initialize
    /// or Awake clears them.
    /// </summary>
    public static QuizBase.JUDGE jJudge;
	public static bool bIsQuizEnd;

    protected bool bIsTimeup { get { return kokuban.Timer.IsTimeUp; } }
    protected bool isTimeStop = false;

    /// <summary>
    /// Setting true stops the text reveal and the timer. Setting false only clears the flag and
    /// restarts neither.
    /// </summary>
    protected bool bIsStopQuizText
    {
        get
        {
            return this.isStopQuizText;
        }

        set
        {
            this.isStopQuizText = value;
            
            if (value)
            {
                kokuban.StopTextOpen();
                kokuban.Timer.Stop();
            }
        }
    }

    /// <summary>
    /// Write-only. Setting true stops the text reveal and the timer, and GetIsDecide reads the
    /// stored value.
    /// </summary>
    protected bool bIsDecide
    {
        set
        {
            this.isDecide = value;

            if (isDecide)
            {
                kokuban.StopTextOpen();
                kokuban.Timer.Stop();
            }
        }
    }

    private bool isStopQuizText = false;
    private bool isDecide       = false;

	//-------------------------------------------
	[Space( 10 )]
	[Header("黒板")]
	[SerializeField]
	private QuizKokuban kokuban;

	//-------------------------------------------
    [Header("判定エフェクト関連")]
    [SerializeField]
    private Transform judgeEffectParent;
    private QuizJudge judgeEffect;

	//-------------------------------------------
    [Header("魔法陣関連")]
    [SerializeField]
    private Transform magicCircleParent;
    private MagicCircle magicCircle;

	//-------------------------------------------
	[Header("クイズ解答")]
	[SerializeField]
	protected GameObject objAnsBox;
    [SerializeField]
    protected Text textAnswer;

    [SerializeField]
    private QuizEarlySolveUI quizEarlySolve;

    //-------------------------------------------
    [Space( 10 )]
    [Header("デバッグ情報")]
    [SerializeField]
    protected Text       textQuizID;
    [SerializeField]
    protected GameObject objCorrectBtn;
    [SerializeField]
    protected GameObject objWrongBtn;

    //-------------------------------------------
    [HideInInspector]
    public UnisonQuizResult unisonResult;
    protected QmaTableTypes.UnisonQuizDifficultyDetail unisonQuizDifficulty;
    protected XmlNode nodeQuiz;
    private QmaEnums.QuizGenre qGenre;
    private bool spellBook;

    /// <summary>
    /// Counters that subclasses advance by Time.deltaTime for their idle and judge delays.
    /// </summary>
    protected float genericTimer = 0f;
    protected float judgeTime    = 0f;

    public static readonly float DefaultMaxTime         = 20f;

    // クイズの文章を表示するのに必要な行数
    private static readonly int QuizQuestionTextRowsNum = 4;

    /// <summary>
    /// Child element names of a question node, one for each blackboard line.
    /// </summary>
    private readonly string[] strQuizTextElementNode =
    {
        "text1", "text2", "text3", "text4", "text5", "text6",
        "text7", "text8"
    };

    [Header("早解きボーナス")]
    [SerializeField]
    private float earlyAnswerPerfectTime = 17.0f;

    private int   quizID      = -1;
    private string strChoise  = string.Empty;
    private QmaEnums.QuizType qtype = QmaEnums.QuizType.Ox;

    /// <summary>
    /// Seconds a subclass waits between the decision and judging.
    /// </summary>
    protected float waitTime = 0.5f;


	/// <summary>
	/// Clears the shared judgement and end flag before a quiz; the item-count parameters aren't
	/// read here.
	/// </summary>
	public static void Initialize( int zettaikaito_num = 0, int jikanencho_num = 0, int lorvivel_num = 0 )
    {
        jJudge = JUDGE.NOT_INPUT;
        bIsQuizEnd = false;
    }

	protected void Awake()
    {
        // With no board assigned, the first QuizKokuban found in the scene is used; if there is
        // none, indexing kokubans[0] throws.
        if (kokuban == null)
        {
            var kokubans = FindObjectsOfType<QuizKokuban>();
            kokuban = kokubans[0];
        }

        // The text reveal and the timer stay stopped until the subclass opens the text.
        bIsStopQuizText = true;
        
        jJudge = JUDGE.NOT_INPUT;
        bIsQuizEnd = false;
        isDecide = false;
        nodeQuiz = null;

        genericTimer = 0;
        // Every quiz starts with the 20-second default limit.
        kokuban.Timer.Set(DefaultMaxTime);
        objAnsBox.SetActive(false);

        // 保険
        if (unisonQuizDifficulty.difficulty == 0)
        {
            unisonQuizDifficulty.add_time_chotato64 = 30;
            unisonQuizDifficulty.add_time_chotato96 = 30;
        }
    }

	protected void Start()
	{
        SetEarlyAnswerTime(earlyAnswerPerfectTime);
	}

    protected void SetEarlyAnswerTime(float perfectTime)
    {
        // Both rates are fractions of the 20-second default: a perfect time of 17 gives a warning
        // rate of 0.85, and the fixed 5-second pinch gives 0.25. A later call overwrites an
        // earlier one.
        kokuban.Timer.WarningRate = perfectTime / DefaultMaxTime;
        kokuban.Timer.PinchRate = 5f / DefaultMaxTime;
        quizEarlySolve.perfectTime = perfectTime;
        quizEarlySolve.greatTime = 5f;
    }

    /// <summary>
    /// Unity editor reset that looks up the answer box and debug objects by name, so they must
    /// exist in the scene.
    /// </summary>
    public void Reset()
    {
        objAnsBox     = GameObject.Find("AnswerBox");
        textAnswer    = GameObject.Find("DispAnswerText").GetComponent<Text>();

        textQuizID    = GameObject.Find("DebugCanvas/GameObject/QuizIDText").GetComponent<Text>();
        objCorrectBtn = GameObject.Find("DebugCanvas/GameObject/ButtonCorrect");
        objWrongBtn   = GameObject.Find("DebugCanvas/GameObject/ButtonWrong");
    }

    /// @brief  Questionの文章を読み込む
    public void LoadQuizText()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        for (int i = 0; i < this.strQuizTextElementNode.Length; ++i)
        {
            kokuban.SetText(i, nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[i]).InnerText);
        }
	}

    /// @brief  連想クイズ専用 Questionの文章を読み込む
    public void LoadQuizTextRensou()
    {
        // opt picks which of the four shown rows stay in place and which are shuffled. int.Parse
        // throws if the opt text isn't an integer.
        int opt = int.Parse(this.nodeQuiz.SelectSingleNode("opt").InnerText);

        // idxs maps each shown row to a source element. It starts in order, so any opt value
        // without a case keeps the original order.
        int[] idxs = { 0, 1, 2, 3 };

        kokuban.SetQuizType(QmaEnums.QuizType.Rensou, false );
        
        switch (opt)
        {
            case 0:
                // Random.Range with integers excludes max, so (0, 4) shuffles all four rows and
                // (1, 4) keeps row 0 while shuffling rows 1 to 3.
                QuizRensouQuestionTextRandom(ref idxs, 0, 4);
                break;
            case 1:
                QuizRensouQuestionTextRandom(ref idxs, 1, 4);
                break;
            case 2:
                // The single-number overload keeps row 1 in place and shuffles the other three.
                QuizRensouQuestionTextRandom(ref idxs, 1);
                break;
            case 3:
                QuizRensouQuestionTextRandom(ref idxs, 2, 4);
                break;
            case 4:
                QuizRensouQuestionTextRandom(ref idxs, 2);
                break;
            case 5:
                {
                    // Rows 0 and 2 stay in place, so only rows 1 and 3 may swap.
                    int[] hide = { 0, 2 };
                    QuizRensouQuestionTextRandom(ref idxs, hide);
                }
                break;
            case 6:
                {
                    int[] hide = { 1, 2 };
                    QuizRensouQuestionTextRandom(ref idxs, hide);
                }
                break;
            // 1行限定
            case 8:
                // Rows 0 to 2 are shuffled and row 3 stays in place.
                QuizRensouQuestionTextRandom(ref idxs, 0, 3);
                break;
            case 9:
                QuizRensouQuestionTextRandom(ref idxs, 1, 3);
                break;
            case 10:
                {
                    int[] hide = { 1, 3 };
                    QuizRensouQuestionTextRandom(ref idxs, hide);
                }
                break;
            case 12:
                QuizRensouQuestionTextRandom(ref idxs, 0, 2);
                break;
            case 13:
                break;
            case 14:
                break;
            case 15:
                break;
        }

        // Only the first four elements are shown, so text5 to text8 never appear in this mode.
        for (int i = 0; i < QuizQuestionTextRowsNum; ++i)
        {
            string node = this.strQuizTextElementNode[idxs[i]];
            kokuban.SetText(i, nodeQuiz.SelectSingleNode(node).InnerText);
        }
    }

    /// <summary>
    /// Swaps random pairs within [min, max) eight times; entries outside that range keep their
    /// place.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int min, int max)
    {
        for (int i = 0; i < QuizQuestionTextRowsNum * 2; ++i)
        {
            // ４つ分回ってるだけの状態
            int a = Random.Range(min, max);
            int b = Random.Range(min, max);
            int t = idx[a];
            idx[a] = idx[b];
            idx[b] = t;
        }
    }

    /// <summary>
    /// Collects the three rows other than fix_val, shuffles them, and writes them back around it.
    /// With fix_val 1, tmp {0,2,3} shuffled to {3,0,2} gives idx {3,1,0,2}. It writes row numbers
    /// rather than the earlier contents of idx, so idx is expected to start in order.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int fix_val)
    {
        int        rows = QuizQuestionTextRowsNum - 1;
        int[]      tmp  = new int[rows];
        int j = 0;
        for (int i = 0; i < QuizQuestionTextRowsNum; ++i)
        {
            if (i != fix_val)
            {
                tmp[j] = i;
                ++j;
            }
        }

        for (int i = 0; i < rows * 2; ++i)
        {
            // ４つ分回ってるだけの状態
            int a = Random.Range(0, rows);
            int b = Random.Range(0, rows);
            int t = tmp[a];
            tmp[a] = tmp[b];
            tmp[b] = t;
        }

        j = 0;

        for (int i = 0; i < QuizQuestionTextRowsNum; ++i)
        {
            if (i != fix_val)
            {
                idx[i] = tmp[j];
                ++j;
            }
        }
    }

    /// <summary>
    /// Works like the single-row version but for a list of fixed rows. Only the first two entries
    /// of hide_idx are checked, so exactly two are expected.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int[] hide_idx)
    {
        int        rows = QuizQuestionTextRowsNum - hide_idx.Length;
        int[]      tmp  = new int[rows];
        int j = 0;
        for (int i = 0; i < QuizQuestionTextRowsNum; ++i)
        {
            if (i != hide_idx[0] && i != hide_idx[1])
            {
                tmp[j] = i;
                ++j;
            }
        }

        for (int i = 0; i < rows * 2; ++i)
        {
            // ４つ分回ってるだけの状態
            int a = Random.Range(0, rows);
            int b = Random.Range(0, rows);
            int t = tmp[a];
            tmp[a] = tmp[b];
            tmp[b] = t;
        }

        j = 0;

        for (int i = 0; i < QuizQuestionTextRowsNum; ++i)
        {
            if (i != hide_idx[0] && i != hide_idx[1])
            {
                idx[i] = tmp[j];
                ++j;
            }
        }
    }

    public float GetUseTime()
    {
        return kokuban.Timer.ElapsedTime;
    }

    /// <summary>
    /// Only a correct answer earns a bonus, and it is based on the time still left on the board
    /// timer.
    /// </summary>
    public void GetEarlyAnswerBonus(out float bonusRatio)
    {
        // 早解きボーナス 満点
        float earlyAnswerBonus = 0;

        if (jJudge == JUDGE.CORRECT)
        {
            float timeCount = this.GetTimeCount();

            if (timeCount >= this.earlyAnswerPerfectTime)
            {
                earlyAnswerBonus = 1f;
            }
            else
            {
                // With remaining time t and perfect time P, this equals t/P, and it is 1 once t
                // reaches P. The ratio is that value divided by 10, so it ranges from 0 to 0.1; P
                // = 17 and t = 8.5 give 0.05.
                earlyAnswerBonus = Mathf.Lerp(0, this.earlyAnswerPerfectTime, timeCount / this.earlyAnswerPerfectTime) / this.earlyAnswerPerfectTime;
            }

            bonusRatio = (100f * earlyAnswerBonus) / 1000f;
        }
        else
        {
            bonusRatio = 0f;
        }
    }

    public float GetTimeCount()
    {
        return kokuban.Timer.RemainTime;
    }

    // 時間経過で時間切れを判定する
    public bool QuizTimer()
    {
        float deltaTime = Time.deltaTime;

        // Called every frame while choosing: plays or stops the timer according to isTimeStop,
        // then returns whether the limit ran out.
        if (isTimeStop)
        {
            kokuban.Timer.Stop();
        }
        else
        {
            kokuban.Timer.Play();
        }
    

        return kokuban.Timer.IsTimeUp;
    }

    public void SetQuizTimerMaxCount( float time )
    {
        kokuban.Timer.Set(time);
    }

    public void SetQuizTimerCount( float time )
    {
        kokuban.Timer.Reset(time);
    }

    public void SetUnisonQuizDifficulty(QmaTableTypes.UnisonQuizDifficultyDetail detail)
    { unisonQuizDifficulty = detail; }


    public void SetAnswerText(string text)
    {
        textAnswer.text = text;
    }

    public bool IsAllDispQuizText()
    {
        return kokuban.isOpenEnd;
    }

    public void OpenQuizText()
    {
        kokuban.PlayTextOpen();
    }

    public void OpenRensouHint(int line)
    {
        kokuban.SetTextOpen(line, 15 ); // YOU DON'T SAY(5) + ヒントこっそり(10) = 15
    }

    public bool UpdateQuizTextRensou(bool isQuizStop, bool isSpeedUP)
    {
        bool isCompleted = false;

        return isCompleted;
    }

    public void SetGenre(QmaEnums.QuizGenre g)
    {
        qGenre = g;
        kokuban.SetQuizGenre(g);
    }

    public QmaEnums.QuizGenre GetGenre()
    {
        return qGenre;
    }

    public void SetSpellBook(bool spell_book)
    {
        spellBook = spell_book;
        kokuban.SetSpellBook(spell_book);
    }

    public bool GetSpellBook()
    {
        return spellBook;
    }

    /// <summary>
    /// PlayJudge also reads the stored type. Choushiwake questions hide the answer box; every other
    /// type shows it.
    /// </summary>
    public void SetQuizType(QmaEnums.QuizType qtype)
    {
        this.qtype = qtype;
        kokuban.SetQuizType(this.qtype, false);

        bool isDispAnserBox = true;
        bool isAnswer       = true;
        if (this.qtype == QmaEnums.QuizType.Choushiwake )
        {
            isDispAnserBox = false;
            isAnswer       = false;
        }
        objAnsBox.SetActive(isDispAnserBox);
    }

    /// <summary>
    /// Each call appends to QuizHistory, so calling it twice records the ID twice.
    /// </summary>
    public void SetQuizID(int i_quiz_id)
    {
        quizID = i_quiz_id;
        QuizHistory.Push(quizID);
    }

    public int GetQuizID()
    {
        return quizID;
    }

    public string GetChoiceString()
    {
        return strChoise;
    }

    public void SetChoiceString(string str)
    {
        strChoise = str;
    }

    public bool GetIsDecide()
    {
        return isDecide;
    }

    /// <summary>
    /// Rewrites the debug ID text; the four-choice quiz calls it every frame.
    /// </summary>
    public void DebugMode()
    {
        textQuizID.text = "QuizID:" + quizID.ToString() + " " + qGenre;
    }


    public void PlayTimer()
    {
        kokuban.Timer.Play();
    }

    public bool IsTimeUp()
    {
        return kokuban.Timer.IsTimeUp;
    }

    public void PlayJudge( JUDGE _judge )
    {
        // The judge effect of a single GamePlayScene takes priority. Otherwise a cached effect is
        // kept, or the Judge3D prefab is loaded and placed under judgeEffectParent, or under this
        // object when none is assigned.
        var scene = GameObject.FindObjectsOfType<GamePlayScene>();
        if (scene.Length == 1)
        {
            judgeEffect = scene[0].playEffect.quizJudge;
        }

        if (judgeEffect == null)
        {
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(
            "SceneData/Quiz/Effect/q_judgment/prefabs/Judge3D.prefab");
            var obj      = GameObject.Instantiate<GameObject>(prefab);
            var parent   = judgeEffectParent ?? transform;
            obj.transform.SetParent( parent, false );
            judgeEffect  = obj.GetComponent<QuizJudge>();
        }

        switch ( _judge )
        {
            case JUDGE.CORRECT:
            {
                // A correct answer on a Choutatou question plays the GoodGreat variant, and
                // NOT_INPUT plays nothing.
                if ( qtype == QmaEnums.QuizType.Choutatou )
                {
                    judgeEffect.PlayGoodGreat();
                }
                else
                {
                    judgeEffect.PlayGood();
                }
            }
            break;

            case JUDGE.TIME_UP:
            {
                judgeEffect.PlayTimeUp();
            }
            break;

            case JUDGE.WRONG:
            {
                judgeEffect.PlayBad();
            }
            break;

            case JUDGE.NOT_INPUT:
            default:
            break;
        }
    }

    // 再生中見てるから、pollingで書いてる
    public bool IsJudgePlaying()
    {
        // Returns false until PlayJudge has created or found an effect.
        if (judgeEffect == null)
        {
            return false;
        }

        return judgeEffect.IsPlaying();
    }

    public void PlayMagicCircle(Vector3 position, bool bPlaySe = true)
    {
        // Only one circle per quiz object: once it exists, later calls return without playing the
        // sound.
        if (magicCircle != null)
        {
            return;
        }

        magicCircle = MagicCircle.Create(magicCircleParent, position);
        if (bPlaySe)
        {
            SoundPlayer.PlaySe("SD_OK");
        }
    }

    public void ShowEarlySolve(int earlyBonus)
    {
        // Passes the remaining time so the UI can choose its bonus text.
        quizEarlySolve.ShowBonusText(GetTimeCount(), earlyBonus);
    }

    public bool IsBranchedQuiz()
    {
        bool isBranched = false;
        for (int i = 0; i < strQuizTextElementNode.Length; ++i)
        {
            // Only a '*' after the first character counts. "abc*def" gives 3 and marks a branch,
            // while a leading '*' gives 0 and does not. Every text element must exist.
            int index = nodeQuiz.SelectSingleNode(strQuizTextElementNode[i]).InnerText.IndexOf("*");
            if (index > 0)
            {
                isBranched = true;
                break;
            }
        }
        return isBranched;
    }
}
