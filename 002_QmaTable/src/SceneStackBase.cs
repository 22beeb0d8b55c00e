/*
 * Builds a tree of additively loaded scenes where each parent tracks its children and is told when
 * they close. AddSubScene runs co_scene_stack, which loads the child through co_scene and, on
 * load, links the child's first SceneStackBase to this one with a depth id one greater than the
 * parent's. Exit first exits every child, waits until each child scene's unload has removed it
 * from the list through the sceneUnloaded handler, then notifies the parent and unloads itself.
 * Back-key input is parked on an empty handler while a child is loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// スタック型のシーンフローでシーンを構築するリングコンし親クラス
/// </summary>
public class SceneStackBase : SceneFlowBase
{
	/// <summary>SubScene終了時の呼び出しコールバック型</summary>
	public class OnSceneExitEvent : UnityEvent<UserData> { };
	public class OnSceneUnloadEvent : UnityEvent { };


	/// <summary>生成をキャッチするためのハンドルになるシーン</summary>
	static private SceneStackBase m_lastAddedScene = null;

	/// <summary>親シーン</summary>
	private SceneStackBase m_parentScene = null;

	/// <summary>子シーンの配列</summary>
	private List<SceneStackBase> m_childScenes = new List<SceneStackBase>();


	/// <summary>シーンの名称</summary>
	private string m_sceneName = string.Empty;

	/// <summary>親シーンのハンドルらを確立するために自分に与える語順番号</summary>
	private uint m_stackIncId = 0;

	/// <summary>SubSceneの終了コールバック</summary>
	private OnSceneExitEvent m_onSubSceneCallback = new OnSceneExitEvent();
	private OnSceneUnloadEvent m_onSubSceneUnloadCallback = new OnSceneUnloadEvent();

	/// <summary>終了中のフラグ</summary>
	private bool m_bIsExiting = false;
	public bool IsExiting{ get{ return m_bIsExiting; } }

	//-------------------------------------------------------------
	public SceneStackBase parentScene { get { return m_parentScene; } }
	public bool isStackRoot { get { return (null == m_parentScene); } }
	public int childSceneCount { get { return m_childScenes.Count; } }
	public uint stackIncId { get { return m_stackIncId; } }
	static public SceneStackBase lastAddedScene{ get { return m_lastAddedScene; } }


	//-------------------------------------------------------------
	/// <summary>最後に追加されたシーンを探す</summary>
	static public SceneStackBase FindLastAddedScene()
	{
		// Picks the SceneStackBase with the largest depth id among all loaded ones; on ties the
		// earliest in the returned array wins, e.g. ids 0, 1, 1 give the first id-1 scene.
		SceneStackBase[] aScene = FindObjectsOfType<SceneStackBase>();
		if( aScene.Length == 0 ) return null;

		SceneStackBase topScene = aScene[0];
		for( int i = 0; i < aScene.Length; ++i )
		{
			if( topScene.stackIncId < aScene[i].stackIncId )
			{
				topScene = aScene[i];
			}
		}
		return topScene;
	}


	/// <summary>
	/// 開始処理
	/// </summary>
	protected void Awake()
	{
		// This Awake hides the base method, so the creation timestamp is only recorded through
		// this explicit call; the scene name is cached because unloads are matched against it
		// later.
		base.Awake();
		m_sceneName = this.gameObject.scene.name;

		// シーンがすべて閉じた状態を検出するために、アンロードのたびにコールバックを出すようにする
		SceneManager.sceneUnloaded += OnUnloadedScene;
	}

	private void OnDestroy()
	{
		// Unsubscribes the static event handler so a destroyed instance is not called on later
		// unloads.
		SceneManager.sceneUnloaded -= OnUnloadedScene;
	}

	virtual protected IEnumerator Start()
	{
		yield return null;
	}

	public override void Exit()
	{
		StartCoroutine( CoExitingStackScenes() );
	}

	/// <summary>
	/// 関連するシーンがすべて整理されるまで待つ
	/// ループ内で子シーンを呼び出さないように注意
	/// </summary>
	private IEnumerator CoExitingStackScenes()
	{
		// Set before children exit so each child, seeing its parent exiting, skips its exit
		// callbacks; e.g. in A→B→C, A.ExitRoot exits B and C, C's unload empties B's list, B tells
		// A it came back without invoking its callbacks, then B unloads and empties A's list.
		m_bIsExiting = true;

		ExitChildScenes();

		// Children are removed only by OnUnloadedScene, so this waits for their actual unloads,
		// not just their Exit calls.
		yield return new WaitWhile( () => childSceneCount != 0 );

		if( parentScene )
		{
			parentScene.OnSceneComeback( GetSceneName() );

			if( !parentScene.IsExiting ) {
				m_onSubSceneCallback.Invoke( userData );
			}
		}

		base.Exit();
	}


	/// <summary>
	/// 派生したシーンすべて抜ける
	/// </summary>
	public void ExitChildScenes()
	{
		for( int i = 0; i < m_childScenes.Count; ++i )
		{
			// Exit only starts a coroutine and removes nothing from the list, so the index stays
			// valid through the loop.
			m_childScenes[i].Exit();
		}
	}

	/// <summary>このシーンもろとも階層にあるすべてのシーンを抜ける</summary>
	public void ExitRoot()
	{
		SceneStackBase topScene = GetRoot();
		topScene.Exit();
	}

	/// <summary>
	/// 階層にある一番上までの派生シーンを終了
	/// </summary>
	public void ExitToRoot()
	{
		SceneStackBase topScene = GetRoot();
		topScene.ExitChildScenes();
	}

	/// <summary>階層にある最上位シーンを参照する</summary>
	public SceneStackBase GetRoot()
	{
		SceneStackBase scene = this;
		while( !scene.isStackRoot )
		{
			scene = scene.parentScene;
		}
		return scene;
	}

	/// <summary>
	/// シーンのロードと初期化が完了するまでのコルーチン
	/// </summary>
	public IEnumerator co_scene_stack( string scene_name,
									   object _sceneArg,
									   UnityAction<UserData> onSceneEndCallback,
									   UnityAction onSceneUnloadCallback = null )
	{
		// 既に同じシーンが読み込まれているのかを確認
		Scene checkScene = SceneManager.GetSceneByName( scene_name );
		// Returns without loading or registering anything when a scene of that name is already
		// present, so no child link or callback is added.
		if( checkScene.IsValid() )
		{
				yield break;
		}


		// Registered before loading and removed after it, so the back key hits an empty handler
		// for the whole load.
		OnChildSceneLoadStart( scene_name );

		yield return co_scene( scene_name,
							   CoSceneOption.LoadEnd,//ロード完了まで
							   ( _scene, _sceneFlowBase ) =>
							   {
								   Scene scene = SceneManager.GetSceneByName( _scene.name );
		GameObject[] aObj = scene.GetRootGameObjects();

								   foreach( GameObject obj in aObj )
								   {
									   // Only the first root object with a SceneStackBase in its
									   // children is linked; any others in the scene get no
									   // parent.
									   SceneStackBase stackbase = obj.GetComponentInChildren<SceneStackBase>();
									   if( stackbase != null )
									   {
										   stackbase.m_parentScene = this;
										   stackbase.AddCallbackOnExit( onSceneEndCallback );
										   stackbase.AddCallbackOnUnload( onSceneUnloadCallback );
										   // The parent was just set to this, so the id is this
										   // scene's id plus one, e.g. a root with 0 gives its
										   // child 1 and its grandchild 2.
										   stackbase.m_stackIncId = (uint)( ( stackbase.m_parentScene == null ) ? 0 : ( stackbase.m_parentScene.stackIncId + 1 ) );
										   m_childScenes.Add( stackbase );
										   break;
									   }
								   }

							   },
							   null,
							   _sceneArg );

		OnChildSceneLoadEnd( scene_name, _sceneArg );
	}

	public void AddSubScene( string sceneName,
							 object sceneArg = null,
							 UnityAction<UserData> onSceneEndCallback = null )
	{
		AddSubScene( sceneName, sceneArg, onSceneEndCallback, null );
	}


	/// <summary>
	/// シーンを派生させる
	/// </summary>
	/// <param name="sceneName">派生させるシーン名</param>
	/// <param name="sceneArg">派生先へ渡したいデータ</param>
	/// <param name="onSceneEndCallback">派生先終了時に呼び出してほしいコールバック</param>
	public void AddSubScene( string sceneName,
							 object sceneArg,
							 UnityAction<UserData> onSceneEndCallback,
							 UnityAction onSceneUnloadCallback )
	{
		StartCoroutine( co_scene_stack( sceneName, sceneArg, onSceneEndCallback, onSceneUnloadCallback ) );
	}

	/// <summary>
	/// child scene load start
	/// </summary>
	protected virtual void OnChildSceneLoadStart( string _sceneName )
	{
		//ロード中の割り込みを抑制
		SingletonBehaviour<BackKeyManager>.Instance.Regist("StackSceneLoading:" + _sceneName, BackKeyEmptyFunction );
	}

	/// <summary>
	/// child scene load end
	/// </summary>
	protected virtual void OnChildSceneLoadEnd( string _sceneName, object _arg )
	{
		// The key must match the string built in OnChildSceneLoadStart for the handler to be
		// removed.
		SingletonBehaviour<BackKeyManager>.Instance.Unregist("StackSceneLoading:" + _sceneName);
	}

	// Hack 
	// 子viewからcomback時に親viewをケアする
	protected virtual void OnSceneComeback(string _sceneName ) {}

	/// <summary>
	/// シーンがアンロードされたときに呼ばれる
	/// アンロードされたシーンが属する全階層が閉じたタイミングを探すために使う
	/// </summary>
	private void OnUnloadedScene( Scene unloadedScene )
	{
		// GetSceneAt は現段階では誤動作するので、この方法でリストから削除している
		// 子シーンは後から開いた後にアンロードが完了する可能性もあるので、
		// 単純にリストから取り出して駄目なため
		// ただし、「ロード終了前」にアンロードすると見つからないままでリストに残るので、
		// リストが空になるタイミングではなく、生成したシーンがアンロードされたタイミングで
		// 呼ぶべき
		int unloadedIndex = m_childScenes.FindIndex( _scene => ( _scene.GetSceneName() == unloadedScene.name ) );
		if( 0 <= unloadedIndex )
		{
			m_childScenes.RemoveAt( unloadedIndex );
		}
		m_onSubSceneUnloadCallback.Invoke();
	}

	/// <summary>シーンの終了時に呼ばれるコールバックを追加する</summary>
	protected void AddCallbackOnExit( UnityAction<UserData> onSceneEndCallback )
	{
		if( onSceneEndCallback != null )
		{
			m_onSubSceneCallback.AddListener( onSceneEndCallback );
		}
	}

	/// <summary>シーン終了時（Unloaded）の呼ばれるコールバックを追加する</summary>
	protected void AddCallbackOnUnload( UnityAction onSceneUnloadCallback )
	{
		if( onSceneUnloadCallback != null )
		{
			m_onSubSceneUnloadCallback.AddListener( onSceneUnloadCallback );
		}
	}

	/// <summary>シーンの名称を取得する</summary>
	public string GetSceneName()
	{
		return m_sceneName;
	}


	// シーンをロード中は BackKeyManager では、Update を呼ばれないのだが、
	// 空の関数が設定されていないと、一つ後ろに回ってしまう。
	// そのために、この空の関数を登録する。
	public void BackKeyEmptyFunction(){}
}
