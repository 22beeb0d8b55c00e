/*
 * Singleton footer bar with six navigation buttons. initialize registers their taps, clones the
 * attention effect, sets titles from the string master and applies tutorial interactivity. A tap
 * moves the cursor highlight, the child named "Cursol", to the tapped button. It then either
 * passes the tapped button and a return target to a registered tap event, or asks the top
 * MyPageSceneBase scene to transit. Which cursor is visible is how GetActiveButton knows the
 * current page. CheckEvent refreshes badges, the mission title and locks whenever SetInteractable
 * shows or hides the footer. Update keeps buttons disabled while the forced tutorial runs.
 */
using System.Collections;
using UnityEngine;
using GameObjectExtensions;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class FooterMenu : SingletonBehaviour<FooterMenu>
{
    [SerializeField][ObjNullChecker.NotNull] private GameObject attentionBase;
    [SerializeField][ObjNullChecker.NotNull] private GameObject footerRoot;

    [SerializeField][ObjNullChecker.NotNull] private Button home;
    [SerializeField][ObjNullChecker.NotNull] private Button party;
    [SerializeField][ObjNullChecker.NotNull] private Button labo;
    [SerializeField][ObjNullChecker.NotNull] private Button market;
    [SerializeField][ObjNullChecker.NotNull] private Button gacha;
    [SerializeField][ObjNullChecker.NotNull] private Button mission;

    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI homeTitle;
    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI partyTitle;
    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI laboTitle;
    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI marketTitle;
    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI gachaTitle;
    [SerializeField][ObjNullChecker.NotNull] private TextMeshProUGUI missionTitle;

    /// <summary>
    /// When set, this takes the place of the scene transition; it receives the tapped button and
    /// the button to return to.
    /// </summary>
    private UnityAction<ButtonKind, ButtonKind> tapEvent;
    /// <summary>
    /// Clone of attentionBase, moved between buttons by SetAttentionPosition.
    /// </summary>
    private GameObject attention;

    /// <summary>
    /// ボタンの種類
    /// </summary>
    public enum ButtonKind
    {
        Home,
        Party,
        Labo,
        Market,
        Gacha,
        Mission
    }
    /// <summary>
    /// Recorded when Gacha is tapped, so a Mission tap made from the gacha scene can return to the
    /// page that was active before it.
    /// </summary>
    private ButtonKind beforeButtonKind = ButtonKind.Home;

    protected override void initialize()
    {
        base.initialize();

        // ボタンのタップイベント登録
        home.onClick.AddListener(()=>onTapButton(ButtonKind.Home));
        party.onClick.AddListener(() => onTapButton(ButtonKind.Party));
        labo.onClick.AddListener(() => onTapButton(ButtonKind.Labo));
        market.onClick.AddListener(() => onTapButton(ButtonKind.Market));
        gacha.onClick.AddListener(() => onTapButton(ButtonKind.Gacha));
        mission.onClick.AddListener(() => onTapButton(ButtonKind.Mission));

        // エフェクトの生成
        attention = Object.Instantiate(attentionBase, base.gameObject.transform);
        // The clone takes the template's name, which drops the "(Clone)" suffix Instantiate adds.
        string attentionBaseName = attentionBase.name;
        attention.name = attention.transform.name = attentionBaseName;

        // エフェクトの非表示
        SetActiveAttention(false);
        
        // タイトルの設定
        homeTitle.text = Master.StringAccessor.Get("FOOTER_HOME_TITLE");
        partyTitle.text = Master.StringAccessor.Get("FOOTER_PARTY_TILE");
        laboTitle.text = Master.StringAccessor.Get("FOOTER_EXPERIMENT_TITLE");
        marketTitle.text = Master.StringAccessor.Get("FOOTER_MARKET_TITLE");
        gachaTitle.text = Master.StringAccessor.Get("FOOTER_GACHA_TITLE");
        missionTitle.text = Master.StringAccessor.Get("FOOTER_MISSION_TITLE");

        // フッター制御
        CheckTutorial();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public void SetActiveAttention(bool _active)
    {
        attention.SetActive(_active);
    }

    /// <summary>
    /// Reparents without keeping world position, then snaps to the button's world position, so the
    /// effect sits on the button and moves with it.
    /// </summary>
    public void SetAttentionPosition(ButtonKind _kind)
    {
        switch (_kind)
        {
            case ButtonKind.Home:
                attention.transform.SetParent(home.transform, false);
                attention.transform.position = home.transform.position;
                break;
            case ButtonKind.Party:
                attention.transform.SetParent(party.transform, false);
                attention.transform.position = party.transform.position;
                break;
            case ButtonKind.Labo:
                attention.transform.SetParent(labo.transform, false);
                attention.transform.position = labo.transform.position;
                break;
            case ButtonKind.Market:
                attention.transform.SetParent(market.transform, false);
                attention.transform.position = market.transform.position;
                break;
            case ButtonKind.Gacha:
                attention.transform.SetParent(gacha.transform, false);
                attention.transform.position = gacha.transform.position;
                break;
            case ButtonKind.Mission:
                attention.transform.SetParent(mission.transform, false);
                attention.transform.position = mission.transform.position;
                break;
        }
    }
    /// <summary>
    /// Every cursor is hidden first, so at most one is visible afterwards.
    /// </summary>
    public void ActiveButton(ButtonKind _kind)
    {
        // カーソルを消す
        home.gameObject.FindChild("Cursol").SetActive(false);
        party.gameObject.FindChild("Cursol").SetActive(false);
        labo.gameObject.FindChild("Cursol").SetActive(false);
        market.gameObject.FindChild("Cursol").SetActive(false);
        gacha.gameObject.FindChild("Cursol").SetActive(false);
        mission.gameObject.FindChild("Cursol").SetActive(false);

        switch (_kind)
        {
            case ButtonKind.Home:
                home.gameObject.FindChild("Cursol").SetActive(true);
                break;
            case ButtonKind.Party:
                party.gameObject.FindChild("Cursol").SetActive(true);
                break;
            case ButtonKind.Labo:
                labo.gameObject.FindChild("Cursol").SetActive(true);
                break;
            case ButtonKind.Market:
                market.gameObject.FindChild("Cursol").SetActive(true);
                break;
            case ButtonKind.Gacha:
                gacha.gameObject.FindChild("Cursol").SetActive(true);
                break;
            case ButtonKind.Mission:
                mission.gameObject.FindChild("Cursol").SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Returns the first visible cursor in enum order; with none visible the result is Home.
    /// </summary>
    public ButtonKind GetActiveButton()
    {
        ButtonKind ret_kind = ButtonKind.Home;

        if(home.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Home;
        }
        else if(party.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Party;
        }
        else if(labo.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Labo;
        }
        else if (market.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Market;
        }
        else if (gacha.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Gacha;
        }
        else if (mission.gameObject.FindChild("Cursol").activeSelf)
        {
            ret_kind = ButtonKind.Mission;
        }

        return ret_kind;
    }

    private void onTapButton(ButtonKind _kind)
    {
        // Nothing happens, not even the sound, until the forced tutorial has ended.
        if (!TutorialCache.Instance.EndForceTutorial) return;

        // チュートリアル中は押せない(前処理)
        MyPageSceneBase myMenu = SceneStackBase.FindLastAddedScene() as MyPageSceneBase;

        string nextSceneName = string.Empty;
        Hashtable args = new Hashtable();
        // Stays Home for every button but Mission, and that value is what tapEvent receives for
        // them.
        ButtonKind backButtonKind = ButtonKind.Home;

        switch (_kind)
        {
            case ButtonKind.Home:
                nextSceneName = "MyPage";
                args.Add("defaultPage", MyPage.Page.Home);
                break;
            case ButtonKind.Party:
                nextSceneName = "MyPage";
                args.Add("defaultPage", MyPage.Page.Student);
                break;
            case ButtonKind.Labo:
                nextSceneName = "MyPage";
                args.Add("defaultPage", MyPage.Page.Lab);
                break;
            case ButtonKind.Market:
                nextSceneName = "MyPage";
                args.Add("defaultPage", MyPage.Page.Market);
                break;
            case ButtonKind.Gacha:
                nextSceneName = "GachaSelect2";
                this.beforeButtonKind = GetActiveButton();
                // The gacha scene is entered with no arguments.
                args = null;
                break;
            case ButtonKind.Mission:
                nextSceneName = "Wanted";
                // myMenu is null when the top of the scene stack is not a MyPageSceneBase.
                if(myMenu != null && myMenu.GetSceneName() == "GachaSelect2")
                {
                    backButtonKind = this.beforeButtonKind;
                }
                else
                {
                    backButtonKind = GetActiveButton();
                }
                args.Add(Wanted.ReturnKey, backButtonKind);
                break;
        }
        // The cursor moves before dispatch, so a tap handler that calls GetActiveButton sees the
        // tapped button.
        ActiveButton(_kind);

        SoundPlayer.PlaySe("SD_MODE_SELECT");
        if (tapEvent != null && tapEvent.Target != null && !tapEvent.Target.Equals(null))
        {
            // A registered tap event takes over the tap, and no scene transition follows.
            tapEvent(_kind, backButtonKind);
            return;
        }
        
        // Without a MyPageSceneBase on top of the scene stack, the tap only moves the cursor and
        // plays the sound.
        if (myMenu != null)          // 遷移
        {
            myMenu.TransitScene(nextSceneName, args);
        }
    }

    /// <summary>
    /// Each badge is reused or added on first use, then cleared before any ShowRequest, so a badge
    /// disappears once its condition no longer holds.
    /// </summary>
    public void CheckEvent()
    {
        // ガチャボタンにバッジ設定 
        QmaBadge gachaBadge = gacha.gameObject.GetComponent<QmaBadge>();
        if(gachaBadge == null)
        {
            gachaBadge = gacha.gameObject.AddComponent<QmaBadge>();
        }
        gachaBadge.Clear();
        
        bool freeGacha = GameFlagsCache.Instance.FreeGachaAvailable;
        if (freeGacha)
        {
            gachaBadge.ShowRequest(QmaBadge.Type.Number, 0);
        }

        // マイページボタンにもバッジを設定
        QmaBadge mypageBadge = party.gameObject.GetComponent<QmaBadge>();
        if (mypageBadge == null)
        {
            mypageBadge = party.gameObject.AddComponent<QmaBadge>();
        }
        mypageBadge.Clear();

        bool unread = false;
        bool complete = false;
        var scenarios = ScenarioCache.Instance.List;
        // Stops scanning as soon as both a read and an unread scenario have been found.
        for (int i = 0; i < scenarios.Count; ++i)
        {
            // 完了した物がある
            if(scenarios[i].Read == QmaEnums.ScenarioStatus.Read)
            {
                complete = true;
            }
            // 未読がある
            if (scenarios[i].Read == QmaEnums.ScenarioStatus.Unread)
            {
                unread = true;
            }

            if (complete && unread) break;
        }
        // Both branches make the same request, so the party badge shows if any scenario is Read or
        // Unread.
        if (complete)
        {
            mypageBadge.ShowRequest(QmaBadge.Type.Number, 0);
        }
        else if (unread)
        {
            mypageBadge.ShowRequest(QmaBadge.Type.Number, 0);
        }
        
        
        // ウォンテッドボタンの通知設定
        QmaBadge wantBadge = mission.gameObject.GetComponent<QmaBadge>();
        if (wantBadge == null)
        {
            wantBadge = mission.gameObject.AddComponent<QmaBadge>();
        }
        wantBadge.Clear();

        var notifyInfo = SpecialMissionUpdateCache.Instance.info;
        // The mission badge shows while at least one reward can be received.
        if (0 < notifyInfo.ReceivableReword)
        {
            wantBadge.ShowRequest(QmaBadge.Type.Number, 0);
        }

        // ウォンテッドボタンの表示を「チュートリアル」に
        if (TutorialCache.Instance.EndTutorial)
        {
            missionTitle.text = Master.StringAccessor.Get("FOOTER_MISSION_TITLE");
        }
        else
        {
            missionTitle.text = Master.StringAccessor.Get("FOOTER_MISSION_TITLE_TUTORIAL");
        }

        // ロック処理
        Utils.SetLockedButtonUnlock(this.labo);
        // Unlocking first and then locking only if the function is still closed lets the button
        // open once its tutorial step is reached; the lock text names that step.
        if (!TutorialCache.Instance.IsFunctionOpen(TutorialCache.OpenFunction.Lab))
        {
            Utils.SetLockedButton(this.labo, Master.StringAccessor.GetLockedByTutorialStep(TutorialCache.Instance.GetStepOpenFunction(TutorialCache.OpenFunction.Lab)));
        }

        Utils.SetLockedButtonUnlock(this.market);
        if (!TutorialCache.Instance.IsFunctionOpen(TutorialCache.OpenFunction.Market))
        {
            Utils.SetLockedButton(this.market, Master.StringAccessor.GetLockedByTutorialStep(TutorialCache.Instance.GetStepOpenFunction(TutorialCache.OpenFunction.Market)));
        }
    }
    
    /// <summary>
    /// All six buttons share one interactable value: false until the forced tutorial ends.
    /// </summary>
    public void CheckTutorial()
    {
        bool endTutorial = TutorialCache.Instance.EndForceTutorial;

        this.mission.interactable = this.gacha.interactable
            = this.market.interactable = this.labo.interactable
            = this.party.interactable = this.home.interactable
            = endTutorial;
    }

    private void updateTutorial()
    {
        // Once the forced tutorial has ended, Update stops calling CheckTutorial every frame.
        if (TutorialCache.Instance.EndForceTutorial) return;
        CheckTutorial();
    }

    /// <summary>
    /// Refreshes badges before showing or hiding the whole footer; GetInteractable reads that same
    /// active state, not the buttons' interactable flags.
    /// </summary>
    public void SetInteractable(bool _interactable)
    {
        CheckEvent();
        footerRoot.SetActive(_interactable);
    }

    public bool GetInteractable()
    {
        return footerRoot.activeSelf;
    }

    public void SetTapEvent(UnityAction<ButtonKind, ButtonKind> _tapEvent)
    {
        tapEvent = _tapEvent;
    }

    public void ClearTapEvent()
    {
        tapEvent = null;
    }

    private void Update()
    {
        updateTutorial();
    }
}
