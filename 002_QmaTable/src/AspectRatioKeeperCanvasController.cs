/*
 * Sets the CanvasScaler on this GameObject to match width in KeepRatio1 mode and height in the
 * other modes, redoing this only when the manager's update counter has changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AspectRatioKeeperCanvasController : MonoBehaviour
{
	private CanvasScaler		m_CanvasScaler;
	private UInt32				m_Counter;



	private void Awake()
	{
		m_CanvasScaler = GetComponent<CanvasScaler>();

		// matchWidthOrHeight only takes effect in this match mode, so the component removes itself
		// in any other mode.
		if( m_CanvasScaler.screenMatchMode != CanvasScaler.ScreenMatchMode.MatchWidthOrHeight )
		{
			Destroy( this );
		}
	}

	private void LateUpdate()
	{
		Execute();
	}

	private void Execute()
	{
		AspectRatioKeeperManager.Info	info = AspectRatioKeeperManager.GetInfo();
		if( m_Counter == info.updateCount ) return;
		m_Counter = info.updateCount;

		switch( info.mode )
		{
		case AspectRatioKeeperManager.KeepMode.KeepRatio1:	//横向き用.
			m_CanvasScaler.matchWidthOrHeight = 0.0f;
			break;
		case AspectRatioKeeperManager.KeepMode.KeepRatio2:	//縦向き用.
			m_CanvasScaler.matchWidthOrHeight = 1.0f;
			break;
		case AspectRatioKeeperManager.KeepMode.Full:
			m_CanvasScaler.matchWidthOrHeight = 1.0f;
			break;
		}
	}
}
