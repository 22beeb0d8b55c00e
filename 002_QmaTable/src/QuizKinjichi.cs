/*
 * A slider-based estimation quiz. Start loads a quiz through QuizSearch and reads the answer
 * value, the unit and the slider bounds from its XML node. It then moves the slider to chosen
 * values and records the handle x at each one, so MakeRange can size the three range bars. Update
 * runs a STEP state machine: IDLE waits, CHOOSING runs the quiz timer, HINT drops a labelled pin,
 * and JUDGE_TIME leads into JUDGE, which compares the slider value with the good band. iTryNum is
 * shared by hints and the judge pin, both as a count and as the index into obj1pPin.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Xml;

public class QuizKinjichi : QuizBase
{
	// ヒント回数
	public static int iTryMaxNum = 3;
	/// <summary>
	/// Counts pins placed and indexes obj1pPin. Hints are allowed only while it is below iTryMaxNum
	/// - 1, which keeps the last slot for the pin dropped at judge time. With 3, that gives two
	/// hints plus one judge pin.
	/// </summary>
	private int iTryNum = 0; // ヒント使用回数
	/// <summary>
	/// Set only by OKButton. JUDGE can return CORRECT only when this is true, so a slider left
	/// inside the band at time-up is not counted as correct.
	/// </summary>
	private bool bDecide = false;

	// スライダー
	private GameObject objSlider = null;
	//　金持ち金額表示テキスト
	private GameObject objKinjichiValue = null;
	//　プラス通貨単位テキスト
	private GameObject objPlusText = null;
	// マイナス通貨単位テキスト
	private GameObject objMinusText = null;

	//　ヒントボタン親オブジェクト
	private GameObject HintBtnParent = null;
	// ヒントボタン
	private GameObject HintBtn = null;
	//　OKボタン
	private GameObject OKBtn = null;

	// ピン
	private GameObject[] obj1pPin;

	/// <summary>
	/// Each percentage is the full width of a band as a fraction of the answer, and half of it is
	/// applied on each side of the answer.
	/// </summary>
	[Header("Quiz Kinjichi")]
	public float fVeryVeryNearPer = 0.01f;
	public float fVeryNearPer = 0.05f;
	public float fNearPer = 0.09f;
	private GameObject objRangeExcellent = null;
	private GameObject objRangeCool = null;
	private GameObject objRangeGood = null;
	/// <summary>
	/// Half-widths in slider units, computed in SetChoiceBtn.
	/// </summary>
	private int iCorrectRangeValue;
	private int iCoolRangeValue;
	private int iGoodRangeValue;
	private int iMinValue = 1000;
	private float fMinVPosx;
	private int iMaxValue = 2000;
	private float fMaxVPosx;
	private float fVPosy;
	private float fAnsVPosx;
	/// <summary>
	/// Not a 2D position: x is the handle x at answer + half-width, and y is the handle x at answer
	/// - half-width.
	/// </summary>
	private Vector2 fExcellentVPos;
	private Vector2 fCoolVPos;
	private Vector2 fGoodVPos;
	private int iAnsValue;
	private string iAnsUnit;
	//--------------------------------------------------

	STEP step = STEP.IDLE;

	// Use this for initialization
	void Start()
	{
		QuizSearch search = QuizSearch.Instance;
		search.InitializeChouKinjichi( 1 );
		SetGenre( search.GetGenre() );

		search.SetQuizType( QmaEnums.QuizType.Yontaku );
		TextAsset textAsset = search.Search();
		nodeQuiz = search.Load( textAsset );

		SetQuizID( search.GetQuizID() );
		LoadQuizText();

		SetChoiceBtn( nodeQuiz );

		// Must follow SetChoiceBtn, which records the handle positions MakeRange uses.
		MakeRange();

		// Input stays off until the IDLE delay has passed.
		SetBtnEnable( false );

		//DEBUG
		objCorrectBtn.GetComponent<Button>().onClick.AddListener(() => SetDebugAnswer());
		objWrongBtn.GetComponent<Button>().onClick.AddListener(() => SetDebugAnswerWrong());
	}

	// Update is called once per frame
	void Update()
	{
		DebugMode();
		// スライダー場所チェック
		CheckChoiceStatus();

		switch(step)
		{
			case STEP.IDLE:
				genericTimer += Time.deltaTime;

				// After a hint, HINT resets genericTimer and returns here, so the 0.5 s pause and
				// start sound repeat before input is enabled again.
				if( genericTimer >= 0.5f )
				{
					SoundPlayer.PlaySe( "SD_START" );

					SetBtnEnable( true );

					bIsStopQuizText = false;
					step = STEP.CHOOSING;
				}
				break;

			case STEP.CHOOSING:
				// 選択	
				if( QuizTimer() == true )
				{
					step = STEP.JUDGE_TIME;
				}
				break;

			case STEP.HINT:
				// iTryNum is checked before MakePin increments it and rechecked below with the new
				// count. With max 3: hint one uses pin 0 and sets iTryNum to 1, hint two uses pin
				// 1 and sets it to 2, and then the hint button is hidden.
				if( iTryNum < ( iTryMaxNum - 1 ) )
				{
					// ピン追加
					MakePin();

					genericTimer = 0f;
					step = STEP.IDLE;

				}

				// ヒントボタン表示制御
				if( iTryNum >= ( iTryMaxNum - 1 ) )
				{
					HintBtnParent.SetActive( false );
				}
				break;

			case STEP.DECIDE:
				break;

			case STEP.JUDGE_TIME:
				// Disables input every frame of the wait, which lasts waitTime.
				SetBtnEnable( false );

				judgeTime += Time.deltaTime;
				if( judgeTime >= waitTime )
				{
					judgeTime = 0f;
					step = STEP.JUDGE;
				}
				break;

			case STEP.JUDGE:
				objRangeExcellent.SetActive( true );
				objRangeCool.SetActive( true );
				objRangeGood.SetActive( true );

				// ピン追加
				MakePin();

				int curvalue = (int)objSlider.GetComponent<Slider>().value;
				
				// Only the good band decides correctness. For answer 1000, iGoodRangeValue is 45,
				// so 955 to 1045 passes. A decided answer is checked before time-up.
				if( bDecide == true && iAnsValue - iGoodRangeValue <= curvalue && iAnsValue + iGoodRangeValue >= curvalue )
				{
					objAnsBox.SetActive( true );
					jJudge = JUDGE.CORRECT;
					PlayJudge( JUDGE.CORRECT );
					step = STEP.JUDGE_ANIM;
				}
				else if( bIsTimeup == true )
				{
					objAnsBox.SetActive( true );
					jJudge = JUDGE.TIME_UP;
					PlayJudge( JUDGE.TIME_UP );
					step = STEP.JUDGE_ANIM;
				}
				else
				{
					objAnsBox.SetActive( true );
					jJudge = JUDGE.WRONG;
					PlayJudge( JUDGE.WRONG );
					step = STEP.JUDGE_ANIM;
				}
				break;

			case STEP.JUDGE_ANIM:
				if( IsJudgePlaying() == true )
				{
					step = STEP.OUT_ANIM;
				}
				break;

			case STEP.OUT_ANIM:
				step = STEP.END;
				break;

			case STEP.END:
				// END stays the final state and sets the flag on every frame.
				bIsQuizEnd = true;
				break;
		}
	}

	/// <summary>
	/// 選択肢ボタンのテキストなどを設定する
	/// </summary>
	/// <param name="nodeQuiz"></param>
	/// <returns></returns>
	private bool SetChoiceBtn( XmlNode nodeQuiz )
	{
		// Returns before any UI field is looked up, so they all stay null.
		if( nodeQuiz == null )
		{
			return false;
		}

		// Expects at least two answer nodes: the first is an integer value and the second is the
		// unit text. int.Parse throws on a non-integer.
		XmlNodeList nodes = nodeQuiz.SelectNodes( "answer" );
		iAnsValue= int.Parse( nodes[ 0 ].InnerText );
		iAnsUnit = nodes[ 1 ].InnerText;
		textAnswer.text =  iAnsValue + iAnsUnit;

		objAnsBox.SetActive( false );

		XmlNodeList distnodes = nodeQuiz.SelectNodes( "disttext" );
		// disttext nodes give the slider minimum, then the maximum.
		iMinValue = int.Parse( distnodes[ 0 ].InnerText );
		iMaxValue = int.Parse( distnodes[ 1 ].InnerText );

		GameObject Kinjichi = GameObject.Find( "KinjichiUI/Kinjichi" );

		// The array has iTryMaxNum slots, but exactly indices 0 to 2 are filled below.
		obj1pPin = new GameObject[ iTryMaxNum ];
		obj1pPin[ 0 ] = GameObject.Find( "1pPin" );
		// Renamed so a later Find for the template name no longer matches it.
		obj1pPin[ 0 ].name = "1pPin1";

		obj1pPin[ 1 ] = Instantiate( obj1pPin[ 0 ] );
		obj1pPin[ 1 ].transform.SetParent( Kinjichi.transform, false );
		obj1pPin[ 1 ].name = "1pPin2";

		obj1pPin[ 2 ] = Instantiate( obj1pPin[ 0 ] );
		obj1pPin[ 2 ].transform.SetParent( Kinjichi.transform, false );
		obj1pPin[ 2 ].name = "1pPin3";

		obj1pPin[ 0 ].SetActive( false );
		obj1pPin[ 1 ].SetActive( false );
		obj1pPin[ 2 ].SetActive( false );

		// 金持ちスライダー
		objSlider = GameObject.Find( "KinjichiUI/Kinjichi/Slider" );

		// The bounds are set before any value, because the Slider clamps its value to the current
		// range.
		objSlider.GetComponent<Slider>().minValue = iMinValue;
		objSlider.GetComponent<Slider>().maxValue = iMaxValue;
		objSlider.GetComponent<Slider>().value = iAnsValue;
		// Each handle x below is read right after assigning a value.
		fAnsVPosx = objSlider.GetComponent<Slider>().handleRect.localPosition.x;

		//SliderValue算出
		iCorrectRangeValue = ( int )( iAnsValue * fVeryVeryNearPer / 2 );
		objSlider.GetComponent<Slider>().value = iAnsValue + iCorrectRangeValue;
		fExcellentVPos.x = objSlider.GetComponent<Slider>().handleRect.localPosition.x;
		objSlider.GetComponent<Slider>().value = iAnsValue - iCorrectRangeValue;
		fExcellentVPos.y = objSlider.GetComponent<Slider>().handleRect.localPosition.x;

		iCoolRangeValue = ( int )( iAnsValue * fVeryNearPer / 2 );
		objSlider.GetComponent<Slider>().value = iAnsValue + iCoolRangeValue;
		fCoolVPos.x = objSlider.GetComponent<Slider>().handleRect.localPosition.x;
		objSlider.GetComponent<Slider>().value = iAnsValue - iCoolRangeValue;
		fCoolVPos.y = objSlider.GetComponent<Slider>().handleRect.localPosition.x;

		iGoodRangeValue = ( int )( iAnsValue * fNearPer / 2 );
		objSlider.GetComponent<Slider>().value = iAnsValue + iGoodRangeValue;
		fGoodVPos.x = objSlider.GetComponent<Slider>().handleRect.localPosition.x;
		objSlider.GetComponent<Slider>().value = iAnsValue - iGoodRangeValue;
		fGoodVPos.y = objSlider.GetComponent<Slider>().handleRect.localPosition.x;

		objSlider.GetComponent<Slider>().value = iMinValue;
		fMinVPosx = objSlider.GetComponent<Slider>().handleRect.localPosition.x;
		objSlider.GetComponent<Slider>().value = iMaxValue;
		fMaxVPosx = objSlider.GetComponent<Slider>().handleRect.localPosition.x;
		// Leaves the slider at the midpoint using integer division, so bounds 1000 and 2000 give
		// 1500.
		objSlider.GetComponent<Slider>().value = ( iMaxValue - iMinValue ) / 2 + iMinValue;
		fVPosy = objSlider.GetComponent<Slider>().handleRect.localPosition.y;

		objPlusText = GameObject.Find( "KinjichiUI/Kinjichi/PlusText" );
		objPlusText.GetComponent<Text>().text = iMaxValue.ToString();

		objMinusText = GameObject.Find( "KinjichiUI/Kinjichi/MinusText" );
		objMinusText.GetComponent<Text>().text = iMinValue.ToString();

		//　スライダーの値
		objKinjichiValue = GameObject.Find( "KinjichiUI/Kinjichi/KinjichiText" );
		objKinjichiValue.GetComponent<Text>().text = objSlider.GetComponent<Slider>().value.ToString() + iAnsUnit;

		//　ヒントボタン
		HintBtnParent = GameObject.Find( "Kinjichi/HintButton" );
		HintBtn = GameObject.Find( "HintButton/HintButton" );
		HintBtn.GetComponent<Button>().onClick.AddListener( () => HintButton() );

		// ヒント回数表示
		HintBtn.GetComponentInChildren<Text>().text = "ヒントあと" + ( iTryMaxNum - 1 - iTryNum ) + "回";

		//　OKボタン
		OKBtn = GameObject.Find( "OKButton" );
		OKBtn.GetComponent<Button>().onClick.AddListener( () => OKButton() );

		return true;
	}

	/// <summary>
	/// Centres each bar on the answer's handle x and sets its width to the x-span of its band, then
	/// hides it until JUDGE.
	/// </summary>
	private void MakeRange()
	{
		//EXCELLENT
		objRangeExcellent = GameObject.Find( "range_excelent" );
		objRangeExcellent.transform.localPosition = new Vector3( fAnsVPosx, objRangeExcellent.transform.localPosition.y, 0 );
		objRangeExcellent.GetComponent<RectTransform>().sizeDelta = new Vector2( fExcellentVPos.x - fExcellentVPos.y, objRangeExcellent.GetComponent<RectTransform>().sizeDelta.y );
		objRangeExcellent.SetActive( false );

		//VERYNEAR
		objRangeCool = GameObject.Find( "range_cool" );
		objRangeCool.transform.localPosition = new Vector3( fAnsVPosx, objRangeCool.transform.localPosition.y, 0 );
		objRangeCool.GetComponent<RectTransform>().sizeDelta = new Vector2( fCoolVPos.x - fCoolVPos.y, objRangeCool.GetComponent<RectTransform>().sizeDelta.y );
		objRangeCool.SetActive( false );

		//GOOD
		objRangeGood = GameObject.Find( "range_good" );
		objRangeGood.transform.localPosition = new Vector3( fAnsVPosx, objRangeGood.transform.localPosition.y, 0 );
		objRangeGood.GetComponent<RectTransform>().sizeDelta = new Vector2( fGoodVPos.x - fGoodVPos.y, objRangeGood.GetComponent<RectTransform>().sizeDelta.y );
		objRangeGood.SetActive( false );
	}

	/// <summary>
	/// Pin x follows the slider handle while its own y is kept. After placing the pin, it advances
	/// iTryNum and refreshes the hint label.
	/// </summary>
	void MakePin()
	{
		int curvalue = ( int )objSlider.GetComponent<Slider>().value;

		// The bands are nested (excellent inside cool inside good), so the narrowest is tested
		// first. The excellent and cool cases set the same label.
		if( iAnsValue - iCorrectRangeValue <= curvalue && iAnsValue + iCorrectRangeValue >= curvalue )
		{
			Vector3 setpos = new Vector3( objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[ iTryNum ].transform.localPosition.y, 0 );
			obj1pPin[ iTryNum ].transform.localPosition = (setpos);
			obj1pPin[ iTryNum ].GetComponentInChildren<Text>().text = "超近い！";
			obj1pPin[ iTryNum ].SetActive( true );
		}
		else if( iAnsValue - iCoolRangeValue <= curvalue && iAnsValue + iCoolRangeValue >= curvalue )
		{
			Vector3 setpos = new Vector3( objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[ iTryNum ].transform.localPosition.y, 0 );
			obj1pPin[ iTryNum ].transform.localPosition = ( setpos );
			obj1pPin[ iTryNum ].GetComponentInChildren<Text>().text = "超近い！";
			obj1pPin[ iTryNum ].SetActive( true );
		}
		else if( iAnsValue - iGoodRangeValue <= curvalue && iAnsValue + iGoodRangeValue >= curvalue )
		{
			Vector3 setpos = new Vector3( objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[ iTryNum ].transform.localPosition.y, 0 );
			obj1pPin[ iTryNum ].transform.localPosition = ( setpos );
			obj1pPin[ iTryNum ].GetComponentInChildren<Text>().text = "近い！";
			obj1pPin[ iTryNum ].SetActive( true );
		}
		else
		{
			Vector3 setpos = new Vector3( objSlider.GetComponent<Slider>().handleRect.localPosition.x, obj1pPin[ iTryNum ].transform.localPosition.y, 0 );
			obj1pPin[ iTryNum ].transform.localPosition = ( setpos );
			obj1pPin[ iTryNum ].GetComponentInChildren<Text>().text = "遠い！！";
			obj1pPin[ iTryNum ].SetActive( true );
		}

		iTryNum += 1;

		// ヒント回数表示
		HintBtn.GetComponentInChildren<Text>().text = "ヒントあと" + ( iTryMaxNum - 1 - iTryNum ) + "回";
	}

	/// <summary>
	/// スライダー場所チェック
	/// </summary>
	private void CheckChoiceStatus()
	{
		//　スライダーの値
		objKinjichiValue.GetComponent<Text>().text = objSlider.GetComponent<Slider>().value.ToString() + iAnsUnit;
	}

	/// <summary>
	/// ヒントボタンがクリックされた時
	/// </summary>
	private void HintButton( )
	{
		// ヒント
		if( step != STEP.CHOOSING || iTryNum >= ( iTryMaxNum - 1 ) )
		{
			return;
		}
		step = STEP.HINT;

	}

	/// <summary>
	/// OKボタンがクリックされた時
	/// </summary>
	private void OKButton( )
	{
		// OK
		bDecide = true;
		step = STEP.JUDGE_TIME;
	}

	/// <summary>
	/// 回答状態にする
	/// </summary>
	public void SetDebugAnswer()
	{
		// 回答
		objSlider.GetComponent<Slider>().value = iAnsValue;
		step = STEP.JUDGE;
	}

	/// <summary>
	/// 回答状態にする
	/// </summary>
	public void SetDebugAnswerWrong()
	{
		// 回答
		objSlider.GetComponent<Slider>().value = 0;
		step = STEP.JUDGE;
	}

	/// <summary>
	/// ボタンの有効無効を設定する
	/// </summary>
	/// <param name="is_enable"></param>
	private void SetBtnEnable(bool is_enable)
	{
		// The hint button is not included here; it is hidden through HintBtnParent instead.
		OKBtn.GetComponent<Button>().interactable = is_enable;
		objSlider.GetComponent<Slider>().interactable = is_enable;
	}
}
