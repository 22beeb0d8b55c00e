/*
 * Each frame, also in the editor, fits the camera on this GameObject to the shared frame from
 * AspectRatioKeeperManager. In either keep-ratio mode its pixel rectangle becomes the computed
 * frame; in Full mode it covers the whole viewport.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AspectRatioKeeper : MonoBehaviour
{
	private Camera			m_Camera;
	private uint			m_Counter;



	private void Awake()
	{
		m_Camera = GetComponent<Camera>();

		ExecKeep();
	}

	private void Update()
	{
		ExecKeep();
	}



	private void ExecKeep()
	{
		if( m_Camera == null ) return;


		AspectRatioKeeperManager.Info	info = AspectRatioKeeperManager.GetInfo();
		if( m_Counter == info.updateCount ) m_Counter = info.updateCount;
		
		switch( info.mode )
		{
		case AspectRatioKeeperManager.KeepMode.KeepRatio1:
		case AspectRatioKeeperManager.KeepMode.KeepRatio2:
			m_Camera.pixelRect = new Rect( info.screenX, info.screenY, info.screenW, info.screenH );
			break;
		case AspectRatioKeeperManager.KeepMode.Full:
			m_Camera.rect = new Rect( 0.0f, 0.0f, 1.0f, 1.0f );
			break;
		}
	}
}
