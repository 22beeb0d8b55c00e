/*
 * Runs one true/false (○/×) question as a state machine that advances once per frame. Start reuses
 * the quiz node already loaded in the QuizSearch singleton, or searches for and loads an Ox quiz
 * itself, then reads the answer and keeps the buttons off. Update opens the text after 0.5 s and
 * then waits in CHOOSING. It leaves CHOOSING when a click handler, a helper action or the tutorial
 * path jumps to DECIDE, or when QuizTimer reports time up. After waitTime it compares iChoice with
 * iAnswer, stores the verdict in QuizBase.jJudge and finally sets QuizBase.bIsQuizEnd. Choices and
 * answers share one encoding: 0 is × and 1 is ○.
 */
using UnityEngine;
using System.Text; // StringBuilder
using System.Xml; // QuizOX

/// <summary>
/// OXクイズ.
/// </summary>
public class QuizOX : QuizBase
{
	//------------------------------------------------------------
	// private fields inspector
	//------------------------------------------------------------
	[Header("Quiz OX")]

	[SerializeField]
	GameObject objMaru;
	[SerializeField]
	GameObject objBatsu;
	[SerializeField]
	Animator animMaru;
	[SerializeField]
	Animator animBatsu;
	[SerializeField]
	UnityEngine.UI.Button btnMaru;
	[SerializeField]
	UnityEngine.UI.Button btnBatsu;

	//------------------------------------------------------------
	// public fields inspector
	//------------------------------------------------------------
	[SerializeField]
	float branchedQuizPerfectTime;

	//------------------------------------------------------------
	// private fields
	//------------------------------------------------------------

	STEP step = STEP.IDLE;
	/// <summary>
	/// Correct answer read by SetMaruBatsu during Start, in the same encoding as iChoice; stays -1
	/// until then.
	/// </summary>
	int iAnswer = -1;
	/// <summary>
	/// The player's pick; while it stays -1, DECIDE does not advance unless time is up.
	/// </summary>
	int iChoice = -1;


	//------------------------------------------------------------
	// public fields
	//------------------------------------------------------------
	[Space(10)]
	public GameObject[] objMagicCirclePos = new GameObject[2];

	//------------------------------------------------------------
	// public property
	//------------------------------------------------------------

	/// <summary>
	/// チュートリアル対応. 正解を強制的に設定するかどうか
	/// </summary>
	public bool forceCorrectMode{ get; set;}

	//------------------------------------------------------------
	// public methods: Unity
	//------------------------------------------------------------

	// Use this for initialization
	void Awake()
	{
		base.Awake ();
		// Start reads this flag, so it must be set between Awake and Start for the guard filter to
		// be switched on.
		forceCorrectMode = false;
	}
	
	// Use this for initialization
	void Start()
	{
		base.Start ();
        
        QuizSearch qsearch = QuizSearch.Instance;
        // When the singleton holds no node, a fresh search is run with the easiest difficulty and
        // Nongenre, which the search replaces with a random genre.
        nodeQuiz           = qsearch.GetQuizData();

        if (nodeQuiz == null)
        {
            qsearch.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Ox);
            TextAsset quizData = qsearch.Search();
            nodeQuiz = qsearch.Load(quizData);
        }

        SetGenre( qsearch.GetGenre());
        SetQuizID(qsearch.GetQuizID());

        LoadQuizText();

		// Branched quizzes replace the early-answer time with the inspector value
		// branchedQuizPerfectTime.
		if (IsBranchedQuiz ()) {
			SetEarlyAnswerTime (branchedQuizPerfectTime);
		}

		// SetMaruBatsu needs nodeQuiz, so it must come after the load above.
		SetMaruBatsu();
		SetBtnEnable(false);

