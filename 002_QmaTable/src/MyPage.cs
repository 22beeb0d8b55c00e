/*
 * Runs the home screen as a Unity component. It has four horizontally snapped pages (Home,
 * Student, Lab, Market), buttons that launch sub scenes, a character status panel and an options
 * panel, all over a row of avatars built from the current deck. A string-keyed state machine
 * drives the flow: Entry refreshes server data and badges, then moves to OpenEvents (login
 * bonuses, transfer prompt, pickup), to a boot sub scene, or to Main. SubScene hosts one child
 * scene and then returns to Entry, and Shutdown asks before quitting. Static fields (scene args,
 * the next-scene request, the last successful API time) carry state across instances and let other
 * code steer the page before or after it loads. Tutorial progress gates page access, locked
 * buttons, NPC balloons and a scripted tutorial coroutine started from Main.
 */
using GameObjectExtensions;
using static Master;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// マイページの実装定義
/// </summary>
public class MyPage : MyPageSceneBase
{
	#region インスタンス管理

	/// <summary>
	/// Assigned at the end of Start, only after the base start-up has finished, so instance and
	/// exist report no page until then.
	/// </summary>
	private static MyPage m_instance = null;

	/// <summary>
	/// シーン遷移時引数設定
	/// </summary>
	public class SceneArgs
	{
		//最初に開くページ
		public Page defaultPage;
		//開いた後にサブシーンを起動する場合はその名前
		public string bootSubSceneName;
		//サブシーン起動時に渡すサブシーンの引数
		public object subSceneArg;
		/// <summary>
		/// CoStateEntry checks this together with m_bFirstEntry to open the named sub scene instead
		/// of going to Main.
		/// </summary>
		public bool IsEnableDefaultSubSceneBoot()
		{
			return bootSubSceneName != null;
		}
	}
	/// <summary>
	/// Static, so arguments set through SetSceneArgs before this scene loads are read in Start.
	/// OnDestroy replaces it with a fresh default, so a later visit starts on Page.Home (the enum's
	/// first value) with no boot sub scene.
	/// </summary>
	private static SceneArgs m_sceneArgs = new SceneArgs();
	public static SceneArgs sceneArgs
	{
		get { return m_sceneArgs; }
	}
	//pushされたシーン名保持
	public static string prevScene = string.Empty;
	public static int idxPage = 0;


	/// <summary>
	/// Replaces the whole argument object. Any field the caller leaves unset keeps its default:
	/// Page.Home, a null boot sub scene and a null argument.
	/// </summary>
	public static void SetSceneArgs(SceneArgs sceneArgs)
	{
		m_sceneArgs = sceneArgs;
	}

	// 外部インスタンスシングルトン用参照
	public static MyPage instance
	{
		get { return m_instance; }
	}
	/// <summary>
	/// False until Start has finished the base start-up and stored this instance.
	/// </summary>
	public static bool exist
	{
		get { return m_instance != null; }
	}

	/// <summary>
	/// 次に行うシーン
	/// </summary>
	public static NextScene nextScene { get; set; }

	/// <summary>
	/// 次のシーン名
	/// </summary>
	public static string nextSceneName { get; set; }

	#endregion

	#region Inspector設定項目

	[SerializeField]
	[Header("ホーム")]
	private Button m_buttonLobby = null;
	[SerializeField]
	private Button m_buttonMenu = null;
	[SerializeField]
	private Button m_buttonPartyEdit = null;
	[SerializeField]
	private Button m_buttonCharaEquip = null;
	[SerializeField]
	private Button m_buttonCharaStory = null;
	[SerializeField]
	private Button m_buttonCharaProfile = null;
	[SerializeField]
	private Button m_buttonWorldMap = null;
	/// <summary>
	/// UpdateEventButton hides this and the event shop button every time it runs.
	/// </summary>
	[SerializeField]
	private MyPageEventButton m_buttonEventQuest = null;
	[SerializeField]
	private Button m_buttonWanted = null;
	[SerializeField]
	private Button m_buttonWizemansTrial = null;
	[SerializeField]
	private Button m_buttonWeeklyDungeon = null;
	[SerializeField]
	private Button m_buttonCircle = null;
	[SerializeField]
	private Button m_buttonPresent = null;
	[SerializeField]
	private Button m_buttonMailBox = null;

	[SerializeField]
	[Header("研究室")]
	private Button m_buttonWeaponComposit = null;
	[SerializeField]
	private Button m_buttonWeaponCardComposit = null;
	[SerializeField]
	private Button m_buttonFragmentsComposit = null;
	[SerializeField]
	private Button m_buttonFragmentsLimitBrake = null;

	[SerializeField]
	[Header("購買部")]
	private Button m_buttonGemShop = null;
	[SerializeField]
	private Button m_buttonShopChange = null;
	[SerializeField]
	private MyPageEventShopButton m_buttonShopEvent = null;
	[SerializeField]
	private Button m_buttonFragmentsSell = null;
	[SerializeField]
	private Button m_buttonWeaponSell = null;

	/// <summary>
	/// Disabled for the whole of CoTutorial so that taps on this canvas are ignored while tutorial
	/// scripts play. It is enabled again when the coroutine reaches its end.
	/// </summary>
	[SerializeField]
	private GraphicRaycaster m_canvasRaycaster = null;

	/// <summary>
	/// Each NPC popup is set up in Awake from tutorial progress: a balloon for its area, a free
	/// balloon, or hidden.
	/// </summary>
	[SerializeField]
	private PopupNpc m_popupNpcStudent = null;
	[SerializeField]
	private PopupNpc m_popupNpcLab = null;
	[SerializeField]
	private PopupNpc m_popupNpcShop = null;
	#endregion

	#region public Page情報

	/// <summary>
	/// Setting this to anything but Invalid ends the wait loop in CoStateMainExecute. While it is
	/// set, StateSubSceneExit also skips restarting the menu BGM.
	/// </summary>
	public enum NextScene
	{
		Invalid,
		StoryPlay,
		StagePlay,
		Circle,
		Exit,
		ByName,
	}

	/// <summary>
	/// The values double as indexes into the name, runner and footer arrays in the Page helpers, so
	/// those arrays must follow this order.
	/// </summary>
	public enum Page
	{
		Home,			// マイページ
		Student,		// 学徒パーティ
		Lab,			// 研究室
		Market,			// 購買部
	}

	#endregion

	#region Private Page情報

	/// <summary>
	/// Names are turned into strings with ToString for the FSM, so state lookups depend on these
	/// exact identifiers.
	/// </summary>
	private enum State
	{
		Entry,			// マイページ状態取得と表示
		OpenEvents,		// 起動イベント
		Main,			// メインページ
		SubScene,		// Scene
		Shutdown,       //シャットダウンダイアログ
		ExitDialog,
	}

    /// <summary>
    ///     サブシーン起動時に画面をフェードインさせるシーン
    /// </summary>
    private readonly List<string> FadeInScenes = new List<string>
    {
        "MailBox",
        "QuizTutorial",
        "Configurations",
        "Achievement",
        "WorldMap",
        "ReceptionBox",
        "SpecialDungeonTop",
        "Dictionary",
        "PartyCreate",
        "CharaEquip",
        "CharaDetail",
        "FragmentsStory",
        "FragmentsComposition",
        "FragmentsLimitBreak",
        "ShopGem",
        "ShopChange",
        "ShopEvent",
        "FragmentsSell2",
        "WeaponSell2",
        "CharaList",
    };

    #endregion

    #region Inner Class

    /// <summary>
    /// A serializable helper with no MonoBehaviour of its own, so the owning page must call its
    /// Awake before use. Opening and closing run the callbacks set through SetEventOnOpen and
    /// SetEventOnClose, which the page uses to hide and show the avatars.
    /// </summary>
    [Serializable]
	public class OptionMenu
	{
		#region Inspector設定項目

		[SerializeField]
		private GameObject m_objRoot = null;	// オプション画面全体

		[SerializeField]
		private GameObject m_objArcadeLinked = null;	// クイズマジャックアーケードと連携中

		[SerializeField]
		private UnityEngine.UI.Button m_buttonCloseArea = null;		// 押下で開かれている画面を閉じる

		[SerializeField]
		private UnityEngine.UI.Button m_buttonCloseButton = null;	// 押下で開かれている画面を閉じる

		[SerializeField]
		private UnityEngine.UI.Button m_buttonHelp = null;	// ヘルプ

		[SerializeField]
		private UnityEngine.UI.Button m_buttonQuizTutorial = null;	// クイズチュートリアル

		[SerializeField]
		private UnityEngine.UI.Button m_buttonOption = null;	// オプション設定

		[SerializeField]
		private UnityEngine.UI.Button m_buttonQuizStats = null;	// クイズ統計情報

		[SerializeField]
		private UnityEngine.UI.Button m_buttonAchivement = null;	// クイズ実績

		[SerializeField]
		private UnityEngine.UI.Button m_buttonArcade = null;	// クイズマジャックアーケード連携設定

		[SerializeField]
		private UnityEngine.UI.Button m_buttonOtoiawase = null;  //お問い合わせ

		#endregion

		#region フィールド

		private UnityEvent m_onOpen = new UnityEvent();
		private UnityEvent m_onClose = new UnityEvent();

		/// <summary>
		/// Taken from the achievements button, or added to it, in Awake. SetBadge reaches it
		/// through BadgeAchivement.
		/// </summary>
		private QmaBadge m_badgeAchivement = null;        // 実績/チュートリアルのバッジ管理.

		#endregion

		public QmaBadge BadgeAchivement
		{
			get { return m_badgeAchivement; }
		}

		/// <summary>
		/// Hides the panel and hooks both close controls. The arcade-linked marker starts hidden
		/// until UpdateArcadeLink sets it from user data.
		/// </summary>
		public void Awake()
		{
			m_objRoot.SetActive(false);

			//背景のクリックで閉じる
			m_buttonCloseArea.onClick.AddListener(Close);

			//×
			m_buttonCloseButton.onClick.AddListener(Close);

			//実績
			m_badgeAchivement = m_buttonAchivement.GetComponent<QmaBadge>() ?? m_buttonAchivement.gameObject.AddComponent<QmaBadge>();

			SetArcadeLinkedActive(false);
		}

		/// <summary>
		/// The open callback runs before the panel becomes active, so the avatars are already
		/// hidden when it appears.
		/// </summary>
		public void Open()
		{
			if (m_onOpen != null)
			{
				m_onOpen.Invoke();
			}

			m_objRoot.SetActive(true);
			SoundPlayer.PlaySe("SD_MODE_SELECT");
		}
		/// <summary>
		/// The close callback and sound fire only if the panel was open, so SetPage can call this
		/// on every page change without replaying them. The root is deactivated either way.
		/// </summary>
		public void Close()
		{
			if (IsOpen())
			{
				if (m_onClose != null)
				{
					m_onClose.Invoke();
				}

				SoundPlayer.PlaySe("SD_TEACHER2");
			}

			m_objRoot.SetActive(false);
		}

		public bool IsOpen()
		{
			return m_objRoot.activeSelf;
		}

		/// <summary>
		/// Each setter removes the earlier listeners first, so repeated calls replace the handler
		/// rather than stack it.
		/// </summary>
		public void SetEventOnOpen(UnityAction action)
		{
			m_onOpen.RemoveAllListeners();
			m_onOpen.AddListener(action);
		}

