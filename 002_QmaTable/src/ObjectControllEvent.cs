/*
 * Horizontal drags on a UI Image turn a separate root about the world up axis, a full screen width
 * making one full turn. Releasing the pointer with no drag since the press invokes TapAction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

[RequireComponent( typeof(Image) )]
public class ObjectControllEvent : MonoBehaviour, IBeginDragHandler,  IDragHandler,  IEndDragHandler, IPointerDownHandler, IPointerUpHandler {

	[SerializeField]
	GameObject controllRoot;
	public GameObject ControllRoot {
		get{ return controllRoot; }
		set{ controllRoot = value; }
	}

	System.Action tapAction;
	public System.Action TapAction {
		get{ return tapAction; }
		set{ tapAction = value; }
	}

	bool isDrag = false;
	Quaternion dragBeginQt = Quaternion.identity;
	Vector2 dragBeginPosition = Vector2.zero ;
	public void OnBeginDrag( PointerEventData eventData ) {
		isDrag = true;
		dragBeginPosition = eventData.position ;

		if( controllRoot == null ){
			return;
		}
		dragBeginQt = controllRoot.transform.rotation;
	}
	public void OnDrag( PointerEventData data ) {
		// The flag is set even when no root is assigned, so a drag still suppresses the tap.
		isDrag = true;
		if( controllRoot == null ){
			return;
		}
		Vector2 dragDistance = data.position - dragBeginPosition;
		float screeWidth = Screen.width;
		// For example, on a screen 1080 pixels wide a 270-pixel drag to the right gives 90. That
		// is applied as -90 degrees on top of the rotation saved at drag start, so the rotation is
		// absolute from the start rather than cumulative.
		float roteVal = 360f * (dragDistance.x / screeWidth );

		controllRoot.transform.rotation = dragBeginQt * Quaternion.AngleAxis( -roteVal, Vector3.up );
	}
	public void OnEndDrag( PointerEventData eventData ) {
	}
	public void OnPointerDown( PointerEventData eventData ) {
		isDrag = false;
	}


	public void OnPointerUp ( PointerEventData eventData ) {
		bool tapResult = true;
		if( isDrag ){
			tapResult = false;
		}
		isDrag = false;
		if (tapAction != null && !tapAction.Target.Equals(null) && tapResult )
		{
			tapAction();
		}
	}


}
