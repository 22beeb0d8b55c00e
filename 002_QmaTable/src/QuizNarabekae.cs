/*
 * Runs a letter-reordering quiz in Unity. The answer string from the quiz XML becomes one button
 * per character, the letters are shuffled across the buttons, and the player rearranges them by
 * tap-tap swapping or by dragging; the letters are then read left to right and compared with the
 * answer. Update moves the quiz through its STEP states from intro to end, while EventTrigger
 * callbacks on each button feed PushAction, ReleaseAction and the drag handlers, which share the
 * mode, iPushIdx and touch fields. Each button index keeps its own resting slot in
 * vOriginLocalPos, so a swap exchanges slot entries, not array entries, until SortPosX re-orders
 * both arrays by x. Tap swaps, the hint and auto-solve queue a pair through SetSwapChoicesIndex,
 * and SwapChoicesStep animates it one frame at a time, but only while Update is in CHOOSING.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ならべかえクイズを制御するコンポーネント
/// </summary>
public class QuizNarabekae : QuizBase
{
	/// <summary>
	/// Capacity of objChoices and vOriginLocalPos. SetChoices writes one entry per answer
	/// character, so the answer must have at most this many characters. The two arrays are
	/// parallel: vOriginLocalPos[i] is the resting slot of the button at objChoices[i].
	/// </summary>
	private static int iQuizNarabekaeMaxLength = 9;

	/// <summary>ドラッグ中の優先度比較に使用するデータ</summary>
	private struct NarabekaeData
	{
		/// <summary>
		/// Pairs a button index with a distance; the two comparison methods below order such pairs
		/// by distance only.
		/// </summary>
		public int index { get; set; }

		public float distance { get; set; }
	}

	/// <summary>[デバッグ用]入れ替え対象の配列数</summary>
	private int iChoicesLength = 0;

	/// <summary>[デバッグ用]正解文字列</summary>
	private string strAnswerText = null;

	/// <summary>[デバッグ用]入れ替わりを決定するか</summary>
	private bool bDecide = false;

	/// <summary>[デバッグ用]入れ替わった結果は正誤か</summary>
	private bool bCorrect = false;

	/// <summary>[デバッグ用]入れ替わった結果は強制不正解か</summary>
	private bool bDebugWrong = false;

	/// <summary>ユーザー操作範囲の設定で使用するCanvasのcamera</summary>
	private GameObject objUICamera = null;

	/// <summary>現在の進行工程</summary>
	private QuizBase.STEP step = QuizBase.STEP.IDLE;
	#region UI
	/// <summary>ならべかえクイズの根幹UI</summary>
	[SerializeField, Header("Quiz Narabekae")]
	private GameObject objNarabekaeUI = null;

	/// <summary>入れ替え対象の配列オブジェクトの親</summary>
	[SerializeField]
	private GameObject objChoicesParent = null;

	/// <summary>入れ替え対象の配列オブジェクトのプレハブ</summary>
	[SerializeField]
	private GameObject objChoicesBtnPrefab = null;

	/// <summary>ガイドオブジェクトの親</summary>
	[SerializeField]
	private GameObject objGuideParent = null;

	/// <summary>ガイドオブジェクトのプレハブ</summary>
	[SerializeField]
	private GameObject objGuideBtnPrefab = null;

	/// <summary>決定ボタンのオブジェクト</summary>
	public GameObject objOkBtn = null;

	/// <summary>OKボタン</summary>
	private Animator animOkBtn = null;
	#endregion

	/// <summary>入れ替え対象の配列オブジェクト</summary>
	private GameObject[] objChoices = new GameObject[iQuizNarabekaeMaxLength];

	/// <summary>入れ替え対象のもともとのポジション</summary>
	private Vector3[] vOriginLocalPos = new Vector3[iQuizNarabekaeMaxLength];

	/// <summary>現在選択している要素の添え字。選択中が無ければ-1</summary>
	private int iPushIdx = -1;

	/// <summary>ドラッグ時の押された要素とタッチ位置の差</summary>
	private Vector3 pushOffset = new Vector3(0, 0, 0);

	/// <summary>x座標最小</summary>
	private float minDragX = 0;

	/// <summary>x座標最大</summary>
	private float maxDragX = 0;

	/// <summary>Key幅</summary>
	private float fKeyWidth = 0;

	/// <summary>Key高さ</summary>
	private float fKeyHeight = 0;

	/// <summary>まわされる閾値 大きいほど操作しやすい</summary>
	[Space(10), Header("入れ替わり閾値"), SerializeField, Range(1, 99)]
	public int iWidthRange = 35;

	/// <summary>選択したアイコンが浮く高さ</summary>
	[Header("選択中ボタンの高さ"), SerializeField]
	private float selectHeight = 20.0f;

	/// <summary>ボタンが入れ替わったときの上下移動の高さ</summary>
	[Header("入れ替わりアニメの高さ"), SerializeField]
	private float swapHeight = 20.0f;

	/// <summary>ボタンが入れ替わったときのアニメ時間</summary>
	[Header("ボタン入れ替わりアニメ時間"), SerializeField]
	private float swapTime = 0.12f;

	/// <summary>ボタンが入れ替わったときに上下移動するアニメ</summary>
	[Header("ボタン入れ替わりアニメ"), SerializeField]
	private AnimationCurve swapAnime = new AnimationCurve();

	/// <summary>ボタン操作が可能かどうか</summary>
	private bool bDragEnable = false;

	/// <summary>交換後の位置整理工程</summary>
	private enum SWAPSTEP
	{
		/// <summary>
		/// Nothing is queued; it waits for iSwap1 and iSwap2 to both be set.
		/// </summary>
		IDLE,
		/// <summary>
		/// Resets the swap timer and plays the swap sound, lasting one frame.
		/// </summary>
		INIT,
		/// <summary>
		/// Moves the pair toward each other's slots until swapTime has passed.
		/// </summary>
		SWAP,
		/// <summary>
		/// Clears the queued pair and makes SwapChoicesStep return true for this one frame.
		/// </summary>
		END
	}

	/// <summary>現在の交換工程</summary>
	private SWAPSTEP eSwapStep = SWAPSTEP.IDLE;

	/// <summary>交換工程の所要時間</summary>
	private float fSwapTime = 0.0f;

	/// <summary>[ゼッタイカイトウ]が呼ばれたかどうか</summary>
	private bool bIsZettaikaito = false;

	/// <summary>[ゼッタイカイトウ]でソートした数</summary>
	private int iSwapedCnt = 0;

	/// <summary>ロングタップと判定する時間</summary>
	[Header("ロングタップ時間"), SerializeField]
	private float longTapTime = 0.8f;

	/// <summary>タップカウント時間</summary>
	private float tapTime = 0;

	/// <summary>優先度アップ</summary>
	private readonly int priorityHi = 20;

	/// <summary>入れ替え対象1</summary>
	private int iSwap1 = -1;

	/// <summary>入れ替え対象2</summary>
	private int iSwap2 = -1;

	/// <summary>[カイトウ済]により選択不能になったインデックス</summary>
	private int iSwapedIndex = -1;

	#region Mode
	/// <summary>モード</summary>
	private Mode mode = Mode.NoOperation;

	/// <summary>モード</summary>
	private enum Mode
	{
		/// <summary>
		/// No button is selected.
		/// </summary>
		NoOperation,
		/// <summary>
		/// The pointer is down on the first button, which is raised; holding here long enough
		/// starts a drag.
		/// </summary>
		FirstTouch,
		/// <summary>
		/// The first button was released and stays raised, waiting for a second button to swap
		/// with.
		/// </summary>
		Touch,
		/// <summary>
		/// The pressed button follows the pointer and shifts other buttons as it crosses them.
		/// </summary>
		Drag
	}

	/// <summary>
	/// 最初にタッチしたオブジェクト
	/// </summary>
	private int numTouch = -1;

	/// <summary>
	/// 次にタッチしたオブジェクト
	/// </summary>
	private int numTouchSwap = -1;

	/// <summary>
	/// 次にタッチしたオブジェクトとの判定内にあるか
	/// </summary>
	private bool numTouchInArea = false;
	#endregion
	//-----------------引き上げた分

	//======================================================
	// 基本形(改変厳禁)
	//======================================================

	private void Start()
	{
		base.Start();
		// クイズの問題番号を指定する 

		QuizSearch qs = QuizSearch.Instance;

		// Uses the quiz already chosen in QuizSearch; null means none was chosen, and the fallback
		// searches for and loads a very easy ordering quiz with no genre.
		nodeQuiz = qs.GetQuizData();

		if (nodeQuiz == null)
		{
			qs.Initialize(QmaEnums.QuizGenre.Nongenre, QuizSearch.DIFFICULTY.VERY_EASY, QmaEnums.QuizType.Narabekae);

			TextAsset txtAsset = qs.Search();

			nodeQuiz = qs.Load(txtAsset);
		}

		// Genre and ID are read back from QuizSearch after either path, so they match the node in
		// use.
		SetGenre(qs.GetGenre());
		SetQuizID(qs.GetQuizID());

		// クイズ固有の共通テキストを構築 
		LoadQuizText();
		// ここから書く

		// UI Camera 取得
		objUICamera = GameObject.Find("UICamera");

		// UIカメラが見つからない場合は落とす
		if (objUICamera == null)
		{
			// Leaving here skips SetChoices and the OK animator lookup, so no buttons are built
			// and iChoicesLength stays 0.
			return;
		}

		// Buttons must exist before SetBtnEnable, which walks objChoices up to iChoicesLength.
		// They start disabled until the intro in Update ends.
		SetChoices(nodeQuiz);
		animOkBtn = objOkBtn.GetComponentInChildren<Animator>();

		// 操作を受け付けない
		SetBtnEnable(false);

		// ここまで

	}

	//======================================================
	// 基本形(改変厳禁)
	//======================================================

	/// <summary>
	/// OnEnableでは動きが停止しているらしい
	/// </summary>
	public void Reset()
	{
		// Fills the serialized references by looking up scene objects by name, so these names must
		// match the hierarchy.
		base.Reset();
		objNarabekaeUI = GameObject.Find("NarabekaeUI");
		objChoicesParent = GameObject.Find("NarabekaeUI/Choices");
		objChoicesBtnPrefab = GameObject.Find("ChoicesBtn");

		objOkBtn = GameObject.Find("OKBtn");
	}

	//======================================================
	// 基本形
	//======================================================

	private void Update()
	{
		DebugMode();

		// フェーズによって処理を分ける 
		switch (step)
		{
			case QuizBase.STEP.IDLE:  //イントロ 
				{
					// The intro waits 0.5 seconds of genericTimer, then opens the question text,
					// enables input and captures the slot layout once.
					genericTimer += Time.deltaTime;
					if (genericTimer >= 0.5f)
					{   //演出が終わったら 
						OpenQuizText();
						SoundPlayer.PlaySe("SD_START");

						SetBtnEnable(true);
						bIsStopQuizText = false;

						// HorizontalLayoutGroupを無効に変更
						objChoicesParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
						// ボタンが移動できる範囲を設定する
						for (int i = 0; i < iChoicesLength; ++i)
						{
							// The layout group is switched off first so buttons can be moved by
							// hand. The positions it last computed become each button's resting
							// slot, and the outermost slot x values bound dragging.
							vOriginLocalPos[i] = objChoices[i].transform.localPosition;
							if (i == 0)
							{
								minDragX = (float)vOriginLocalPos[i].x;
								maxDragX = (float)vOriginLocalPos[i].x;
							}
							else
							{
								minDragX = Mathf.Min(minDragX, (float)vOriginLocalPos[i].x);
								maxDragX = Mathf.Max(maxDragX, (float)vOriginLocalPos[i].x);
							}
						}

						// All buttons are clones of one prefab, so the first one's collision rect
						// gives the key size for all of them; its width scales the swap threshold
						// in DragAction.
						GameObject obj = objChoices[0].transform.Find("Button/collision").gameObject;
						RectTransform rt = obj.GetComponent<RectTransform>();
						Vector2 sizeOrigin = obj.GetComponent<RectTransform>().sizeDelta;

						fKeyWidth = rt.rect.width;
						fKeyHeight = rt.rect.height;

						step = STEP.CHOOSING;
					}
				}
				break;

			case QuizBase.STEP.CHOOSING:
				{
					// SwapChoicesStep must run every frame here; it returns true only in the frame
					// a queued swap finishes.
					genericTimer += Time.deltaTime;
					//１つ入れ替わり処理
					bool bSwapEnd = SwapChoicesStep();

					// Auto-solve works as a selection sort over the visible order. For position
					// iSwapedCnt it re-sorts the arrays by x, finds the first button at or after
					// that position holding the answer's letter there, and queues a swap; the next
					// position waits until that swap ends. For answer ABC shown as CAB: position 0
					// swaps with 1 (ACB), position 1 swaps with 2 (ABC), and position 2 pairs with
					// itself and ends without animation before SetOK.
					if (bIsZettaikaito)
					{
						// 入れ替わり処理が終了した
						if (bSwapEnd || iSwapedCnt == 0)
						{
							// An iSwapedCnt of 0 lets the first position start without waiting for
							// a swap to finish. Once every position is done, SetOK sets bDecide,
							// which the check below turns into DECIDE in the same frame.
							if (iChoicesLength > iSwapedCnt)
							{
								// ジャストなタイミングでソートする(非表示状態にする)
								SortPosX();

								// ソート済みのね
								int iFind = Find2String4Index(iSwapedCnt, iSwapedCnt);
								SetSwapChoicesIndex(iSwapedCnt, iFind);
								iSwapedCnt++;
							}
							else
							{
								// OKボタンを押下する
								SetOK();

								// OKボタンのアニメーションを行わせる
								animOkBtn.SetTrigger("Pressed");
							}

						}
					}
					else
					{
						// Input turned off by the hint comes back when its swap completes; this
						// branch also runs after tap swaps.
						if (bSwapEnd)
						{
							// 操作を受け付ける
							SetBtnEnable(true);
						}
					}


					// Ends choosing when QuizTimer() returns true or SetOK has set bDecide. A drag
					// in progress is closed first so every button sits on its slot before judging.
					if (QuizTimer() || bDecide)
					{   //回答したら 
						if (iPushIdx >= 0)
						{
							EndDragAction(iPushIdx);
						}
						step = STEP.DECIDE;
					}
				}
				break;

			case QuizBase.STEP.DECIDE:  //ボタン操作不可 
				// Input is locked before judging, and the auto-solve OK animation is switched to
				// its disabled state.
				bIsDecide = true;
				SetBtnEnable(false);

				if (bIsZettaikaito)
				{
					// OKボタンのアニメーションを行わせる
					animOkBtn.SetTrigger("Disabled");
				}

				step = STEP.JUDGE_TIME;
				break;

			case QuizBase.STEP.JUDGE_TIME:  // 効果音を鳴らすために少し待つ 
				// Waits waitTime seconds before judging.
				judgeTime += Time.deltaTime;
				if (judgeTime >= waitTime)
				{
					step = STEP.JUDGE;
				}
				break;

			case QuizBase.STEP.JUDGE:  // 正誤演出開始 
				bIsStopQuizText = false;
				objAnsBox.SetActive(true);

				// Correct takes priority. The time-up flag only matters when the answer is not
				// correct, and anything else counts as wrong.
				bool bAns = JudgeAnswer();
				if (bAns)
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

			case QuizBase.STEP.JUDGE_ANIM:  // 正誤演出終了待ち 
				// Moves on once IsJudgePlaying() returns true.
				if (IsJudgePlaying())
				{
					step = STEP.OUT_ANIM;
				}
				break;

			case QuizBase.STEP.OUT_ANIM:  // 退場演出 
				step = STEP.END;
				break;

			case QuizBase.STEP.END:   // クイズ終了 
				bIsQuizEnd = true;
				break;
		}

		// モードドラッグイベント（ロングTAP）
		if (mode == Mode.FirstTouch || (numTouchSwap == iPushIdx && iPushIdx > 0))
		{

			// Long press: tapTime grows while the first button is held (FirstTouch), or while the
			// swap candidate is the pressed button and its index is above 0. Past longTapTime (0.8
			// s by default) a drag starts even if the pointer has not moved. Any other frame
			// resets tapTime.
			tapTime += Time.deltaTime;

			if (tapTime > longTapTime)
			{
				DragStart(iPushIdx);
				mode = Mode.Drag;
			}
		}
		else
		{
			tapTime = 0;
		}
	}

	//======================================================
	// 問題固有 
	//======================================================

	/// <summary>
	/// 選択肢を生成する関数
	/// </summary>
	/// <param name="nodeQuiz"></param>
	private void SetChoices(XmlNode nodeQuiz)
	{
		// 見えなくてもいいや・・・
		objChoicesBtnPrefab.GetComponentInChildren<Text>().text = string.Empty;

		// クイズのデータ内の選択肢を設定
		var ansLists = nodeQuiz.SelectNodes("answer");
		// Only the first answer node is used. Its text is both the target string and the source of
		// the button letters; Length counts UTF-16 units, and each button gets one of them.
		string ansListsStr = ansLists[0].InnerText;

		// [デバッグ用]
		strAnswerText = ansListsStr;
		// 問題文を答えが見えるように設定する
		textAnswer.text = strAnswerText;
		// 答えの表示が見えないように設定する
		objAnsBox.SetActive(false);

		// 文字列の数を数える
		iChoicesLength = ansListsStr.Length;

		// クイズの解答を文字列 1文字 毎に分解する
		for (int i = 0; i < iChoicesLength; i++)
		{
			// Each button is a clone of the template, parented without keeping world position so
			// the layout group places it. Its index i is captured by all seven event handlers, so
			// each callback knows which button fired.
			objChoices[i] = Instantiate(objChoicesBtnPrefab);
			objChoices[i].transform.SetParent(objChoicesParent.transform, false);
			objChoices[i].GetComponentInChildren<Text>().text = ansListsStr.Substring(i, 1);
			objChoices[i].name = "ChoicesBtn" + i;

			// イベントを登録
			EventTrigger trigger = objChoices[i].GetComponentInChildren<EventTrigger>();
			AddButtonPushEvent(trigger, i);
			AddButtonReleaseEvent(trigger, i);
			AddButtonBeginDragEvent(trigger, i);
			AddButtonDragEvent(trigger, i);
			AddButtonEndDragEvent(trigger, i);
			AddButtonPointerEnterEvent(trigger, i);
			AddButtonPointerExitEvent(trigger, i);

			// 板のオブジェクトを作成し
			GameObject objGuide = Instantiate(objGuideBtnPrefab);
			// One guide plate is cloned per letter under the guide parent; it is not stored or
			// moved later.
			objGuide.transform.SetParent(objGuideParent.transform, false);
		}

		// アイコンの位置をランダムで入れ替える
		for (int i = 0; i < iChoicesLength * 2; i++)
		{
			// Shuffles with 2n random pair exchanges of button texts, so the objects and slots
			// stay put and only the letters move; 4 letters give 8 exchanges. Picking the same
			// index twice changes nothing, and the shuffled order can still equal the answer.
			int num1 = UnityEngine.Random.Range(0, iChoicesLength);
			int num2 = UnityEngine.Random.Range(0, iChoicesLength);

			// 該当アイコンの文字列を入れ替える
			string str = objChoices[num1].GetComponentInChildren<Text>().text;

			objChoices[num1].GetComponentInChildren<Text>().text = objChoices[num2].GetComponentInChildren<Text>().text;
			objChoices[num2].GetComponentInChildren<Text>().text = str;
		}

		// 一時的にならべかえボタンに使用しているオブジェクトを非アクティブにする
		objChoicesBtnPrefab.SetActive(false);
		// Both templates are hidden only after all clones exist, since cloning an inactive object
		// would give inactive clones.
		objGuideBtnPrefab.SetActive(false);

	}

	/// <summary>かいとうが正しいかを判定する関数</summary>
	private bool JudgeAnswer()
	{
		// デフォルト不正解
		bool bAns = false;

		// 正答判定のためにアニメーションによって整列した結果を反映
		SortPosX();

		// SortPosX above makes array order equal left-to-right order, so joining the texts in
		// index order gives the string the player sees.
		string strCollect = string.Empty;
		for (int i = 0; i < iChoicesLength; i++)
		{
			strCollect += objChoices[i].GetComponentInChildren<Text>().text;
		}

		// 出題したクイズの答えと照合
		if ((bDecide == true) && (strCollect == strAnswerText))
		{
			// 正解にする
			bAns = true;
		}

		// Debug flags override the comparison: bCorrect forces correct, otherwise bDebugWrong
		// forces wrong. Without them, a match counts only when bDecide is set, so a correct order
		// left in place when the timer ends is not accepted.
		if (bCorrect)
		{
			bAns = true;
		}
		else if (bDebugWrong)
		{
			bAns = false;
		}

		// The arranged string is passed to SetChoiceString before the per-letter animations start.
		SetChoiceString(strCollect);

		for (int i = 0; i < iChoicesLength; ++i)
		{
			Text txt = objChoices[i].GetComponentInChildren<Text>();
			// Each position is marked correct or wrong by its own letter, compared as text, so two
			// identical letters are interchangeable.
			if (strAnswerText.Substring(i, 1) == txt.text)
			{
				objChoices[i].GetComponentInChildren<Animator>().SetTrigger("correct");
			}
			else
			{
				objChoices[i].GetComponentInChildren<Animator>().SetTrigger("wrong");
			}
		}
		return bAns;
	}

	/// <summary>
	/// Confirms the arrangement. bDecide makes Update leave CHOOSING at its next check and is
	/// required for a correct result in JudgeAnswer; a magic-circle effect plays at the OK button.
	/// </summary>
	public void SetOK()
	{
		bDecide = true;
		PlayMagicCircle(objOkBtn.transform.position, true);
	}

	/// <summary>ボタンを押したときのイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonPushEvent(EventTrigger trigger, int num)
	{
		// 新規のエントリーを作成し
		EventTrigger.Entry listener = new EventTrigger.Entry();
		// Eventが発生したら何をするのか
		listener.eventID = EventTriggerType.PointerDown;
		// The lambda captures this call's num parameter, so each button's handler reports its own
		// index.
		listener.callback.AddListener((eventData) =>
		{
			PushAction(num);
		});
		// eventの配列に追加
		trigger.triggers.Add(listener);
	}

	/// <summary>prefab埋め込まれた変数の番号から、左から何番目に表示されているか</summary>
	private int CalcIndex(int num)
	{
		// Rank of button num's slot from the left, found by counting the other slots strictly to
		// its left. With slot x values -80, 0 and 80, the button resting at 80 gets 2. Equal x
		// values are not counted, so tied slots share a rank.
		float fOriginX = vOriginLocalPos[num].x;

		int iIndex = 0;
		for (int i = 0; i < iChoicesLength; ++i)
		{
			if (i != num)
			{
				// 自身と比較して、自分のほうが大きい数なら * 少しでも小さければこの段では対象外 *
				if (fOriginX > vOriginLocalPos[i].x)
				{
					iIndex++;
				}
			}
		}

		return iIndex;
	}

	/// <summary>ソート済みの添え字を取得する</summary>
	private int[] GetSortIndex()
	{
		// Returns button indices ordered by slot x ascending, using an exchange sort. With slot x
		// values [50, -50, 0] the result is [1, 2, 0], so result[rank] is the button at that rank,
		// the reverse lookup of CalcIndex.
		int[] iChoiceIndex = new int[iChoicesLength];

		for (int i = 0; i < iChoiceIndex.Length; ++i)
		{
			iChoiceIndex[i] = i;
		}
		// 基準を元にバブルソート
		for (int i = 0; i < iChoiceIndex.Length; i++)
		{
			for (int j = i + 1; j < iChoiceIndex.Length; j++)
			{
				float fValue1 = vOriginLocalPos[iChoiceIndex[i]].x;
				float fValue2 = vOriginLocalPos[iChoiceIndex[j]].x;

				if (fValue1 > fValue2)
				{
					int iSave = iChoiceIndex[i];
					iChoiceIndex[i] = iChoiceIndex[j];
					iChoiceIndex[j] = iSave;
				}
			}
		}

		return iChoiceIndex;
	}

	/// <summary>ドラッグアイコンを表示する</summary>
	/// <param name="num">配列の添字</param>
	/// <param name="bEnable">true : 表示 , false : 非表示</param>
	private void SetDragIcon(int num, bool bEnable)
	{
		// The drag marker is the child named Button/dragIcon on each button.
		GameObject objDragIcon = objChoices[num].transform.Find("Button/dragIcon").gameObject;
		// 表示状態を渡された状態に設定
		objDragIcon.SetActive(bEnable);
	}

	/// <summary>ボタンを押したときの処理</summary>
	private void PushAction(int num)
	{
		// Presses are ignored while SwapChoicesStep is past IDLE.
		if (eSwapStep != SWAPSTEP.IDLE)
		{
			return;
		}

		if (bDragEnable == true)
		{
			// A first press raises the button by selectHeight above its slot and stores it in
			// iPushIdx. pushOffset is measured from the raised position to the touch in UI
			// coordinates, so a later drag keeps the grab point under the finger.
			if (mode == Mode.NoOperation)
			{
				// 移動前の情報を保持
				mode = Mode.FirstTouch;
				objChoices[num].transform.localPosition = vOriginLocalPos[num] + new Vector3(0, selectHeight, 0);

				iPushIdx = num;

				// 押されているオブジェクトと押した場所の差分を保持する
				Vector2 touchPos = TouchCoordinateTransformation(QMAInput.GetSingleTouch().currentPosition);
				pushOffset = objChoices[num].transform.localPosition - new Vector3(touchPos.x, touchPos.y, 0);
			}
			else if (mode == Mode.Touch)
			{
				// With a first button already selected, pressing any button marks it as the swap
				// candidate and raises it; numTouchInArea starts true because the pointer is on
				// it.
				numTouchSwap = num;
				// タップ判定（入れ替えられるか）
				numTouchInArea = true;
				objChoices[num].transform.localPosition = vOriginLocalPos[num] + new Vector3(0, selectHeight, 0);
			}
		}
	}

	/// <summary>ボタンを押した時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonPushEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.PointerDown;
		});
	}

	/// <summary>ボタンを離した時のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonReleaseEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.PointerUp;
		listener.callback.AddListener((eventData) =>
		{
			ReleaseAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>ボタンを離した時の処理</summary>
	private void ReleaseAction(int num)
	{
		if (bDragEnable == true)
		{
			// Releasing after a first press keeps the button raised and waits for a second tap.
			if (mode == Mode.FirstTouch)
			{
				mode = Mode.Touch;
				numTouch = num;
				SoundPlayer.PlaySe("SD_TARGET");
			}
			else if (mode == Mode.Touch)
			{
				// 同じアイコンを押したら
				if (numTouch == num)
				{
					// もとの表示位置に戻す
					objChoices[num].transform.localPosition = vOriginLocalPos[num];
					// Tapping the selected button a second time cancels the selection and resets
					// all tap state.
					SoundPlayer.PlaySe("SD_TARGET");
					mode = Mode.NoOperation;
					numTouch = -1;
					numTouchSwap = -1;
					numTouchInArea = false;
				}
				// 入れ替えられるか判定
				else if (numTouchSwap == num && numTouchInArea)
				{
					// 入れ替え処理をする
					{
						// Releasing on the candidate while the pointer is still inside it lowers
						// both buttons to their slots and queues the pair; SwapChoicesStep
						// animates it from Update.
						objChoices[num].transform.localPosition = vOriginLocalPos[num];
						objChoices[numTouch].transform.localPosition = vOriginLocalPos[numTouch];

						SetSwapChoicesIndex(numTouch, num);
						mode = Mode.NoOperation;
						numTouch = -1;
						numTouchSwap = -1;
						numTouchInArea = false;
					}
				}
				// すでに違うオブジェクトを選択しているなら
				else
				{
					// Released off the candidate or on another button: the first button stays
					// selected and only the candidate is dropped.
					mode = Mode.Touch;
					numTouchSwap = -1;
					numTouchInArea = false;
				}

			}
			else
			{
				// Releases in Drag or NoOperation mode reset all tap state, put the released
				// button back on its slot and hide the drag icon of iPushIdx.
				mode = Mode.NoOperation;
				numTouch = -1;

				objChoices[num].transform.localPosition = vOriginLocalPos[num];
				numTouchSwap = -1;
				numTouchInArea = false;

				SetDragIcon(iPushIdx, false);
			}
		}
	}

	/// <summary>ボタンを離した時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonReleaseEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.PointerUp;
		});
	}

	/// <summary>ドラッグが開始された時のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonBeginDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.BeginDrag;
		listener.callback.AddListener((eventData) =>
		{
			BeginDragAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>ドラッグが開始された時の処理</summary>
	private void BeginDragAction(int num)
	{
		if (bDragEnable == true)
		{
			// ボタンを押した状態でないならスルー
			if (mode == Mode.FirstTouch || (mode == Mode.Touch && num == iPushIdx))
			{
				// Unity fires BeginDrag once the pointer moves past its drag threshold. It turns a
				// held first press, or a drag of the pressed button in Touch mode, into a drag.
				mode = Mode.Drag;

				DragStart(num);
			}
		}
	}

	/// <summary>ドラッグ開始</summary>
	/// <param name="num"></param>
	private void DragStart(int num)
	{
		// DragStart uses iPushIdx, not num. The button is moved to the end of its siblings so it
		// draws above the others, then given sibling index priorityHi.
		objChoices[iPushIdx].transform.SetAsLastSibling();
		SetDragIcon(iPushIdx, true);

		// 要素の表示順を変更
		objChoices[iPushIdx].transform.SetSiblingIndex(priorityHi);
	}

	/// <summary>ドラッグが開始された時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonBeginDragEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.BeginDrag;
		});
	}

	/// <summary>ドラッグ中のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.Drag;
		listener.callback.AddListener((eventData) =>
		{
			DragAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>ドラッグ中の処理</summary>
	private void DragAction(int num)
	{
		if (bDragEnable == true)
		{
			if (iPushIdx >= 0 && mode == Mode.Drag)
			{
				Vector3 newPos;
				Vector2 touchPos = TouchCoordinateTransformation(QMAInput.GetSingleTouch().currentPosition);
				// The dragged button follows only the touch x plus the grab offset. y is fixed at
				// slot 0's y raised by selectHeight, and x is clamped to the outermost slots.
				newPos = new Vector3(touchPos.x + pushOffset.x, vOriginLocalPos[0].y + selectHeight, pushOffset.z);

				if (newPos.x < minDragX)
					newPos.x = minDragX;

				if (newPos.x > maxDragX)
					newPos.x = maxDragX;

				try
				{
					objChoices[iPushIdx].transform.localPosition = newPos;
				}
				catch
				{
				}

				// 現在位置を判定
				float fWidthRange = fKeyWidth * iWidthRange / 100;
				// The threshold is iWidthRange percent of the key width; 35% of 80 gives 28.
				// Dragged left of its own slot, the button targets the leftmost slot whose x plus
				// 28 lies right of it; dragged right, it targets the rightmost slot whose x minus
				// 28 lies left of it. With slots at -160, -80, 0, 80 and 160, the button from 80
				// dragged to -10 targets slot 0. The slot in iSwapedIndex is skipped.
				int iResultIdx = iPushIdx;

				for (int i = 0; i < iChoicesLength; ++i)
				{
					// かいとう済みと交換できない
					if (iSwapedIndex == i)
					{
						continue;
					}

					// 押されているオブジェクトは比較できない
					if (iPushIdx == i)
					{
						// すでに選択されているオブジェクトを判定する必要なし
						continue;
					}

					// 押されているオブジェクトのほうが…
					float fPushedObjX = objChoices[iPushIdx].transform.localPosition.x;
					if (fPushedObjX < vOriginLocalPos[iPushIdx].x)
					{
						if (fPushedObjX < vOriginLocalPos[i].x + fWidthRange)
						{
							if (vOriginLocalPos[iResultIdx].x > vOriginLocalPos[i].x)
							{
								// ちかい
								iResultIdx = i;
							}
						}
					}
					else
					{
						if (fPushedObjX > vOriginLocalPos[i].x - fWidthRange)
						{
							if (vOriginLocalPos[iResultIdx].x < vOriginLocalPos[i].x)
							{
								// ちかい
								iResultIdx = i;
							}
						}
					}

				}

				// 新しい添え字が押されている要素と異なる場合
				if (iResultIdx != iPushIdx)
				{
					// 並び順を求める
					int iStartIndex = CalcIndex(iPushIdx);
					// Ranks are taken before any slot changes, and GetSortIndex maps each rank
					// back to a button, so the loops walk the original order. Moving right from
					// rank 1 to rank 3, the rank-2 button takes the dragged button's slot, then
					// the rank-3 button takes the slot just freed. The dragged button ends with
					// the rank-3 slot and the others shift one step left.
					int iEndIndex = CalcIndex(iResultIdx);

					int iIndex = iEndIndex - iStartIndex;

					// 均等に並べた順序
					int[] iChoiceIndex = GetSortIndex();

					int iRangeStart = 0;
					int iRangeEnd = 0;
					if (iIndex > 0)
					{
						iRangeStart = iStartIndex + 1;
						iRangeEnd = iEndIndex + 1;

						for (int i = iRangeStart; i < iRangeEnd; ++i)
						{
							int num1 = iChoiceIndex[i];

							if (num1 != iPushIdx)
							{
								// Displaced buttons glide to their new slot through CoSwapAnime
								// while the slot arrays are updated at once; the dragged button
								// itself stays under the finger.
								StartCoroutine(CoSwapAnime(objChoices[num1], objChoices[num1].transform.localPosition, vOriginLocalPos[iPushIdx]));

								Vector3 saveVec = vOriginLocalPos[iPushIdx];
								vOriginLocalPos[iPushIdx] = vOriginLocalPos[num1];
								vOriginLocalPos[num1] = saveVec;
								SoundPlayer.PlaySe("SD_CHANGE");
							}
						}
					}
					else
					{
						iRangeStart = iEndIndex;
						iRangeEnd = iStartIndex;
						// Moving left walks ranks from the start down to the target in the same
						// way, shifting the passed buttons one step right; the dragged button's
						// own rank is skipped.
						for (int i = iStartIndex; i >= iEndIndex; --i)
						{
							int num1 = iChoiceIndex[i];

							if (num1 != iPushIdx)
							{
								StartCoroutine(CoSwapAnime(objChoices[num1], objChoices[num1].transform.localPosition, vOriginLocalPos[iPushIdx]));

								Vector3 saveVec = vOriginLocalPos[iPushIdx];
								vOriginLocalPos[iPushIdx] = vOriginLocalPos[num1];
								vOriginLocalPos[num1] = saveVec;
								SoundPlayer.PlaySe("SD_CHANGE");
							}
						}
					}
				}
			}
		}
	}

	/// <summary>ドラッグ中のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonDragEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.Drag;
		});
	}

	/// <summary>ドラッグ中の優先度比較</summary>
	private int CompareNarabekaeData(NarabekaeData x, NarabekaeData y)
	{
		// Ascending by distance, using the sign convention of a Comparison delegate; index plays
		// no part, so equal distances compare as 0.
		if (x.distance > y.distance)
		{
			return 1;
		}
		else if (x.distance < y.distance)
		{
			return -1;
		}
		return 0;
	}

	/// <summary>ドラッグ中の優先度比較降順</summary>
	private int DescCompareNarabekaeData(NarabekaeData x, NarabekaeData y)
	{
		// The same comparison with the signs reversed, giving descending order.
		if (x.distance > y.distance)
		{
			return -1;
		}
		else if (x.distance < y.distance)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>ドラッグが終了した時のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonEndDragEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.EndDrag;
		listener.callback.AddListener((eventData) =>
		{
			EndDragAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>ドラッグが終了した時の処理</summary>
	private void EndDragAction(int num)
	{
		if ((bDragEnable == true) && (mode == Mode.Drag))
		{
			// Only acts while input is enabled and mode is Drag. It clears iPushIdx and sets every
			// button on its slot, which lands the dragged button in the slot it gained while
			// crossing the others.
			iPushIdx = -1;

			for (int i = 0; i < iChoicesLength; ++i)
			{
				objChoices[i].transform.localPosition = vOriginLocalPos[i];
			}
		}
	}

	/// <summary>ドラッグが終了した時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonEndDragEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.EndDrag;
		});
	}

	/// <summary>カーソルが入った時のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonPointerEnterEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.PointerEnter;
		listener.callback.AddListener((eventData) =>
		{
			PointerEnterAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>カーソルが入った時に呼ばれる</summary>
	/// <param name="num">対象の添え字</param>
	private void PointerEnterAction(int num)
	{
		// Only the swap candidate reacts: entering it raises it again and makes a release count as
		// a swap.
		if (numTouchSwap == num)
		{
			numTouchInArea = true;
			objChoices[num].transform.localPosition = vOriginLocalPos[num] + new Vector3(0, selectHeight, 0);
		}
	}

	/// <summary>カーソルが入った時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonPointerEnterDragEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.PointerEnter;
		});
	}


	/// <summary>カーソルが出た時のイベント</summary>
	/// <param name="trigger">trigger</param>
	/// <param name="num">対象の添え字</param>
	private void AddButtonPointerExitEvent(EventTrigger trigger, int num)
	{
		EventTrigger.Entry listener = new EventTrigger.Entry();
		listener.eventID = EventTriggerType.PointerExit;
		listener.callback.AddListener((eventData) =>
		{
			PointerExitAction(num);
		});

		trigger.triggers.Add(listener);
	}

	/// <summary>カーソルが出た時に呼ばれる</summary>
	/// <param name="num">対象の添え字</param>
	private void PointerExitAction(int num)
	{
		if (numTouchSwap == num)
		{
			// Leaving the candidate lowers it, so a release outside it does not swap.
			numTouchInArea = false;
			objChoices[num].transform.localPosition = vOriginLocalPos[num];
		}
	}

	/// <summary>カーソルが出た時のイベントを削除する</summary>
	/// <param name="trigger">trigger</param>
	private void RemoveButtonPointerExitDragEvent(EventTrigger trigger)
	{
		trigger.triggers.RemoveAll(delegate (EventTrigger.Entry listener)
		{
			return listener.eventID == EventTriggerType.PointerExit;
		});
	}

	/// <summary>タッチ位置を操作領域の座標に変換して返す</summary>
	/// <param name="touch">スクリーン上のタッチ位置</param>
	/// <returns>変換された座標</returns>
	public Vector2 TouchCoordinateTransformation(Vector2 touch)
	{
		// Converts screen to world to viewport through the UI camera. The viewport range 0..1 is
		// then scaled by NarabekaeUI's sizeDelta and shifted to be centred: with size 1000 x 600,
		// viewport (0.75, 0.5) gives (250, 0).
		Camera cmr = objUICamera.GetComponent<Camera>();
		Vector3 clikedScreenToWorldPoint = cmr.ScreenToWorldPoint(touch);
		Vector3 clikedWorldToViewportPoint = cmr.WorldToViewportPoint(clikedScreenToWorldPoint);

		// ユーザが操作する領域を返す
		RectTransform rt = objNarabekaeUI.GetComponent<RectTransform>();
		var vPos = new Vector2((clikedWorldToViewportPoint.x * rt.sizeDelta.x) - (rt.sizeDelta.x * 0.5f),
		(clikedWorldToViewportPoint.y * rt.sizeDelta.y) - (rt.sizeDelta.y * 0.5f));

		return (vPos);
	}

	/// <summary>
	/// 表示順をX位置順にする
	/// </summary>
	private void SortPosX()
	{
		// Bubble sort of objChoices by current x that moves vOriginLocalPos along with it, so each
		// button keeps its slot and index i becomes the i-th button from the left. Indices held in
		// other fields refer to array positions, so after this runs they may name a different
		// button.
		for (int i = 0; i < iChoicesLength - 1; i++)
		{
			for (int j = iChoicesLength - 1; j > i; j--)
			{
				if (objChoices[j].transform.localPosition.x < objChoices[j - 1].transform.localPosition.x)
				{
					GameObject objSwap = objChoices[j];
					objChoices[j] = objChoices[j - 1];
					objChoices[j - 1] = objSwap;

					Vector3 vSave = vOriginLocalPos[j];
					vOriginLocalPos[j] = vOriginLocalPos[j - 1];
					vOriginLocalPos[j - 1] = vSave;
				}
			}
		}
	}

	/// <summary>
	/// 全てのボタンイベントを削除する
	/// </summary>
	/// <param name="evt"></param>
	private void RemoveAllButtonEvent(EventTrigger evt)
	{
		// Removes every callback type that SetChoices registered, leaving the button with no input
		// handling.
		RemoveButtonPushEvent(evt);
		RemoveButtonReleaseEvent(evt);
		RemoveButtonBeginDragEvent(evt);
		RemoveButtonDragEvent(evt);
		RemoveButtonEndDragEvent(evt);
		RemoveButtonPointerEnterDragEvent(evt);
		RemoveButtonPointerExitDragEvent(evt);
	}

	/// <summary>入れ替えるオブジェクトを指定する</summary>
	private void SetSwapChoicesIndex(int swap1, int swap2)
	{
		// Only records the pair. Nothing moves until SwapChoicesStep, running in CHOOSING, finds
		// both indices set while it is IDLE.
		iSwap1 = swap1;
		iSwap2 = swap2;
	}

	/// <summary>入れ替え演出</summary>
	private bool SwapChoicesStep()
	{
		bool bRes = false;

		switch (eSwapStep)
		{
			case SWAPSTEP.IDLE:
				// Both buttons get sibling index priorityHi so they draw above the rest while
				// moving. A button paired with itself goes straight to END with no sound or
				// animation.
				if (iSwap1 >= 0 && iSwap2 >= 0)
				{
					// 表示優先度を最大にする
					objChoices[iSwap1].transform.SetSiblingIndex(priorityHi);
					objChoices[iSwap2].transform.SetSiblingIndex(priorityHi);

					// アニメを行わない
					if (iSwap1 == iSwap2)
					{
						eSwapStep = SWAPSTEP.END;
					}
					else
					{
						// アニメの開始
						eSwapStep = SWAPSTEP.INIT;
					}
				}
				break;

			case SWAPSTEP.INIT:
				fSwapTime = 0;
				//表示位置を変更
				SoundPlayer.PlaySe("SD_CHANGE");
				eSwapStep = SWAPSTEP.SWAP;
				break;

			case SWAPSTEP.SWAP:
				// Each frame both x values are interpolated between the two slots by elapsed time
				// over swapTime, while iSwap1 rises and iSwap2 sinks by the curve value times
				// swapHeight. With swapTime 0.12 and 0.03 s frames, the move spans about four
				// frames.
				Vector3 vFrom = objChoices[iSwap1].transform.localPosition;
				Vector3 vTo = objChoices[iSwap2].transform.localPosition;

				fSwapTime += Time.deltaTime;
				float fTimeRatio = (fSwapTime / swapTime);
				if (fTimeRatio > 1) fTimeRatio = 1;

				float fHeight = swapAnime.Evaluate(fTimeRatio) * swapHeight;

				vFrom.x = vOriginLocalPos[iSwap1].x + ((vOriginLocalPos[iSwap2].x - vOriginLocalPos[iSwap1].x) * fTimeRatio);
				vTo.x = vOriginLocalPos[iSwap2].x + ((vOriginLocalPos[iSwap1].x - vOriginLocalPos[iSwap2].x) * fTimeRatio);

				vFrom.y = vOriginLocalPos[iSwap1].y + fHeight;
				vTo.y = vOriginLocalPos[iSwap2].y - fHeight;

				objChoices[iSwap1].transform.localPosition = vFrom;
				objChoices[iSwap2].transform.localPosition = vTo;

				// 入れ替わり終了時のアニメ
				if (fSwapTime >= swapTime)
				{
					// 左右端の位置を調整
					objChoices[iSwap1].transform.localPosition = vOriginLocalPos[iSwap2];
					objChoices[iSwap2].transform.localPosition = vOriginLocalPos[iSwap1];

					// ポジションを逆に設定
					Vector3 vSave = vOriginLocalPos[iSwap1];
					// Exchanging the slot entries after the final placement keeps vOriginLocalPos
					// matching where each button now rests; array order is unchanged.
					vOriginLocalPos[iSwap1] = vOriginLocalPos[iSwap2];
					vOriginLocalPos[iSwap2] = vSave;

					fSwapTime = 0;
					eSwapStep = SWAPSTEP.END;
				}
				break;

			case SWAPSTEP.END:
				// END lasts one call: it clears the pair and reports true, which Update uses to
				// re-enable input or advance auto-solve.
				iSwap1 = -1;
				iSwap2 = -1;

				bRes = true;
				eSwapStep = SWAPSTEP.IDLE;

				break;
		}

		return (bRes);
	}

	/// <summary>
	/// ボタンの押下不可を切り替える
	/// </summary>
	private void SetBtnEnable(bool is_enable)
	{
		// bDragEnable gates every press, release and drag handler, while interactable covers each
		// choice button and the OK button.
		bDragEnable = is_enable;
		for (int i = 0; i < iChoicesLength; i++)
		{
			Button btn = objChoices[i].GetComponentInChildren<Button>();
			btn.interactable = is_enable;
		}
		// OKボタンも切り替える
		Button btnOk = objOkBtn.GetComponent<Button>();
		btnOk.interactable = is_enable;
	}

	/// <summary>ゼッタイカイトウ</summary>
	public void PushZettaikaito()
	{
		// Auto-solve: flags Update to sort the letters itself, stops the quiz timer through
		// isTimeStop, and strips all button callbacks so the player cannot move letters.
		bIsZettaikaito = true;

		// 時間を止める
		isTimeStop = true;

		for (int i = 0; i < iChoicesLength; i++)
		{
			RemoveAllButtonEvent(objChoices[i].GetComponentInChildren<EventTrigger>());
		}
		// 操作できないように殺す
		SetBtnEnable(false);
	}

	/// <summary>カイトウかくにん</summary>
	public void PushLorvivel()
	{
		// あやふやな答え文字を探す
		int iFindIndex = 0;
		// Hint: finds the leftmost button by current x (ties keep the lower index) and the first
		// button in array order whose letter equals the answer's first letter, then queues their
		// swap.
		float fMinX = objChoices[0].transform.localPosition.x;
		for (int i = 1; i < iChoicesLength; i++)
		{
			// 最も左にある文字を発見する
			if (objChoices[i].transform.localPosition.x < fMinX)
			{
				fMinX = objChoices[i].transform.localPosition.x;
				iFindIndex = i;
			}
		}

		// 正解の先頭文字とマッチする文字をみつける
		iSwapedIndex = Find2String4Index(0);
		SetSwapChoicesIndex(iFindIndex, iSwapedIndex);
		// The button holding the right first letter loses its callbacks, turns red and is stored
		// in iSwapedIndex so drags skip it. Input stays off until the swap ends and CHOOSING turns
		// it back on.
		RemoveAllButtonEvent(objChoices[iSwapedIndex].GetComponentInChildren<EventTrigger>());
		Text objSwapedTx = objChoices[iSwapedIndex].GetComponentInChildren<Text>();
		objSwapedTx.color = Color.red;

		// 操作できないように殺す
		SetBtnEnable(false);
	}

	/// <summary>
	/// Returns the first array index at or after i_find_start whose text equals the answer
	/// character at i_str_index, or -1 if there is none. For answer ABA and texts B, A, A, asking
	/// for position 2 from 2 returns 2. Array index matches screen order only after SortPosX.
	/// </summary>
	private int Find2String4Index(int i_str_index, int i_find_start = 0)
	{
		int iFind = -1;
		string iStr2 = strAnswerText.Substring(i_str_index, 1);
		for (int i = i_find_start; i < iChoicesLength; i++)
		{
			// objChoices[i]の文字を発見する
			string strNow2 = objChoices[i].GetComponentInChildren<Text>().text;
			if (iStr2 == strNow2)
			{
				iFind = i;
				break;
			}
		}

		return (iFind);
	}

	/// <summary>位置補正演出 移動中に使用する</summary>
	/// <param name="target">移動するオブジェクト</param>
	/// <param name="vStart">移動開始位置</param>
	/// <param name="vEnd">移動終了位置</param>
	private IEnumerator CoSwapAnime(GameObject target, Vector3 vStart, Vector3 vEnd)
	{
		// Coroutine that moves target in a straight line from vStart to vEnd over swapTime while
		// dipping it by the curve value times swapHeight, then snaps it to vEnd. z stays 0
		// throughout because each position is built from x and y only.
		float timer = 0;
		while (timer < swapTime)
		{
			float timeRatio = (timer / swapTime);
			if (timeRatio > 1) timeRatio = 1;

			float height = swapAnime.Evaluate(timeRatio) * swapHeight;

			Vector3 vNow = new Vector3(vStart.x + ((vEnd.x - vStart.x) * timeRatio),
									   vStart.y + ((vEnd.y - vStart.y) * timeRatio) - height);

			target.transform.localPosition = vNow;
			yield return new WaitForEndOfFrame();
			timer += Time.deltaTime;
		}

		target.transform.localPosition = vEnd;
		yield return null;
	}
}
