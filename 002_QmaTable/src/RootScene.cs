using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using QmaTable;
using QmaEnums;

public class RootScene : SceneFlowBase
{
	private static RootScene	s_Instance;

	// カメラ。
	[SerializeField]
	public Camera				cameraInit;

	// リスタートフラグ。
	[SerializeField]
	public bool					m_bReset = false;		// リスタートしたい時にtrueを書き込んで下さい。

	[SerializeField]
	public bool					m_bResetDownloadFull = false;	// これはリブートでダウンロードをフルスキップする場合に使ってください。

	[SerializeField]
	public bool					m_bStartAuto = false;

	[SerializeField]
	public bool					m_bVerifyFull = false;	// データベリファイを100%実行する

	// リスタートカウント。
	public static int			s_cntReset = 0;

	// リスタートフラグ。
	private static bool			s_bRebooting = false;

	// タイトル中フラグ。
	public static bool			s_bInTitle = true;

	// タイトルシーン向け出力パラメータ取得(resumeBattle)
	private CoroutineOutParameter<TitleScene.Output> m_TitleResult;

	[SerializeField]
	private StringAccessor		stringTableData;

	private QmaSettingFile		settings;

	// コルーチン実体。
	private Coroutine			m_MainCoroutine = null;

	private void Awake()
	{
		s_Instance = this;

		Debug.unityLogger.logEnabled = false;

		Application.lowMemory += OnLowMemory;

		base.Awake();

		GameInfo.Initialize();

		GameInfo.app.SetBootFromRootScene( true );
	}

	// Use this for initialization
	void Start ()
	{
		StartCoroutine( co_scenario_init() );

		InitProfiler();
	}
	
	// Update is called once per frame
	void Update ()
	{
		base.Update();

		// リスタート
		if( s_Instance.m_bReset && m_MainCoroutine != null )
		{
			s_Instance.m_bReset = false;

			StopAllCoroutines();

			m_MainCoroutine = null;

			s_cntReset += 1;

			StartCoroutine( co_scenario_restart() );
		}
	}

	public static bool isInTitle
	{
		get
		{
			return s_bInTitle;
		}
	}

	// リブートが必要となる処理が走る際に呼び出して下さい。
	public static void RebootRequest( bool bDownloadFull = false, bool bStartAuto = false, bool bVerifyFull = false )
	{
		if( GameInfo.app.GetBootFromRootScene() )
		{
			s_Instance.m_bReset				= true;
			s_Instance.m_bResetDownloadFull = bDownloadFull;
			s_Instance.m_bStartAuto			= bStartAuto;
			s_Instance.m_bVerifyFull		= bVerifyFull;
		}
	}

	// どれだけのリブートが走ったか様子見したい場合用。
	public static int RebootCount()
	{
		return s_cntReset;
	}

	public static bool IsRebooting()
	{
		return s_bRebooting;
	}

	public static IEnumerator CoScene( string scene_name, CoSceneOption option = CoSceneOption.SceneEnd, UnityAction<Scene, LoadSceneMode> funcSceneLoaded = null, UnityAction<Scene> funcSceneUnloaded = null )
	{
		yield return co_scene( scene_name, option, funcSceneLoaded, funcSceneUnloaded, null );

		if( option == CoSceneOption.SceneEnd )
		{
			m_prevMainScene = scene_name;
		}
	}

