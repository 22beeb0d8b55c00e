/*
 * Runs one four-choice quiz question on top of QuizBase. Start loads the question XML, puts its
 * text on the board, and shuffles the correct answer and three distractors into four buttons,
 * remembering which slot is correct. Update then walks a step machine: a short idle delay, timed
 * choosing, decision, a judge delay, judging with effects and per-slot animations, and finally the
 * shared end flag. Button handlers and the two item actions feed into it by recording a slot and
 * jumping to DECIDE, while the static choice string exposes the picked text to other code.
 */
using System.Xml;

using UnityEngine;
using UnityEngine.UI;

public class Quiz4taku : QuizBase {

    /// <summary>
    /// Text of the chosen button, shared by all instances. It stays empty when time runs out with
    /// no pick.
    /// </summary>
    public static string choice = string.Empty;

    /// <summary>
    /// Perfect time for the early-answer bonus, used in place of the base default when the question
    /// text marks a branch with '*'.
    /// </summary>
    [SerializeField]
    private float branchedQuizPerfectTime;

    private STEP step = STEP.IDLE;

    //-------------------------------------------
    [Header("Quiz 4taku")]
    [SerializeField]
    private GameObject[] objChoices = new GameObject[CHOICES_NUM];

    [SerializeField]
    private Animator[] animChoices = new Animator[CHOICES_NUM];

    //-------------------------------------------
    [SerializeField]
    private Button[] btnChoices = new Button[CHOICES_NUM];

    [SerializeField]
    private Text[] textChoices = new Text[CHOICES_NUM];
    //-------------------------------------------
    private int iAnswer = -1;

    /// <summary>
    /// iChoice is the slot the player picked, or -1 when there is none. iAnswer above is the
    /// correct slot set by Set4Choices, and the JUDGE step compares the two.
    /// </summary>
    private int iChoice = -1;
    //-------------------------------------------
    [Space(10)]
    [SerializeField]
    private GameObject[] objMagicCirclePos = new GameObject[CHOICES_NUM];

	// Use this for initialization
    void Start()
    {
        base.Start();

        // Question data already selected elsewhere is used first; otherwise a very easy
        // four-choice question with no genre is searched for and loaded here.
        QuizSearch oQuizSearch = QuizSearch.Instance;
        nodeQuiz = oQuizSearch.GetQuizData();

        if (nodeQuiz == null)
        {
            oQuizSearch.Initialize
            (
                QmaEnums.QuizGenre.Nongenre,
                QuizSearch.DIFFICULTY.VERY_EASY,
                QmaEnums.QuizType.Yontaku
            );
            TextAsset oBinaryData = oQuizSearch.Search();
            nodeQuiz = oQuizSearch.Load(oBinaryData);
        }

        // SetQuizID also pushes the ID onto QuizHistory.
        SetGenre(oQuizSearch.GetGenre());
        SetQuizID(oQuizSearch.GetQuizID());

        LoadQuizText();

        // This must run after nodeQuiz is set, since IsBranchedQuiz reads its text nodes. It
        // overrides the perfect time that base.Start set.
        if (IsBranchedQuiz())
        {
            SetEarlyAnswerTime(branchedQuizPerfectTime);
        }

        Set4Choices(nodeQuiz);

        // The buttons stay off until the idle delay in Update ends.
        SetBtnEnable(false);

        choice = string.Empty;
    }

    /// <summary>
    /// Unity editor reset that fills the serialized references by scene path, so each named object
    /// must exist in the open scene. base.Reset first finds the shared answer box and debug
    /// objects.
    /// </summary>
    public new void Reset()
    {
        base.Reset();

        objChoices[0] = GameObject.Find("quiz_4choice/quiz_4_1");
        objChoices[1] = GameObject.Find("quiz_4choice/quiz_4_2");
        objChoices[2] = GameObject.Find("quiz_4choice/quiz_4_3");
        objChoices[3] = GameObject.Find("quiz_4choice/quiz_4_4");

        animChoices[0] = objChoices[0].GetComponent<Animator>();
        animChoices[1] = objChoices[1].GetComponent<Animator>();
        animChoices[2] = objChoices[2].GetComponent<Animator>();
        animChoices[3] = objChoices[3].GetComponent<Animator>();

        btnChoices[0]  = GameObject.Find("quiz_4choice/quiz_4_1/Button").GetComponent<Button>();
        btnChoices[1]  = GameObject.Find("quiz_4choice/quiz_4_2/Button").GetComponent<Button>();
        btnChoices[2]  = GameObject.Find("quiz_4choice/quiz_4_3/Button").GetComponent<Button>();
        btnChoices[3]  = GameObject.Find("quiz_4choice/quiz_4_4/Button").GetComponent<Button>();

        textChoices[0] = GameObject.Find("quiz_4choice/quiz_4_1/Button/Text").GetComponent<Text>();
        textChoices[1] = GameObject.Find("quiz_4choice/quiz_4_2/Button/Text").GetComponent<Text>();
        textChoices[2] = GameObject.Find("quiz_4choice/quiz_4_3/Button/Text").GetComponent<Text>();
        textChoices[3] = GameObject.Find("quiz_4choice/quiz_4_4/Button/Text").GetComponent<Text>();

        string[] postions = {"Pos1", "Pos2", "Pos3", "Pos4"};
        // The loop runs to objMagicCirclePos.Length, so that array can't be longer than the four
        // names.
        for (var pos = 0; pos < objMagicCirclePos.Length; pos++)
        {
            objMagicCirclePos[pos] = GameObject.Find(postions[pos]);   
        }
    }

