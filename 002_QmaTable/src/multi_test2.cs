/// 複数端末で値を同期するサンプルです
/// 同じ部屋名で入室した端末同士で同期します

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using websocket = WebSocketSharp;

using UnityEngine.UI;
using System.Text;

/// <summary>
/// チャットのスタンプ送受信
/// </summary>
internal class QmaWs2StampChat : System.IDisposable
{
	/// <summary>
	/// 送受信情報
	/// </summary>
	public struct StampInfo
	{
		public string name;		// 送信者名
		public int id;			// スタンプのインデックス

		public StampInfo(string _name, int _id)
		{
			name = _name;
			id = _id;
		}
	}

	/// <summary>
	/// Router the callback is registered on, set by the constructor; Dispose nulls it so a second
	/// Dispose does nothing, and SendStamp needs it still set.
	/// </summary>
	private QmaWsEventRouter m_EvRouter;

	// イベントルーターで使用するタグ
	private readonly string TAG = "chat";

	/// <summary>
	/// 受信したメッセージを外部から取れるようにしている
	/// </summary>
	private Queue<StampInfo> m_Queue = new Queue<StampInfo>();

	/// <summary>
	/// コンストラクタ
	/// 登録したイベントルーターで設定したコールバックを受け取る
	/// </summary>
	/// <param name="eventRouter"></param>
	public QmaWs2StampChat(QmaWsEventRouter eventRouter)
	{
		m_EvRouter = eventRouter;
		// The same TAG is used to register here, to unregister in Dispose and to publish in
		// SendStamp, so only messages under that tag reach Callback.
		m_EvRouter.AddTagEventCallback(this.TAG, this.Callback);
	}

	/// <summary>
	/// コールバック登録解除
	/// </summary>
	public void Dispose()
	{
		if (m_EvRouter != null)
		{
			m_EvRouter.RemoveTagEventCallback(this.TAG, this.Callback);
			m_EvRouter = null;
		}
	}

	/// <summary>
	/// スタンプのインデックスを送信する
	/// </summary>
	/// <param name="name"></param>
	/// <param name="id"></param>
	public void SendStamp(string name, int id)
	{
		// The keys "name" and "stamp_id" must match the ones Callback reads, or receivers get a
		// KeyNotFoundException from the dictionary lookup.
		Dictionary<string, object> value = new Dictionary<string, object>();
		value.Add("name", name);
		value.Add("stamp_id", id);
		m_EvRouter.Publish(this.TAG, value, null);
	}

