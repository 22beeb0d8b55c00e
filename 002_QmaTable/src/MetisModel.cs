/*
 * Thin wrapper over a model's Animator that plays motion triggers with a face index and toggles
 * renderers and layers across its whole hierarchy.
 */
using UnityEngine;

public class MetisModel : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator = null;

	// UnityEngine section ------------------------------

	void Awake()
	{
		// An Animator assigned in the inspector is kept; otherwise one is taken from this object.
		if( IsInitialized() == false ) Initialize();
	}

	// Public method ------------------------------

	public void Initialize()
	{
		m_animator = this.gameObject.GetComponent<Animator>();

	}

	public void Destroy()
	{
		Object.Destroy( this.gameObject );
	}

	public bool IsInitialized()
	{
		return m_animator != null;
	}

	public void SetVisible( bool _visible )
	{
		GameObjectExtensions.Extensions.SetRendererEnableRecursively( this.gameObject, _visible );
	}

	public void PlayMotion( string _trigger, Face _face = Face.None )
	{
		// Face.None is sent as 0, which is also Joy's value; Smile, for example, is sent as 7.
		m_animator.SetInteger( "face", _face == Face.None ? 0 : (int)_face );
		m_animator.SetTrigger( _trigger );
	}

	public void SetLayerFollowParent()
	{
		// Without a parent, the layer is left unchanged.
		if( this.transform.parent == null )
		{
			return;
		}

		GameObjectExtensions.Extensions.SetLayerRecursively( this.gameObject, this.transform.parent.gameObject.layer );
	}

	// enum definition ------------------------------

	public enum Face
	{
		None = -1,
		Joy,
		Normal,
		Decide,
		Surprise,
		Sad,
		BigLaugh,
		BitterSmile,
		Smile,
	};
}