		public void SetEventOnClose(UnityAction action)
		{
			m_onClose.RemoveAllListeners();
			m_onClose.AddListener(action);
		}
		public void SetEventOnPushHelp(UnityAction action)
		{
			m_buttonHelp.onClick.RemoveAllListeners();
			m_buttonHelp.onClick.AddListener(action);
		}
		public void SetEventOnPushQuizTutorial(UnityAction action)
		{
			m_buttonQuizTutorial.onClick.RemoveAllListeners();
			m_buttonQuizTutorial.onClick.AddListener(action);
		}
		public void SetEventOnPushOption(UnityAction action)
		{
			m_buttonOption.onClick.RemoveAllListeners();
			m_buttonOption.onClick.AddListener(action);
		}
		public void SetEventOnPushQuizStats(UnityAction action)
		{
			m_buttonQuizStats.onClick.RemoveAllListeners();
			m_buttonQuizStats.onClick.AddListener(action);
		}
		public void SetEventOnPushAchivement(UnityAction action)
		{
			m_buttonAchivement.onClick.RemoveAllListeners();
			m_buttonAchivement.onClick.AddListener(action);
		}
		public void SetEventOnPushArcade(UnityAction action)
		{
			m_buttonArcade.onClick.RemoveAllListeners();
			m_buttonArcade.onClick.AddListener(action);
		}
		
		public void SetArcadeLinkedActive(bool enable)
		{
			m_objArcadeLinked.SetActive(enable);
		}

		/// <summary>
		/// Unlike the other setters, this one also adds a select sound after the given action, so
		/// the sound plays on every press.
		/// </summary>
		public void SetEventOnPushOtoiawase(UnityAction action)
		{
			m_buttonOtoiawase.onClick.RemoveAllListeners();
			m_buttonOtoiawase.onClick.AddListener(action);
			m_buttonOtoiawase.onClick.AddListener(() => SoundPlayer.PlaySe("SD_MODE_SELECT"));
		}
	}

	/// <summary>
	/// A serializable helper for the per-character status panel. Whether it is open is tracked by
	/// m_currentCharaId rather than by the root's active state, so IsOpen and the shown character
	/// always change together.
	/// </summary>
	[Serializable]
	public class CharaStatusSet
	{
		#region Inspector設定項目

		[SerializeField]
		private GameObject m_objRoot = null;	// キャラステータス画面全体

		[SerializeField]
		private Transform m_transformTableParent = null;	// ステータステーブルの親

		[SerializeField]
		private UnityEngine.UI.Button m_buttonCloseArea = null;		// 押下で開かれている画面を閉じる

		[SerializeField]
		private StatusTable m_statusTable = null;					// ステータステーブル

		[SerializeField]
		private UnityEngine.UI.Button m_buttonPartyEdit = null;		// 編成

		[SerializeField]
		private UnityEngine.UI.Button m_buttonEquip = null;			// フラグメント編集

		[SerializeField]
		private UnityEngine.UI.Button m_buttonStory = null;			// ストーリー

		[SerializeField]
		private UnityEngine.UI.Button m_buttonProfile = null;		// プロフィール

		#endregion

		#region フィールド

		private QmaBadge m_badgeStory = null;
		private UnityEvent m_onClose = new UnityEvent();
		/// <summary>
		/// Stays null until SetEventOnOpen is called. While it is null, Open skips the sound, the
		/// tap voice and the callback.
		/// </summary>
		private UnityAction<QmaEnums.CharaId> m_onOpen = null;
		private QmaEnums.CharaId m_currentCharaId = QmaEnums.CharaId.Invalid;

		#endregion

		public QmaEnums.CharaId CurrentCharaId
		{
			get { return m_currentCharaId; }
		}

		/// <summary>
		/// Only the background area closes this panel. The badge is fetched from the story button,
		/// or added to it, so that Open can update it.
		/// </summary>
		public void Awake()
		{
			m_objRoot.SetActive(false);

			//背景のクリックで閉じる
			m_buttonCloseArea.onClick.AddListener(Close);

			//ストーリー
			m_badgeStory = m_buttonStory.GetComponent<QmaBadge>() ?? m_buttonStory.gameObject.AddComponent<QmaBadge>();
		}

		/// <summary>
		/// The id is stored before the Invalid check. Opening with Invalid therefore also makes
		/// IsOpen false and returns without touching the UI.
		/// </summary>
		public void Open(QmaEnums.CharaId charaId)
		{
			m_currentCharaId = charaId;

			if (m_currentCharaId == QmaEnums.CharaId.Invalid)
				return;

			m_objRoot.SetActive(true);

			// The shared status table is re-initialized and re-parented on every open. Reopening
			// it after the deck changes, as CoCreateAvatars does, therefore shows fresh data.
			m_statusTable.Init();
			m_statusTable.SetCharaId(charaId);
			m_statusTable.transform.SetParent(m_transformTableParent, false);
			m_statusTable.gameObject.SetActive(true);

			m_badgeStory.Clear();
			// The story badge is shown only after the forced tutorial. A Read scenario for this
			// character and an Unread one both request the same Number badge; Read is checked
			// first.
			if(ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
				{
				var scenarioList = ResponseCacheBase<ScenarioCache>.Instance.List;

				//引数指定のキャラ情報でフィルター
				var infoList = scenarioList.FindAll(_data => _data.CharacterId == charaId);

				//フィルタしたのが既読のものからあったら表示(同タイプは一個のみ)
				if(infoList.Exists(_data => _data.Read == QmaEnums.ScenarioStatus.Read))
				{
					m_badgeStory.ShowRequest(QmaBadge.Type.Number);
				}
				//未読で表示
				else if(infoList.Exists(_data => _data.Read == QmaEnums.ScenarioStatus.Unread))
				{
					m_badgeStory.ShowRequest(QmaBadge.Type.Number);
				}
			}

			if (m_onOpen != null)
			{
				SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
				Utils.PlayTapVoice(m_currentCharaId);
				m_onOpen.Invoke(m_currentCharaId);
			}
		}
		/// <summary>
		/// Resetting the id to Invalid is what makes IsOpen false; the table and the panel are then
		/// hidden. The close callback (CharaNeutral on the page) and the sound fire only if the
		/// panel was open.
		/// </summary>
		public void Close()
		{
			if(IsOpen())
			{
				if(m_onClose != null)
				{
					m_onClose.Invoke();
				}

				SoundPlayer.PlaySe("SD_TEACHER2");
			}

			m_currentCharaId = QmaEnums.CharaId.Invalid;
			m_statusTable.gameObject.SetActive(false);
			m_objRoot.SetActive(false);
		}

		public bool IsOpen()
		{
			return m_currentCharaId != QmaEnums.CharaId.Invalid;
		}

		public void SetEventOnPushPartyEdit(UnityAction action)
		{
			m_buttonPartyEdit.onClick.RemoveAllListeners();
			m_buttonPartyEdit.onClick.AddListener(action);
		}

		public void SetEventOnPushEquip(UnityAction action)
		{
			m_buttonEquip.onClick.RemoveAllListeners();
			m_buttonEquip.onClick.AddListener(action);
		}

		/// <summary>
		/// Fires the equip button's listeners as if it had been pressed.
		/// SetFragmentsStepEndCallback uses this to reach the equip screen after a tutorial step is
		/// saved.
		/// </summary>
		public void InvokeEventOnPushEquip()
		{
			m_buttonEquip.onClick.Invoke();
		}

		public void SetEventOnPushStory(UnityAction action)
		{
			m_buttonStory.onClick.RemoveAllListeners();
			m_buttonStory.onClick.AddListener(action);
		}

		public void SetEventOnPushProfile(UnityAction action)
		{
			m_buttonProfile.onClick.RemoveAllListeners();
			m_buttonProfile.onClick.AddListener(action);
		}

		/// <summary>
		/// Wraps the action so that a null one is tolerated. It also makes m_onOpen non-null, so
		/// Open's sound and voice play even when no action is given.
		/// </summary>
		public void SetEventOnOpen(UnityAction<QmaEnums.CharaId> action)
		{
			m_onOpen = (QmaEnums.CharaId charaId) =>
			{
				if (action != null)
				{
					action(charaId);
				}
			};
		}
		public void SetEventOnClose(UnityAction action)
		{
			m_onClose.RemoveAllListeners();
			m_onClose.AddListener(action);
		}
	}

	#endregion

	/// <summary>
	/// States are added and first entered in Start, and Update ticks the machine every frame.
	/// </summary>
	private FSM.StateMachine m_fsm = new FSM.StateMachine();

	[SerializeField]
	private CharaStatusSet m_charaStatusSet = new CharaStatusSet();

	[SerializeField]
	private OptionMenu m_optionMenu = new OptionMenu();

	/// <summary>
	/// The last page accepted by SetPage. Scroll-driven changes in OnScrollAdsorbStart do not
	/// update it.
	/// </summary>
	private Page m_currentPage;
	private string m_subSceneName;
	private object m_subSceneArg;
	/// <summary>
	/// Deck index of the last character whose status panel was opened. CoCreateAvatars falls back
	/// to it when the open character is no longer in the deck.
	/// </summary>
	private int m_statusDispDeckId;
	/// <summary>
	/// Cleared once CoStateEntry has chosen its next state, so later Entry passes no longer
	/// consider the boot sub scene from the scene args.
	/// </summary>
	private bool m_bFirstEntry = true;

	public Canvas m_canvasMain = null;
	[SerializeField]
		[ObjNullChecker.NotNull]
	private Button infomation = null;
	public WebViewObject notice = null;
	public GameObject activeRoot = null;

	public ScrollRectAdsorb scrollRectAdsorb = null;
	/// <summary>
	/// Static, so the throttle spans every instance of this page. Its default value lies far in the
	/// past, so the first check always leads to a call.
	/// </summary>
	static DateTime m_myPageApiLastCallSuccsessDateTime = new DateTime();
	/// <summary>
	/// Minimum gap between MyPage API calls, in seconds: 60 * 60 = 3600, one hour.
	/// </summary>
	private const int MYPAGE_API_CALL_INTERVAL = (60 * 60);
	private const string BGM_LABEL = "BGM_SELECT";

