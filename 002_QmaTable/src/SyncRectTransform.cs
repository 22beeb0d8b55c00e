/*
 * Copies a target RectTransform's rect size into this object's sizeDelta, its world position, or
 * both, in LateUpdate, each switched by its own flag. In play mode it can disable itself after one
 * sync; in edit mode it keeps syncing every frame.
 */
using UnityEngine;

[
	ExecuteInEditMode,
	RequireComponent( typeof( RectTransform ) )
]
/// <summary>
/// RectTransformとサイズをあわせる。
/// </summary>
public class SyncRectTransform : MonoBehaviour
{
	[
		SerializeField
		,Header("GameObjects")
		,ObjNullChecker.NotNull
	]
	private RectTransform m_target = null;

	[
		SerializeField
		,Header("Parameters")
		,ObjNullChecker.NotNull
	]
	private bool m_enableSize = false;

	[
		SerializeField
		,ObjNullChecker.NotNull
	]
	private bool m_enablePosition = false;

	[
		SerializeField
		,ObjNullChecker.NotNull
	]
	private bool m_autoDeActive = true;

	private RectTransform m_self = null;

	#region Properties
	public bool EnableSize
	{
		get { return this.m_enableSize; }
		set { this.m_enableSize = value; }
	}

	public bool EnablePosition
	{
		get { return this.m_enablePosition; }
		set { this.m_enablePosition = value; }
	}

	public RectTransform Self
	{
		get
		{
			// Fetched on first use and cached.
			if( null == this.m_self )
			{
				this.m_self = this.GetComponent<RectTransform>();
			}
			return this.m_self;
		}
	}
	#endregion Properties

	#region EventsFunction
	// Update is called once per frame
	void LateUpdate()
	{
		if( null == this.m_target ){
			return;
		}else{
			if( m_enableSize )
			{
				// The rect size goes into sizeDelta, which equals the size only when this object's
				// anchors coincide.
				this.Self.sizeDelta = new Vector2(
					this.m_target.rect.width,
					this.m_target.rect.height
				);
			}

			if( this.m_enablePosition )
			{
				this.Self.position = this.m_target.position;
			}

			if( m_autoDeActive )
			{
				// 実行中は一度同期したら自動的にOFFにする
				if( Application.isPlaying )
				{
					// After one synced frame in play mode the component turns itself off; set
					// enabled again to resync.
					this.enabled = false;
				}
			}
		}
	}
	#endregion EventsFunction

	#region Public
	public void SetTarget(RectTransform target)
	{
		this.m_target = target;
	}
	public void SetEnableSize(bool bEnable)
	{
		this.m_enableSize = bEnable;
	}
	#endregion Public
}