    // Update is called once per frame
    void Update()
    {
        DebugMode();

        switch (step)
        {
            case STEP.IDLE:
                // Half a second after start, the question text begins to reveal and the buttons
                // turn on. Setting bIsStopQuizText to false only clears the flag.
                genericTimer += Time.deltaTime;
                if (genericTimer >= 0.5f)
                {
            
                    OpenQuizText();
                    SoundPlayer.PlaySe("SD_START");
                    SetBtnEnable(true);
                    bIsStopQuizText = false;
                    step = STEP.CHOOSING;
                }

                break;

            case STEP.CHOOSING:
            
                genericTimer += Time.deltaTime;
                
                // QuizTimer keeps the board timer running and reports time up; a button press
                // jumps straight to DECIDE instead.
                if (QuizTimer())
                {
                    step = STEP.DECIDE;
                }

                break;

            case STEP.DECIDE:
            
                // Setting this stops the text reveal and the timer, which freezes the remaining
                // time for the bonus calculation.
                bIsDecide = true;
            
                // The step stays in DECIDE until a pick exists or time is up.
                if (iChoice >= 0 || bIsTimeup)
                {
                    if (iChoice >= 0)
                    {
                        choice = textChoices[iChoice].text;
                    }

                    SetBtnEnable(false);
                    step = STEP.JUDGE_TIME;
                }

                break;

            case STEP.JUDGE_TIME:
            
                judgeTime += Time.deltaTime;
                if (judgeTime >= waitTime)
                {
                    step = STEP.JUDGE;
                }

                break;

            case STEP.JUDGE:
            
                // The answer box was hidden in Set4Choices and is shown only now.
                objAnsBox.SetActive(true);

                // With no pick, iChoice is -1, which differs from any slot Set4Choices assigns, so
                // a timeout falls through to TIME_UP.
                if (iAnswer == iChoice)
                {
                    jJudge = JUDGE.CORRECT;
                    PlayJudge(JUDGE.CORRECT);
                }
                else if (bIsTimeup)
                {
                    jJudge = JUDGE.TIME_UP;
                    PlayJudge(JUDGE.TIME_UP);
                }
                else
                {
                    jJudge = JUDGE.WRONG;
                    PlayJudge(JUDGE.WRONG);
                }

                // This loop's iChoice is a local that hides the field, so the player's pick is
                // untouched. The correct slot gets the Correct trigger and the other three get
                // Wrong.
                for (int iChoice = 0 ; iChoice < animChoices.Length ; ++iChoice)
                {
                    if (iChoice == iAnswer)
                    {
                        animChoices[iChoice].SetTrigger("Correct");
                    }
                    else
                    {
                        animChoices[iChoice].SetTrigger("Wrong");
                    }
                }

                step = STEP.JUDGE_ANIM;

                break;

            case STEP.JUDGE_ANIM:

                // Moves on as soon as IsJudgePlaying reports true.
                if (IsJudgePlaying())
                {
                    step = STEP.OUT_ANIM;
                }

                break;

            case STEP.OUT_ANIM:

                step = STEP.END;

                break;

            case STEP.END:

                // bIsQuizEnd is static, so other code can poll it to learn the quiz has finished.
                bIsQuizEnd = true;

                break;
        }
    }