	/// <summary>
	/// Maps each button to its badge and is filled in Awake; SetBadge and ClearBadgeAll work
	/// through it. Dictionary.Add would throw if a button appeared twice in the list that fills it.
	/// </summary>
	private Dictionary<Button, QmaBadge>	m_dictBadge		= new Dictionary<Button, QmaBadge>();
	/// <summary>
	/// Wires the page's buttons once. Most handlers go through OnPushSceneButton, so a press plays
	/// the select sound and enters the SubScene state with the named scene. The template avatar is
	/// hidden because CoCreateAvatars clones it once per deck entry.
	/// </summary>
	private void Awake()
	{
		base.Awake();

		//テンプレユニット削除
		m_avatarUnitCopyObj.gameObject.SetActive(false);

		//キャラ情報用
		m_charaStatusSet.Awake();
		// Opening the status panel features the chosen avatar and rebinds the panel's buttons to
		// it. Closing it returns all avatars to neutral.
		m_charaStatusSet.SetEventOnOpen(OnOpenCharaStatus);
		m_charaStatusSet.SetEventOnClose(CharaNeutral);

		//オプション
		m_optionMenu.Awake();
		m_buttonMenu.onClick.AddListener(() =>
			{
				m_optionMenu.Open();
			});

		m_optionMenu.SetEventOnPushAchivement(() =>
		{
			OnPushSceneButton("Achievement");
		});
		m_optionMenu.SetEventOnPushHelp(() =>
		{
			StartSubSceneHelp();
		});
		m_optionMenu.SetEventOnPushOption(() =>
		{
			OnPushSceneButton("Configurations");
		});
		m_optionMenu.SetEventOnPushQuizStats(() =>
		{
			OnPushSceneButton("PlayerProfile");
		});
		m_optionMenu.SetEventOnPushQuizTutorial(() =>
		{
			OnPushSceneButton("QuizTutorial");
		});
		// Avatars are hidden while the options panel is open and brought back when it closes.
		m_optionMenu.SetEventOnOpen(() =>
		{
			CharaExit();
		});
		m_optionMenu.SetEventOnClose(() =>
		{
			CharaEnter();
		});
		m_optionMenu.SetEventOnPushOtoiawase(() =>
		{
			StartSubSceneOtoiawase();
		});
		m_optionMenu.SetEventOnPushArcade(() =>
		{
			OnPushSceneButton("ArcadeLinkage");
		});
		
		//ワールドマップ
		m_buttonWorldMap.onClick.AddListener(()=>
		{
			OnPushSceneButton("WorldMap");
		});

		//週間ダンジョン
		m_buttonWeeklyDungeon.onClick.AddListener(()=>
		{
			OnPushSceneButton("SpecialDungeonTop");
		});
		//プレゼントBOX
		m_buttonPresent.onClick.AddListener(()=>
		{
			OnPushSceneButton("ReceptionBox");
		});

		//メールボックス
		m_buttonMailBox.onClick.AddListener(()=>
		{
			OnPushSceneButton("MailBox");
		});
		//特別依頼
		m_buttonWanted.onClick.AddListener(()=>
		{
			OnPushSceneButton("Wanted");
		});

		//対戦相手
		m_buttonLobby.onClick.AddListener(()=>
		{
			OnPushSceneButton("MatchingLobby");
		});

		//知者の試練
		m_buttonWizemansTrial.onClick.AddListener(()=>
		{
			OnPushSceneButton("Dictionary");
		});

		//編成
		m_buttonPartyEdit.onClick.AddListener(() =>
		{
			StartSubScenePartyEdit(QmaEnums.CharaId.Invalid);
		});

		//フラグメント
		m_buttonCharaEquip.onClick.AddListener(() =>
		{
			StartSubSceneCharaListForEquip(CharaList.MoveScene.CharaEquip);
		});

		//ストーリー
		m_buttonCharaStory.onClick.AddListener(() =>
		{
			StartSubSceneCharaListForEquip(CharaList.MoveScene.FragmentsStory);
		});

		//プロフィール
		m_buttonCharaProfile.onClick.AddListener(() =>
		{
			StartSubSceneCharaListForEquip(CharaList.MoveScene.CharaProfile);
		});

		//武器精製
		m_buttonWeaponComposit.onClick.AddListener(()=>
		{
			OnPushSceneButton("WeaponComposition");
		});
		//武器カード精製
		m_buttonWeaponCardComposit.onClick.AddListener(()=>
		{
			OnPushSceneButton("WeaponComposition");
		});
		//フラグメント精製
		m_buttonFragmentsComposit.onClick.AddListener(()=>
		{
			OnPushSceneButton("FragmentsComposition");
		});
		//フラグメントリミットブレイク
		m_buttonFragmentsLimitBrake.onClick.AddListener(()=>
		{
			OnPushSceneButton("FragmentsLimitBreak");
		});

		//==============================
		//guiもどす
		m_buttonWeaponComposit.interactable = false;
		// Both weapon composition buttons are set non-interactable here, after their listeners
		// were attached.
		m_buttonWeaponCardComposit.interactable = false;

		//ジェム購入ガチャ
		m_buttonGemShop.onClick.AddListener(()=>
		{
			OnPushSceneButton("ShopGem");
		});
		//炉交換
		m_buttonShopChange.onClick.AddListener(()=>
		{
			OnPushSceneButton("ShopChange");
		});


		//フラグメント売却
		m_buttonFragmentsSell.onClick.AddListener(()=>
		{
			OnPushSceneButton("FragmentsSell2");
		});
		//武器売却
		m_buttonWeaponSell.onClick.AddListener(()=>
		{
			OnPushSceneButton("WeaponSell2");
		});

		{
			//Badgeの対象
			Button[] list =
			{
				m_buttonCharaStory,
				m_buttonWanted,
				m_buttonCircle,
				m_buttonPresent,
				m_buttonMailBox,
				m_buttonWorldMap,
				m_buttonWizemansTrial,
				m_buttonWeeklyDungeon,
				m_buttonMenu,
			};
			// Reuses a QmaBadge already on the button or adds one, so each listed button gets one
			// entry.
			for (int i = 0; i < list.Length; ++i)
			{
				m_dictBadge.Add(list[i], list[i].gameObject.GetComponent<QmaBadge>() ?? list[i].gameObject.AddComponent<QmaBadge>());
			}
		}

		// NPCポップアップの初期化.
		foreach( var pair in new[]
		{
			new
			{
				requireStep	= QmaEnums.TutorialStep.ClearDungeon1,
				area		= QmaEnums.NpcArea.Student,
				npc			= m_popupNpcStudent,
			},
			new
			{
				requireStep	= QmaEnums.TutorialStep.ClearDungeon1,
				area		= QmaEnums.NpcArea.Labo,
				npc			= m_popupNpcLab,
			},
			new
			{
				requireStep	= QmaEnums.TutorialStep.ClearDungeon3,
				area		= QmaEnums.NpcArea.Market,
				npc			= m_popupNpcShop,
			},
		} )
		{
			// There are three outcomes per NPC. If the full tutorial is done it gets the area's
			// timing balloon; if only the forced part is done it gets the free balloon; otherwise
			// it is hidden.
			if( ResponseCacheBase<TutorialCache>.Instance.EndTutorial )
			{
				// チュートリアルが完了していたら、NPCをさわれるように状態を変更.
				pair.npc.SetBalloon( PopupNpc.GetTiming( pair.area, true ) );
			}
			else if( ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial )
			{
				// 強制チュートリアルは完了し、早押しクイズ機能が解放されている.
				pair.npc.SetBalloon( QmaEnums.NpcTiming.Free );
			}
			else
			{
				// 非表示に初期化.
				pair.npc.gameObjectActive = false;
			}
		}
	}
	#region 通常時の動作

	/// <summary>
	/// Runs as a coroutine. BGM and the deep-link override are applied before base.Start. The
	/// instance reference, scroll hooks, first page and state machine are set up only after it, so
	/// MyPage.instance stays null during the base start-up.
	/// </summary>
	protected IEnumerator Start()
	{
		//ヘッダ表示開始
		HeaderStatus.SetEnable(true);
		HeaderStatus.SyncUserParameter();

		// DeepLink用の引数を上書きする.
		if( userData.sceneArg != null )
		{
			// A Hashtable scene argument with a defaultPage key overrides the static scene args,
			// which lets a deep link choose the first page.
			var data = userData.sceneArg as Hashtable;
			if( data != null
			&&	data.ContainsKey( "defaultPage" ) )
			{
				// defaultPageを上書きする.
				m_sceneArgs.defaultPage = (Page)data[ "defaultPage" ];
			}
		}

		// DeepLink等といった、期待しない経路でBGMが止まっている状態ではこの画面でのBGMを再生する.
		string bmgLabel = BGM_LABEL;
		// No menu BGM is started when the page boots straight into the world map.
		if (m_sceneArgs.bootSubSceneName != null && m_sceneArgs.bootSubSceneName == "WorldMap")
		{
			bmgLabel = null;
		}
		if (bmgLabel != null)
		{
			PlayBgm(bmgLabel);
		}

		//基底の開始処理待ち
		yield return base.Start();

		m_instance = this;

		scrollRectAdsorb.onAdsorbStart.AddListener(OnScrollAdsorbStart);
		scrollRectAdsorb.onAdsorbEnd.AddListener(OnScrollAdsorbEnd);

		//設定されたページに移動
		SetPage(m_sceneArgs.defaultPage, true);
		//お知らせ
		nextScene = NextScene.Invalid;
		// Cleared so that CoStateMainExecute waits for a fresh request instead of exiting on one
		// left over from an earlier visit.
		nextSceneName = string.Empty;

		{
			infomation.onClick.AddListener(Notice);
		}

		// FSM作成
		FSM.State stateInit = new FSM.State(State.Entry.ToString(), StateEntryEnter, null, StateEntryExit);
		FSM.State stateOpenEvents = new FSM.State(State.OpenEvents.ToString(), StateOpenEventsEnter, null, StateOpenEventsExit);
		FSM.State stateMain = new FSM.State(State.Main.ToString(), StateMainEnter, null, StateMainExit);
		FSM.State stateSubScene = new FSM.State(State.SubScene.ToString(), StateSubSceneEnter, null, StateSubSceneExit);
		FSM.State stateShutdown = new FSM.State(State.Shutdown.ToString(), StateShutdownEnter, null, StateShutdownExit);
		m_fsm.AddState(stateInit);
		m_fsm.AddState(stateOpenEvents);
		m_fsm.AddState(stateMain);
		m_fsm.AddState(stateSubScene);
		m_fsm.AddState(stateShutdown);
		// Entering Entry starts CoStateEntry, which fetches data and picks the next state. Five
		// states are registered: Entry, OpenEvents, Main, SubScene and Shutdown.
		m_fsm.SetState(State.Entry.ToString());

		// These updates run here as well as in StateMainEnter, so locks and the arcade marker are
		// correct before Main is first entered.
		UpdateLockedButton();
		UpdateEventButton();
		UpdateArcadeLink();
	}

	/// <summary>
	/// During the free tutorial the footer highlights the Mission button. In every case the
	/// footer's active button follows m_currentPage.
	/// </summary>
	private void UpdateFooter()
	{
		//チュートリアル期間中ならミッションにボタン制限
		if(ResponseCacheBase<TutorialCache>.Instance.IsFreeTutorial)
		{
			SingletonBehaviour<FooterMenu>.Instance.SetAttentionPosition(FooterMenu.ButtonKind.Mission);
			SingletonBehaviour<FooterMenu>.Instance.SetActiveAttention(true);

		}
		else
		{
			SingletonBehaviour<FooterMenu>.Instance.SetActiveAttention(false);
		}
		SingletonBehaviour<FooterMenu>.Instance.ActiveButton(GetPageFooterButtonKind(m_currentPage));
	}

	/// <summary>
	/// 「早押しクイズ」関連(ゆくゆくはイベント関連)のUI調整.
	/// </summary>
	private void UpdateEventButton()
	{
		m_buttonShopEvent.gameObject.SetActive( false );
		m_buttonEventQuest.gameObject.SetActive( false );
	}

	private void UpdateArcadeLink()
	{
		m_optionMenu.SetArcadeLinkedActive(ResponseCacheBase<UserDataCache>.Instance.Get().ArcadeLinked);
	}

	/// <summary>
	/// Each button is first unlocked and then locked again if its function is still closed, with a
	/// message naming the tutorial step that opens it. This lets repeated calls pick up newly
	/// opened functions. The Lab function controls four buttons.
	/// </summary>
	private void UpdateLockedButton()
	{
		{
			var tbl = new[]
			{
				new { function = TutorialCache.OpenFunction.NewCommerMission,	button = m_buttonWanted },
				new { function = TutorialCache.OpenFunction.Lab,				button = m_buttonWeaponComposit },
				new { function = TutorialCache.OpenFunction.Lab,				button = m_buttonWeaponCardComposit },
				new { function = TutorialCache.OpenFunction.Lab,				button = m_buttonFragmentsComposit },
				new { function = TutorialCache.OpenFunction.Lab,				button = m_buttonFragmentsLimitBrake },
				new { function = TutorialCache.OpenFunction.WisemansTrial,		button = m_buttonWizemansTrial },
				new { function = TutorialCache.OpenFunction.WeekDungeon,		button = m_buttonWeeklyDungeon },
				new { function = TutorialCache.OpenFunction.Market,				button = m_buttonShopChange },
			};

			for(int i = 0; i < tbl.Length; i++)
			{
				var function = tbl[i].function;
				var button = tbl[i].button;

				Utils.SetLockedButtonUnlock(button);
				if(ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(function) == false)
				{
					Utils.SetLockedButton(button, StringAccessor.GetLockedByTutorialStep(
						ResponseCacheBase<TutorialCache>.Instance.GetStepOpenFunction(function)
					));
				}
			}
		}
	}

