/*
 * Runs a slot-style quiz in which each character of the answer is picked on its own scrolling
 * reel. Start takes the prepared quiz node from the QuizSearch singleton, or searches a very easy
 * Nongenre slot quiz when none is prepared. SetChoice then builds the reels from that node, and it
 * must run before anything that loops over SlotNodeChoice. Update drives a step machine: a 0.5 s
 * idle wait, then choosing under the quiz timer. After that come an optional DECIDE wait for the
 * reels to settle, a judge delay, the verdict, and the end flag.
 */
using UnityEngine;
using QmaEnums;
using System.Xml;

public class QuizSlot : QuizBase
{
    [SerializeField, Header("Quiz Slot")]
    GameObject NodeSlotCanvus = null;
    [SerializeField]
    GameObject NodeSlot = null;
    [SerializeField]
    GameObject ButtonPrehub = null;
    [SerializeField]
    UnityEngine.UI.Button DesideButton = null;

    private STEP step = STEP.IDLE;

    /// <summary>
    /// Replaced in SetChoice by one reel per answer character, and slotTextCount becomes the answer
    /// length.
    /// </summary>
    private SlotChoice[] SlotNodeChoice = new SlotChoice[4];
    private int slotNodeCount = 3;
    private int slotTextCount = 3;
    private bool bDecideAnswer = false;
    private string slotRandomAnswer;
    private string saveAnswer;
    private bool bPushDebugAnswer = false;

    void Start()
    {
        base.Start();

        QuizSearch searcher = QuizSearch.Instance;
        nodeQuiz = searcher.GetQuizData();
        if (nodeQuiz == null)
        {

            // Fallback for when no quiz was handed over, so the scene can also start on its own.
            searcher.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QuizType.Slot);
            TextAsset txt = searcher.Search();
            nodeQuiz = searcher.Load(txt, null);
        }
        SetGenre(searcher.GetGenre());
        SetQuizID(searcher.GetQuizID());