    /// @brief  表示する順番をランダムで決める
    /// @return     true:成功, false:失敗
    bool Set4Choices(XmlNode nodeQuiz)
    {
        if (nodeQuiz == null)
        {
            return false;
        }

        // idx maps each slot to an answer index, where 0 is the correct answer and 1 to 3 are
        // distractors. Eight random swaps mix it, and a swap of an entry with itself is allowed.
        int[] idx = { 0, 1, 2, 3 };
        for (int i = 0; i < CHOICES_NUM * 2; ++i)
        {
            // ４つ分回ってるだけの状態
            int a = Random.Range(0, CHOICES_NUM);
            int b = Random.Range(0, CHOICES_NUM);
            int t = idx[a];
            idx[a] = idx[b];
            idx[b] = t;
        }

        // 正解がどこにあるのか決める
        iAnswer = -1;
        // The correct answer's slot is wherever idx holds 0; for example idx {2,0,3,1} gives
        // iAnswer 1, so the second button shows the right answer.
        for (int i = 0; i < CHOICES_NUM; ++i)
        {
            if (idx[i] == 0)
            {
                iAnswer = i;
                break;
            }
        }


        string[]   answers  = new string[4];

        // The quiz node needs at least one answer child and three disttext children. The disttext
        // indices are mixed the same way and the first three are used.
        XmlNodeList nodeAns = nodeQuiz.SelectNodes("answer");
        XmlNodeList nodeDist = nodeQuiz.SelectNodes("disttext");
        int nodeDistCount = nodeDist.Count;
        int[] rDist = new int[nodeDistCount];

        for (int i = 0; i < nodeDistCount; ++i)
        {
            rDist[i] = i;
        }
  
        for (int i = 0; i < nodeDistCount * 2; ++i)
        {
            // ４つ分回ってるだけの状態
            int a = Random.Range(0, nodeDistCount);
            int b = Random.Range(0, nodeDistCount);
            int t = rDist[a];
            rDist[a] = rDist[b];
            rDist[b] = t;
        }

        answers[0] = nodeAns[0].InnerText;  // 正解
        answers[1] = nodeDist[rDist[0]].InnerText;
        answers[2] = nodeDist[rDist[1]].InnerText;
        answers[3] = nodeDist[rDist[2]].InnerText;
        

        for (int i = 0; i < textChoices.Length; ++i)
        {
            // Slot i shows answers[idx[i]], so with idx {2,0,3,1} slot 0 shows the second
            // distractor.
            textChoices[i].text = answers[idx[i]];
        }

        // The answer text is filled in now but kept hidden until JUDGE.
        textAnswer.text = nodeAns[0].InnerText;
        objAnsBox.SetActive(false);

        return true;
    }

    /// <summary>
    /// Button handlers for the four slots: each records its slot and jumps to DECIDE without
    /// waiting for the timer check.
    /// </summary>
    public void SetChoice1()
    {
        SetChoice(0);
        step = STEP.DECIDE;
    }

    public void SetChoice2()
    {
        SetChoice(1);
        step = STEP.DECIDE;
    }

    public void SetChoice3()
    {
        SetChoice(2);
        step = STEP.DECIDE;
    }

    public void SetChoice4()
    {
        SetChoice(3);
        step = STEP.DECIDE;
    }

    /// <summary>
    /// Selects the correct slot outright. SetChoice has already started a magic circle, so this
    /// second PlayMagicCircle call returns early when the first one created it.
    /// </summary>
    public void PushZettaikaito()
    {
        SetChoice(iAnswer);
        PlayMagicCircle(objMagicCirclePos[iChoice].transform.position, true);
        step = STEP.DECIDE;
    }

    /// <summary>
    /// Hides two different wrong slots picked at random. The loops retry until the picks avoid the
    /// correct slot and each other, which ends because three wrong slots exist. The step is not
    /// changed, so the player still has to pick.
    /// </summary>
    public void PushLorvivel()
    {
        int deleteAnsNum1 = -1;
        do
        {
            deleteAnsNum1 = UnityEngine.Random.Range(0, CHOICES_NUM);
        }
        while (iAnswer == deleteAnsNum1);

        int deleteAnsNum2 = -1;
        do
        {
            deleteAnsNum2 = UnityEngine.Random.Range(0, CHOICES_NUM);
        }
        while (iAnswer == deleteAnsNum2 || deleteAnsNum1 == deleteAnsNum2);

        if (objChoices[deleteAnsNum1].activeSelf) objChoices[deleteAnsNum1].SetActive(false);
        if (objChoices[deleteAnsNum2].activeSelf) objChoices[deleteAnsNum2].SetActive(false);
        
    }

    private void SetChoice(int choice)
    {
        // Also stores the slot's text in the base choice string that GetChoiceString reads.
        iChoice = choice;
        animChoices[iChoice].SetTrigger("Choice");
        PlayMagicCircle(objMagicCirclePos[iChoice].transform.position, true);
        SetChoiceString(textChoices[choice].text);
    }

    /// <summary>
    /// Turns the Button components on or off while leaving their GameObjects visible.
    /// </summary>
    private void SetBtnEnable(bool is_enable)
    {
        for (int i = 0 ; i < btnChoices.Length ; ++i)
        {
            btnChoices[i].enabled = is_enable;
        }
    }

    /// <summary>
    /// Initialized before any instance exists, so the field arrays above are created with 4
    /// elements.
    /// </summary>
    private static int CHOICES_NUM = 4;
};
