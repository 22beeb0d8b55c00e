using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 矢印移動パラメータ演出用オブジェクト.
/// 別Canvasの座標を計算して移動する為にスクリプトで座標を管理する.
/// </summary>
public class ArrowObject : MonoBehaviour
{
	/// <summary>
	/// コールバック
	/// </summary>
	public delegate void Callback();


	/// <summary>
	/// 自身のRectTransform
	/// </summary>
	private RectTransform _rectTrans;
	/// <summary>
	/// 値を表示するためのText
	/// </summary>
	private Text _text;

	/// <summary>
	/// 終点
	/// </summary>
	private Vector3 _endPos;
	/// <summary>
	/// １フレーム辺りの移動距離
	/// </summary>
	private float _speedPerFrame;

	/// <summary>
	/// 終了時に呼ばれるコールバック
	/// </summary>
	private Callback _cb;


	/// <summary>
	/// コールバックを設定する.
	/// </summary>
	/// <param name="cb">終了コールバック</param>
	public void SetCallback( Callback cb )
	{
		// The callback runs once, just before the object destroys itself.
		_cb = cb;
	}


	private void FixedUpdate()
	{
		// Distances are measured in the parent's local space, the same space the start and end
		// points were converted into.
		Vector3 dir = _endPos - _rectTrans.localPosition;
		float distance = _speedPerFrame;
		float path = distance * distance;

		// Compares squared lengths to avoid a square root. Snaps to the end once the remaining
		// distance is less than one step.
		if ( dir.sqrMagnitude < path ) {
			// ゴール地点に到達したら破棄する
			transform.position = _endPos;

			// コールバック通知
			if ( _cb != null ) {
				_cb();
			}

			// Destroying here ends the animation, so FixedUpdate runs no further steps for this
			// arrow.
			Destroy( gameObject );
		} else {
			// Moves a fixed distance per physics step, so the speed depends on the fixed timestep
			// rather than the frame rate.
			dir.Normalize();
			dir *= distance;
			transform.localPosition = transform.localPosition + dir;
		}
	}


	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="canvas">canvas.</param>
	/// <param name="start">開始座標.</param>
	/// <param name="end">終了座標.</param>
	/// <param name="speedPerFrame">１フレーム当りの移動量.</param>
	/// <param name="ward">表示文字.</param>
	public void Initialize( Canvas canvas, Vector3 start, Vector3 end, float speedPerFrame, string ward )
	{
		_rectTrans = GetComponent<RectTransform>();
		// This assumes a Text exists in this object or its children; otherwise setting the text
		// throws.
		_text = gameObject.GetComponentInChildren<Text>();

		//スクリーン座標をCanvasの座標系に変換
		Vector2 localStart = ConvertScreenToCanvas( start, canvas );
		// Start and end are screen positions, turned into local points of the given canvas, so the
		// arrow can cross between canvases.
		Vector2 localEnd = ConvertScreenToCanvas( end, canvas );

		_rectTrans.localPosition = localStart;
		_endPos = localEnd;
		_speedPerFrame = speedPerFrame;
		_text.text = ward;
	}

	//Canvasの座標に変換
	private Vector2 ConvertScreenToCanvas( Vector3 screenPos, Canvas canvas )
	{
		RectTransform canvasRect = canvas.GetComponent<RectTransform>();
		Vector2 localPoint = Vector2.zero;
		// For a Screen Space Overlay canvas, worldCamera is null, which this conversion accepts.
		RectTransformUtility.ScreenPointToLocalPointInRectangle( canvasRect, screenPos, canvas.worldCamera, out localPoint );
		return localPoint;
	}
}
