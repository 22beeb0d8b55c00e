/*
 * Runs one ordering quiz: the player checks up to four shuffled choice toggles in the order they
 * think is right. The quiz is judged correct only if the press order matches the ascending answer
 * numbers. Start loads the quiz node, takes the number of choices from the opt node, and has
 * SetChoice fill the toggles and the answer text. Update then steps through IDLE, CHOOSING or
 * DECIDE, JUDGE_TIME, JUDGE, JUDGE_ANIM and END. PushAction keeps playerAns and answerOrder as
 * parallel press-order lists, and CheckAnswerCount moves to DECIDE once every choice in play is
 * checked.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// クイズ再生クラス
/// </summary>
public class QuizJunbannate : QuizBase
{
    //  .Public members..................................................................

    [Header("QuizJunbanate")]
    public GameObject JunbanPanelUI;

    /// <summary>
    /// Four choice slots; only the first choiceCount are activated and given listeners.
    /// </summary>
    [SerializeField] private JunbannateChoice[] ChoiceToggle = new JunbannateChoice[4];

    //  .Private members.................................................................
    private string[] ansBox = new string[4];
    /// <summary>
    /// Split in Start into the four press-order marks shown on checked toggles.
    /// </summary>
    private string ansText = "①,②,③,④";

    private bool[] touchEvent = new bool[4];

    /// <summary>
    /// Number of choices in play: 4 minus selectNum.
    /// </summary>
    private int choiceCount = 4;
    private int removeIndex = -1;       //削除する項目の要素番号
    private int choiceNum = 4;
    /// <summary>
    /// How many toggles are checked; also the next free position in playerAns and answerOrder.
    /// </summary>
    private int selectCount = 0;

    /// <summary>
    /// Toggle answer numbers in the order the player checked them, compared position by position
    /// with useAnsIndex.
    /// </summary>
    private int[] playerAns = new int[4];
    /// <summary>
    /// Answer numbers in on-screen slot order after shuffling; slot k shows the text of answer node
    /// correctAns[k]-1.
    /// </summary>
    private int[] correctAns = new int[4];
    /// <summary>
    /// Answer numbers in play in ascending order, which is the expected press order.
    /// </summary>
    private int[] useAnsIndex = new int[4];
    private int selectNum;
    /// <summary>
    /// Slot indexes in press order, with -1 where no press is recorded; starts as {-1,-1,-1,-1}.
    /// </summary>
    private int[] answerOrder = new int[4].Select(v => -1).ToArray();

    private bool bDecide = false;
    QuizBase.STEP step = QuizBase.STEP.IDLE;

    /// <summary>
    /// クイズを初期化する
    /// </summary>
    /// <returns>返却値：なし</returns>
    private void Start()
    {
        //  数値の初期化
        base.Start();

        var quizSearch = QuizSearch.Instance;

        nodeQuiz = quizSearch.GetQuizData();
        // When no quiz data is selected, a very easy no-genre ordering quiz is searched for and
        // loaded so the scene can still run.
        if (nodeQuiz == null)
        {
            quizSearch.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Junbanate);
            TextAsset file = quizSearch.Search();
            nodeQuiz = quizSearch.Load(file, null);
        }

        //  数値の初期化
        SetGenre(quizSearch.GetGenre());
        SetQuizID(quizSearch.GetQuizID());

        //  Bodyの設定
        LoadQuizText();

        XmlNodeList nodeoptlist = nodeQuiz.SelectNodes("opt");
        // An opt value of 2 chooses at random between four choices and three choices with one
        // dropped at random; e.g. selectNum 1 with removeIndex 2 leaves answers 1, 2 and 4.
        if (Int32.Parse(nodeoptlist[0].InnerText) == 2)
        {
            selectNum = UnityEngine.Random.Range(0, 2);
            if (selectNum == 1)
            {
                removeIndex = UnityEngine.Random.Range(0, 4);
            }
        }
        else
        {
            // Any other opt value is the count dropped from the end: opt 1 gives choiceCount 3,
            // using answers 1 to 3.
            selectNum = Int32.Parse(nodeoptlist[0].InnerText);
            removeIndex = -1;
        }
        choiceCount -= selectNum;

        //正解判定用文字列
        ansBox = ansText.Split(new Char[] { ',' });

        //  Choiceの設定
        SetChoice(nodeQuiz);

        //  ButtonのEnable設定
        SetBtnEnable(false);
    }

    /// <summary>
    /// メイン更新処理
    /// </summary>
    /// <returns>返却値：なし</returns>
    private void Update()
    {
        DebugMode();

        switch (step)
        {
            case QuizBase.STEP.IDLE:
                genericTimer += Time.deltaTime;
                // Waits half a second, then shows the question text, enables the toggles and
                // starts choosing.
                if (genericTimer >= 0.5f)
                {
                    OpenQuizText();
                    SetBtnEnable(true);
                    SoundPlayer.PlaySe("SD_START");
                    bIsStopQuizText = false;
                    step = QuizBase.STEP.CHOOSING;
                }
                break;
            case QuizBase.STEP.CHOOSING:
                genericTimer += Time.deltaTime;
                // QuizTimer comes from the base class; when it returns true, judging starts even
                // if the answer is incomplete.
                if (QuizTimer())
                {
                    step = QuizBase.STEP.JUDGE_TIME;
                }
                break;
            case QuizBase.STEP.DECIDE:
                // Reached only through CheckAnswerCount; bIsDecide marks a completed answer before
                // the waitTime delay.
                if (bDecide || bIsTimeup)
                {
                    bIsDecide = true;
                    step = QuizBase.STEP.JUDGE_TIME;
                }
                break;
            case QuizBase.STEP.JUDGE_TIME:
                // Toggles stay locked every frame of the wait, so the answer cannot change before
                // judging.
                SetBtnEnable(false);

                judgeTime += Time.deltaTime;
                if (judgeTime >= waitTime)
                {
                    step = QuizBase.STEP.JUDGE;
                }
                break;
            case QuizBase.STEP.JUDGE:
                //  正誤判定
                objAnsBox.SetActive(true);
                // Correct takes priority over time-up, and time-up over wrong, so a correct full
                // order still counts if the timer also ran out.
                if (IsCheckAnswer())
                {
                    jJudge = JUDGE.CORRECT;
                    PlayJudge(jJudge);
                }
                else if (bIsTimeup)
                {
                    jJudge = JUDGE.TIME_UP;
                    PlayJudge(jJudge);
                }
                else
                {
                    jJudge = JUDGE.WRONG;
                    PlayJudge(jJudge);
                }

                step = QuizBase.STEP.JUDGE_ANIM;
                break;
            case QuizBase.STEP.JUDGE_ANIM:
                if (IsJudgePlaying())
                {
                    step = QuizBase.STEP.OUT_ANIM;
                }
                break;
            case QuizBase.STEP.OUT_ANIM:
                step = QuizBase.STEP.END;
                break;
            case QuizBase.STEP.END:
                // The step stays at END and sets the end flag every frame.
                bIsQuizEnd = true;
                break;
        }
    }

    /// <summary>
    /// 選択肢の初期化
    /// </summary>
    /// <returns>返却値：なし</returns>
    private bool SetChoice(XmlNode nodeQuiz)
    {
        if (nodeQuiz == null)
        {
            return false;
        }

        // Answer nodes are read by position: node n holds the text for answer number n+1.
        XmlNodeList nodeChoicelist = nodeQuiz.SelectNodes("answer");

        //選択肢が4つじゃなかったら
        if (removeIndex != -1)
        {
            //4からremoveしたやつ排除
            List<int> temporlist = new List<int>();
            // Builds {1,2,3,4} and removes the entry at removeIndex; e.g. removeIndex 0 gives
            // {2,3,4}.
            for (int p = 0; p < 4; p++)
            {
                temporlist.Add(p + 1);
            }
            temporlist.RemoveAt(removeIndex);
            useAnsIndex = temporlist.ToArray();
        }
        else
        {
            for (int p = 0; p < choiceCount; p++)
            {
                useAnsIndex[p] = p + 1;
            }
        }
        // Trims the array to the choices in play so later loops and comparisons match choiceCount.
        Array.Resize(ref useAnsIndex, choiceCount);

        //表示順をランダムに並べ替える
        var randam = useAnsIndex.OrderBy(i => Guid.NewGuid()).ToArray();
        int answerIndex = 0;
        foreach (var n in randam)
        {
            // Copies the shuffled numbers into slot order; e.g. {1,2,3} might become correctAns
            // {3,1,2}.
            correctAns[answerIndex] = n;
            answerIndex++;
        }
        Array.Resize(ref correctAns, choiceCount);

        //選択肢をセット
        int charIndex = 0;
        for (int choiceIndex = 0; choiceIndex < choiceCount; choiceIndex++)
        {
            charIndex = correctAns[choiceIndex] - 1;
            ChoiceToggle[choiceIndex].gameObject.SetActive(true);
            ChoiceToggle[choiceIndex].SetToggleIndex(correctAns[choiceIndex]);
            ChoiceToggle[choiceIndex].ToggleText.text = nodeChoicelist[charIndex].InnerText;
        }

        //正解テキストをセット
        string answerChoiceText = string.Empty;
        for (int ansIndex = 0; ansIndex < 4; ansIndex++)
        {
            for (int choiceIndex = 0; choiceIndex < 4; choiceIndex++)
            {
                // Goes through answer numbers in ascending order and appends the text of each slot
                // holding that number, one line per answer. All four slots are checked here, not
                // only choiceCount.
                if (ChoiceToggle[choiceIndex].GetToggleIndex() - 1 == ansIndex)
                {
                    string ansBreakText = nodeChoicelist[ansIndex].InnerText + "\n";
                    answerChoiceText += ansBreakText;
                }
            }
        }
        // Removes the newline after the last entry.
        answerChoiceText = answerChoiceText.TrimEnd(new Char[] { '\n' });

        //デリゲート作成
        UnityAction<bool>[] radioButtonAction = new UnityAction<bool>[4]
        {
            TouchButton01,
            TouchButton02,
            TouchButton03,
            TouchButton04
        };

        //デリゲート追加
        for (int i = 0; i < choiceCount; i++)
        {
            // Toggle i gets TouchButton0(i+1), so PushAction receives a 1-based slot number.
            ChoiceToggle[i].ChoiceToggle.onValueChanged.AddListener(radioButtonAction[i]);
        }

        textAnswer.text = answerChoiceText;
        // The answer box stays hidden until the JUDGE step.
        objAnsBox.SetActive(false);

        if (choiceCount != choiceNum)
        {
            // With fewer than four choices the fourth slot is hidden, because the loop above
            // activated only the first choiceCount.
            ChoiceToggle[choiceNum - 1].gameObject.SetActive(false);
        }

        return true;
    }

    /// <summary>
    /// 該当Toggleが押されたときの処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void TouchButton01(bool value)
    {
        PushAction(1, value);
    }
    public void TouchButton02(bool value)
    {
        PushAction(2, value);
    }
    public void TouchButton03(bool value)
    {
        PushAction(3, value);
    }
    public void TouchButton04(bool value)
    {
        PushAction(4, value);
    }

    private void PushAction(int num, bool bValue)
    {
        // Converts the 1-based slot number to the index used by ChoiceToggle and answerOrder.
        int _num = num - 1;
        if (bValue)
        {
            // A check is recorded only while a position is still free.
            if (selectCount < choiceCount)
            {
                playerAns[selectCount] = ChoiceToggle[_num].GetToggleIndex();
                answerOrder[selectCount] = _num;

                selectCount++;
                touchEvent[num - 1] = true;

                SoundPlayer.PlaySe("SD_TARGET");
            }
        }
        else
        {
            // Removes the unchecked slot from both press-order lists and shifts later entries
            // forward. E.g. answerOrder {2,0,-1,-1} with slot 2 unchecked becomes {0,-1,-1,-1},
            // and selectCount drops from 2 to 1. This runs only while selectCount is below
            // choiceCount.
            if (selectCount < choiceCount)
            {
                for (int i = 0; i < choiceCount; i++)
                {
                    //押したトグルが何番目に押されているか検索し、要素を前に詰める
                    if (answerOrder[i] == _num)
                    {
                        for (int j = i; j < choiceCount; j++)
                        {
                            int nextIndex = j + 1;

                            if (nextIndex < choiceCount)
                            {
                                playerAns[j] = playerAns[nextIndex];
                                answerOrder[j] = answerOrder[nextIndex];
                            }
                        }
                        break;
                    }
                }

                selectCount--;
                touchEvent[_num] = false;

                SoundPlayer.PlaySe("SD_CHANGE");
            }
        }

        //入力された数字をテキストに転写
        SetChoiceNumber();

        //全ての選択肢が押されているかチェック
        CheckAnswerCount(_num);
    }

    /// <summary>
    /// When every choice in play is checked, the magic circle plays at the slot touched last and
    /// the step jumps to DECIDE; otherwise bDecide is cleared.
    /// </summary>
    private void CheckAnswerCount(int toggleIndex)
    {
        if (selectCount == choiceCount)
        {
            PlayMagicCircle(ChoiceToggle[toggleIndex].transform.position, true);
            step = STEP.DECIDE;
            bDecide = true;
        }
        else
        {
            bDecide = false;
        }
    }

    /// <summary>
    /// プレイヤーが選んだ内容と正解の内容が一致しているか判定
    /// </summary>
    /// <returns>返却値：正解していればtrue、不正解であればfalse</returns>
    private bool IsCheckAnswer()
    {
        //アニメーション判定用に代入
        SetToggleAnimator();

        //解説を回答結果にセット
        string answer = string.Empty;
        string punctuation = "##";

        if (!bIsTimeup)
        {
            // Toggle numbers start at 1, so a 0 here means nothing was ever stored at position 0;
            // the first slot's text is then repeated choiceCount times.
            if (playerAns[0] != 0)
            {
                for (int i = 0; i < choiceCount; i++)
                {
                    // Builds the player's answer from slot texts in press order, joined by "##".
                    answer += ChoiceToggle[answerOrder[i]].ToggleText.text;
                    if (i != choiceCount - 1)
                    {
                        answer += punctuation;
                    }
                }
            }
            else
            {
                for (int i = 0; i < choiceCount; i++)
                {
                    answer += ChoiceToggle[0].ToggleText.text;
                    if (i != choiceCount - 1)
                    {
                        answer += punctuation;
                    }
                }
            }
            SetChoiceString(answer);
        }

        //正誤判定
        for (int i = 0; i < choiceCount; i++)
        {
            // The answer is correct only if every position matches. E.g. useAnsIndex {1,3,4} needs
            // playerAns {1,3,4}; {3,1,4} fails at position 0.
            if (playerAns[i] != useAnsIndex[i])
            {
                return false;
            }
        }

        return true;
    }

    private void SetBtnEnable(bool is_enable)
    {
        // Only the choices in play are switched; a hidden fourth slot is left unchanged.
        for (int i = 0; i < choiceCount; i++)
        {
            ChoiceToggle[i].ChoiceToggle.enabled = is_enable;
        }
    }

    /// <summary>
    /// 選択肢に番号を記する
    /// </summary>
    private void SetChoiceNumber()
    {
        //一度テキスト情報をクリアする
        for (int i = 0; i < choiceCount; i++)
        {
            // Clears every label first so an unchecked slot loses its old mark.
            ChoiceToggle[i].ToggleNumber.text = string.Empty;
        }

        //現在の要素番号がわかるようにテキスト情報をセットする
        for (int i = 0; i < choiceCount; i++)
        {
            if (answerOrder[i] != -1)
            {
                // The i-th pressed slot gets the i-th mark; e.g. answerOrder {2,0,-1,-1} puts ① on
                // slot 2 and ② on slot 0.
                ChoiceToggle[answerOrder[i]].ToggleNumber.text = ansBox[i];
            }
        }
    }

    /// <summary>
    /// 並び番号が重複している場合にアニメーターの変更処理
    /// </summary>
    private void SetToggleAnimator()
    {
        //正解しているか判別
        bool[] bJudge = new bool[choiceCount];
        for (int i = 0; i < choiceCount; i++)
        {
            if (playerAns[i] == useAnsIndex[i])
            {
                bJudge[i] = true;
            }
            else
            {
                bJudge[i] = false;
            }
        }

        //アニメーションを再生する処理
        for (int CorrectOrder = 0; CorrectOrder < choiceCount; CorrectOrder++)
            for (int i = 0; i < choiceCount; i++)
            {
                // For each expected position, finds the slot holding that answer number and sets
                // its animator with that position's result and the ansBox mark picked by the
                // answer number.
                if (useAnsIndex[CorrectOrder] == ChoiceToggle[i].GetToggleIndex())
                {
                    ChoiceToggle[i].SetAnimator(bJudge[CorrectOrder], ansBox[useAnsIndex[CorrectOrder] - 1]);
                    break;
                }
            }
    }

    /// <summary>
    /// Replaces the player's picks with the expected order: unchecks all slots, checks them in
    /// expected order, then copies useAnsIndex into playerAns.
    /// </summary>
    private void PushAbsoluteAnswer()
    {
        for (int i = 0; i < choiceCount; i++)
        {
            if (ChoiceToggle[i].IsOnToggle())
            {
                ChoiceToggle[i].ChangeToggleState(false);
            }
        }

        for (int CorrectNum = 0; CorrectNum < choiceCount; CorrectNum++)
            for (int i = 0; i < choiceCount; i++)
            {
                if (useAnsIndex[CorrectNum] == ChoiceToggle[i].GetToggleIndex())
                {
                    ChoiceToggle[i].ChangeToggleState(true);
                    break;
                }
            }

        for (int i = 0; i < choiceCount; i++)
        {
            playerAns[i] = useAnsIndex[i];
        }
    }

    /// <summary>
    /// Unchecks all slots, then checks and locks the toggle holding the first expected answer
    /// number.
    /// </summary>
    private void PushSubAnswer()
    {
        for (int i = 0; i < choiceCount; i++)
        {
            if (ChoiceToggle[i].IsOnToggle())
            {
                ChoiceToggle[i].ChangeToggleState(false);
            }
        }

        for (int i = 0; i < choiceCount; i++)
        {
            if (useAnsIndex[0] == ChoiceToggle[i].GetToggleIndex())
            {
                ChoiceToggle[i].ChangeToggleState(true);
                ChoiceToggle[i].ChoiceToggle.enabled = false;
            }
        }
    }
}