        LoadQuizText();
        SetChoice(nodeQuiz);
        
    }

    void Update()
    {
        DebugMode();
        switch (step)
        {
            case STEP.IDLE:
                // genericTimer accumulates frame time until 0.5 s have passed, and only then does
                // the question open and input turn on.
                genericTimer += Time.deltaTime;
                if(genericTimer >= 0.5f)
                {
                    OpenQuizText();
                    SoundPlayer.PlaySe("SD_START");
                    SetButtonEnabled(true);
                    bIsStopQuizText = false;
                    step = STEP.CHOOSING;
                }
                break;

            case STEP.CHOOSING:
                genericTimer += Time.deltaTime;
                // A true result from QuizTimer skips DECIDE and goes straight to the judge delay;
                // the JUDGE step then uses bIsTimeup to pick the verdict.
                if (QuizTimer())
                {
                    step = STEP.JUDGE_TIME;
                }
                break;

            case STEP.DECIDE:
                // Entered from SetAnswer. It waits until every reel has finished any forced
                // scroll, unless time ran out first.
                if ((bDecideAnswer && IsFinishedChanged()) || (bIsTimeup))
                {
                    bIsDecide = true;
                    step = STEP.JUDGE_TIME;
                }
                break;

            case STEP.JUDGE_TIME:
                // Input is disabled every frame of the delay, so no reel can change between the
                // decision and the check.
                SetButtonEnabled(false);
                judgeTime += Time.deltaTime;
                if(judgeTime >= waitTime)
                {
                    step = STEP.JUDGE;
                }
                break;

            case STEP.JUDGE:
                objAnsBox.SetActive(true);
                // IsCheckAnswer runs before bIsTimeup is tested, so the reels are coloured and the
                // chosen string is shown even on a time-up.
                if (IsCheckAnswer() && !bIsTimeup)
                {
                    jJudge = JUDGE.CORRECT;
                    PlayJudge(JUDGE.CORRECT);
                }
                else if(bIsTimeup)
                {
                    jJudge = JUDGE.TIME_UP;
                    PlayJudge(JUDGE.TIME_UP);
                }
                else
                {
                    jJudge = JUDGE.WRONG;
                    PlayJudge(JUDGE.WRONG);
                }

                step = STEP.JUDGE_ANIM;
                break;
            case STEP.JUDGE_ANIM:
                if (IsJudgePlaying())
                {
                    step = STEP.OUT_ANIM;
                }
                break;

            case STEP.OUT_ANIM:
                step = STEP.END;
                break;

            case STEP.END:
                bIsQuizEnd = true;
                break;

            default:
                break;
        }
    }

    bool SetChoice(XmlNode nodeQuiz)
    {
        if (nodeQuiz == null)
        {
            return false;
        }
        

        XmlNodeList answer = nodeQuiz.SelectNodes("answer");
        XmlNodeList disttext = nodeQuiz.SelectNodes("disttext");

        // One distractor is picked at random and kept for PushSubAnswer.
        int choiceIndex = Random.Range(0, disttext.Count);
        slotRandomAnswer = disttext[choiceIndex].InnerText;
        // Every distractor must be at least as long as the answer, because each reel takes
        // character i from all of them.
        slotTextCount = answer[0].InnerText.Length;
        slotNodeCount = disttext.Count + 1;
        System.Array.Resize(ref SlotNodeChoice, slotTextCount);

        string[] strSlotTmp = new string[slotTextCount];
        string strTmp = string.Empty;

        // Column i of the answer and the distractors forms reel i, with the correct character
        // first. For example, answer "ABC" with distractors "DEF" and "GHI" gives the reels "ADG",
        // "BEH" and "CFI", each holding 3 letters.
        for (int i = 0; i < slotTextCount; i++)
        {
            strTmp += answer[0].InnerText.Substring(i, 1);
            for (int j = 0; j < slotNodeCount-1; j++)
            {
                strTmp += disttext[j].InnerText.Substring(i, 1);
            }
            strSlotTmp[i] = strTmp;
            strTmp = string.Empty;
        }

        for (int i = 0; i < slotTextCount; i++)
        {
            var objSlot = Instantiate(NodeSlot);
            SlotNodeChoice[i] = objSlot.GetComponent<SlotChoice>();
            SlotNodeChoice[i].transform.SetParent(NodeSlotCanvus.transform, false);
            SlotNodeChoice[i].InstantiateSlotText(slotNodeCount, strSlotTmp[i]);
        }

        DesideButton.onClick.AddListener(SetAnswer);
        SetButtonEnabled(false);

        // RealTextCount is the element count of reel 0, which is letters × 7. With 3 letters that
        // is 21, so the button goes to sibling index 22.
        ButtonPrehub.transform.SetSiblingIndex((SlotNodeChoice[0].RealTextCount() + 1));

        textAnswer.text = answer[0].InnerText;
        saveAnswer = answer[0].InnerText;
        objAnsBox.SetActive(false);

        // The template is hidden only after all of its clones exist.
        NodeSlot.SetActive(false);

        // Every reel is put back on its middle element before play starts.
        for (int i = 0; i < slotTextCount; i++)
        {
            SlotNodeChoice[i].ResetRealPos();
        }

        return true;
    }

    bool IsCheckAnswer()
    {
        string strCheck = string.Empty;

        // The reels' current characters are joined in order, and each reel is coloured against its
        // own expected character, so partial hits show even when the whole string is wrong.
        for (int i = 0; i < slotTextCount; i++)
        {
            strCheck += SlotNodeChoice[i].GetCurrentAnswer();
            SlotNodeChoice[i].SetStringColor(saveAnswer.Substring(i, 1));
        }

        SetChoiceString(strCheck);

        if (strCheck == saveAnswer)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Wired to the decide button. It also ends the debug path in PushAbsoluteAnswer.
    /// </summary>
    void SetAnswer()
    {
        PlayMagicCircle(DesideButton.transform.position , true);
        step = STEP.DECIDE;
        bDecideAnswer = true;
    }

    /// <summary>
    /// Forces each reel to scroll to its correct character. Each reel then clears its finished
    /// flag, so DECIDE waits until every scroll has settled before judging.
    /// </summary>
    void PushAbsoluteAnswer()
    {
        for (int i = 0; i < slotTextCount; i++)
        {
            SlotNodeChoice[i].SetRealAnswerString(saveAnswer.Substring(i, 1));
        }

        SetAnswer();
    }

    /// <summary>
    /// Every copy of the random distractor's character is marked wrong on each reel.
    /// </summary>
    void PushSubAnswer()
    {
        for (int i = 0; i < slotTextCount; i++)
        {
            SlotNodeChoice[i].SetOutSlot(slotRandomAnswer.Substring(i, 1));
        }
    }

    /// <summary>
    /// The decide button and each reel's buttons and scroll are switched together.
    /// </summary>
    void SetButtonEnabled(bool bEnabled)
    {
        DesideButton.enabled = bEnabled;
        for (int i = 0; i < slotTextCount; i++)
        {
            SlotNodeChoice[i].SetSlotButtonEnabled(bEnabled);
        }
    }

    /// <summary>
    /// Reels start out finished, so this only returns false while some reel is still in a forced
    /// scroll.
    /// </summary>
    bool IsFinishedChanged()
    {
        for (int i = 0; i < slotTextCount; i++)
        {
            if (!SlotNodeChoice[i].IsFinishedRealSet())
            {
                return false;
            }
        }

        return true;
    }
}
