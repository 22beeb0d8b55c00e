/*
 * Drives a fragment detail screen that shows either an owned fragment instance or only its
 * master-table entry. Start decides which from the scene arguments, and most setters branch on
 * whether m_fragmentsData carries a non-zero FragmentsId. Start launches
 * FragmentsDetailsMainCorutine, which loops forever and runs one mode coroutine at a time; each
 * mode coroutine keeps looping only while currentMode still matches. CoMain rebuilds every panel
 * through SetFragmentsDetailsInfo each time Main is entered, then watches m_state for lock
 * requests raised by the lock toggle. The story button switches to PlayStory, which plays the
 * story as a sub-scene and hands control back to Main, and Main then rebuilds the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class FragmentsDetails : MyPageSceneBase
{
    /// <summary>
	/// シーンで引き渡す情報
	/// シーンの実装側で定義してください
	/// </summary>
	public class FragmentsDetailsSceneArgs
    {
        // 表示するフラグメンツインスタンスデータ
        public QmaFragmentsData fragmentsData;
    }

    /// <summary>
    /// Modes read by FragmentsDetailsMainCorutine. Changing currentMode ends the running mode
    /// coroutine on its next frame, and the loop then starts the coroutine for the new mode.
    /// </summary>
    public enum FragmentsDetailsMode
    {
        Wait = 0,
        Main,
        PlayStory,
    }

    private FragmentsDetailsMode currentMode;

    [SerializeField]
    [NotNull]
    [Header("GameObjects")]
    public GameObject m_fragmentsDetailsObj;
    [SerializeField]
    [NotNull]
    public GameObject m_baseRoot;
    [SerializeField]
    [NotNull]
    public Transform m_rewardWindowRoot;
    [SerializeField]
    [NotNull]
    public GameObject m_rewardWindowObj;
    [SerializeField]
    [NotNull]
    public GameObject m_rewardTextObj;
    [SerializeField]
    [NotNull]
    public GameObject m_rewardGentotsuObj;
    [SerializeField]
    [NotNull]
    private TMPro.TextMeshProUGUI m_skillExplainText;
    [SerializeField]
    [NotNull]
    private Text m_illustratorName;
    [SerializeField]
    [NotNull]
    private TMPro.TextMeshProUGUI m_lvText;
    [SerializeField]
    [NotNull]
    private QMAGaugeExp m_expGauge;
    [SerializeField]
    [NotNull]
    private Button m_detailsZoomButton;
    [SerializeField]
    [NotNull]
    private Transform m_zoomPrefabParent;
    [SerializeField]
    [NotNull]
    private Button m_playStoryButton;
    [SerializeField]
    [NotNull]
    private GameObject m_lockObj;
    [SerializeField]
    [NotNull]
    private Toggle m_lockToggle;
    [SerializeField]
    [NotNull]
    private Button m_rewardListButton;
    [SerializeField]
    [NotNull]
    private Button m_cardZoomInButton;
    [SerializeField]
    [NotNull]
    private Button m_cardZoomOutButton;
    [SerializeField]
    [NotNull]
    private Tooltip m_toolTip;
    [SerializeField]
    [NotNull]
    private TooltipDisplayArea m_toolTipDispArea;
    [SerializeField]
    [NotNull]
    private Canvas m_canvas;
    [SerializeField]
    [NotNull]
    private FragmentsDetailsStatusPanel m_status;
    [SerializeField]
    [NotNull]
    private Button m_compositionButton;
    [SerializeField]
    [NotNull]
    private Button m_limitBreakButton;
    [SerializeField]
    [NotNull]
    private Button m_wiseMansTrialButton;
    [SerializeField]
    [NotNull]
    private GameObject m_LvObj;
    [SerializeField]
    [NotNull]
    private Button m_LvUpBonusInButton;
    [SerializeField]
    [NotNull]
    private Button m_LvUpBonusOutButton;
    /// <summary>
    /// Inspector-tunable level from 0 to 90. Update compares it against m_level to redraw the
    /// reward panels, and Start resets it to 0.
    /// </summary>
    [Range(0, 90)]
    public int sample_level;
    private int m_level;

    private Thumbnail.FragmentsThumbnail m_fragmentsThumbnail;

    /// <summary>
    /// Replaced in Start when the scene arguments carry fragmentsData. Otherwise this default
    /// object stays, and the screen takes its master data from m_fragmentsID.
    /// </summary>
    private QmaFragmentsData m_fragmentsData = new QmaFragmentsData();
    private uint m_fragmentsID;
    private bool m_bCreateSkillPanel;

    List<int> m_panelLevelList = new List<int>();
    List<FragmentsDetailsRewardPanel> m_rewardPanelList = new List<FragmentsDetailsRewardPanel>();
    List<GameObject> m_panelObjList = new List<GameObject>();
    List<uint> m_skillList = new List<uint>();

    private enum FragmentsSkillPanel
    {
        Normal = 1,
        Rare = 2,
        SuperRare = 2,
        SuperSuperRare = 3,
        UltimateRare = 3,
    };

    private int m_panelNum;

    private bool m_bRequestWait = false;
    private bool m_bRequestSuccess = false;
    private bool m_bDialogYes = false;
    private Dialog m_dialog = null;
    private bool m_bLockObjEnable = true;

    private GameObject m_detailsZoomPrefab;

    // Use this for initialization
    private void Awake()
    {
        base.Awake();
        //使用するオブジェクトだけ出す
        foreach (Transform obj in m_baseRoot.transform)
        {
            // Clears whatever sits under m_baseRoot, so that only the thumbnail created later in
            // CreateFragmentsPrefub appears there.
            Destroy(obj.gameObject);


        }

        // Zooming into the card art hides the header status bar and zooming out shows it again,
        // each with its own sound.
        m_cardZoomInButton.onClick.AddListener(() =>
        {
            HeaderStatus.SetEnable(false);
            SoundPlayer.PlaySe("SD_TEACHER1");

        });

        m_cardZoomOutButton.onClick.AddListener(() =>
        {
            HeaderStatus.SetEnable(true);
            SoundPlayer.PlaySe("SD_TEACHER2");

        });
    }

    /// <summary>
    /// Sub-states of CoMain. MaintIn builds the screen once per entry into Main, and LockAPICall
    /// sends one lock request and then falls back to Main.
    /// </summary>
    public enum MainState
    {
        MaintIn = 0,
        Main,
        LockAPICall,
        LockAPIWait,
    };

    private MainState m_state = MainState.MaintIn;
    /// <summary>
    /// Lock flag captured at screen entry; the after value starts equal to it.
    /// </summary>
    private bool m_bLockBefore = false;
    private bool m_bLockAfter = false;

    private bool m_bEnableCompositionButton = false;
    private bool m_bEnableLimitBreakButton = false;
    private bool m_bEnableWisemansTrialButton = false;

    private FragmentsAssetsLoader m_fragmentsAssetLoader = new FragmentsAssetsLoader();
    private AbDeferredSetup m_AbCache = null;
    private string m_AbCacheName;
    // Use this for initialization
    protected override IEnumerator Start()
    {
        //シーン管理からフラグメンツインスタンスデータを受け取る
        var sceneArg = userData.sceneArg as System.Collections.Hashtable;
        // The arguments arrive as a Hashtable. "fragmentsData" supplies an owned instance, and
        // without it the code reads "fragmentsId" as a uint. The optional enable flags keep their
        // field defaults when their keys are absent.
        if (sceneArg != null)
        {
            if (sceneArg.ContainsKey("fragmentsData"))
            {
                //フラグメンツインスタンスデータの取得
                m_fragmentsData = (QmaFragmentsData)sceneArg["fragmentsData"];
                m_fragmentsID = m_fragmentsData.FragmentsId;
            }
            else
            {
                //フラグメンツマスターデータの取得
                m_fragmentsID = (uint)sceneArg["fragmentsId"];
            }

            if (sceneArg.ContainsKey("enableCompositionButton"))
            {
                m_bEnableCompositionButton = (bool)sceneArg["enableCompositionButton"];
            }

            if (sceneArg.ContainsKey("enableLimitBreakButton"))
            {
                m_bEnableLimitBreakButton = (bool)sceneArg["enableLimitBreakButton"];
            }

            if (sceneArg.ContainsKey("enableWisemansTrialButton"))
            {
                m_bEnableWisemansTrialButton = (bool)sceneArg["enableWisemansTrialButton"];
            }

            if (sceneArg.ContainsKey("enableLockButton"))
            {
                m_bLockObjEnable = (bool)sceneArg["enableLockButton"];
            }
        }
        else
        {
            // With no arguments at all, the screen falls back to the master's starting fragment
            // and shows master data only.
            m_fragmentsID = Master.FragmentsAccessor.GetFragmentsStartOnMaster().fragments_id;

        }
        var bb = m_fragmentsData.Locked;

        m_bLockBefore = m_fragmentsData.Locked;
        m_bLockAfter = m_bLockBefore;

        currentMode = FragmentsDetailsMode.Main;

        // The scene-change buttons stay disabled until SetSceneChangeButtonEnable runs during the
        // first Main build.
        m_compositionButton.interactable = false;
        m_limitBreakButton.interactable = false;
        m_wiseMansTrialButton.interactable = false;

        sample_level = 0;

        // Started before base.Start is awaited, so the mode loop is already running while the base
        // start sequence continues.
        StartCoroutine(FragmentsDetailsMainCorutine());

        // Only when composition is enabled does the back button get this handler. It registers
        // CoFadeOut as the pre-exit process, which wipes to black and frees the loaded art, and
        // then exits.
        if (m_bEnableCompositionButton)
        {
            SetBackButtonEvent(() =>
            {
                CoPreExitUserProcess = CoFadeOut();
                Exit();
            });
        }

        yield return base.Start();
    }

    protected override void Update()
    {
        base.Update();
        // Runs only when sample_level changes. Each panel gets the current level together with its
        // own threshold: panel 0 uses 5, panel 1 uses 10, and so on. The loop counts
        // m_panelObjList but indexes m_rewardPanelList, which works because SetRewardWindow fills
        // both lists at matching indexes.
        if (m_level != sample_level)
        {
            uint level = 5;
            for (int i = 0; i < m_panelObjList.Count; i++)
            {
                m_rewardPanelList[i].SetAlfa((uint)(sample_level), level);
                m_rewardPanelList[i].SetCheckMark((uint)(sample_level), level);
                level += 5;
            }
            m_level = sample_level;
        }

    }

    private void OnDestroy()
    {
        // Releases whatever the asset loader holds when this object is destroyed.
        m_fragmentsAssetLoader.Dispose();
    }

    /// <summary>
    /// フラグメンツインスタンスデータのサムネイルの作成
    /// </summary>
    public void CreateFragmentsPrefub()
    {
        // The thumbnail is created once and reused on every rebuild of Main, for example after
        // returning from a story.
        if (m_fragmentsThumbnail == null)
        {
            m_fragmentsThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(m_baseRoot.transform, Thumbnail.Factory.ThumbnailSize.Large);

        }

        // An owned instance fills the thumbnail from its own data. Otherwise the master entry is
        // used and the lock control is turned off, because nothing owned exists to lock.
        if (m_fragmentsData.FragmentsId != 0)
        {
            m_fragmentsThumbnail.SetFromInstance(m_fragmentsData);
        }
        else
        {


            var _fragmentsData = Master.FragmentsAccessor.Find(m_fragmentsID);
            m_fragmentsThumbnail.SetFromDetail(_fragmentsData);
            m_bLockObjEnable = false;
        }
        m_fragmentsThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Detail;
        m_fragmentsThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Default);
        m_fragmentsThumbnail.thumbnailNameVisible = true;
        m_fragmentsThumbnail.ToolTipText = null;
        m_fragmentsThumbnail.transform.localPosition = new Vector2(0.0f, 0.0f);
    }

    //ダウンロードするフラグメンツファイルのパスを取得する
    public static string GetImageFilePath(QmaTableTypes.FragmentsDetail detail)
    {
        string path = "";

        // For example, prefab_name "x01" gives "Card/x01_ev.png".
        path = "Card/" + detail.prefab_name + "_ev.png";
        return path;
    }

    //無条件にイベントと限界を送る
    private void SetZoomFragmentsImage()
    {
        var _fragmentsData = Master.FragmentsAccessor.Find(m_fragmentsID);
        // Art loading runs as its own coroutine, so SetFragmentsDetailsInfo keeps building the
        // rest of the screen while the zoom art loads.
        StartCoroutine(CoSetZoomFragmentsImage(_fragmentsData));
    }
    private IEnumerator CoSetZoomFragmentsImage(QmaTableTypes.FragmentsDetail _detail)
    {
        // The previous zoom art is destroyed and the loader disposed before loading again. A
        // rebuild after a story therefore replaces the art instead of adding a second copy.
        if (m_detailsZoomPrefab != null)
        {
            Destroy(m_detailsZoomPrefab);
            m_detailsZoomPrefab = null;
        }

        //フラグメンツのサムネイル
        var cardSize = FragmentsAssetUtils.FragmentsSize.Event;
        var prefabName = _detail.prefab_name;

        m_fragmentsAssetLoader.Dispose();
        yield return m_fragmentsAssetLoader.CoLoad(prefabName, cardSize);
        var req = m_fragmentsAssetLoader.CreateAssetAsync<GameObject>("prefab");
        // Polls the asynchronous request every frame until it finishes. The prefab is then
        // instantiated under m_zoomPrefabParent, and SetParent with false keeps its local
        // transform.
        yield return new WaitWhile(() => !req.isDone);
        var obj = req.GetAsset<GameObject>();

        m_detailsZoomPrefab = UnityEngine.Object.Instantiate(obj) as GameObject;
        m_detailsZoomPrefab.transform.SetParent(m_zoomPrefabParent, false);

        // 本当はシーン切り替えのタイミングで出来ればベストだが、ある程度表示されてからロックが外れるほうが自然かと思う
        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();
        yield return null;

    }
    //ロック状態のセット
    private void SetLockState()
    {
        // Only an owned instance has a lock state. It is applied before SetFragmentsDetailsInfo
        // attaches the toggle listener, so setting the initial value on the first build sends no
        // lock request.
        if (m_fragmentsData.FragmentsId != 0)
        {
            bool bLock = m_fragmentsData.Locked;
            m_lockToggle.isOn = bLock;
        }

    }

    private void UpdateLockState()
    {
        // Queues a lock request for CoMain, but only for an owned instance.
        if (m_fragmentsData.FragmentsId != 0)
        {
            m_state = MainState.LockAPICall;
        }
    }

    private void SetStatus()
    {
        //フラグメンツのインスタンスのみ取得
        if (m_fragmentsData.FragmentsId != 0)
        {
            m_status.SetFragmentsDetailsStatusFromInstance(m_fragmentsData);
        }
        else
        {
            //フラグメンツのマスターだけ外のパネルは0
            var _detail = Master.FragmentsAccessor.Find(m_fragmentsID);
            m_status.SetFragmentsDetailsStatusFromDetail(_detail);
        }
    }

    private void SetSkillExplain()
    {
        // An owned instance takes its full skill list from GetSkillList. A master-only view uses
        // just the master's single skill_id.
        List<uint> _skillList = null;

        //フラグメンツが使いまわしの時はIDからではなくインスタンスからもらう！
        if (m_fragmentsData.FragmentsId != 0)
        {
            //フラグメンツのインスタンスだけスキル一覧と今のレベルを取得
            _skillList = Master.FragmentsAccessor.GetSkillList(m_fragmentsData.FragmentsId);
        }
        else
        {
            //フラグメンツのマスターだけ持っているスキルID
            var _detail = Master.FragmentsAccessor.Find(m_fragmentsID);
            //フラグメンツに複数持っているスキルがあっても、ひとつの扱いなので、リストを作る
            _skillList = new List<uint> { _detail.skill_id };
        }

        // Without a skill list, the explanation text is left unchanged.
        if (_skillList == null)
        {
            return;
        }

        StringBuilder _sb = new StringBuilder();

        for (int i = 0; i < _skillList.Count; i++)
        {
            QmaTableTypes.SkillDetail _tmp = Master.SkillAccessor.Find(_skillList[i]);

            var fragment = Master.FragmentsAccessor.Find(m_fragmentsID);
            // Skill rows of one skill are addressed as consecutive IDs by level. For example,
            // skill_id 100, a list entry with level 1 and SkillLevel 3 give rowID 100 - 1 + 3 =
            // 102. The base is always the master skill_id, while the subtracted level comes from
            // the i-th list entry.
            uint rowID = fragment.skill_id;

            //skillLebelが0なら、初期のスキルを使い、レベルがあがればそのぶんだけスキルリストを足していき、取得する
            if (m_fragmentsData.SkillLevel != 0) rowID = fragment.skill_id - _tmp.level + (uint)m_fragmentsData.SkillLevel;
            var _detail = Master.SkillAccessor.Find(rowID);
            _sb.AppendLine(_detail.description);
        }
        // One description line per listed skill, joined with AppendLine and passed through the
        // rich text parser.
        m_skillExplainText.text = StringUtil.QMCRichTextParse(_sb.ToString());

    }

    private void SetLv()
    {
        if (m_fragmentsData.FragmentsId != 0)
        {
            // Fills the localized format string with the current level and the maximum level.
            m_lvText.text = string.Format(Master.StringAccessor.Get("STATUS_LV_WITH_MAX"), m_fragmentsData.Level, m_fragmentsData.LevelMax);
            m_expGauge.Clear();
            m_expGauge.SetUpLv(0); // Lvを上げない前提
            m_expGauge.SetExp(m_fragmentsData.Exp);
            m_expGauge.SetLvCap((uint)m_fragmentsData.LevelMax);
            m_expGauge.SetDispLevel(false);
            m_LvObj.SetActive(true);
            m_lvText.gameObject.SetActive(true);
            m_expGauge.gameObject.SetActive(true);
        }
        else
        {
            // A master-only view has no level or experience, so the whole level block is hidden.
            m_LvObj.SetActive(false);
        }
    }

    //イラストレーター名の設定
    private void SetIllustratorName()
    {
        //フラグメンツのインスタンスから取るのもアリだが、インスタンスにないF/P対応のためにマスターから取っている。
        var _detail = Master.FragmentsAccessor.Find(m_fragmentsID);
        m_illustratorName.text = string.Format(Master.StringAccessor.Get("FRAGMENTS_DETAIL_ILLUSTRATOR_NAME"), _detail.illustrator_name);

    }

    //限界突破、ボーナス現表示
    private void SetRewardWindow()
    {
        //リワードウィンドウの表示を作る
        var _detail = Master.FragmentsAccessor.Find(m_fragmentsID);
        m_panelObjList.Clear();
        m_rewardPanelList.Clear();

        // The panel count comes from the max level of this rarity at limit-break stage 4, one
        // panel per 5 levels. A max of 50 gives 10 panels, and UltimateRare adds one more.
        uint nowMaxLevel = Master.FragmentsLimitBreakAccessor.Find((uint)_detail.rarity, 4).max_level;

        m_panelNum = 0;

        //限界突破値を5で割り、いくつリワードモードを作ればいいか取得
        m_panelNum += (int)(nowMaxLevel / 5);

        //スキルリストを取得
        m_skillList = Master.FragmentsAccessor.GetSkillList(m_fragmentsID);
        // m_bCreateSkillPanel becomes true as soon as any listed skill has a non-zero level, and
        // the loop stops at that first match.
        for (int i = 0; i < m_skillList.Count; i++)
        {
            var _skillDetail = Master.SkillAccessor.Find(m_skillList[i]);
            //スキルパネルはスキルが0ではない時だけ
            if (_skillDetail.level != 0)
            {
                m_bCreateSkillPanel = true;
                break;
            }
        }

        if (_detail.rarity == QmaEnums.Rarity.UltimateRare)
        {
            m_panelNum++;
        }

        for (int i = 0; i < m_panelNum; i++)
        {
            // Each panel is cloned from m_rewardTextObj. The two lists receive the object and its
            // FragmentsDetailsRewardPanel at the same index, which Update depends on.
            GameObject rewardTextWindow = Instantiate(m_rewardTextObj) as GameObject;

            m_panelObjList.Add(rewardTextWindow);

            m_rewardPanelList.Add(rewardTextWindow.GetComponent<FragmentsDetailsRewardPanel>());
        }

        // The source templates are hidden after cloning, so only the clones remain visible.
        m_rewardTextObj.SetActive(false);
        m_rewardGentotsuObj.SetActive(false);

        uint reveColutNum = 5;
        // Panel levels are capped at the max level of rarity 4 at stage 4. Each panel takes the
        // next multiple of 5 (5, 10, 15 …), and once the cap is reached every later panel repeats
        // the cap value.
        uint numNum = Master.FragmentsLimitBreakAccessor.Find(4, 4).max_level;
        QmaEnums.LevelBonusType type = QmaEnums.LevelBonusType.UpAtk;

        for (int i = 0; i < (int)m_panelObjList.Count; i++)
        {
            // The bonus category is looked up for this panel's level before the panel is built
            // with it.
            type = Master.FragmentsBonusAccessor.GetLevelBonus(_detail.lv_bonus_id, reveColutNum).category;

            m_panelObjList[i].transform.SetParent(m_rewardWindowRoot, false);

            m_rewardPanelList[i].CreateRewardPanel(m_fragmentsData, reveColutNum, type, _detail);

            // 取得した行が無効なID(0)の場合は非表示
            if (Master.FragmentsBonusAccessor.Find(_detail.lv_bonus_id, reveColutNum, type).lv_bonus_id == 0)
            {
                m_panelObjList[i].SetActive(false);
            }


            reveColutNum += 5;
            reveColutNum = (uint)Mathf.Clamp(reveColutNum, 0, numNum);

        }
    }

    private void CallToolTip(RectTransform rt, string dispText)
    {
        // The visible tooltip is a clone of m_toolTip, placed through the canvas and display area
        // after the text passes the rich text parser.
        Tooltip tip = new Tooltip();
        tip = Instantiate(m_toolTip) as Tooltip;

        string parseText = StringUtil.QMCRichTextParse(dispText);
        tip.SetParameter(rt, m_toolTipDispArea, m_canvas, parseText);

    }

    IEnumerator FragmentsDetailsMainCorutine()
    {
        // Never exits. The next mode coroutine starts one frame after the previous one ends, and
        // an unknown mode just idles.
        while (true)
        {
            switch (currentMode)
            {
                case FragmentsDetailsMode.Wait:
                    yield return StartCoroutine(CoWait());
                    break;
                case FragmentsDetailsMode.Main:
                    yield return StartCoroutine(CoMain());
                    break;
                case FragmentsDetailsMode.PlayStory:
                    {
                        yield return StartCoroutine(CoStoryPlay());
                    }
                    break;
                default:
                    break;
            }
            yield return null;
        }
    }

    public enum WaitState
    {
        WaitIn,
        Wait,
    };

    IEnumerator CoWait()
    {
        WaitState state = WaitState.Wait;
        // Idles one frame at a time until another mode is chosen; both sub-states do nothing.
        while(currentMode == FragmentsDetailsMode.Wait)
        {
            if (state == WaitState.WaitIn)
            {
            }
            else if (state == WaitState.Wait)
            {
            }

            yield return null;
        }

        yield return null;
    }

    void SetSceneChangeButtonEnable()
    {
        // The composition, limit break and trial buttons take their Start flags only when an owned
        // instance is shown and the Lab function is open; otherwise all three stay disabled.
        if( m_fragmentsData.FragmentsId != 0 && ResponseCacheBase<TutorialCache>.Instance.IsFunctionOpen(TutorialCache.OpenFunction.Lab) )
        {
            m_compositionButton.interactable = m_bEnableCompositionButton;
            m_limitBreakButton.interactable = m_bEnableLimitBreakButton;
            m_wiseMansTrialButton.interactable = m_bEnableWisemansTrialButton;
        }
        else
        {
            m_compositionButton.interactable = false;
            m_limitBreakButton.interactable = false;
            m_wiseMansTrialButton.interactable = false;
        }

        var detail = Master.FragmentsAccessor.Find(m_fragmentsID);
        // The reward list needs both a skill on the master entry and an owned instance.
        if( detail.skill_id == 0 || m_fragmentsData.FragmentsId == 0 )
        {
            m_rewardListButton.interactable = false;
        }
        else
        {
            m_rewardListButton.interactable = true;
        }
    }
    private void SetFragmentsDetailsInfo()
    {
        //このフラグメンツのパネルを作る
        CreateFragmentsPrefub();

        //ズームイメージ送る
        SetZoomFragmentsImage();

        //ロック状態の設定
        SetLockState();

        //スタータスの設定
        SetStatus();

        //リワードパネルの表示
        SetRewardWindow();

        //スキルの表示
        SetSkillExplain();

        // イラストレーター名のセット
        SetIllustratorName();

        // Lvのセット
        SetLv();

        // Lv上限UP報酬ボタンの効果音
        m_LvUpBonusInButton.onClick.RemoveAllListeners();
        // Each button's listeners are removed before its handler is added, so rebuilding the
        // screen after a story leaves one handler per button.
        m_LvUpBonusInButton.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_MODE_SELECT");
        });
        m_LvUpBonusOutButton.onClick.RemoveAllListeners();
        m_LvUpBonusOutButton.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_TEACHER2");
        });


        //ロック状態変更時の動き
        m_lockToggle.onValueChanged.AddListener((bool bLock) =>
        {
            // Any toggle change, on or off, plays its sound and asks CoMain to send a lock request
            // on its next frame.
            if(bLock)
            {
                SoundPlayer.PlaySe("SD_TOUCH");
            }
            else
            {
                SoundPlayer.PlaySe("SD_NO1");

            }
            m_state = MainState.LockAPICall;
        });

        //ストーリー閲覧ボタン
        m_playStoryButton.onClick.RemoveAllListeners();
        m_playStoryButton.onClick.AddListener(() =>
        {
            // CoMain leaves its loop on its next frame, and the mode loop then starts CoStoryPlay.
            currentMode = FragmentsDetailsMode.PlayStory;
        });

        m_compositionButton.onClick.RemoveAllListeners();
        m_compositionButton.onClick.AddListener(() =>
        {
            // Composition and limit break both pass the current instance under "fragmentsData",
            // the same key Start reads.
            var args = new Hashtable();
            args["fragmentsData"] = m_fragmentsData;
            TransitScene("FragmentsComposition", args);
            SoundPlayer.PlaySe("SD_MODE_SELECT");
        });

        m_limitBreakButton.onClick.RemoveAllListeners();
        m_limitBreakButton.onClick.AddListener(() =>
        {
            var args = new Hashtable();
            args["fragmentsData"] = m_fragmentsData;
            TransitScene("FragmentsLimitBreak", args);
            SoundPlayer.PlaySe("SD_MODE_SELECT");
        });

        m_wiseMansTrialButton.onClick.RemoveAllListeners();
        m_wiseMansTrialButton.onClick.AddListener(() =>
        {
            TransitScene("Dictionary");
            SoundPlayer.PlaySe("SD_MODE_SELECT");
        });

        SetSceneChangeButtonEnable();

        // The story button is enabled only when the scenario cache holds at least one entry for
        // this owned fragment.
        if (m_fragmentsData.FragmentsId != 0)
        {
            List<QmaScenarioInstanceData> _list = ResponseCacheBase<ScenarioCache>.Instance.Find(m_fragmentsData.FragmentsId);
            if (_list.Count != 0)
            {
                m_playStoryButton.interactable = true;
            }
            else
            {
                m_playStoryButton.interactable = false;

            }
        }
        else
        {
            m_playStoryButton.interactable = false;
        }

        // フラグメンツ選択時使用の場合はロックボタンは使用しない
        m_lockObj.SetActive(m_bLockObjEnable);

    }
    IEnumerator CoMain()
    {
        // Reset on every entry, so each return to Main rebuilds the whole screen.
        m_state = MainState.MaintIn;

        while(currentMode == FragmentsDetailsMode.Main)
        {
            switch(m_state)
            {
                case MainState.MaintIn:
                    {
                        SetFragmentsDetailsInfo();
                        m_state = MainState.Main;
                    }
                    break;
                case MainState.Main:
                    break;
                case MainState.LockAPICall:
                    {
                        m_bRequestWait = true;
                        // Sends the lock change for the instance's SerialId, with
                        // ApiCallbackFragmentsLockRequest as the result handler and a last
                        // callback that calls Exit. The state returns to Main right away without
                        // waiting for the reply.
                        GameRequest.Fragments.ChangeLock(
                            m_fragmentsData.SerialId,
                            ApiCallbackFragmentsLockRequest,
                            null,//通信待ち中は押せないように
                            (_parameter) =>
                        {

                            Exit();
                        });
                        m_state = MainState.Main;
                        break;
                    }
                case MainState.LockAPIWait:
                    if (m_bRequestWait == false)
                    {
                        m_state = MainState.Main;
                    }
                    //リクエストが終わったら完了
                    m_state = MainState.Main;
                    break;

            }
            yield return null;
        }

        yield return null;
    }

    //ロック通信
    void ApiCallbackFragmentsLockRequest(RequestParameter _parameter)
    {
        // The request flags are cleared first. An error response shows a caution dialog with the
        // server's message and an OK button.
        m_bRequestWait = false;
        m_bRequestSuccess = false;
        //エラーレスポンス
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            string errorCode = QmaRequest.GetErrorCode(_parameter);
            string errorMessage = QmaRequest.GetErrorMessage(_parameter);

            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetTitle(Dialog.Title.Caution);
            dialog.SetMessage(errorMessage);
            dialog.AddButtonSetOK(null);


            return;
        }

        // A normal response is checked for "result/lock", and nothing further is done with the
        // value here.
        object responseLock = Utils.FindDictionaryValueNested(_parameter.Response, "result/lock");
        if (responseLock == null)
        {
            return;
        }
    }

    IEnumerator CoStoryPlay()
    {
        // Set by the sub-scene end callback, which releases the wait below.
        bool bStoryEnd = false;

        // Wipes to black and waits for the wipe before the story starts. The scenario comes from
        // the instance's own detail, which fits the story button being enabled only for owned
        // instances.
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return new WaitWhile(() => ScreenInfo.IsWipeSync() == false);

        Story.Args args = new Story.Args();
        var scenarioData = Master.CharacterScenarioAccessor.Find(m_fragmentsData.Detail.scenario_id);
        args.characterScenarilDetail = scenarioData;

        AddSubScene("Story", args, (_userData) =>
        {
            onSubSceneEndCallback(_userData);
            bStoryEnd = true;
        });
        yield return new WaitWhile(() => bStoryEnd == false);

        ScreenInfo.WipeOut();
        yield return new WaitWhile(() => ScreenInfo.IsWipeSync() == false);

        // Returning to Main makes CoMain rebuild the screen from MaintIn.
        currentMode = FragmentsDetailsMode.Main;
    }
    private void onSubSceneEndCallback(SceneFlowBase.UserData _userData)
    {
        // The whole screen, including the zoom art, is rebuilt by CoMain once the mode returns to
        // Main after the story ends.
    }

    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
        // The thumbnail and zoom art are destroyed immediately once the screen is black. Unused
        // assets are then unloaded and memory collected before Exit.
        GameObject.DestroyImmediate(m_fragmentsThumbnail.gameObject);
        if (m_detailsZoomPrefab != null)
        {
            GameObject.DestroyImmediate(m_detailsZoomPrefab.gameObject);
        }
        m_fragmentsAssetLoader.Dispose();
        Resources.UnloadUnusedAssets();
        Utils.GCMemory();
        Exit();
    }
}