	/// <summary>
	/// Ticks the state machine every frame, after the base update.
	/// </summary>
	private void Update()
	{
		base.Update();
		m_fsm.Update();
	}


	/// <summary>
	/// Resets the static scene args so they do not carry into the next visit. The footer is checked
	/// for null before its attention marker and tap events are cleared.
	/// </summary>
	private void OnDestroy()
	{
		base.OnDestroy();

		m_sceneArgs = new SceneArgs();

		if(SingletonBehaviour<FooterMenu>.Instance != null)
		{
			SingletonBehaviour<FooterMenu>.Instance.SetActiveAttention(false);
			SingletonBehaviour<FooterMenu>.Instance.ClearTapEvent();
		}
	}
	#endregion //通常時の動作

	#region FSM

	/// <summary>
	///     初期化処理
	/// </summary>
	//--------------------------------------------------
	void StateEntryEnter()
	{
		// Started by name because StateEntryExit stops it by name, and Unity's string-based
		// StopCoroutine only stops coroutines that were started that way. The other states use the
		// same pairing.
		StartCoroutine( "CoStateEntry" );
	}

	/// <summary>
	/// bMyPageApiCalled becomes true only when CoCallMyPageAPI actually sent the request and it
	/// succeeded. It stays false when the call was throttled.
	/// </summary>
	IEnumerator CoStateEntry()
	{
		bool bMyPageApiCalled = false;
		yield return CoCallMyPageAPI( () => bMyPageApiCalled = true );

		HeaderStatus.SyncUserParameter();
		SetBadge();
		UpdateFooter();

		// While the forced tutorial is unfinished, the page goes straight to Main and skips the
		// function-open dialog, the login events and the boot sub scene.
		bool bForceTutorial = !ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial;
		if( bForceTutorial )
		{
			m_fsm.SetState( State.Main.ToString() );
		}
		else
		{
			// The function-open dialog runs before the next state is chosen. A fresh API result
			// then sends the page to OpenEvents. Otherwise the boot sub scene is opened on the
			// first pass, and Main follows in all other cases.
			yield return CoFunctionOpenDialog();

			// 初回起動時のイベントの開放処理.
			if( bMyPageApiCalled )
			{
				// OpenEventsは必ず専用Stateに遷移させます.
				m_fsm.SetState( State.OpenEvents.ToString() );
			}
			else if( m_bFirstEntry
			&&		m_sceneArgs.IsEnableDefaultSubSceneBoot() )
			{
				SetSubSceneState( m_sceneArgs.bootSubSceneName, m_sceneArgs.subSceneArg );
			}
			else
			{
				m_fsm.SetState( State.Main.ToString() );
			}
		}

		m_bFirstEntry = false;
	}

	void StateEntryExit()
	{
		StopCoroutine( "CoStateEntry" );
	}

	/// <summary>
	///     イベント(ログインボーナス、GooglePlayアチーブメント...etc)が実行される際の初期化処理
	/// </summary>
	void StateOpenEventsEnter()
	{
		StartCoroutine( "CoStateOpenEventsExecute" );
	}

	/// <summary>
	/// The screen wipes out and the avatars are hidden first. Each login bonus then opens as its
	/// own sub scene, and the loop waits for its unload callback plus one more frame. Example: with
	/// two entries, bonus 0 is shown and closed, then bonus 1. The header stays hidden throughout.
	/// </summary>
	IEnumerator CoStateOpenEventsExecute()
	{
		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();

		CharaExit();

		if (ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.LoginBonus))
		{
			// ログインボーナスを全件表示する.
			HeaderStatus.SetEnable(false);

			// Read once before the loop, so the number of bonus screens is fixed at this point.
			int loginBonusCount = ResponseCacheBase<LoginBonusListTypeCache>.Instance.List.Count;
			for (int i = 0; i < loginBonusCount; ++i)
			{
				// ログインボーナス画面
				var args = new Hashtable();
				args["loginBonusId"] = ResponseCacheBase<LoginBonusListTypeCache>.Instance.List[i].LoginBonusID;

				// ページが破棄されたら次の要素を表示する.
				bool isUnload = false;
				var unloadCallback = new UnityAction(() => isUnload = true);

				AddSubScene("LoginBonusListType", args, null, unloadCallback);
				while (isUnload == false)
				{
					// Wait
					yield return null;
				}
				yield return null;
			}
			HeaderStatus.SetEnable(true);
		}

		// Each step waits on a flag set by its completion callback, so the account-transfer prompt
		// and the pickup page appear one after the other before Main.
		if (ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.AccountTakeOverGuid))
		{
			// 引き継ぎ誘導を確認
			bool isEnd = false;
			SingletonBehaviour<TransitWindow>.Instance.CheckTransit(() => isEnd = true);
			while (isEnd == false)
			{
				yield return null;
			}
		}

