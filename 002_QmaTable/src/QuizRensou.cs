/*
 * Runs one four-choice association question with the same per-frame step machine as the ○/× quiz.
 * Start takes or loads the quiz node and loads the text. Set4Choices then shuffles the answer and
 * three distractors onto the four buttons and stores in iAnswer which button holds the answer. A
 * click, a helper action or QuizTimer running out moves the machine to DECIDE. After waitTime,
 * JUDGE compares iChoice with iAnswer, records the verdict in QuizBase.jJudge and plays Correct or
 * Wrong on every button. END then sets QuizBase.bIsQuizEnd.
 */
using UnityEngine;
using System.Text; // StringBuilder
using System.Xml; // QuizRensou

/// <summary>
/// 連想クイズ.
/// </summary>
public class QuizRensou : QuizBase
{
	//------------------------------------------------------------
	// private static fields
	//------------------------------------------------------------
	static int iQuizRensouChoicesNum = 4;

	//------------------------------------------------------------
	// private fields inspector
	//------------------------------------------------------------
	[Header("Quiz Rensou")]

	[SerializeField]
	GameObject[] objChoices = new GameObject[iQuizRensouChoicesNum];

	[SerializeField]
	Animator[] animChoices = new Animator[iQuizRensouChoicesNum];
	[SerializeField]
	UnityEngine.UI.Button[] btnChoices = new UnityEngine.UI.Button[iQuizRensouChoicesNum];
	[SerializeField]
	UnityEngine.UI.Text[] textChoices = new UnityEngine.UI.Text[iQuizRensouChoicesNum];

	QuizRensou.HINTSTEP hstep;
	int HintCnt;
	float HintTime;

	STEP step = STEP.IDLE;
	/// <summary>
	/// Index (0-3) of the button that shows the correct text; iChoice uses the same indexing, with
	/// -1 meaning no choice yet.
	/// </summary>
	int iAnswer = -1;
	int iChoice = -1;

	//------------------------------------------------------------
	// public fields
	//------------------------------------------------------------
	[Space(10)]
	public GameObject[] objMagicCirclePos = new GameObject[iQuizRensouChoicesNum];
	public float MaxHintTime = 5.0f;

	//------------------------------------------------------------
	// public methods: Unity
	//------------------------------------------------------------

	// Use this for initialization
	void Start()
	{
		base.Start ();
        
        QuizSearch qsearch = QuizSearch.Instance;
        nodeQuiz           = qsearch.GetQuizData();

        // This is the same fallback as the ○/× quiz, but the search is for a Rensou quiz.
        if (nodeQuiz == null)
        {
            qsearch.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Rensou);
            TextAsset quizData = qsearch.Search();
            nodeQuiz = qsearch.Load(quizData);
        }

        SetGenre( qsearch.GetGenre());
        SetQuizID(qsearch.GetQuizID());

        LoadQuizTextRensou();

		// Set4Choices needs the node loaded above; for a null node it returns false and changes
		// nothing.
		Set4Choices(nodeQuiz);
		SetBtnEnable(false);

