/*
 * Runs a multiplayer sorting quiz in which answer buttons, built from quiz XML, fall through a
 * masked area and each player flicks or drags them right or left toward one of two group names.
 * Start connects through QmaWsQuiz, seeds Unity's random generator from the game seed, and builds
 * the buttons and judge popups. Update then drives a step machine: sync, countdown, choosing,
 * waiting for the other members, and judging. During choosing, MoveTargetBtn moves the buttons,
 * CheckChoicesStatus turns flicks into results and sends them with GameSelect2, and
 * UpdateFukidashi drains the results that Callback queued from other members. Correct counts of
 * all members are summed against one shared target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Xml;

public class QuizChoshiwakeMulti : QuizBase
{
	[Header("Quiz Chogroupwake Multi")]
	public float fMovePerSec1 = 3.0f;
	/// <summary>
	/// Used in place of fMovePerSec1 once GetUseTime reaches fUsedTime1; 1.5 against 3.0 doubles
	/// the fall speed.
	/// </summary>
	public float fMovePerSec2 = 1.5f;
	/// <summary>
	/// Fraction applied to the start index of the last answer group to get iMaxCorrectNum.
	/// </summary>
	public float fCorrectPercentage = 0.5f;
	/// <summary>
	/// Added to a flicked button's x each frame, not scaled by Time.deltaTime, so the slide speed
	/// follows the frame rate.
	/// </summary>
	public float fFlickMoveSpeed = 20.0f;
	/// <summary>
	/// Upper bound of the random vertical gap between consecutive buttons; the lower bound is fixed
	/// at 170.
	/// </summary>
	public float fButtonWidth = 300;
	public float fUsedTime1 = 15.0f;
	public float fUsedTime2 = 20.0f;

    private QmaWsGameControl m_WsGameCtrl;
    private QmaWsQuiz m_WsQuiz;

	/// <summary>
	/// Filled by Callback and read by UpdateFukidashi and the WaitQueue sub-step; every access
	/// locks on the queue itself.
	/// </summary>
	private Queue RecvData;

	private int iGroupNum;
	/// <summary>
	/// Index of the first answer of each run of equal group names, in XML order.
	/// </summary>
	private int[] iGroupStartIdx;

	private string[] strGroupName;
	/// <summary>
	/// Group name of each answer, shuffled in step with strAnsName so each label keeps its group.
	/// </summary>
	private string[] strAnsGrpName;
	private string[] strAnsName;

	/// <summary>
	/// Set only by SetBtnEnable; BeginDragAction and EndDragAction ignore input while it is false.
	/// </summary>
	private bool bDragEnable;
	/// <summary>
	/// Fall speed in units per second, truncated to an int when computed.
	/// </summary>
	private int iMoveSpeed;
	private float fMaskImageHeight;
	/// <summary>
	/// Target for the summed correct count of all members, not for this player alone.
	/// </summary>
	private int iMaxCorrectNum;
	protected int iPrevCorrectNum;

	GameObject objUICamera;
	GameObject objChoshiwakeUI;
	GameObject objChoshiwakeParent;
	GameObject objRight;
	GameObject objLeft;
	GameObject objMaxCorrectNum;
	GameObject objCurCorrectNum;

	GameObject[] objTargetBtn;
	GameObject[] objTargetCorrect;
	GameObject[] objTargetWrong;

	/// <summary>
	/// Inner edge x of the right panel; a button at or past this x counts as on the right side.
	/// fLeftPosx is the mirror edge of the left panel.
	/// </summary>
	float fRightPosx;
	float fLeftPosx;
	Vector2 vBeginDragPos;
	Vector2 vEndDragPos;
	/// <summary>
	/// Reset when a drag begins and increased by the frame time on each drag event.
	/// </summary>
	float fFlickTime;

	// choiceごとのステータスを持つenum型
	enum CHOICE_STATUS
	{
		NOT_INPUT,          // 未入力
		CORRECT_INIT,       // 正解した瞬間
		CORRECT,          // 正解
		CORRECT_ANIM,     // 正解のアニメーション中
		WRONG_INIT,       // 不正解した瞬間
		WRONG,            // 不正解
		WRONG_ANIM,       // 不正解のアニメーション中
	}
	enum FLICK_STATUS
	{
		NOT_INPUT = -1,
		MIGI,
		MIGI_ANSWER_INIT,
		MIGI_ANSWER,
		HIDARI,
		HIDARI_ANSWER_INIT,
		HIDARI_ANSWER,
	}

	/// <summary>
	/// NOT_INPUT while a button falls; MIGI or HIDARI once it is released toward the right or left,
	/// after which MoveTargetBtn slides it sideways and stops its fall.
	/// </summary>
	FLICK_STATUS[] FlickStatus;  // flick状態
	float[] fTargetDeleteTime;

	// choiceごとのステータスを保管する変数
	CHOICE_STATUS[] ChoiceStatus;
	protected STEP step = STEP.IDLE;
	GameObject objCountDown;

	// CorrectとWrongのハイライト状態
	enum HIGHLIGHT_STATUS
	{
		NONE_INIT,
		NONE,
		RIGHT_INIT,
		RIGHT,
		LEFT_INIT,
		LEFT,
	}
	/// <summary>
	/// The *_INIT values fire one animator trigger in CheckHighlightStatus and then settle to the
	/// plain value, so the trigger is not re-sent every frame.
	/// </summary>
	HIGHLIGHT_STATUS HighlightStatus;   // ハイライトの状態

	public GameObject objRightJudge = null;
	public GameObject objLeftJudge = null;
	GameObject[] objTargetRightJudge;
	GameObject[] objTargetLeftJudge;
	/// <summary>
	/// Ring indices into the popup pools of iMaxTargetJudgeNum entries per side; with 5, the sixth
	/// result on a side reuses the first popup.
	/// </summary>
	int iTargetRightNum;
	int iTargetLeftNum;
	private int iMaxTargetJudgeNum = 5;

	/* コンボ関連 */
	public GameObject objCurComboNumText;
	public GameObject objMaxComboNumText;
	public GameObject objPerfectText;

	/// <summary>
	/// iCurComboNum counts consecutive correct answers and returns to 0 on a wrong or missed
	/// button; iMaxComboNum keeps the highest value reached.
	/// </summary>
	private int iMaxComboNum;
	private int iCurComboNum;
	/// <summary>
	/// Stays true until the first wrong or missed button; it decides whether the perfect text shows
	/// at judge time.
	/// </summary>
	private bool bIsPerfect;

	/* ペナルティ関連 */
	public GameObject objPenalty;
	/// <summary>
	/// While true, buttons stop falling, are not interactable, and touches do not move the dragged
	/// button; fPenaltyTime counts down from fMaxPenaltyTime.
	/// </summary>
	private bool bIsPenalty;
	public float fMaxPenaltyTime = 1.0f;
	private float fPenaltyTime;

    //== 対戦用のパラメータ

    private int iMatchingNum;
    /// <summary>
    /// Index of the local member in iCorrectCnt and in the star effects.
    /// </summary>
    private int iIdxMyself;

	/// <summary>
	/// Per-member correct counts; iCorrectCntPrev holds the last count shown in a balloon, so any
	/// gap between the two triggers one balloon.
	/// </summary>
	int[] iCorrectCnt;
	int[] iCorrectCntPrev;
    /// <summary>
    /// One right and one left popup per member, reused for each result that member reports.
    /// </summary>
    GameObject[] objRightRivalJudge;
    GameObject[] objLeftRivalJudge;

    public MultiCommonParts mcpEntity;

    enum JudgeSubStep
    {
        WaitTime,
        WaitSync,
        WaitQueue,
        End,
    }
    /// <summary>
    /// Sub-state of JUDGE_TIME: wait the base wait time, run a second game sync, then wait until
    /// the receive queue is empty.
    /// </summary>
    JudgeSubStep judgeSubStep;
	
	/// <summary>
	/// Index of the button being dragged, or -1 when none is; CheckChoicesStatus skips the dragged
	/// button.
	/// </summary>
	private int iDragNum = -1;

    //== 対戦のコールバック ==

    struct ReceiveData
    {
        /// <summary>
        /// One result reported by a member: iAnswer is 1 for correct and 0 for miss, and the
        /// position is the button's local x and y when the result was decided.
        /// </summary>
        public int idxMember { get; set; }
        public int iAnswer { get; set; }    // 0 or 1 (0: miss, 1: correct)
        public int iPosX { get; set; }
        public int iPosY { get; set; }
        public uint time { get; set; }
    };

    /// <summary>
    /// Parses the "index", "x" and "y" entries with int.Parse, so a missing key or a non-numeric
    /// value throws before anything is queued. Enqueues under the lock shared with the readers in
    /// Update.
    /// </summary>
    private void Callback(int idxMember, uint time, Dictionary<string, object> data)
    {
		ReceiveData rd = new ReceiveData ();
		rd.idxMember = idxMember;
        rd.iAnswer = int.Parse(data["index"].ToString ());
        rd.iPosX = int.Parse(data["x"].ToString ());
        rd.iPosY = int.Parse(data["y"].ToString ());
        rd.time = time;

		lock (RecvData) {
			RecvData.Enqueue (rd);
		}
    }

	void Start ()
	{
		// Starting at SYNC_INIT makes the first Update call GameSyncStart before any countdown.
		step = STEP.SYNC_INIT;

		// Created before QmaWsQuiz is given Callback, because Callback locks and enqueues on this
		// queue.
		RecvData = new Queue ();

        m_WsGameCtrl = FindObjectOfType<QmaWsGameControl>();
        m_WsQuiz = new QmaWsQuiz( m_WsGameCtrl, Callback );

        iMatchingNum = m_WsQuiz.GetNumMember();
		// Both count arrays are sized by member count, and iIdxMyself indexes them.
		iCorrectCnt = new int[iMatchingNum];
		iCorrectCntPrev = new int[iMatchingNum];
        iIdxMyself = m_WsQuiz.GetMyMemberIndex();

		// The shuffle and the button gaps in SetChoicesBtn draw from this generator, so they
		// follow the game seed.
		UnityEngine.Random.InitState( m_WsQuiz.GetGameSeed() );

        // 分け数選択
        iGroupNum = 1;

        // クイズ読み込み
        QuizSearch quizSearch = QuizSearch.Instance;
		nodeQuiz = quizSearch.GetQuizData();
		// With no quiz data already selected, loads one directly so the scene can run alone.
		if (nodeQuiz == null) {
			// DEBUG
			quizSearch.InitializeChouGroupwake(1);
			TextAsset xmlFile = quizSearch.Search();
			nodeQuiz = quizSearch.Load( xmlFile );
		}
		// デバッグ用
		SetGenre( QuizSearch.Instance.GetGenre() );
		SetQuizID( QuizSearch.Instance.GetQuizID() );
		SetQuizType( QuizSearch.Instance.quizType );

		LoadQuizText();

		objUICamera = GameObject.Find ("UICamera");
		objChoshiwakeUI = GameObject.Find ("ChoshiwakeUI");
		objChoshiwakeParent = GameObject.Find ("ChoshiwakeUI/Choshiwake");
		objCountDown = GameObject.Find ("ChoshiwakeUI/CountDown");
		// Speed 0 freezes the countdown animation until COUNTDOWN_INIT sets it back to 1.
		objCountDown.GetComponent<Animator>().speed = 0;
		HighlightStatus = HIGHLIGHT_STATUS.NONE_INIT;
		objMaxCorrectNum = GameObject.Find ("AnsCount/MaxCorrectNum");
		objCurCorrectNum = GameObject.Find ("AnsCount/CurCorrectNum");
		objCurComboNumText.SetActive( false );
		objMaxComboNumText.SetActive( false );
		objPerfectText.SetActive( false );
		iMaxComboNum = 0;
		iCurComboNum = 0;
		bIsPerfect = true;
		objPenalty.SetActive( false );
		bIsPenalty = false;

        // Must follow the lookup of objMaxCorrectNum, whose text SetChoicesBtn writes, and precede
        // SetLeftandRightEffect and SetBtnEnable, which use objects it finds or builds.
        SetChoicesBtn(nodeQuiz);
		SetLeftandRightEffect ();

        // 吹き出しのゲームオブジェクト作成
        objRightRivalJudge = new GameObject[iMatchingNum];
        objLeftRivalJudge = new GameObject[iMatchingNum];
        // Rival popups are children of the UI root, with empty text until a result arrives.
        for (int i = 0; i < iMatchingNum; i++)
        {
            objRightRivalJudge[i] = Instantiate(objRightJudge);
            objRightRivalJudge[i].transform.SetParent(objChoshiwakeUI.transform, false);
			objRightRivalJudge[i].name = "RightRivalJudge" + i;
			objRightRivalJudge[i].GetComponentInChildren<Text> ().text = string.Empty;

            objLeftRivalJudge[i] = Instantiate(objLeftJudge);
            objLeftRivalJudge[i].transform.SetParent(objChoshiwakeUI.transform, false);
			objLeftRivalJudge[i].name = "LeftRivalJudge" + i;
			objLeftRivalJudge[i].GetComponentInChildren<Text> ().text = string.Empty;
        }

		mcpEntity.InitStarEffect (objCurCorrectNum.transform);

		SetBtnEnable( false );

		// DEBUG用
		objCorrectBtn.GetComponent<Button> ().onClick.AddListener (SetDebugAnswer);
		objWrongBtn.GetComponent<Button> ().onClick.AddListener (SetDebugAnswerWrong);

    }

	/// <summary>
	/// Per frame: update the combo display, move the buttons, then from CHOOSING onward (in STEP's
	/// declared order) decide results, update the highlight and drain remote results, and finally
	/// advance the step machine.
	/// </summary>
	public virtual void Update()
	{
		// DEBUG
		DebugMode();

		ChechkComboStatus ();

		MoveTargetBtn ();
		if (step >= STEP.CHOOSING) {
			CheckChoicesStatus ();
			CheckHighlightStatus ();
			UpdateFukidashi ();

		}

		switch (step) {
		case STEP.SYNC_INIT:
            // First sync: the countdown starts only after IsGameSyncEnd reports true.
            m_WsQuiz.GameSyncStart();
			step = STEP.SYNC;
			break;
		case STEP.SYNC:
			if (m_WsQuiz.IsGameSyncEnd()) {
				mcpEntity.SetActiveConnecting (false);
				step = STEP.IDLE;
			}
			break;
		case STEP.IDLE:
			// Half-second pause before the countdown; genericTimer is reset here so OUT_ANIM later
			// counts from 0.
			this.genericTimer += Time.deltaTime;
			if (this.genericTimer >= 0.5f) {
				this.genericTimer = 0.0f;
				step = STEP.COUNTDOWN_INIT;
			}
			break;
		case STEP.COUNTDOWN_INIT:
			objCountDown.GetComponent<Animator>().speed = 1f;
			step = STEP.COUNTDOWN;
			break;
		case STEP.COUNTDOWN:
			// normalizedTime above 1 means the current layer-0 state has played through once.
			if (objCountDown.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime > 1f) {
				SetBtnEnable( true );
				this.bIsStopQuizText = false;

				SoundPlayer.PlaySe("SD_START");

				step = STEP.CHOOSING;
			}
			break;
		case STEP.CHOOSING:
			// The penalty countdown runs only during CHOOSING.
			StepPenalty ();
			// タイムアウトか、全問正解したらジャッジへ移行
			if (this.QuizTimer() ||
				TotalCorrectCnt () >= iMaxCorrectNum) {

				SetBtnEnable( false );

                judgeSubStep = JudgeSubStep.WaitTime;
				step = STEP.JUDGE_TIME;
			}
			break;
		case STEP.DECIDE:
			break;
		case STEP.JUDGE_TIME:
            switch(judgeSubStep)
            {
                // 経過を待つ
                case JudgeSubStep.WaitTime:
                    // judgeTime and waitTime come from QuizBase; the wait gives late results time
                    // to arrive.
                    judgeTime += Time.deltaTime;

				    if (judgeTime >= waitTime)
                    {
                        // 相手のデータが届くのを待つ
                        m_WsQuiz.GameSyncStart();
                        judgeSubStep = JudgeSubStep.WaitSync;
                    }
                    break;
                // 相手待ち
                case JudgeSubStep.WaitSync:
                    if (m_WsQuiz.IsGameSyncEnd())
                    {
                        judgeSubStep = JudgeSubStep.WaitQueue;
                    }
                    break;
                // Queueが空になるかチェック
                case JudgeSubStep.WaitQueue:
				    // UpdateFukidashi keeps running in JUDGE_TIME because step is past CHOOSING,
				    // so this waits until every queued remote result has been counted.
				    lock( RecvData ){
                        if( RecvData.Count == 0 )
                        {
                            judgeSubStep = JudgeSubStep.End;

                            judgeTime = 0.0f;
                            step = STEP.JUDGE;
                        }
				    }
                    break;

                // 終端
                case JudgeSubStep.End:
                    break;
            }
			break;
		case STEP.JUDGE:
			// 簡易判定
			// 全問正解したら「正解」扱い
			if (TotalCorrectCnt () >= iMaxCorrectNum) {
				QuizBase.jJudge = JUDGE.CORRECT;
				PlayJudge( QuizBase.JUDGE.CORRECT );
				if (bIsPerfect) {
					objPerfectText.SetActive (true);
				}

				SoundPlayer.PlaySe("SD_YES2");
			}
			// 時間切れは「時間切れ」扱い
			else if (this.bIsTimeup) {
				QuizBase.jJudge = JUDGE.TIME_UP;
				PlayJudge(QuizBase.JUDGE.TIME_UP);
			}
			// 不正解したら「不正解」扱い
			else {
				QuizBase.jJudge = JUDGE.WRONG;
				PlayJudge( QuizBase.JUDGE.WRONG );

				SoundPlayer.PlaySe("SD_NO2");
			}
			step = STEP.JUDGE_ANIM;
			break;
		case STEP.JUDGE_ANIM:
			if( IsJudgePlaying() ){
				step = STEP.OUT_ANIM;
			}
			break;
		case STEP.OUT_ANIM:
			// genericTimer was reset to 0 at the end of IDLE, so this waits 3 seconds from here.
			this.genericTimer += Time.deltaTime;
			if( this.genericTimer >= 3.0f ){
				step = STEP.END;
			}
			break;
		case STEP.END:
			QuizBase.bIsQuizEnd = true;
			break;
		}
	}

	private bool SetChoicesBtn(XmlNode nodeQuiz)
	{
		// Returns false only for missing quiz data; every later step assumes the expected scene
		// objects and XML nodes exist.
		if (nodeQuiz == null) {
			return false;
		}

		// answer取得
		// グループを取得してグループ数を決める
		XmlNodeList nodeAnswer = nodeQuiz.SelectNodes("answer");
		strAnsGrpName = new string[nodeAnswer.Count];
		for (int i = 0; i < nodeAnswer.Count; i++) {
			strAnsGrpName [i] = nodeAnswer.Item(i).InnerText;
		}

		// Detects runs of equal consecutive names: answers A,A,B,B,B give starts {0,2}, names
		// {A,B} and num 2. A name that returns after another run (A,B,A) starts a new group. The
		// arrays hold up to 16 groups.
		int num = 1;
		int[] iGroupBetweenIdx = new int[16];
		string[] strGroupNameText = new string[16];
		iGroupBetweenIdx[0] = 0;
		strGroupNameText[0] = strAnsGrpName[0];
		for (int i = 1; i < strAnsGrpName.Length; i++) {
			if (strGroupNameText [num - 1] != strAnsGrpName [i]) {
				iGroupBetweenIdx [num] = i;
				strGroupNameText [num] = strAnsGrpName [i];
				num++;
			}
		}
		iGroupNum = num;

		iGroupStartIdx = new int[iGroupNum];
		strGroupName = new string[iGroupNum];
		for (int i = 0; i < iGroupNum; i++) {
			iGroupStartIdx [i] = iGroupBetweenIdx [i];
			// StringReplacement swaps long-vowel marks and hyphens in the display name.
			strGroupName [i] = StringReplacement (strGroupNameText [i]);
		}

        // ボタンの名前を格納
        XmlNodeList nodeText = nodeQuiz.SelectNodes("disttext");
		int end = nodeText.Count;
		strAnsName = new string[end];
		for (int i = 0; i < end; i++) {
			strAnsName [i] = nodeText.Item (i).InnerText;
		}

		// Reads iGroupStartIdx[2], so the XML needs at least three runs. With starts {0,3,6}, it
		// does 12 swaps among indices 0 to 5, shuffling only the answers of the first two groups.
		// Labels and groups are swapped with the same indices to stay paired.
		for (int i = 0, times = iGroupStartIdx [2] * 2; i < times; i++) {
			int index1 = UnityEngine.Random.Range (0, iGroupStartIdx [2]);
			int index2 = UnityEngine.Random.Range (0, iGroupStartIdx [2]);
			string strRe = strAnsGrpName [index1];
			strAnsGrpName [index1] = strAnsGrpName [index2];
			strAnsGrpName [index2] = strRe;
			strRe = strAnsName [index1];
			strAnsName [index1] = strAnsName [index2];
			strAnsName [index2] = strRe;
		}

		objRight = GameObject.Find("ChoshiwakeUI/Right");
		// The right panel shows group 0 and the left shows group 1; CheckChoicesStatus compares
		// answers with these same names.
		objRight.GetComponentInChildren<Text>().text = strGroupName[0];
		// The edge is the panel center minus half the image width: at x 400 with width 200,
		// fRightPosx is 300. The left edge adds the half width instead.
		fRightPosx = objRight.transform.localPosition.x - objRight.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta.x / 2;
		objLeft = GameObject.Find("ChoshiwakeUI/Left");
		objLeft.GetComponentInChildren<Text>().text = strGroupName[1];
		fLeftPosx = objLeft.transform.localPosition.x + objLeft.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta.x / 2;

		//==========

		GameObject MaskImage = GameObject.Find("ChoshiwakeUI/Choshiwake/MaskImage");
		fMaskImageHeight = MaskImage.GetComponent<RectTransform>().sizeDelta.y;

		objTargetBtn = new GameObject[end];
		objTargetBtn[0] = GameObject.Find("ChoshiwakeUI/Choshiwake/MaskImage/TargetBtn");
		objTargetBtn [0].name = "TargetBtn0";
		objTargetBtn [0].GetComponentInChildren<Text> ().text = strAnsName [0];
		// The first button starts at y 650, where buttons become visible, and each next one sits
		// higher by a random 170 to fButtonWidth. For example: 650, then 880, then 1100.
		objTargetBtn[0].transform.localPosition = new Vector3(0, 650, 0);
		AddButtonPushEvent (objTargetBtn[0].GetComponent<Button> (), 0);
		EventTrigger eventTrigger = objTargetBtn[0].GetComponent<EventTrigger> ();
		AddButtonDragEvent (eventTrigger, 0);
		AddButtonBeginDragEvent (eventTrigger, 0);
		AddButtonEndDragEvent (eventTrigger, 0);

		for (int i = 1; i < end; i++) {
			// Clones the first button, and each clone gets its own name and index-bound listeners
			// so events report the right index.
			objTargetBtn[i] = GameObject.Instantiate(objTargetBtn[0]);
			objTargetBtn[i].transform.SetParent(MaskImage.transform, false);
			objTargetBtn[i].name = "TargetBtn" + i;
			objTargetBtn [i].GetComponentInChildren<Text> ().text = strAnsName [i];
			objTargetBtn[i].transform.localPosition = new Vector3(0, objTargetBtn[i - 1].transform.localPosition.y + UnityEngine.Random.Range(170f, fButtonWidth), 0);
			AddButtonPushEvent(objTargetBtn[i].GetComponent<Button>(), i);
			eventTrigger = objTargetBtn[i].GetComponent<EventTrigger>();
			AddButtonDragEvent(eventTrigger, i);
			AddButtonBeginDragEvent(eventTrigger, i);
			AddButtonEndDragEvent(eventTrigger, i);
		}

		ChoiceStatus = new CHOICE_STATUS[end];

		objTargetCorrect = new GameObject[end];
		objTargetWrong = new GameObject[end];
		for (int i = 0; i < end; i++) {
			ChoiceStatus[i] = CHOICE_STATUS.NOT_INPUT;
			// The Correct and Wrong children are found by the unique names set above, so renaming
			// the buttons breaks these lookups.
			objTargetCorrect [i] = GameObject.Find ("TargetBtn" + i + "/Correct");
			objTargetCorrect [i].SetActive (false);
			objTargetWrong [i] = GameObject.Find ("TargetBtn" + i + "/Wrong");
			objTargetWrong [i].SetActive (false);

			// Buttons stay hidden until MoveTargetBtn brings them down to y 650.
			objTargetBtn [i].SetActive (false);
		}

		iMoveSpeed = (int)(fMaskImageHeight / fMovePerSec1);

		FlickStatus = new FLICK_STATUS[end];
		fTargetDeleteTime = new float[end];

		for (int i = 0; i < FlickStatus.Length; i++) {
			FlickStatus [i] = FLICK_STATUS.NOT_INPUT;
			fTargetDeleteTime [i] = 0.0f;
		}

		// Uses the start index of the last group, the number of answers before it: a start of 6
		// with 0.5 gives 3. The cast truncates toward zero.
		iMaxCorrectNum = (int)(iGroupStartIdx [iGroupNum - 1] * fCorrectPercentage);
		objMaxCorrectNum.GetComponent<Text> ().text = " / " + iMaxCorrectNum;

		return true;
	}

	private void SetLeftandRightEffect()
	{
		// Inspector-assigned popups take priority; the scene objects are the fallback.
		if (null == objRightJudge) {
			objRightJudge = GameObject.Find("ChoshiwakeUI/SlideAnswer/slideAnswer_right");
		}
		if (null == objLeftJudge) {
			objLeftJudge = GameObject.Find("ChoshiwakeUI/SlideAnswer/slideAnswer_left");
		}

		objTargetRightJudge = new GameObject[iMaxTargetJudgeNum];
		objTargetLeftJudge = new GameObject[iMaxTargetJudgeNum];

		// Builds iMaxTargetJudgeNum popups per side, which CheckChoicesStatus uses as a ring.
		for (int i = 0; i < iMaxTargetJudgeNum; i++) {
			objTargetRightJudge[i] = GameObject.Instantiate (objRightJudge);
			objTargetRightJudge[i].transform.SetParent(objChoshiwakeUI.transform, false);
			objTargetRightJudge [i].name = "RightJudge" + i;
			objTargetRightJudge [i].GetComponentInChildren<Text> ().text = string.Empty;

			objTargetLeftJudge[i] = GameObject.Instantiate (objLeftJudge);
			objTargetLeftJudge[i].transform.SetParent(objChoshiwakeUI.transform, false);
			objTargetLeftJudge [i].name = "LeftJudge" + i;
			objTargetLeftJudge [i].GetComponentInChildren<Text> ().text = string.Empty;
		}
	}

	private void CheckChoicesStatus()
	{
		// First pass: decide a result for each undecided button that is not being dragged. Second
		// pass: advance each result one state per frame, so the popup appears the frame after the
		// count and the send.
		for (int i = 0; i < objTargetBtn.Length; i++) {
			if (ChoiceStatus [i] == CHOICE_STATUS.NOT_INPUT && i != iDragNum) {
				// A right crossing counts only after a right flick. A left
				// crossing counts only after a left flick.
				if (objTargetBtn [i].transform.localPosition.x >= fRightPosx
					&& FlickStatus [i] == FLICK_STATUS.MIGI) {
					if (strAnsGrpName [i] == strGroupName [0]) {
						ChoiceStatus [i] = CHOICE_STATUS.CORRECT_INIT;
					} else {
						ChoiceStatus [i] = CHOICE_STATUS.WRONG_INIT;
					}
				} else if (objTargetBtn [i].transform.localPosition.x <= fLeftPosx
					&& FlickStatus [i] == FLICK_STATUS.HIDARI) {
					if (strAnsGrpName [i] == strGroupName [1]) {
						ChoiceStatus [i] = CHOICE_STATUS.CORRECT_INIT;
					} else {
						ChoiceStatus [i] = CHOICE_STATUS.WRONG_INIT;
					}
				}
			}
		}

		for (int i = 0; i < ChoiceStatus.Length; i++) {
			switch (ChoiceStatus [i]) {
			case CHOICE_STATUS.NOT_INPUT:
				break;

			case CHOICE_STATUS.CORRECT_INIT:
				objTargetBtn[i].GetComponent<Button>().interactable = false;
				// Only the local count rises here; the display shows the total of all members.
				iCorrectCnt[iIdxMyself]++;
				objCurCorrectNum.GetComponent<Text> ().text = TotalCorrectCnt().ToString();

                // Sends 1 for correct with the button's position and used time; receivers pick the
                // popup side by comparing x with their own edges.
                m_WsQuiz.GameSelect2(1, (int)objTargetBtn[i].transform.localPosition.x, (int)objTargetBtn[i].transform.localPosition.y, (uint)GetUseTime());

				
				/* コンボ関連 */
				iCurComboNum++;
				// 現在の連続正解数の方が大きかったら表示を変更
				if (iCurComboNum > iMaxComboNum) {
					iMaxComboNum = iCurComboNum;
					objMaxComboNumText.GetComponentInChildren<Text>(true).text = "最大連続正解" + iMaxComboNum + "問!";
				}
				objCurComboNumText.GetComponentInChildren<Text>(true).text = "連続正解" + iCurComboNum + "問!";
				objCurComboNumText.GetComponent<Animator>().Play("siwakeCombo", 0, 0);

				ChoiceStatus[i] = CHOICE_STATUS.CORRECT;

				SoundPlayer.PlaySe("SD_YES2");
				break;

			case CHOICE_STATUS.CORRECT:
				// The side is taken again from the current x; if the button is between the edges,
				// no popup shows, but the state still advances to CORRECT_ANIM.
				if (objTargetBtn[i].transform.localPosition.x >= fRightPosx) {
					// Adds the Choshiwake parent's y to move the button's y into the coordinate
					// space of the popups under the UI root.
					objTargetRightJudge [iTargetRightNum].transform.localPosition
					= new Vector3 (objTargetRightJudge [iTargetRightNum].transform.localPosition.x
					, objTargetBtn [i].transform.localPosition.y + objChoshiwakeParent.transform.localPosition.y
					, 0);
					objTargetRightJudge [iTargetRightNum].GetComponent<Animator> ().SetTrigger ("correct");
					objTargetRightJudge [iTargetRightNum].GetComponentInChildren<Text> (true).text
                        = "○" + objTargetBtn [i].GetComponentInChildren<Text> ().text;

                    mcpEntity.PlayStarEffect(iIdxMyself, objTargetRightJudge[iTargetRightNum].transform);

                    iTargetRightNum++;
					// The modulo wraps the ring: with 5 popups, index 4 goes back to 0.
					iTargetRightNum = iTargetRightNum % iMaxTargetJudgeNum;
				} else if (objTargetBtn [i].transform.localPosition.x <= fLeftPosx) {
					objTargetLeftJudge [iTargetLeftNum].transform.localPosition
					= new Vector3 (objTargetLeftJudge [iTargetLeftNum].transform.localPosition.x
					, objTargetBtn [i].transform.localPosition.y + objChoshiwakeParent.transform.localPosition.y
					, 0);
					objTargetLeftJudge [iTargetLeftNum].GetComponent<Animator> ().SetTrigger ("correct");
					objTargetLeftJudge [iTargetLeftNum].GetComponentInChildren<Text> (true).text
						= objTargetBtn [i].GetComponentInChildren<Text> ().text + "○";

                    mcpEntity.PlayStarEffect(iIdxMyself, objTargetLeftJudge[iTargetLeftNum].transform);

                    iTargetLeftNum++;
					iTargetLeftNum = iTargetLeftNum % iMaxTargetJudgeNum;
				}
				ChoiceStatus [i] = CHOICE_STATUS.CORRECT_ANIM;

				break;

			case CHOICE_STATUS.CORRECT_ANIM:
				break;

			case CHOICE_STATUS.WRONG_INIT:
				objTargetBtn[i].GetComponent<Button>().interactable = false;

				// Sends 0 for miss. A wrong answer breaks the combo, clears the perfect flag, and
				// starts the penalty, which blocks input and stops the falling.
				m_WsQuiz.GameSelect2(0, (int)objTargetBtn[i].transform.localPosition.x, (int)objTargetBtn[i].transform.localPosition.y, (uint)GetUseTime());

				/* コンボ関連 */
				iCurComboNum = 0;
				bIsPerfect = false;

				/* ペナルティ関連 */
				SetPenalty ();

				ChoiceStatus[i] = CHOICE_STATUS.WRONG;

				SoundPlayer.PlaySe("SD_NO2");
				break;

			case CHOICE_STATUS.WRONG:
				if (objTargetBtn [i].transform.localPosition.x >= fRightPosx) {
					objTargetRightJudge [iTargetRightNum].transform.localPosition
					= new Vector3 (objTargetRightJudge [iTargetRightNum].transform.localPosition.x
					, objTargetBtn [i].transform.localPosition.y + objChoshiwakeParent.transform.localPosition.y
					, 0);
					objTargetRightJudge [iTargetRightNum].GetComponent<Animator> ().SetTrigger ("wrong");
					objTargetRightJudge [iTargetRightNum].GetComponentInChildren<Text> (true).text
                        = "×" + objTargetBtn [i].GetComponentInChildren<Text> ().text;
					iTargetRightNum++;
					iTargetRightNum = iTargetRightNum % iMaxTargetJudgeNum;
				} else if (objTargetBtn [i].transform.localPosition.x <= fLeftPosx) {
					objTargetLeftJudge [iTargetLeftNum].transform.localPosition
					= new Vector3 (objTargetLeftJudge [iTargetLeftNum].transform.localPosition.x
					, objTargetBtn [i].transform.localPosition.y + objChoshiwakeParent.transform.localPosition.y
					, 0);
					objTargetLeftJudge [iTargetLeftNum].GetComponent<Animator> ().SetTrigger ("wrong");
					objTargetLeftJudge [iTargetLeftNum].GetComponentInChildren<Text> (true).text
						= objTargetBtn [i].GetComponentInChildren<Text> ().text + "×";
					iTargetLeftNum++;
					iTargetLeftNum = iTargetLeftNum % iMaxTargetJudgeNum;
				}
				ChoiceStatus [i] = CHOICE_STATUS.WRONG_ANIM;

				break;

			case CHOICE_STATUS.WRONG_ANIM:
				break;
			}
		}
	}
	/// <summary>
	/// The switch to the second speed is one way, because the only other assignment of iMoveSpeed
	/// is in SetChoicesBtn.
	/// </summary>
	private void MoveTargetBtn() {
		// 一定時間経ったら、移動速度が２倍速になる
		if (GetUseTime () >= fUsedTime1) {
			iMoveSpeed = (int)(fMaskImageHeight / fMovePerSec2);
		}

		for (int i = 0; i < objTargetBtn.Length; i++) {
			// A button falls only outside a penalty, during CHOOSING, and while it has neither a
			// result nor a flick.
			if (bIsPenalty == false
				&& step == STEP.CHOOSING
				&& ChoiceStatus [i] == CHOICE_STATUS.NOT_INPUT
			    && FlickStatus [i] == FLICK_STATUS.NOT_INPUT) {
				// A button still active when it drops below -650 is a miss: it is hidden and the
				// combo breaks. Hiding it means the miss is counted only once.
				if (objTargetBtn [i].transform.localPosition.y >= -650) {
					Vector3 v = objTargetBtn [i].transform.localPosition;
					v.y -= iMoveSpeed * Time.deltaTime;
					objTargetBtn [i].transform.localPosition = v;
					// The button becomes visible once it falls to y 650, the height where the
					// first button starts.
					if (objTargetBtn [i].transform.localPosition.y <= 650 && objTargetBtn [i].activeSelf == false) {
						objTargetBtn [i].SetActive (true);
					}
				} else {
					if (objTargetBtn [i].activeSelf == true) {
						/* コンボ関連 */
						iCurComboNum = 0;
						bIsPerfect = false;
						objTargetBtn [i].SetActive (false);
					}		
				}
			}
			// A flicked button slides sideways until it is 1050 past its edge, then is hidden.
			// CheckChoicesStatus decides its result once it crosses the edge.
			if (FlickStatus [i] != FLICK_STATUS.NOT_INPUT) {
				switch (FlickStatus [i]) {
				case FLICK_STATUS.MIGI:
					if (objTargetBtn [i].transform.localPosition.x + fFlickMoveSpeed <= fRightPosx + 1050) {
						objTargetBtn [i].transform.localPosition = new Vector3 (objTargetBtn [i].transform.localPosition.x + fFlickMoveSpeed, objTargetBtn [i].transform.localPosition.y, 0);
					} else {
						objTargetBtn [i].transform.localPosition = new Vector3 (fRightPosx + 1050, objTargetBtn [i].transform.localPosition.y, 0);
						if (objTargetBtn [i].activeSelf == true) {
							objTargetBtn [i].SetActive (false);
						}				
					}						
					break;
				case FLICK_STATUS.HIDARI:
					if (objTargetBtn [i].transform.localPosition.x - fFlickMoveSpeed >= fLeftPosx - 1050) {
						objTargetBtn [i].transform.localPosition = new Vector3 (objTargetBtn [i].transform.localPosition.x - fFlickMoveSpeed, objTargetBtn [i].transform.localPosition.y, 0);
					} else {
						objTargetBtn [i].transform.localPosition = new Vector3 (fLeftPosx - 1050, objTargetBtn [i].transform.localPosition.y, 0);
						if (objTargetBtn [i].activeSelf == true) {
							objTargetBtn [i].SetActive (false);
						}
					}
					break;
				}				
			}
		}

		// Turns each touch into canvas-centered coordinates (viewport 0..1 times canvas size,
		// minus half the size). With width 1080 and viewport x 0.75, x is 810 − 540 = 270. Only x
		// is applied to the dragged button, and with several touches the last one wins.
		if (bIsPenalty == false) {
            int touchCount = QMAInput.GetTouchCount();
            for( int i = 0; i < touchCount; ++i )
            {
                QMAInput.TouchInfo ti = QMAInput.GetTouch(i);

				Vector3 v = objUICamera.GetComponent<Camera>().ScreenToWorldPoint( ti.currentPosition );
				Vector3 pos3 = objUICamera.GetComponent<Camera>().WorldToViewportPoint(v);
				Vector2 mausePos = new Vector2(objChoshiwakeUI.GetComponent<RectTransform>().sizeDelta.x
					, objChoshiwakeUI.GetComponent<RectTransform>().sizeDelta.y);
				Vector2 t = new Vector2((pos3.x * mausePos.x - mausePos.x * 0.5f)
					, (pos3.y * mausePos.y - mausePos.y * 0.5f));
				if (iDragNum >= 0) {
					objTargetBtn [iDragNum].transform.localPosition = new Vector3 (t.x
						, objTargetBtn [iDragNum].transform.localPosition.y
						, 0);
				}
            }
		}
	}

	private void CheckHighlightStatus()
	{
		// While dragging, the side the button has crossed is highlighted; between the edges the
		// previous highlight stays. Releasing returns the highlight to none.
		if (iDragNum >= 0) {
			if (objTargetBtn [iDragNum].transform.localPosition.x >= fRightPosx) {
				if (HighlightStatus != HIGHLIGHT_STATUS.RIGHT_INIT && HighlightStatus != HIGHLIGHT_STATUS.RIGHT) {
					HighlightStatus = HIGHLIGHT_STATUS.RIGHT_INIT;
				}
			} else if (objTargetBtn[iDragNum].transform.localPosition.x <= fLeftPosx) {
				if (HighlightStatus != HIGHLIGHT_STATUS.LEFT_INIT && HighlightStatus != HIGHLIGHT_STATUS.LEFT) {
					HighlightStatus = HIGHLIGHT_STATUS.LEFT_INIT;
				}
			}
		} else {
			if (HighlightStatus != HIGHLIGHT_STATUS.NONE_INIT && HighlightStatus != HIGHLIGHT_STATUS.NONE) {
				HighlightStatus = HIGHLIGHT_STATUS.NONE_INIT;
			}
		}

		switch (HighlightStatus) {
		case HIGHLIGHT_STATUS.NONE_INIT:
			objChoshiwakeUI.GetComponent<Animator> ().SetTrigger ("none");
			HighlightStatus = HIGHLIGHT_STATUS.NONE;
			break;
		case HIGHLIGHT_STATUS.NONE:
			break;

		case HIGHLIGHT_STATUS.RIGHT_INIT:
			objChoshiwakeUI.GetComponent<Animator> ().SetTrigger ("right");
			HighlightStatus = HIGHLIGHT_STATUS.RIGHT;
			break;
		case HIGHLIGHT_STATUS.RIGHT:
			break;

		case HIGHLIGHT_STATUS.LEFT_INIT:
			objChoshiwakeUI.GetComponent<Animator> ().SetTrigger ("left");
			HighlightStatus = HIGHLIGHT_STATUS.LEFT;
			break;
		case HIGHLIGHT_STATUS.LEFT:
			break;
		}
	}

	private void ChechkComboStatus()
	{
		// The current combo shows from 2 upward and hides at 0. The max combo text shows once it
		// reaches 2 and is not hidden again here.
		if (iCurComboNum == 0) {
			if (objCurComboNumText.activeSelf == true) {
				objCurComboNumText.SetActive (false);
			}
		} else {
			if (iCurComboNum >= 2 && objCurComboNumText.activeSelf == false) {
				objCurComboNumText.SetActive (true);
			}
		}
		if (iMaxComboNum >= 2 && objMaxComboNumText.activeSelf == false) {
			objMaxComboNumText.SetActive (true);
		}
	}

	private void SetPenalty()
	{
		// The penalty disables the buttons and drags through SetBtnEnable; StepPenalty restores
		// them when fPenaltyTime reaches 0.
		bIsPenalty = true;
		objPenalty.SetActive (true);
		fPenaltyTime = fMaxPenaltyTime;
		SetBtnEnable( false );
	}

	private void StepPenalty()
	{
		// The timer counts down by frame time, so with fMaxPenaltyTime 1.0 input returns after
		// about one second of CHOOSING.
		if (bIsPenalty) {
			fPenaltyTime -= Time.deltaTime;
			if (fPenaltyTime <= 0.0f) {
				bIsPenalty = false;
				objPenalty.SetActive (false);
				SetBtnEnable( true );
			}
		}
	}

	/* ボタン操作関連 */
	private void AddButtonPushEvent(Button btn, int num)
	{
		// The lambda captures num, so each button reports its own index.
		btn.onClick.AddListener (() => { PushAction (num); });
	}
	
	private void PushAction(int num)
	{
	}

	private void AddButtonDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry myEvent = new EventTrigger.Entry();
		myEvent.eventID = EventTriggerType.Drag;
		myEvent.callback.AddListener( (eventData)=>{ DragAction(num); } );
		trigger.triggers.Add(myEvent);
	}

	private void DragAction(int num)
	{
		// Accumulated on each drag event since BeginDragAction reset it.
		fFlickTime += Time.deltaTime;
	}

	private void AddButtonBeginDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry myEvent = new EventTrigger.Entry();
		myEvent.eventID = EventTriggerType.BeginDrag;
		myEvent.callback.AddListener( (eventData)=>{ BeginDragAction(num); } );
		trigger.triggers.Add(myEvent);
	}

	private void BeginDragAction(int num)
	{
		// Ignored while input is disabled or for a button that already has a result.
		// SetAsLastSibling draws the dragged button above the others.
		if (bDragEnable && ChoiceStatus [num] == CHOICE_STATUS.NOT_INPUT) {
			iDragNum = num;
			objTargetBtn [iDragNum].transform.SetAsLastSibling();
            vBeginDragPos = QMAInput.GetSingleTouch().beginPosition;
			fFlickTime = 0;
		}
	}

	private void AddButtonEndDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry myEvent = new EventTrigger.Entry();
		myEvent.eventID = EventTriggerType.EndDrag;
		myEvent.callback.AddListener( (eventData)=>{ EndDragAction(num); } );
		trigger.triggers.Add(myEvent);
	}

	private void EndDragAction(int num)
	{
		// Acts on iDragNum, the button whose drag began, rather than num. A finger move of 6 px or
		// more sets the direction; for smaller moves, as from 100 to 104, the button's position
		// past an edge decides. With neither, the button gets no flick and falls again.
		if (bDragEnable) {
            vEndDragPos = QMAInput.GetSingleTouch().currentPosition;
			float distance = vEndDragPos.x - vBeginDragPos.x;
			if (distance >= 6f) {
				FlickStatus [iDragNum] = FLICK_STATUS.MIGI;
			} else if (distance <= -6f) {
				FlickStatus [iDragNum] = FLICK_STATUS.HIDARI;
			} else {
				if (objTargetBtn [iDragNum].transform.localPosition.x >= fRightPosx) {
					FlickStatus [iDragNum] = FLICK_STATUS.MIGI;
				} else if (objTargetBtn [iDragNum].transform.localPosition.x <= fLeftPosx) {
					FlickStatus [iDragNum] = FLICK_STATUS.HIDARI;
				}
			}
			
			// Clearing the drag index lets CheckChoicesStatus judge the button and
			// CheckHighlightStatus reset the highlight.
			iDragNum = -1;
		}
	}

    private void UpdateFukidashi()
    {
        // Each dequeued result updates the member's count and shows the member's name in that
        // member's popup on the side given by the sender's x.
        lock( RecvData )
        {
            if( RecvData.Count > 0 )
            {
                for (int i = 0; i < RecvData.Count; i++)
                {
                    ReceiveData rd = (ReceiveData)RecvData.Dequeue();

                    // メンバーインデックス取得
                    int idxMember = rd.idxMember;

                    int answer = rd.iAnswer;
                    if( answer == 1 )
                    {
						// Setting the previous count before the increment leaves a gap of one, so
						// the loop below shows a balloon for this result.
						iCorrectCntPrev[idxMember] = iCorrectCnt[idxMember];
                        iCorrectCnt[idxMember]++;
                        objCurCorrectNum.GetComponent<Text>().text = TotalCorrectCnt().ToString();

                        if (rd.iPosX >= fRightPosx) 
                        {
                            objRightRivalJudge[idxMember].transform.localPosition = new Vector3(objRightRivalJudge[idxMember].transform.localPosition.x, rd.iPosY + objChoshiwakeParent.transform.localPosition.y, 0);
                            objRightRivalJudge[idxMember].GetComponent<Animator>().SetTrigger("correct");
                            objRightRivalJudge[idxMember].GetComponentInChildren<Text>(true).text = "○" + m_WsQuiz.GetMember(idxMember).battleStatus.name;

                            mcpEntity.PlayStarEffect(idxMember, objRightRivalJudge[idxMember].transform);
                        }
                        else if (rd.iPosX <= fLeftPosx) 
                        {
                            objLeftRivalJudge[idxMember].transform.localPosition = new Vector3(objLeftRivalJudge[idxMember].transform.localPosition.x, rd.iPosY + objChoshiwakeParent.transform.localPosition.y, 0);
                            objLeftRivalJudge[idxMember].GetComponent<Animator>().SetTrigger("correct");
                            objLeftRivalJudge[idxMember].GetComponentInChildren<Text>(true).text = "○" + m_WsQuiz.GetMember(idxMember).battleStatus.name;

                            mcpEntity.PlayStarEffect(idxMember, objLeftRivalJudge[idxMember].transform);
                        }
                    }
                    else 
                    {
                        if (rd.iPosX >= fRightPosx) 
                        {
                            objRightRivalJudge[idxMember].transform.localPosition = new Vector3(objRightRivalJudge[idxMember].transform.localPosition.x, rd.iPosY + objChoshiwakeParent.transform.localPosition.y, 0);
                            objRightRivalJudge[idxMember].GetComponent<Animator>().SetTrigger("wrong");
                            objRightRivalJudge[idxMember].GetComponentInChildren<Text>(true).text = "×" + m_WsQuiz.GetMember(idxMember).battleStatus.name;
                        }
                        else if (rd.iPosX <= fLeftPosx) 
                        {
                            objLeftRivalJudge[idxMember].transform.localPosition = new Vector3(objLeftRivalJudge[idxMember].transform.localPosition.x, rd.iPosY + objChoshiwakeParent.transform.localPosition.y, 0);
                            objLeftRivalJudge[idxMember].GetComponent<Animator>().SetTrigger("wrong");
                            objLeftRivalJudge[idxMember].GetComponentInChildren<Text>(true).text = "×" + m_WsQuiz.GetMember (idxMember).battleStatus.name;
                        }
                    }
                }
            }
        }

		// 正解数が増えていた場合、歓声を表示
		for (int i = 0; i < iMatchingNum; i++) {
			if (iCorrectCntPrev [i] < iCorrectCnt [i]) {
				mcpEntity.PlayFukidashi ( i, iCorrectCnt[i].ToString () + "問正解!" );
				iCorrectCntPrev [i] = iCorrectCnt [i];
			}
		}
    }

	private int TotalCorrectCnt()
	{
		// Sums every member, so the shared target and the count display reflect the whole match.
		int iTotal = 0;
		for (int i = 0; i < iCorrectCnt.Length; i++) {
			iTotal += iCorrectCnt [i];
		}
		return iTotal;
	}

    private string StringReplacement(string str_grp_name) {
        // Copies the name character by character, replacing both 'ー' and '-' with 'Ｉ'; an empty
        // name gives an empty result.
        char[] chars = str_grp_name.ToCharArray();
        string ret = string.Empty;

        for (int j = 0; j < chars.Length; j++)
        {
            switch (chars[j])
            {
				case 'ー':
					ret += "Ｉ";
					break;
                case '-':
                    ret += "Ｉ";
                    break;
                default:
                    ret += chars[j];
                    break;
            }
        }
        return ret;
    }

	public void SetDebugAnswer()
	{
		// Skips straight to judging; the judge branch decides the outcome from counts and the
		// time-up flag.
		step = STEP.JUDGE;
	}
	public void SetDebugAnswerWrong()
	{
		step = STEP.JUDGE;
	}

	private void SetBtnEnable(bool is_enable)
	{
		// Only active buttons change interactable; hidden ones keep their state, while bDragEnable
		// is set for every call.
		for (int i = 0; i < objTargetBtn.Length; i++) {
			if (objTargetBtn [i].activeSelf) {
				objTargetBtn [i].GetComponent<Button> ().interactable = is_enable;
			}
		}
		bDragEnable = is_enable;
	}
}
