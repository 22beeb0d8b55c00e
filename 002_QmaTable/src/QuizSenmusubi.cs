/*
 * Runs a line-matching quiz: left rows show shuffled answer texts, right rows show shuffled
 * disttext entries, and the player joins each left toggle to a right toggle. Start loads the quiz
 * node, falling back to a sample search when none is queued. It reads the extra row count from opt
 * and calls SetChoice, which builds the rows, computes correctButtonIndex and wires the toggle
 * handlers. Each toggle change goes through PushToggleL or PushToggleR, which share the pending
 * selections ansL/ansR, draw preview or final lines, and record connections in playerAns. Once
 * every row is connected, CheckedAnswerState moves Update's state machine to DECIDE, which leads
 * through a timed wait to judging and the end flag.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;
/// <summary>
/// 線を結ぶクイズ
/// </summary>
public class QuizSenmusubi : QuizBase
{
    [Header("Quiz Senmusubi")]
    public GameObject ChoiceButtonNode;         //選択肢の親ノード
    public GameObject SenmusubiButtonCanvas;    //選択が行われるキャンパス
    public GameObject LineParent;               //線を引くための親

    /// <summary>
    /// Declared with new, so it hides the base class field of the same name; the state machine
    /// below reads and writes only this one.
    /// </summary>
    private new STEP step = STEP.IDLE;          //クイズのステップ
    /// <summary>
    /// Fixed at four entries, as are lineRenderer, correctButtonIndex and the four handlers per
    /// side in SetChoice, so choiceCount must stay at most 4.
    /// </summary>
    private SenmusubiChoice[] ChoiceBtn = new SenmusubiChoice[4];   //提示選択肢
    /// <summary>
    /// Starts at 3 and Start adds the opt value, e.g. opt "1" gives 4 rows.
    /// </summary>
    private int choiceCount = 3;                //選択肢数
    private string[] ansID = new string[4];     //選択肢に使用するID
    private string IDText = "A,B,C,D";          //選択肢に使用するIDの文字列
    /// <summary>
    /// 0-based row of a left toggle turned on but not yet joined; -1 means none pending. ansR works
    /// the same way for the right side.
    /// </summary>
    private int ansL = -1;                      //左のラジオボタンが押下されたか
    private int ansR = -1;                      //右のラジオボタンが押下されたか
    /// <summary>
    /// Sized 8 to take the shuffle of all answer indices, then cut to choiceCount in SetChoice, so
    /// at most 8 answer nodes fit.
    /// </summary>
    private int[] useAnsL = new int[8];         //使用するラジオボタンの左選択肢
    private int[] useAnsR = new int[8];         //使用するラジオボタンの右選択肢
    /// <summary>
    /// Per left row, 0 while unconnected, otherwise the number DrawLine reads from the joined right
    /// row; IsFinishedAnswer and IsCheckAnswer both rely on 0 meaning empty.
    /// </summary>
    private int[] playerAns = new int[4];       //プレイヤーの回答受付番号記録変数
    /// <summary>
    /// Per left row, the 1-based right row whose disttext has the same index as that row's answer.
    /// </summary>
    private int[] correctButtonIndex =new int[4];//正解の回答受付番号記録変数
    /// <summary>
    /// Final line of each left row, hidden with positionCount 0 until DrawLine gives it two points.
    /// </summary>
    private LineRenderer[] lineRenderer=new LineRenderer[4];    //線を引いていく
    private int selectNum;                      //線を引く数
    private bool bDecide;                       //線を引き終わったか
    private Vector3 linePosL;                   //線の左側の座標
    private Vector3 linePosR;                   //線の右側の座標
    /// <summary>
    /// Endpoints for preview lines, in the local space of the left row's root, filled by
    /// SetAddLineVector.
    /// </summary>
    private Vector3 AddLinePosL;                //追加線の左側の座標
    private Vector3 AddLinePosR;                //追加線の右側の座標
    //---------------------------------------------------------------------------------------
    //									基本関数
    //---------------------------------------------------------------------------------------

    /// <summary>
    /// クイズ初期化
    ///   問題文、選択肢、解答を設定する。
    /// </summary>
    void Start()
    {
        QuizSearch search = QuizSearch.Instance;
        this.nodeQuiz = search.GetQuizData();
        if (this.nodeQuiz == null)
        {
            // シーン単体実行を想定したダミーデータ
            search.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Senmusubi);
            TextAsset xmlDoc = search.Search();
            this.nodeQuiz = search.Load(xmlDoc, null);
        }

        // 問題テキスト、と答えのID
        SetGenre(search.GetGenre());
        SetQuizID(search.GetQuizID());
        base.LoadQuizText();
        XmlNodeList selectNode = nodeQuiz.SelectNodes("opt");
        // The first opt node must hold an integer; it is the number of rows added to the base 3.
        selectNum = int.Parse(selectNode[0].InnerText);
        //線本数を選択肢数にプラスする
        choiceCount += selectNum;
        // One slot per row; slots added by the resize start at 0, meaning unconnected.
        Array.Resize(ref playerAns, choiceCount);
        //A~Dを取得できるように分割
        ansID = IDText.Split(',');

        // 仮正解ボタン
        this.objCorrectBtn.GetComponent<Button>().onClick.AddListener(SetDebugAnswer);
        // 仮不正解ボタン
        this.objWrongBtn.GetComponent<Button>().onClick.AddListener(SetDebugAnswerWrong);

        // 回答受付用ボタンの初期化
        SetChoice(nodeQuiz);
    }

    /// <summary>
    /// クイズ制御
    ///   クイズのステータスを遷移させる
    /// </summary>
    void Update()
    {
        DebugMode();
        // Normal flow is IDLE, CHOOSING, then either JUDGE_TIME on timeout or DECIDE once all
        // lines are joined, then JUDGE_TIME, JUDGE, JUDGE_ANIM, OUT_ANIM and END.
        switch (step)
        {
            case STEP.IDLE:
                //前問のジャッジ音鳴り止みがクイズ文に被るので、タイマー追加
                genericTimer += Time.deltaTime;
                if (genericTimer >= 0.5f)
                {
                    OpenQuizText();
                    SoundPlayer.PlaySe("SD_START");
                    bIsStopQuizText = false;
                    step = STEP.CHOOSING;
                }
                break;
            case STEP.CHOOSING:
                if (QuizTimer())
                {
                    // Judging starts with whatever lines exist; an incomplete set fails
                    // IsCheckAnswer.
                    step = STEP.JUDGE_TIME;
                }
                break;
            // QuizTimer is not called in this state; bDecide is already true when
            // CheckedAnswerState or the debug wrong button sets DECIDE, so this normally advances
            // on the next frame.
            case STEP.DECIDE:
                // 決定が押された場合
                if (bDecide || bIsTimeup)
                {
                    bIsDecide = true;
                    step = STEP.JUDGE_TIME;
                }
                break;
            case STEP.JUDGE_TIME:
                //決定後アニメーションの描写
                SetActiveButton(false);
                judgeTime += Time.deltaTime;
                if (judgeTime >= waitTime)
                {
                    step = STEP.JUDGE;
                }
                break;
            case STEP.JUDGE:
                // 正解判定
                objAnsBox.SetActive(true);
                for (int i = 0; i < choiceCount; i++)
                {
                    ChoiceBtn[i].StopAnimation(choiceCount);
                }

                // Correctness is checked before time-up, so a complete correct answer still counts
                // when bIsTimeup is set.
                if (IsCheckAnswer())
                {
                    // 正解の場合
                    jJudge = JUDGE.CORRECT;
                    PlayJudge(JUDGE.CORRECT);
                }
                else if (bIsTimeup)
                {
                    // タイムアップの場合
                    jJudge = JUDGE.TIME_UP;
                    PlayJudge(JUDGE.TIME_UP);
                }
                else
                {
                    // 不正解の場合
                    jJudge = JUDGE.WRONG;
                    PlayJudge(JUDGE.WRONG);
                }
                step = STEP.JUDGE_ANIM;
                break;
            case STEP.JUDGE_ANIM:
                // 演出
                if (IsJudgePlaying())
                {
                    step = STEP.OUT_ANIM;
                }
                break;
            case STEP.OUT_ANIM:
                // 退場アニメーション
                // モンスター、パネル交代のアニメーション中に紙を
                // どける動作にすると画面遷移に見えるので工夫が必要。
                step = STEP.END;
                break;
            case STEP.END:
                // 終了報告（共通処理で実際に終わらせる）
                bIsQuizEnd = true;
                break;
        }
    }
    // ---------------------------------------------------------------
    // クイズアクション
    // ---------------------------------------------------------------

    /// <summary>
    /// 選択肢を設定する
    ///   ・nodeQuizが空の場合は動作しない。
    ///   ・XMLの指定箇所が存在しない場合は動作しない。
    /// </summary>
    /// <param name="nodeQuiz">設定するクイズノード</param>
    private bool SetChoice(XmlNode nodeQuiz)
    {
        // クイズノードに動作保障がないので一応確認しておく
        if (nodeQuiz == null)
        {
            return false;
        }

        // 文章テキスト
        XmlNodeList selectListAns = nodeQuiz.SelectNodes("answer");
        XmlNodeList selectListDis = nodeQuiz.SelectNodes("disttext");

        //選択肢の設定
        int choiceMaxNum = selectListAns.Count;
        List<int> useAnsList = new List<int>();
        for (int i = 0; i < choiceMaxNum; i++)
        {
            useAnsList.Add(i);
        }
        int[] ansTemp =new int[choiceMaxNum];
        ansTemp = useAnsList.ToArray();
        // 番号をランダムにして
        var query = ansTemp.OrderBy(i => Guid.NewGuid()).ToArray();
        int count = 0;
        foreach (int num in query)
        {
            //左右の解答欄がリンクしないようにする
            useAnsL[count] = int.Parse(num.ToString());
            useAnsR[count] = int.Parse(num.ToString());
            count++;
        }
        //使用する選択肢数だけ配列を削る
        Array.Resize(ref useAnsL, choiceCount);
        Array.Resize(ref useAnsR, choiceCount);
        // Shuffling only the right copy makes the right order independent of the left; this needs
        // at least choiceCount answer nodes so the kept indices are distinct.
        var queryR = useAnsR.OrderBy(i => Guid.NewGuid()).ToArray();
        useAnsR = queryR.ToArray();
        //正解配置の決定
        for (int i = 0; i < choiceCount; i++)
        {
            for (int j = 0; j < choiceCount; j++)
            {
                if (useAnsL[i] == useAnsR[j])
                {
                    // E.g. useAnsL [2,0,1] and useAnsR [1,2,0] give correctButtonIndex [2,3,1]:
                    // left row 0 shows answer 2, found at right index 1, stored as 2.
                    correctButtonIndex[i] = j + 1;
                }
            }
        }
        // Drops the unused fourth slot when there are only three rows.
        Array.Resize(ref correctButtonIndex, choiceCount);
        //実際に回答受付ボタンを配置する
        for (int i = 0; i < choiceCount; i++)
        {
            // Each row is a copy of the template node, parented to the canvas with its local
            // layout kept (worldPositionStays false).
            GameObject objChoice = Instantiate(ChoiceButtonNode);
            this.ChoiceBtn[i] = objChoice.GetComponent<SenmusubiChoice>();
            ChoiceBtn[i].transform.SetParent(SenmusubiButtonCanvas.transform, false);
            //左右の選択肢のID
            ChoiceBtn[i].ButtonIdL.text = ansID[i];
            ChoiceBtn[i].ButtonIdR.text = (i + 1).ToString();
            //左右の選択肢の中身
            if (selectListAns.Count > i)
            {
                int indexL = useAnsL[i];
                int indexR = useAnsR[i];

                // Left label shows answer[k] and right label disttext[m]; a pair is correct when k
                // equals m, so disttext needs at least as many entries as the indices used.
                ChoiceBtn[i].ButtonLabelL.text = selectListAns[indexL].InnerText;

                ChoiceBtn[i].ButtonLabelR.text = selectListDis[indexR].InnerText;
                //線が引かれるときに該当する右側のボタンには正解判定に使用する番号を記録させる
                ChoiceBtn[i].SetAnswerIndexR(i + 1);
                ChoiceBtn[i].InstantiateLine(choiceCount,ChoiceBtn[i].gameObject);
            }
            //最初は不可視化
            lineRenderer[i] = ChoiceBtn[i].Line.GetComponent<LineRenderer>();
            lineRenderer[i].positionCount = 0;
        }
        string ansIndex = string.Empty;
        //正解を文字列で作成
        for (int i = 0; i < choiceCount; i++)
        {
            // Concatenated digits, e.g. "231" for the example above.
            ansIndex += correctButtonIndex[i];
        }

        //全てのチェックボックスを外す
        for (int i = 0; i < choiceCount; i++)
        {
            // Cleared before any listener is attached, so these changes call no handler.
            ChoiceBtn[i].ButtonL.isOn = false;
            ChoiceBtn[i].ButtonR.isOn = false;
        }
        //InstantiateLineが呼ばれた後ならできるはず
        UnityEngine.Events.UnityAction<bool>[] unityActionL =
        {
            this.TouchButton01,
            this.TouchButton02,
            this.TouchButton03,
            this.TouchButton04
        };

        // Left toggle i calls TouchButton0(i+1) and right toggle i calls TouchButton0(i+5); each
        // array has four handlers, matching the four-row limit.
        for (int i = 0; i < choiceCount; i++)
        {
            ChoiceBtn[i].ButtonL.onValueChanged.AddListener(unityActionL[i]);
        }

        UnityEngine.Events.UnityAction<bool>[] unityActionR =
        {
            this.TouchButton05,
            this.TouchButton06,
            this.TouchButton07,
            this.TouchButton08
        };

        for (int i = 0; i < choiceCount; i++)
        {
            ChoiceBtn[i].ButtonR.onValueChanged.AddListener(unityActionR[i]);
        }

        // 回答テキストはゲーム側では不要だが、デバッグ用に表示しておく。
        this.textAnswer.text = ansIndex;

        // 判定表示はオフに
        this.objAnsBox.SetActive(false);

        // 親削除
        this.ChoiceButtonNode.SetActive(false);

        return true;
    }
    //---------ボタンを押下できるようにする(1~4まで対応)

    public void TouchButton01( bool value)
    {
        // Each handler only maps a fixed toggle to a 1-based row: 01 to 04 are left rows 1 to 4,
        // 05 to 08 are right rows 1 to 4.
        this.PushToggleL(1, value);
    }
    public void TouchButton02( bool value)
    {
        this.PushToggleL(2, value);
    }
    public void TouchButton03( bool value)
    {
        this.PushToggleL(3, value);
    }
    public void TouchButton04( bool value)
    {
        this.PushToggleL(4, value);
    }
    public void TouchButton05(bool value)
    {
        this.PushToggleR(1, value);
    }
    public void TouchButton06( bool value)
    {
        this.PushToggleR(2, value);
    }
    public void TouchButton07( bool value)
    {
        this.PushToggleR(3, value);
    }
    public void TouchButton08( bool value)
    {
        this.PushToggleR(4, value);
    }
    private void PushToggleL(int pushNum,bool value)
    {
        // Turning on either completes a pair with a pending right selection or makes this row the
        // pending left end; turning off either removes this row's connection or clears its preview
        // lines.
        if (value)
        {
            // 左側
            //もし、すでに回答受付済みならそれを格納しておく
            int tempAnsL = ansL;
            ansL = pushNum - 1;

            if (ansR != -1){
                //右側が押下され済みならライン描画へ
                DrawLine(this.ansL, this.ansR);
                //全ての線を一旦消却
                for (int i = 0; i < choiceCount; i++)
                {
                    ChoiceBtn[i].DeleteLine(i);
                }
                //ラインオブジェクトの描画が終わったので右回答バッファの解除
                ansL = -1;
                ansR = -1;
            }
            else
            {
                //左回答済み
                //全てのラインを消却、再描画
                this.DrawLineL(value);
            }

            //回答受付済みの場合全てをリセット
            if (ansL != tempAnsL&&tempAnsL!=-1)
            {
                int tempIndex = ansL;
                ansL = tempAnsL;
                
                ChoiceBtn[ansL].ButtonL.isOn = false;
                
                ansL = tempIndex;
            }
    }
        else
        {
            //入力済みであった場合,情報を復帰させる
            int value2 = IsCheckPushL(pushNum);
            if (value2 != -1)
            {
                // Unchecking a connected left row hides its line, clears playerAns, and makes the
                // joined right row the pending end with its previews; e.g. left row 1 joined to
                // right 3 leaves ansR at 2.
                this.ansL = pushNum - 1;
                this.ansR = value2 - 1;
                //一時的に消却
                this.lineRenderer[ansL].positionCount = 0;
                playerAns[ansL] = 0;
                this.DrawLineR(true);
                this.ansL = -1;
            }
            else
            {
                //全ての線を一旦消却
                for (int i = 0; i < choiceCount; i++)
                {
                    // Uses the current ansL as the row whose previews are cleared, which is why
                    // PushToggleL sets it before unchecking an old row.
                    ChoiceBtn[ansL].DeleteLine(i);
                }
            }
            //非選択状態
            ansL = -1;
        }

        // Re-enables toggles, then CheckedAnswerState moves to DECIDE if every row is now
        // connected.
        this.SetActiveButton(true);
        this.CheckedAnswerState();
    }

    private void PushToggleR(int pushNum,bool value)
    {
        // Mirrors PushToggleL for the right toggles.
        if (value)
        {
            int tempAnsR=ansR;
            ansR = pushNum - 1;

            if (ansL != -1)
            {
                // Joining completes, and the pending left row's preview lines are removed.
                this.DrawLine(this.ansL, this.ansR);
                for (int i = 0; i < choiceCount; i++)
                {
                    ChoiceBtn[ansL].DeleteLine(i);
                }
                // 解除
                ansL = -1;
                ansR = -1;
            }
            else
            {
                this.DrawLineR(value);
            }
            // Same swap as PushToggleL; the nested off-handler can delete every right-preview slot
            // in its else branch, so the new row's previews are redrawn after ansR is restored.
            if (ansR != tempAnsR&&tempAnsR!=-1)
            {
                int tempIndex = ansR;
                ansR = tempAnsR;
                ChoiceBtn[ansR].ButtonR.isOn = false;
                ansR = tempIndex;
                this.DrawLineR(value);
            }
        }
        else
        {
            // IsCheckPushR returns the 0-based left row joined to this right row, unlike
            // IsCheckPushL, which returns a 1-based right number.
            int value2 = IsCheckPushR(pushNum);
            if (value2 != -1)
            {
                // The joined left row becomes pending with its previews redrawn, while the right
                // end is cleared below.
                this.ansL = value2;
                this.ansR = pushNum - 1;
                //一時的に消却
                lineRenderer[value2].positionCount = 0;
                playerAns[ansL] = 0;
                this.DrawLineL(true);
            }
            else
            {
                for (int i = 0; i < choiceCount; i++)
                {
                    ChoiceBtn[i].DeleteLine(i);
                }
            }
            ansR = -1;
        }
        
        
        this.SetActiveButton(true);
        this.CheckedAnswerState();
    }

    private void DrawLine(int indexL, int indexR) {
        // Reparenting comes before SetLineVector because the endpoints are converted into the
        // line's own local space, which changes with its parent.
        lineRenderer[indexL].transform.SetParent(LineParent.transform, false);
        lineRenderer[indexL].positionCount = 2;
        SetLineVector(indexL, indexR);
        lineRenderer[indexL].SetPosition(0, linePosL);
        lineRenderer[indexL].SetPosition(1, linePosR);
        //プレイヤー回答の反映
        playerAns[indexL] = ChoiceBtn[indexR].GetAnswerIndexR();

    }
    /// <summary>
    /// 回答し終わったかをチェック
    /// </summary>
    /// <returns></returns>
    private bool IsFinishedAnswer()
    {
        for (int i = 0; i < choiceCount; i++)
        {
            if (playerAns[i] == 0)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// 決定ボタンを出現させる
    /// </summary>
    private void CheckedAnswerState()
    {
        // Setting bDecide and DECIDE lets Update judge on the next frame, so finishing the last
        // line submits the answer without a separate confirm.
        if (IsFinishedAnswer())
        {
            this.PlayMagicCircle(SenmusubiButtonCanvas.transform.position,false);
            step = STEP.DECIDE;
            this.bDecide = true;
        }
        else
        {
            this.bDecide = false;
        }
    }
    /// <summary>
    /// ジャッジ
    /// </summary>
    /// <returns></returns>
    private bool IsCheckAnswer()
    {
        // Row-by-row comparison; one mismatch fails the whole answer.
        for (int i = 0; i < choiceCount; i++)
        {
            int correctAns = correctButtonIndex[i];
            if (playerAns[i] != correctAns)
            {
                return false;
            }
        }
        return true;
    }
    private int IsCheckPushR(int pushID)
    {
        for (int i = 0; i < choiceCount; i++)
        {
            // Finds the left row whose stored number equals the one on right row pushID.
            if (playerAns[i] == ChoiceBtn[pushID - 1].GetAnswerIndexR())
            {
                return i;
            }
        }
        return -1;
    }
    private int IsCheckPushL(int pushID)
    {
        // pushID is 1-based; the result is the joined right row number, or -1 when that left row
        // is unconnected.
        if (playerAns[pushID - 1] != 0)
        {
            return playerAns[pushID - 1];
        }
        else
        {
            return -1;
        }
    }
    private void DrawLineL(bool value)
    {
        // ansR serves as the loop variable below, so both pending values are saved here and
        // restored after drawing.
        int tempL = ansL;
        int tempR = ansR;

    
        if (value)
        {
            //指定のじしょに線を引く
            
            {

                // Fills slots 0 to choiceCount-1 of the pending left row with lines to each right
                // row, then deletes the slots whose right row is already taken.
                for (int i = 0; i < choiceCount; i++)
                {
                    ansR = i;
                    SetAddLineVector(ansL, ansR);
                    ChoiceBtn[ansL].DrawChoiceLine(AddLinePosL, AddLinePosR, i,true);
                }
                for (int i = 0; i < choiceCount; i++)
                {
                    int value2 = IsCheckPushR(i + 1);
                    if (value2 != -1)
                    {
                        ChoiceBtn[ansL].DeleteLine(i);
                    }
                }
                ansL = tempL;
                ansR = tempR;
            }
            
            
        }
    }

    private void DrawLineR(bool value)
    {
        int tempL = ansL;
        int tempR = ansR;

            
        if (value)
        {
            //指定のじしょに線を引く
            {
                // For a pending right row, the preview from each left row i goes into slot i of
                // row i, and left rows already connected lose theirs.
                for (int i = 0; i < choiceCount; i++)
                {
                    ansL = i;
                    SetAddLineVector(ansL, ansR);
                    ChoiceBtn[ansL].DrawChoiceLine(AddLinePosL, AddLinePosR, i,false);
                }
                for (int i = 0; i < choiceCount; i++)
                {
                    int value2 = IsCheckPushL(i + 1);
                    if (value2 != -1)
                    {
                        ChoiceBtn[i].DeleteLine(i);
                    }
                }
                ansL = tempL;
                ansR = tempR;
            }
        }
    }
    /// <summary>
    /// 座標のセット
    /// </summary>
    /// <param name="indexL"></param>
    /// <param name="indexR"></param>
    private void SetLineVector(int indexL,int indexR)
    {
        //線を引くコンポーネントの取得
        Transform lineTransform = ChoiceBtn[indexL].Line.transform;
        //その線を引くの需要なバーのコンポーネントから座標を取得
        Vector3 vecL = ChoiceBtn[indexL].ButtonPosL.transform.position;
        // Left anchor of row indexL and right anchor of row indexR, converted from world space
        // into the Line's local space so the LineRenderer gets coordinates relative to itself.
        Vector3 vecR = ChoiceBtn[indexR].ButtonPosR.transform.position;
        //零点補正
        linePosL = lineTransform.InverseTransformPoint(vecL);
        linePosR = lineTransform.InverseTransformPoint(vecR);
    }
    
    private void SetAddLineVector(int indexL, int indexR)
    {
        //線を引くコンポーネントの取得
        Transform lineTransform = ChoiceBtn[indexL].transform;
        //その線を引くの需要なバーのコンポーネントから座標を取得
        Vector3 vecL = ChoiceBtn[indexL].ButtonPosL.transform.position;
        Vector3 vecR = ChoiceBtn[indexR].ButtonPosR.transform.position;
        //零点補正
        AddLinePosL = lineTransform.InverseTransformPoint(vecL);
        AddLinePosR = lineTransform.InverseTransformPoint(vecR);
    }
    /// <summary>
    /// ボタンの押下を有効化
    /// </summary>
    private void SetActiveButton(bool bActive)
    {
        // With a pending end, toggles of rows already connected on either side are disabled and
        // the rest keep their state; only with nothing pending are all re-enabled, which lets a
        // connected toggle be unchecked to remove its line.
        for(int i = 0; i < choiceCount; i++)
        {
            // indexL != -1 means left row i is connected; indexR != -1 means right row i is
            // connected.
            int indexL = IsCheckPushL(i + 1);
            int indexR = IsCheckPushR(i + 1);
            //ボタンを殺す場合
            if (!bActive)
            {
                ChoiceBtn[i].ButtonL.enabled = false;
                ChoiceBtn[i].ButtonR.enabled = false;
            }
            //何も押下されていない
            else if (ansL == -1 && ansR == -1)
            {
                ChoiceBtn[i].ButtonL.enabled = true;
                ChoiceBtn[i].ButtonR.enabled = true;
            }
            //左側が最後に押下
            else if (ansL != -1)
            {
                if (indexL != -1)
                {
                    ChoiceBtn[i].ButtonL.enabled = false;
                }
                if (indexR != -1)
                {
                    ChoiceBtn[i].ButtonR.enabled = false;
                }
            }
            //右側が押下済みの場合
            else if (ansR != -1)
            {
                if (indexL != -1)
                {
                    ChoiceBtn[i].ButtonL.enabled = false;
                }
                if (indexR != -1)
                {
                    ChoiceBtn[i].ButtonR.enabled = false;
                }
            }

        }
    }
    /// <summary>
    /// 全てのチェックボックスを外し、全て正答するようにして回答
    /// </summary>
    private void PushAbsoluteAnswer()
    {
        for (int i = 0; i < choiceCount; i++)
        {
            // Each uncheck fires the off-handlers, which clear connections and previews.
            if (ChoiceBtn[i].ButtonL.isOn)//左から
            {
                ChoiceBtn[i].ButtonL.isOn = false;
            }
            if (ChoiceBtn[i].ButtonR.isOn)//右から
            {
                ChoiceBtn[i].ButtonR.isOn = false;
            }
        }
        for (int i = 0; i < choiceCount; i++)
        {
            // Left on then matching right on: PushToggleL makes the row pending and PushToggleR
            // joins it, so after the last pair CheckedAnswerState moves to DECIDE.
            ChoiceBtn[i].ButtonL.isOn = true;
            ChoiceBtn[correctButtonIndex[i] - 1].ButtonR.isOn = true;
        }
    }
    /// <summary>
    /// 全てのチェックボックスを外し、ランダムな1組だけ正答の線を結ぶ
    /// </summary>
    private void PushSubAnswer()
    {
        for (int i = 0; i < choiceCount; i++)
        {
            if (ChoiceBtn[i].ButtonL.isOn)//左から
            {
                ChoiceBtn[i].ButtonL.isOn = false;
            }
            if (ChoiceBtn[i].ButtonR.isOn)//右から
            {
                ChoiceBtn[i].ButtonR.isOn = false;
            }
        }
        // Integer Random.Range excludes the maximum, so num is a row from 0 to choiceCount-1.
        int num = UnityEngine.Random.Range(0, choiceCount);
        ChoiceBtn[num].ButtonL.isOn = true;
        ChoiceBtn[correctButtonIndex[num] - 1].ButtonR.isOn = true;
    }

    // デバッグ用正解ボタン
    public void SetDebugAnswer()
    {
        // 仮回答：全てに正解する（決定を押したときに押し変更がなかったら）
        this.PushAbsoluteAnswer();
    }

    // デバッグ用仮不正解ボタン
    public void SetDebugAnswerWrong()
    {
        // Forces judging on the next frame with whatever lines exist; unless every row matches,
        // the result is WRONG or TIME_UP.
        this.bDecide = true;
        step = STEP.DECIDE;
    }
}
