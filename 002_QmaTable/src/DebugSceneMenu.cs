using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;


public class DebugSceneMenu : SceneFlowBase
{
	public class SceneInfomation
	{
		public string name;
		public string[] scenes;
	}

	public static SceneInfomation[] sceneInfomations = new SceneInfomation[]
	{
		new SceneInfomation
		{
			name = "頭からプレー",
			scenes = new []{ "GameRoot" },
		},
		new SceneInfomation
		{
			name = "アバタービューワー",
			scenes = new []{ "avatar_view" },
		},
		new SceneInfomation
		{
			name = "ストーリービューワー",
			scenes = new []{ "StoryTest" },
		},
		new SceneInfomation
		{
			name = "マルチプレーテスト",
			scenes = new []{ "multi_test" },
		},
		new SceneInfomation
		{
			name = "エネミーテスト",
			scenes = new []{ "EnemyTest" },
		},
	};
	public GameObject m_srcButton;
	public Transform m_buttonRoot;

	private class SceneButton
	{
		private GameObject m_go;
		public SceneButton( GameObject go )
		{
			m_go = go;
		}
		public Button.ButtonClickedEvent OnClick
		{
			get
			{
				return	m_go.GetComponentInChildren<Button>().onClick;
			}
		}
		public string Name
		{
			set
			{
				m_go.GetComponentInChildren<Text>().text = value;
			}
		}
	};

	new private void Awake()
	{
		base.Awake();
		m_srcButton.SetActive( false );
		StartCoroutine( CoMain() );
	}

	public void Start()
	{
		SetActiveSelf( true );
	}

	public IEnumerator CoMain()
	{
		yield return co_scene( "common", SceneFlowBase.CoSceneOption.LoadEnd );
		yield return co_scene( "Boot" );
		CreateMenu();
		yield return null;
	}

	new private void Update()
	{
		base.Update();

		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			for( int i = 0; i < SceneManager.sceneCount; i++ )
			{
				Scene scene = SceneManager.GetSceneAt( i );
				if( scene.name == "DebugSceneMenu" )
				{
					continue;
				}
				if( scene.name == "common" )
				{
					continue;
				}
				SceneManager.UnloadSceneAsync( scene );
			}
			SetActiveSelf( true );
		}
	}

	private void CreateMenu()
	{
		ClearMenu();

		foreach( var info in sceneInfomations )
		{
			var	go = Object.Instantiate( m_srcButton );
			go.SetActive( true );
			go.transform.SetParent( m_buttonRoot , false);
			var button = new SceneButton( go );
			button.Name = info.name;
			var sceneNames = info.scenes;
			button.OnClick.AddListener(() =>
			{
				foreach( string scene in sceneNames )
				{
					SceneManager.LoadScene( scene , LoadSceneMode.Additive );
				}

				var	commonScene = SceneManager.GetSceneByName( "common" );

				if( commonScene.IsValid( ) )
				{
					SceneManager.SetActiveScene( commonScene );
				}
				else
				{
					SceneManager.SetActiveScene( SceneManager.GetSceneByName( System.IO.Path.GetFileName( sceneNames[ 0 ] ) ) );
				}

				SetActiveSelf( false );
			});
		}
	}

	private void ClearMenu()
	{
		foreach( Transform t in m_buttonRoot )
		{
			if (m_srcButton.GetInstanceID() == t.gameObject.GetInstanceID()) continue;
			Object.Destroy( t.gameObject );
		}
	}

	private void SetActiveSelf( bool active)
	{
		foreach( Transform t in gameObject.transform )
		{
			t.gameObject.SetActive( active );
		}
	}
}