		//ピックアップ確認
		{
			bool isEnd = false;
			SingletonBehaviour<WebviewManager>.Instance.OpenPickup(() => isEnd = true);
			while (isEnd == false)
			{
				yield return null;
			}
		}
		m_fsm.SetState(State.Main.ToString());
	}

	void StateOpenEventsExit()
	{
		StopCoroutine( "CoStateOpenEventsExecute" );
	}

	/// <summary>
	///     バックキー入力
	/// </summary>
	void OnPushBackKey()
	{
		//強制チュートリアル未クリアの場合はシャットダウン禁止
		if( !ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial )
		{
			return;
		}

		// Registered only in StateMainEnter, so the back key asks to quit only while the page is
		// in Main.
		m_fsm.SetState( State.Shutdown.ToString() );
	}

	/// <summary>
	///     メインロジック初期化
	/// </summary>
	void StateMainEnter()
	{
		// The key string must match the one in StateMainExit, which removes this handler when Main
		// is left.
		SingletonBehaviour<BackKeyManager>.Instance.Regist("GameExit:" + GetSceneName(), OnPushBackKey);
		StartCoroutine( "CoStateMainExecute" );

		// Queued notifications are flushed, and auto-flush is switched on, from Main onward.
		SingletonBehaviour<GameNotification>.Instance.Flush();
		SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;

		UpdateLockedButton();
		UpdateEventButton();
		UpdateArcadeLink();

		UpdateFooter();

		//ここで作らないと動かない(apkに入れたらここは不要になるかも
		var stateNameprev = m_fsm.GetStatePrev().name;
		// Avatars are rebuilt when Main is entered from Entry, OpenEvents or SubScene. Returning
		// from the Shutdown dialog keeps the existing ones.
		if (stateNameprev == State.Entry.ToString() || stateNameprev == State.OpenEvents.ToString() || stateNameprev == State.SubScene.ToString())
		{
			CreateAvatars();
		}
	}

	/// <summary>
	/// Any child scene still open is closed and awaited first. The MyPage API then runs again under
	/// the same throttle as in Entry. The wipe-out is skipped at the MypageToGacha step, where
	/// CoTutorial wipes in and moves to the gacha sub scene instead.
	/// </summary>
	IEnumerator CoStateMainExecute()
	{
		//丸投げした場合など起動している子シーンは不必要なの終了
		ExitChildScenes();

		yield return new WaitWhile(() => childSceneCount > 0);

		//MyPageAPIに切り替えて作成
		yield return CoCallMyPageAPI();

		if(ResponseCacheBase<TutorialCache>.Instance.Step != QmaEnums.TutorialStep.MypageToGacha)
		{
			ScreenInfo.WipeOut();
			yield return ScreenInfo.WaitWipe();
		}
		PlayTutorial();
		SingletonBehaviour<FooterMenu>.Instance.SetTapEvent(OnTapFotterButton);


		//旧フッタ
		while (nextScene == NextScene.Invalid)
		{
			yield return null;
		}

		// Reached once nextScene has been set from outside this loop.
		Exit();
	}

	void StateMainExit()
	{
		StopCoroutine( "CoStateMainExecute" );
		SingletonBehaviour<BackKeyManager>.Instance.Unregist("GameExit:" + GetSceneName());
	}

	void StateSubSceneEnter()
	{
		// The gacha sub scenes wipe to black at once, before the coroutine starts. Scenes in
		// FadeInScenes wipe inside the coroutine and wait for the wipe to finish.
		switch (m_subSceneName)
		{
			case "GachaSelect":
			case "GachaSelect2":
				ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
				break;
			default:
				break;
		}
		SingletonBehaviour<FooterMenu>.Instance.ClearTapEvent();
		StartCoroutine( "CoStateSubSceneExecute" );
	}

	/// <summary>
	/// The order matters: fade, close and await every child scene, hide the avatars, then add the
	/// requested scene and wait for its end callback. Returning to Entry afterwards refreshes the
	/// data and badges.
	/// </summary>
	IEnumerator CoStateSubSceneExecute()
	{
		if(FadeInScenes.Contains(m_subSceneName))
		{
			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
			yield return ScreenInfo.WaitWipe();
		}

		// Goes through the static instance, which Start has already set by the time any state
		// runs.
		MyPage.instance.ExitChildScenes();
		yield return new WaitWhile(() => 0 < MyPage.instance.childSceneCount);
		CharaExit();

		bool bEnd = false;
		AddSubScene(m_subSceneName, m_subSceneArg, (SceneFlowBase.UserData userData) =>
		{
			bEnd = true;
		}
		);

		yield return new WaitWhile(() => bEnd == false);

		// Entry runs again after every sub scene, so throttled API calls, badges and the footer
		// are refreshed on return.
		m_fsm.SetState(State.Entry.ToString());
	}

	/// <summary>
	/// Undoes what the sub scene changed: child scenes are closed, the footer is re-enabled and
	/// re-bound, and badges are refreshed. The menu BGM restarts only when no scene transition has
	/// been requested.
	/// </summary>
	void StateSubSceneExit()
	{
		StopCoroutine("CoStateSubSceneExecute");

		ExitChildScenes();
		SingletonBehaviour<FooterMenu>.Instance.SetInteractable(true);
		SingletonBehaviour<FooterMenu>.Instance.SetTapEvent(OnTapFotterButton);
		SetBadge();

		if (nextScene == NextScene.Invalid)
		{
			PlayBgm(BGM_LABEL);
		}
	}

	void StateShutdownEnter()
	{
		StartCoroutine("StateShutdownExecute");
	}

	IEnumerator StateShutdownExecute()
	{
		// The dialog drives the next step: No returns to Main, and Yes records NextScene.Exit and
		// exits. The coroutine itself only waits until the dialog reference reads as null.
		Dialog dialog = Dialog.CreateWithoutCanvas(null);
		dialog.SetTitle("確認");
		dialog.SetMessage("終了しますか？");
		dialog.SetTouchGuard(Dialog.TouchGuardKind.Invisible);
		dialog.AddButton(StringAccessor.Get("DIALOG_NO"), () =>
		{
			//無しならメインにぬけて
			m_fsm.SetState(State.Main.ToString());
		});
		dialog.AddButton(StringAccessor.Get("DIALOG_YES"), () =>
		{
			nextScene = NextScene.Exit;
			Exit();
		});
		yield return new WaitWhile (() =>
		{
			return dialog != null;
		});
	}

	void StateShutdownExit()
	{
		StopCoroutine("StateShutdownExecute");
	}
	#endregion //FSM

	/// <summary>
	///     キャラ走行開始
	/// </summary>
	public void RunnnerPlayForPageMove(AvatarRunner targetRunner)
	{
		// All four page runners are stopped before the target plays, so only one moves at a time.
		// m_currentRunner is the runner CoCreateAvatars uses to place newly built avatars.
		AvatarRunner[] runners = { m_runnerMyPage, m_runnerPartyBuild, m_runnerLab, m_runnerMarket };
		//停止
		foreach (var runner in runners)
		{
			runner.Stop();
		}

		//開始
		targetRunner.Play();

		//足音SE
		if (m_coroutineWalkSe != null)
		{
			StopCoroutine(m_coroutineWalkSe);
			m_coroutineWalkSe = null;
		}


		m_currentRunner = targetRunner;
	}

	/// <summary>
	/// Sends GetMyRoomUpdateInfo only when it is due, and calls _onApiCalled only after a
	/// successful response.
	/// </summary>
	IEnumerator CoCallMyPageAPI( UnityAction _onApiCalled = null )
	{
		// 前回マイページを復帰してからAPI呼び出し間隔を満たしているか確認する.
		// マイページを復帰していない場合でも各種新マイページAPI発行をしてはいけないため.
		bool bApiCall = false;

		// A call is due when more than 3600 seconds have passed, when the day-of-month differs, or
		// when the game flag asks for one. Example: last success at 10:00, now 10:30 on the same
		// day, flag off. 1800 < 3600 and the days match, so the coroutine ends without a request.
		TimeSpan span = ServerTime.GetDateTime - m_myPageApiLastCallSuccsessDateTime;
        if (MYPAGE_API_CALL_INTERVAL < span.TotalSeconds)
		{
			bApiCall = true;
		}
		// Only the Day property is compared, so crossing midnight forces a call even when less
		// than an hour has passed.
		if (ServerTime.GetDateTime.Day != m_myPageApiLastCallSuccsessDateTime.Day)
		{
			bApiCall = true;
		}
		if (ResponseCacheBase<GameFlagsCache>.Instance.CallMypageApi)
		{
			bApiCall = true;
		}

		if (bApiCall == false)
			yield break;

		ResponseCallback responseCallback = new ResponseCallback();
		GameRequest.User.GetMyRoomUpdateInfo(
			responseCallback.Callback,
			null,
			responseCallback.CloseCallback
		);
		yield return responseCallback.CoWaitForFinish();

		// On error the timestamp is not updated and the callback is not run. A reboot is requested
		// once the error dialog has closed.
		if (responseCallback.isError)
		{
			// エラーダイアログ表示後にクライアント再起動を予約.
			yield return responseCallback.CoErrorDialog();
            RootScene.RebootRequest(false, false, false);
			yield break;
		}

		HeaderStatus.SyncUserParameter();
		// Stored only on success. The game flag is then lowered, so the next check relies on time
		// alone.
		m_myPageApiLastCallSuccsessDateTime = ServerTime.GetDateTime;
		ResponseCacheBase<GameFlagsCache>.Instance.DownCallMypageApi();

		// 本APIでは新イベントが開始している可能性があるため、クエストフラグを最新化する.
		SingletonBehaviour<FooterMenu>.Instance.CheckEvent();

		if (_onApiCalled != null)
		{
			_onApiCalled();
		}
	}

	/// <summary>
	///     Exitをコールし、シーンを遷移します
	/// </summary>
	/// <param name="scene">次のシーン</param>
	//--------------------------------------------------
	public void ExitAndNextScene( NextScene scene )
	{
		// Set before Exit, so the value is already in place when Exit runs.
		nextScene = scene;
		Exit();
	}

	/// <summary>
	///     マイページの状態を変更します
	/// </summary>
	/// <param name="page">page ページ</param>
	/// <param name="bFadeIn">true:フェードイン有効</param>
	//--------------------------------------------------
	public void ReEntry( Page page, bool bFadeIn )
	{
		// SetPage is applied immediately, then the screen optionally wipes in before the state
		// machine restarts from Entry.
		StartCoroutine( CoReEntry( page, bFadeIn ) );
	}
	IEnumerator CoReEntry( Page page, bool bFadeIn )
	{
		SetPage(page, true);
		if (bFadeIn)
		{
			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black );
			yield return ScreenInfo.WaitWipe();
		}
		m_fsm.SetState( State.Entry.ToString() );
	}

	/// <summary>
	///     シーン起動
	/// </summary>
	/// <param name="sceneName">シーン名</param>
	public void SetSubSceneState( string sceneName, object sceneArg = null )
	{
		// The name and argument must be stored before the state change, because StateSubSceneEnter
		// and its coroutine read them.
		m_subSceneName = sceneName;
		m_subSceneArg = sceneArg;
		m_fsm.SetState( State.SubScene.ToString() );
	}
	public void OnPushSceneButton( string sceneName, object sceneArg = null )
	{
		SoundPlayer.PlaySe( "SD_MODE_SELECT" );
		SetSubSceneState( sceneName, sceneArg );
	}

	//==============
	//汎用的なサブ画面関数 これをベースに全体を勧めてよい
	public void StartSubScene(string sceneName)
	{
		OnPushSceneButton(sceneName);
	}

	public void StartSubSceneCharaEquip(QmaEnums.CharaId charaId)
	{
		var data = new Hashtable();
		data["chara"] = charaId;
		data["party"] = true;
		OnPushSceneButton("CharaEquip", data);
	}

	public void StartSubSceneCharaStory(QmaEnums.CharaId charaId)
	{
		var data = new Hashtable();
		data["chara"] = charaId;
		OnPushSceneButton("FragmentsStory", data);
	}

	public void StartSubSceneCharaProfile(QmaEnums.CharaId charaId)
	{
		var data = new Hashtable();
		data["chara"] = charaId;
		OnPushSceneButton("CharaDetail", data);
	}

	public void StartSubScenePartyEdit(QmaEnums.CharaId charaId)
	{
		Hashtable data = null;
		// With Invalid no argument table is built, so PartyCreate receives null. The home party
		// button uses this path.
		if (charaId != QmaEnums.CharaId.Invalid)
		{
			data = new Hashtable();
			data["chara"] = charaId;
		}
		OnPushSceneButton("PartyCreate", data);
	}
	public void StartSubSceneCharaListForEquip(CharaList.MoveScene moveScene)
	{
		var data = new Hashtable();
		data.Add("moveScene", moveScene);
		OnPushSceneButton("CharaList", data);

	}

	//===================
	//遷移の定型

	public void TransitCircleScene()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");

		nextScene = NextScene.Circle;
		Exit();
	}

	//お知らせ
	public void Notice()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");

		UnityAction action = null;
		SingletonBehaviour<WebviewManager>.Instance.OpenNotice( action );
	}

	public void StartSubSceneHelp()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");

		string externalLinkUri = Utils.CombineUriFromStringTableAbsSup("URL_OPTION_HELP").ToString();

		SingletonBehaviour<WebviewManager>.Instance.Open( externalLinkUri, "ヘルプ" );
	}

	public void StartSubSceneOtoiawase()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		SingletonBehaviour<WebviewManager>.Instance.Open( Utils.GetContactOtoiawaseUri().ToString(), "お問い合わせ" );
	}

	#region Page別情報関数

	string GetPageObjName(Page page)
	{
		string[] pageName = new string[] { "MyPage", "PartyBuild", "Lab", "Market" };
		// Out-of-range values fall back to Home. Example: Page.Lab is 2, which is below the length
		// 4, so the name is "Lab". A value cast to 7 picks "MyPage". The next two helpers use the
		// same rule, and their arrays follow the order of Page.
		return pageName[(int)(((int)page < pageName.Length) ? page : Page.Home)];
	}
	AvatarRunner GetPageAvatarRunner(Page page)
	{
		AvatarRunner[] runners = { m_runnerMyPage, m_runnerPartyBuild, m_runnerLab, m_runnerMarket };

		return runners[(int)(((int)page < runners.Length) ? page : Page.Home)];
	}
	FooterMenu.ButtonKind GetPageFooterButtonKind(Page page)
	{
		FooterMenu.ButtonKind[] kind = new FooterMenu.ButtonKind[]
		{
			FooterMenu.ButtonKind.Home,
			FooterMenu.ButtonKind.Party,
			FooterMenu.ButtonKind.Labo,
			FooterMenu.ButtonKind.Market
		};

		return kind[(int)(((int)page < kind.Length) ? page : Page.Home)];
	}
	#endregion

	//外部から画面遷移
	/// <summary>
	///     ページ移動
	/// </summary>
	/// <param name="page">移動先ページ</param>
	public void SetPage(Page page, bool bImmediate)
	{
		//ガチャ終わってない時用
		if(page == Page.Lab)
		{
			// Lab and Market return early while their function is locked, leaving the page,
			// scroll, footer and overlays as they were.
			if(!ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.Lab))
			{
				return;
			}
		}
		
		if(page == Page.Market)
		{
			if(!ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.Market))
			{
				return;
			}
		}
		m_currentPage = page;
		// Immediate mode snaps the scroll to the page. Otherwise the scroll animates to it, and
		// OnScrollAdsorbStart reacts when the move starts.
		if (bImmediate)
		{
			scrollRectAdsorb.SetTargetContentImmediateByName(GetPageObjName(m_currentPage));
		}else
		{
			scrollRectAdsorb.SetAdsorbTargetByName(GetPageObjName(m_currentPage));
		}
		SingletonBehaviour<FooterMenu>.Instance.ActiveButton(GetPageFooterButtonKind(m_currentPage));
		RunnnerPlayForPageMove(GetPageAvatarRunner(m_currentPage));
		// Both overlays close on every accepted page change. Their close callbacks run only if
		// they were open.
		m_charaStatusSet.Close();
		m_optionMenu.Close();
	}
	/// <summary>
	///     ページ移動(ボタンに設定用)マイページ
	/// </summary>
	public void SetPageMyPage()
	{
		SetPage(Page.Home, false);
	}
	/// <summary>
	///     ページ移動(ボタンに設定用)学徒パーティ
	/// </summary>
	public void SetPageParty()
	{
		SetPage(Page.Student, false);
	}
	/// <summary>
	///     ページ移動(ボタンに設定用)研究室
	/// </summary>
	public void SetPageLab()
	{
		SetPage(Page.Lab, false);
	}
	/// <summary>
	///     ページ移動(ボタンに設定用)購買部
	/// </summary>
	public void SetPageMarket()
	{
		SetPage(Page.Market, false);
	}
	/// <summary>
	///     ページ次へ(ボタンに設定用)
	/// </summary>
	public void SetPageNext()
	{
		//まだ新しい画面表示中は操作できなくしたいと思ってたけどカメラングリングしてる場合は存在しないから入力無限になることがある。
		if(scrollRectAdsorb.GetLastAdsorbedContent() == scrollRectAdsorb.GetCurrentContent())
		{
			scrollRectAdsorb.SetAdorbTargetNext();
		}
	}
	/// <summary>
	///     ページ前へ(ボタンに設定用)
	/// </summary>
	public void SetPagePrev()
	{
		//同上
		if(scrollRectAdsorb.GetLastAdsorbedContent() == scrollRectAdsorb.GetCurrentContent())
		{
			scrollRectAdsorb.SetAdorbTargetPrev();
		}
	}

	// ページ移動割込み用のメソッド
	void OnScrollAdsorbStart()
	{
		// Acts only in Main. The runner found under the target content, inactive children
		// included, takes over, so swiping moves the avatars just as SetPage does. m_currentPage
		// is left unchanged here.
		if (m_fsm.GetState().name == State.Main.ToString())
		{
			// コンテンツの切替を検知する.
			int currentContentIndex =
				scrollRectAdsorb.GetCurrentTargetContent();
			Transform currentContentTransform =
				scrollRectAdsorb.content.GetChild(
					currentContentIndex );

			// コンテンツから走行状態のコントロールを行う.
			if (currentContentTransform != null)
			{
				AvatarRunner avatarRunner
					= currentContentTransform.GetComponentInChildren<AvatarRunner>( true );
				if (avatarRunner != null)
				{
					RunnnerPlayForPageMove( avatarRunner );
				}
			}
		}
	}
	void OnScrollAdsorbEnd(int index)
	{
	}

	void OnTapFotterButton(FooterMenu.ButtonKind kind, FooterMenu.ButtonKind beforeKind)
	{
		switch (kind)
		{
			case FooterMenu.ButtonKind.Home:
				SetPage(Page.Home, false);
				break;
			case FooterMenu.ButtonKind.Labo:
				SetPage(Page.Lab, false);
				break;
			case FooterMenu.ButtonKind.Market:
				SetPage(Page.Market, false);
				break;
			case FooterMenu.ButtonKind.Party:
				SetPage(Page.Student, false);
				break;
			case FooterMenu.ButtonKind.Gacha:
				// Gacha and Mission leave the page through TransitScene. Mission passes the footer
				// button that was pressed before it under Wanted.ReturnKey.
				GachaSelect2.isTutorial = false;
				TransitScene("GachaSelect2");
				break;
			case FooterMenu.ButtonKind.Mission:
				{
					string sceneName = "Wanted";
					var data = new Hashtable();
					data.Add(Wanted.ReturnKey, beforeKind);
					TransitScene(sceneName, data);
				}
				break;
			default:
				break;
		}
	}
	#region Avatar作成

	/// <summary>
	/// Handle of the running CoCreateAvatars, so that CreateAvatars can stop a build in progress
	/// before starting a new one.
	/// </summary>
	private Coroutine m_avatarCreateCoroutine = null;
	/// <summary>
	/// True once every avatar has loaded. CoTutorial waits for it.
	/// </summary>
	bool m_bAvaterCreated = false;

	public GameObject m_avatarUnitCopyObj = null;

	public AvatarRunner m_runnerMyPage = null;
	public AvatarRunner m_runnerPartyBuild = null;
	public AvatarRunner m_runnerLab = null;
	public AvatarRunner m_runnerMarket = null;

	private Coroutine m_coroutineWalkSe = null;

	private AvatarRunner m_currentRunner = null;

	/// <summary>
	/// Tap targets matched to deck slots by index. Deck entries beyond the length of this list get
	/// no tap button.
	/// </summary>
	[SerializeField]
	private List<Button> m_unitTapButtons = new List<Button>();
	/// <summary>
	/// Units and their cloned roots are kept in deck order, so index i in either list is deck slot
	/// i.
	/// </summary>
	private List<QmaAvatarGameUnit> m_units = new List<QmaAvatarGameUnit>();
	private List<GameObject> m_unitRoots = new List<GameObject>();
	/// <summary>
	/// Load coroutines of the current build. They are stopped if a new build starts.
	/// </summary>
	private List<Coroutine> m_unitsLoadCoroutines = new List<Coroutine>();

	void CreateAvatars()
	{
		if (m_avatarCreateCoroutine != null)
		{
			StopCoroutine(m_avatarCreateCoroutine);
			m_avatarCreateCoroutine = null;
		}
		m_avatarCreateCoroutine = StartCoroutine(CoCreateAvatars());
	}

	IEnumerator CoCreateAvatars()
	{
		// Resets the ready flag, stops unfinished loads and destroys the previous clones before
		// building the new set.
		m_bAvaterCreated = false;

		// キャラ生成途中なら終了.
		for (int i = 0; i < m_unitsLoadCoroutines.Count; ++i)
		{
			StopCoroutine(m_unitsLoadCoroutines[i]);
		}
		m_unitsLoadCoroutines.Clear();

		// 古いのを消す.
		for( int i = 0; i < m_unitRoots.Count; ++i )
		{
			GameObject.Destroy( m_unitRoots[i].gameObject );
		}

		// 初期化.
		m_units.Clear();
		m_unitRoots.Clear();

		List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.Deck;
		for ( int i = 0; i < deck.Count; ++i )
		{
			// Copied on each iteration so that every tap listener keeps its own slot index.
			int deckIdx = i;

			// 親ごと作成しないとアタッチした時点で親が取得した情報を元にアニメーションシステムが起動するため、親も生成させる.
			GameObject asRoot = GameObject.Instantiate(m_avatarUnitCopyObj.gameObject, transform);
			asRoot.transform.SetParent(transform, false);
			// The template must have a direct child named "unit" that carries a QmaAvatarGameUnit.
			QmaAvatarGameUnit asUnit = asRoot.transform.Find("unit").gameObject.GetComponent<QmaAvatarGameUnit>();

			if (null == asUnit.gameObject.GetComponent<AvatarUnitAddMotion>())
			{
				asUnit.gameObject.AddComponent<AvatarUnitAddMotion>();
			}

			// タップ可能にする.
			if (i < m_unitTapButtons.Count)
			{
				m_unitTapButtons[i].onClick.RemoveAllListeners();
				m_unitTapButtons[i].onClick.AddListener(
					() =>
					{
						OnTapCharaModel( deckIdx, deck[deckIdx].CharaId );
					}
				);
				Utils.ReSettingQMASePlayObject(m_unitTapButtons[i].gameObject);
				var syncTransformPlayMode
					= m_unitTapButtons[i].GetComponent<SyncTransformPlayMode>()
					?? m_unitTapButtons[i].gameObject.AddComponent<SyncTransformPlayMode>();

				// The tap button follows the avatar root's position through SyncTransformPlayMode.
				syncTransformPlayMode.Target = asRoot.transform;
				syncTransformPlayMode.EnablePosition = true;
			}

			asRoot.SetActive( true );

			m_units.Add( asUnit );
			m_unitRoots.Add( asRoot );
		}
		// 生成待ち
		int createdCount = 0;
		// Loads run in parallel, and each one increments createdCount when done. With an empty
		// deck the check passes at once, since 0 equals 0.
		for ( int i = 0; i < deck.Count; ++i )
		{
			m_unitsLoadCoroutines.Add( StartCoroutine( 
				CreateAvatar( i, deck[i].CharaId, ()=>
				{
					++createdCount;
				}
			)));
		}
		while(true)
		{
			if (createdCount == m_unitsLoadCoroutines.Count)
				break;

			yield return null;
		}

		// Every AvatarRunner in the scene receives the same unit arrays. The current runner, or
		// the home runner if none is set, then places them.
		AvatarRunner[] runners = GameObject.FindObjectsOfType<AvatarRunner>();
		foreach (AvatarRunner runner in runners)
		{
			runner.SetUnits(m_units.ToArray(),m_unitRoots.ToArray());
		}

		if (m_currentRunner != null)
		{
			m_currentRunner.SetUnitsTransform(m_currentRunner.Positions);
		}
		else
		{
			m_runnerMyPage.SetUnitsTransform(m_runnerMyPage.Positions);
		}

		m_bAvaterCreated = true;

		//キャラステータスを再表示
		bool bShowAvatars
			= !m_optionMenu.IsOpen()
			&& m_fsm.GetState().name != State.SubScene.ToString();
		if (m_charaStatusSet.IsOpen())
		{
			var index = ResponseCacheBase<CharacterCache>.Instance.Deck.FindIndex(_charaData => _charaData.CharaId == m_charaStatusSet.CurrentCharaId);
			if (0 <= index)
			{
				m_charaStatusSet.Open(m_charaStatusSet.CurrentCharaId);
			}
			else
			{
				//なくなっていたら選択してるのを開く(そもそもない場合が発生しないと思われるが
				m_charaStatusSet.Open(ResponseCacheBase<CharacterCache>.Instance.Deck[m_statusDispDeckId].CharaId);
			}
		}
		else if (bShowAvatars)
		{
			CharaEnter();
		}
		else
		{
			CharaExit();
		}

		m_avatarCreateCoroutine = null;
	}

	/// <summary>
	///     キャラ生成IEnumerator
	/// </summary>
	/// <param name="_deckIdx">生成する対象のデッキ番号</param>
	/// <param name="_charaId">生成する対象のキャラID</param>
	/// <param name="_onEnd">終了時の処理</param>
	/// <returns>コルーチン作成用 IEnumerator</returns>
	IEnumerator CreateAvatar( int _deckIdx, QmaEnums.CharaId _charaId, UnityAction _onEnd )
	{
		QmaCharacterInstanceData charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find( _charaId );

		QmaAvatarGameUnit unit = m_units[_deckIdx];
		// Loads the character with its equipment for menu use. The layer and shadow setup below
		// run only once the load is past DispOk.
		var parameter = unit.LoadWithGameSettingAsync(charaInstanceData.CharaId, charaInstanceData.EquipSet, false, CharaVoiceController.LoadType.Menu);
		// Keeps waiting while the load state is DispOk or any earlier state.
		while (parameter.state <= QmaAvatarUnit.AsyncState.DispOk)
			yield return null;

		// アバターのレイヤー設定
		unit.gameObject.SetLayerRecursively( "UI" );

		// アバターの影
		UnitShadow shadow = unit.gameObject.GetComponentInChildren<UnitShadow>();
		// The shadow is moved to the UI layer like the avatar, and takes the main canvas's sorting
		// layer.
		shadow.gameObject.SetLayerRecursively( "UI" );
		shadow.objChara = unit.gameObject.transform;
		SpriteRenderer spriteRenderer = shadow.gameObject.GetComponent<SpriteRenderer>();
		spriteRenderer.sortingLayerID = m_canvasMain.sortingLayerID;

		_onEnd();
	}

	void OnTapCharaModel(int deckIdx, QmaEnums.CharaId charaId)
	{
		//すでに開いて選択したキャラだったらとじる
		if (m_charaStatusSet.IsOpen() && m_charaStatusSet.CurrentCharaId == charaId)
		{
			m_charaStatusSet.Close();
			return;
		}
		m_charaStatusSet.Open(charaId);
	}

	/// <summary>
	/// The fallback index is updated only when the character is found in the deck; a missing
	/// character keeps the previous one. Each open rebinds the panel's four buttons to this
	/// character id.
	/// </summary>
	private void OnOpenCharaStatus(QmaEnums.CharaId charaId)
	{
		//補正で使われる データのインデックスが必要だ
		var index = ResponseCacheBase<CharacterCache>.Instance.Deck.FindIndex(_charaData => _charaData.CharaId == charaId);
		if (0 <= index)
		{
			m_statusDispDeckId = index;
		}

		CharaFeature(charaId);

		m_charaStatusSet.SetEventOnPushEquip(() =>
		{
			StartSubSceneCharaEquip(charaId);
		});
		m_charaStatusSet.SetEventOnPushPartyEdit(() =>
		{
			StartSubScenePartyEdit(charaId);
		});
		m_charaStatusSet.SetEventOnPushStory(() =>
		{
			StartSubSceneCharaStory(charaId);
		});
		m_charaStatusSet.SetEventOnPushProfile(() =>
		{
			StartSubSceneCharaProfile(charaId);
		});
	}

	#region アバターの挙動

	/// <summary>
	///     アバターの追加モーションのオンオフ
	/// </summary>
	/// <param name="enable">true:有効</param>
	private void SetEnableAvatarAddMotion(bool enable)
	{
		// Adds AvatarUnitAddMotion where it is missing, so every unit receives the flag.
		for (int i = 0; i < m_units.Count; i++)
		{
			var avatarUnit = m_units[i].GetComponent<AvatarUnitAddMotion>() ?? m_units[i].gameObject.AddComponent<AvatarUnitAddMotion>();
			avatarUnit.EnableAction = enable;
		}
	}

	/// <summary>
	///     アバター全員が画面に入ってくる挙動
	/// </summary>
	public void CharaEnter()
	{
		// Called when the options panel closes and after avatars are built. It shows every unit
		// again with the enter animation.
		foreach (var unit in m_units)
		{
			if (unit != null)
			{
				unit.gameObject.SetRendererEnableRecursively(true);
				unit.SetAnimationTrigger( "enter" );
			}
		}
		SetEnableCharaTap(true);
		SetEnableAvatarAddMotion(true);
		ClearCharaSelectMark();
	}
	/// <summary>
	///     アバター全員をニュートラル状態にする
	/// </summary>
	public void CharaNeutral()
	{
		foreach ( var unit in m_units )
		{
			if ( unit != null )
			{
				unit.gameObject.SetRendererEnableRecursively( true );
				unit.SetAnimationTrigger( "neutral" );
				// The rotation is reset because CharaFeature turns the units that are not selected
				// by ±40 degrees.
				unit.transform.localRotation = Quaternion.AngleAxis( 0.0f, Vector3.up );//初期化
			}
		}
		SetEnableCharaTap(true);
		SetEnableAvatarAddMotion(true);
		ClearCharaSelectMark();
	}
	/// <summary>
	///     アバターを所定のキャラ以外をニュートラルの状態にする
	/// </summary>
	/// <param name="charaId"></param>
	public void CharaFeature(QmaEnums.CharaId charaId)
	{
		// Units are in deck order, so comparing charaIdx with i tells which side of the selection
		// a unit is on. Example with four units and the selected character at index 1: unit 1
		// plays ready and gets the mark, unit 0 turns −40 degrees, and units 2 and 3 turn +40. If
		// the id is not in the deck, charaIdx is −1 and every non-matching unit turns +40.
		var charaIdx = ResponseCacheBase<CharacterCache>.Instance.Deck.FindIndex(_data => _data.CharaId == charaId);

		//指定以外は暗くするなどして中央のキャラがどちらだかわかるように
		for (int i = 0; i < m_units.Count; ++i)
		{
			m_units[i].gameObject.SetRendererEnableRecursively( true );

			//初期化
			m_units[i].transform.localRotation = Quaternion.AngleAxis( 0.0f, Vector3.up );

			//通常時は中央(座標は変更しない)
			if (m_units[i].idChara == charaId)
			{
				m_units[i].SetAnimationTrigger("ready");
				SetCharaSelectMark(i);
			}
			//左右に振る
			else
			{
				m_units[i].SetAnimationTrigger("neutral");

				if ( charaIdx < i)
				{
					//右にも持っていかないといけない
					m_units[i].transform.Rotate( Vector3.up, 40.0f, Space.Self );
				}
				else
				{
					//左にもっていく
					m_units[i].transform.Rotate( Vector3.up, -40.0f, Space.Self );
				}
			}
		}

		SetEnableCharaTap(true);
		// Extra motion stays off while a character is featured. CharaEnter and CharaNeutral turn
		// it back on.
		SetEnableAvatarAddMotion(false);
	}
	/// <summary>
	///     アバター全員が画面から消える挙動
	/// </summary>
	public void CharaExit()
	{
		foreach (var unit in m_units)
		{
			// Only renderers are turned off, so the units keep their state and CharaEnter can show
			// them again without reloading.
			if (unit != null && unit.gameObject.activeSelf)
			{
				unit.gameObject.SetRendererEnableRecursively(false);
			}
		}
		SetEnableCharaTap(false);
		SetEnableAvatarAddMotion(false);
		ClearCharaSelectMark();
	}

	/// <summary>
	///     キャラ選択可能可否
	/// </summary>
	/// <param name="_enable">trueで押下可能</param>
	private void SetEnableCharaTap(bool _enable)
	{
		for (int i = 0; i < m_unitTapButtons.Count; ++i)
		{
			m_unitTapButtons[i].interactable = _enable;
		}
	}

	private GameObject m_objCharaSelectMark = null;
	[SerializeField]
		[Header("アセット")]
	private GameObject m_assetCharaSelectMark = null;

	//指定のコマに配置(1個同じのを使いまわす)
	private void SetCharaSelectMark(int deckIdx)
	{
		// One mark object is reused. It is created and placed on first use, and afterwards eased
		// to the new unit over 0.3 seconds with EaseOutQuad. The ease component is destroyed on
		// arrival, so each move adds a fresh one.
		if (m_objCharaSelectMark == null)
		{
			m_objCharaSelectMark = Instantiate(m_assetCharaSelectMark);
			m_objCharaSelectMark.transform.Rotate(Vector3.left, 100.0f, Space.Self);
			m_objCharaSelectMark.SetLayerRecursively(m_canvasMain.gameObject.layer);
			m_objCharaSelectMark.transform.SetParent(m_canvasMain.transform, false);
			m_objCharaSelectMark.transform.position = m_units[deckIdx].transform.position;
		}
		else
		{
			//既にあるなら移動
			SyncTransformEase easeSyncTransform = m_objCharaSelectMark.GetComponent<SyncTransformEase>() ?? m_objCharaSelectMark.AddComponent<SyncTransformEase>();
			easeSyncTransform.Target = m_units[deckIdx].transform;
			easeSyncTransform.Duration = 0.3f;
			easeSyncTransform.Ease = Easing.Ease.EaseOutQuad;
			easeSyncTransform.ReStart();
			easeSyncTransform.AddOnArrivalEvent(() =>
			{
				//一回移動したら用済みですぐ消す
				Destroy(easeSyncTransform);
			});
		}
	}
	//すべて消す
	private void ClearCharaSelectMark()
	{
		// Destroyed without clearing the field. Once destruction takes effect, Unity's overloaded
		// null check reads the object as null, so SetCharaSelectMark builds a new mark.
		if (m_objCharaSelectMark != null)
		{
			Destroy(m_objCharaSelectMark);
		}
	}
	#endregion //アバターの挙動
	#endregion //アバター作成

	#region バッジ

	/// <summary>
	/// バッジの情報がふえたのでそのセットアップ
	/// </summary>
	private void SetBadge()
	{
		// Every badge is cleared first, so none show during the forced tutorial.
		ClearBadgeAll();

		//チュートリアル中はなにも表示しない
		if(!ResponseCacheBase<TutorialCache>.Instance.EndForceTutorial)
		{
			return;
		}

		{
			var badge = m_dictBadge[m_buttonWanted];
			{
				badge.Clear();
				// Wanted shows a badge when any reward is receivable.
				if (ResponseCacheBase<SpecialMissionUpdateCache>.Instance.info.ReceivableReword > 0)
				{
					m_dictBadge[m_buttonWanted].ShowRequest(QmaBadge.Type.Number);
				}
			}

			badge = m_dictBadge[m_buttonPresent];
			{
				badge.Clear();
				//バッジの数表示
				var getPresentNum = ResponseCacheBase<PresentBoxCache>.Instance.info.PresentNum;
				// The present box badge carries the present count.
				if (getPresentNum > 0)
				{
					badge.ShowRequest(QmaBadge.Type.Number, getPresentNum);
				}
			}

			badge = m_dictBadge[m_buttonMailBox];
			{
				badge.Clear();

				//バッジの数表示
				var unreadCircleNum = ResponseCacheBase<MailBoxCache>.Instance.info.UnreadCircleNum;
				var unreadVendorNum = ResponseCacheBase<MailBoxCache>.Instance.info.UnreadVendorNum;

				// Unread vendor mail takes priority and uses the call without a number; otherwise
				// unread circle mail shows its count. Example: vendor 0 and circle 3 shows 3;
				// vendor 1 and circle 3 shows the badge without a number.
				if (unreadVendorNum > 0)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
				else if(unreadCircleNum > 0)
				{
					badge.ShowRequest(QmaBadge.Type.Number, unreadCircleNum);
				}
			}

			//実績
			{
				badge = m_optionMenu.BadgeAchivement;
				badge.Clear();

				// The achievement badge is mirrored on the options panel's button and on the menu
				// button that opens the panel.
				var necessitAchivementCheck = ResponseCacheBase<AchievementBadgeCache>.Instance.BadgeNum > 0;
				if(necessitAchivementCheck)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}

				badge = m_dictBadge[m_buttonMenu];
				badge.Clear();
				if(necessitAchivementCheck)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
			}

			badge = m_dictBadge[m_buttonWorldMap];
			badge.Clear();
			{
				//体力が全てたまっているとき

				var data = ResponseCacheBase<UserDataCache>.Instance.Get();

				// The world map badge appears when stamina is at or above its maximum.
				if(data.StaminaMax <= data.Stamina)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
			}

			//週間ダンジョン
			if(ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.WeekDungeon))
			{
				badge = m_dictBadge[m_buttonWeeklyDungeon];
				// Shown when any weekly dungeon has a NeedAmount of 0.
				var dataWeek = ResponseCacheBase<DungeonWeekCache>.Instance.List.Exists(_data => _data.NeedAmount == 0);
				if(dataWeek)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
			}

			//知者の試練
			if(ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.WisemansTrial))
			{
				badge = m_dictBadge[m_buttonWizemansTrial];
				var dataWiseMan = ResponseCacheBase<AlbumCache>.Instance.List.Exists(_data => _data.IsReceivable());
				if(dataWiseMan)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
			}


			//ストーリー
			badge = m_dictBadge[m_buttonCharaStory];
			badge.Clear();
			{
				bool bRead = false;
				bool bUnRead = false;
				var scenarioList = ResponseCacheBase<ScenarioCache>.Instance.List;
				// Scans the scenario list once and stops as soon as both a Read and an Unread
				// entry have been found. Either one shows the same badge.
				for(int i = 0; i < scenarioList.Count; ++i)
				{

					if(scenarioList[i].Read == QmaEnums.ScenarioStatus.Read)
					{

						bRead = true;
					}

					if(scenarioList[i].Read == QmaEnums.ScenarioStatus.Unread)
					{
						bUnRead = true;
					}

					if( bRead && bUnRead )
					{
						break;
					}
				}

				//フィルタしたのが既読のものからあったら表示(同タイプは一個のみ)
				if(bRead)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
				//未読で表示
				else if(bUnRead)
				{
					badge.ShowRequest(QmaBadge.Type.Number);
				}
			}

		}
		
	}

	/// <summary>
	/// Covers only the buttons in m_dictBadge. The options panel's achievement badge is cleared
	/// inside SetBadge.
	/// </summary>
	private void ClearBadgeAll()
	{
		foreach(var badge in m_dictBadge.Values)
		{
			badge.Clear();
		}
	}
	#endregion //バッジ

	//=========================================================
	//チュートリアル設定場所
	/// <summary>
	/// チュートリアル関連を行う
	/// ゆるくシーンから交通整理登録で動かすつもり
	/// </summary>
	private void PlayTutorial()
	{
		// Restarts CoTutorial from the top using the current step. The error dialogs retry this
		// way.
		if(!ResponseCacheBase<TutorialCache>.Instance.EndTutorial)
		{
			StopCoroutine("CoTutorial");
			StartCoroutine("CoTutorial");
		}
	}

	IEnumerator CoTutorial()
	{
		// Canvas input is blocked until the coroutine ends. The avatars must be built first
		// because several steps tap or feature them.
		m_canvasRaycaster.enabled = false;

		//読み込むデータもってシナリオとそれ用の遷移先が発生場合用
		while(!m_bAvaterCreated)
		{
			yield return null;
		}

		QmaEnums.TutorialStep step = ResponseCacheBase<TutorialCache>.Instance.Step;

		//========================07
		//キャラ情報
		if(step == QmaEnums.TutorialStep.MypageToCharadetail)
		{
			// Each scripted step loads its tutorial text, routes cut-end events to
			// TutorialCutEndEvent and waits for all cuts to play.
			var ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial5_0.txt");
			ts.SetCutEndEvent(TutorialCutEndEvent);

			yield return ts.CoPlayCutAll();
		}

		//========================08
		//マップ
		else if(step == QmaEnums.TutorialStep.MypageToWorldmap)
		{
			SetPageMyPage();
			m_charaStatusSet.Close();

			var ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial8_0.txt");
			ts.SetCutEndEvent(TutorialCutEndEvent);

			yield return ts.CoPlayCutAll();
		}

		//========================11
		//ガチャ案内
		else if (step == QmaEnums.TutorialStep.MypageToGacha)
		{
			//ガチャ引いてもらう
			GachaSelect.kindOfPayment = Gacha.KindOfPayment.Tutorial;
			// The gacha step leaves Main for the gacha sub scene in tutorial payment mode.
			// CoStateMainExecute skipped its wipe-out for this step.
			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
			GachaSelect2.isTutorial = true;

			SetSubSceneState("GachaSelect2");
		}

		//========================13
		//10回ガチャした後の動き
		else if(step == QmaEnums.TutorialStep.InputName)
		{
			SetPageMyPage();
			//先ほどのチュートリアル
			var ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial13_3.txt");
			ts.SetCutEndEvent(TutorialCutEndEvent);

			yield return ts.CoPlayCutAll();

			// After the first script the purchase buttons are disabled, the name input scene runs,
			// and a second script plays before the page exits. SetSpecialMissionStepEndCallback
			// enables the buttons again later.
			HeaderStatus.EnableGemBuyButton(false);
			HeaderStatus.EnableStaminBuyButton(false);

			//土管程度の線形データ
			//監督官の対応が入ります　を続けて次シーンに移行
			ts.Clear();
			yield return SceneFlowBase.co_scene("NameInput", SceneFlowBase.CoSceneOption.SceneEnd);

			//遷移先からきたらこれ

			//ゆたんぽのおなまえはｘｘｘになりました(たたいて飛ばしてください)
			ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial14_0.txt");
			ts.SetCutEndEvent(TutorialCutEndEvent);

			yield return ts.CoPlayCutAll();

			//終了し動作をもとどす
			ts.Clear();

			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
			yield return ScreenInfo.WaitWipe();
			// Exits once the screen has wiped in.
			Exit();
		}

		//========================15
		//とりあえずミッションチュートリアル終了
		else if (step == QmaEnums.TutorialStep.StartBeginnerMission)
		{
			var ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial15_0.txt");
			ts.SetCutEndEvent(TutorialCutEndEvent);

			yield return ts.CoPlayCutAll();
		}

		//=======================
		//レオン装備
		else if(step == QmaEnums.TutorialStep.SetFragments ||
				step == QmaEnums.TutorialStep.TotalPower ||
				step == QmaEnums.TutorialStep.SetWeapon)
		{
			// The equip tutorial steps open Leon's equip scene once the avatars exist.
			while(!m_bAvaterCreated)
			{
				yield return null;
			}
			StartSubSceneCharaEquip(QmaEnums.CharaId.Leon);
		}

		m_canvasRaycaster.enabled = true;
	}

	void TutorialCutEndEvent(TutorialScript _ts, int _localCount, int _cutNo)
	{
		// Only some cut numbers act: 502 opens Leon's status, 503 saves the SetFragments step, 800
		// opens the world map and 1501 saves the StartMission step. The others do nothing.
		switch ( _cutNo )
		{
			//=======================================================
			// マイページ
			case 500:
				break;

			// キャラ装備完了
			case 502:
				{
					// レオン.
					OnTapCharaModel(0, QmaEnums.CharaId.Leon);
					break;
				}
			case 503:
				// The step is saved through a request first. The equip screen opens only from the
				// success callback.
				GameRequest.Tutorial.SetStep( QmaEnums.TutorialStep.SetFragments, SetFragmentsStepEndCallback );

				break;

			case 800: // ワールドマップ.
				StartSubScene( "WorldMap" );
				break;

			//========================11
			//ガチャ案内
			case 1302:

				break;

			//========================13
			//10回ガチャした後の動き
			case 1400:

				break;


			//========================15
			//とりあえずミッションチュートリアル終了
			case 1500:

				break;
			case 1501:
				{
					// ステップ更新.
					GameRequest.Tutorial.SetStep( QmaEnums.TutorialStep.StartMission, SetSpecialMissionStepEndCallback );
					break;
				}
		}
	}

	void TutorialCommonCallBack(RequestParameter parameter)
	{
		if (QmaRequest.IsErrorResponse(parameter))
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas(parameter, null);
			dialog.AddButtonSetOK(() =>
			{
				PlayTutorial();
			});
			return;
		}
	}

	private void SetFragmentsStepEndCallback(RequestParameter parameter)
	{
		// An error leaves the step unchanged, and the dialog's OK restarts CoTutorial. On success,
		// the equip handler bound in OnOpenCharaStatus (Leon, opened at cut 502) starts the equip
		// scene.
		if (QmaRequest.IsErrorResponse(parameter))
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas(parameter, null);
			dialog.AddButtonSetOK(() =>
			{
				PlayTutorial();
			});
			return;
		}

		// 改めてステータス画面を表示する.
		m_charaStatusSet.InvokeEventOnPushEquip();
	}

	private void SetSpecialMissionStepEndCallback(RequestParameter parameter)
	{
		if (QmaRequest.IsErrorResponse(parameter))
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas(parameter, null);
			dialog.AddButtonSetOK(() =>
			{
				PlayTutorial();
			});
			return;
		}

		// システムフラグクリア.
		HeaderStatus.ClearSystemFlag();
		HeaderStatus.EnableGemBuyButton(true);
		HeaderStatus.EnableStaminBuyButton(true);

		TutorialScript.DestroyInstance();

		// シーン中にチュートリアルが完了した場合、ステート状態をやり直す.
		SingletonBehaviour<FooterMenu>.Instance.CheckTutorial();
		SingletonBehaviour<FooterMenu>.Instance.CheckEvent();
		m_fsm.SetState(State.Entry.ToString());
	}

	/// <summary>
	/// 機能開放されたダイアログを表示します。
	/// </summary>
	private IEnumerator CoFunctionOpenDialog()
	{
		// Pairs each function with a label that is fed into the notification format.
		var openDataInfo = new[]
		{
			new { function = TutorialCache.OpenFunction.LoginBonus,			name = Master.StringAccessor.Get("WORD_LOGIN_BONUS") },			// ログインボーナス
			new { function = TutorialCache.OpenFunction.NewCommerMission,	name = Master.StringAccessor.Get("WORD_NEW_COMMER_MISSION") },	// 初心者ミッション
			new { function = TutorialCache.OpenFunction.Lab,				name = Master.StringAccessor.Get("WORD_LAB") },  				// 研究
			new { function = TutorialCache.OpenFunction.WisemansTrial,		name = Master.StringAccessor.Get("WORD_WISEMANS_TRIAL") },		// 知者の試練
			new { function = TutorialCache.OpenFunction.Market,				name = Master.StringAccessor.Get("WORD_MARKET") },				// 商店
			new { function = TutorialCache.OpenFunction.WeekDungeon,		name = Master.StringAccessor.Get("WORD_WEEKDAY_DUNGEON") },		// 週間ダンジョン
			new { function = TutorialCache.OpenFunction.SpecialMission,		name = Master.StringAccessor.Get("WORD_TODAYS_MISSION") },		// 今日の依頼
			new { function = TutorialCache.OpenFunction.Event,				name = Master.StringAccessor.Get("WORD_LIMITED_EVENT") },		// 死神からの挑戦状
		};

		// 各フラグ更新前に、チュートリアル画面で表示されていない情報がある場合、チュートリアル情報を表示します。
		var tutorialType = QmaEnums.TutorialInterruptType.BeginnerMission;
		bool bClose = false;
		var popWindow = new TutorialPopWindow();
		// The beginner-mission tutorial window opens only on its first access and blocks until it
		// is closed.
		bool bFirst = TutorialPopWindow.isFirstAccess(tutorialType, true);
		if (bFirst)
		{
			// 初回は強制起動する.
			popWindow.OpenWindow(tutorialType, () => bClose = true);

			// 閉じられるまで待機.
			yield return new WaitWhile(() => bClose == false);
		}

		var sb = new System.Text.StringBuilder();
		var openData = OpenDialogData.Instance;
		for (int i = 0; i < openDataInfo.Length; ++i)
		{
			var name = openDataInfo[i].name;
			var function = openDataInfo[i].function;

			// A function is announced once: if it is open and not yet recorded, it is recorded and
			// a formatted line is appended. Example: Lab and Market open but unrecorded give two
			// lines; on the next Entry both are recorded and nothing is added.
			if (ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(function))
			{
				var data = openData.GetOpenFunctionData(function);

				if (data == null)
				{   // 未通知のフラグが見つからない場合、通知をおこないます。
					// 通知済みに変更.
					data = new OpenDialogData.TutorialOpenFunctionData { openFunction = function };
					openData.SetOpenFunctionData(data);

					var formatMessage = Master.StringAccessor.Get("METIS_NOTIFICATION_FUNCTION_OPEN");
					sb.AppendFormat(formatMessage, name);
					sb.AppendLine();
				}

			}
		}

		// 必ず保存しておく.
		openData.Save();

		// The recorded functions are saved even when nothing new was found. A dialog with all the
		// lines appears after a wipe-out, and only if any text was added.
		if (0 < sb.Length)
		{
			// 通知があればダイアログを出す.
			ScreenInfo.WipeOut();
			yield return ScreenInfo.WaitWipe();

			bool bCloseDialog = false;
			SingletonBehaviour<DialogMetisManager>.Instance.Create(
				Master.StringAccessor.Find("METIS_NOTIFICATION_FUNCTION_OPEN_TITLE").str,
				sb.ToString(),
				() => bCloseDialog = true,
				Master.StringAccessor.Find("METIS_NOTIFICATION_WORLDMAP_BUTTON").str
			);
			yield return new WaitWhile(() => bCloseDialog == false);
		}
	}

	void OnTapLockedButton(string message)
	{
		// A plain message dialog with an OK button and no callback.
		var dialog = DialogManager.Instance.Create();
		dialog.SetMessage(message);
		dialog.AddButtonSetOK(null);
	}

	/// <summary>
	///     シーン開始
	/// </summary>
	/// <param name="_sceneName">シーン名</param>
	protected override void OnSceneComeback(string _sceneName)
	{
		base.OnSceneComeback(_sceneName);
	}
}
