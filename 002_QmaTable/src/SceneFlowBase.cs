/*
 * Loads scenes additively and lets a scene unload itself, passing an object argument to the newly
 * loaded scene's first SceneFlowBase. The static co_scene coroutine starts the load, registers
 * one-shot sceneLoaded and sceneUnloaded handlers keyed by scene name, and then waits as far as
 * its option asks. A loaded scene reads the passed object from userData.sceneArg, and Exit and the
 * wipe variants end it by unloading the scene that holds this component's GameObject.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// シーンベースクラス
/// 
/// シーン間でデータを受け渡す場合はこのクラスの派生でシーンを構築する必要がある
/// </summary>
public class SceneFlowBase : MonoBehaviour
{
	/// <summary>ユーザー用データ</summary>
	public class UserData
	{
		/// <summary>ロードされるシーンに渡したいデータ</summary>
		public object sceneArg;
		/// <summary>前に読み込んでいたシーンから受取るデータ</summary>
		public object sceneReturn;
	}
	/// <summary>ユーザー用データ</summary>
	private UserData m_userData = new UserData();
	public UserData userData { get { return m_userData; } }

	private float timestampCreate;
	/// <summary>生成からどれだけ時間が経過したか</summary>
	public float timestampSinceCreate
	{
		get
		{
			// Returns the raw Time.realtimeSinceStartup value captured in Awake, not a difference;
			// elapsed time is that value subtracted from the current realtimeSinceStartup.
			return timestampCreate;
		}
	}



	protected void Awake()
	{
		timestampCreate = Time.realtimeSinceStartup;
	}

	protected void Update()
	{
	}

	/// <summary>
	/// シーンを終了して前のシーンに復帰
	/// Exit内でUnloadSceneAsyncを呼んでいるので前のシーンに帰りたいだけならExitを呼ぶだけでいい
	/// </summary>
	public virtual void Exit()
	{
		StartCoroutine( CoExit() );
	}

	public virtual IEnumerator CoExit()
	{
		// Unloads by the name of the scene holding this GameObject, so every object in that scene,
		// this one included, goes with it.
		yield return SceneManager.UnloadSceneAsync(this.gameObject.scene.name);
	}


	public virtual void ExitWithWipe(ScreenInfo.WipePattern patern)
	{
		StartCoroutine(CoExitWithWipe(patern, false, QmaEnums.TipsType.Other));
	}

	public virtual void ExitWithWipe(ScreenInfo.WipePattern patern, bool bShowTips, QmaEnums.TipsType _tipsType = QmaEnums.TipsType.Other)
	{
		StartCoroutine(CoExitWithWipe(patern, bShowTips, _tipsType));
	}

	public IEnumerator CoExitWithWipe(ScreenInfo.WipePattern patern, bool bShowTips = false, QmaEnums.TipsType _tipsType = QmaEnums.TipsType.Other)
	{
		// Covers the screen first and waits until ScreenInfo reports its wipe step back to Idle
		// (at once if no ScreenInfo is enabled), so the unload happens behind a drawn cover.
		ScreenInfo.WipeIn(patern, false, false, bShowTips, _tipsType);
		yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());
		yield return new WaitForEndOfFrame();

		// Exit is virtual, so a derived class's exit sequence runs here instead of a bare unload.
		Exit();
		yield return null;
	}





	/// <summary>
	/// シーン切り替えコルーチン
	/// </summary>
	/// <param name="scene_name">切り替え先シーンの名称</param>
	/// <param name="option">処理モードを設定する</param>
	/// <param name="funcSceneLoaded">シーンロード完了時のコールバック</param>
	/// <param name="funcSceneUnloaded">シーン切り替え時のアンロードコールバック（SubScene時のみ必要）</param>
	/// <param name="sceneArg">受け渡すデータ</param>
	/// <returns>SceneFlowBase.CoSceneOption.SceneEnd以外ならコルーチン</returns>
	public static IEnumerator co_scene(string scene_name,
									   CoSceneOption option = CoSceneOption.SceneEnd,//処理モード
									   UnityAction<Scene, LoadSceneMode> funcSceneLoaded = null,//ロード完了コールバック
									   UnityAction<Scene> funcSceneUnloaded = null,//アンロードコールバック
									   object sceneArg = null)//受渡しデータ
	{
		// 遷移先のシーンが既に読み込まれている場合（メニューで読んだチュートリアルなど）は
		// 読み込みをスキップ
		// こうすると、シーンを「戻る」時にすでにロードされている状態でLoadSceneAsyncすると
		// ゲーム終了までシーンが残ってしまうバグが解消される
		if ( SceneManager.GetSceneByName( scene_name ).IsValid() ) {
			yield break;
		}

		SceneLoadedCallback cbLoaded = null;
		if ( funcSceneLoaded != null )
		{
			cbLoaded = new SceneLoadedCallback( scene_name, funcSceneLoaded );
		}

		if ( funcSceneUnloaded != null )
		{
			new SceneUnloadedCallback( scene_name, funcSceneUnloaded );
		}

		if( sceneArg != null )
		{
			// Subscribed after the caller's loaded callback, so it runs after that one; it ignores
			// its parameters, uses the captured scene_name, and stores sceneArg on the first root
			// object, in root order, that has a SceneFlowBase in its children.
			var cb = new SceneLoadedCallback(
			scene_name,
			( _scene_name, _funcSceneLoaded ) => {
				Scene scene = SceneManager.GetSceneByName(scene_name);
				GameObject[] aObj = scene.GetRootGameObjects();

				foreach (GameObject obj in aObj)
				{
					SceneFlowBase flowbase = obj.GetComponentInChildren<SceneFlowBase>();
					if (flowbase)
					{
						flowbase.userData.sceneArg= sceneArg;
						break;
					}
				}
			});
		}

		// シーンをあらかじめ読んでおく（Sceneという扱いはされているが画面にまだ表示はない）
		AsyncOperation asyncOp = null;
		asyncOp = SceneManager.LoadSceneAsync( scene_name, LoadSceneMode.Additive );

		// LoadRequest returns here, but the handlers registered above still fire when the load
		// finishes.
		if( option == CoSceneOption.LoadRequest )
		{
			yield break;
		}

		// 読み終わるまで待つ
		if( asyncOp == null )
		{
			// ロード失敗はリカバリーできないので、アプリケーションを終了します
			Application.Quit();

			// このコルーチンを終了してはいけないので、この後のゲーム続行をさせないために無限ループ
			while( true )
			{
				yield return null;
			}
		}
		yield return asyncOp;

		// ロードの完了を待つ
		if( option == CoSceneOption.LoadEnd )
		{
			cbLoaded = null;
			yield break;
		}

		// For SceneEnd, the default, the coroutine keeps running until the loaded scene is no
		// longer loaded, so a caller yielding on it waits out that scene's whole lifetime.
		yield return new WaitWhile( () => SceneManager.GetSceneByName( scene_name ).isLoaded );
	}

	public enum CoSceneOption
	{
		LoadRequest,   //ロードリクエストだけ飛ばす
		LoadEnd,       //ロードが完了するまで待つ
		SceneEnd,      //シーン切り替えが完了するまで待つ
	}



	/// <summary>
	/// シーン読み込み終了に伴うコールバック
	/// </summary>
	private class SceneLoadedCallback
	{
		private UnityAction<Scene, LoadSceneMode> m_Func;
		private string m_Name;

		/// <summary>
		/// Subscribing in the constructor makes the event hold this object, so it needs no other
		/// reference; it unsubscribes itself on the first load of a scene whose name matches
		/// exactly and ignores all other loads.
		/// </summary>
		public SceneLoadedCallback( string name, UnityAction<Scene, LoadSceneMode> func )
		{
			m_Name = name;
			m_Func = func;
			SceneManager.sceneLoaded += Callback;
		}

		public void Callback( Scene scene, LoadSceneMode mode )
		{
			if( scene.name.CompareTo( m_Name ) == 0 )
			{
				m_Func( scene, mode );
				SceneManager.sceneLoaded -= Callback;
			}
		}
	}

	private class SceneUnloadedCallback
	{
		private UnityAction<Scene> m_Func;
		private string m_Name;

		public SceneUnloadedCallback( string name, UnityAction<Scene> func )
		{
			m_Name = name;
			m_Func = func;
			SceneManager.sceneUnloaded += Callback;
		}

		public void Callback( Scene scene )
		{
			if( scene.name.CompareTo( m_Name ) == 0 )
			{
				m_Func( scene );
				SceneManager.sceneUnloaded -= Callback;
			}
		}
	}

}
