/*
 * Runs one round of a number-guessing quiz in which the player drags a slider toward a numeric
 * answer. Start loads a random question. SetChoiceBtn then reads the answer, unit and slider
 * bounds, clones the guess pins, and turns the answer bands into handle x positions, which
 * MakeRange uses to size three hidden range bars. Update drives a step machine: IDLE waits half a
 * second, CHOOSING runs the timer, and HINT drops a pin that rates the current guess, followed by
 * JUDGE_TIME, JUDGE, JUDGE_ANIM, OUT_ANIM and END. The OK and hint buttons only change the step,
 * and Update, MakePin and the debug handlers share iTryNum and the slider value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class QuizKinjichiMulti : QuizBase
{
    /// <summary>
    /// Number of pins and the length of obj1pPin. It is static, so every instance shares one value.
    /// With 3, the player gets at most two hint pins and the third is kept for the final answer.
    /// </summary>
    public static int            iTryMaxNum = 3;
    [Header("Quiz Kinjichi Multi")]
    public float                  fVeryVeryNearPer = 0.01f;
    public float                  fVeryNearPer = 0.05f;
    public float                  fNearPer = 0.09f;

    /// <summary>
    /// Index of the next pin to place. MakePin uses it and then increments it, and the HINT step
    /// compares it with iTryMaxNum-1.
    /// </summary>
    private int                  iTryNum;

    private GameObject            objSlider;
    private GameObject            objKinjichiValue;
    private GameObject            objPlusText, objMinusText;
    private GameObject            HintBtnParent, HintBtn;
    private GameObject            OKBtn;
    private GameObject[]          obj1pPin;
    private GameObject            objRangeExcellent,objRangeCool,objRangeGood;

    private int                  iMinValue = 1000;
    private int                  iMaxValue = 2000;
    /// <summary>
    /// Half-widths in answer units, computed in SetChoiceBtn. The JUDGE step uses only
    /// iGoodRangeValue, while MakePin uses all three to choose a pin label.
    /// </summary>
    private int                  iCorrectRangeValue;
    private int                  iCoolRangeValue;
    private int                  iGoodRangeValue;
    private float                 fMinVPosx, fMaxVPosx;
    private float                 fVPosy;
    private float                 fAnsVPosx;
    /// <summary>
    /// x holds the handle's local x at answer plus the half-width and y holds it at answer minus
    /// the half-width, so x - y is the pixel width that MakeRange gives the band.
    /// </summary>
    private Vector2              fExcellentVPos;
    private Vector2              fCoolVPos;
    private Vector2              fGoodVPos;

    private int                  iAnsValue;
    private string               iAnsUnit;

    private STEP step = STEP.IDLE;
    /*---------------------------------------------------------------------------------
        Unity関数
    ---------------------------------------------------------------------------------*/

    // Use this for initialization
    void Start () {
        // ランダムに問題を選択し、表示する
        QuizSearch search = QuizSearch.Instance;
        search.InitializeChouKinjichi(1);
        SetGenre(search.GetGenre());
        search.SetQuizType(QmaEnums.QuizType.Yontaku);
        TextAsset quizFileAsset = search.Search();
        nodeQuiz = search.Load(quizFileAsset);
        SetQuizID(search.GetQuizID());
        LoadQuizText();             // 問題文セット
        SetChoiceBtn(nodeQuiz);     // 正答とスライダーをセット
        // MakeRange needs the positions SetChoiceBtn stored, and SetBtnEnable needs the OK button
        // and slider it found, so both must come after it.
        MakeRange();

        SetBtnEnable(false);

        //デバッグ用ボタンを処理に登録
        objCorrectBtn.GetComponent<Button>().onClick.AddListener(SetDebugAnswer);
        objWrongBtn.GetComponent<Button>().onClick.AddListener(SetDebugAnswerWrong);
    }

    void Update () {
        // CheckChoiceStatus runs every frame in every step, so the value label follows the slider
        // even while the slider is locked.
        DebugMode();
        CheckChoiceStatus();

        switch(step){
        case STEP.IDLE:
            // The HINT step zeroes genericTimer before returning here, so after each hint the
            // start sound plays again and input stays locked for another 0.5 seconds.
            genericTimer += Time.deltaTime;
            if (genericTimer >= 0.5f){
                SoundPlayer.PlaySe("SD_START");

                SetBtnEnable(true);
                bIsStopQuizText = false;
                step = STEP.CHOOSING;
            }
            break;
        case STEP.CHOOSING:            // 回答中
            if (QuizTimer()) {
                step = STEP.JUDGE_TIME;
            }
            break;
        case STEP.HINT:
            // With iTryMaxNum 3, the first hint places pin 0 and makes iTryNum 1. The second hint
            // places pin 1 and makes it 2, and the check below then hides the hint button in the
            // same frame, leaving pin 2 for the judgement.
            if (iTryNum < iTryMaxNum-1){
                MakePin();
                genericTimer = 0.0f;
                step = STEP.IDLE;
            }
            if (iTryNum >= iTryMaxNum-1){
                HintBtnParent.SetActive(false);
            }
            break;
        case STEP.DECIDE:
            break;
        case STEP.JUDGE_TIME: // 判定までの待ち時間
            SetBtnEnable(false);
            judgeTime += Time.deltaTime;
            if (judgeTime >= waitTime) {
                judgeTime = 0.0f;
                step = STEP.JUDGE;
            }
            break;
        case STEP.JUDGE:    // 正誤判定
            {
                // The whole JUDGE case runs in a single frame. It reveals the bands, places the
                // final pin for the submitted value and moves on to JUDGE_ANIM in every branch.
                objRangeExcellent.SetActive(true);
                objRangeCool.SetActive(true);
                objRangeGood.SetActive(true);
                MakePin();
                int iPlayerValue = (int)objSlider.GetComponent<Slider>().value;
                // A guess is correct when it lies within ±iGoodRangeValue of the answer, bounds
                // included, using the slider value truncated to int; answer 1000 accepts 955 to
                // 1045. This check comes before the time-up check, so a guess in range counts as
                // correct even after time runs out.
                if (iAnsValue - iGoodRangeValue <= iPlayerValue && iAnsValue + iGoodRangeValue >=iPlayerValue){
                    objAnsBox.SetActive(true);
	                jJudge = JUDGE.CORRECT;
                    // ○×の判定音再生
                    PlayJudge(QuizBase.JUDGE.CORRECT);
                    step = STEP.JUDGE_ANIM;
                }
                else if(bIsTimeup)
                {
                    objAnsBox.SetActive(true);
                    jJudge = JUDGE.TIME_UP;
                    PlayJudge(QuizBase.JUDGE.TIME_UP);

                    step = STEP.JUDGE_ANIM;
                }else{
                    objAnsBox.SetActive(true);
                    jJudge = JUDGE.WRONG;
                    PlayJudge(QuizBase.JUDGE.WRONG);

                    step = STEP.JUDGE_ANIM;
                }
                
            }
            break;
        case STEP.JUDGE_ANIM:
            if (IsJudgePlaying()){
                step = STEP.OUT_ANIM;
            }
            break;
        case STEP.OUT_ANIM:
            step = STEP.END;
            break;


        case STEP.END:
            // END is terminal and keeps setting bIsQuizEnd on every later frame.
            bIsQuizEnd = true;
            break;
        default:
            break;
        }
    }


    //正答とスライダーの範囲を決める
    bool SetChoiceBtn(XmlNode nodeQuiz){
        if(nodeQuiz == null){
            return false;
        }
        // int.Parse throws on text that is not a whole number, and a node that is missing fails
        // when its InnerText is read. disttext1 and disttext2 become the slider's lower and upper
        // bounds.
        iAnsValue = int.Parse(nodeQuiz.SelectSingleNode("answer1").InnerText);
        iAnsUnit =          nodeQuiz.SelectSingleNode("answer2").InnerText;
        // The answer text is prepared now, but its box stays hidden until JUDGE shows it.
        textAnswer.text = iAnsValue.ToString() + iAnsUnit;
        objAnsBox.SetActive(false);

        iMinValue = int.Parse(nodeQuiz.SelectSingleNode("disttext1").InnerText);
        iMaxValue = int.Parse(nodeQuiz.SelectSingleNode("disttext2").InnerText);

        GameObject objKinjichi = GameObject.Find("KinjichiUI/Kinjichi");

        //ピンの生成
        obj1pPin = new GameObject[iTryMaxNum];
        
        // The scene's 1pPin becomes pin 0, and two clones are parented under Kinjichi without
        // keeping their world position. The three assignments fill indices 0 to 2, so iTryMaxNum
        // must be at least 3. All pins start hidden until MakePin places them.
        obj1pPin[0] = GameObject.Find("1pPin");
        obj1pPin[0].name = "1pPin1";
        obj1pPin[1] = Instantiate<GameObject>(obj1pPin[0]); 
        obj1pPin[1].transform.SetParent(objKinjichi.transform,false);
        obj1pPin[1].name = "1pPin2";
        obj1pPin[2] = Instantiate<GameObject>(obj1pPin[0]); 
        obj1pPin[2].transform.SetParent(objKinjichi.transform,false);
        obj1pPin[2].name = "1pPin3";
        obj1pPin[0].SetActive(false);
        obj1pPin[1].SetActive(false);
        obj1pPin[2].SetActive(false);

        //スライダーに最大最低値の設定
        objSlider = GameObject.Find("KinjichiUI/Kinjichi/Slider");
        // The bounds go in first because the slider clamps each value assigned below to this
        // range. An answer outside the range therefore maps to an end of the bar.
        objSlider.GetComponent<Slider>().minValue = iMinValue;
        objSlider.GetComponent<Slider>().maxValue = iMaxValue;

        //正解ポイントの取得
        objSlider.GetComponent<Slider>().value = iAnsValue;
        fAnsVPosx =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        
        //ものすごく近いポイント
        iCorrectRangeValue = (int)(iAnsValue * fVeryVeryNearPer/2);
        objSlider.GetComponent<Slider>().value = iAnsValue + iCorrectRangeValue;
        fExcellentVPos.x =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        objSlider.GetComponent<Slider>().value = iAnsValue - iCorrectRangeValue;
        fExcellentVPos.y =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;

        //かなり近いポイント
        iCoolRangeValue = (int)(iAnsValue * fVeryNearPer/2);
        objSlider.GetComponent<Slider>().value = iAnsValue + iCoolRangeValue;
        fCoolVPos.x =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        objSlider.GetComponent<Slider>().value = iAnsValue - iCoolRangeValue;
        fCoolVPos.y =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;

        //近いポイント
        iGoodRangeValue = (int)(iAnsValue * fNearPer/2);
        objSlider.GetComponent<Slider>().value = iAnsValue + iGoodRangeValue;
        fGoodVPos.x =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        objSlider.GetComponent<Slider>().value = iAnsValue - iGoodRangeValue;
        fGoodVPos.y =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;

        //最低、最大、下線用横ポイント
        objSlider.GetComponent<Slider>().value = iMinValue;
        fMinVPosx =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        objSlider.GetComponent<Slider>().value = iMaxValue;
        fMaxVPosx =  objSlider.GetComponent<Slider>().handleRect.localPosition.x;
        //最低、最大、下線用縦ポイント
        objSlider.GetComponent<Slider>().value = iMinValue + (iMaxValue - iMinValue)/2;
        fVPosy =  objSlider.GetComponent<Slider>().handleRect.localPosition.y;
        
        //最小最大テキストの設定
        objPlusText = GameObject.Find("KinjichiUI/Kinjichi/PlusText");
        objMinusText = GameObject.Find("KinjichiUI/Kinjichi/MinusText");
        objPlusText.GetComponent<Text>().text = iMaxValue.ToString();
        objMinusText.GetComponent<Text>().text = iMinValue.ToString();

        //近い度合表示の設定
        objKinjichiValue = GameObject.Find("KinjichiUI/Kinjichi/KinjichiText");
        objKinjichiValue.GetComponent<Text>().text = objSlider.GetComponent<Slider>().value.ToString() + iAnsUnit;

        //ヒントボタン
        HintBtnParent = GameObject.Find("Kinjichi/HintButton");
        HintBtn = GameObject.Find("HintButton/HintButton");
        HintBtn.GetComponent<Button>().onClick.AddListener(HintButton);
        //OKボタン
        OKBtn = GameObject.Find("OKButton");
        OKBtn.GetComponent<Button>().onClick.AddListener(OKButton);

        return true;
    }


    private void MakeRange(){
        objRangeExcellent = GameObject.Find("range_excelent");
        objRangeExcellent.transform.localPosition = new Vector3(fAnsVPosx, objRangeExcellent.transform.localPosition.y, 0.0f);
        // Each band is centred on the answer's handle x and given the band's pixel width, while
        // keeping its own y and height. All three stay hidden until the JUDGE step.
        objRangeExcellent.GetComponent<RectTransform>().sizeDelta = new Vector2(fExcellentVPos.x - fExcellentVPos.y,objRangeExcellent.GetComponent<RectTransform>().sizeDelta.y);
        objRangeExcellent.SetActive(false);

        objRangeCool = GameObject.Find("range_cool");
        objRangeCool.transform.localPosition = new Vector3(fAnsVPosx, objRangeCool.transform.localPosition.y, 0.0f);
        objRangeCool.GetComponent<RectTransform>().sizeDelta = new Vector2(fCoolVPos.x - fCoolVPos.y,objRangeCool.GetComponent<RectTransform>().sizeDelta.y);
        objRangeCool.SetActive(false);

        objRangeGood = GameObject.Find("range_good");
        objRangeGood.transform.localPosition = new Vector3(fAnsVPosx, objRangeGood.transform.localPosition.y, 0.0f);
        objRangeGood.GetComponent<RectTransform>().sizeDelta = new Vector2(fGoodVPos.x - fGoodVPos.y,objRangeGood.GetComponent<RectTransform>().sizeDelta.y);
        objRangeGood.SetActive(false);
    }
    //ピンを刺す
    private void MakePin(){
        int iPlayerValue = (int)objSlider.GetComponent<Slider>().value;
        // The checks run from the tightest band to the widest and the first match wins. With
        // answer 1000, a guess of 1030 misses ±5 and ±25, falls inside ±45 and is labelled 近い！.
        if (iAnsValue - iCorrectRangeValue <= iPlayerValue && iAnsValue + iCorrectRangeValue >=iPlayerValue){
            // Each pin takes the handle's current x but keeps its own y, so the pins line up along
            // the bar.
            Vector3 Vpos = new Vector3(objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[iTryNum].transform.localPosition.y, 0.0f);
            obj1pPin[iTryNum].transform.localPosition = Vpos;
            obj1pPin[iTryNum].GetComponentInChildren<Text>().text = "超近い！";
            obj1pPin[iTryNum].SetActive(true);
        }else if (iAnsValue - iCoolRangeValue <= iPlayerValue && iAnsValue + iCoolRangeValue >=iPlayerValue){
            Vector3 Vpos = new Vector3(objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[iTryNum].transform.localPosition.y, 0.0f);
            obj1pPin[iTryNum].transform.localPosition = Vpos;
            obj1pPin[iTryNum].GetComponentInChildren<Text>().text = "超近い！";
            obj1pPin[iTryNum].SetActive(true);
        }else if (iAnsValue - iGoodRangeValue <= iPlayerValue && iAnsValue + iGoodRangeValue >=iPlayerValue){
            Vector3 Vpos = new Vector3(objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[iTryNum].transform.localPosition.y, 0.0f);
            obj1pPin[iTryNum].transform.localPosition = Vpos;
            obj1pPin[iTryNum].GetComponentInChildren<Text>().text = "近い！";
            obj1pPin[iTryNum].SetActive(true);
        }else{
            Vector3 Vpos = new Vector3(objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[iTryNum].transform.localPosition.y, 0.0f);
            obj1pPin[iTryNum].transform.localPosition = Vpos;
            obj1pPin[iTryNum].GetComponentInChildren<Text>().text = "遠い！！";
            obj1pPin[iTryNum].SetActive(true);
        }

        // The increment happens whatever the band, so each call uses the next pin in obj1pPin.
        iTryNum++;
    }

    //スライダーにあわせて近い度を調整
    private void CheckChoiceStatus(){
        objKinjichiValue.GetComponent<Text>().text = objSlider.GetComponent<Slider>().value.ToString() + iAnsUnit;
    }

    private void HintButton(){
        // Hints count only while choosing, so presses during the IDLE wait or after submitting are
        // ignored.
        if (step != STEP.CHOOSING) return;
        step = STEP.HINT;
    }

    private void OKButton(){
        // Submitting skips the rest of the timer and goes straight to the judging wait.
        step = STEP.JUDGE_TIME;

    }

    public void SetDebugAnswer()//正解したQuiz
    {
        objSlider.GetComponent<Slider>().value = iAnsValue;
        // Both debug handlers skip the JUDGE_TIME wait, so judging happens on the next Update.
        step = STEP.JUDGE;
    }
    public void SetDebugAnswerWrong()//不正解Quiz
    {
        // The slider clamps 0 up to iMinValue, so the wrong answer judged is the lower bound.
        objSlider.GetComponent<Slider>().value = 0;
        step = STEP.JUDGE;

    }

    /// <summary>
    /// ボタンの使用を可能/不可能 を設定
    /// </summary>
    private void SetBtnEnable(bool is_enable)
    {
        // The hint button is not included here; it is controlled by HintButton's step check and by
        // hiding its parent.
        OKBtn.GetComponent<Button>().interactable = is_enable;
        objSlider.GetComponent<Slider>().interactable = is_enable;
    }
}