	private IEnumerator co_scenario_init()
	{
		settings = QmaSettingFile.GetInstance();
		if(settings.IsLoaded() == false) {
			settings.Save();
		}

		yield return CoScene( "common", CoSceneOption.LoadEnd, (scene, mode)=>{ return; } );
		
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("common"));

		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, true, false, false, QmaEnums.TipsType.Other );
		yield return ScreenInfo.WaitWipe();

		// launch
		QmaAdjust.AdjustLaunchEvent();

		// カメラ削除
		Destroy( cameraInit.gameObject );
		GameObject cameraParent = GameObject.Find("Cameras");
		if( cameraParent != null )
		{
			Transform trans_camera = cameraParent.transform.Find("Camera_norender(debug)");
			if( trans_camera != null )
			{
				trans_camera.gameObject.SetActive( false );
			}
		}

		// メインスタート
		m_MainCoroutine = StartCoroutine( co_scenario_main( false ) );
	}

	private void ResponseChacheClean()
	{
		ResponseCacheBase<CharacterCache>.Clean();
		ResponseCacheBase<FragmentsCache>.Clean();
		ResponseCacheBase<WeaponCache>.Clean();
		ResponseCacheBase<DungeonCache>.Clean();
		ResponseCacheBase<AvatarCache>.Clean();
	}

	private IEnumerator co_scenario_restart()
	{
		// ブラックスクリーン状態にする。
		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, true, false, false, QmaEnums.TipsType.Other );

		yield return new WaitWhile( () => ScreenInfo.IsWipeSync() == false  );

		s_bRebooting = true;

		// 各種を開放していく。

		// 1、チュートリアル通知。
		TutorialScript.DestroyInstance();

		// 1.5、ウェブソケットおしまい。
		yield return QmaWebsocketObject.CoFinishWebsocket();

		DeckPreload.instance.SetMode( DeckPreload.Mode.None );

		// 2、アンロード
		{
			var list = new Dictionary<string, bool>(){ { "GameRoot", true }, { "common", true } };
			var unloadList = new List<AsyncOperation>();
			for(int i = SceneManager.sceneCount - 1; i >= 0; --i)
			{
				var scene = SceneManager.GetSceneAt(i);
				if( list.ContainsKey( scene.name ) == false )
				{
					unloadList.Add( SceneManager.UnloadSceneAsync( scene.name) );
				}
			}
			for(int loop = 0; loop < unloadList.Count; ++loop)
			{
				yield return unloadList[ loop ];
			}
		}

		// 3、全グローバルコルーチンを終了させ、全通知を削除する。
		SingletonBehaviour<GlobalCoroutineManager>.Instance.RemoveAll();

		Thumbnail.Factory.ClearPool();

		DialogManager.Instance.DialogAllDelete();

		yield return Utils.UnloadUnusedAssets();

		SingletonBehaviour<BackKeyManager>.Instance.Clear();

		CharaVoiceController.GetInstance().UnloadAll();

		SoundPlayer.StopAll();

		// 4、サウンドアンロード。

		yield return new WaitForEndOfFrame();

		// 1フレーム待機しないとサウンドがGCされないので待機
		SoundPlayer.UnloadStorySoundsAll();

		SoundPlayer.RemoveBgmAll();

		BgmManager.instance.Clear();

		BootScene.UnloadTable();

		AssetBundleManager.UnloadAll();

		// 5、レスポンスチャック終了させる
		AbSetup.ClearAbListVersion();
		ResponseChacheClean();
		System.Net.ServicePointManager.DefaultConnectionLimit = 2;

		SingletonBehaviour<Loading>.Instance.HideAll(true);

		yield return Utils.UnloadUnusedAssets();

		// 6、各種設定の変更。

		// スリープ状態に入る秒数を戻す。
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		ScreenInfo.SetWipeForceFlg = false;

		s_bInTitle = true;

		s_bRebooting = false;

		// 最後に0.5秒待って、メインから再開する。
		yield return new WaitForSeconds( 0.5f );

		m_MainCoroutine = StartCoroutine( co_scenario_main( true ) );

		yield return null;
	}

	private static string m_prevMainScene = string.Empty;
	private IEnumerator co_scenario_main( bool bRestart )
	{
#if UNITY_EDITOR
#else
		SoundPlayer.SetAudioVolume(settings.sound_bgm_volume, settings.sound_se_volume, settings.sound_voice_volume);
		FpsUtil.SetFps(settings.fpsOption);
		ResoUtil.SetResolution(settings.graphicQualityOption);
#endif
		BootScene.LoadPreset(stringTableData);

		this.SetNetEnvironment();

		yield return Utils.UnloadUnusedAssets();

		if (!bRestart)
		{
			yield return CoScene( "Logo", CoSceneOption.SceneEnd );
		}

		m_TitleResult = new CoroutineOutParameter<TitleScene.Output>();
		
		// タイトルへ。
		yield return TitleScene.ExecScene(m_TitleResult, m_bResetDownloadFull, m_bStartAuto, m_bVerifyFull);

		s_bInTitle = false;

		yield return Utils.UnloadUnusedAssets();

		yield return CoScene("SystemTopUI", CoSceneOption.LoadEnd);
		
		DeckPreload.instance.SetMode(DeckPreload.Mode.Menu); // SceneManager.SetActiveSceneしていないので先ほどロードした"SystemTopUI"のシーンで設定する
		
		// マイページへ。
		if (!ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
		{
			yield return CoTutorial();

			m_prevMainScene = "Logo";
		}


		while( true )
		{
			if (!m_TitleResult.output.resumeInfo.isResumption)
			{
				yield return CoMyPage();
			}
			else
			{
				MyPage.nextScene = MyPage.NextScene.StagePlay;
			}

			yield return Utils.UnloadUnusedAssets();

			switch( MyPage.nextScene )
			{
				case MyPage.NextScene.StoryPlay:
					yield return CoStoryPlay();
					break;
				case MyPage.NextScene.StagePlay:
					if (!m_TitleResult.output.resumeInfo.isResumption)
					{
						yield return CoStagePlay(false);
					}
					else
					{
						yield return CoStagePlayResume(m_TitleResult.output.resumeInfo);
						m_TitleResult.output.resumeInfo.isResumption = false;
					}
					{
						QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();
						if (userData.Stamina != userData.StaminaMax)
						{
						    LocalNotificationHelper.Regist(LocalNotificationID.WaitingForRecoveryHeart,
						                                   (int) ResponseCacheBase<UserDataCache>.Instance.Get().StaminaRecoverTime());
						}
					}

					break;
				case MyPage.NextScene.Exit:
					#if UNITY_EDITOR
					UnityEditor.EditorApplication.isPlaying	= false;
					#else
					Application.Quit();
					#endif
					break;
				case MyPage.NextScene.ByName:
					if( 0 < MyPage.nextSceneName.Length )
					{
						ScreenInfo.WipeOut();
						
						yield return CoScene( MyPage.nextSceneName, CoSceneOption.SceneEnd );

						MyPage.nextScene		= MyPage.NextScene.Invalid;
						MyPage.nextSceneName	= string.Empty;
					}
					break;
				case MyPage.NextScene.Invalid:
				default:
					break;
			}

			yield return Utils.UnloadUnusedAssets();
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator CoMyPage()
	{
        MyPage.prevScene = m_prevMainScene;
		HeaderStatus.SetEnable( true );
		FooterMenu instance = SingletonBehaviour<FooterMenu>.Instance;
		instance.SetInteractable( true );

		yield return co_scene( "MyPage", SceneFlowBase.CoSceneOption.SceneEnd );

		Thumbnail.Factory.ClearPool();

		SingletonBehaviour<GlobalCoroutineManager>.Instance.RemoveAll();

		TutorialScript.DestroyInstance();

		instance = SingletonBehaviour<FooterMenu>.Instance;
		instance.SetInteractable( false );
		HeaderStatus.SetEnable( false );
		instance = SingletonBehaviour<FooterMenu>.Instance;
		instance.SetInteractable( false );
	}

	private IEnumerator CoStoryPlay()
	{
		yield return CoScene( "Story", CoSceneOption.SceneEnd );

		yield return Utils.UnloadUnusedAssets();
	}

	public static IEnumerator CoStagePlay( bool bCircleMode )
	{
		GameInfo.stage.Initialize();
		
		HeaderStatus.SetEnable( false );
		
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable( false );

		var wsGameControl = FindObjectOfType<QmaWsGameControl>();
		bool isMulti			= (wsGameControl != null);
		bool bPlayScenario      = false;

		QmaEnums.Rarity? rarity = null;

		object dungeonData;
		string key;

		if ( !isMulti )
		{
			// 楽観的にダンジョンの開始処理を行う

			var questId			= WorldMapScene.Result.questId;
			var difficluty		= WorldMapScene.Result.difficulty;

			var result = new CoroutineOutParameter<GamePlayUtil.CreateDungeonResult>();
			yield return GamePlayUtil.CoCreateDungeon( questId, difficluty, result, false );

			if( result.output.isError )
			{
				// ワーニングダイアログ使ったのでリブートはしない
				yield break;
			}

			dungeonData	= result.output.dungeon_data;
			key			= result.output.key;

			// 未クリアチェック
			var floorDetailMaster = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty( questId, difficluty );
			if( floorDetailMaster.week_day == QmaEnums.WeekDay.All )
			{
				var dungeonInstanceData = ResponseCacheBase<DungeonCache>.Instance.FindQuest( questId );
				if( dungeonInstanceData != null && !dungeonInstanceData.GetQuestData( QmaEnums.DungeonDifficulty.Normal ).Clear )
				{
					bPlayScenario = true;
				}
			}

		}
		else
		{
			// リプライデータを作る
			var listReplayData = new Dictionary<string, object>();
			{
				var dungeonDataDic	= wsGameControl.m_DungeonData as Dictionary<string, object>;
				var deckDataDic		= wsGameControl.m_DeckData as Dictionary<string, object>;
				listReplayData[ "room_info" ]	= dungeonDataDic[ "room_info" ];
				listReplayData[ "deck_info" ]	= deckDataDic[ "deck_info"];
			}
			dungeonData = listReplayData;
			key			= wsGameControl.m_Key;

			// レアリティが高いフラグメンツを判別
			QmaDungeonRoomInstanceData dungeonRoomInstanceData = new QmaDungeonRoomInstanceData();
			dungeonRoomInstanceData.Parse(dungeonData);
			rarity = Master.FragmentsAccessor.Find(dungeonRoomInstanceData.GetQuestProperty().MultiFragments[0].FragmentsId).rarity;
		}

		uint playerStep		= 3u;
		var resumeData		= GamePlayScene.CreateResumeData( dungeonData, key, playerStep );

		// プレイ
		var output = new GamePlaySceneOutput();
		yield return CoStagePlayMain( resumeData, output );
		
		// リザルト
		yield return CoStageResult( output );

		yield return CoStagePlayEnd( output.result == BattleBase.BattleResult.Clear, output.quest_id, output.difficulty, bPlayScenario, bCircleMode, rarity );
	}

	private static IEnumerator CoStagePlayMain( BattleResumeData resumeData, GamePlaySceneOutput output )
	{
		// バトルシーンをロード
		DeckPreload.instance.SetMode(DeckPreload.Mode.Battle); // SceneManager.SetActiveSceneを行っていないので先にセットしておく

		yield return Utils.UnloadUnusedAssets();

	    yield return RootScene.CoScene("GamePlay", CoSceneOption.SceneEnd, (scene, mode) =>
				   {
						var scenario = GameObject.FindObjectOfType<GamePlayScene>();

						//初期化パラメータを渡す
						scenario.SetParameter( resumeData, output );
				   } );

		DeckPreload.instance.SetMode(DeckPreload.Mode.Menu); // SceneManager.SetActiveSceneを行っていないので先にセットしておく

		yield return Utils.UnloadUnusedAssets();
	}

	private IEnumerator CoStagePlayResume(BattleResumeInfo resumeInfo)
	{
		// リクエスト残っていたら投げる
		{
			ResponseCallback cbResume = new ResponseCallback();
			GameRequest.Dungeon.GetDungeonList( cbResume.Callback, null, cbResume.CloseCallback );
			yield return cbResume.CoWaitForFinish();
			if( cbResume.isError )
			{
				yield return cbResume.CoErrorDialog();
			}
		}

		GameInfo.stage.Initialize();

		HeaderStatus.SetEnable(false);

		SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);

		bool isClear = false;

		bool bPlayScenario      = false;
		if ( resumeInfo.resumeStep != DungeonResumeStatus.Result && resumeInfo.resumeStep != DungeonResumeStatus.FirstResult )
		{
			//  再開データが無い場合

			if ( resumeInfo.idQuest != 0 )
			{
				var floorDetailMaster = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty( resumeInfo.idQuest , resumeInfo.difficulty );
				if( floorDetailMaster.week_day == QmaEnums.WeekDay.All )
				{
					var dungeonInstanceData = ResponseCacheBase<DungeonCache>.Instance.FindQuest( resumeInfo.idQuest );
					if( dungeonInstanceData != null && !dungeonInstanceData.GetQuestData( QmaEnums.DungeonDifficulty.Normal ).Clear )
					{
						bPlayScenario = true;
					}
				}
			}

			// プレイ
			var output = new GamePlaySceneOutput();

			// リプレイデータを作る
			var resumeData = resumeInfo.resumeData;
			if( resumeData == null )
			{
				var result = new CoroutineOutParameter<GamePlayUtil.CreateDungeonResult>();
				yield return GamePlayUtil.CoCreateDungeon( resumeInfo.idQuest, resumeInfo.difficulty, result, true );
				if( result.output.isError )
				{
					// リブートする
					RebootRequest(false, false, false);

					// これ以上先へは進めないように。
					yield break;
				}
				
				object		dungeonData	= result.output.dungeon_data;
				var			key			= result.output.key;
				if( key == null )
				{
					key = resumeInfo.key;
				}

				var playerStep	= 3u;
				resumeData		= GamePlayScene.CreateResumeData( dungeonData, key, playerStep );
			}

			// マルチの場合はウェブソケットを生成する
			if(resumeData.startData.playType == QmaEnums.DungeonPlayType.Multi)
			{
				yield return QmaWebsocketObject.CoCreateWebsocket( true );

				var socket				= QmaWebsocketObject.GetWebsocketObject();
				var matchingChannel		= QmaWsChannelObject.Create( socket, "matching channel" );
				matchingChannel.SubscribeOffline();
				var wsGameControl		= QmaWsGameControl.AddModule( matchingChannel );
				{
					// パーティ情報構築
					var dicReplayData	= resumeData.dungeonData as Dictionary<string,object>;
					var party			= GamePlayUtil.MakeDeckMember(dicReplayData["deck_info"] as System.Collections.IList, true);
					wsGameControl.party = party;
				}
			}

			if ( resumeData.gameStep <= BattleResumeData.GameStep.Main)
			{
				yield return CoStagePlayMain( resumeData, output );
			}else{
				throw new System.Exception();
			}

			// リザルト
			yield return CoStageResult( output );

			if ( output.result == BattleBase.BattleResult.Clear )
			{
				isClear = true;
			}
		}
		else
		{
			// あらかじめ再開データにリザルトがセットされている場合
			if( resumeInfo.resumeStep == DungeonResumeStatus.FirstResult )
			{
				bPlayScenario = true;
			}

			isClear = true;
		}

		yield return CoStagePlayEnd( isClear, resumeInfo.idQuest, resumeInfo.difficulty, bPlayScenario, false, null );
	}
	
	private static IEnumerator CoStageResult(GamePlaySceneOutput output)
	{
		bool	isGoResult = true;
		if ( output.dungeonPlayType == QmaEnums.DungeonPlayType.Multi )
		{
			isGoResult = false;
		}
		else if( output.dungeonPlayType == QmaEnums.DungeonPlayType.Weekly )
		{
			if( output.result == BattleBase.BattleResult.Failed )
			{
				isGoResult = false;
			}
		}

		if( isGoResult )
		{
			HeaderStatus.SetEnable( true );
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable( true );

			yield return CoScene( "GameResult", CoSceneOption.SceneEnd, (scene, mode) =>
				  {
						var result = GameObject.FindObjectOfType< DungeonResult.GameResult >();
						result.SetGameResult( output );
				  } );
		}
		else
		{
			// オートフラッシュだけ止めて、結果を送る
			SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = false;

			var cbResult = new ResponseCallback();
			yield return DungeonResult.GameResult.CoSendResult( output, cbResult );

			HeaderStatus.SetEnable( true );
			SingletonBehaviour<FooterMenu>.Instance.SetInteractable( true );
		}
	}

	private static IEnumerator CoStagePlayEnd(bool isClear,  uint idQuest, QmaEnums.DungeonDifficulty difficluty, bool bPlayScenario, bool bCircleMode, QmaEnums.Rarity? rarity)
	{
		// 実績クエストプレイシナリオ再生
		if ( bPlayScenario && isClear )
		{
			var floorScenarioDetail = Master.DungeonFloorScenarioAccessor.Find(idQuest, ScenarioPlayTiming.QuestAfter);
			// ダンジョンフロアにシナリオが設定されていた場合は再生する
			if( floorScenarioDetail.quest_id != 0 )
			{
				Story.Args args						= new Story.Args();
				QmaTableTypes.QuestScenarioDetail sceneDetail = Master.QuestScenarioAccessor.Find( floorScenarioDetail.scenario_id );
				args.questScenarilDetail			= sceneDetail;

				yield return RootScene.co_scene( "Story", RootScene.CoSceneOption.SceneEnd, null, null, args );
			}
		}

		//終了

		if( isClear )
		{
			var cbEnd = new ResponseCallback();
			GameRequest.Dungeon.End( cbEnd.Callback, null, cbEnd.CloseCallback );
			yield return cbEnd.CoWaitForFinish();
			if( cbEnd.isError )
			{
				yield return cbEnd.CoErrorDialog();
			}
		}

		// サークルモードではない場合、足りない値は補てんしてマイページへ戻す
		if(!bCircleMode)
		{
			var floorDetailMaster = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty( idQuest, difficluty );
			if( idQuest != 0 )
			{
				if( floorDetailMaster.week_day == QmaEnums.WeekDay.All )
				{
					var sceneArgs = new System.Collections.Hashtable();
					sceneArgs.Add( "openList", true );
					sceneArgs.Add( "openQuestId", floorDetailMaster.quest_id );
					sceneArgs.Add( "openDifficulty", floorDetailMaster.difficulty );
					MyPage.SetSceneArgs( new MyPage.SceneArgs(){ bootSubSceneName = "WorldMap", subSceneArg = sceneArgs } );
				}
				else
				{
					MyPage.SetSceneArgs( new MyPage.SceneArgs(){ bootSubSceneName = "SpecialDungeonTop" } );
				}
			}
			else
			{
				// レアリティが一番高いフラグメンツのチャプタが開かれている図鑑に遷移する
				System.Collections.Hashtable sceneArgs = new System.Collections.Hashtable();
				sceneArgs.Add("rarity", rarity); 
				MyPage.SetSceneArgs(new MyPage.SceneArgs() {bootSubSceneName = "Dictionary" ,subSceneArg = (System.Collections.Hashtable)sceneArgs});
			}

			yield return MatchingLobby.UnloadMatchingWorkScene();
		}

		BattleResumeData.RemvoeFile();
	}

	private IEnumerator CoTutorial()
	{
		if( m_TitleResult.output.nextScene == TitleScene.NextScene.SkipTutorial )
		{
			// チュートリアルをスキップする場合、1には行かない。
		}
		else 
		{

			if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.Start )
			{
			}

			// チュートリアルステップ２
			if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.FirstBattle )
			{
			}

			// チュートリアルステップ３
			if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.FirstBattle )
			{
				// チュートリアル向け１戦目バトル。体験。
				yield return CoTutorialStepFirstBattle();
				yield return Utils.UnloadUnusedAssets();
			}

			// チュートリアルステップ５
			if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.MypageToCharadetail ||
				ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.SetFragments ||
				ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.TotalPower ||
				ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.SetWeapon ||
				ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.MypageToWorldmap )
			{
				// マイページ経由+武器合成完了経由でチャプタ１ステージ１クエスト１回戦へ。
				yield return CoMyPage();
				yield return Utils.UnloadUnusedAssets();
			}


			// チュートリアルステップ６
			if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.SecondBattle )
			{
				// チュートリアル向け２戦目バトル。
				yield return CoTutorialStepSecondBattle();
				yield return Utils.UnloadUnusedAssets();
			}
		}

		// チュートリアルステップ８
		// もう一度マイページへ。
		if( ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.InputName || 
		    ResponseCacheBase<TutorialCache>.Instance.Step <= QmaEnums.TutorialStep.FreeStart )
		{
			yield return CoMyPage();
			yield return Utils.UnloadUnusedAssets();
		}

		// チュートリアルステップ９
		if( ResponseCacheBase<TutorialCache>.Instance.Step < QmaEnums.TutorialStep.End )
		{
		}

		{
			// ユーザーデータを取り直す
			ResponseCallback cbGetUserData = new ResponseCallback();
			do
			{
				GameRequest.User.GetUserData( cbGetUserData.Callback, null, cbGetUserData.CloseCallback );
				yield return cbGetUserData.CoWaitForFinish();
				if( cbGetUserData.isError )
				{
					yield return cbGetUserData.CoErrorDialog();
				}
			} while( cbGetUserData.isError );
		}

		yield return null;
	}

	public static IEnumerator CoTutorialStepFirstBattle()
	{
		GameInfo.stage.Initialize();
		
		HeaderStatus.SetEnable(false);
		
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
		
		// 楽観的にダンジョンの開始処理を行う	
		var questId				= 99998u;
		var difficluty			= QmaEnums.DungeonDifficulty.Normal;
		
		var result				= new CoroutineOutParameter<GamePlayUtil.CreateDungeonResult>();
		yield return GamePlayUtil.CoCreateDungeon( questId, difficluty, result, false );

		if (result.output.isError)
		{
			yield break;
		}
		
		object dungeonData		= result.output.dungeon_data;
		string key				= result.output.key;
		
		uint playerStep			= 1u;
		var resumeData			= GamePlayScene.CreateResumeData( dungeonData, key, playerStep );
		
		// プレイ
		var output	= new GamePlaySceneOutput();
		yield return CoStagePlayMain( resumeData, output );

		HeaderStatus.SetEnable( true );		
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable( true );

		yield return CoScene( "GameResult", CoSceneOption.SceneEnd, 
			(scene, mode) => {
				var gameResult = GameObject.FindObjectOfType< DungeonResult.GameResult >();
				gameResult.SetGameResult( output );
				} );

		BattleResumeData.RemvoeFile();
	}
	public static IEnumerator CoTutorialStepSecondBattle()
	{
		GameInfo.stage.Initialize();
		
		HeaderStatus.SetEnable(false);
		
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
		
		// 楽観的にダンジョンの開始処理を行う	
		var questId				= 99999u;
		var difficulty			= QmaEnums.DungeonDifficulty.Normal;
		
		
		var result				= new CoroutineOutParameter<GamePlayUtil.CreateDungeonResult>();
		yield return GamePlayUtil.CoCreateDungeon( questId, difficulty, result, false );
		
		if( result.output.isError )
		{
			// リブートする
			RebootRequest();
			
			// これ以上先へは進めないように。
			yield break;
		}
		
		object dungeonData		= result.output.dungeon_data;
		string key				= result.output.key;
		
		// プレイ
		uint playerStep			= 1u;
		var resumeData			= GamePlayScene.CreateResumeData( dungeonData, key, playerStep );
		
		var output				= new GamePlaySceneOutput();
		yield return CoStagePlayMain( resumeData, output );
		output.is_tutorial	= false;

		HeaderStatus.SetEnable( true );
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable( true );

		yield return CoScene( "GameResult", CoSceneOption.SceneEnd, 
			(scene, mode) => {
				var gameResult = GameObject.FindObjectOfType< DungeonResult.GameResult >();
				gameResult.SetGameResult( output );
				} );

		BattleResumeData.RemvoeFile();
	}

	private void SetNetEnvironment()
	{
		NetEnvironment net = FindObjectOfType<NetEnvironment>();

		net.Target = BootScene.CalcNetworkEnvironmentTarget();
		net.UseProxy = BootScene.CalcNetworkEnvironmentUseProxy();
	}
	private void OnLowMemory() {
		Resources.UnloadUnusedAssets();
		Utils.GCMemory();
	}

	public static void InitProfiler()
	{
		var goProfBlankAsset = GameObject.Find( "Canvas_Profiler" );
		if( goProfBlankAsset != null )
		{
			UnityEngine.Object.Destroy( goProfBlankAsset );
		}
	}


	[System.Diagnostics.Conditional("DEBUG_PROFILER"),System.Diagnostics.Conditional("DEBUG")]
	public static void UpdateProfiler()
	{
	}

	[System.Diagnostics.Conditional("DEBUG_PROFILER"),System.Diagnostics.Conditional("DEBUG")]
	public static void SetActiveProfiler( bool bActive )
	{
	}

	public static bool IsActiveProfiler()
	{
		return false;
	}

}