	/// <summary>
	/// スタンプのインデックス取得
	/// </summary>
	/// <param name="info"></param>
	/// <returns></returns>
	public bool Dequeue(ref StampInfo info)
	{
		// Takes the same lock as Callback's Enqueue, so reads and writes on the queue never
		// interleave.
		lock (m_Queue)
		{
			// On an empty queue info keeps its old value and false is returned, which ends the
			// draining loop in UpdateChat.
			if (m_Queue.Count > 0)
			{
				info = m_Queue.Dequeue();
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// 登録したイベントルーターで設定したコールバックです
	/// </summary>
	/// <param name="tag"></param>
	/// <param name="detail"></param>
	/// <param name="data"></param>
	private void Callback(string tag, Dictionary<string, object> detail, Dictionary<string, object> data)
	{
		// Parsing the value's ToString() accepts the id whether it arrives as a string or as any
		// numeric type, e.g. "3" or 3 both give 3.
		int stamp_id = int.Parse(data["stamp_id"].ToString());
		string name = data["name"].ToString();

		StampInfo info = new StampInfo(name, stamp_id);

		lock (m_Queue)
		{
			m_Queue.Enqueue(info);
		}
	}
}

/// <summary> 
/// 複数端末で値を同期するサンプル
/// </summary>
public class multi_test2 : SceneFlowBase
{
	/// <summary>
	/// inputfield
	/// プレイヤー名
	/// </summary>
	[SerializeField] private InputField m_InputFieldUsername;

	/// <summary>
	/// ボタン
	/// </summary>
	[SerializeField] private Button m_ButtonConnect;

	[SerializeField] private Button m_ButtonWaitEnd;

	[SerializeField] private Button m_ButtonLocalStart;

	[SerializeField] private Text m_TextUid;

	[SerializeField] private Text m_TextNetStatus;

	/// <summary>
	/// メンバー一覧
	/// </summary>
	[SerializeField] private Text m_TextMember;

	[SerializeField] private GameObject m_ObjectsRoot;
	[SerializeField] private Dropdown m_DropdownQuiz;
	[SerializeField] private Dropdown m_DropdownRoom;

	/// <summary>
	/// チャットを表示させるフィールド
	/// </summary>
	[SerializeField] private Transform m_TransChatOrigin;

	/// <summary>
	/// スタンプオブジェクトの設定用のプレハブ
	/// 　送信者名・スタンプ画像表示
	/// </summary>
	[SerializeField] private GameObject m_ObjChatStamp;

	/// <summary>
	/// スタンプ画像取得用の配列
	/// </summary>
	[SerializeField] private Sprite[] m_aStampList;

	[SerializeField] private Text textConnect;

	[SerializeField] private GameObject objChatRoot;

	/// <summary>
	/// 接続中どうか（接続 or マッチング待ち or 同期待ち）
	/// </summary>
	private bool bConnect = false;

	/// <summary>
	/// 切断のリクエスト中かどうか
	/// </summary>
	private bool bDisconnectReq = false;

	/// <summary>
	/// マッチング終了のリクエストがあったかどうか
	/// </summary>
	private bool bMatchingEnd = false;

	/// <summary>
	/// Indexed by m_DropdownRoom.value in CoScenario, so the room dropdown's option order must
	/// match this array (value 0 maps to "ROOM1").
	/// </summary>
	private static readonly string[] roomTopicName = new string[] { "ROOM1", "ROOM2", "ROOM3", "ROOM4" };

	private GameObject m_ObjWs;

	// サーバーから送信されたメッセージのコールバック
	private QmaWebsocketObject m_WsObject;

	// サーバー側のイベントルーターのメッセージをやり取りするチャンネル
	private QmaWsChannelObject m_Channel;

	private QmaWsGameControl m_WsGameControl;

	// チャットのスタンプ送受信
	private QmaWs2StampChat m_Chat;

	/// <summary>
	/// Pairs a dropdown label with the game mode and the quiz index that ExecQuiz passes on when it
	/// starts a quiz.
	/// </summary>
	private struct MenuList
	{
		public enum GameMode
		{
			Choutatou = 0,          // 超多当クイズ
			ChouGroupwake,          // 超グループ分けクイズ
			Kinjichi,           //近似値
		}

		public string			name;
		public GameMode			mode;
		public int				quizIndex;

		public MenuList(string _name, GameMode _mode, int _quizIndex)
		{
			name = _name;
			mode = _mode;
			quizIndex = _quizIndex;
		}
	}

	/// <summary>
	/// Start adds the labels to m_DropdownQuiz in this order, so a dropdown value is also an index
	/// here, e.g. value 2 gives mode Choutatou with quizIndex 2.
	/// </summary>
	private static List<MenuList> s_MenuList = new List<MenuList>
	{
		new MenuList("超多当：ランダム"              ,   MenuList.GameMode.Choutatou ,   0 ),
		new MenuList("超多当：３の倍数"                ,   MenuList.GameMode.Choutatou ,   1 ),
		new MenuList("超多当：スポーツ選手"   ,   MenuList.GameMode.Choutatou ,   2 ),
		new MenuList("超多当：５画の感じ"      ,   MenuList.GameMode.Choutatou ,   3 ),
		new MenuList("超多当：鳥"                     ,   MenuList.GameMode.Choutatou ,   4 ),
		new MenuList("超多当：小説家"      ,   MenuList.GameMode.Choutatou ,   5 ),
		new MenuList("超多当：星座"                 ,   MenuList.GameMode.Choutatou ,   6 ),
		new MenuList("超多当：ヨーロッパ"      ,   MenuList.GameMode.Choutatou ,   7 ),
		new MenuList("超多当：飲食店"                ,   MenuList.GameMode.Choutatou ,   8 ),
		new MenuList("超多当：音楽グループ"  ,   MenuList.GameMode.Choutatou ,   9 ),
		new MenuList("超多当：元素"                   ,   MenuList.GameMode.Choutatou ,   10 ),
		new MenuList("超多当：体の部位"      ,   MenuList.GameMode.Choutatou ,   11 ),
		new MenuList("超多当：数を表す言葉"    ,   MenuList.GameMode.Choutatou ,   12 ),
		new MenuList("超多当：時間を表す言葉"  ,   MenuList.GameMode.Choutatou ,   13 ),
		new MenuList("超多当：都道府県"             ,   MenuList.GameMode.Choutatou ,   14 ),
		new MenuList("超多当：元素記号"         ,   MenuList.GameMode.Choutatou ,   15 ),
		new MenuList("超多当：魚類"                 ,   MenuList.GameMode.Choutatou ,   16 ),
		new MenuList("超多当：海外の国名"    ,   MenuList.GameMode.Choutatou ,   17 ),
		new MenuList("超多当：日本の昔話"  ,   MenuList.GameMode.Choutatou ,   18 ),
		new MenuList("超多当：家電"                   ,   MenuList.GameMode.Choutatou ,   19 ),
		new MenuList("超多当：道路を走れる乗り物"  ,   MenuList.GameMode.Choutatou,20 ),
		new MenuList("超多当：2016オリンピック競技" ,  MenuList.GameMode.Choutatou,21 ),
		new MenuList("超多当：野菜"                ,   MenuList.GameMode.Choutatou ,   22 ),
		new MenuList("超多当：虫"                                 ,   MenuList.GameMode.Choutatou ,   23 ),
		new MenuList("超多当：調味料"                          ,   MenuList.GameMode.Choutatou ,   24 ),
		new MenuList("超グループ分け："                       ,   MenuList.GameMode.ChouGroupwake,1),
		new MenuList("近似値："                                       , MenuList.GameMode.Kinjichi,1)
	};

	/// <summary>
	/// 受信したチャットを保存するリスト
	/// </summary>
	List<GameObject> m_ChatList = new List<GameObject>();

	private void Start()
	{
		// UIDを表示
		QmaAccountFile accountFile = QmaAccountFile.GetInstance();
		m_TextUid.text = "UID : " + accountFile.player_id;

		SetButtonEnable();

		// The prefab instance in the scene stays hidden as a template; UpdateChat activates each
		// copy it creates.
		m_ObjChatStamp.SetActive(false);

		// When logged in, the name comes from the user cache and the field is locked for the whole
		// session; Finish unlocks it only for players who are not logged in.
		if (SingletonBehaviour<QmaRequest>.Instance.IsLogged())
		{
			m_InputFieldUsername.text = ResponseCacheBase<UserDataCache>.Instance.Get().Name;
			m_InputFieldUsername.interactable = false;
		}

		// Options are appended rather than replaced, keeping dropdown values aligned with
		// s_MenuList indices.
		for(int i = 0;i < s_MenuList.Count;++i)
			m_DropdownQuiz.options.Add(new Dropdown.OptionData(s_MenuList[i].name));

		m_DropdownQuiz.value = 0;
		m_DropdownQuiz.RefreshShownValue();

		bMatchingEnd = false;
	}

	void Update()
	{
		// The base class update runs before the received stamps are drained each frame.
		base.Update();

		// チャットのスタンプ追加
		UpdateChat();
	}


	/// <summary>
	/// input値が変わったときに呼ばれるメソッド
	/// </summary>
	public void OnValueChangeText()
	{
		SetButtonEnable();
	}

	private void SetButtonEnable()
	{
		// An empty name disables both start buttons, so neither scenario can begin without one.
		if (m_InputFieldUsername.text.Length == 0)
		{
			m_ButtonConnect.interactable = false;
			m_ButtonLocalStart.interactable = false;
		}
		else
		{
			m_ButtonConnect.interactable = true;
			m_ButtonLocalStart.interactable = true;
		}

		// Wait-end stays off here and is enabled only in CoScenario once the subscribe succeeds.
		m_ButtonWaitEnd.interactable = false;
	}


	/// <summary>
	/// Acts as a toggle: the first press starts CoScenario, and a press while connected only raises
	/// bDisconnectReq, which the matching loop reads.
	/// </summary>
	public void OnConnect()
	{
		if (!this.bConnect)
		{
			if (!SingletonBehaviour<QmaRequest>.Instance.IsLogged())
			{
				m_InputFieldUsername.interactable = false;
			}

			m_ButtonConnect.interactable = false;
			m_ButtonLocalStart.interactable = false;

			this.bConnect = true;

			// bConnect is set before the coroutine starts, so a second press during connection
			// takes the disconnect branch instead of starting another scenario.
			this.StartCoroutine(this.CoScenario());
		}
		else
		{
			m_ButtonConnect.interactable = false;

			this.bDisconnectReq = true;
		}
	}

	public void OnMatchEndWait()
	{
		m_ButtonWaitEnd.interactable = false;

		// Read by the matching loop in CoScenario, which then breaks out and moves on to the sync
		// step.
		this.bMatchingEnd = true;
	}

	public void OnStartLocal()
	{
		this.StartCoroutine(this.CoScenarioLocal());
	}

	/// <summary>
	/// Does nothing until CoScenario has created m_Chat, and again after Finish clears it.
	/// </summary>
	public void OnStamp(int idx)
	{
		if (m_Chat != null)
		{
			m_Chat.SendStamp(m_InputFieldUsername.text, idx);
		}
	}


	public void OnValueChangeQuest(Toggle toggle)
	{
		// A checked toggle locks the quiz choice.
		m_DropdownQuiz.interactable = ! toggle.isOn;
	}


	private void SetMemberInfo()
	{
		// Returns early while the channel has no member list yet; otherwise each member goes on
		// its own line, e.g. two members give "0 : idA\n1 : idB".
		if (m_Channel.memberList == null)
		{
			return;
		}

		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		for (int i = 0; i < m_Channel.memberList.memberList.Count; ++i)
		{
			if (i != 0)
			{
				sb.Append("\n");
			}
			sb.Append(i.ToString() + " : " + m_Channel.memberList.memberList[i].id);
		}
		m_TextMember.text = sb.ToString();
	}

	/// <summary>
	/// 端末同士の接続フローは以下
	/// websocketを生成して切断されるまでずっと繋がったまま
	///   選択した部屋名のチャンネルを生成してsubscribeする
	///   マッチング終了まで接続中のメンバーを表示する
	///   選択したクイズとシードを全員で同期してからクイズを開始する
	/// </summary>
	private IEnumerator CoScenario()
	{
		m_TextNetStatus.text = "接続中・・・";
		QmaAccountFile accountFile = QmaAccountFile.GetInstance();
		string player_name = accountFile.player_id;
		m_TextUid.text = "UID : " + player_name;

		yield return QmaWebsocketObject.CoCreateWebsocket(false);

		m_WsObject = QmaWebsocketObject.GetWebsocketObject();

		// A failed open skips subscribing and matching entirely and falls through to the shutdown
		// steps at the end of the coroutine.
		if (m_WsObject.connection.socketState != websocket.WebSocketState.Open)
		{
			m_TextNetStatus.text = "接続失敗";
		}
		else
		{
			textConnect.text = "disconnect";
			m_ButtonConnect.interactable = true;
			objChatRoot.SetActive(true);

			var topicName = roomTopicName[m_DropdownRoom.value];

			m_Channel = QmaWsChannelObject.Create(m_WsObject, topicName);

			// The chat callback is registered on the channel's router before the subscribe is
			// awaited.
			m_Chat = new QmaWs2StampChat(m_Channel.eventRouter);

			m_WsGameControl = QmaWsGameControl.AddModule(m_Channel);

			yield return m_Channel.eventRouter.Subscribe(topicName);

			if (m_Channel.eventRouter.subscribeControl.state == QmaWsSubscribeControl.State.Error)
			{
				m_TextNetStatus.text = "Subscribe失敗";
			}
			else
			{
				m_ButtonWaitEnd.interactable = true;

				m_TextNetStatus.text = "マッチング待ち・・・";

				// The loop ends on a disconnect request, on the socket leaving Open, or on
				// bMatchingEnd, redrawing the member list once per frame until then.
				while (!this.bDisconnectReq && (m_WsObject.connection.socketState == websocket.WebSocketState.Open))
				{
					SetMemberInfo();
					if (this.bMatchingEnd)
					{
						break;
					}
					yield return new WaitForEndOfFrame();
				}

				// The socket state is checked first, so a dropped connection is reported as a
				// failure even if a disconnect or matching-end request was also raised.
				if (m_WsObject.connection.socketState != websocket.WebSocketState.Open)
				{
					m_TextNetStatus.text = "接続失敗";
				}
				// 切断リクエストを検知したら、ボタンが切断状態に戻る
				else if (this.bDisconnectReq)
				{
					m_TextNetStatus.text = "切断リクエスト";
				}
				else
				{
					// 全員分のマッチング終了

					QmaHashtable valueSet = new QmaHashtable();

					// 設定したい任意の値
					QmaHashtable set = valueSet.AddHashtable("set");

					// 全員で合わせたい
					set.AddHashValue(QmaWsVarName.DebugPage.QuizType, m_DropdownQuiz.value);

					// 全員で合わせたい
					{
						// シードを該当のサーバー部屋プレイヤー間で合わせる
						set.AddHashValue(QmaWsVarName.Matching.EditorSeed, Random.Range(int.MinValue, int.MaxValue));
					}
					// Kept separate from the numeric "set" table; the user data is written into it
					// through partyMemberVariable.
					QmaHashtable strset = valueSet.AddHashtable("strset");

					{
						m_WsGameControl.partyMemberVariable.AddHashValue(strset, QmaWsVarName.Matching.UserData,
							MatchingLobby.MakeUserData(QmaEnums.CharaId.Leon));
					}
					m_TextNetStatus.text = "同期待ち・・・";
					// 全員から、今の状態で遊びたいというのが送られてきたら、持っている値を全員に送る
					m_Channel.sync.SendSync("MatchEnd", valueSet, null);

					// Polls once per frame until the channel reports the "MatchEnd" sync complete,
					// then clears that sync entry.
					while (!m_Channel.sync.IsSyncFinish("MatchEnd"))
					{
						yield return new WaitForEndOfFrame();
					}
					m_TextNetStatus.text = "同期完了";

					m_Channel.sync.Clear("MatchEnd");

					{
						Dictionary<string, object> dic = null;
						if (SingletonBehaviour<QmaRequest>.Instance.IsLogged())
						{
							dic = m_WsGameControl.partyMemberVariable.GetSelf(QmaWsVarName.Matching.UserData)
								as Dictionary<string, object>;
						}

						// The member list mode is switched to Fix after the sync completes, then
						// the coroutine waits two seconds.
						m_Channel.memberList.mode = QmaWampMemberList.Mode.Fix;

						// 演出して切る
						yield return new WaitForSeconds(2.0f);
					}

					// Hides the lobby UI before the quiz runs; Finish shows it again.
					m_ObjectsRoot.SetActive(false);

					yield return this.ExecQuiz();
				}
			}
		}

		// Reached on every path, including connection failure, subscribe failure and disconnect
		// request, so the websocket is always finished before Finish resets the UI.
		yield return QmaWebsocketObject.CoFinishWebsocket();

		yield return new WaitForSeconds(1.0f);

		yield return Finish();
	}

	/// <summary>
	/// Local mode creates no m_WsGameControl: ExecQuiz takes the quiz from the dropdown, and the quiz
	/// scene runs offline.
	/// </summary>
	private IEnumerator CoScenarioLocal()
	{
		// Skips the websocket entirely; with m_WsGameControl null, ExecQuiz reads the quiz index
		// from the dropdown.
		m_ObjectsRoot.SetActive(false);

		yield return this.ExecQuiz();

		yield return this.Finish();
	}

	private IEnumerator Finish()
	{
		// Clearing all three flags lets the next OnConnect press start a new CoScenario from a
		// clean state.
		this.bConnect = false;
		this.bDisconnectReq = false;
		this.bMatchingEnd = false;
		textConnect.text = "connect";

		if (!SingletonBehaviour<QmaRequest>.Instance.IsLogged())
		{
			m_InputFieldUsername.interactable = true;
		}
		m_ButtonConnect.interactable = true;
		m_ButtonLocalStart.interactable = true;
		m_ButtonLocalStart.interactable = false;

		m_ObjectsRoot.SetActive(true);

		// メンバーリストの初期化
		m_TextNetStatus.text = string.Empty;
		m_TextMember.text = string.Empty;

		// 接続切断したらチャットスクリプトを解除する
		if (m_Chat != null)
		{
			// Dispose unregisters the chat callback from the router before the reference is
			// dropped; with m_Chat null, UpdateChat stops draining.
			m_Chat.Dispose();
			m_Chat = null;
		}
		m_WsGameControl = null;

		// 切断
		if(null != m_WsObject)
		{
			yield return m_WsObject.Disconnect();
			m_WsObject = null;
		}

		if (null != m_ObjWs)
		{
			Destroy(m_ObjWs);
			m_ObjWs = null;
		}

		// Destroys the stamp copies left on screen so a new session starts with an empty chat.
		ClearChat();
		objChatRoot.SetActive(false);

		SoundPlayer.StopAll();

		yield return null;
	}


	protected IEnumerator ExecQuiz()
	{
		SoundPlayer.StopAll();
		SoundPlayer.PlayBgm(SoundPlayer.BgmId.BGM_boss03);

		// 数値取得
		int index = m_WsGameControl != null ? m_WsGameControl.variableManager.GetValue<int>(QmaWsVarName.DebugPage.QuizType) : m_DropdownQuiz.value;

		// An out-of-range index ends the coroutine before any music-only setup goes further, so no
		// quiz scene is loaded.
		if (index < 0 || index >= s_MenuList.Count)
		{
			yield break;
		}

		MenuList menu = s_MenuList[index];

		// 人数分パラメータを割り当てる
		{
			// The party is built only in networked play; local play has no game control to assign
			// it to.
			if (m_WsGameControl != null) this.m_WsGameControl.party = GamePlayUtil.MakeMultiMemberDebug(this.m_WsGameControl);
			QuizHistory.Initialize();
		}


		// アセットアンロード
		yield return Utils.UnloadUnusedAssets();

		// ランダム本取得
		QuizSearch quizsearch = QuizSearch.Instance;

		string choiceType = null;

		// Only the Choutatou branch selects a scene; the other two modes leave choiceType null, so
		// loading and QuizBase initialization still run but RunQuiz is skipped.
		switch (menu.mode)
		{
			case MenuList.GameMode.ChouGroupwake:
			{
				break;
			}
			case MenuList.GameMode.Kinjichi:
			{
				break;
			}
			default:
			{
				quizsearch.InitializeChoutatou(menu.quizIndex);
				choiceType = "QuizChoutatou2";
				break;
			}
		};

		// Gets a new System.Random on every call.
		quizsearch.Load(quizsearch.SearchGenreAndQuizType(), new System.Random());

		QuizBase.Initialize(0, 0, 0);

		if (null != choiceType)
		{
			yield return RunQuiz(choiceType);
		}
	}

	protected IEnumerator RunQuiz(string sceneName)
	{
		// The callback runs once the scene has loaded and applies a freshly built difficulty
		// detail, with 30 in both add_time fields and 0 in both dec_norma fields, to the QuizBase
		// found in the scene.
		yield return co_scene(sceneName, CoSceneOption.LoadEnd, (s,m)=>
			{
				QuizBase quizBase=GameObject.FindObjectOfType<QuizBase>();

				//難易度差分初期化
				QmaTableTypes.UnisonQuizDifficultyDetail detail;
				detail = new QmaTableTypes.UnisonQuizDifficultyDetail(); //重複してるかもしれないので、ここで初期化

				detail.add_time_chotato64=30;
				detail.add_time_chotato96=30;

				detail.dec_norma_chotato64=0; 
				detail.dec_norma_chotato96=0;

				quizBase.SetUnisonQuizDifficulty(detail);
			}, null, null);

		QuizBase.JUDGE judgePrev = QuizBase.JUDGE.NOT_INPUT;
		// Polls the static end flag once per frame and unloads the scene by the same name it was
		// loaded with once the quiz reports the end.
		do
		{
			if (judgePrev != QuizBase.jJudge)
			{
				// 結果が変更
				judgePrev = QuizBase.jJudge;
			}

			yield return new WaitForEndOfFrame();
		} while (!QuizBase.bIsQuizEnd);

		yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
	}

	private void ClearChat()
	{
		foreach (var chat in m_ChatList)
		{
			Destroy(chat);
		}

		// The list is emptied after the objects are destroyed, so UpdateChat's count of 10 starts
		// over from zero.
		m_ChatList.Clear();
	}

	/// <summary>
	/// 受信したスタンプを表示する
	/// </summary>
	private void UpdateChat()
	{
		if (m_Chat != null)
		{
			QmaWs2StampChat.StampInfo info = new QmaWs2StampChat.StampInfo();

			while (m_Chat.Dequeue(ref info))
			{
				// Ids outside the sprite array are dropped without display, e.g. with 5 sprites an
				// id of 5 or -1 is skipped.
				if (m_aStampList == null || info.id < 0 || info.id >= m_aStampList.Length)
				{
					continue;
				}

				// 受信したスタンプを表示

				GameObject chatobject = Instantiate(m_ObjChatStamp) as GameObject;
				chatobject.transform.SetParent(m_TransChatOrigin, false);
				chatobject.SetActive(true);
				// The prefab must have children named "username" and "stampimage"; if either is
				// missing, Find returns null and the next access throws.
				chatobject.transform.Find("username").gameObject.GetComponent<Text>().text = info.name;
				chatobject.transform.Find("stampimage").gameObject.GetComponent<Image>().sprite = m_aStampList[info.id];

				// スタンプオブジェクトを保存
				m_ChatList.Add(chatobject);

				// 受信したスタンプ数が10を超えた場合、古いスタンプから削除
				if (m_ChatList.Count > 10)
				{
					Destroy(m_ChatList[0]);
					m_ChatList.RemoveAt(0);
				}
				SoundPlayer.PlaySe("SD_BUTTON1");
			}
		}
	}
}
