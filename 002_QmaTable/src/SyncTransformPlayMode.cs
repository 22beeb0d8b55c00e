using UnityEngine;

/// <summary>
/// のターゲットに追従する
/// </summary>
/// CanvasScalerでSizeが変更されるとちらつくので、PlayModeのみ実行する
public class SyncTransformPlayMode : MonoBehaviour
{
	/// <summary>
	/// 追従ターゲット
	/// </summary>
	[SerializeField]
	private Transform m_target;

	[SerializeField]
	private bool m_bEnablePosition;

	public Transform Target
	{
		set { this.m_target = value;}
	}

	public bool EnablePosition
	{
		get { return this.m_bEnablePosition; }
		set { this.m_bEnablePosition = value; }
	}

	// Use this for initialization
	void Start()
	{}
	
	// Update is called once per frame
	void Update()
	{
		// Copies only the world position. Rotation and scale are left alone.
		if( null == this.m_target ) return;

		if( this.EnablePosition )
		{
			this.transform.position = this.m_target.position;
		}
	}
}
