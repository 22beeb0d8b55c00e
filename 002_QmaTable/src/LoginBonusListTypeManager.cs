/*
 * Decides, from the cached login bonus list, whether to open the login bonus list sub-scene or go
 * straight to the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LoginBonusListTypeManager : MonoBehaviour
{
	private static LoginBonusListTypeManager m_self = null;
	public static LoginBonusListTypeManager Instance { get{ return m_self; } }

	public void Awake()
	{
		// The first instance to wake becomes Instance; later ones do not replace it.
		if ( m_self == null )
			m_self = this;
	}

	public void StartLoginBonusScene( MyPageSceneBase _baseRoot , UnityAction<SceneFlowBase.UserData> _action  )
	{
		var itemInfo = ResponseCacheBase<LoginBonusListTypeCache>.Instance;
		int length = itemInfo.List.Count;
		if ( length != 0 )
		{
			_baseRoot.AddSubScene(  "LoginBonusList", null, _action);
		}
		else
		{
			_action( null );
		}
	}
}
