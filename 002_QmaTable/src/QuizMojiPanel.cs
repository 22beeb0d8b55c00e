/*
 * Runs a letter-panel quiz round on top of QuizBase. Start loads a quiz XML node, or searches for
 * one if none is cached, then SetAnswer builds answer panels from the first "answer" and shuffled
 * letter buttons from it plus the "disttext" letters. Update then moves the round through IDLE,
 * CHOOSING, DECIDE, JUDGE_TIME, JUDGE, JUDGE_ANIM, OUT_ANIM and END. While choosing, button
 * handlers keep DispAnsText, iInputLength and the panel texts in step. The OK button and the
 * full-answer item jump to DECIDE, and JudgeAnswer compares the typed string against every
 * accepted answer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml;

public class QuizMojiPanel : QuizBase
{
#region 変数

	//クイズ用
	private const int iMaxHintNum = 3;
    private int iCorrectLength;
    private int iChoicesLength;
	private int iAnswerNum;
	private string DispAnsText;

	//イメージ
	[Header("Quiz Mojipanel")]
	[SerializeField] private GameObject objMojipanelUI;
	[Space(10.0f)]
	[SerializeField] private GameObject objChoicesParentUpper;
    [SerializeField] private GameObject objChoicesParentBottom;
    [SerializeField] private GameObject objChoicesBtnPrefab;
	[Space(10.0f)]
	[SerializeField] private GameObject objAnsPanelsParent;
	[SerializeField] private GameObject objAnsPanelPrefab;
	[SerializeField] private GameObject objAnsPanelCollision;
	[Space(10.0f)]
	[SerializeField] public Button btnOK;
	public GameObject objBSBtn;
	public Button btnBS;
	private int iInputLength;

	private STEP step = STEP.IDLE;

	/// <summary>
	/// Holds up to 8 accepted answers; entry 0 supplies the panel count and letters.
	/// </summary>
	private string[] AnswerText = new string[8];
	private string[] strHintText = new string [iMaxHintNum];

    /// <summary>
    /// Ten slots match the largest choice count (MaxNum), and six answer panels cap the answer
    /// length at six letters.
    /// </summary>
    private GameObject[] objChoicesBtn = new GameObject[10];
	private GameObject[] objAnsPanel = new GameObject[6];
#endregion

    // Use this for initialization
    void Start()
    {
        base.Start();
		// iChoicesLength is still 0 here, so only the OK and backspace buttons are affected until
		// SetAnswer creates the letter buttons.
		SetBtnEnable(false);

		QuizSearch instance = QuizSearch.Instance;
		nodeQuiz = instance.GetQuizData();

		if (nodeQuiz == null)
		{
			instance.Initialize(QmaEnums.QuizGenre.Nongenre,
						 QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Mojipanel);
			TextAsset xml = instance.Search();
			nodeQuiz = instance.Load(xml, null);
		}

		SetGenre(instance.GetGenre());
		SetQuizID(instance.GetQuizID());
		LoadQuizText();

		SetAnswer(nodeQuiz);
    }

	public void Reset()
	{
		// Unity calls Reset when the component is added or reset in the editor; these paths fill
		// the serialized fields, but the choice parents and objBSBtn are left as they were.
		base.Reset();

		//モジパネ
		objMojipanelUI = GameObject.Find("MojipanelUI");
		objChoicesBtnPrefab = GameObject.Find("MojipanelUI/Choices/ChoicesBtn");
		objAnsPanelsParent = GameObject.Find("MojipanelUI/AnsPanels");
		objAnsPanelPrefab = GameObject.Find("MojipanelUI/AnsPanels/AnsPanel");
		objAnsPanelCollision = GameObject.Find("MojipanelUI/AnsPanels/AnsPanel/Panelblack");
		btnOK = GameObject.Find("MojipanelUI/Buttons/OKButton").GetComponent<Button>();
		btnBS = GameObject.Find("MojipanelUI/Buttons/BSButton").GetComponent<Button>();
	}

    // Update is called once per frame
	void Update()
    {
		DebugMode();

		switch (step)
		{
			case STEP.IDLE:			//0

				//初期化	
				genericTimer += Time.deltaTime;

				// The 0.5 second delay accumulates over frames in genericTimer before the question
				// opens and input is enabled.
				if (genericTimer >= 0.5f)
				{
					OpenQuizText();
					SoundPlayer.PlaySe("SD_START");
					SetBtnEnable(true);
					bIsStopQuizText = false;

					step = STEP.CHOOSING;
				}

				break;

			case STEP.CHOOSING:		//1

				genericTimer += Time.deltaTime;

				// When QuizTimer reports true, the round follows the same path as pressing OK.
				if (QuizTimer())
				{
					step = STEP.DECIDE;
				}

				break;

			case STEP.DECIDE:		//2

				bIsDecide = true;
				step = STEP.JUDGE_TIME;

				break;

			case STEP.JUDGE_TIME:	//3

				// Runs every frame during the wait, so input stays disabled even if something
				// re-enables it.
				SetBtnEnable(false);

				judgeTime += Time.deltaTime;

				if (judgeTime >= waitTime)
				{
					step = STEP.JUDGE;
				}

				break;

			case STEP.JUDGE:		//4

				//クイズテキスト停止
				bIsStopQuizText = false;

				//回答箱を表示
				objAnsBox.SetActive(true);

				// JudgeAnswer runs before the time-up check, so panel animations also play on a
				// time-up; a time-up still counts as correct only if JudgeAnswer returns true.
				if (JudgeAnswer())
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

				step = STEP.JUDGE_ANIM;
				break;

			case STEP.JUDGE_ANIM:	//5

				// Leaves this step only once IsJudgePlaying returns true.
				if (IsJudgePlaying())
				{
					step = STEP.OUT_ANIM;
				}

				break;

			case STEP.OUT_ANIM:		//6

				step = STEP.END;
				break;

			case STEP.END:		
				//クイズ終了フラグ
				bIsQuizEnd = true;
                break;
        }
    }

	private void SetAnswer(XmlNode nodeQuiz)
	{
        XmlNodeList AnswerNodes = nodeQuiz.SelectNodes("answer");
		iAnswerNum = AnswerNodes.Count;

		for(int i = 0; i < iAnswerNum; i++)
		{
			AnswerText[i] = AnswerNodes[i].InnerText;
		}

        // 答えを作る
        string strCorrectText = AnswerNodes[0].InnerText;  // 本来の答え
        // The panel count always comes from the first answer, even when other answers are
        // accepted.
        iCorrectLength = strCorrectText.Length;

        XmlNodeList ChoicesNodes = nodeQuiz.SelectNodes("disttext");
        string strWrongText = ChoicesNodes[0].InnerText;

        // Hints are drawn from the distractor letters before the choice list is trimmed, so a hint
        // letter may not appear on any button.
        MakeHint(strWrongText);

        // 回答用パネル表示
        for (int i = 0; i < iCorrectLength; ++i)
        {
            objAnsPanel[i] = Instantiate(objAnsPanelPrefab) as GameObject;
            objAnsPanel[i].transform.SetParent(objAnsPanelsParent.transform, false);
            objAnsPanel[i].name = "AnsPanel" + i;
            objAnsPanel[i].GetComponentInChildren<Text>().text = "";
        }
        // Puts the backspace button after the template panel and the new panels, e.g. a 4-letter
        // answer places it at sibling index 5.
        objBSBtn.transform.SetSiblingIndex(iCorrectLength + 1);
        objAnsPanelPrefab.SetActive(false);		

        // 回答用
        textAnswer.text = strCorrectText;

        objAnsBox.SetActive(false);

        // 選択用
        bool bExist = false;

        // Three-letter answers allow 8 buttons and others allow 10; e.g. answer "ABAC" plus 7
        // distractors is 11 letters, which is more than 10, so duplicates are removed.
        if (strCorrectText.Length == 3)
        {
            if (strCorrectText.Length + strWrongText.Length > 8) bExist = true;
        }
        else
        {
            if (strCorrectText.Length + strWrongText.Length > 10) bExist = true;
        }

        // 多すぎるなら正解の重複文字を削除
        string strTmpCorrectText = strCorrectText;
        if (bExist == true)
        {
            // Keeps the first copy of each letter in order, so "ABAC" becomes "ABC" and one button
            // can fill several panels.
            strCorrectText = "";
            strCorrectText += strTmpCorrectText.Substring(0, 1);
            for (int i = 1; i < strTmpCorrectText.Length; ++i)
            {
                bool bFound = false;
                string strCheckString = strTmpCorrectText.Substring(i, 1);
                for (int j = 0; j < i; j++)
                {
                    string strInputString = strTmpCorrectText.Substring(j, 1);
                    if (strCheckString == strInputString)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (bFound == false)
                {
                    strCorrectText += strTmpCorrectText.Substring(i, 1);
                }
            }
        }

        int MaxNum = 10;
        if (strTmpCorrectText.Length == 3) MaxNum = 8;
        iChoicesLength = strCorrectText.Length + strWrongText.Length;
        // Continuing the example, 3 + 7 = 10 and the cap of 10 keeps all of them; if the sum is
        // larger, the trailing distractor letters are dropped.
        iChoicesLength = Mathf.Min(iChoicesLength, MaxNum);


 
        // ボタン表示
        for (int i = 0; i < iChoicesLength; ++i)
        {

            objChoicesBtn[i] = Instantiate(objChoicesBtnPrefab) as GameObject;
            // The first half goes in the upper row and the rest in the bottom row; with 10
            // buttons, indices 0 to 4 are upper.
            if (i < iChoicesLength/2)
            {
                objChoicesBtn[i].transform.SetParent(objChoicesParentUpper.transform, false);
            }
            else
            {
                objChoicesBtn[i].transform.SetParent(objChoicesParentBottom.transform, false);
            }
            // Answer letters come first and distractors follow, so the shuffle below is what hides
            // the answer.
            if (i < strCorrectText.Length)
            {
                objChoicesBtn[i].GetComponentInChildren<Text>().text = strCorrectText.Substring(i, 1);
            }
            else
            {
                int j = i - strCorrectText.Length;
                objChoicesBtn[i].GetComponentInChildren<Text>().text = strWrongText.Substring(j, 1);
            }
            objChoicesBtn[i].name = "ChoicesBtn" + i;
        }

        objChoicesBtnPrefab.SetActive(false);

        // 文字入れかえる
        for (int i = 0; i < 10; i++)
        {
            // Ten random swaps of button texts reorder the letters without changing which letters
            // are present; an index may swap with itself.
            int Index0 = Random.Range(0, iChoicesLength);
            int Index1 = Random.Range(0, iChoicesLength);
            string str = objChoicesBtn[Index0].GetComponentInChildren<Text>().text;
            objChoicesBtn[Index0].GetComponentInChildren<Text>().text = objChoicesBtn[Index1].GetComponentInChildren<Text>().text;
            objChoicesBtn[Index1].GetComponentInChildren<Text>().text = str;
        }

        for (int i = 0; i < iChoicesLength; ++i)
        {
            // Each listener captures its button index, and PushAction reads that button's text at
            // click time, so it sees the shuffled letter.
            AddButtonPushEvent(objChoicesBtn[i].GetComponentInChildren<Button>(), i);
        }
        objChoicesBtnPrefab.SetActive(false);
    }

	private bool JudgeAnswer()
	{
		bool bIsCorrect = false;
		// Stays 0 on a time-up or a miss, so the panel animations then compare against the first
		// answer.
		int Number = 0;
		//答え中に一致した問題があるか確認
		if (bIsTimeup == false)
		{
			for (int i = 0; i < iAnswerNum; i++)
			{
				if (DispAnsText == AnswerText[i])
				{
					Number = i;
					bIsCorrect = true;
					break;
				}
			}
		}

		string careString = "";
		for (int i = 0; i < iCorrectLength; ++i)
		{
			Text text = objAnsPanel[i].GetComponentInChildren<Text>();
			if (text.text.Length == 0)
			{
				// An empty panel becomes a space, so the string passed on always has one character
				// per panel.
				careString += " ";
			}
			else
			{
				careString += text.text;
			}
		}
		SetChoiceString(careString);

		for (int i = 0; i < iCorrectLength; ++i)
		{
			Text text = objAnsPanel[i].GetComponentInChildren<Text>();
			// Each panel is judged separately, so a wrong answer can still show some panels as
			// correct.
			if (AnswerText[Number].Substring(i, 1) == text.text)
			{
				objAnsPanel[i].GetComponentInChildren<Animator>().SetTrigger("correct");
			}
			else
			{
				objAnsPanel[i].GetComponentInChildren<Animator>().SetTrigger("wrong");
			}
		}

		return bIsCorrect;
	}

	private void AddButtonPushEvent(Button btn, int num)
	{
		btn.onClick.AddListener(() => { PushAction(num); });
	}

    private void PushAction(int num)
    {
		// Input stops once every panel is filled, and the rejection sound plays instead.
		if (iInputLength < iCorrectLength)
		{
			DispAnsText += objChoicesBtn[num].GetComponentInChildren<Text>().text;
			objAnsPanel[iInputLength].GetComponentInChildren<Text>().text = objChoicesBtn[num].GetComponentInChildren<Text>().text;
			iInputLength++;

			SoundPlayer.PlaySe("SD_TARGET");
		}
		else
		{
			SoundPlayer.PlaySe("SD_NO1");
		}
    }

	public void PushOKAction()
	{
		//魔法陣の再生
		PlayMagicCircle(btnOK.transform.position, true);
		// Called directly and from PushZettaikaito; Update then sets bIsDecide on the next frame.
		step = STEP.DECIDE;
	}

    public void PushBSAction()
    {
        // Undoes the last PushAction by trimming DispAnsText and clearing the panel at the new
        // iInputLength, keeping the text, count and panels matched.
        if (0 < iInputLength)
		{
            DispAnsText = DispAnsText.Remove(DispAnsText.Length - 1);

			iInputLength--;
			objAnsPanel[iInputLength].GetComponentInChildren<Text>().text = "";

			SoundPlayer.PlaySe("SD_TARGET");
		}
		else
		{
			SoundPlayer.PlaySe("SD_NO1");
		}
    }

	public void PushZettaikaito()
	{
		// 正解を求める
		DispAnsText = AnswerText[0];

		// パネル変化
		for (int i = 0; i < DispAnsText.Length; ++i)
		{
			string charCorrect = DispAnsText.Substring(i, 1);
			objAnsPanel[i].GetComponentInChildren<Text>().text = charCorrect;

			// Every button showing the letter gets the pressed trigger, so repeated letters can
			// light several buttons.
			for (int j = 0; j < iChoicesLength; ++j)
			{
				string charChoice = objChoicesBtn[j].GetComponentInChildren<Text>().text;
				if (charChoice == charCorrect)
				{
					objChoicesBtn[j].GetComponentInChildren<Animator>().SetTrigger("Pressed");
				}
			}
		}

		// 魔法陣再生
		PushOKAction();
		step = STEP.DECIDE;
    }

	public void PushLorvivel()
	{
        // Hides each button whose text equals any of the three hint letters, including duplicates
        // of that letter.
        for (int j = 0; j < iChoicesLength; ++j)
        {
            for (int i = 0; i < iMaxHintNum; ++i)
            {
                string charChoice = objChoicesBtn[j].GetComponentInChildren<Text>().text;
                if (charChoice == strHintText[i])
                {
                    objChoicesBtn[j].SetActive(false);
                }
            }
        }
	}

	public void MakeHint(string wrong_text)
    {
        // 選択肢の数
        int MaxChoices = wrong_text.Length;

        // 選択肢を
        int[] Choices = new int[MaxChoices];
        for (int i = 0; i < MaxChoices; ++i)
        {
            Choices[i] = i;
        }
        // シャッフル
        for (int i = 0; i < MaxChoices * 2; ++i)
        {
            int Index0 = Random.Range(0, MaxChoices);
            int Index1 = Random.Range(0, MaxChoices);
            int tmp = Choices[Index0];
            Choices[Index0] = Choices[Index1];
            Choices[Index1] = tmp;
        }

        for (int i = 0; i < iMaxHintNum; ++i)
        {
            strHintText[i] = wrong_text.Substring(Choices[i], 1);
        }
    }

	private void SetBtnEnable(bool is_enable)
	{
		// Covers only the buttons already created, so a call before SetAnswer touches just OK and
		// backspace.
		for (int i = 0; i < iChoicesLength; ++i)
		{
			objChoicesBtn[i].GetComponentInChildren<Button>().interactable = is_enable;
		}
		btnOK.interactable = is_enable;
		btnBS.interactable = is_enable;
	}
}
