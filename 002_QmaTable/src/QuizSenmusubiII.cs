/*
 * Runs a line-matching quiz: the player drags a line from a prompt in the left column to an answer
 * in the right column, or from right to left. Start loads the quiz XML through the QuizSearch
 * singleton and sets the row count to 3 plus the quiz's "opt" value. It then calls SetChoice,
 * which shuffles the data into useAnsL and useAnsR and records the correct right row for each left
 * row. Each frame, Update first handles release, hover hit-testing and drag-line drawing while
 * bLineActive is set, then advances a step machine from IDLE through CHOOSING or DECIDE to JUDGE
 * and END. The state shared by all of these is playerAns (left row to right row, or -1):
 * CheckLastPosAnswer writes it, DrawAnswerLine redraws every line from it, and CheckedAnswerState
 * moves to DECIDE once no row is -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 線結びクイズ
/// </summary>
public class QuizSenmusubiII : QuizBase
{
    /// <summary>
    /// Template row that SetChoice instantiates once per row and then deactivates, so only the
    /// clones stay visible.
    /// </summary>
    [SerializeField, Header("Quiz Senmusubi II")]
	private GameObject ChoiceButtonNode;            // ボタンノード

    /// <summary>
    /// Parent of the instantiated rows; its position is also where PlayMagicCircle is shown once
    /// every row is answered.
    /// </summary>
    [SerializeField]
    private GameObject SenmusubiButtonCanvas;       // キャンバス

    /// <summary>
    /// Its RectTransform sizeDelta scales viewport coordinates in both coordinate conversion
    /// methods, so all hit tests depend on this canvas size.
    /// </summary>
    [SerializeField]
    private GameObject SenmusubiUICanvus;           // キャンバスUIのオブジェクト

    /// <summary>
    /// DragLine's local position is always computed with InverseTransformPoint on this transform.
    /// </summary>
    [SerializeField]
    private GameObject LineParent;                  // ドラッグ時の線親

	/// <summary>
	/// The single line reused for every drag; its pivot is set to x 0 when dragging from the left
	/// and to x 1 when dragging from the right, so it stretches away from the fixed end.
	/// </summary>
	[SerializeField]
	private GameObject DragLine;                    // ドラッグ時の線オブジェクト

    /// <summary>
    /// For a three-row quiz, SetChoice trims the trailing characters of this text.
    /// </summary>
    [SerializeField]
    private Text HyphenText;                        // ハイフン

    /// <summary>
    /// Receives the paired right-hand texts in left-row order, joined by newlines.
    /// </summary>
    [SerializeField]
    private Text AnswerTextRight;                   // 回答文字列(右側)

    /// <summary>
    /// Current phase of the state machine driven in Update; CheckedAnswerState also sets it to
    /// DECIDE from inside input handling.
    /// </summary>
    private STEP step = STEP.IDLE;                  // ステップ
    
    /// <summary>
    /// Set by CheckedAnswerState when every row has an answer; DECIDE waits on it or on time-up.
    /// </summary>
    private bool bDecide = false;                       // 線結びの回答が終わったかの確認フラグ

    /// <summary>
    /// Has four fixed slots; SetChoice fills indexes 0 to choiceCount - 1, so choiceCount is
    /// expected to be 3 or 4.
    /// </summary>
    private SenmusubiChoiceII[] ChoiceBtn = new SenmusubiChoiceII[4]; // 線結びボタン

    private Vector3 linePosL;                               // 回答線の座標L

    private Vector3 linePosR;                               // 回答線の座標R

    /// <summary>
    /// Canvas-space anchor of the line's left end; it is set when a drag starts or snaps, and
    /// DrawAnswerLine overwrites it.
    /// </summary>
    private Vector3 AddLinePosL;                            // 回答線に加算される座標L

    /// <summary>
    /// Canvas-space anchor of the line's right end, updated at the same points as AddLinePosL.
    /// </summary>
    private Vector3 AddLinePosR;                            // 回答線に加算される座標R

    /// <summary>
    /// The base of 3 becomes 3 + opt in Start; every loop over rows uses this value.
    /// </summary>
    private int choiceCount = 3;                           // 選択していいnum

    /// <summary>
    /// Holds up to eight shuffled data indexes, then is trimmed to choiceCount; entry i is the data
    /// pair shown on left row i.
    /// </summary>
    private int[] useAnsL = new int[8];                    //左側に使用する回答

    /// <summary>
    /// Same indexes as useAnsL, reshuffled independently; entry j is the data pair whose right text
    /// appears on row j.
    /// </summary>
    private int[] useAnsR = new int[8];                    //右側に使用する回答

    /// <summary>
    /// Index is a left row and value is the right row linked to it, or -1 if none; it starts all -1
    /// and Start resizes it to choiceCount.
    /// </summary>
    private int[] playerAns = new int[4].Select(v => -1).ToArray();                // プレイヤーの回答(選択によって値が変わるため参照渡ししてnew) //

    /// <summary>
    /// One-based right row that is correct for each left row, so the expected playerAns value is
    /// this minus 1.
    /// </summary>
    private int[] correctButtonIndex = new int[4];          // 正解のボタン指定番号を保存する配列

    /// <summary>
    /// Row where the current drag began, or -1 when no drag is active; bLeftStart tells which
    /// column it is in.
    /// </summary>
    private int currentDragIndex = -1;                      // ドラッグ中のボタンのインデックス

	/// <summary>
	/// True while the drag line follows the pointer; false once it has snapped onto a target in the
	/// opposite column, which freezes it in DrawDragLine.
	/// </summary>
	private bool bCurrentDrag = false;                      // ドラッグ中の結果

	/// <summary>
	/// Set when a drag starts and cleared on release; while it is set, PointerEnterAction* cannot
	/// start a second drag, and the hit-test bands are widened.
	/// </summary>
	private bool bDragLine = false;                         // trueドラッグできない

    private GameObject UICamera;                            // UI用のカメラ

    /// <summary>
    /// Chooses which anchor DrawDragLine pivots on and which column counts as a valid drop target
    /// in CheckLastPosAnswer.
    /// </summary>
    private bool bLeftStart = false;                        // Trueの場合左の吹き出しからドラッグしてない場合右の吹き出し

    /// <summary>
    /// Raw screen position recorded every frame while touching, because on the release frame there
    /// is no touch left to read.
    /// </summary>
    private Vector2 lastTouchPos;                           // 最後に離した座標

    /// <summary>
    /// Last left row that played the snap sound; it is reset to -1 on release and over the gap so
    /// that returning to a row plays it again.
    /// </summary>
    private int beforeChoiceIndexL = -1;                               // 前回回答した番号を保存

	/// <summary>
	/// Right-column counterpart of beforeChoiceIndexL.
	/// </summary>
	private int beforeChoiceIndexR = -1;                               // 前回回答した番号を保存

    private int decideLineIndexL = -1;                      // 現在線の回答をしている番号L

    private int randomIndex = 0;                            // ランダムインデックス値

    /// <summary>
    /// Turned on when IDLE ends and off in JUDGE_TIME; gates all per-frame input handling in
    /// Update.
    /// </summary>
    private bool bLineActive = false;

    /// <summary>
    /// Set by CheckLastPosAnswer on a cross-column release and consumed once by DrawAnswerLine to
    /// play the confirm sound.
    /// </summary>
    private bool bPlaySE = false;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Start()
    {
		// Runs the base initialisation before loading data, since the code below writes fields
		// such as nodeQuiz.
		base.Start();

        // クイズのデータ読み込み
        QuizSearch search = QuizSearch.Instance;
        // Uses quiz data already prepared by QuizSearch; the fallback below only runs when none is
        // loaded.
        nodeQuiz = search.GetQuizData();

        // Fallback path: searches with a fixed genre, difficulty and type, then loads the file
        // that was found.
        if ( nodeQuiz == null)
        {
            search.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Senmusubi);
            //検索
            TextAsset tmpUseFileName = search.Search();
            //読み込み
            nodeQuiz = search.Load(tmpUseFileName, null);
        }

        // クイズジャンル読み込み
        SetGenre(search.GetGenre());
		SetQuizID(search.GetQuizID());

		LoadQuizText();

        // All coordinate conversion needs this camera; if it is missing, Start returns before
        // SetChoice, so no rows are created.
        UICamera = GameObject.Find("UICamera");
        if (UICamera == null)
        {
            return;
        }

        //選択肢の回答数が三つか四つか
        var optCount = nodeQuiz.SelectNodes("opt");
        // The first "opt" node's text is parsed as an integer; opt 0 gives 3 rows and opt 1 gives
        // 4. int.Parse throws on text that is not a number.
        int plusOpt = int.Parse (optCount [0].InnerText);
        choiceCount = choiceCount + plusOpt;

        //回答数の行列を増やす
        System.Array.Resize (ref playerAns, choiceCount);

        // Row creation must follow the choiceCount and playerAns sizing above, because SetChoice
        // loops up to choiceCount.
        SetChoice(nodeQuiz);
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {

        // Input runs in this order: a release is committed first, then hover snapping, then the
        // free line is drawn from the current pointer.
        DebugMode();

        if (bLineActive == true)
        {
            //マウスボタンが離されたか
            CheckRelease();

            //マウスポインタの位置
            PointerEnterPosition();

            //線の描写
            DrawDragLine();
        }

        switch (step)
        {
            case STEP.IDLE:          // 開始待ち
                {
                    // Waits 0.5 seconds, then opens the question text and enables line input
                    // together before answering begins.
                    genericTimer += Time.deltaTime;
                    if (genericTimer >= 0.5f)
                    {
                        OpenQuizText();
                        SetDragLineActive(true);
                        SetLineActive(true);
                        SoundPlayer.PlaySe("SD_START");
                        bIsStopQuizText = false;
                        step = STEP.CHOOSING;
                    }
                }
                break;


            case STEP.CHOOSING:     // 回答
                {
                    // Completing all rows moves step to DECIDE via CheckedAnswerState during input
                    // handling; a true result from QuizTimer here goes straight to JUDGE_TIME.
                    genericTimer += Time.deltaTime;

                    if (QuizTimer() == true)
                    {
                        step = STEP.JUDGE_TIME;
                    }
                }
                break;

            case STEP.DECIDE:       // 決定
                {
                    // Sets the base decision flag once answers are complete or time is up, then
                    // hands over to the judge delay.
                    if (bDecide || bIsTimeup)
                    {
                        bIsDecide = true;
                        step = STEP.JUDGE_TIME;
                    }
                }
                break;

            case STEP.JUDGE_TIME:   // 判定タイム
                {
					// Runs every frame until waitTime has passed, keeping input and lines disabled
					// so the answer cannot change after the decision.
					DragLine.SetActive(false);
                    SetDragLineActive(false);
                    SetLineActive(false);
                    judgeTime += Time.deltaTime;

                    if (judgeTime >= waitTime)
                    {
                        step = STEP.JUDGE;
                    }
                }
                break;

            // IsCheckAnswer is evaluated first and also colours each row's line, so a full correct
            // answer is judged correct even if bIsTimeup is set.
            case STEP.JUDGE:        // ○×判定
                {
					objAnsBox.SetActive(true);
                    // ○×の判定
                    if (IsCheckAnswer())
                    {
                        jJudge = JUDGE.CORRECT;
                        PlayJudge(JUDGE.CORRECT);
                        
                    }
                    // 制限時間切れ
                    else if (bIsTimeup)
                    {

                        jJudge = JUDGE.TIME_UP;
                        PlayJudge(JUDGE.TIME_UP);
                    }
                    // 不正解
                    else
                    {
                        jJudge = JUDGE.WRONG;
                        PlayJudge(JUDGE.WRONG);
                    }
                    step = STEP.JUDGE_ANIM;
                }
                break;

            case STEP.JUDGE_ANIM:   // ○×が表示し終わったか
                {
                    // Waits until the judge animation has played before leaving.
                    if (IsJudgePlaying())
                    {
                        step = STEP.OUT_ANIM;
                    }
                }
                break;

            case STEP.OUT_ANIM:     // 音楽卓から出ていく
                {
                    // Goes straight to END with no exit animation of its own.
                    step = STEP.END;
                   
                }
                break;

            case STEP.END:          // 終了
				{
					// Re-set every frame so the base class sees the quiz as finished.
					bIsQuizEnd = true;
                    
                }
                break;
        }
    }

    /// <summary>
    /// 選択肢セット
    /// </summary>
    private bool SetChoice(System.Xml.XmlNode nodeQuiz)
    {
        // Returns false without building rows when there is no data; the same happens below when
        // there are fewer than three answers.
        if (nodeQuiz == null)
        {
            return false;
        }

        //left(問題文)
        var answers = nodeQuiz.SelectNodes("answer");
        //Right(回答文)
        var distText = nodeQuiz.SelectNodes("disttext");

        List<string> choiceT = new List<string>();
		List<string> SenmusubiText = new List<string>();

		// distText is read with the same index as answers, so each answer node needs a disttext
		// node at the same position.
		for ( int i = 0; i < answers.Count; i++)
		{
			choiceT.Add(answers[i].InnerText);
			SenmusubiText.Add(distText[i].InnerText);
		}

		// A quiz needs at least three pairs; with fewer, no rows, labels or answer text are set
		// up.
		if (choiceT.Count < 3)
		{
			return false;
		}
			
		int dataLength = choiceT.Count;

		//最初に格納する要素を用意する
		List<int> plusNums = new List<int>();

		// Builds the identity list 0..n-1 of data indexes that is shuffled below.
		for (int s = 0; s < dataLength; s++) {
			plusNums.Add (s);
		}

		//配列に直す
        int[] provisionalAns = new int[dataLength];
        provisionalAns = plusNums.ToArray();

		//ランダムで配列に格納する
        IEnumerable<int> tmpInt = provisionalAns.OrderBy(i => Guid.NewGuid()).ToArray();
        // tmpInt is the index list ordered by fresh Guids, giving a random permutation; the same
        // order is copied into both useAnsL and useAnsR.
        int iindex = 0;

        foreach (var n in tmpInt)
        {
            useAnsL[iindex] = int.Parse (n.ToString());
            useAnsR[iindex] = int.Parse(n.ToString());
            iindex++;
        }

		//サイズを変更
        Array.Resize(ref useAnsL, choiceCount);
        Array.Resize(ref useAnsR, choiceCount);

        //使用する回答の右側をランダムに並べ替える
        IEnumerable<int> randomdesuyo = useAnsR.OrderBy(i => Guid.NewGuid()).ToArray();

        // Reshuffles only the right side so that right texts do not line up with their prompts,
        // e.g. [3,0,4] becomes [4,3,0].
        useAnsR = randomdesuyo.ToArray();

		//正解のボタン番号を格納する 
        for (int i = 0; i < choiceCount; i++)
        {
            // For each left row, finds the right row holding the same data index and stores it
            // one-based. With useAnsL [3,0,4] and useAnsR [4,3,0], correctButtonIndex becomes
            // [2,3,1].
            for (int j = 0; j < choiceCount; j++)
            {
                if(useAnsL[i] == useAnsR[j])
                {
                    //補足 1オリジナルで回した 
                    correctButtonIndex[i] = j + 1;
                }
            }
        }
        // Trims the four-slot array to the row count so that later loops see exactly choiceCount
        // entries.
        Array.Resize(ref correctButtonIndex, choiceCount);  // 保険で配列数変更


        // Each clone goes under the button canvas with worldPositionStays false, so it keeps its
        // local layout.
        for (int i = 0; i < choiceCount; i++)
        {
            GameObject obj = Instantiate<GameObject>(ChoiceButtonNode);
            ChoiceBtn[i] = obj.GetComponent<SenmusubiChoiceII>();
            ChoiceBtn[i].transform.SetParent(SenmusubiButtonCanvas.transform, false);

			if (choiceT.Count > i)
			{
                //補足 2個の値
                int ub = useAnsL[i];
                int ub2 = useAnsR[i];
                
				// Row i shows left prompt useAnsL[i] and right text useAnsR[i], so a row's two
				// texts are usually not a pair.
				ChoiceBtn[i].ButtonLabelL.text = choiceT [ub];
				ChoiceBtn[i].ButtonLabelR.text = SenmusubiText [ub2];
                    
				// Gives each row a line object sized for choiceCount possible targets.
				ChoiceBtn[i].InstantiateLine(choiceCount, ChoiceBtn[i].gameObject);
			}

            // Lines stay hidden until an answer is drawn.
            ChoiceBtn[i].Line.gameObject.SetActive(false);
        }

        //回答をセットした文字列を保存
        string answer = string.Empty;
        string answerR = string.Empty;

		// Builds the answer texts in left-row order: each prompt and its own paired distText, one
		// pair per line.
		for (int o = 0; o < choiceCount; o++) {
            answer += choiceT[useAnsL[o]] + "\n";
            answerR += SenmusubiText[useAnsL[o]] + "\n";
		}

		//末尾の\nを取り除く
		answer = answer.TrimEnd('\n');
		answerR = answerR.TrimEnd('\n');

		// With three rows, strips every trailing 'ー' and then every trailing newline from the
		// hyphen text.
		if( choiceCount == 3)
		{
			HyphenText.text = HyphenText.text.TrimEnd('ー');

			//末尾の\nを取り除く
			HyphenText.text = HyphenText.text.TrimEnd('\n');
		}

		// The final answer text and the judge box are filled now but hidden until JUDGE.
		AnswerTextRight.text = answerR;
        textAnswer.text = answer;
        DragLine.SetActive(false);
		objAnsBox.SetActive(false);
		ChoiceButtonNode.SetActive(false);

		//上のtextに線を写す
		DragLine.transform.SetAsLastSibling();
        //true を返す
        return true;
    }

    /// <summary>
    /// ポインタが乗ったとき処理
    /// </summary>
    /// <param name="num"></param>
    private void PointerEnterActionL(int num)
    {
        // Starts a drag from left row num when no drag is active, or snaps a right-started drag
        // onto left row num. A left-started drag hovering the left column does nothing here.
        if (currentDragIndex == -1)
        {
            //ドラッグ中なら
            if (bDragLine == false)
            {
                currentDragIndex = num;
                bCurrentDrag = true;
                bLeftStart = true;  // 左から始める
                bDragLine = true;
                DragLine.SetActive(true);

                // 先に回答を入れていた場合は取り消し
                if (GetAnswerNumber(currentDragIndex) != -1)
                {
                    // Starting from a row that already has a line clears that answer, so dragging
                    // again re-answers the row.
                    decideLineIndexL = currentDragIndex;
                    ChoiceBtn[decideLineIndexL].ResetLine();
                    playerAns[decideLineIndexL] = -1;
                }

                var parent = DragLine.transform;
                var linePlace = LineParent.transform;

                var lineStartPos = ChoiceBtn[currentDragIndex].ButtonPosL.transform.position;
                AddLinePosL = ConvertionWorldPosCoordinate(lineStartPos);

                DragLine.transform.localPosition = linePlace.InverseTransformPoint(lineStartPos);
				// Pivot x 0 anchors the line's left end at the bubble, so changes in width extend
				// it toward the pointer.
				DragLine.GetComponent<RectTransform>().pivot = new Vector2(0f, DragLine.GetComponent<RectTransform>().pivot.y);

                ChoiceBtn[currentDragIndex].SetAnimatorChoiceLine(true);
                SoundPlayer.PlaySe("SD_BUTTON1");
            }
        }
        // ドラッグ中の吹き出しが左側の場合
        else if (bLeftStart == false)
        {
            // Snap case: the line is placed at the right-hand start anchor and rotated by the
            // angle from the target's left anchor to it.
            var parent = DragLine.transform;
            var linePlace = LineParent.transform;
            var dragLine = DragLine;

            var lineDefaultPosL = ChoiceBtn[num].ButtonPosL.transform.position;
            var lineDefaultPosR = ChoiceBtn[currentDragIndex].ButtonPosR.transform.position;
            AddLinePosL = ConvertionWorldPosCoordinate(lineDefaultPosL);
            AddLinePosR = ConvertionWorldPosCoordinate(lineDefaultPosR);

			dragLine.transform.localPosition = linePlace.InverseTransformPoint(lineDefaultPosR);
            Quaternion angle = Quaternion.Euler(0, 0, SetCurrentPositionToAngle(AddLinePosL, AddLinePosR));
            dragLine.transform.rotation = angle;
            RectTransform rect = dragLine.GetComponent<RectTransform>();
			float distance = Vector2.Distance(AddLinePosR, AddLinePosL);
            rect.sizeDelta = new Vector2(distance, rect.sizeDelta.y);

            // Stops DrawDragLine from following the pointer, so the snapped line holds until the
            // pointer leaves the target.
            bCurrentDrag = false;

            SetChoiceStateDragLineColor(true);

            // Clears hover animations on every row before highlighting the new target, so only one
            // target is highlighted.
            for (int i = 0; i < choiceCount; ++i )
            { 
                ChoiceBtn[i].ResetAnimator(true);
            }

            ChoiceBtn[num].SetAnimatorChoiceLine(true);

            // 前回と同じ場合は再生しない
            if (beforeChoiceIndexL != num)
            {
                // Plays only when the target differs from the previous one, so hovering a row does
                // not replay the sound each frame.
                ChoiceBtn[num].PlayLineSE(true);
                beforeChoiceIndexL = num;
            }
        }
    }

    /// <summary>
    /// ポインタが乗ったとき処理
    /// </summary>
    /// <param name="num"></param>
    private void PointerEnterActionR(int num)
    {
        // Mirror of PointerEnterActionL for the right column; num is a right row.
        if (currentDragIndex == -1)
        {
            // ドラッグ中なら
            if (bDragLine == false)
            {
                currentDragIndex = num;
                bCurrentDrag = true;
                bLeftStart = false; // 右から始める
                bDragLine = true;
                DragLine.SetActive(true);

                // A right row can be linked from any left row, so all left rows are searched and
                // each one pointing at num is cleared.
                for (int i = 0; i < choiceCount; ++i)
                {
                    // 先に回答を入れていた場合は取り消し
                    if (currentDragIndex == GetAnswerNumber(i))
                    {
                        decideLineIndexL = i;
                        ChoiceBtn[decideLineIndexL].ResetLine();
                        playerAns[decideLineIndexL] = -1;
                    }
                }

                var parent = DragLine.transform;
                var linePlace = LineParent.transform;

                var lineStartPos = ChoiceBtn[currentDragIndex].ButtonPosR.transform.position;
                AddLinePosR = ConvertionWorldPosCoordinate(lineStartPos);

                DragLine.transform.localPosition = linePlace.InverseTransformPoint(lineStartPos);
				// Pivot x 1 anchors the line's right end at the bubble.
				DragLine.GetComponent<RectTransform>().pivot = new Vector2(1f, DragLine.GetComponent<RectTransform>().pivot.y);

                ChoiceBtn[currentDragIndex].SetAnimatorChoiceLine(false);
                SoundPlayer.PlaySe("SD_BUTTON1");
            }
        }
        // ドラッグ中のラインが右側の場合
        else if (bLeftStart == true)
        {
            // Snap case for a left-started drag: the line sits at the left start anchor and
            // reaches across to right row num.
            var parent = DragLine.transform;
            var linePlace = LineParent.transform;
            var dragLine = DragLine;

            var lineDefaultPosL = ChoiceBtn[currentDragIndex].ButtonPosL.transform.position;
            var lineDefaultPosR = ChoiceBtn[num].ButtonPosR.transform.position;
            AddLinePosL = ConvertionWorldPosCoordinate(lineDefaultPosL);
            AddLinePosR = ConvertionWorldPosCoordinate(lineDefaultPosR);            

			dragLine.transform.localPosition = linePlace.InverseTransformPoint(lineDefaultPosL);
            Quaternion angle = Quaternion.Euler(0, 0, SetCurrentPositionToAngle(AddLinePosL, AddLinePosR));
            dragLine.transform.rotation = angle;
            RectTransform rect = dragLine.GetComponent<RectTransform>();
			float distance = Vector2.Distance(AddLinePosR, AddLinePosL);
            rect.sizeDelta = new Vector2(distance, rect.sizeDelta.y);

            bCurrentDrag = false;

            SetChoiceStateDragLineColor(true);

            for (int i = 0; i < choiceCount; ++i)
            {
                ChoiceBtn[i].ResetAnimator(false);
            }

            ChoiceBtn[num].SetAnimatorChoiceLine(false);

            // 前回と同じ場合は再生しない
            if (beforeChoiceIndexR != num)
            {
                ChoiceBtn[num].PlayLineSE(true);
                beforeChoiceIndexR = num;
            }
        }
    }

    /// <summary>
    /// マウスボタンが離されたか
    /// </summary>
    private void CheckRelease()
    {
        // With no touches and a drag active, the drag ends: the drop is judged at the last
        // recorded position, all lines are redrawn and every drag field is reset.
        if (QMAInput.GetTouchCount() == 0  && currentDragIndex != -1)
        {
            DragLine.SetActive(false);
            // Uses the previous frame's position, since no touch exists on this frame.
            CheckLastPosAnswer(lastTouchPos);
            DrawAnswerLine();

            beforeChoiceIndexL = -1;
            beforeChoiceIndexR = -1;
            currentDragIndex = -1;
            bCurrentDrag = false;
            bLeftStart = false;
            bDragLine = false;
            for (int i = 0; i < choiceCount; ++i)
            {
                ChoiceBtn[i].ResetAllAnimator();
            }
        }
        else if (QMAInput.GetTouchCount() != 0 )
        {
            // Recorded only while touching, so it holds the last point before release.
            lastTouchPos = QMAInput.GetSingleTouch().currentPosition;
        }
    }

    /// <summary>
    /// マウスの座標
    /// </summary>
    private void PointerEnterPosition()
    {
        // Hit-tests the pointer in canvas space against every row's collision rect each frame
        // while touching.
        if (QMAInput.GetTouchCount() != 0)
        {
            Vector2 currentInput = ConvertionTouchCoordinate(QMAInput.GetSingleTouch().currentPosition);
            RectTransform[] buttonRectL = new RectTransform[choiceCount];
            RectTransform[] buttonRectR = new RectTransform[choiceCount];
            Vector2[] buttonRectPosL = new Vector2[choiceCount];
            Vector2[] buttonRectPosR = new Vector2[choiceCount];
            int[] buttonline = new int[choiceCount];

            for (int i = 0; i < choiceCount; ++i)
            {
                buttonRectL[i] = ChoiceBtn[i].ButtonCollisionL.GetComponent<RectTransform>();
                buttonRectR[i] = ChoiceBtn[i].ButtonCollisionR.GetComponent<RectTransform>();
                buttonRectPosL[i] = ConvertionWorldPosCoordinate(buttonRectL[i].position);
                buttonRectPosR[i] = ConvertionWorldPosCoordinate(buttonRectR[i].position);

                // buttonline[i] is the left row whose answer is right row i, or -1;
                // PointEnterPointR checks that row's line state.
                buttonline[i] = GetDecideLineIndexR(i);
            }

            // Column bounds come from row 0 only: left of the left rect's x plus width is the left
            // column, right of the right rect's x minus width is the right column.
            if (currentInput.x < buttonRectPosL[0].x + buttonRectL[0].rect.width)
            {
				PointEnterPointL(currentInput, buttonRectL, buttonRectPosL);

            }
            else if (currentInput.x > buttonRectPosR[0].x - buttonRectR[0].rect.width)
            {
				PointEnterPointR(currentInput, buttonRectR, buttonRectPosR, buttonline);
            }

            else
            {
                // In the gap between the columns the line follows the pointer again, and the sound
                // memory is cleared so that re-entering a row plays it.
                bCurrentDrag = true;

                beforeChoiceIndexL = -1;                               // 前回回答した番号を保存
                beforeChoiceIndexR = -1;    
            }
        }
    }

	/// <summary>
	/// pointL用
	/// </summary>
	/// <param name="currentInput">Current input.</param>
	/// <param name="buttonRectL">Button rect l.</param>
	/// <param name="buttonRectPosL">Button rect position l.</param>
	private void PointEnterPointL(Vector2 currentInput, RectTransform[] buttonRectL, Vector2[] buttonRectPosL)
	{
		// 矩形の中で一番上の枠
		if (currentInput.y > buttonRectPosL[0].y - buttonRectL[0].rect.height / 2 && ChoiceBtn[0].GetLineState() == true)
		{
			// Canvas y grows upward, so above row 0's lower edge is the top band. While dragging,
			// any height there snaps to row 0; otherwise the pointer must be inside row 0's rect.
			if (bDragLine == true )
			{
				PointerEnterActionL(0);
			}
			else if (currentInput.y < buttonRectPosL[0].y + buttonRectL[0].rect.height / 2)
			{
				PointerEnterActionL(0);
			}
			else
			{
				bCurrentDrag = true;
			}
		}
		// 矩形の中で一番下の枠
		else if (currentInput.y < buttonRectPosL[choiceCount - 1].y + buttonRectL[choiceCount - 1].rect.height / 2
				&& ChoiceBtn[choiceCount - 1].GetLineState() == true)
		{
			// Bottom band below the last row's upper edge, handled like the top band.
			if ( bDragLine == true )
			{
				PointerEnterActionL(choiceCount - 1);
			}
			else if (currentInput.y >= buttonRectPosL[choiceCount - 1].y - buttonRectL[choiceCount - 1].rect.height / 2)
			{
				PointerEnterActionL(choiceCount - 1);
			}
			else
			{
				bCurrentDrag = true;
			}
		}
		//上下の矩形の長さ以外はここに入る
		else if (currentInput.y < buttonRectPosL[0].y - buttonRectL[0].rect.height / 2
				&& currentInput.y > buttonRectPosL[choiceCount - 1].y + buttonRectL[choiceCount - 1].rect.height / 2)
		{
			//上下の矩形の長さの間にポインタがあるか確認する
			int middleIndex = GetMiddleRowIndex(currentInput.y, buttonRectPosL);
			// Between the outer rows, the nearest middle row is chosen by y alone.
			if (ChoiceBtn[middleIndex].GetLineState() == true)
			{
				PointerEnterActionL(middleIndex);
			}
			else
			{
				bCurrentDrag = true;
			}
		}
		else
		{
			// Pointer on an outer row's boundary, or that row's line state is false: the line
			// keeps following the pointer.
			bCurrentDrag = true;
		}
	}

    /// <summary>
	/// PointRの時.
    /// </summary>
	/// <param name="currentInput">Current input.</param>
	/// <param name="buttonRectR">Button rect r.</param>
	/// <param name="buttonRectPosR">Button rect position r.</param>
	/// <param name="lineIndexR">Line index r.</param>
	private void PointEnterPointR(Vector2 currentInput, RectTransform[] buttonRectR, Vector2[] buttonRectPosR, int[] lineIndexR)
	{
		// 矩形の中で一番上の枠
		if (currentInput.y > buttonRectPosR[0].y - buttonRectR[0].rect.height / 2)
		{
			// Unlike the left column, the line-state check uses the left row currently linked to
			// this right row; an unlinked right row is always a target.
			if (lineIndexR[0] != -1)
			{
				if (ChoiceBtn[lineIndexR[0]].GetLineState() == true)
				{
					if (bDragLine == true)
					{
						PointerEnterActionR(0);
					}
					else if (currentInput.y < buttonRectPosR[0].y + buttonRectR[0].rect.height / 2)
					{
						PointerEnterActionR(0);
					}
				}
				else
				{
					bCurrentDrag = true;
				}
			}
			else
			{
				if (bDragLine == true )
				{
					PointerEnterActionR(0);
				}
				else if (currentInput.y < buttonRectPosR[0].y + buttonRectR[0].rect.height / 2)
				{
					PointerEnterActionR(0);
				}
				else
				{
					bCurrentDrag = true;
				}
			}
		}
		// 矩形の中で一番下の枠
		else if (currentInput.y < buttonRectPosR[choiceCount - 1].y + buttonRectR[choiceCount - 1].rect.height / 2)
		{
			// Bottom band of the right column, with the same linked-row check.
			if (lineIndexR[choiceCount - 1] != -1)
			{
				if (ChoiceBtn[lineIndexR[choiceCount - 1]].GetLineState() == true)
				{
					if (bDragLine == true)
					{
						PointerEnterActionR(choiceCount - 1);
					}
					else if (currentInput.y > buttonRectPosR[choiceCount - 1].y - buttonRectR[choiceCount - 1].rect.height / 2)
					{
						PointerEnterActionR(choiceCount - 1);
					}
					else
					{
						bCurrentDrag = true;
					}
				}
				else
				{
					bCurrentDrag = true;
				}
			}
			else
			{
				if (bDragLine == true)
				{
					PointerEnterActionR(choiceCount - 1);
				}
				else if (currentInput.y > buttonRectPosR[choiceCount - 1].y - buttonRectR[choiceCount - 1].rect.height / 2)
				{
					PointerEnterActionR(choiceCount - 1);
				}
				else
				{
					bCurrentDrag = true;
				}
			}
		}
		//上下の矩形の長さ以外はここに入る
		else if ((currentInput.y < buttonRectPosR[0].y - buttonRectR[0].rect.height / 2
				&& currentInput.y > buttonRectPosR[choiceCount - 1].y + buttonRectR[choiceCount - 1].rect.height / 2))
		{
			//上下の矩形の長さの間にポインタがあるか確認する
			int middleIndex = GetMiddleRowIndex(currentInput.y, buttonRectPosR);
			// Middle rows use the nearest-row rule; with a linked row whose line state is false,
			// neither snapping nor following is set.
			if (lineIndexR[middleIndex] != -1)
			{
				if (ChoiceBtn[lineIndexR[middleIndex]].GetLineState() == true)
				{
					PointerEnterActionR(middleIndex);
				}
			}
			else
			{
				PointerEnterActionR(middleIndex);
			}
		}
		else
		{
			// Pointer exactly on a band boundary: the line follows the pointer.
			bCurrentDrag = true;
		}
	}

    /// <summary>
    /// 線の描写
    /// </summary>
    private void DrawDragLine()
    {
        // Recomputes angle and length from the fixed anchor to the pointer every frame, but
        // applies them only while the line is not snapped.
        if (currentDragIndex != -1)
        {
            Vector2 currentInput = ConvertionTouchCoordinate(QMAInput.GetSingleTouch().currentPosition);
            RectTransform rect = DragLine.GetComponent<RectTransform>();
            Quaternion angle;
            float distance;

            // 吹き出し左からドラッグしているか&開始位置が左側か
            if (bLeftStart == true)
            {
                // Left start with pivot 0: the angle points from the anchor toward the pointer.
                angle = Quaternion.Euler(0, 0, SetCurrentPositionToAngle(AddLinePosL, currentInput));
                distance = Vector2.Distance(AddLinePosL, currentInput);
            }
			// 右からドラッグ始める
			else
            {
                // Right start with pivot 1: the angle points from the pointer to the anchor, so
                // the line reaches back toward the pointer.
                angle = Quaternion.Euler(0, 0, SetCurrentPositionToAngle(currentInput, AddLinePosR));
                distance = Vector2.Distance(AddLinePosR, currentInput);
            }

            // Also re-triggers the "edit" animation each frame while the line is free.
            if (bCurrentDrag == true)
            {
                SetChoiceStateDragLineColor(false);
                DragLine.transform.rotation = angle;
                rect.sizeDelta = new Vector2(distance, rect.sizeDelta.y);
            }
        }
    }

    /// <summary>
    /// 回答線の描写
    /// </summary>
    private void DrawAnswerLine()
    {
        // Rebuilds every row's line from playerAns, so any change to playerAns appears only after
        // this runs.
        for (int i = 0; i < choiceCount; ++i)
        {
            var parent = ChoiceBtn[i].transform;
            var linePlace = LineParent.transform;
            int lineNum = GetAnswerNumber(i);
            // Resets first so a row changed to -1 loses its old line.
            ChoiceBtn[i].ResetLine();
            if (lineNum != -1)
            {
                var lineDefaultPosL = ChoiceBtn[i].ButtonPosL.transform.position;
                var lineDefaultPosR = ChoiceBtn[lineNum].ButtonPosR.transform.position;
                var vector = linePlace.position;
                // Overwrites the drag anchors; they are set again when the next drag starts.
                AddLinePosL = ConvertionWorldPosCoordinate(lineDefaultPosL);
                AddLinePosR = ConvertionWorldPosCoordinate(lineDefaultPosR);

				// 二つの位置から大きさ算出
				float distance = Vector2.Distance(AddLinePosL, AddLinePosR);
                
				//決定した線の状態になる
                ChoiceBtn[i].SetDecideLine(lineDefaultPosL, lineDefaultPosR, distance);

                //一つ目の枠から決定した線がでるように指定
                ChoiceBtn[i].SetPivot(true);
            }
        }
        // Plays the confirm sound once per cross-column release, after the lines are rebuilt.
        if (bPlaySE == true)
        {
            SoundPlayer.PlaySe("SD_OK2");
            bPlaySE = false;
        }
		// Every redraw checks for completion, so a release or a hint fill can move step to DECIDE.
		CheckedAnswerState();
	
    }

    /// <summary>
    /// ラインを放した座標を確認
    /// </summary>
    /// <param name="endPos"></param>
	private void CheckLastPosAnswer(Vector2 endPos)
    {
        // Only a drop in the opposite column records anything; a release in the starting column
        // leaves the row cleared at drag start unanswered.
        Vector2 lastPos = ConvertionTouchCoordinate(endPos);

        RectTransform[] buttonRectL = new RectTransform[choiceCount];
        RectTransform[] buttonRectR = new RectTransform[choiceCount];
        Vector2[] buttonRectPosL = new Vector2[choiceCount];
        Vector2[] buttonRectPosR = new Vector2[choiceCount];
        int[] lineIndexR = new int[choiceCount];

        for (int i = 0; i < choiceCount; ++i)
        {
            buttonRectL[i] = ChoiceBtn[i].ButtonCollisionL.GetComponent<RectTransform>();
            buttonRectR[i] = ChoiceBtn[i].ButtonCollisionR.GetComponent<RectTransform>();
            buttonRectPosL[i] = ConvertionWorldPosCoordinate(buttonRectL[i].position);
            buttonRectPosR[i] = ConvertionWorldPosCoordinate(buttonRectR[i].position);

            // lineIndexR[j] is the left row currently linked to right row j, used to take that
            // link over.
            lineIndexR[i] = GetDecideLineIndexR(i);
        }

        //左側
        // ドラッグを始めた場所が右側で、終着点が左の場合
        if (lastPos.x < buttonRectPosL[0].x + buttonRectL[0].rect.width && bLeftStart == false)
        {
            // Right-start drop on the left: uses the same top, bottom and middle bands as the
            // hover test, but without the bDragLine widening.
            if (lastPos.y > buttonRectPosL[0].y - buttonRectL[0].rect.height / 2)
            {
                if (ChoiceBtn[0].GetLineState() == true)
                {
                    // A left row holds one right row, so the drop overwrites any link row 0 had.
                    playerAns[0] = currentDragIndex;
                }
            }
            else if (lastPos.y < buttonRectPosL[choiceCount - 1].y + buttonRectL[choiceCount - 1].rect.height / 2 )
            {
                if (ChoiceBtn[choiceCount - 1].GetLineState() == true)
                {
                    playerAns[choiceCount - 1] = currentDragIndex;
                }
            }
            else
            {
                int middleIndex = GetMiddleRowIndex(lastPos.y, buttonRectPosL);
                if (ChoiceBtn[middleIndex].GetLineState() == true)
                {
                    playerAns[middleIndex] = currentDragIndex;
                }
            }
            // Set whenever the drop lands in the left column, even if the line-state check left
            // playerAns unchanged.
            bPlaySE = true;
        }
        //右側
        // ドラッグを始めた場所が左側で、終着点が右の場合
        else if (lastPos.x > buttonRectPosR[0].x - buttonRectR[0].rect.width && bLeftStart == true)
        {
            // Left-start drop on the right: a right row can have only one left row, so any
            // previous owner is set to -1 before the new link is stored.
            if (lastPos.y > buttonRectPosR[0].y - buttonRectR[0].rect.height / 2)
            {
                if (lineIndexR[0] != -1)
                {
                    if (ChoiceBtn[lineIndexR[0]].GetLineState() == true)
                    {
                        // 先に回答を入れていた場合は取り消し
                        playerAns[lineIndexR[0]] = -1;
                        // A linked right row whose line state is false keeps its owner, and the
                        // drag is not recorded.
                        playerAns[currentDragIndex] = 0;
                    }
                }
                else
                {
                    playerAns[currentDragIndex] = 0;
                }
            }
            else if (lastPos.y < buttonRectPosR[choiceCount - 1].y + buttonRectR[choiceCount - 1].rect.height / 2)
            {
                if (lineIndexR[choiceCount - 1] != -1)
                {
                    if (ChoiceBtn[lineIndexR[choiceCount - 1]].GetLineState() == true)
                    {
                        // 先に回答を入れていた場合は取り消し
                        playerAns[lineIndexR[choiceCount - 1]] = -1;
                        playerAns[currentDragIndex] = choiceCount - 1;
                    }
                }
                else
                {
                    playerAns[currentDragIndex] = choiceCount - 1;
                }
            }
            else
            {
                // The fallback branch maps everything between the top and bottom rows to the
                // nearest middle right row.
                int middleIndex = GetMiddleRowIndex(lastPos.y, buttonRectPosR);
                if (lineIndexR[middleIndex] != -1)
                {
                    if (ChoiceBtn[lineIndexR[middleIndex]].GetLineState() == true)
                    {
                        playerAns[lineIndexR[middleIndex]] = -1;
                        playerAns[currentDragIndex] = middleIndex;
                    }
                }
                else
                {
                    playerAns[currentDragIndex] = middleIndex;
                }
            }
            // Set whenever the drop lands in the right column.
            bPlaySE = true;
        }
    }

    /// <summary>
    /// playerAnsはボタンが確定した時に値を代入する感じ(これはLだった場合)
    /// </summary>
    /// <param name="buttonIndex"></param>
    /// <returns></returns>
    private int GetAnswerNumber(int buttonIndex)
    {
        // Guards the -1 "no row" value so callers can pass currentDragIndex directly.
        if (buttonIndex != -1)
        {
            return playerAns[buttonIndex];
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// 回答線がRを指しているか
    /// </summary>
    /// <param name="indexR"></param>
    /// <returns></returns>
    private int GetDecideLineIndexR(int indexR)
    {
        // Reverse lookup from right row to the first left row linked to it; -1 when none is.
        for (int i = 0; i < choiceCount; ++i)
        {
            if (GetAnswerNumber(i) == indexR)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 上下以外で最も近い行の番号
    /// </summary>
    private int GetMiddleRowIndex(float y, Vector2[] rowPos)
    {
        // Only rows 1 to choiceCount - 2 are candidates. With three rows the loop never runs and
        // row 1 is returned. With four rows at y 150, 50, -50, -150 and y = 10, row 1 wins (40
        // against 60).
        int index = 1;
        for (int i = 2; i < choiceCount - 1; ++i)
        {
            if (Mathf.Abs(y - rowPos[i].y) < Mathf.Abs(y - rowPos[index].y))
            {
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// 回答済みか
    /// </summary>
    /// <returns></returns>
    private bool IsFinishedAnswer()
    {
        // True only when no row is -1; an empty playerAns would return true.
        for (int i = 0; i < choiceCount; ++i)
        {
            if (playerAns[i] == -1)
            {
                return false;
            }
        }

        return true; 
    }

    /// <summary>
    /// 正解か
    /// </summary>
    /// <returns></returns>
    private bool IsCheckAnswer()
    {
        // Marks every row as right or wrong on screen while computing the result.
        bool bCorrect = true;
        string correctAnsText = string.Empty;
        string strAnsSlice = "##";

        for (int i = 0; i < choiceCount; ++i)
        {
            // 不正解
            int NumCollect = correctButtonIndex[i] - 1;
            // Row i's own line gets the colour; the row holding the correct right bubble is
            // animated through the false argument.
            if (playerAns[i] != NumCollect)
            {
                bCorrect = false;
				// The result text is built only when time has not run out; each entry is left
				// label, "##", right label, with "##" between entries.
				ChoiceBtn[i].SetAnswerLineColor(false);
                ChoiceBtn[i].SetAnimatorWrongAnswer(true);
                ChoiceBtn[NumCollect].SetAnimatorWrongAnswer(false);
            }
            // 正解
            else
            {
                ChoiceBtn[i].SetAnswerLineColor(true);
                ChoiceBtn[i].SetAnimatorCorrectAnswer(true);
                ChoiceBtn[NumCollect].SetAnimatorCorrectAnswer(false);
            }
        }

        // タイムアップ時は非表示
        if (!bIsTimeup)
        {
            // For three rows: "L0##R##L1##R##L2##R", where each R is the right label of the row
            // the player linked.
            if (playerAns[0] != -1)
            {
                for (int i = 0; i < choiceCount; ++i)
                {
                    correctAnsText += ChoiceBtn[i].ButtonLabelL.text + strAnsSlice;
                    correctAnsText += ChoiceBtn[playerAns[i]].ButtonLabelR.text;

                    // 最後だけ区切りを挿入しない
                    if (i != choiceCount - 1)
                    {
						correctAnsText += strAnsSlice;
                    }
                }
            }
            else
            {
                // With row 0 unanswered, row 0's labels are repeated choiceCount times.
                for (int i = 0; i < choiceCount; ++i)
                {
                    correctAnsText += ChoiceBtn[0].ButtonLabelL.text + strAnsSlice;
                    correctAnsText += ChoiceBtn[0].ButtonLabelR.text;

                    // 最後だけ区切りを挿入しない
                    if (i != choiceCount - 1)
                    {
                        correctAnsText += strAnsSlice;
                    }
                }
            }
            //回答文字列
            SetChoiceString(correctAnsText);
        }

        return bCorrect;
    }

    /// <summary>
    /// 回答状況を確認
    /// </summary>
    private void CheckedAnswerState()
    {
        // 回答済みか
        if (IsFinishedAnswer())
        {
			// Shows the magic circle at the button canvas and jumps to DECIDE; Update completes
			// the move to judging on a later frame.
			PlayMagicCircle(SenmusubiButtonCanvas.transform.position, false);
            step = STEP.DECIDE;
            SoundPlayer.PlaySe("SD_YES1");
            bDecide = true;
        }
        else
        {
            bDecide = false;
        }
    }

    /// <summary>
    /// タッチして座標を変える
    /// </summary>
    /// <param name="touchPosition"></param>
    /// <returns></returns>
    private Vector2 ConvertionTouchCoordinate(Vector2 touchPosition)
    {
        Vector2 uisize;

        Camera uiCamera = UICamera.GetComponent<Camera>();
        // Screen to world to viewport, then the 0-1 viewport value is scaled by the canvas size
        // and shifted so the canvas centre is the origin. On a 1280x720 canvas, viewport (0.75,
        // 0.5) becomes (320, 0).
        Vector3 worldPosition = uiCamera.ScreenToWorldPoint(touchPosition);
        Vector3 touchViewpointPosition = uiCamera.WorldToViewportPoint(worldPosition);

        RectTransform parent = SenmusubiUICanvus.GetComponent<RectTransform>();

        // UICameraのビューポート座標にキャンバスサイズをかけることでキャンバス上の相対位置を算出
        uisize.x = touchViewpointPosition.x * parent.sizeDelta.x - parent.sizeDelta.x * 0.5f;
        uisize.y = touchViewpointPosition.y * parent.sizeDelta.y - parent.sizeDelta.y * 0.5f;

        return uisize;
    }

    /// <summary>
    /// 座標を再計算して求める
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    private Vector2 ConvertionWorldPosCoordinate(Vector2 worldPosition)
    {
        Vector2 uisize;

        Camera uiCamera = UICamera.GetComponent<Camera>();
        // World positions passed as Vector3 lose z through the Vector2 parameter; the viewport
        // result is mapped like the touch conversion, so both sets of points compare in one space.
        Vector3 worldViewportPosition = uiCamera.WorldToViewportPoint(worldPosition);
        RectTransform parent = SenmusubiUICanvus.GetComponent<RectTransform>();

        // UICameraのビューポート座標にキャンバスサイズをかけることでキャンバス上の相対位置を算出
        uisize.x = worldViewportPosition.x * parent.sizeDelta.x - parent.sizeDelta.x * 0.5f;
        uisize.y = worldViewportPosition.y * parent.sizeDelta.y - parent.sizeDelta.y * 0.5f;

        return uisize;
    }

    /// <summary>
    /// 開始位置と終了位置を考慮して、angleを求める
    /// </summary>
    private float SetCurrentPositionToAngle(Vector2 startPos, Vector2 endPos)
    {
        // 二つの位置から角度算出
        float atan = Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x);

        // ラジアン 度数法へ直す
        float ans = atan * 180 / Mathf.PI;

        // Degrees counterclockwise from +x; (0,0) to (100,100) gives 45 and (0,0) to (-100,0)
        // gives 180.
        return ans;
    }

    /// <summary>
    /// ドラッグラインをアクティブ状態を変更
    /// </summary>
    /// <param name="bActive"></param>
    private void SetDragLineActive(bool bActive)
    {
        // Only toggles the Update input gate; the line objects are switched by SetLineActive.
        bLineActive = bActive;
    }

    // Lineをアクティブ状態に変更
    private void SetLineActive(bool bActive)
    {
        // Forwards the flag to every row's line.
        for (int i = 0; i < choiceCount; ++i)
        {
            ChoiceBtn[i].SetActiveLine(bActive);
        }
    }

    // A.Line確定状態に
    private void PushAbsoluteAnswer()
    {
        // Fills every row with its correct right row and redraws; the redraw's completion check
        // then moves step to DECIDE.
        for (int i = 0; i < choiceCount; ++i)
        {
            ChoiceBtn[i].ResetLine();
            playerAns[i] = correctButtonIndex[i] - 1;
            ChoiceBtn[i].SetActiveLine(false);
            ChoiceBtn[i].SetAnswerLineColor(true);
            ChoiceBtn[i].SetAnimatorCorrectAnswer(true);
            ChoiceBtn[i].SetAnimatorCorrectAnswer(false);
        }

        // Needed to turn the new playerAns values into visible lines.
        DrawAnswerLine();
    }

    // 1.決まった答えを1つ以外すべてリセット
    private void PushSubAnswer()
    {
        // 未回答に初期化
        for (int i = 0; i < choiceCount; ++i)
        {
            // Clears every answer, then fills one random row with its correct link.
            ChoiceBtn[i].ResetLine();
            playerAns[i] = -1;
        }

        // ランダムな値を決め、正解のところだけ色をつける
        randomIndex = UnityEngine.Random.Range(0, choiceCount);
        // Random.Range with ints excludes the maximum, so the row is 0 to choiceCount - 1.
        playerAns[randomIndex] = correctButtonIndex[randomIndex] - 1;
        ChoiceBtn[ randomIndex ].SetActiveLine(false);
        ChoiceBtn[ randomIndex ].SetAnswerLineColor(true);
        DragLine.SetActive(false);
        ChoiceBtn[ randomIndex ].SetAnimatorCorrectAnswer(true);
        ChoiceBtn[ playerAns[ randomIndex ] ].SetAnimatorCorrectAnswer(false);

        // Redraws so only the hint line shows; with more than one row the completion check leaves
        // bDecide false.
        DrawAnswerLine();
    }

    /// <summary>
    /// "confirm" is triggered when a drag snaps onto a target and "edit" while the line follows the
    /// pointer.
    /// </summary>
    public void SetChoiceStateDragLineColor(bool bChoice)
    {
        if (bChoice == true)
        {
            DragLine.GetComponent<Animator>().SetTrigger("confirm");
        }
        else
        {
            DragLine.GetComponent<Animator>().SetTrigger("edit");
        }
    }
}
