using UnityEngine;

public class DebugEventPropView : MonoBehaviour
{
	[SerializeField]
	private QmaAvatarUnit unit = null;

	void Start( )
	{
		unit.LoadDefaultSet( );
	}
}
