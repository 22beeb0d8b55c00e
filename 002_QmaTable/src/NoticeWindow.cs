/*
 * Shows a native web view inside the screen area covered by webViewArea, driven by a per-frame
 * step machine. Start attaches the WebViewObject. The first Update (Step.In is the enum's default)
 * maps the RectTransform to clamped screen pixels and opens the page, and Wait handles the back
 * key. CloseWindow hides the view, so the next Update calls Exit once and parks in End.
 */
using System.Collections;
using UnityEngine;

// ネイティブWebView起動用サンプル
// セーフエリア（ディスプレイの有効な領域）に対応する場合にも考慮
public class NoticeWindow : MyPageSceneBase
{
	WebViewObject m_WebView;
	public Canvas targetCanvas;
	public RectTransform webViewArea;

	enum Step {
		In,
		Wait,
		Out,
		End,
	}
	Step m_Step;

	private void Awake()
	{
		base.Awake();
	}

	protected override IEnumerator Start()
	{
		m_WebView = gameObject.AddComponent<WebViewObject>();
		yield return base.Start();
	}

	protected override void Update()
	{
		base.Update();

		switch ( m_Step ) {
		case Step.In:
			{
				// Corners come from rt.position plus or minus half the lossy-scaled size, which
				// treats the position as the rect's center, and are projected through the canvas
				// camera.
				Vector2[] screenPos = RectToScreen( webViewArea );
				Rect targetRectInScreen = new Rect();
				targetRectInScreen.xMin = screenPos[0].x;
				targetRectInScreen.xMax = screenPos[1].x;
				targetRectInScreen.yMin = screenPos[0].y;
				targetRectInScreen.yMax = screenPos[1].y;

				if ( targetRectInScreen.xMin < 0 ) targetRectInScreen.xMin = 0;
				if ( targetRectInScreen.xMax > Screen.width ) targetRectInScreen.xMax = Screen.width;
				if ( targetRectInScreen.yMin < 0 ) targetRectInScreen.yMin = 0;
				if ( targetRectInScreen.yMax > Screen.height ) targetRectInScreen.yMax = Screen.height;

				m_WebView.Init();
				// Margins are left, top, right, bottom in pixels, with top measured from yMax
				// because screen y grows upward; e.g. on 1080x1920 an area from (100,200) to
				// (980,1700) gives margins 100, 220, 100, 200.
				m_WebView.SetMargins(
					(int)targetRectInScreen.xMin,
					(int)Screen.height - (int)targetRectInScreen.yMax,
					(int)Screen.width - (int)targetRectInScreen.xMax,
					(int)targetRectInScreen.yMin);
				m_WebView.SetVisibility(true);
				m_WebView.LoadURL( "https://google.co.jp" );
				m_Step = Step.Wait;
			}
			break;

		case Step.Wait:
			if ( QMAInput.IsTriggerBackKey() ) {
				// The back key first walks back through the page history and closes the window
				// only when there is no history left.
				if ( m_WebView.CanGoBack() ) {
					m_WebView.GoBack();
				} else {
					CloseWindow();
				}
			}
			break;

		case Step.Out:
			Exit();
			m_Step = Step.End;
			break;

		case Step.End:
			break;

		}
	}

	public void CloseWindow()
	{
		SoundPlayer.PlaySe( "SD_BUTTON1" );
		m_WebView.SetVisibility( false );
		m_Step = Step.Out;
	}

	void OnDrawGizmos() // 可視化
	{
		// RectTransformをスクリーン座標に変換
		Rect webViewRect = RectTransformToScreenSpace( webViewArea );

		// スクリーン座標のWebViewArea
		Vector3[] webViewPos = new Vector3[]{
			new Vector3( webViewRect.xMin, webViewRect.yMin, transform.position.z ),
			new Vector3( webViewRect.xMin, webViewRect.yMax, transform.position.z ),
			new Vector3( webViewRect.xMax, webViewRect.yMin, transform.position.z ),
			new Vector3( webViewRect.xMax, webViewRect.yMax, transform.position.z ),
		};
		Gizmos.color = Color.red;
		Gizmos.DrawLine( webViewPos[0], webViewPos[1] );
		Gizmos.DrawLine( webViewPos[1], webViewPos[3] );
		Gizmos.DrawLine( webViewPos[3], webViewPos[2] );
		Gizmos.DrawLine( webViewPos[2], webViewPos[0] );
	}

	Rect RectTransformToScreenSpace( RectTransform rt )
	{
		Vector2 size = Vector2.Scale( rt.rect.size, rt.lossyScale );
		// Returns the lossy-scaled rect centered on rt.position, without any camera projection;
		// only the gizmo uses it.
		return new Rect( (Vector2)rt.position - ( size * 0.5f ), size );
	}

	Vector2[] RectToScreen( RectTransform rt )
	{
		Vector2 size = Vector2.Scale( rt.rect.size, rt.lossyScale );
		Vector2[] screenPositions = new Vector2[2];
		screenPositions[0] = RectTransformUtility.WorldToScreenPoint( targetCanvas.worldCamera, rt.position - new Vector3( size.x * 0.5f, size.y * 0.5f ) );
		screenPositions[1] = RectTransformUtility.WorldToScreenPoint( targetCanvas.worldCamera, rt.position + new Vector3( size.x * 0.5f, size.y * 0.5f ) );
		return screenPositions;
	}
}
