/*
 * Sizes this RectTransform to the parameter's reference height and a width scaled by the frame's
 * aspect. For example, height 1920 with a 1080×1920 frame gives ratio 0.5625 and width 1080.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AspectRatioKeeperCanvasRoot : MonoBehaviour
{
	private RectTransform		m_RectTransform;
	private UInt32				m_Counter;



	private void Awake()
	{
		m_RectTransform = GetComponent< RectTransform >();

		Execute();
	}

	private void LateUpdate()
	{
		Execute();
	}

	private void Execute()
	{
		AspectRatioKeeperManager.Info	info = AspectRatioKeeperManager.GetInfo();
		if( m_Counter == info.updateCount ) return;

		float	height = (float)info.m_Param.height;
		float	ratio = info.screenW / info.screenH;
		float	width = (float)Math.Floor( (float)info.m_Param.height * ratio );
		if( (float.IsNaN( width ) == false)&&(float.IsNaN( height ) == false) )
		{
			m_RectTransform.sizeDelta = new Vector2( width, height );

			// The counter is stored only after a non-NaN size, so a failed calculation is tried
			// again next frame.
			m_Counter = info.updateCount;
		}
	}
}