		if (forceCorrectMode) {
			// Switched back off in the OUT_ANIM step once judging is over.
			ScreenInfo.SetActiveGuardFilter (true);
		}
	}
	
	/// <summary>
	/// リセット
	/// </summary>
	public void Reset()
	{
		base.Reset ();
		// Unity calls Reset in the editor; it refills the references by scene path, and the circle
		// positions by the names PosO and PosX, so index 0 is ○ and index 1 is ×.
		objMaru = GameObject.Find ("quiz_maruchoice/maru");
		objBatsu = GameObject.Find ("quiz_maruchoice/batu");
		animMaru = objMaru.GetComponent<Animator> ();
		animBatsu = objBatsu.GetComponent<Animator> ();
		btnMaru = objMaru.GetComponentInChildren<UnityEngine.UI.Button>();
		btnBatsu = objBatsu.GetComponentInChildren<UnityEngine.UI.Button>();

		string[] strMagicCir = new string[2] {"PosO","PosX"};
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
				// genericTimer is not reset here, so CHOOSING keeps adding to the value reached in
				// IDLE.
				if(genericTimer>=0.5f){
					OpenQuizText();
					SoundPlayer.PlaySe("SD_START");
					SetBtnEnable(true);
					bIsStopQuizText = false;	// クイズテキスト残り文字は止めない
					step = STEP.CHOOSING;
				}
				break;
			
			case STEP.CHOOSING:
				// On the tutorial path, the correct answer is chosen as soon as the whole question
				// text is shown, which also moves the step to DECIDE.
				if (forceCorrectMode && IsAllDispQuizText())
				{
					SetTutorialAnswerCorrect();
				}

				genericTimer += Time.deltaTime;

				if (QuizTimer ()) {
					// 時間切れ
					step = STEP.DECIDE;
				}
				break;

			case STEP.DECIDE:
				bIsDecide = true;	// 解答時間減少停止

				// With a choice, choosing × (0) greys out only the ○ button and choosing ○ (1)
				// greys out only the × button; time up greys out both.
				if((iChoice>=0) || bIsTimeup)
				{
					if(bIsTimeup)
					{
						btnMaru.interactable = false;
						btnBatsu.interactable = false;
					}
					else
					{
						if(iChoice==0)
						{
							btnMaru.interactable = false;
						}
						else
						{
							btnBatsu.interactable = false;
						}
					}
					step = STEP.JUDGE_TIME;
				}
				break;

			case STEP.JUDGE_TIME:
				SetBtnEnable(false);
				judgeTime+=Time.deltaTime;
				if(judgeTime>=waitTime){
					step = STEP.JUDGE;
				}
				break;

			case STEP.JUDGE:
				bIsStopQuizText= false;	// クイズテキスト残り文字は止めない

				// 判定表示
				objAnsBox.SetActive(true);  // 正解ブラーをONにする
				// The match is tested before bIsTimeup, so a choice equal to the answer is always
				// judged correct; TIME_UP needs a mismatch or no choice.
				if(iAnswer == iChoice)
				{// 正解
					QuizBase.jJudge = QuizBase.JUDGE.CORRECT;
					PlayJudge(QuizBase.JUDGE.CORRECT);
				}
				else if(bIsTimeup)
				{// 時間切れ
					QuizBase.jJudge = QuizBase.JUDGE.TIME_UP;
					PlayJudge(QuizBase.JUDGE.TIME_UP);

				}
				else
				{// 不正解
					QuizBase.jJudge = QuizBase.JUDGE.WRONG;
					PlayJudge(QuizBase.JUDGE.WRONG);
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
					if (forceCorrectMode) {
						ScreenInfo.SetActiveGuardFilter (false);
					}

					step = STEP.END;
				break;
				
			case STEP.END:
                // END sets the flag again on every later frame and never changes step.
                QuizBase.bIsQuizEnd = true;
				break;
		}

	}

	//------------------------------------------------------------
	// private methods: 
	//------------------------------------------------------------
	/// <summary>
	/// マルバツ問題の初期化
	/// </summary>
	bool SetMaruBatsu()
	{
		// Only the first answer element is read, and int.Parse throws on non-numeric text; 0 shows
		// × in the answer box, any other value shows ○.
		XmlNodeList nodelist =nodeQuiz.SelectNodes("answer");
		iAnswer = int.Parse(nodelist[0].InnerXml);
		if(iAnswer == 0) {
			textAnswer.text = "×";
		} else {
			textAnswer.text = "○";
		}

		objAnsBox.SetActive(false);

		return true;
	}

	/// <summary>
	/// チュートリアル対応. ×クリックイベント
	/// </summary>
	public void SetBatsu()
	{
		// × is choice 0 but uses circle position 1 (PosX); SetMaru pairs choice 1 with position 0
		// (PosO).
		SetChoice (0);

		PlayMagicCircle(objMagicCirclePos[1].transform.position,true);
		step = STEP.DECIDE;
	}

	/// <summary>
	/// チュートリアル対応. ○クリックイベント
	/// </summary>
	public void SetMaru()
	{
		SetChoice (1);

		PlayMagicCircle(objMagicCirclePos[0].transform.position,true);
		step = STEP.DECIDE;
	}

	/// <summary>
	/// Selects the stored answer and jumps to DECIDE without a magic circle effect.
	/// </summary>
	public void  PushZettaikaito() {
		SetChoice ( iAnswer );
		step = STEP.DECIDE;
	}

	public void PushLorvivel() {
		// Hides the option that is not the answer; any answer value other than 0 or 1 hides
		// nothing.
		switch (iAnswer) {
		case 0:
			objMaru.SetActive (false);
			break;
		case 1:
			objBatsu.SetActive (false);
			break;
		}
	}

	/// <summary>
	/// Values other than 0 and 1 still set iChoice but play no animation and set no choice text.
	/// </summary>
	private void SetChoice(int choice) {
		iChoice = choice;
		switch (choice) {
		case 0:
			animBatsu.SetTrigger ("Choice");
			SetChoiceString ("×");
			break;
		case 1:
			animMaru.SetTrigger ("Choice");
			SetChoiceString ("○");
			break;
		}
	}

	/// <summary>
	/// (チュートリアル用)正解を答えるメソッド
	/// テキスト表示が全部表示された直後に呼ばれる
	/// </summary>
	private void SetTutorialAnswerCorrect() {
		SetChoice( iAnswer );
		step = STEP.DECIDE;
	}

	private void SetBtnEnable(bool is_enable)
	{
		btnMaru.enabled = is_enable;
		btnBatsu.enabled = is_enable;
	}

}
