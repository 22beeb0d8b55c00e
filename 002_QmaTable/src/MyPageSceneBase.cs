/*
 * Base class for stacked my-page sub-scenes. Awake syncs the header, applies this scene's footer
 * setting and wires the back button to Exit. Start collects every canvas, raycaster and camera in
 * the scene, places the scene one sort order above its MyPageSceneBase parent and disables the
 * parent's input and, unless asked otherwise, its rendering. Exit runs CoExiting, which undoes
 * those changes on the parent before the base exit. BGM labels are remembered per scene and in one
 * shared static field so they can be replayed on comeback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI = UnityEngine.UI;
using UnityEngine.Events;
using System;

/// <summary>
/// マイページシーンベースクラス ※各マイページシーンは派生クラスを継承して作成する
/// </summary>
public class MyPageSceneBase : SceneStackBase
{
	///--------------------------------------
	/// 戻るボタンのリソースを必要とするシーンはここに置いて下さい。
	///--------------------------------------
	public UI.Button	m_backButton		= null;
	/// <summary>
	/// フッターを抑止するか
	/// </summary>
	[SerializeField] protected bool	m_inactiveFooter	= false;
	/// <summary>
	/// このシーンに入った直前のフッターの遷移可否情報
	/// </summary>
	bool				m_beforeInactiveFooter;

	/// <summary>
	/// 戻る際に最後に実行させたいユーザー独自の処理
	/// </summary>
	System.Collections.IEnumerator m_coPreExitUserProcess;

	bool	m_bLeaveParentDisp = false;

	[HeaderAttribute("シーン名")]
	[SerializeField] string m_sceneTitle = string.Empty;

	List<Canvas>				m_canvases = new List<Canvas>();
	List<UI.GraphicRaycaster>	m_graphicRaycastetes = new List<UI.GraphicRaycaster>();
	List<Camera>				m_cameras = new List<Camera>();
	/// <summary>
	/// A root scene keeps 50. Each child takes its parent's value plus one, so the root is 50, its
	/// child 51 and a grandchild 52. FindFrontScene relies on these values.
	/// </summary>
	int							m_sortingOrder = 50;
	string						m_lastPlayBGMLabelLocal = string.Empty;

	/// <summary>
	/// 表示専用(全ルート共通分)
	/// 今表示しているシーンを特定する為
	/// </summary>
	static int CurrentBGMTrack { get; set; }

	static void InitBGMInfo()
	{
		CurrentBGMTrack = -1;
	}

	public int sortingOrder
	{
		get{ return m_sortingOrder; }
	}

	public System.Collections.IEnumerator CoPreExitUserProcess
	{
		set { m_coPreExitUserProcess = value; }
	}

	/// <summary>
	/// 親の表示物を消さないようにするオプション
	/// </summary>
	public bool LeaveParentDisp
	{ 
		get { return m_bLeaveParentDisp;  }
		set { m_bLeaveParentDisp = value;  }
	}

	//最前面にいるシーンを取得する
	public static MyPageSceneBase FindFrontScene()
	{
		// Picks the highest sortingOrder. On a tie, the earlier array entry wins; for orders 50,
		// 51 and 51 the first 51 is chosen.
		MyPageSceneBase frontScene = null;

		//MyPageSceneBase型から現在の全シーンを取得する
		MyPageSceneBase[] currentScenes = FindObjectsOfType<MyPageSceneBase>();

		if( currentScenes.Length == 0 )
		{
			//現在のシーン無し
			return null;
		}

		frontScene = currentScenes[0];

		//表示していた順に配列に保存されているものと仮定する
		for (int i = 0; i < currentScenes.Length; ++i)
		{
			if( frontScene.sortingOrder < currentScenes[i].sortingOrder)
			{
				frontScene = currentScenes[i];
			}
		}

		return frontScene;
	}

	/// <summary>
	/// シーンがreadyになる前に毎回読ませたいものはここに記載して下さい。
	/// </summary>
	protected void Awake()
	{
		base.Awake();

		//頭ヘッダの数値情報の更新をここで行う場合は引数値無しにする
		HeaderStatus.SyncUserParameter();

		/// フッター非活性時には、ROOTが切り替わる時にのみ発火する。
		if (null != SingletonBehaviour<FooterMenu>.Instance)
		{
			// The current interactability is saved before this scene's own setting is applied.
			// Passing true for m_inactiveFooter disables the footer.
			m_beforeInactiveFooter = SingletonBehaviour<FooterMenu>.Instance.GetInteractable();
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable(!m_inactiveFooter);
		}

		//---------------------------
		//表示専用
		if (this.isStackRoot)
		{
			InitBGMInfo();
		}
		//---------------------------

		//---------------------------
		//戻るボタンの追加
		//---------------------------
		SetBackButtonEvent(() =>
		{
			Exit();
		});
	}

	/// <summary>
	/// マイページ下層シーン初期化処理。Readyになる前に実行させたい内容は
	/// コード清流のため原則、この中に記載して下さい
	/// </summary>
	/// <remarks>
	/// 派生元で定義しているStartをオーバーライドするとその内容に阻害されてしまうので、
	/// 各マイページシーンのStart処理で再定義しています
	/// </remarks>
	/// <returns></returns>
	protected override IEnumerator Start()
	{
		// The base Start finishes first, so parentScene and isStackRoot are ready before they are
		// read below.
		yield return base.Start();

		//-------------------------------------------------------------
		// このシーンにて派生させて使用する事を前提とした、表示制御。
		//-------------------------------------------------------------
		//ヒエラルキー上に存在する
		//キャンバスを取得し、シーン遷移時に全てを消す
		m_canvases = new List<Canvas>();
		foreach (GameObject root in gameObject.scene.GetRootGameObjects())
		{
			// The true argument includes inactive objects, so hidden canvases are also switched
			// when the parent is hidden.
			m_canvases.AddRange(root.GetComponentsInChildren<Canvas>(true));
			m_graphicRaycastetes.AddRange(root.GetComponentsInChildren<UI.GraphicRaycaster>(true));
		}

		//ヒエラルキー上に存在する
		//カメラを取得し、シーン遷移時に全てを消す
		m_cameras = new List<Camera>();
		foreach (GameObject root in gameObject.scene.GetRootGameObjects())
		{
			m_cameras.AddRange(root.GetComponentsInChildren<Camera>(true));
		}

		//親が立ち上っている場合、
		/// その表示を無効にする
		MyPageSceneBase parent = this.parentScene as MyPageSceneBase;
		if (null != parent)
		{
			// Sort order comes only from a MyPageSceneBase parent. Without one, the default of 50
			// stays.
			m_sortingOrder = parent.sortingOrder + 1;
			/// 理想としては親の表示物を完全に無効にしたいが、
			/// メモリ開放できなくて逆に重くなる為、OnDisable等での制御は無し。
			if (!m_bLeaveParentDisp)
				parent.SetRenderObjectsEnable(false);
			// Raycasts are always disabled. With LeaveParentDisp set, the parent stays visible but
			// cannot be clicked.
			parent.SetRaycastObjectsEnable(false);
		}

		//ルートの場合にバックキーの登録は行わないようにする
		if (!this.isStackRoot)
		{
			// The key includes the scene name, and CoExiting unregisters the same key.
			BackKeyManager.Instance.Regist("StackScene:" + GetSceneName(), OnPushBackKey);
		}
	}

	protected virtual void Update()
	{
		base.Update();
	}

	/// <summary>
	/// Root シーンはこのメソッドを呼ばない前提。
	/// </summary>
	protected void OnDestroy()
	{
		//このシーンがなくなった場合、BGM記憶情報をクリア
		/// rootのシーンが消された場合には作動させない、残す
		if (this.isStackRoot)
		{
			// Only the stack root clears the shared BGM label. A child being destroyed leaves the
			// label in place.
			LastPlayBGMLabelGlobal = string.Empty;
		}
	}

	/// <summary>
	/// シーン遷移処理(マイページはすべて経由させる)
	/// </summary>
	/// <param name="sceneName"></param>
	/// <param name="sceneArg"></param>
	public void TransitScene( string sceneName, System.Object sceneArg = null )
	{
		// screen_stackが作り直される場合も通過してそうなので、
		// phaseによって弾くとよさそう。
		if( MyPage.instance == null )
		{
			// No transition takes place while there is no MyPage instance.
			return;
		}

		StartCoroutine(CoTransitScene(sceneName, sceneArg));
	}

	private IEnumerator CoTransitScene(string sceneName, object sceneArg = null)
	{
		if("MyPage" != sceneName)
		{
			// Any other scene is skipped if it is already loaded. "MyPage" is exempt because it
			// re-enters instead of loading.
			if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName).IsValid()) { yield break; }
		}

		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false);
		yield return ScreenInfo.WaitWipe();

		if("MyPage" == sceneName)
		{
			// MyPageシーンの場合は情報をマイページのReEntry処理に渡す
			MyPage.Page defaultPage = MyPage.Page.Home;

			// sceneArgに"defaultPage"が存在するならデフォルトページを変更
			Hashtable args = sceneArg as Hashtable;
			if (args != null && args.ContainsKey("defaultPage"))
			{
				// A "defaultPage" value must be a boxed MyPage.Page, or this cast throws.
				defaultPage = (MyPage.Page)args["defaultPage"];
			}

			// ※マイページは自身でSetSubSceneState()を呼び出してはいけない
			MyPage.instance.ReEntry(defaultPage, true);
			// ※ReEntry()がScreenInfo.WipeIn/WipeOutを呼び出す
		}
		else
		{
			MyPage.instance.SetSubSceneState(sceneName, sceneArg);
		}
	}

	/// <summary>
	/// 戻るボタンへの新規イベント設定処理
	/// 各ページのイベントを追加。
	/// 戻る動作は継いでいる必要があります。
	/// </summary>
	protected void SetBackButtonEvent(UnityEngine.Events.UnityAction action)
	{
		if (m_backButton == null)
			return;

		// 演出追加
		m_backButton.onClick.RemoveAllListeners();
		// The sound listener runs before the action. Derived scenes that call this replace the
		// Exit handler set in Awake.
		m_backButton.onClick.AddListener(() => { SoundPlayer.PlaySe("SD_TEACHER2"); });
		m_backButton.onClick.AddListener(action);
	}

	/// <summary>
	/// バックキー時のイベント
	/// </summary>
	private void OnPushBackKey()
	{
		// チュートリアル中は抑止しておく
		if (!ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
		{
			// The back key is ignored until the forced tutorial has ended.
			return;
		}

		Exit();
	}

	/// <summary>
	/// 終了要求に入る
	/// </summary>
	public override void Exit()
	{
		// Stopping by name and then starting means a repeated Exit restarts CoExiting instead of
		// running two copies.
		StopCoroutine("CoExiting");
		StartCoroutine("CoExiting");
	}

	/// <summary>
	/// 終了要求
	/// </summary>
	private IEnumerator CoExiting()
	{
		if (!this.isStackRoot)
		{
			BackKeyManager.Instance.Unregist("StackScene:" + GetSceneName());
		}

		// ユーザー指定の終了要求前処理を実行する
		if (m_coPreExitUserProcess != null)
		{
			// Waits until the user coroutine ends before restoring the parent.
			yield return m_coPreExitUserProcess;
		}

		/// リザルト系の表示等を行った場合、フッター等も更新するのが正解かも。
		/// それでいいのならば、プレイ終了後の表示を Result 系から ルートシーンに切り替える必要がある。
		/// その場合には、ReEntry は不要となる。
		//頭ヘッダの数値情報の更新をここで行う場合は引数値無しにする
		HeaderStatus.SyncUserParameter();

		/// 親キャンバスの表示を元に戻す
		if (null != this.parentScene)
		{
			MyPageSceneBase currentParent = this.parentScene as MyPageSceneBase;
			// Unity's bool conversion also treats a destroyed parent as false.
			if (currentParent)
			{
				currentParent.SetRenderObjectsEnable(true);
				currentParent.SetRaycastObjectsEnable(true);
			}
		}

		//破壊前にコルーチンを止めておく
		StopAllCoroutines();

		// Coroutines were stopped just above, so a pending CoTransitScene does not run into the
		// base exit.
		base.Exit();
	}

	/// <summary>
	/// マイページ遷移を伴った終了要求
	/// </summary>
	/// <param name="nextScene"></param>
	public void ExitWithMyPage(MyPage.NextScene nextScene)
	{
		// The static next target tells MyPage where to go once the root exits. The footer stays
		// locked in the meantime.
		MyPage.nextScene = nextScene;
		if (null != SingletonBehaviour<FooterMenu>.Instance)
		{
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
		}
		ExitRoot();
	}

	/// <summary>
	/// マイページ遷移を伴った終了要求
	/// </summary>
	/// <param name="nextSceneName"></param>
	public void ExitWithMyPage(string nextSceneName)
	{
		MyPage.nextSceneName = nextSceneName;
		// ByName makes MyPage use nextSceneName, set just above.
		MyPage.nextScene = MyPage.NextScene.ByName;
		if (null != SingletonBehaviour<FooterMenu>.Instance)
		{
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
		}
		ExitRoot();
	}

	public void SetRenderObjectsEnable(bool enable)
	{
		// Only the objects collected in Start are switched, so anything created later is not
		// affected.
		foreach (Camera cam in m_cameras)
		{
			cam.enabled = enable;
		}

		foreach (Canvas cv in m_canvases)
		{
			cv.enabled = enable;
		}
	}

	private void SetRaycastObjectsEnable(bool enable)
	{
		foreach (UI.GraphicRaycaster g in m_graphicRaycastetes)
		{
			g.enabled = enable;
		}
	}

	/// <summary>
	/// BGMを鳴らす
	/// </summary>
	/// <param name="label"></param>
	public void PlayBgm(string label)
	{
		// Both labels are recorded even when nothing plays. PlayBgm("") therefore clears what will
		// be replayed on comeback.
		m_lastPlayBGMLabelLocal = label;

		LastPlayBGMLabelGlobal = label;

		//---------------------------------------------
		// 表示専用
		//---------------------------------------------
		if (label != null && label != string.Empty)
		{
			BgmManager.instance.Play(label);
			CurrentBGMTrack = BgmManager.instance.playInstance.id;
		}
		//---------------------------------------------
	}

	/// <summary>
	/// カードバトル等の全画面シーンから戻ってきた際の処理
	/// </summary>
	protected override void OnSceneComeback(string _sceneName)
	{
		// Nothing is restored while the root is exiting.
		if (GetRoot().IsExiting)
		{
			return;
		}

		base.OnSceneComeback(_sceneName);

		/// 記憶情報の優先順位を
		/// 1. このページが持っている情報
		/// 2. 記憶後に再生した BGM
		/// として、最後に再生した情報を記憶しておく。
		if (m_lastPlayBGMLabelLocal != null && m_lastPlayBGMLabelLocal != string.Empty)
		{
			// The local label takes priority over the shared one. PlayBgm also overwrites the
			// shared label with whichever is chosen.
			PlayBgm(m_lastPlayBGMLabelLocal);
		}
		else if (LastPlayBGMLabelGlobal != null && LastPlayBGMLabelGlobal != string.Empty)
		{
			PlayBgm(LastPlayBGMLabelGlobal);
		}

		/// 各シーンが、フッターを抑止していない場合には解除しておく
		if (null != SingletonBehaviour<FooterMenu>.Instance)
		{
			// Reapplies this scene's footer setting after returning.
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable(!m_inactiveFooter);
		}
	}

	/// <summary>
	/// 表示専用
	/// </summary>
	static string LastPlayBGMLabelGlobal = string.Empty;
}
