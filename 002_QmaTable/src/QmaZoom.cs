/*
 * Pinch-to-zoom for the content of a sibling QmaScrollRect. Each frame, Update first advances any
 * pending request and then handles input. A double tap resets the view. While two fingers are
 * down, scrolling is locked, the finger distance becomes a target scale relative to the scale at
 * gesture start, and the finger midpoint becomes a content pivot. updateRequest moves the pivot
 * while shifting localPosition to compensate, then eases localScale toward the target.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ズーム
/// </summary>
[RequireComponent(typeof(QmaScrollRect))]
public class QmaZoom : MonoBehaviour
{

	///リクエスト情報
	private struct Request
	{
		public bool Updateing;
		public Vector2 Pivot;
		public float Scale;
		public float Rate;
	}

	[SerializeField]
	[Range(0f, 1f)]
	private float scaleMin = 1f;
	public float ScaleMin
	{
		get
		{
			return this.scaleMin;
		}
		set
		{
			this.scaleMin = value;
		}
	}

	[SerializeField]
	[Range(1f, 10f)]
	private float scaleMax = 3f;
	public float ScaleMax
	{
		get
		{
			return this.scaleMax;
		}
		set
		{
			this.scaleMax = value;
		}
	}

	/// <summary>
	/// Fraction of the remaining scale gap closed per frame: going from 1 to 3 the scale runs 2,
	/// 2.5, 2.75 and so on, ending after eight steps when the gap drops below 0.01.
	/// </summary>
	private const float DefaultMoveRate = 0.5f;

	//スクロール
	private QmaScrollRect scroll;

	//親のキャンバス
	private Canvas canvas;

	//横幅
	private float defaultWidth = 1f;
	//縦幅
	private float defaultHeight = 1f;

	//開始時のタップ距離
	private float startTouchDist = 1f;

	//開始時のスケール
	private float startTouchScale = 1f;

	//原点などの初期値
	private float defaultScale = 1f;
	private Vector2 defaultPivot = Vector2.zero;
	private Vector3 defaultPosition = Vector3.zero;

	//ズーム中かどうか
	private bool isZoom = false;

	//ズームが始まった直後のＦ
	private bool zoomFirst = false;

	private Request request;

	private void Awake()
	{
		this.canvas = this.gameObject.GetComponentInParent<Canvas>();
		this.scroll = this.gameObject.GetComponent<QmaScrollRect>();
	}

	private void Start()
	{
		this.request = new Request();

		//キャンバスの大きさから、ズーム時の最大量を計算
		Vector2 canvasReferenceSize = this.canvas.GetComponent<RectTransform>().sizeDelta;

		//スクロール領域から、ズーム時の最大量を計算
		Vector2 contentSize = this.scroll.content.sizeDelta;

		//キャンバスの画面比率（x = 1280, y = 720)*スケールがピッタリなので
		//縦幅と横幅は足すだけでよい
		this.defaultWidth = canvasReferenceSize.x + contentSize.x;
		// Unscaled content extent used by getPivoit and getLocalPosition; for example, a canvas
		// width of 1280 plus a content sizeDelta.x of 720 gives 2000.
		this.defaultHeight = canvasReferenceSize.y + contentSize.y;

		this.defaultPivot = this.scroll.content.pivot;
		this.defaultPosition = this.scroll.content.localPosition;
		this.defaultScale = this.scroll.content.localScale.x;

		// The defaults above must be captured before this call, because CenterScale restores
		// position and scale from them.
		this.SetDefault();
	}

	/// <summary>
	/// リクエストを更新
	/// </summary>
	private void updateRequest()
	{
		if (this.request.Updateing == false)
		{
			return;
		}

		RectTransform rectTransform = this.scroll.content;
		Vector2 prePivot = rectTransform.pivot;
		Vector3 prePosition = rectTransform.localPosition;

		// The pivot changes before getLocalPosition runs, because that method reads the current
		// pivot to work out how far to shift the position so the content stays visually in place.
		rectTransform.pivot = this.request.Pivot;
		//次のオブジェクト座標を計算
		Vector3 newposition = this.getLocalPosition(prePivot, prePosition);
		rectTransform.localPosition = (newposition);

		float scaleRequest = this.request.Scale;
		float preScale = rectTransform.localScale.x;

		//スケールを変化率に応じて、更新
		float applyScale = preScale + this.request.Rate * (scaleRequest - preScale);
		rectTransform.localScale = new Vector3(applyScale, applyScale, 1f);

		//スケールの進行度計算
		float progress = (applyScale - preScale) / (scaleRequest - preScale);

		// With rate 1, progress is 1 and the request ends in one step. When the target already
		// equals the current scale, progress is 0/0, but the 0.01 distance test still ends the
		// request.
		if (Mathf.Abs(scaleRequest - applyScale) < 0.01f || progress >= 1f)
		{
			//リクエスト更新終了
			this.request.Updateing = false;
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		//リクエスト更新
		this.updateRequest();

		// A double tap takes precedence over pinching and skips the rest of the frame.
		if (this.isDoubletap()) {
			this.SetDefault();
			return;
		}

		//前フレームまでにズームしていたか
		bool beforeZoom = this.isZoom;

		//２点以上タップ中ならズーム中
		this.isZoom = Input.touchCount >= 2;

		//ズーム中になったらスクロールをロック
		this.scroll.Lock = this.isZoom;

		//操作してなければ終了
		if (this.isZoom == false)
		{
			return;
		}

		//操作の起動フレーム
		if (beforeZoom != this.isZoom)
		{
			//起動したら次のフレームから比較開始
			this.zoomFirst = true;
		}

		//２点のスケールを取得（ミスってたらreturn）
		float touchScale = 1f;
		// A change too small for a new request leaves any pending request easing through
		// updateRequest.
		if (this.isTouchChange(out touchScale) == false)
		{
			return;
		}

		//ピボイット位置の計算
		Vector2 pivot = this.getPivoit(Input.GetTouch(0).position, Input.GetTouch(1).position);
		this.setRequest(pivot, touchScale, DefaultMoveRate);
	}

	private void setRequest(Vector2 _pivot, float _scale, float _rate)
	{
		this.request.Updateing = true;
		this.request.Rate = _rate;
		this.request.Pivot = _pivot;
		this.request.Scale = _scale;

		this.updateRequest();
	}

	//画面中心を基準にズーム
	public void CenterScale(float _scale, float _rate)
	{
		// スケールを初期スケールに一時的に戻す
		RectTransform rectTransform = this.scroll.content;
		// Scale is reset first because getLocalPosition sizes the pivot shift by the current
		// scale.
		rectTransform.localScale = new Vector3(this.defaultScale, this.defaultScale, 1f);

		//ピボットを初期にしないと、画面の中心座標を円形に指定できない
		Vector2 prePivot = rectTransform.pivot;
		Vector3 prePosition = rectTransform.localPosition;

		// 現ピボットを一時的に初期ピボットに
		rectTransform.pivot = this.defaultPivot;

		//次に表示させるオブジェクトの座標を計算
		Vector3 newPosition = this.getLocalPosition(prePivot, prePosition);
		rectTransform.localPosition = (newPosition);

		// 現位置を初期位置に
		Vector3 defaultPosition = this.getLocalPosition(this.defaultPivot, this.defaultPosition);
		// The pivot now equals defaultPivot, so the computed offset is zero and this places the
		// content exactly at defaultPosition.
		rectTransform.localPosition = (defaultPosition);

		//スクリーン左上から右下の範囲のスクリーン座標を取得＝画面中心
		Vector2 vecMin = new Vector2(0f, 0f);
		Vector2 vecMax = new Vector2((float)Screen.width, (float)Screen.height);

		//範囲のスクリーン座標から、ピボイット位置を算出（ピボイットで原点などが変わるので）
		Vector2 pivot = this.getPivoit(vecMin, vecMax);

		this.setRequest(pivot, _scale, _rate);
	}

	//画面中心を基準にズーム
	public void CenterScale(float _scale)
	{
		this.CenterScale(_scale, DefaultMoveRate);
	}

	//初期状態に戻す
	public void SetDefault()
	{
		this.CenterScale(this.scaleMin, 1f);
	}

	/// <summary>
	/// タップ情報からダブルタップしたかどうか判定
	/// </summary>
	private bool isDoubletap()
	{
		bool isDouble = false;

		if (0 < Input.touchCount)
		{
			foreach (Touch touch in Input.touches)
			{
				if (2 <= touch.tapCount)
				{
					isDouble = true;
					break;
				}
			}
		}
		return isDouble;
	}

	/// <summary>
	/// 初期状態と比較して、スケールが変更されたかどうか判定
	/// </summary>
	private bool isTouchChange(out float _scale)
	{
		bool isChange = false;

		_scale = 1f;

		//２点のタッチを取得
		Touch touch0 = Input.GetTouch(0);
		Touch touch1 = Input.GetTouch(1);

		//２点間の距離
		float touchDist = (touch0.position - touch1.position).magnitude;

		// On the first pinch frame, the finger distance and content scale become the baseline, and
		// the method reports a change with a rate of 1.
		if (this.zoomFirst == true)
		{
			//操作始まりなら、初期位置を更新
			this.startTouchDist = touchDist;
			this.startTouchScale = this.scroll.content.localScale.x;
			this.zoomFirst = false;
			isChange = true;
		}

		//初期位置と比較してスケールの変更率を計算
		float rate = touchDist / this.startTouchDist;

		//変更率が1付近だと判定できず変更されていないと判断
		if (Mathf.Abs(rate - 1f) > 0.1f)
		{
			isChange = true;
		}

		//初期位置スケールに変更率をかけて算出
		_scale = this.startTouchScale * rate;
		// Example: with a baseline distance of 200 and scale 1.5, a current distance of 240 gives
		// rate 1.2, past the 10% threshold, and scale 1.8 before clamping to scaleMin..scaleMax.
		_scale = Mathf.Clamp(_scale, this.scaleMin, this.scaleMax);

		return isChange;
	}

	/// <summary>
	/// スクリーン座標から、ピボイット位置を求める
	/// </summary>
	private Vector2 getPivoit(Vector2 _screenPosition1, Vector2 _screenPosition2)
	{
		//スクリーン座標から、操作間の真ん中を対象とする
		Vector2 screenPosition = ((_screenPosition1 + _screenPosition2) / 2f);
		Vector2 localPosition;

		//スクロールオブジェクトを対象とした各座標を取得
		RectTransform rectTransform = this.scroll.content;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, this.canvas.worldCamera, out localPosition);

		float wid = this.defaultWidth;
		float height = this.defaultHeight;

		//現在のオブジェクトのピボイット位置
		Vector2 prePivot = rectTransform.pivot;

		//アンカー座標から、スクリーン座標分の比で、ピボットを逆算
		Vector2 pivot = rectTransform.pivot;
		// The local point is measured from the current pivot, so adding wid * prePivot measures it
		// from the left edge. Width 2000, pivot 0.5 and local x 300 give (300 + 1000) / 2000 =
		// 0.65, and points outside the rect clamp to 0 or 1.
		pivot.x = Mathf.Min(Mathf.Max((localPosition.x + wid * prePivot.x) / wid, 0f), 1f);
		pivot.y = Mathf.Min(Mathf.Max((localPosition.y + height * prePivot.y) / height, 0f), 1f);

		return pivot;
	}

	/// <summary>
	/// スクロールオブジェクトのローカル座標取得
	/// </summary>
	/// <param name="_prePivot">前ピボイット</param>
	/// <param name="_prePosition">前座標</param>
	private Vector3 getLocalPosition(Vector2 _prePivot, Vector3 _prePosition)
	{
		Vector3 newPoistion = Vector3.zero;

		// The shift is (old pivot - new pivot) * scaled size, subtracted from the old position:
		// with scaled width 4000, old pivot 0.5 and new pivot 0.65, localX is -600 and x moves
		// right by 600, keeping the rect in place.
		Vector2 nowPivot = this.scroll.content.pivot;

		//現在スケールに合わせた各オブジェクトスクロールエリアサイズを算出
		float nowWidth = this.defaultWidth * this.scroll.content.localScale.x;
		float nowHeight = this.defaultHeight * this.scroll.content.localScale.y;

		//現在ピボットが左上基準に戻したときの座標を計算
		float localX = _prePivot.x * nowWidth - nowPivot.x * nowWidth;
		float localY = _prePivot.y * nowHeight - nowPivot.y * nowHeight;

		//前座標から座標の差分を減算
		newPoistion = new Vector3(_prePosition.x - localX, _prePosition.y - localY, _prePosition.z);

		return newPoistion;
	}
}
