/*
 * Runs a shared quiz where all members pick from one grid of 8 pages holding 8 or 12 choices each.
 * Local clicks are judged in PushAction and broadcast through QmaWsQuiz. Remote and bot picks
 * arrive on Callback, are queued under a lock and applied each frame by CheckChoiceStatus, which
 * counts the first correct pick on a choice for the member who made it. Update drives the steps:
 * sync, countdown, choosing, then a wait, a second sync and a queue drain before judging. Success
 * means the summed correct count of all members reached the norma.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class QuizChoutatou2 : QuizBase
{
    // 定数

    [Header("Quiz Choutatou")]
    public float fPercentageCorrect = 0.5f;	// 正解選択肢	(単位:%)
    /// <summary>
    /// Penalty for the first wrong pick. Each later wrong pick adds fPenaltyTimeAdd, capped at
    /// fPenaltyAddMax, so the defaults give 1, 2, 3, 4, 5, 5 and so on.
    /// </summary>
    public float fPenaltyTimeStart = 1f;
    public float fPenaltyTimeAdd = 1f;
    private float fPenaltyAddMax = 5f;
    /// <summary>
    /// Read from the quiz's opt node as an integer: 0 gives 8 per page and 1 gives 12. Other values
    /// fall back to 8 per page in SetChoicesBtn but are still treated as not CHOICES_8 by the timer
    /// and the norma.
    /// </summary>
    public enum QUIZ_OPTIONS : int
    {
        CHOICES_8,
        CHOICES_12,
    };

    private static int iMaxPagesNum = 8;
    private static int iMaxChoicesNumInPage8 = 8;
    private static int iMaxChoicesNumInPage12 = 12;

    private QmaWsGameControl m_WsGameCtrl;
    private QmaWsQuiz m_WsQuiz;
    private System.Random m_Random;
    /// <summary>
    /// Filled by Callback and drained by CheckChoiceStatus during Update; both lock on the queue
    /// itself.
    /// </summary>
    private Queue<ReceiveData> m_RecvData;
    private STEP step;
    private int iStartPageIdx;
    private int iMaxChoicesNum;
    private int iMaxChoicesNumInPage;
    private QUIZ_OPTIONS qoQuizOption;
    /// <summary>
    /// Number of correct slots in the grid. After SetChoicesBtn it is the answer count actually
    /// used, and correctNormaCount is derived from it.
    /// </summary>
    private int iCorrectNum;
    private int iWrongNum;
    private int iCorrectCntDisp;
    /// <summary>
    /// Correct counts per member by view index. iCorrectCntPrev holds the value last shown as a
    /// speech bubble.
    /// </summary>
    private int[] iCorrectCnt;
    private int[] iCorrectCntPrev;
    private bool bIsPenalty;
    private float fPenaltyAddCur;
    private enum CHOICE_STATUS : int
    {
        NOT_INPUT,
        CORRECT_INIT,
        CORRECT,
        WRONG_INIT,
        WRONG,
    }
    /// <summary>
    /// The INIT states last one frame: PushAction or the first pass of CheckChoiceStatus sets them,
    /// and its second pass plays the visuals and moves them to CORRECT or WRONG. A slot leaves
    /// NOT_INPUT only once, so only the first pick on a slot counts.
    /// </summary>
    private CHOICE_STATUS[] ChoiceStatus;
    private int iMatchingNum;
    private int iIdxMyself;
    /// <summary>
    /// Per choice, the view index of the member whose pick was recorded; read while the slot is in
    /// CORRECT_INIT to choose the name and effect.
    /// </summary>
    private int[] iNetWorkIdx;
    /// <summary>
    /// Sub-steps of JUDGE_TIME, taken in order after choosing ends.
    /// </summary>
    private enum JudgeSubStep
    {
        WaitTime,
        WaitSync,
        WaitQueue,
        End
    }

    public struct ReceiveData
    {
        public int idxMember { get; set; }
        public int idxSelect { get; set; }
        public uint time { get; set; }
    };

    [SerializeField] private QuizChoutatou2UI m_choutatouUI;
    private JudgeSubStep judgeSubStep = JudgeSubStep.WaitTime;

    /// <summary>
    /// Only the member, choice index and time are stored. The index is parsed here, so a payload
    /// without "index" throws before anything is queued.
    /// </summary>
    private void Callback( int idxMember, uint time, Dictionary<string,object> data ) {
        ReceiveData receiveData = new ReceiveData();
        receiveData.idxMember = idxMember;
        receiveData.idxSelect = int.Parse( data[ "index" ].ToString() );
        receiveData.time = time;
        lock( m_RecvData ) {
            m_RecvData.Enqueue( receiveData );
        }
    }

    /// <summary>
    /// 正解数をプレイヤーごとに分けて取得する
    /// 正解数が多い = 獲得報酬が多い と想定されます
    /// </summary>
    /// はじめの[0]がP1プレイヤー
    /// <returns></returns>
    public int[] GetCorrectCount() {
        return iCorrectCnt;
    }

    private void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        // The queue must exist before QmaWsQuiz is built, since Callback locks it.
        m_RecvData = new Queue<ReceiveData>();
        m_WsGameCtrl = FindObjectOfType<QmaWsGameControl>();
        m_WsQuiz = new QmaWsQuiz( m_WsGameCtrl, Callback );
        iMatchingNum = m_WsQuiz.GetNumMember();
        iCorrectCnt = new int[ iMatchingNum ];
        iCorrectCntPrev = new int[ iMatchingNum ];
        iIdxMyself = m_WsQuiz.GetMyMemberIndex();
        // Seeded from the game seed before SetChoicesBtn shuffles with it, so the grid layout
        // follows the shared seed.
        m_Random = new System.Random( m_WsQuiz.GetGameSeed() );

        // クイズ情報取得
        QuizSearch search = QuizSearch.Instance;
        nodeQuiz = search.GetQuizData();
        // Fallback when no quiz was prepared: one is loaded with a frame-count random, which is
        // local to this client.
        if (nodeQuiz == null)
        {
            search.InitializeChoutatou(0);
            TextAsset textAssetQuiz = search.Search();
            nodeQuiz = search.Load(textAssetQuiz, new System.Random(Time.frameCount));
        }
        SetGenre(search.GetGenre());
        SetQuizID(search.GetQuizID());
        SetQuizType(search.quizType);

        // クイズテキスト
        LoadQuizText();

        // ボタン2択
        QuizChoutatou2UI.ButtonInfo[] buttonInfos;
        // Must run before the timer and the norma are read, since it sets qoQuizOption and
        // iCorrectNum.
        SetChoicesBtn( nodeQuiz, out buttonInfos );

        // ページ
        iIdxMyself = m_WsQuiz.GetMyMemberIndex();
        // Spreads members over the pages by integer division. With 4 members each gets 2 pages,
        // starting at 0, 2, 4 and 6; with 3 members the step is also 2, giving 0, 2 and 4.
        iStartPageIdx = iIdxMyself * ( iMaxPagesNum / iMatchingNum );

        // タイマー
        float tTimeCount = DefaultMaxTime;
        // Both branches overwrite DefaultMaxTime, so the time comes from the difficulty settings.
        // Any option other than CHOICES_8 uses the 96 value.
        if( QUIZ_OPTIONS.CHOICES_8 == qoQuizOption ) {
            tTimeCount = unisonQuizDifficulty.add_time_chotato64;
        }
        else {
            tTimeCount = unisonQuizDifficulty.add_time_chotato96;
        }
        SetQuizTimerMaxCount(tTimeCount);

        // 選択肢UI設定
        m_choutatouUI.OnSceneInitialize(correctNormaCount, iMaxPagesNum, iStartPageIdx, buttonInfos, qoQuizOption);
		fPenaltyAddCur = fPenaltyTimeStart;

        // クイズフィールド読み上げ
        OpenQuizText();
    }
	private void Update()
	{
		// ステータス検査
		if ( ( int )step >= ( int )STEP.CHOOSING ) {
			CheckChoiceStatus();
			UpdateFukidashi();
			UpdateBot();
		}

		switch( step )
		{
		case STEP.SYNC_INIT:
			bIsStopQuizText = false;
			m_WsQuiz.GameSyncStart();
			step = STEP.SYNC;
			break;
		case STEP.SYNC:
			if( m_WsQuiz.IsGameSyncEnd() == true ) {

                // カウントダウン後クイズ開始
                m_choutatouUI.OnBeginCount(() =>
                {
                    m_choutatouUI.OnBeginQuiz(iStartPageIdx);
                    SoundPlayer.PlaySe("SD_START");
                    PlayTimer();
                    step = STEP.CHOOSING;
                });

                // Set before the countdown finishes so this branch does not start the countdown
                // again next frame. The countdown's callback later moves the step to CHOOSING.
                step = STEP.IDLE;
            }
            break;

        case STEP.IDLE: // カウントダウン中
            break;

        case STEP.CHOOSING:

            if (GetTimeCount() <= 6.0f)
            {
                m_choutatouUI.CountDown.PlayCountLast();
            }

            // タイムアップ割合:クイズ開始から指定時間が立ったかどうかを確かめる
            // このクイズは時間で固定します
            bool bIsTimeUpNow = IsTimeUp();

            // タイムアップ割合:指定された正解枚数と、全プレイヤー以上の数があるかどうか
            bool bIsTimeUpNum = ( TotalCorrectCnt() >= correctNormaCount );

			// Either condition ends choosing. The countdown is stopped only when the norma was
			// reached.
			if( bIsTimeUpNow || bIsTimeUpNum )
			{
                // 全プレイヤーの正解数の合計が、ノルマに達した時、クイズ終了
                if (bIsTimeUpNum)
                {
                    // カウントダウン停止
                    m_choutatouUI.CountDown.StopCountDown();
                }

                // UIを終了用の状態へ
                m_choutatouUI.OnEndQuiz(TotalCorrectCnt());

                // Reset so every end of choosing starts judging from its first sub-step.
                judgeSubStep = JudgeSubStep.WaitTime;
				step = STEP.JUDGE_TIME;
			}
			break;

		case STEP.DECIDE:
			break;
		
		case STEP.JUDGE_TIME:
			switch( judgeSubStep )
			{
			// Waits waitTime, syncs all clients, then waits for an empty queue. The queue drains
			// through CheckChoiceStatus at the top of Update, so picks queued before the sync are
			// counted before judging.
			case JudgeSubStep.WaitTime:
				judgeTime += Time.deltaTime;
				if( judgeTime >= waitTime )
				{
					m_WsQuiz.GameSyncStart();
					judgeSubStep = JudgeSubStep.WaitSync;
				}
				break;
			case JudgeSubStep.WaitSync:
				if( m_WsQuiz.IsGameSyncEnd() == true )
				{
					judgeSubStep = JudgeSubStep.WaitQueue;
				}
				break;
			case JudgeSubStep.WaitQueue:
				lock( m_RecvData )
				{
					//【NOTE】来なかったラグのデータを待たない
					//通信速度と PC の性能で間に合わなかったとしても正解判定に含めない
					if( m_RecvData.Count == 0 )
					{
						judgeSubStep = JudgeSubStep.End;
						step = STEP.JUDGE;
					}
				}
				break;
			}
			break;
			
		case STEP.JUDGE:
			bIsDecide = true;
			// The norma is checked first, so reaching it wins even if time also ran out. TIME_UP
			// needs bIsTimeup; anything else is WRONG.
			if( TotalCorrectCnt() >= correctNormaCount )
			{
				jJudge = JUDGE.CORRECT;
				PlayJudge( JUDGE.CORRECT );
			}
			else if( bIsTimeup )
			{
				jJudge = JUDGE.TIME_UP;
				PlayJudge( JUDGE.TIME_UP );
			}
			else
			{
				jJudge = JUDGE.WRONG;
				PlayJudge( JUDGE.WRONG );
			}

			step = STEP.JUDGE_ANIM;
			break;

		case STEP.JUDGE_ANIM:

            if ( IsJudgePlaying() )
			{
				step = STEP.OUT_ANIM;
			}
            break;
			
		case STEP.OUT_ANIM:
			genericTimer += Time.deltaTime;
			if( genericTimer >= 0  ) {//演出はとりあえず無しで進む
				SetResult();
				step = STEP.END;
			}
			break;
		case STEP.END:
			bIsQuizEnd = true;
            break;
         }
    }

    /// <summary>
    /// Builds the grid. It sizes the per-choice arrays from the option and decides how many correct
    /// and wrong entries to use. It returns button data where slots below iCorrectNum get answer
    /// text and the rest get distractor text. With no quiz node it returns false and null
    /// buttonInfos.
    /// </summary>
    private bool SetChoicesBtn( XmlNode nodeQuiz, out QuizChoutatou2UI.ButtonInfo[] buttonInfos )
    {
        buttonInfos = null;

        if (nodeQuiz == null)
        {
            return false;
        }

        // クイズのオプション情報を取得
        XmlNode nodeOption = nodeQuiz.SelectSingleNode("opt");
        qoQuizOption = ( QUIZ_OPTIONS )Int32.Parse( nodeOption.InnerText );
        switch( qoQuizOption )
        {
        case QUIZ_OPTIONS.CHOICES_8:
        default:
            iMaxChoicesNumInPage = iMaxChoicesNumInPage8;
            break;
        case QUIZ_OPTIONS.CHOICES_12:
            iMaxChoicesNumInPage = iMaxChoicesNumInPage12;
            break;
        }
        // 8 pages times 8 or 12 gives 64 or 96 slots.
        iMaxChoicesNum = iMaxChoicesNumInPage * iMaxPagesNum;
        ChoiceStatus = new CHOICE_STATUS[ iMaxChoicesNum ];
        iNetWorkIdx = new int[ iMaxChoicesNum ];

        // クイズのノードを数える
        XmlNodeList answer = nodeQuiz.SelectNodes( "answer" );
        XmlNodeList distText = nodeQuiz.SelectNodes( "disttext" );
        iCorrectNum = answer.Count;
        iWrongNum = distText.Count;

        // ランダムでクイズを選ぶためのリングを作る
        int iRndCntAns = answer.Count;
        int[] cRndAns = new int[ iRndCntAns ];
        for( int i = 0 ; i < iRndCntAns ; i++ ) {
            cRndAns[ i ] = i;
        }
        int iRndCntDis = distText.Count;
        int[] cRndDis = new int[ iRndCntDis ];
        for( int i = 0 ; i < iRndCntDis ; i++ ) {
            cRndDis[ i ] = i;
        }

        // クイズのオプションから、表示する選択肢の数を設定
        if( iCorrectNum + iWrongNum == iMaxChoicesNum ) {

        } else if( iCorrectNum + iWrongNum > iMaxChoicesNum ) {

            // 指定の割合で正解選択肢を持ってくる
            int iUseCorrectChoicesNum = ( int )( iMaxChoicesNum * fPercentageCorrect );
            int iUseWrongChoicesNum = iMaxChoicesNum - iUseCorrectChoicesNum;

            // 正解の数と不正解の数が余裕あるかどうか確かめる
            if( iCorrectNum >= iUseCorrectChoicesNum && iWrongNum >= iUseWrongChoicesNum ) {
                // 指定どおりで行こう
                iCorrectNum = iUseCorrectChoicesNum;
                iWrongNum = iUseWrongChoicesNum;

            } else if( iCorrectNum < iUseCorrectChoicesNum ) {
                // 正解数からきめる
                iUseCorrectChoicesNum = iCorrectNum;
                iUseWrongChoicesNum = iMaxChoicesNum - iUseCorrectChoicesNum;
                iWrongNum = iUseWrongChoicesNum;// choices は answer 数になるので入れ直す

            } else if( iWrongNum < iUseWrongChoicesNum ) {
                // 不正解数からきめる
                iUseWrongChoicesNum = iWrongNum;
                iUseCorrectChoicesNum = iMaxChoicesNum - iUseWrongChoicesNum;
                iCorrectNum = iUseCorrectChoicesNum;
            }

            // ランダムにクイズを選びなおす　シャッフル
            for( int i = 0 ; i < iRndCntAns * 2 ; i++ ) {
                int iLeft = m_Random.Next( 0, iRndCntAns );
                int iRight = m_Random.Next( 0, iRndCntAns );
                var tmp = cRndAns[ iLeft ];
                cRndAns[ iLeft ] = cRndAns[ iRight ];
                cRndAns[ iRight ] = tmp;
            }
            for( int i = 0 ; i < iRndCntDis * 2 ; i++ ) {
                int iLeft = m_Random.Next( 0, iRndCntDis );
                int iRight = m_Random.Next( 0, iRndCntDis );
                var tmp = cRndDis[ iLeft ];
                cRndDis[ iLeft ] = cRndDis[ iRight ];
                cRndDis[ iRight ] = tmp;
            }

        }


        // バトンタッチして、UIを作る前の状態の情報を作る
        buttonInfos = new QuizChoutatou2UI.ButtonInfo[iMaxChoicesNum];
        for (int i = 0; i < iMaxChoicesNum; i++)
        {
            bool isCorrect = false;
            string answerText = string.Empty;
            if (i < iCorrectNum)
            {
                answerText = answer[cRndAns[i]].InnerText;
                isCorrect = true;
            }
            else
            {
                answerText = distText[cRndDis[i - iCorrectNum]].InnerText;
                isCorrect = false;
            }

            buttonInfos[i] = new QuizChoutatou2UI.ButtonInfo();
            buttonInfos[i].answer = answerText;
            buttonInfos[i].isCorrect = isCorrect;
            // Every button reports local clicks to PushAction.
            buttonInfos[i].onPushAction = PushAction;
        }

        return true;
    }

    /// <summary>
    /// Applies picks in two passes. The first, under the lock, checks indexes, records the picker
    /// and moves untaken slots to an INIT state, counting correct ones for the picker. The second
    /// plays the one-frame visuals for INIT slots, whichever side set them.
    /// </summary>
    private void CheckChoiceStatus()
    {
        // 送られてきた情報を、選択肢のマスに反映させる

        // だすー送れてきた分を消化して、どのプレイヤーからの通信かで色をぬりぬり
        // 配列に入った時点で色がないものは、色をつける
        lock( m_RecvData ) {
            if( m_RecvData.Count > 0 ) {
                for( int i = 0 ; i < m_RecvData.Count ; i++ ) {
                    ReceiveData recvData = m_RecvData.Dequeue();
                    int idxMember = recvData.idxMember;
                    int idxSelect = recvData.idxSelect;
                    // Out of range choice or member indexes from the network are dropped.
                    if( idxSelect < 0 || idxSelect >= ChoiceStatus.Length || idxSelect >= iNetWorkIdx.Length ) {
                        continue;
                    }
                    if( idxMember < 0 || idxMember >= iCorrectCnt.Length || idxMember >= iCorrectCntPrev.Length ) {
                        continue;
                    }
                    // Overwritten on every pick, but only read while the slot is in CORRECT_INIT,
                    // which only a first pick causes.
                    iNetWorkIdx[ idxSelect ] = idxMember;
                    QuizChoutatou2Button button = m_choutatouUI.Scroll.GetButtonFromID( idxSelect );

                    // マスの正解不正解を見る
                    if( button.GetIsCorrect() ) {
                        // 正解だった
                        if( ChoiceStatus[ idxSelect ] == CHOICE_STATUS.NOT_INPUT ) {
                            // この入力は、初めての入力だった　エフェクト付きで色をかえさせる
                            ChoiceStatus[ idxSelect ] = CHOICE_STATUS.CORRECT_INIT;

                            // 数をかぞえる
                            iCorrectCntPrev[ idxMember ] = iCorrectCnt[ idxMember ];
                            iCorrectCnt[ idxMember ]++;
                        }
                    } else {
                        // 不正解だった
                        if( ChoiceStatus[ idxSelect ] == CHOICE_STATUS.NOT_INPUT ) {
                            // この入力は、初めての入力だった　エフェクト付きで色をかえさせる
                            ChoiceStatus[ idxSelect ] = CHOICE_STATUS.WRONG_INIT;
                        }
                    }
                }
            }
        }

        // 選択状態(between QUEUE operation)
        for( int i = 0 ; i < ChoiceStatus.Length ; i++ ){
            switch( ChoiceStatus[ i ] ) {
                case CHOICE_STATUS.NOT_INPUT:
                    break;

                case CHOICE_STATUS.CORRECT_INIT:
                    QuizChoutatou2Button buttonInit = m_choutatouUI.Scroll.GetButtonFromID( i );
                    // Remote picks are pressed without firing PushAction, so they are not
                    // broadcast again. Own picks skip the press and only get the effect with an
                    // empty name.
                    if( iNetWorkIdx[ i ] != iIdxMyself ) {
                        if( buttonInit != null ) {
                            buttonInit.PushWithoutButtonEvent();
                            buttonInit.SetAnswerPlayerName( m_WsQuiz.GetMember( iNetWorkIdx[ i ] ).battleStatus.name );
                            m_choutatouUI.PlayAnswerEffect( iNetWorkIdx[ i ], buttonInit.transform );
                        }
					}
					else {
						buttonInit.SetAnswerPlayerName( string.Empty );
						m_choutatouUI.PlayAnswerEffect( iIdxMyself, buttonInit.transform );
					}

                    ChoiceStatus[ i ] = CHOICE_STATUS.CORRECT;
                    break;

                case CHOICE_STATUS.CORRECT:
                    break;

                case CHOICE_STATUS.WRONG_INIT:
                    // ボタンを押下状態にする
                    QuizChoutatou2Button button = m_choutatouUI.Scroll.GetButtonFromID( i );
                    button.PushWithoutButtonEvent();

                    ChoiceStatus[ i ] = CHOICE_STATUS.WRONG;
                    break;

                case CHOICE_STATUS.WRONG:
                    break;
            }
        }
    }

    /// <summary>
    /// Shows at most one bubble per member per frame when the count rose since the last one shown.
    /// Two increments in one frame give a single bubble with the new total. PushAction never
    /// updates Prev, so local picks are shown here too.
    /// </summary>
    private void UpdateFukidashi() {
        for( int i = 0 ; i < iMatchingNum ; i++ ) {
            if( iCorrectCntPrev[ i ] < iCorrectCnt[ i ] ) {
                m_choutatouUI.PlayAnswerFukidashi( i, iCorrectCnt[ i ] );
                iCorrectCntPrev[ i ] = iCorrectCnt[ i ];
            }
        }
    }

    /// <summary>
    /// Handles local clicks and ignores any slot already taken. The count is raised here directly
    /// because QmaWsQuiz drops this client's own echo. Wrong picks are broadcast too, so other
    /// clients mark the slot.
    /// </summary>
    private void PushAction( QuizChoutatou2Button button )
    {
        int idxButton = button.GetButtonID();
        // 色はもうかわらないので、状態が遷移しても、わすれられ、状態をこわされない
        if( ChoiceStatus[ idxButton ] != CHOICE_STATUS.NOT_INPUT ) {
            return;
        }

        // ボタンの入力 入力の判定を先にしておいて投げる

        button.SetButtonEnable( false );

        // マスの正解不正解を見る
        if( button.GetIsCorrect() ) {
            // 正解だった
            ChoiceStatus[ idxButton ] = CHOICE_STATUS.CORRECT_INIT;
            iCorrectCnt[ iIdxMyself ]++;
            iNetWorkIdx[ idxButton ] = iIdxMyself;

            m_WsQuiz.GameSelect( idxButton, ( uint )GetUseTime() );

        } else {
            // 不正解だった
            ChoiceStatus[ idxButton ] = CHOICE_STATUS.WRONG_INIT;
            m_WsQuiz.GameSelect( idxButton, ( uint )GetUseTime() );

			// The penalty passed now is the current value; the increase applies from the next
			// wrong pick.
			bIsPenalty = true;
			m_choutatouUI.OnWrong( button, fPenaltyAddCur, OnPenaltyEnd );
			fPenaltyAddCur += fPenaltyTimeAdd;
			if( fPenaltyAddCur > fPenaltyAddMax )
			{
				fPenaltyAddCur = fPenaltyAddMax;
			}
        }
    }

    /// <summary>
    /// bIsPenalty is cleared only while still choosing.
    /// </summary>
    private void OnPenaltyEnd() {
        if( step == STEP.CHOOSING ) {
            bIsPenalty = false;
        }
    }

	private int TotalCorrectCnt() {
        int iTotalCorrectCnt = 0;
        for( int i = 0 ; i < iCorrectCnt.Length ; i++ ) {
            iTotalCorrectCnt += iCorrectCnt[ i ];
        }
        return iTotalCorrectCnt;
    }

    /// <summary>
    /// Correct slots minus the difficulty reduction, floored at 0: 32 correct slots with a
    /// reduction of 4 gives 28. Depends on SetChoicesBtn having run.
    /// </summary>
    private int correctNormaCount // 正解ノルマ数
    {
        get
        {
            int value;
            if( QUIZ_OPTIONS.CHOICES_8 == qoQuizOption )
            {
                value = iCorrectNum - ( int )unisonQuizDifficulty.dec_norma_chotato64;
            }
            else
            {
                value = iCorrectNum - ( int )unisonQuizDifficulty.dec_norma_chotato96;
            }

            if( value < 0 ) {
                value = 0;
            }

            return value;
        }
    }

    /// <summary>
    /// countCorrect always has 4 entries; entries beyond the member count stay 0.
    /// </summary>
    private void SetResult() {
        // 挑んだクイズに於ける正解数等を記録する
        unisonResult = new UnisonQuizResult();
        unisonResult.quizType = QmaEnums.QuizType.Choutatou;
        unisonResult.countCorrect = new uint[ 4 ];
        for( int i = 0 ; i < iCorrectCnt.Length ; i++ ) {
            unisonResult.countCorrect[ i ] = ( uint )iCorrectCnt[ i ];
        }
    }

    /// <summary>
    /// Per view slot 0 to 3: false means the next frame starts a bot answer, true means it waits
    /// for that answer to finish.
    /// </summary>
    private bool[] botThink = new bool[ 4 ];
    /// <summary>
    /// Bots act in two phases. First the unit's answer motion is started; when it finishes, an
    /// untaken button whose correctness matches com.quizJudge is picked and sent as that bot. No
    /// local state changes here, so the pick takes effect only when it arrives through Callback.
    /// The early return matters because Update calls this in every step from CHOOSING on.
    /// </summary>
    private void UpdateBot() {
        if( step != STEP.CHOOSING ) {
            return;
        }

        for( int i = 0 ; i < 4 ; i++ ) {
            BattleUnitCom com = m_WsQuiz.GetCom( i );
            if( com == null ) {
                // 人がいないので無し
                continue;
            }

            if( botThink[ i ] ) {
                //二回目
                if( com.isAnswerFinish ) {
                    //指の判定と状態が終わったタイミングになっている
                    QuizChoutatou2Button button = null;
                    bool isCorrect = true;
                    if( com.quizJudge == JUDGE.CORRECT ) {
                        isCorrect = true;
                    } else {
                        isCorrect = false;
                    }

                    //number を生成
                    int iRandom = m_Random.Next( 0, 100 );

                    int iPageCur = m_choutatouUI.Scroll.GetCurrentPageIdx();

                    // Draws 0 to 99, so 0 to 60 (61 of 100) search the current page first and fall
                    // back to the other pages.
                    if( iRandom <= 60 ) {
                        //カレントページランダムから検索
                        GetButtonRandomInPage( ref button, iPageCur, isCorrect );
                        if( button == null ) {
                            //元カレントページランダムがなければ、他のページを一度検索
                            GetButtonRandomNotCurrentPage( ref button, isCorrect );
                        }
                    } else {
                        //元カレントページランダムからではなくて、他から検索
                        GetButtonRandomNotCurrentPage( ref button, isCorrect );
                    }

                    // If no free matching button was found the bot sends nothing, but it still
                    // resets and starts a new answer.
                    if( button != null ) {
                        m_WsQuiz.GameSelectBot( i, button.GetButtonID(), ( uint )GetUseTime() );
                    }

                    botThink[ i ] = false;
                }
            } else {
                //一回目
                // bot には体の動作を入れさせる
                com.ExecUnisonQuizAnswer();
                botThink[ i ] = true;
            }
         }
    }

    /// <summary>
    /// Ids on page p run from p * perPage to p * perPage + perPage - 1, e.g. page 2 with 12 per
    /// page is 24 to 35. It makes up to iMaxChoicesNum random draws with repeats, so it can leave
    /// button null even when a match exists.
    /// </summary>
    private void GetButtonRandomInPage( ref QuizChoutatou2Button button, int page, bool isCorrect ) {
        int iButtonMin = page * iMaxChoicesNumInPage + 0;
        int iButtonMax = iButtonMin + iMaxChoicesNumInPage - 1;
        for( int j = 0 ; j < iMaxChoicesNum ; j++ ) {
            int idxRandom = m_Random.Next( iButtonMin, iButtonMax + 1 );
            QuizChoutatou2Button button_ = m_choutatouUI.Scroll.GetButtonFromID( idxRandom );
            bool breakOK = isCorrect ? button_.GetIsCorrect() : !button_.GetIsCorrect();
            if( breakOK && ChoiceStatus[ idxRandom ] == CHOICE_STATUS.NOT_INPUT ) {
                button = button_;
                break;
            }
        }
    }

    /// <summary>
    /// Makes 8 random page draws and skips the current page. Pages can repeat, so not every page is
    /// sure to be tried.
    /// </summary>
    private void GetButtonRandomNotCurrentPage( ref QuizChoutatou2Button button, bool isCorrect ) {
        int iPageCur = m_choutatouUI.Scroll.GetCurrentPageIdx();

        for( int j = 0 ; j < iMaxPagesNum ; j++ ) {
            int idxRandomPage = m_Random.Next( 0, iMaxPagesNum );
            if( idxRandomPage == iPageCur ) {
                // 元カレントページはスキップ
                continue;
            }
            GetButtonRandomInPage( ref button, idxRandomPage, isCorrect );
            if( button != null ) {
                break;
            }
        }
    }
}