		HintTime = MaxHintTime;
	}
	
	/// <summary>
	/// リセット
	/// </summary>
	public void Reset()
	{
		base.Reset ();
		// Unity editor Reset: fills the four button slots by fixed scene paths and the circle
		// positions by the names Pos1 to Pos4, so index i in every array refers to the same
		// button.
		objChoices [0] = GameObject.Find ("quiz_4choice/quiz_4_1");
		objChoices [1] = GameObject.Find ("quiz_4choice/quiz_4_2");
		objChoices [2] = GameObject.Find ("quiz_4choice/quiz_4_3");
		objChoices [3] = GameObject.Find ("quiz_4choice/quiz_4_4");
		animChoices[0] = objChoices[0].GetComponent<Animator>();
		animChoices[1] = objChoices[1].GetComponent<Animator>();
		animChoices[2] = objChoices[2].GetComponent<Animator>();
		animChoices[3] = objChoices[3].GetComponent<Animator>();

		btnChoices[0] = GameObject.Find ("quiz_4choice/quiz_4_1/Button").GetComponent<UnityEngine.UI.Button>();
		btnChoices[1] = GameObject.Find ("quiz_4choice/quiz_4_2/Button").GetComponent<UnityEngine.UI.Button>();
		btnChoices[2] = GameObject.Find ("quiz_4choice/quiz_4_3/Button").GetComponent<UnityEngine.UI.Button>();
		btnChoices[3] = GameObject.Find ("quiz_4choice/quiz_4_4/Button").GetComponent<UnityEngine.UI.Button>();

		textChoices[0] = GameObject.Find("quiz_4choice/quiz_4_1/Button/Text").GetComponent<UnityEngine.UI.Text>();
		textChoices[1] = GameObject.Find("quiz_4choice/quiz_4_2/Button/Text").GetComponent<UnityEngine.UI.Text>();
		textChoices[2] = GameObject.Find("quiz_4choice/quiz_4_3/Button/Text").GetComponent<UnityEngine.UI.Text>();
		textChoices[3] = GameObject.Find("quiz_4choice/quiz_4_4/Button/Text").GetComponent<UnityEngine.UI.Text>();

		string[] strMagicCir = new string[4] {"Pos1","Pos2","Pos3","Pos4"};
		for(int i=0;i<objMagicCirclePos.Length;i++){
			objMagicCirclePos[i] = GameObject.Find (strMagicCir[i]);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		DebugMode ();

		switch (step) {
			case STEP.IDLE:
				// クイズテキスト出現
				genericTimer += Time.deltaTime;
				if(genericTimer>=0.5f){
					OpenQuizText();
					SoundPlayer.PlaySe("SD_START");
					SetBtnEnable(true);
					bIsStopQuizText = false;	// クイズテキスト残り文字は止めない
					step = STEP.CHOOSING;
				}
				break;
			
			case STEP.CHOOSING:
				genericTimer += Time.deltaTime;
				if(QuizTimer())
				{
					// 時間切れ
					step = STEP.DECIDE;
				}
				break;

			case STEP.DECIDE:
				bIsDecide = true;	// 解答時間減少停止
				// Unlike the ○/× quiz, no single button is greyed out; all four Button components
				// are disabled together.
				if((iChoice>=0) || bIsTimeup)
				{
					SetBtnEnable(false);
					step = STEP.JUDGE_TIME;
				}
				break;

			case STEP.JUDGE_TIME:
				judgeTime+=Time.deltaTime;
				if(judgeTime>=waitTime){
					step = STEP.JUDGE;
				}
				break;

			case STEP.JUDGE:
				bIsStopQuizText= false;	// クイズテキスト残り文字は止めない
				
				objAnsBox.SetActive(true);
				if(iAnswer == iChoice) {
					QuizBase.jJudge = QuizBase.JUDGE.CORRECT;
					PlayJudge(QuizBase.JUDGE.CORRECT);
				} else if (  bIsTimeup ) {
					QuizBase.jJudge = QuizBase.JUDGE.TIME_UP;
					PlayJudge(QuizBase.JUDGE.TIME_UP);
				} else {
					QuizBase.jJudge = QuizBase.JUDGE.WRONG;
					PlayJudge(QuizBase.JUDGE.WRONG);
				}

				// Every button gets a trigger, so the answer button plays Correct even when the
				// player chose another button or time ran out.
				for(int i=0;i<iQuizRensouChoicesNum;i++)
				{
					if (i == iAnswer) 
					{
						animChoices[i].SetTrigger("Correct");
					}
					else
					{
						animChoices[i].SetTrigger("Wrong");
					}
				}

				step = STEP.JUDGE_ANIM;
				break;

			case STEP.JUDGE_ANIM:
				// 判定終わり待ち
				if(IsJudgePlaying()){
					step = STEP.OUT_ANIM;
				}				
				break;
				
			case STEP.OUT_ANIM:
					step = STEP.END;
				break;
				
			case STEP.END:
                QuizBase.bIsQuizEnd = true;
				break;
		}

	}

	//------------------------------------------------------------
	// private methods: 
	//------------------------------------------------------------
	bool Set4Choices(XmlNode nodeQuiz)
	{
		if (nodeQuiz == null) {
			return false;
		}

		// Choices maps a button index to a text slot, where slot 0 is the answer and slots 1-3 are
		// distractors; 8 random swaps shuffle it, and a swap may pick the same position twice.
		int[] Choices = new int[4]{
			0,1,2,3
		};

		for(int i=0;i<iQuizRensouChoicesNum*2;i++) {
			int i0 = Random.Range(0, iQuizRensouChoicesNum);
			int i1 = Random.Range(0, iQuizRensouChoicesNum);
			int tmp = Choices[i0];
			Choices[i0] = Choices[i1];
			Choices[i1] = tmp;
		}

		// Slot 0 is always present, so a button is always found; for example, Choices {2,0,3,1}
		// gives iAnswer 1, the second button.
		iAnswer                   = -1;
		for (int i = 0; i < iQuizRensouChoicesNum; i++) {
			if (Choices[i] == 0) {
				iAnswer = i;
				break;
			}
		}

		string[] choicesString = new string[iQuizRensouChoicesNum];
		XmlNodeList nodelist =nodeQuiz.SelectNodes("answer");
		XmlNodeList nodelistDist =nodeQuiz.SelectNodes("disttext");
		
		// The disttext indices are shuffled the same way and only the first three are used, so the
		// file needs at least three disttext elements; any extras are left out at random.
		int distnum = nodelistDist.Count;
		int[] distchoices = new int[distnum];
		for( int i = 0 ; i < distnum ; i++){
			distchoices[i] = i;
		}
		for(int i=0;i<distnum * 2; i++) {
			int i0 = Random.Range(0, distnum);
			int i1 = Random.Range(0, distnum);
			int tmp = distchoices[i0];
			distchoices[i0] = distchoices[i1];
			distchoices[i1] = tmp;
		}
		choicesString[0] = nodelist[0].InnerText;
		choicesString[1] = nodelistDist[distchoices[0]].InnerText;
		choicesString[2] = nodelistDist[distchoices[1]].InnerText;
		choicesString[3] = nodelistDist[distchoices[2]].InnerText;

		// Button i shows slot Choices[i]; with {2,0,3,1}, button 0 shows the second shuffled
		// distractor and button 1 shows the answer.
		for (int i = 0; i < textChoices.Length; i++) {
			textChoices [i].text = choicesString [Choices [i]];
		}
		textAnswer.text = nodelist [0].InnerText;

		objAnsBox.SetActive(false);

		return true;
	}

	/** ヒントを開く処理の実行状態 */
	private enum HINTSTEP
	{
		IDLE = 0,
		OPEN = 1,
		END  = 2
	}

	void OpenHint()
	{
		switch(hstep)
		{
		case HINTSTEP.IDLE:
			{
				HintTime+=Time.deltaTime;
				if(HintTime>=MaxHintTime){
					HintTime = 0.0f;
					hstep = HINTSTEP.OPEN;
				}
				break;
			}
		case HINTSTEP.OPEN:
			{
				OpenRensouHint(HintCnt);
				HintCnt++;
				if(HintCnt >= 4) {
					hstep = HINTSTEP.END;
				} else {
					hstep = HINTSTEP.IDLE;
				}
				break;
			}
		case HINTSTEP.END:
			{
				break;
			}
		}
	}
	/// <summary>
	/// 回答クリック時
	/// </summary>
	public void SetChoice1()
	{
		SetChoice (0);
		step = STEP.DECIDE;
	}
	public void SetChoice2()
	{
		SetChoice (1);
		step = STEP.DECIDE;
	}
	public void SetChoice3()
	{
		SetChoice (2);
		step = STEP.DECIDE;
	}
	public void SetChoice4()
	{
		SetChoice (3);
		step = STEP.DECIDE;
	}
	/// <summary>
	/// Plays the chosen button's Choice trigger and magic circle, then passes its visible text as
	/// the choice string; choice must be in 0-3.
	/// </summary>
	private void SetChoice(int choice){
		iChoice = choice;
		animChoices[iChoice].SetTrigger("Choice");
		PlayMagicCircle(objMagicCirclePos[iChoice].transform.position,true);
		SetChoiceString(textChoices[iChoice].text);
	}
	/// <summary>
	/// 絶対解答シーン開始ボタンクリック
	/// </summary>
	public void  PushZettaikaito() {
		// Selects the correct button as a click would, including its animation and circle.
		SetChoice ( iAnswer );
		step = STEP.DECIDE;
	}

	/// <summary>
	/// 不正解の選択肢を1つ消すボタンクリック
	/// </summary>
	public void  PushLorvivel() {
		// Redraws until the index differs from iAnswer, so each of the three other buttons is
		// equally likely; if that button is already hidden, nothing is hidden on this call.
		int nRand = -1;
		
		// 答え以外の３つからランダムに1つとっている
		do {
			nRand = Random.Range(0,iQuizRensouChoicesNum);
		}while(iAnswer == nRand);

		if (objChoices[nRand].activeSelf) {
			objChoices[nRand].SetActive(false);
		}
	}

	/// <summary>
	/// Toggles the enabled state of every Button component in btnChoices.
	/// </summary>
	private void SetBtnEnable(bool is_enable)
	{
		for (int i = 0; i < btnChoices.Length;i++){
			btnChoices [i].enabled = is_enable;
		}
	}

}
