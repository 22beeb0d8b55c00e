/*
 * Drives the quiz screen's answer-button pages, page dots, countdown and correct-answer effects,
 * and turns raw touches into button presses. OnSceneInitialize builds the pages with every button
 * hidden and disabled. OnBeginCount plays the start countdown, OnBeginQuiz shows and enables
 * everything, and OnEndQuiz locks input again, with OnWrong locking it for a penalty period in
 * between. Prev/next clicks go into a queue that Update drains one step at a time, while the touch
 * tracking in Update keeps one pressed and one cancelled button so a finger can slide off a button
 * and back on. The bQuizEnded flag is shared by the star-effect and penalty callbacks so that
 * neither changes the screen once the quiz has ended.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

//----------------------------------------
// <summary>
// クイズ画面のUIを制御します。
// </summary>
//----------------------------------------
public class QuizChoutatou2UI : MonoBehaviour {
	/// <summary>
	/// 押したした時に、外部に送る情報
	/// </summary>
	public class ButtonInfo {
		/// <summary>
		/// ボタンに表示している文字
		/// </summary>
		public string answer;

		/// <summary>
		/// 正解かどうか
		/// </summary>
		public bool isCorrect;

		/// <summary>
		/// 押したときに呼ぶアクション
		/// </summary>
		public UnityAction<QuizChoutatou2Button> onPushAction;
	}

	//--------------------------------
	// 外部アクセスプロパティ
	//--------------------------------
	/// <summary>
	/// スクロールビューの取得
	/// </summary>
	public QuizChoutatou2Scroll Scroll { get { return m_scrollCurrent; } }


	//--------------------------------
	// タイムアップカウントダウン 取得
	//--------------------------------
	public QuizChoutatou2CountDown CountDown { get { return m_countDown; } }

	/// <summary>
	/// Foreground page dots: a filled dot for the current page and hollow dots for the rest,
	/// rebuilt by SetCurrentPageDotDips.
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header( "GameObjects" )]
	private TextMeshProUGUI m_textPageDot;


	/// <summary>
	/// Row drawn behind m_textPageDot with a filled dot for every page, so it is always as long as
	/// the foreground row.
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	private TextMeshProUGUI m_textPageDotBG;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Button m_buttonPrev;


	[SerializeField]
	[ObjNullChecker.NotNull]
	private Button m_buttonNext;

	/// <summary>
	/// Cover switched on whenever input must be blocked: it stays active until OnBeginQuiz, comes
	/// back during an OnWrong penalty and again at OnEndQuiz.
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_objTouch;

	/// <summary>
	/// Template for the correct-answer effect; it is kept inactive, and PlayAnswerEffect activates
	/// each copy it makes.
	/// </summary>
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_srcObjCorrectEffect;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private QuizChoutatou2Scroll m_scrollCurrent;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private QuizChoutatou2CountDown m_countDown;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private QuizChoutatou2AnswerCount m_answerCount;

	[SerializeField]
	private MultiCommonParts m_multiCommonParts;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private Canvas m_canvas;

	/// <summary>
	/// 表示中の正解数
	/// </summary>
	private int 	iCorrectCntDisp;

	/// <summary>
	/// クイズが終了したかどうか
	/// </summary>
	private bool 	bQuizEnded;
	/// <summary>
	/// Button held down by the first touch; only this one receives PushPlayer when the touch ends.
	/// </summary>
	private QuizChoutatou2Button m_currentPress;
	/// <summary>
	/// Button the finger slid off during the current touch; if the finger moves back over it, it
	/// becomes m_currentPress again.
	/// </summary>
	private QuizChoutatou2Button m_currentCancel;

	// ページ移動の処理の処理
	float m_prevNextProcTimer;
	/// <summary>
	/// Pending page steps, +1 for next and -1 for previous, taken one per interval in Update so
	/// rapid clicks are applied in order rather than all at once.
	/// </summary>
	Queue<int> m_prevNextQueue = new Queue<int>();

	/// <summary>
	/// 開始時の処理
	/// </summary>
	void Awake() {
		// 演出用オブジェクトを非表示
		m_srcObjCorrectEffect.SetActive( false );
		// ページドットを更新
		this.SetCurrentPageDotDips( 0, 0 );

		// ページドットを非表示
		this.SetPageDotVisible( false );

		// エフェクト初期化
		m_multiCommonParts.InitStarEffect(
				m_answerCount.GetEffectTarget(),
				() => {
					// Callback handed to InitStarEffect; the flag check stops the displayed count
					// from moving after OnEndQuiz has written the final total.
					if( bQuizEnded == false ) {
						// 正解数を増やして表示する
						++iCorrectCntDisp;
						this.SetCorrectCount( iCorrectCntDisp );
					}
				});

	}

	/// <summary>
	/// 更新処理
	/// </summary>
	void Update() {
		// ページ移動の処理
		{
			m_prevNextProcTimer += Time.deltaTime;
			// About 0.007 seconds must pass between steps, and only one entry is dequeued per
			// Update, so at most one page move happens per frame; the timer resets whenever the
			// threshold is crossed, even with an empty queue.
			if( m_prevNextProcTimer > 0.007f ) {
				if( m_prevNextQueue.Count > 0 ) {
					int prevNext = m_prevNextQueue.Dequeue();
					if( prevNext > 0 ) {
						m_scrollCurrent.SetNextPage();
					}
					else if( prevNext < 0 ) {
						m_scrollCurrent.SetPrevPage();
					}
				}
				m_prevNextProcTimer = 0;
			}
		}



		// タッチ処理
		if( 0 < QMAInput.GetTouchCount() ) {
			// Only the first touch is tracked; other fingers are ignored.
			QMAInput.TouchInfo touch = QMAInput.GetTouch( 0 );

			// The conversion uses the canvas camera, so m_canvas must have a worldCamera; the
			// result is tested against 2D colliders in world space.
			Vector2 worldPos = m_canvas.worldCamera.ScreenToWorldPoint( touch.currentPosition );
			if( touch.phase == TouchPhase.Began ) {
				m_currentCancel = null;
				Collider2D hitCollider = Physics2D.OverlapPoint( worldPos );
				if( null != hitCollider && null != hitCollider.gameObject ) {
					// The hit collider may sit on a child of the button, so the search goes up
					// through the parents; a button not on the current page is dropped so
					// neighbouring pages cannot be pressed.
					m_currentPress = hitCollider.gameObject.transform.GetComponentInParent<QuizChoutatou2Button>();
					if( m_currentPress && m_scrollCurrent.IsButtonContainCurrentPage( m_currentPress ) ) {
						m_currentPress.Press();
					} else {
						m_currentPress = null;
					}
				}
			}
			else if( touch.phase == TouchPhase.Moved ) {
				// 横にドラッグしていたら
				if( 16 < Mathf.Abs( touch.currentPosition.x - touch.beginPosition.x ) ) {
					// 掻き消す
					if( m_currentPress ) {
						// A sideways move of more than 16 screen units from where the touch began
						// counts as a swipe: the press is cancelled and both references cleared,
						// and since later Moved frames still exceed 16, nothing is pressed again
						// until a new touch begins.
						m_currentPress.Cancel();
					}
					m_currentPress = null;
					m_currentCancel = null;
					return;
				}

				// 保持しているボタンがある場合
				if( m_currentPress != null ) {
					// Sliding off the held button cancels its press but keeps it in
					// m_currentCancel, so moving back over it within the 16-unit sideways limit
					// presses the same button again.
					bool bIsOverlap = m_currentPress.Collider.OverlapPoint( worldPos );
					if( !bIsOverlap ) {
						m_currentPress.Cancel();
						m_currentCancel = m_currentPress;
						m_currentPress = null;
					}
				} else {
					if( m_currentCancel != null ) {
						bool bIsOverlap = m_currentCancel.Collider.OverlapPoint( worldPos );
						if (bIsOverlap) {
							m_currentPress = m_currentCancel;
							m_currentPress.Press();
							m_currentCancel = null;
						}
					}
				}
			}
			else if( touch.phase == TouchPhase.Ended ) {
				// Releasing submits only while a button is still pressed; a release after sliding
				// off leaves m_currentCancel set until the next Began clears it.
				if( m_currentPress ) {
					m_currentPress.PushPlayer();
					m_currentPress = null;
					m_currentCancel = null;
				}
			}
		}
	}


	/// <summary>
	/// シーンが始まった時のUI初期化処理
	/// </summary>
	/// <param name="maxCorrectNum"></param>
	public void OnSceneInitialize( int maxCorrectNum, int maxPageNum, int startPageIdx, ButtonInfo[] buttonInfos, QuizChoutatou2.QUIZ_OPTIONS options ) {
		// スクロールビューを初期化
		this.Scroll.Initialize();

		// 次へ戻るボタンを押した時のイベント
		m_buttonPrev.onClick.AddListener( () => {
			// These listeners are added on every call, so the method is meant to run once per
			// scene; a second call would enqueue two steps per click.
			m_prevNextQueue.Enqueue( -1 );
		} );
		m_buttonNext.onClick.AddListener( () => {
			m_prevNextQueue.Enqueue( 1 );
		} );

		// ページが動いたらドット表示を更新する
		m_scrollCurrent.AddEventOnPageChange( ( _fromTarget, _toTarget ) => {
			// Reads the index and count back from the scroll view after every page change,
			// whatever caused it, so the dots stay in step.
			this.SetCurrentPageDotDips( Scroll.GetCurrentPageIdx(), Scroll.GetPageNum() );
		} );
		m_answerCount.SetMaxCorrectNum( maxCorrectNum );

		// ページドット表示の更新
		this.SetCurrentPageDotDips( 0, maxPageNum );

		// ページを作成
		this.Scroll.CreatePage( maxPageNum, options, buttonInfos );

		// ページ内ボタンを全部非表示・押せなくする
		this.Scroll.SetButtonVisibleAll( false );
		// Buttons stay hidden and disabled until OnBeginQuiz, so nothing can be answered during
		// the start countdown.
		this.Scroll.SetButtonEnableAll( false );

		// ページボタンを押せなくする
		m_buttonPrev.interactable = false;
		m_buttonNext.interactable = false;
	}

	/// <summary>
	/// 正解者の吹き出し表示
	/// </summary>
	/// <param name="playerIdx"></param>
	/// <param name="correctCount"></param>
	public void PlayAnswerFukidashi( int playerIdx, int correctCount ) {

		// 吹き出しを表示
		m_multiCommonParts.PlayFukidashi( playerIdx, correctCount + "問正解!" );
	}

	/// <summary>
	/// 正解者演出の表示をする処理
	/// </summary>
	/// <param name="playerIdx">プレイヤー番号</param>
	/// <param name="startTarget">表示開始位置</param>
	public void PlayAnswerEffect( int playerIdx, Transform startTarget ) {

		// エフェクトを表示
		GameObject objEffect = UnityEngine.Object.Instantiate<GameObject>( m_srcObjCorrectEffect );
		// The template has been inactive since Awake, so each copy must be activated; SetParent
		// with false keeps local values, and the world position is then moved onto startTarget.
		objEffect.SetActive( true );
		objEffect.transform.SetParent( this.transform, false );
		objEffect.transform.position = startTarget.position;

		// 星の演出を再生
		m_multiCommonParts.PlayStarEffect( playerIdx, startTarget.transform );
	}

	/// <summary>
	/// クイズの始まる前に、開始カウントダウンを表示
	/// 全員接続済みになった時に通知
	/// </summary>
	public void OnBeginCount( UnityAction onCountEndAction ) {
		// カウントダウンを再生
		this.CountDown.PlayCountBegin( onCountEndAction );

		// 接続中アイコンを非表示にする
		m_multiCommonParts.SetActiveConnecting( false );
	}

	/// <summary>
	/// クイズが始まったら呼ばれる処理
	/// </summary>
	/// <param name="startPageIdx"></param>
	public void OnBeginQuiz( int startPageIdx ) {
		// スクロールビューの表示位置を変更
		Scroll.SetCurrentPageImmediate( startPageIdx );

		// ページドット表示をする
		this.SetPageDotVisible( true );

		// 正解者数を表示
		m_answerCount.SetVisible( true );

		// 操作防止パネルを非表示にする
		m_objTouch.SetActive( false );

		// ボタンを全部可視化して、操作できるようにする
		Scroll.SetButtonVisibleAll( true );
		// Reverses the hidden, disabled state left by OnSceneInitialize; the prev/next buttons are
		// enabled just below.
		Scroll.SetButtonEnableAll( true );

		// ページボタンを押せるようにする
		m_buttonPrev.interactable = true;
		m_buttonNext.interactable = true;
	}

	/// <summary>
	/// クイズが終わったら呼ばれる処理
	/// </summary>
	/// <param name="totalCorrectCount"></param>
	public void OnEndQuiz( int totalCorrectCount ) {
		// Set first so that a penalty timer or star effect finishing later leaves input locked and
		// the count at totalCorrectCount; the prev/next page buttons stay interactable.
		this.bQuizEnded = true;

		// 操作防止・ボタンを押せなくする
		this.Scroll.SetButtonEnableAll( false );
		m_objTouch.SetActive( true );

		// 正解数を更新
		m_answerCount.SetCurrentNum( totalCorrectCount );
	}

	/// <summary>
	/// 間違えた時の演出を再生する
	/// </summary>
	/// <param name="button"></param>
	public void OnWrong( QuizChoutatou2Button button, float penaltyTime, UnityAction onPenaltyEndAction ) {
		// 操作防止・ボタンを押せなくする
		m_objTouch.SetActive( true );
		// Input stays blocked for penaltyTime, and the timer callback below undoes this.
		this.Scroll.SetButtonEnableAll( false );

		// タイマーを再生
		button.PlayRiskTimer( penaltyTime, () => {
			// ペナルティタイマーが終わった処理

			// クイズが終わっていなかったら、操作可能にする
			if( bQuizEnded == false ) {
				// 操作防止・ボタンを押せるようにする
				m_objTouch.SetActive( false );
				// Reached only if the quiz has not ended meanwhile; otherwise input stays locked
				// and onPenaltyEndAction is never called.
				this.Scroll.SetButtonEnableAll( true );

				// ペナルティ終了イベント
				onPenaltyEndAction();
			}
		} );

	}

	/// <summary>
	/// 正解者数を変更する
	/// </summary>
	/// <param name="correctNum"></param>
	public void SetCorrectCount( int correctNum ) {
		m_answerCount.SetCurrentNum( correctNum );
	}

	/// <summary>
	/// ページドットを変更する
	/// </summary>
	/// <param name="curPageIdx"></param>
	/// <param name="iMaxPagesNum"></param>
	private void SetCurrentPageDotDips( int curPageIdx, int iMaxPagesNum ) {
		// Each string starts as one space and gains two characters per page: for curPageIdx 1 of 3
		// pages the result is " ○ ● ○ " over " ● ● ● ", while 0 pages leaves both as a single
		// space and an index outside the range gives only hollow dots.
		m_textPageDot.text = " ";
		m_textPageDotBG.text = " ";

		// ドット表示を順次追加していく
		for( int i = 0; i < iMaxPagesNum; ++i ) {
			if( i == curPageIdx ) {
				m_textPageDot.text = m_textPageDot.text + "● ";
			}
			else {
				m_textPageDot.text = m_textPageDot.text + "○ ";
			}
			m_textPageDotBG.text = m_textPageDotBG.text + "● ";
		}
	}

	/// <summary>
	/// ページドットの表示状態の設定
	/// </summary>
	/// <param name="_bVisible">TRUE:表示 FALSE:非表示</param>
	private void SetPageDotVisible( bool _bVisible ) {
		// Toggles the text components rather than their objects, so the dot strings keep updating
		// while hidden.
		m_textPageDot.enabled = _bVisible;
		m_textPageDotBG.enabled = _bVisible;
	}


}
