/*
 * Runs the in-battle preset chat. Start builds paged lists of tappable lines for the player's own
 * character from the chat master tables, six lines to a page. Tapping a line locks every line for
 * disableTime seconds. The chat is then published through the network handler or, when there is
 * none, shown at once. Update drains received chats into speech balloons above each speaker's seat
 * and unlocks the lines when the timer ends. It also keeps the page dots, the prev/next buttons
 * and the balloon animator in step with scrolling and the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IngameChat : MonoBehaviour
{
	/// <summary>
	/// Set while enabled and cleared when disabled, so SetEnable does nothing while no chat panel
	/// is active.
	/// </summary>
	static IngameChat s_Instance = null;

	void OnEnable()
	{
		s_Instance = this;
	}
	void OnDisable()
	{
		s_Instance = null;
	}

	[SerializeField]
	[ObjNullChecker.NotNull]
	Transform commandNodePageRoot;
	[SerializeField]
	[ObjNullChecker.NotNull]
	GameObject commandNodePage;
	[SerializeField]
	[ObjNullChecker.NotNull]
	UIPageDot commandPagedot;
	[SerializeField]
	[ObjNullChecker.NotNull]
	ScrollRectAdsorbEx commandScrollRect;
	private List<Button> buttonList = new List<Button>();
	uint    m_CountCommandPage;

	[SerializeField]
	private Transform[] chatRoot;
	[SerializeField]
	private Toggle toggleChatOn;

	[Header("噴出しプレハブ")]
	[SerializeField]
	private GameObject prefabSerif;

	//コマンドメッセージリスト
	private List<List<QmaTableTypes.QuestChatTalkDetail>> commandTalkList = new List<List<QmaTableTypes.QuestChatTalkDetail>>();

	//ちょっとしたタイマー
	[SerializeField]
	float disableTime = 3.0f;
	float m_DisableTimer;

	//セリフ最小ちょっとした表示時間
	[Header("セリフ表示最小時間")]
	[SerializeField]
	private float serifMinTime = 3.0f;

	//シーン参照
	GamePlayScene    m_Scene;
	GamePlayStage    m_Stage;

	//チャット通信ハンドラ
	QmaWsGameControl m_WsGameControl;
	IngameChatCom    m_IngameChatCom = null;

	/// <summary>
	/// Keeps the last balloon for each view seat so that a new line from the same seat replaces it.
	/// The array is sized for four seats and indexed by view index.
	/// </summary>
	GameObject[] prevChatBallon = new GameObject[4];

	[SerializeField]
	Animator m_MemberChatAnimator;
	GamePlayCamera.CameraMode m_CameraMode;

	[SerializeField]
	[ObjNullChecker.NotNull]
	Button m_BtnPrev;
	[SerializeField]
	[ObjNullChecker.NotNull]
	Button m_BtnNext;


	#region UnityMethod
	void Awake()
	{
		m_Scene = GameObject.FindObjectOfType<GamePlayScene>();
		m_Stage = GameObject.FindObjectOfType<GamePlayStage>();
		m_WsGameControl	= FindObjectOfType<QmaWsGameControl>();
		if( m_WsGameControl != null )
		{
			m_IngameChatCom = new IngameChatCom(m_WsGameControl);
		}
		else
		{
			m_IngameChatCom = null;
		}
	}

	int m_IdxPagePrev;
	// Use this for initialization
	IEnumerator Start()
	{
		// A cast -1 makes the first camera check see a change unless some mode has that value, so
		// the starting trigger gets set.
		m_CameraMode = (GamePlayCamera.CameraMode)(-1);
		UpdateSerifAnimeSyncCamera();

		QmaEnums.CharaId charaId = m_Scene.party.GetStatusMyself().idChara;
		m_CountCommandPage = 0;
		int modoki = 0;
		GameObject tempPage = null;
		GameObject tempWarza = null;
		List<QmaTableTypes.QuestChatTalkDetail> nodeTalks = null;
		List<QmaTableTypes.QuestChatTalkDetail> talks = Master.QuestChatTalkAccessor.GetList();
		for( uint i=0; i < talks.Count; ++i )
		{
			QmaTableTypes.QuestChatTalkDetail talk = talks[(int)i];

			//取得
			QmaTableTypes.QuestChatCharaTalkDetail charaTalk = Master.QuestChatCharaTalkAccessor.Find(charaId, talk.talk_id);

			//インスタンス作成
			if( modoki == 0 )
			{
				if( tempWarza != null ) { Destroy(tempWarza); }
				tempPage = (GameObject)Instantiate(commandNodePage); //複製
				tempPage.transform.SetParent(commandNodePageRoot,false);
				tempWarza = tempPage.transform.Find("serifNode").gameObject;
				++m_CountCommandPage;
				nodeTalks = new List<QmaTableTypes.QuestChatTalkDetail>();
				commandTalkList.Add( nodeTalks );
			}
			nodeTalks.Add( talk );

			// Each entry is a copy of the page's serifNode placed beside it, filled with the
			// character's own wording for that talk.
			GameObject stockSerif = (GameObject)Instantiate(tempWarza);
			stockSerif.transform.SetParent( tempWarza.transform.parent, false );
			//テキスト
			Text textWidget = stockSerif.transform.Find("Button_command/Image_fuki/serifText").GetComponent<Text>();

			textWidget.text = charaTalk.talk;

			//タップ時の挙動
			Button button = stockSerif.transform.Find("Button_command").GetComponent<Button>();
			button.gameObject.name += " talkid(" + talk.talk_id.ToString()+")";
			// Each button gets its own IngameChatAction holding its talk_id, so a tap sends that
			// line's id.
			IngameChatAction<uint> chatAction = new IngameChatAction<uint>( OnSendCustomChat, talk.talk_id );
			button.onClick.AddListener( chatAction.OnAction );
			buttonList.Add( button );

			//6個ごとに区切る
			++modoki;
			if( modoki == 6 ){ modoki = 0; }
		}

		// The page dots start with the page count and the scroll's current page.
		m_IdxPagePrev = commandScrollRect.GetCurrentIndex();
		commandPagedot.Setup( m_CountCommandPage, (uint)m_IdxPagePrev );
		UpdateChatListControlButton();

		//テンプレ破棄
		if( tempWarza != null )
		{
			Destroy(tempWarza);
		}
		Destroy(commandNodePage);

		//ちょっとしたタイマー用
		m_DisableTimer = 0f;

		yield break;
	}

	//タイマー更新
	void Update()
	{
		int curIdx = commandScrollRect.GetCurrentIndex();
		commandPagedot.SetActiveIndex((uint)commandScrollRect.GetCurrentIndex());

		// A change of page since the last frame plays the button sound once.
		if( curIdx != m_IdxPagePrev )
		{
			SoundPlayer.PlaySe( "SD_BUTTON1" );
		}
		m_IdxPagePrev = curIdx;

		// When the lock timer runs down to zero, every line becomes tappable again.
		if( m_DisableTimer > 0f )
		{
			m_DisableTimer -= Time.deltaTime;
			if( m_DisableTimer<=0f )
			{
				m_DisableTimer = 0f;
				for(int i=0;i<buttonList.Count;++i){ buttonList[i].interactable = true; }
			}
		}

		if( m_IngameChatCom != null )
		{
			IngameChatCom.ChatInfo? datatmp;
			// Handles every chat queued since the last frame. Dequeue returns null when the queue
			// is empty, and each chat is mapped from its player id to a seat.
			while ( (datatmp = m_IngameChatCom.Dequeue()) != null )
			{
				ActionChat( datatmp.Value.idPlayer, datatmp.Value.idTalk );
			}
		}

		UpdateChatListControlButton();
		UpdateSerifAnimeSyncCamera();
	}
	#endregion//UnityMethod

	#region PRIVATE_METHODE
	/// <summary>
	/// 会話リストのスクロール可能状態に応じて、ボタンの有効状態更新更新
	/// </summary>
	private void UpdateChatListControlButton()
	{
		if( commandScrollRect.IsCurrentHead() )
		{
			m_BtnPrev.interactable = false;
		}
		else
		{
			m_BtnPrev.interactable = true;
		}
		if( commandScrollRect.IsCurrentTail() )
		{
			m_BtnNext.interactable = false;
		}
		else
		{
			m_BtnNext.interactable = true;
		}
	}

	private void UpdateSerifAnimeSyncCamera()
	{
		if( m_CameraMode != m_Stage.stageCamera.mode )
		{
			m_CameraMode = m_Stage.stageCamera.mode;
			switch( m_CameraMode )
			{
			case GamePlayCamera.CameraMode.Party:
				m_MemberChatAnimator.SetTrigger("Party");
				break;
			case GamePlayCamera.CameraMode.Emey:
				m_MemberChatAnimator.SetTrigger("Enemy");
				break;
			case GamePlayCamera.CameraMode.Quiz:
				m_MemberChatAnimator.SetTrigger("Quiz");
				break;
			default:
				break;
			}
		}
	}
	#endregion//PRIVATE_METHODE

	#region PUBLIC_METHODE
	//============//
	//アクション取得//
	//============//
	void OnSendCustomChat(uint idTalk)
	{
		SendChat( m_WsGameControl.channel.memberList.myId, idTalk );
		SoundPlayer.PlaySe( "SD_BUTTON1" );
	}

	/// <summary>カスタムチャット発言リクエスト</summary>
	// idPlayer : 自分のプレイヤーID
	// idTalk   : カスタムチャットデータマスタのID
	public void SendChat( string idPlayer, uint idTalk )
	{
		// Every line is locked for disableTime seconds, 3 by default, before sending.
		m_DisableTimer = disableTime;
		for(int i=0;i<buttonList.Count;++i){ buttonList[i].interactable = false; }

		// With a network handler, the line is only published and nothing is shown here. Without
		// one, the player id is mapped to a seat and the line is shown at once.
		if( m_WsGameControl != null )
		{
			m_IngameChatCom.SendChat( idPlayer, idTalk );
		}
		else
		{
			int viewId = m_Scene.party.GetViewIndexFromPlayerId(idPlayer);
			ActionChat( viewId, idTalk );
		}
	}

	/// <summary>指定プレイヤーに発言させる</summary>
	// idxViewPlayer : カメラを正面にしたときのプレイヤー位置。左から1234
	// talk          : セリフ
	public void ChatWithoutSend( int idxViewPlayer, string talk, string soundLabel )
	{
		ActionChat( idxViewPlayer, talk, soundLabel );
	}

	/// <summary>チャットの有効/無効切替</summary>
	public static void SetEnable( bool enable )
	{
		if( s_Instance == null ){ return; }

		if( !enable )
		{
			// Disabling also turns the toggle off. Enabling only makes it tappable again and
			// leaves its on/off state as it was.
			s_Instance.toggleChatOn.isOn = enable;
		}
		s_Instance.toggleChatOn.interactable = enable;
	}
	#endregion

	#region PRIVATE_METHODE
	void ActionChat( string idPlayer, uint idTalk )
	{
		if( m_WsGameControl == null )
		{
			return;
		}
		int viewId = m_Scene.party.GetViewIndexFromPlayerId(idPlayer);
		ActionChat( viewId, idTalk );
	}
	void ActionChat( int idxViewPlayer, uint idTalk )
	{
		// The text and voice label come from the speaking seat's own character, so the same talk
		// id can read differently for each player.
		BattleUnitPlayer player = m_Stage.GetBattlePlayerFromViewIndex(idxViewPlayer);
		QmaTableTypes.QuestChatCharaTalkDetail talk = Master.QuestChatCharaTalkAccessor.Find( player.idChara, idTalk );
		ActionChat( idxViewPlayer, talk.talk, talk.voice );
	}

	void ActionChat( int idxViewPlayer, string talk, string soundLabel )
	{
		//前の発言が残っていたら削除
		if( prevChatBallon[idxViewPlayer] != null )
		{
			Destroy( prevChatBallon[idxViewPlayer] );
			prevChatBallon[idxViewPlayer] = null;
		}

		//プレファブから噴出し生成
		GameObject obj = (GameObject)GameObject.Instantiate(prefabSerif, chatRoot[idxViewPlayer],false);
		prevChatBallon[idxViewPlayer] = obj;

		//1回で表示
		Text textWidget = obj.GetComponentInChildren<Text>();

		Utils.SetTextSanitizingRitchText( textWidget, talk );

		//発言時間をサウンド長さで取るか、寸劇用で1秒待つか
		int trackId = m_Scene.battleVoice.PlayChatVoice(idxViewPlayer, soundLabel);
		IngameChatFukidasiDestroyer bi = obj.AddComponent<IngameChatFukidasiDestroyer>();
		bi.Setup( trackId, serifMinTime );
	}
	#endregion
}//class
