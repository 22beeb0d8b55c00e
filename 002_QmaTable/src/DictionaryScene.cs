/*
 * Runs the album dictionary screen. Start fetches the album data and has the node manager build
 * its rarity lists. It then wires the five rarity buttons and the help banner, restores the rarity
 * passed in the scene argument, sets the cursors and badges, and starts building nodes. Tapping a
 * node opens the matching lobby as a sub-scene behind wipe transitions, and a node's grow-end
 * refreshes the badge of the selected rarity. m_selectRarity is the shared state that decides
 * which cursor, list and badge are current.
 */
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using QmaTableTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DictionaryScene : MyPageSceneBase
{
    [SerializeField]
    [NotNull]
    [Header("GameObjects")]
    private DictionaryNodeManager m_nodeManager;
    
    [SerializeField]
    [NotNull]
    private Transform m_nodeListRoot;

    [SerializeField]
    [NotNull]
    private DictionaryRarityButton m_rarityButtonUR;
    [SerializeField]
    [NotNull]
    private DictionaryRarityButton m_rarityButtonSSR;
    [SerializeField]
    [NotNull]
    private DictionaryRarityButton m_rarityButtonSR;
    [SerializeField]
    [NotNull]
    private DictionaryRarityButton m_rarityButtonR;
    [SerializeField]
    [NotNull]
    private DictionaryRarityButton m_rarityButtonN;

    [SerializeField]
    [NotNull]
    private Button m_bannerBtn;

    private QmaEnums.Rarity m_selectRarity;

    private void Awake()
    {
        base.Awake();

        // Stores a CoFadeOut enumerator in the base's CoPreExitUserProcess; its wipe runs only
        // when that enumerator is iterated.
        CoPreExitUserProcess = CoFadeOut();

        // Clears whatever sits under the node root in the scene before any list is built.
        foreach (Transform child in m_nodeListRoot)
        {
            Destroy(child.gameObject);
        }
    }

    protected override IEnumerator Start()
    {
        //----------------------通知----------------------------//
        SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;
        SingletonBehaviour<GameNotification>.Instance.Flush();

        // Waits for the album request to finish before CreateList reads the album cache.
        ResponseCallback responseCallback = new ResponseCallback();
        GameRequest.Fragments.GetAlbum(responseCallback.Callback, null, responseCallback.CloseCallback);
        yield return responseCallback.CoWaitForFinish();

        m_nodeManager.CreateList();

        m_rarityButtonUR.SetButtonEvent(() => ChangeRarityList(QmaEnums.Rarity.UltimateRare));
        m_rarityButtonSSR.SetButtonEvent(() => ChangeRarityList(QmaEnums.Rarity.SuperSuperRare));
        m_rarityButtonSR.SetButtonEvent(() => ChangeRarityList(QmaEnums.Rarity.SuperRare));
        m_rarityButtonR.SetButtonEvent(() => ChangeRarityList(QmaEnums.Rarity.Rare));
        m_rarityButtonN.SetButtonEvent(() => ChangeRarityList(QmaEnums.Rarity.Normal));

        m_bannerBtn.onClick.AddListener(OpenHelpPage);

        // A scene argument Hashtable with a "rarity" key picks the initial list; otherwise
        // m_selectRarity keeps the enum's zero value.
        Hashtable data = userData.sceneArg as Hashtable;

        if (data != null && data.ContainsKey("rarity"))
        {
            m_selectRarity = (QmaEnums.Rarity)data["rarity"];
        }

        // Reset first so that only the chosen button's cursor is left on.
        SelectCursolStateReset();

        SetRarityCursol(m_selectRarity);
        
        SetAllBadgeStatus();
        
        // Started without waiting, so nodes load while base.Start and the wipe-out below run.
        StartCoroutine(m_nodeManager.CreateAlbumNodeList(
            m_nodeListRoot, 
            m_selectRarity, 
            (fragmentId => MatchingLoby(fragmentId)),
            SetBadgeStatusRarity
            ));
        
        yield return base.Start();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();
        
        //------------チュートリアルポップアップ

        var popWindow = new TutorialPopWindow();
        // The popup opens only when this access check reports a first visit.
        bool bFirst = TutorialPopWindow.isFirstAccess(QmaEnums.TutorialInterruptType.Album, true);
        if (bFirst == true)
        {
            popWindow.OpenWindow(QmaEnums.TutorialInterruptType.Album, null);
        }


    }

    /// <summary>
    /// Recomputes all five badges from the node manager; CreateList must have filled the rarity
    /// lists first.
    /// </summary>
    private void SetAllBadgeStatus()
    {
        m_rarityButtonUR.SetBadgeEnable =  m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.UltimateRare);
        m_rarityButtonSSR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.SuperSuperRare);
        m_rarityButtonSR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.SuperRare);
        m_rarityButtonR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.Rare);
        m_rarityButtonN.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.Normal);
    }
    
    /// <summary>
    /// Grow-end callback: the fragment id is ignored, and only the badge of the currently selected
    /// rarity is recomputed.
    /// </summary>
    private void SetBadgeStatusRarity(uint _fragmensId)
    {
        switch (m_selectRarity)
        {
            case QmaEnums.Rarity.Normal:
                m_rarityButtonN.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.Normal);
                break;

            case QmaEnums.Rarity.Rare:
                m_rarityButtonR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.Rare);
                break;

            case QmaEnums.Rarity.SuperRare:
                m_rarityButtonSR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.SuperRare);
                break;

            case QmaEnums.Rarity.SuperSuperRare:
                m_rarityButtonSSR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.SuperSuperRare);
                break;

            case QmaEnums.Rarity.UltimateRare:
                m_rarityButtonUR.SetBadgeEnable = m_nodeManager.BadgeDispStatus(QmaEnums.Rarity.UltimateRare);
                break;
        }
    }
    

    private void MatchingLoby(uint _fragmentsId)
    {
        StartCoroutine(MatchingLobyOpen(_fragmentsId));
    }

    /// <summary>
    /// Wipes to black and opens MatchingLobby as a sub-scene with a fragments challenge parameter.
    /// It waits until the close callback sets bEnd, waits one more end of frame, then wipes back
    /// out.
    /// </summary>
    private IEnumerator MatchingLobyOpen(uint _fragmentsId)
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();

        MatchingLobby.Parameter param = new MatchingLobby.Parameter();
        param.SetFragmentsChallengeMatching(_fragmentsId);

        bool bEnd = false;

        AddSubScene("MatchingLobby", param, (userData) => 
        {
            bEnd = true;
        });

        yield return new WaitWhile(() => bEnd != true);

        yield return new WaitForEndOfFrame();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// Reselecting the current rarity does nothing. A new rarity moves the cursor, plays the select
    /// sound and rebuilds the nodes with the callbacks stored at Start.
    /// </summary>
    private void ChangeRarityList(QmaEnums.Rarity _rarity)
    {
        if (m_selectRarity != _rarity)
        {
            m_selectRarity = _rarity;
            SelectCursolStateReset();
            SetRarityCursol(m_selectRarity);

            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

            StartCoroutine(m_nodeManager.UpdateAlbumNodeList(m_nodeListRoot, m_selectRarity));
        }
    }

    /// <summary>
    /// Only switches a cursor on, so callers reset all five first.
    /// </summary>
    private void SetRarityCursol(QmaEnums.Rarity _rarity)
    {
        switch (_rarity)
        {
            case QmaEnums.Rarity.Normal:
                m_rarityButtonN.SetCursolSelectedState = true;
                break;

            case QmaEnums.Rarity.Rare:
                m_rarityButtonR.SetCursolSelectedState = true;
                break;

            case QmaEnums.Rarity.SuperRare:
                m_rarityButtonSR.SetCursolSelectedState = true;
                break;

            case QmaEnums.Rarity.SuperSuperRare:
                m_rarityButtonSSR.SetCursolSelectedState = true;
                break;

            case QmaEnums.Rarity.UltimateRare:
                m_rarityButtonUR.SetCursolSelectedState = true;
                break;
        }
    }

    private void SelectCursolStateReset()
    {
        m_rarityButtonUR.SetCursolSelectedState = false;
        m_rarityButtonSSR.SetCursolSelectedState = false;
        m_rarityButtonSR.SetCursolSelectedState = false;
        m_rarityButtonR.SetCursolSelectedState = false;
        m_rarityButtonN.SetCursolSelectedState = false;
    }

    /// <summary>
    /// Plays a sound, builds the help URI from a string-table key and opens it in the webview with
    /// a fixed title.
    /// </summary>
    private void OpenHelpPage()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        System.Uri uri = Utils.CombineUriFromStringTableAbsSup("URL_HELP_WISEMAN_TRIAL");
        string encode = uri.ToString();
        SingletonBehaviour<WebviewManager>.Instance.Open(encode, "賢者の試練とは？", null);
    }

    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// Forwards each frame to the base class Update.
    /// </summary>
    private void Update()
    {
        base.Update();
    }
}
