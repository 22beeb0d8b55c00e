/*
 * Runs one quiz question screen in Unity. It reads question lines text1–text8 from an XML node
 * onto a four-row board (kokuban), shows them over time, and connects the board's countdown timer
 * and the item panel's buttons. Awake resets per-question state, finds the board, sets its timer
 * and hooks the buttons. nodeQuiz is set to null in Awake and must be assigned before any load or
 * update method runs, since they all dereference it. A load method fills iLineCntZenhan and
 * iLineCntKouhan, then UpdateQuizText (character by character) or UpdateQuizTextRensou (whole
 * lines) is called each frame until it returns true. Judgement and quiz-end flags are static, so
 * every instance shares them.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class QuizBase2 : MonoBehaviour {
    public enum JUDGE {
        NOT_INPUT, // NOT_INPUT( 未判定 ) の状態で始めること！　0で初期化されるから！
        CORRECT, // 正解
        WRONG, // 間違え
        TIME_UP // 時間切れ
    }
    /// <summary>
    /// Static, so one judgement is shared by every quiz instance; both Initialize and Awake put it
    /// back to NOT_INPUT.
    /// </summary>
    public static JUDGE jJudge = JUDGE.NOT_INPUT;

    /// <summary>
    /// States of the per-line reveal in UpdateQuizText: IDLE, COUNT and PUTS repeat once per batch
    /// of characters, ASTER_WAIT and ZENHAN_WAIT are timed pauses, and NEXTLINE moves iCurLine on.
    /// </summary>
    public enum TEXTSTEP {
        IDLE,           // 待機
        COUNT,          // カウント
        PUTS,           // 出力
        WAIT,           // 待ち
        ZENHAN_WAIT,    // 前半の文字が出力された後の待ち時間
        ASTER_WAIT,     // *が出た時の待ち時間
        NEXTLINE,       // 改行
        END             // 終了
    }

    public enum STEP {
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
        END
    }

    /// <summary>
    /// Reads and writes QuizBase.bIsQuizEnd, so this class and QuizBase share one flag.
    /// </summary>
    public static bool bIsQuizEnd {
        get {
            return QuizBase.bIsQuizEnd;
        }

        set {
            QuizBase.bIsQuizEnd = value;
        }
    }

    protected bool bIsDecide;

    /// <summary>
    /// Board row count; line numbers past it wrap with iCurLine % 4, so text5–text8 reuse rows 0–3.
    /// </summary>
    public const int iQuizQuestionTextRowsNum = 4; // 問題用掲示板の行数

    protected XmlNode nodeQuiz;

    [Header("Quiz Base")]
    private bool bIsAster;

    private TEXTSTEP eTextStep;
    /// <summary>
    /// Set by the load methods; the update methods report the end once iCurLine reaches
    /// iLineCntZenhan + iLineCntKouhan.
    /// </summary>
    private int iLineCntZenhan; // クイズ全体で使う行数
    private int iLineCntKouhan; // クイズ全体で使う行数
    private int iCurLine; // 現在表示している行
    private int iCurLength; // 現在表示している文字数
    /// <summary>
    /// Maps a board row to an index into strQuizTextElementNode; LoadQuizTextRensou replaces it
    /// with its shuffled order.
    /// </summary>
    private int[] iRensouIdx = { 0, 1, 2, 3 }; // サンシャインお題の行と問題文キーの対応

    /// <summary>
    /// fQuizTextTime collects deltaTime in COUNT and is cleared in PUTS; fQuizTextWaitTime times
    /// the pauses and is cleared when one ends.
    /// </summary>
    private float fQuizTextTime;
    private float fQuizTextWaitTime;
    protected float fGenericTimer;
    protected bool bIsSpeedUPQuizText;
    public float fQuizTextSpeed = 0.01f; // x文字/秒　1補間当たりの文字数出力の速さ
    public float fQuizTextMaxWaitTime = 0.1f; // 補間時間での文字出力が１文字未満の場合の最大待ち時間

    public readonly float DefaultMaxTime = 30.0f;
    public float fMaxTime;
    float fTimeCnt;
    protected float fJudgeTime;
    protected float fWaitTime = 0.5f;
    protected bool bIsTimeStop;
    protected bool bIsTimeup;

    QmaEnums.QuizGenre qGenre;
    int iQuizID = -1;

    string[] strQuizTextElementNode = {
        "text1",
        "text2",
        "text3",
        "text4",
        "text5",
        "text6",
        "text7",
        "text8" };
    /// <summary>
    /// Six flags, all cleared in Awake.
    /// </summary>
    bool[] bIsCallTimeSe = new bool[6];      // 時間を音声で出力したかのフラグ

    [SerializeField]
    QuizKokuban kokuban;
    [SerializeField]
    QuizAnswerBox answerBox;

    [SerializeField]
    QuizJudge judge;
    public QuizJudge Judge { get { return judge; } }


    public QuizKokuban Kokuban { get { return kokuban; } }
    public Text textAnswer {
        get {
            return answerBox.TextAnswer;
        }
    }

    // ランク問題のパラメータ
    public static int iCurZettaikaitoNum;
    public static int iCurJikanenchoNum;
    public static int iCurLorvivelNum;

    //-----------------------------------------
    // クイズで利用するアイテムオブジェクト
    //-----------------------------------------
    [SerializeField]
    public QuizItemII qiClass;

    /// <summary>
    /// Resets the shared static state before a new quiz; the three counts default to 0.
    /// </summary>
    public static void Initialize(int zettaikaito_num = 0, int jikanencho_num = 0, int lorvivel_num = 0)
    {
        jJudge = QuizBase2.JUDGE.NOT_INPUT;
        bIsQuizEnd = false;
        iCurZettaikaitoNum = zettaikaito_num;
        iCurJikanenchoNum = jikanencho_num;
        iCurLorvivelNum = lorvivel_num;
    }

    protected void Awake() {
        bIsTimeup = false;
        jJudge = QuizBase2.JUDGE.NOT_INPUT;
        bIsQuizEnd = false;

        bIsDecide = false;
        nodeQuiz = null;;
        iLineCntZenhan = 0;
        iLineCntKouhan = 0;
        iCurLine = 0;
        iCurLength = 0;
        fQuizTextTime = 0.0f;;
        fGenericTimer = 0.0f;;
        // Every Awake sets fMaxTime back to DefaultMaxTime (30 s), replacing any value set before
        // it.
        fMaxTime = DefaultMaxTime;
        fTimeCnt = fMaxTime;;

        for (int i = 0; i < bIsCallTimeSe.Length; i++) {
            bIsCallTimeSe[i] = false;
        }

        // Replaces the serialized reference with the first QuizKokuban in the scene; the next line
        // dereferences it, so one must exist.
        kokuban = FindObjectOfType<QuizKokuban>();
        kokuban.Timer.Set(fMaxTime);
        // When the board timer runs out, OnTimeUp closes the item panel.
        kokuban.Timer.TimeoutEvent = OnTimeUp;

        qiClass.SetJikanenchoYesButton(PushJikanencho);
        qiClass.SetHpkaifukuYesButton(PushHpkaifuku);

        qiClass.SetQuizItemNum(3, 3, 3, 3);
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; it binds qiClass to
    /// the QuizItemII on the GameObject named "QuizItem2".
    /// </summary>
    public void Reset() {
        qiClass = GameObject.Find("QuizItem2").GetComponent<QuizItemII>();
    }
    //--------------------------------------------------
    // ろひろひ掲示板のメッセージを読み込む
    //--------------------------------------------------
    public void LoadQuizText() {
        // For text1–text4, an empty line's text is set as is, while a non-empty line's row starts
        // empty and is counted, so UpdateQuizText can reveal it later.
        for (int i = 0; i < this.strQuizTextElementNode.Length / 2; i++) {
            if (nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[i]).InnerText.Length <= 0) {
                kokuban.SetText(i, nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[i]).InnerText);
            }
            else {
                kokuban.SetText(i, nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[i]).InnerText.Substring(0, 0));
                this.iLineCntZenhan++;
            }
        }
        // Any non-empty text5–text8 adds to iLineCntKouhan and forces iLineCntZenhan to 4, so the
        // second half always begins after row 3 even when some first-half lines were empty.
        for (int i = this.strQuizTextElementNode.Length / 2; i < this.strQuizTextElementNode.Length; i++) {
            if (nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[i]).InnerText.Length > 0) {
                this.iLineCntZenhan = this.strQuizTextElementNode.Length / 2;
                this.iLineCntKouhan++;
            }
        }
    }

    //--------------------------------------------------
    // ろひろひ掲示板のメッセージを読み込む　サンシャインお題用
    //--------------------------------------------------
    public void LoadQuizTextRensou() {
        // int.Parse throws if the opt node's text is not an integer.
        int opt = int.Parse(nodeQuiz.SelectSingleNode("opt").InnerText);
        int[] idx = { 0, 1, 2, 3 };

        kokuban.SetQuizType(QmaEnums.QuizType.Rensou, false);

        // A (min, max) pair shuffles rows min to max-1, a single int keeps that row fixed, and an
        // array keeps both listed rows fixed. For example, opt 1 keeps row 0 and shuffles rows
        // 1–3, while opt 5 keeps rows 0 and 2 and may swap 1 and 3. An opt value with no case,
        // such as 7 or 11, leaves the order 0,1,2,3.
        switch (opt) {
            case 0: QuizRensouQuestionTextRandom(ref idx, 0, 4); break;
            case 1: QuizRensouQuestionTextRandom(ref idx, 1, 4); break;
            case 2: QuizRensouQuestionTextRandom(ref idx, 1); break;

            case 3: QuizRensouQuestionTextRandom(ref idx, 2, 4); break;
            case 4: QuizRensouQuestionTextRandom(ref idx, 2); break;
            case 5: {
                    int[] hide_idx = { 0, 2 };
                    QuizRensouQuestionTextRandom(ref idx, hide_idx);
                    break;
                }

            case 6: {
                    int[] hide_idx = { 1, 2 };
                    QuizRensouQuestionTextRandom(ref idx, hide_idx);
                    break;
                }

            case 8: QuizRensouQuestionTextRandom(ref idx, 0, 3); break;
            case 9: QuizRensouQuestionTextRandom(ref idx, 1, 3); break;
            case 10: {
                    int[] hide_idx = { 1, 3 };
                    QuizRensouQuestionTextRandom(ref idx, hide_idx);
                    break;
                }

            case 12: QuizRensouQuestionTextRandom(ref idx, 0, 2); break;
            default: break;
        }
        this.iRensouIdx = idx;

        // All four rows get their full text at once, and each row adds 1 to iLineCntZenhan.
        for (int i = 0; i < QuizBase2.iQuizQuestionTextRowsNum; i++) {
            string strKey = strQuizTextElementNode[idx[i]];
            kokuban.SetText(i, nodeQuiz.SelectSingleNode(strKey).InnerText);
            this.iLineCntZenhan++;
        }
    }
    /// <summary>
    /// Makes eight random swaps within [min, max), since Unity's int Random.Range excludes max. A
    /// swap may pick the same slot twice and do nothing, and slots outside the range never move.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int min, int max) {
        int i;
        for (i = 0; i < 8; i++) {
            int rand1 = UnityEngine.Random.Range(min, max);
            int rand2 = UnityEngine.Random.Range(min, max);
            int tmp = idx[rand1];
            idx[rand1] = idx[rand2];
            idx[rand2] = tmp;
        }
    }
    /// <summary>
    /// Rebuilds the free slots from the numbers 0–3, not from idx's contents. For example, fix_val
    /// 1 gives val {0,2,3}, which might shuffle to {3,0,2}, and idx then becomes {3,1,0,2}.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int fix_val) {
        const int count = 3;
        int[] val = new int[count];
        int src = 0;
        int dst = 0;
        for (src = 0; src < 4; src++) {
            if (src != fix_val) {
                val[dst] = src;
                dst++;
            }
        }

        for (int i = 0; i < count * 2; i++) {
            int rand1 = UnityEngine.Random.Range(0, count);
            int rand2 = UnityEngine.Random.Range(0, count);
            int tmp = val[rand1];
            val[rand1] = val[rand2];
            val[rand2] = tmp;
        }

        src = 0;
        for (dst = 0; dst < 4; dst++) {
            if (dst != fix_val) {
                idx[dst] = val[src];
                src++;
            }
        }
    }
    /// <summary>
    /// Only hide_idx[0] and hide_idx[1] are read, so the array needs at least two entries. With
    /// two, count is 2 and the remaining pair is either swapped or kept.
    /// </summary>
    private void QuizRensouQuestionTextRandom(ref int[] idx, int[] hide_idx) {
        int count = 4 - hide_idx.Length;
        int[] val = new int[count];
        int src = 0;
        int dst = 0;
        for (src = 0; src < 4; src++) {
            if (src != hide_idx[0] && src != hide_idx[1]) {
                val[dst] = src;
                dst++;
            }
        }

        for (int i = 0; i < count * 2; i++) {
            int rand1 = UnityEngine.Random.Range(0, count);
            int rand2 = UnityEngine.Random.Range(0, count);
            int tmp = val[rand1];
            val[rand1] = val[rand2];
            val[rand2] = tmp;
        }

        src = 0;
        for (dst = 0; dst < 4; dst++) {
            if (dst != hide_idx[0] && dst != hide_idx[1]) {
                idx[dst] = val[src];
                src++;
            }
        }
    }
    //------------------------------------------
    // クイズの使用時間を記録する
    //------------------------------------------
    public float GetUseTime()
    {
        // Both time getters and IsTimeUp pass straight through to the board's timer.
        return kokuban.Timer.ElapsedTime;
    }

    public float GetTimeCount()
    {
        return kokuban.Timer.RemainTime;
    }

    public bool IsTimeUp() {
        return kokuban.Timer.IsTimeUp;
    }

    void OnTimeUp() {
        qiClass.PushCloseBtn();
    }

    /// <summary>
    /// Sets iCurLength to the full starred-free length of the current line, so the next
    /// UpdateQuizText call shows the whole line and PUTS moves on to the next line.
    /// </summary>
    public void AllDispQuizText() {
        string szLine = this.nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[this.iCurLine]).InnerText.Replace("*", string.Empty);
        this.iCurLength = szLine.Length;
    }

    /// <summary>
    /// Call once per frame. Each call redraws the current row with iCurLength characters, then
    /// advances the text state by one step. It returns true only after the last counted line is
    /// done; isSpeedUP is not read.
    /// </summary>
    public bool UpdateQuizText(bool isQuizStop, bool isSpeedUP) {
        bool isEnd = false;
        int col = 0;

        if (this.iCurLine < this.iLineCntZenhan + this.iLineCntKouhan) {
            // Index of '*' in the raw line, which equals the number of visible characters before
            // it. For "ABC*DEF" it is 3, and the stripped line "ABCDEF" has col 6.
            int iAsterIdx = this.nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[this.iCurLine]).InnerText.IndexOf("*");
            string szLine = this.nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[this.iCurLine]).InnerText.Replace("*", string.Empty);
            col = szLine.Length;

            if (this.iCurLength > col) {
                this.iCurLength = col;
            }

            char[] chars = szLine.ToCharArray(0, this.iCurLength);
            string szOutput = string.Empty;

            for (int i = 0; i < chars.Length; i++) {
                szOutput += chars[i];
            }

            kokuban.SetTextOpen(this.iCurLine % QuizBase2.iQuizQuestionTextRowsNum, this.iCurLength, false);

            float timeInterval = 0.0f;

            timeInterval = this.fQuizTextSpeed;

            switch (this.eTextStep) {
                case TEXTSTEP.IDLE:
                    if (!isQuizStop) {
                        this.eTextStep = TEXTSTEP.COUNT;
                    }
                    break;
                case TEXTSTEP.COUNT:
                    // とりあえず前から順に文字を出して行く
                    // 現在経過時間から１文字分の待ち時間分待った時の間かを計算

                    this.fQuizTextTime += Time.deltaTime;

                    if (this.fQuizTextTime >= timeInterval) {
						this.eTextStep = TEXTSTEP.PUTS;
					}
					break;
				// The '*' check runs before any characters are added, so the reveal stops exactly
				// at the star's position.
				case TEXTSTEP.PUTS:
                    // ★があったら
                    if ((iAsterIdx == this.iCurLength) &&
                        !this.bIsAster ) {

                        // The flag stops PUTS from pausing again when it returns from ASTER_WAIT
                        // at the same length.
                        this.bIsAster = true;

                        this.eTextStep = TEXTSTEP.ASTER_WAIT;

                        break;
                    }

                    // 文字列の表示数が文字列の長さよりも少ないかで
                    // TEXTSTEP.IDLEかTEXTSTEP.NEXTLINEをわける
                    if (this.iCurLength < col) {

						//前回の時間を足して何文字分出力できるかを取得
						float quotient = this.fQuizTextTime / timeInterval;
						// Adds the whole number of characters earned; the remainder is lost when
						// the timer resets. With speed 0.01 and 0.016 s of time, the quotient is
						// 1.6, so 1 character is added.
						this.iCurLength += (int)quotient;
					}

                    //文字数カウンタを初期化
					this.fQuizTextTime = 0.0f;

                    if (this.iCurLength >= col) {
                        this.iCurLength = col;
                        // Finishing row 3 adds a one-second ZENHAN_WAIT before NEXTLINE; other
                        // rows go straight to NEXTLINE.
                        if (this.iCurLine == QuizBase2.iQuizQuestionTextRowsNum - 1) {
                            this.eTextStep = TEXTSTEP.ZENHAN_WAIT;
                        }
                        else {
                            this.eTextStep = TEXTSTEP.NEXTLINE;
                        }
                    }
                    else {
                        //0.1秒単位では1文字未満しか書き出せない場合はIDLEのまま待つ
                        this.eTextStep = TEXTSTEP.IDLE;
                    }
                    break;
				case TEXTSTEP.ZENHAN_WAIT:
                    this.fQuizTextWaitTime += Time.deltaTime;

                    if(this.fQuizTextWaitTime >= 1.0f) {
                        this.fQuizTextWaitTime = 0.0f;
						this.eTextStep   = TEXTSTEP.NEXTLINE;
					}
					break;
				case TEXTSTEP.ASTER_WAIT:
                    this.fQuizTextWaitTime += Time.deltaTime;

                    // The pause after reaching a '*' lasts 0.6 s.
                    if (this.fQuizTextWaitTime >= 0.6f) {
						this.fQuizTextWaitTime = 0.0f;
						this.eTextStep   = TEXTSTEP.PUTS;
					}
					break;
				case TEXTSTEP.NEXTLINE:
                    this.iCurLength = 0;

                    // 前半とお題が両方ある時に後半のお題に変わるときに消す
                    if (this.iCurLine == QuizBase2.iQuizQuestionTextRowsNum - 1 && this.iLineCntKouhan > 0) {
                        // The board is cleared only when leaving row 3 and there are second-half
                        // lines to show on the same rows.
                        for (int i = 0; i < QuizBase2.iQuizQuestionTextRowsNum; i++) {
                            kokuban.SetText(i, string.Empty);
                        }
                    }
                    this.iCurLine++;
                    this.eTextStep = TEXTSTEP.IDLE;
                    break;
                case TEXTSTEP.END:
					break;
            }
        }
        else {
            isEnd = true;
        }

        return isEnd;
    }

    // サンシャイン用のだ円
    public bool UpdateQuizTextRensou(bool isQuizStop, bool isSpeedUP) {
        // Same line walk as UpdateQuizText but without a typed reveal. Each call rewrites the
        // current row's full text, and a line advances after an IDLE call and a NEXTLINE call.
        bool isEnd = false;

        if (this.iCurLine < this.iLineCntZenhan + this.iLineCntKouhan) {
            // Rows covered by iRensouIdx use the shuffled key, while later lines use their own
            // index.
            int iKey = this.iCurLine < this.iRensouIdx.Length ? this.iRensouIdx[this.iCurLine] : this.iCurLine;
            string szLine = this.nodeQuiz.SelectSingleNode(this.strQuizTextElementNode[iKey]).InnerText.Replace("*", string.Empty);
            kokuban.SetText(this.iCurLine % QuizBase2.iQuizQuestionTextRowsNum, szLine);

            switch (this.eTextStep) {
                case TEXTSTEP.IDLE:
                    if (!isQuizStop) {
                        this.eTextStep = TEXTSTEP.NEXTLINE;
                    }
                    break;
                case TEXTSTEP.NEXTLINE:
                    // 前半とお題が両方ある時に後半のお題に変わるときに消す
                    if (this.iCurLine == QuizBase2.iQuizQuestionTextRowsNum - 1 && this.iLineCntKouhan > 0) {
                        for (int i = 0; i < QuizBase2.iQuizQuestionTextRowsNum; i++) {
                            kokuban.SetText(i, string.Empty);
                        }
                    }

                    this.iCurLine++;
                    this.eTextStep = TEXTSTEP.IDLE;
                    break;
                case TEXTSTEP.END:
                    break;
            }
        }
        else {
            isEnd = true;
        }

        return isEnd;
    }

    //-----------------------------------------
    // ジャンルを設定
    //-----------------------------------------
    public void SetGenre(QmaEnums.QuizGenre g)
    {
        qGenre = g;
    }

    public void SetQuizID(int i_quiz_id)
    {
        iQuizID = i_quiz_id;
        // Every call adds the ID to QuizHistory, so calling twice records it twice.
        QuizHistory.Push(iQuizID);
    }



    public bool GetIsDecide()
    {
        return bIsDecide;
    }



    public void PushJikanencho() {
        // Refills fTimeCnt to fMaxTime, then marks the item buttons as touched and forwards the
        // press to the item panel.
        fTimeCnt = fMaxTime;
        this.qiClass.SetButtonTouchFlag(true);
        this.qiClass.PushJikanenchoYesBtn();
    }

    public void PushHpkaifuku() {
        this.qiClass.SetButtonTouchFlag(true);
        this.qiClass.PushHpkaifukuYesBtn();
    }
}
