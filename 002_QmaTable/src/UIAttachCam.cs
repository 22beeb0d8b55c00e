/*
 * When enabled, switches this object's Canvas to Screen Space - Camera and binds it to the scene
 * camera whose name matches the chosen kind; it runs in edit mode too, and clears the binding on
 * disable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIAttachCam : MonoBehaviour
{
	public enum CameraKind
	{
		BG,
		UIUnder,
		UI,
		Tutorial,
		UITop,
	}

	public CameraKind cameraKind = CameraKind.UI;

	// Use this for initialization
	void OnEnable()
	{
		Canvas canvas = gameObject.GetComponent<Canvas>();
		if( canvas == null ) return;

		Camera cam = null;

		string srchCamName = GetCameraName( cameraKind );
		Camera[] cams = GameObject.FindObjectsOfType<Camera>();
		for( int i = 0; i < cams.Length; ++i ) {
			// Only an exact name match counts; the first one found wins.
			if( cams[i].name.CompareTo( srchCamName ) == 0 ) {
				cam = cams[ i ];
				break;
			}
		}
		// With no match, the canvas is left as it was.
		if( cam == null ) return;

		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = cam;
	}
	void OnDisable()
	{
		Canvas canvas = gameObject.GetComponent<Canvas>();
		if( canvas != null ) {
			canvas.worldCamera = null;
		}
	}

	public static string GetCameraName( CameraKind cameraKind )
	{
		switch( cameraKind ) {
			case CameraKind.BG:			return "BgCamera";
			case CameraKind.UIUnder:	return "UICameraUnder";
			case CameraKind.UI:			return "UICamera";
			case CameraKind.Tutorial:	return "UITutorialCamera";
			case CameraKind.UITop:		return "UITopCamera";
		}
		return string.Empty;
	}
}
