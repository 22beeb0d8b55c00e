/*
 * Online matching lobby. It shows the four deck characters in a paged scroll with a status table,
 * then joins a websocket matching room for the selected character. After waiting for members, it
 * drives the start-game and create-dungeon handshakes. OnConnect locks the UI and runs CoMatching;
 * OnDisconnect and OnGameStart only set flags that the coroutine's wait loop reads each frame. On
 * failure the room, channel and socket are torn down and any error dialog is awaited, then the
 * scene reboots, reopens or exits. On success the seed and party are taken from the room data and
 * the stage scene follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameObjectExtensions;

using static Master;

public class MatchingLobby : MyPageSceneBase
{
    private static readonly string LOG_SECT = "matching_lobby";

    [Header( "MatchngLobby" )]
    [SerializeField]
    GameObject m_CharaRootOrg = null;
    /// <summary>
    /// Four clones of m_CharaRootOrg, one per deck slot, kept across reloads so LoadCharacters only
    /// refills them.
    /// </summary>
    GameObject[] m_PartyMember = null;
    /// <summary>
    /// Per-slot avatar holder placed under each clone's avatar_position; null until LoadCharacters
    /// first builds it.
    /// </summary>
    GameObject[] m_UnitRoot = null;

    [Header( "UI" )]
    [SerializeField]
    ScrollRectAdsorb m_Scroll = null;
    [SerializeField]
    UIPageDot m_PageDot = null;
    [SerializeField]
    Animator m_AnimLayoutControll = null;
    [SerializeField]
    TMP_Text m_MatchingMessage = null;
    [SerializeField]
    Button m_ButtonNext = null;
    [SerializeField]
    Button m_ButtonPrev = null;
    [SerializeField]
    Toggle m_ToggleVibe = null;
    [SerializeField]
    StatusTable m_StatusTable = null;
    [SerializeField]
    AlbumNode m_Album = null;

    [Header( "マッチング中に押せないボタン" )]
    [SerializeField]
    Button[] m_ButtonInteractableOff = null;

    [Header( "パラメータ" )]
    [SerializeField]
    Parameter m_Parameter = null;

    /// <summary>
    /// 接続切断リクエスト
    /// </summary>
    bool m_bDisconnectRequest = false;

    /// <summary>
    /// 一個前のアクティブ
    /// </summary>
    int m_IdxBefore = 0;

    /// <summary>
    /// ゲームスタートリクエスト
    /// </summary>
    bool m_bGameStartRequest = false;

    [SerializeField] Button m_DbgBtnGameStartReq = null;
    /// <summary>
    /// Connect is interactable only while idle. Abort is turned on only after room entry succeeds,
    /// and off again once the game start begins.
    /// </summary>
    [SerializeField] Button m_BtnConnect = null;
    [SerializeField] Button m_BtnAbort = null;


    /// <summary>
    /// Key under which OnBackKeyMatching is registered during matching; EndMatching unregisters the
    /// same key.
    /// </summary>
    static string BKKEY = "Matching";

    /// <summary>
    /// Set by ErrorDialogAsync. The failure path of CoMatching waits until this reads as null,
    /// which for a Unity object also holds once it is destroyed.
    /// </summary>
    private Dialog m_DlgError;

    /// <summary>
    /// Written by each ErrorDialogAsync call, so the last error decides between rebooting and
    /// letting the player try again.
    /// </summary>
    private bool m_bRequestReboot = false;


    /// <summary>
    /// 開始前処理のコルーチン
    /// </summary>
    /// <returns></returns>
    IEnumerator WipeoutNormaly()
    {
        // Covers the screen with a black wipe and waits for it. Awake hands this to
        // CoPreExitUserProcess, and the success path clears that after running its own wipe.
        ScreenInfo.WipeIn(
            ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
        yield return ScreenInfo.WaitWipe();
    }

    protected void Awake()
    {
        base.Awake();

        CoPreExitUserProcess = WipeoutNormaly();
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    /// <returns></returns>
    IEnumerator Start()
    {
        // The scene argument must be a Parameter; every later use of m_Parameter relies on it.
        m_Parameter = userData.sceneArg as Parameter;

        m_MatchingMessage.text = StringAccessor.Get( "MATCHING_ENTRY" );

        // Shows the chosen fragment in grow mode; OnFragmentsGrowUp refreshes the stats after it
        // grows.
        m_Album.InitializeNode( m_Parameter.fragmentsId, AlbumNode.NodeType.Grow, null, null, OnFragmentsGrowUp );

        // The clones are made from m_CharaRootOrg, so this has to run before the original is
        // destroyed below.
        LoadCharacters();

        // 元のは破棄する
        Destroy( m_CharaRootOrg );

        // ステータステーブル初期化
        m_StatusTable.Init();

        // Snaps the scroll to a page so GetCurrentContent returns a settled index.
        m_Scroll.SetNearestContentImmediate();

        m_IdxBefore = m_Scroll.GetCurrentContent();

        // Scroll pages and deck slots share indices, so the page index picks the deck entry
        // directly.
        QmaCharacterInstanceData chara = ResponseCacheBase<CharacterCache>.Instance.Deck[m_IdxBefore];
        m_StatusTable.SetCharaId( chara.CharaId );

        SetCharaSwitchButtonStatus( m_IdxBefore );

        m_BtnConnect.interactable = true;
        m_BtnAbort.interactable = false;

        // The base Start runs before the wipe opens, so the setup above stays hidden behind the
        // curtain.
        yield return base.Start();

        // 初期化が映らないように、初期化処理前のカーテンを見られるようになるまで待つ

        ScreenInfo.WipeOut();


        // サークルバトル準備.
        // キモは、ワイプが開けてから、接続を行いたい、
        // ただし、次のシーンに切り替わる前に部屋が消滅処理を開始したら、シーンの切り替えを阻止するようにしたい。
        if ( m_Parameter.mode == Mode.CIRCLE ) {
            // Circle mode starts matching right after the wipe opens, with no tap on Connect.
            OnConnect();
        }

    }

    /// <summary>
    /// Only hides the unit roots and keeps them and the clones. The loop uses m_PartyMember's
    /// length to index m_UnitRoot; both arrays hold four.
    /// </summary>
    void DisableCharacters()
    {
        if ( m_PartyMember == null )
            return;

        for ( int i = 0; i < m_PartyMember.Length; ++i ) {
            m_UnitRoot[i].SetActive( false );
        }
    }

    void LoadCharacters()
    {
        // Arrays are allocated once; later calls reuse any slots already filled.
        if ( m_PartyMember == null ) {
            m_PartyMember = new GameObject[4];
            m_UnitRoot = new GameObject[4];
        }

        // キャラクター初期化
        for ( int i = 0; i < 4; ++i ) {
            // 音とかがガガガ言ってるので、いちいち破棄しない

            // ロード済みでなければ、オリジナルから複製
            if ( m_PartyMember[i] == null ) {
                // The clone becomes a sibling of the original; passing false keeps its local
                // transform.
                m_PartyMember[i] = Instantiate<GameObject>( m_CharaRootOrg );
                m_PartyMember[i].transform.SetParent( m_CharaRootOrg.transform.parent, false );
            }

            GameObject unit;
            QmaAvatarGameUnit ga;
            if ( m_UnitRoot[i] != null ) {
                unit = m_UnitRoot[i];
                ga = unit.GetComponent<QmaAvatarGameUnit>();
            } else {
                // First visit only. The holder is placed beside the clone, then moved under its
                // avatar_position child with local values kept.
                unit = new GameObject( "UnitRoot" );
                unit.transform.SetParent( m_CharaRootOrg.transform.parent, false );
                // ルートに持たせると初回理由不明の位置ズレが生じるので、愚直に補正を記す。
                var pos = m_PartyMember[i].transform.Find( "avatar_controll/avatar_position" );
                unit.transform.SetParent( pos, false );

                // The avatar unit and motion components are added once; later calls fetch the
                // existing QmaAvatarGameUnit.
                ga = unit.AddComponent<QmaAvatarGameUnit>();
                unit.AddComponent<AvatarUnitAddMotion>();
                m_UnitRoot[i] = unit;
            }
            unit.SetActive( true );

            // Slot i shows deck entry i, so the deck needs at least four entries.
            QmaCharacterInstanceData data = ResponseCacheBase<CharacterCache>.Instance.Deck[i];
            EquipSet eq = data.EquipSet;
            // The load is asynchronous; CoLoadCharaSync watches its state and finishes the setup
            // when it is done.
            var async = ga.LoadWithGameSettingAsync( data.CharaId, eq, false, CharaVoiceController.LoadType.Menu );
            StartCoroutine( CoLoadCharaSync( async, ga ) );
        }
    }

    IEnumerator CoLoadCharaSync( QmaAvatarUnit.AsyncParameter async, QmaAvatarGameUnit unit )
    {
        // Polls each frame until loading has finished, then moves the model to the UI
        // layer so the UI camera renders it.
        while ( async.state <= QmaAvatarUnit.AsyncState.DispOk ) {
            yield return null;
        }
        // Reached only once the state is past DispOk in the enum order.
        unit.gameObject.SetLayerRecursively("UI");
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        // Polls the scroll every frame. When the page changes, it plays a sound and updates the
        // stats, the arrow buttons and m_IdxBefore, which OnFragmentsGrowUp also reads.
        base.Update();
        int activeIdx = m_Scroll.GetCurrentContent();

        m_PageDot.SetActiveIndex( (uint)activeIdx );

        // アクティブキャラが変わっていたら
        if ( activeIdx != m_IdxBefore ) {
            SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

            QmaCharacterInstanceData chara = ResponseCacheBase<CharacterCache>.Instance.Deck[activeIdx];
            m_StatusTable.SetCharaId( chara.CharaId );

            SetCharaSwitchButtonStatus( activeIdx );

            m_IdxBefore = activeIdx;
        }
    }

    /// <summary>
    /// キャラクター切り替えボタンの押せる押せないの設定
    /// </summary>
    void SetCharaSwitchButtonStatus( int idx )
    {
        // Pages run 0 to 3. Page 0 disables Prev and page 3 disables Next; page 2, for example,
        // leaves both on.
        if ( idx == 0 ) {
            m_ButtonPrev.interactable = false;
            m_ButtonNext.interactable = true;
        } else if ( idx == 3 ) {
            m_ButtonPrev.interactable = true;
            m_ButtonNext.interactable = false;
        } else {
            m_ButtonPrev.interactable = true;
            m_ButtonNext.interactable = true;
        }
    }

    /// <summary>
    /// マッチング開始
    /// </summary>
    private void StartMatching()
    {
        // While matching, the back key calls OnDisconnect instead of leaving the scene.
        BackKeyManager.Instance.Regist( BKKEY, OnBackKeyMatching );

        HeaderStatus.EnableGemBuyButton( false );
        HeaderStatus.EnableStaminBuyButton( false );

        for ( int i = 0; i < m_ButtonInteractableOff.Length; ++i ) {
            m_ButtonInteractableOff[i].interactable = false;
        }

        // Locking the scroll keeps the selected character fixed while matching.
        m_Scroll.interactive = false;

        m_Album.SetButtonInteractable( false );

        // Both are off until CoMatching enters a room; Abort is enabled only after that.
        m_BtnConnect.interactable = false;
        m_BtnAbort.interactable = false;
    }

    /// <summary>
    /// マッチング終了
    /// </summary>
    ///
    /// <param name="bError">エラーか?</param>
    private void EndMatching( bool bError = false )
    {
        // Always unregisters the back key and restores the header buttons. The other controls are
        // restored only when bError is true; the success and reboot paths pass false and leave
        // them locked.
        BackKeyManager.Instance.Unregist( BKKEY );

        HeaderStatus.EnableGemBuyButton( true );
        HeaderStatus.EnableStaminBuyButton( true );

        if ( bError ) {
            for ( int i = 0; i < m_ButtonInteractableOff.Length; ++i ) {
                m_ButtonInteractableOff[i].interactable = true;
            }

            m_Scroll.interactive = false;

            m_Album.SetButtonInteractable( true );

            m_BtnConnect.interactable = true;
            m_BtnAbort.interactable = false;

            SetCharaSwitchButtonStatus( m_IdxBefore );
        }
    }

    /// <summary>
    /// The id is not read. It refreshes the stats of the character on m_IdxBefore and resyncs the
    /// header.
    /// </summary>
    private void OnFragmentsGrowUp( uint id )
    {
        QmaCharacterInstanceData chara = ResponseCacheBase<CharacterCache>.Instance.Deck[m_IdxBefore];
        m_StatusTable.SetCharaId( chara.CharaId );

        HeaderStatus.SyncUserParameter();
    }

    private void OnBackKeyMatching()
    {
        OnDisconnect();
    }

    /// <summary>
    /// Only plays a sound; SetVibration reads the toggle state itself.
    /// </summary>
    public void OnVibrationSetting( Toggle tlg )
    {
        if ( tlg.isOn ) {
            SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT" );
        } else {
            SoundPlayer.PlaySe( "SD_NO1" );
        }
    }

    public void OnConnect()
    {
        // Flags left over from an earlier attempt are cleared before the new coroutine reads them.
        m_bDisconnectRequest = false;
        m_bGameStartRequest = false;

        StartMatching();

        // キャラのIDを入れる
        QmaEnums.CharaId idChara = (QmaEnums.CharaId) ResponseCacheBase<CharacterCache>.Instance.Deck[m_Scroll.GetCurrentContent()].CharaId;

        // The character sent is the one on the current scroll page, which StartMatching has just
        // locked.
        StartCoroutine( CoMatching( idChara ) );

        SoundPlayer.PlaySe( "SD_YES1" );
    }

    public void OnDisconnect()
    {
        // Repeated taps or back presses are ignored once a disconnect is pending.
        if ( m_bDisconnectRequest ) {
            return;
        }

        m_BtnAbort.interactable = false;
        // Only raises the flag; the wait loop in CoMatching sees it on its next pass and leaves
        // through the failure path.
        m_bDisconnectRequest = true;

        SoundPlayer.PlaySe( "SD_TEACHER2" );
    }

    public void OnGameStart()
    {
        // Breaks the member wait loop early. If the socket is open and the room is fine, the
        // start-game handshake begins with whoever has joined.
        m_bGameStartRequest = true;
    }

    /// <summary>
    /// ※ダイヤログで処理終わった事を待つ
    /// Error発生時にダイアログに処理を投げてそのままNextしないようにする
    /// Error Dialogで処理を止める場合に外部からのループで止まっているのを
    /// シーン側でdlgError==nullでtrueになるのを待つ
    /// </summary>
    /// <param name="socket">最後にチェックするソケット</param>
    /// <param name="matchingRoom">最後にチェックするルーム</param>
    private void ErrorDialogAsync( QmaWebsocketObject socket, QmaWsMatchingRoom matchingRoom, string dgbMessage, bool bReboot)
    {
        // Room errors take priority. A closed socket shows its own error text when it has any, and
        // every other case gets the generic connection message.
        if ( matchingRoom != null && matchingRoom.isError ) {
            ErrorDialogAsync( matchingRoom, bReboot );    // サーバ的にエラーぽ
        } else if ( socket != null && socket.isOpen == false ) {
            if ( socket.connection.error != string.Empty ) {
                ErrorDialogAsync( socket.connection.error, bReboot );
            } else {
                ErrorDialogAsync( bReboot );
            }
        } else {
            ErrorDialogAsync( bReboot );
        }
    }
    private void ErrorDialogAsync( bool bReboot )
    {
        ErrorDialogAsync( StringAccessor.Get( "DIALOG_CONNECTION_MESSAGE_ERROR" ), bReboot );
    }
    private void ErrorDialogAsync( QmaWsMatchingRoom matchingRoom, bool bReboot )
    {
        ErrorDialogAsync( matchingRoom.errorMessage, bReboot );
    }
    /// <summary>
    /// A later call replaces both m_DlgError and m_bRequestReboot. The OK button gets no callback;
    /// CoMatching only waits for the dialog to go away.
    /// </summary>
    private void ErrorDialogAsync( string message, bool bReboot )
    {
        m_DlgError = Dialog.Create( gameObject );
        
        if ( bReboot ) {
            // On reboot errors a restart notice is added on its own line under the message.
            m_DlgError.SetMessage( message + "\n" + StringAccessor.Get( "DIALOG_CONNECTION_MESSAGE_RESTART" ) );
        } else {
            m_DlgError.SetMessage( message );
        }
        m_DlgError.AddButtonSetOK( null );

        m_bRequestReboot = bReboot;
    }

    /// <summary>
    /// マッチングコルーチン
    /// </summary>
    /// <param name="idChara">キャラのID指定</param>
    /// <returns></returns>
    private IEnumerator CoMatching( QmaEnums.CharaId idChara )
    {
        // Layout animation triggers run "on" here, then "finish" and "go" on success, or "off" on
        // a non-circle retry.
        m_AnimLayoutControll.SetTrigger( "on" );

        QmaWsMatchingRoom matchingRoom = null;
        QmaWsChannelObject matchingChannel = null;
        QmaWsGameControl wsgc = null;

        bool bSuccess = false;

        m_MatchingMessage.text = StringAccessor.Get( "MATCHING_CONNECTING" );

        // Circle mode reuses the existing websocket. Other modes create one here and close it
        // again on failure.
        if (m_Parameter.mode != Mode.CIRCLE) {  // サークルマッチングでは、ロビーを生成しない（できない）
            yield return QmaWebsocketObject.CoCreateWebsocket();
        }

        // A null or closed socket reports an error and falls through to the failure handling with
        // bSuccess still false.
        QmaWebsocketObject socket = QmaWebsocketObject.GetWebsocketObject();
        if (socket == null) {
            ErrorDialogAsync(null, null, "socket open error", false);
        } else if (socket.isOpen == false) {
            string wsErrorMessage = socket.connection.error != null ? socket.connection.error : string.Empty;
            ErrorDialogAsync(socket, null, "socket open error : " + wsErrorMessage, false);
        } else {
            //---------------------------------------------
            // マッチングチャンネル生成
            //---------------------------------------------
            matchingChannel = QmaWsChannelObject.Create(socket, "matching channel");
            // The room and game-control modules are attached to the channel's GameObject.
            matchingRoom = QmaWsMatchingRoom.CreateWsMatchingRoom(matchingChannel.gameObject, matchingChannel);
            wsgc = QmaWsGameControl.AddModule(matchingChannel);

            m_MatchingMessage.text = StringAccessor.Get("MATCHING_ROOM_ENTRY");

            // ルーム入場リクエスト
            yield return matchingRoom.CoEntry(idChara, m_Parameter.fragmentsId);

            // A failed entry skips everything below and goes straight to teardown.
            if (matchingRoom.isError) {
                ErrorDialogAsync(socket, matchingRoom, "entry room error", false);
            } else {
                m_BtnAbort.interactable = true;

                //--------------------------------------
                // 人数揃うまでループ
                //--------------------------------------
                float timerPrev = 0;
                // timer adds up the time spent waiting; timerPrev marks the last entry check.
                float timer = 0;

                // The loop ends on a disconnect request, a room error, a confirmed match or a
                // closed socket. It also breaks on a game start request or a failed entry check.
                while (!m_bDisconnectRequest &&
                    !matchingRoom.isError &&
                    !matchingRoom.isMatchingConfirm &&
                    socket.isOpen == true
                ) {
                    m_MatchingMessage.text = StringAccessor.GetFormat("MATCHING_WAIT_MEMBER", matchingRoom.memberList.Count);

                    // ホストからエントリーチェックを送る
                    if (matchingRoom.isHost && ( timer - timerPrev ) > 10.0f) {
                        // The host checks entries once more than 10 seconds have passed since the
                        // last check. With timerPrev 0, a timer of 10.02 sends 10, and the next
                        // check waits until the timer passes about 20.02.
                        int sec = (int)timer;
                        yield return matchingRoom.CoCheckEntry(sec);

                        if (matchingRoom.isError) {
                            ErrorDialogAsync(socket, matchingRoom, "entry check error", false);
                            break;
                        }

                        timerPrev = timer;
                    }

                    // ゲームスタート押された
                    if (m_bGameStartRequest) {
                        break;
                    }

                    // 次のフレームまで待機
                    yield return new WaitForEndOfFrame();

                    // The timer advances after the frame wait, so it counts only time spent in
                    // this loop.
                    timer += Time.deltaTime;
                }

                // 切断処理
                if ( m_bDisconnectRequest || socket.isOpen == false || matchingRoom.isError ) {
                    // A user disconnect needs no dialog; any other cause explains itself.
                    if ( m_bDisconnectRequest == false ) {  // ユーザ切断でなかったら
                        ErrorDialogAsync(socket, matchingRoom, string.Empty, false);
                    }
                } else {
                    m_BtnAbort.interactable = false;    // もう戻れない
                    // From here the player can no longer abort.
                    m_AnimLayoutControll.SetTrigger( "finish" );

                    matchingChannel.sync.CoWaitSyncFinish( QmaWsSyncName.Matching.StartGame, true );

                    // ゲームスタートがくるまで待つ
                    do {
                        // ゲーム開始前ならば先にゲーム開始リクエストする
                        // ホスト切り替わり直後なら時刻設定やり直し
                        bool flagIsHost = matchingRoom.isHost;
                        // The host sends the start request. The wait ends when start game arrives,
                        // an error occurs, or this client has just become host. In that last case
                        // the loop repeats, and the new host sends the request itself.
                        if (matchingRoom.isHost) {
                            yield return matchingRoom.CoStartGame();
                        }

                        yield return new WaitWhile(
                            () => {
                                if (matchingRoom.isRecvStartGame == true) {
                                    return false;
                                }

                                if (matchingRoom.isError == true) {
                                    return false;
                                }

                                if (flagIsHost == false && matchingRoom.isHost) {
                                    return false;
                                }

                                return true;
                            }
                        );
                    } while(matchingRoom.isRecvStartGame == false && matchingRoom.isError == false);

                    // ゲーム開始失敗
                    if (matchingRoom.isError) {
                        // Errors from here on request a reboot rather than a retry.
                        ErrorDialogAsync(socket, matchingRoom, "GameStart error", true);
                    } else {
                        // The member list is fixed once start game arrives and before MatchEnd is
                        // sent.
                        matchingChannel.memberList.mode = QmaWampMemberList.Mode.Fix;
                            
                        // MatchEndを投げる
                        // MatchEndを待つ前に、入ってくる次のシーンのロード完了通知は、処理を待つ
                        m_MatchingMessage.text = StringAccessor.Get("MATCHING_WAIT_MEMBER_INFO");
                            
                        {
                            var sendParam = new QmaHashtable();
                            // Sends the MatchEnd sync with an empty payload and waits for it; the
                            // socket is checked right after.
                            yield return wsgc.CoSendSyncAndWait(
                                "MatchEnd", sendParam, 
                                true, null, true );
                        }

                        if (socket.isOpen == false) {
                            ErrorDialogAsync(socket, null, "sync MatchEnd error", true);
                        } else {
                            matchingChannel.sync.CoWaitSyncFinish( QmaWsSyncName.Matching.CreateDungeon, true );

                            // ゲームスタートがくるまで待つ
                            do {
                                // ゲーム開始前ならば先にゲーム開始リクエストする
                                // ホスト切り替わり直後なら時刻設定やり直し
                                bool flagIsHost = matchingRoom.isHost;
                                // Same host hand-over pattern as the start-game loop, this time
                                // for dungeon creation.
                                if (matchingRoom.isHost) {
                                    yield return matchingRoom.CoCreateDungeon();
                                }

                                yield return new WaitWhile(
                                    () => {
                                        if (matchingRoom.isRecvCreateDungeon == true) {
                                            return false;
                                        }

                                        if (matchingRoom.isError == true) {
                                            return false;
                                        }

                                        if (flagIsHost == false && matchingRoom.isHost) {
                                            return false;
                                        }

                                        return true;
                                    }
                                );
                            } while (matchingRoom.isRecvCreateDungeon == false && matchingRoom.isError == false);

                            // ゲーム開始失敗
                            if (matchingRoom.isError) {
                                ErrorDialogAsync(socket, matchingRoom, "CreateDungeon error", true);
                            } else {
                                // Vibrates only if the vibration toggle is on.
                                SetVibration(VibrationMode.Finish);

                                // The "go" animation starts only after "finish" ends, and success
                                // is set only once "go" has ended too.
                                yield return Utils.WaitAnimEnd(m_AnimLayoutControll, "finish");
                                m_AnimLayoutControll.SetTrigger("go");

                                yield return Utils.WaitAnimEnd(m_AnimLayoutControll, "go");

                                bSuccess = true;
                            }
                        }
                    }
                }
            }
        }

        // 失敗してた時の処理
        if (!bSuccess) {
            // After a failure that was not a user disconnect, the message stays visible for 1.5
            // seconds.
            if (!m_bDisconnectRequest) {  // ユーザ切断でなかったら、失敗ログを少し見せる
                    yield return new WaitForSeconds(1.5f);
            }

            m_MatchingMessage.text = StringAccessor.Get("MATCHING_DISCONNECT");

            // Teardown order: exit and destroy the room, wait a frame, destroy the channel, then
            // close the websocket outside circle mode.
            if (matchingRoom != null) {
                yield return matchingRoom.CoExitRoom();
                Destroy(matchingRoom);
                matchingRoom = null;

                // Udpへ移行する場合、ここで書くことはできない
                // 退出シーケンスを待たずに、次のランダムマッチ接続に飛ぶので、該当ルームとUDPの交通整理處理は、サーバ側でやる
                yield return new WaitForEndOfFrame();
            }

            if (matchingChannel != null) {
                yield return matchingChannel.DestroyNormally();
                Destroy(matchingChannel.gameObject);
                matchingChannel = null;
            }

            if (m_Parameter.mode != Mode.CIRCLE) {  // サークルマッチングでは、ロビーを生成しない（できない）
                yield return QmaWebsocketObject.CoFinishWebsocket();
            }

            // Holds here while an error dialog is still open; with none open it passes at once.
            yield return new WaitWhile(
                () => {
                    return m_DlgError != null;
                }
            );

            // EndMatching(false) leaves the lobby locked, and the coroutine then idles forever
            // while the reboot takes over.
            if (m_bRequestReboot) {
                EndMatching(false);
                RootScene.RebootRequest(false, false);
                while (true) {
                    yield return null;
                }
            } else {
                // Outside circle mode the lobby reopens for another try. Circle mode leaves the
                // scene, since its matching starts by itself on entry.
                EndMatching(true);

                if ( m_Parameter.mode != Mode.CIRCLE ) {
                    m_MatchingMessage.text = StringAccessor.Get( "MATCHING_ENTRY" );

                    m_Scroll.interactive = true;

                    m_AnimLayoutControll.SetTrigger( "off" );
                } else {
                    Exit();
                }
            }
        }
        // 成功してた時の処理
        else {
            //-------------------------------------------------------------
            // バトルデータ作成
            //-------------------------------------------------------------
            var dungeonData = matchingRoom.dungeonData as Dictionary<string, object>;
            // Deck, dungeon and key are copied to the game control before the room component is
            // destroyed.
            wsgc.m_DeckData = matchingRoom.deckData;
            wsgc.m_DungeonData = matchingRoom.dungeonData;
            wsgc.m_Key = matchingRoom.key;

            // 種を切り出す
            {
                // The seed comes from room_info, then quest_property, then rand_seed, and is
                // parsed from its string form; "12345" becomes 12345. A missing key or a
                // non-numeric value throws.
                var dicDungeon = wsgc.m_DungeonData as Dictionary<string, object>;
                var dicRoomInfo = dicDungeon["room_info"] as Dictionary<string, object>;
                var dicQuestProp = dicRoomInfo["quest_property"] as Dictionary<string, object>;

                wsgc.m_Seed = System.Int32.Parse(dicQuestProp["rand_seed"].ToString());
            }

            // パーティデータ
            {
                // The deck_info list becomes the battle party through MakeDeckMember.
                var dicDeck = wsgc.m_DeckData as Dictionary<string, object>;
                var dicDeckInfo = dicDeck["deck_info"] as IList;

                var battleParty = GamePlayUtil.MakeDeckMember(dicDeckInfo, true);
                wsgc.party = battleParty;
            }

            // Only the room component goes; the channel and game control stay for the stage.
            Destroy(matchingRoom);

            // 文脈が変わるに注意すること
            BgmManager.instance.Stop();

            ScreenInfo.WipeIn(
                ScreenInfo.WipePattern.Black, false, true, true, 
                QmaEnums.TipsType.StartMulti );
            yield return ScreenInfo.WaitWipe();

            // With the default false, the lobby controls stay locked because the scene is about to
            // exit.
            EndMatching();

            // 準備が終わったら、プロセスを削除
            CoPreExitUserProcess = null;

            // 次のシーンに飛ばす
            ExitWithMyPage(MyPage.NextScene.StagePlay);
        }

        yield return null;
    }

    private enum VibrationMode
    {
        AddMember,
        Finish,
    }

    void SetVibration(VibrationMode mode) {
        // Does nothing when the vibration toggle is off.
        if ( m_ToggleVibe.isOn == false ) {
            return;
        }

        List<long> ptn_vibrate = null;
        
        if (ptn_vibrate != null) {
            Vibration.Start(ptn_vibrate);
        } else {
            Vibration.Start();
        }
    }

    public static IEnumerator UnloadMatchingWorkScene()
    {
        // Static way to close the shared websocket without a lobby instance.
        yield return QmaWebsocketObject.CoFinishWebsocket();
    }

    public static QmaHashtable MakeUserData( QmaEnums.CharaId idChara )
    {
        // Player, user and circle ids, name, comment, avatar equipment, status and skills for one
        // character. The table stays empty when not logged in.
        QmaHashtable obj = new QmaHashtable();

        if ( SingletonBehaviour<QmaRequest>.Instance.IsLogged() == false ) {
            return obj;
        }

        // The character is looked up by id and assumed to exist.
        QmaCharacterInstanceData chara = ResponseCacheBase<CharacterCache>.Instance.Find( idChara );

        obj.AddHashValue( "player_id", QmaAccountFile.GetInstance().player_id );
        obj.AddHashValue( "user_id", ResponseCacheBase<UserDataCache>.Instance.Get().UserId );
        obj.AddHashValue( "circle_id", ResponseCacheBase<CircleInfoCache>.Instance.info.CircleId );
        obj.AddHashValue( "name", ResponseCacheBase<UserDataCache>.Instance.Get().Name );
        obj.AddHashValue( "comment", ResponseCacheBase<UserDataCache>.Instance.Get().Comment );
        
        EquipSet eq = chara.EquipSet;
        QmaHashtable hashAvatar = obj.AddHashtable( "avatar" );
        hashAvatar.AddHashValue( "chara_id", chara.CharaId );
        hashAvatar.AddHashValue( "weapon", eq.EquipWeaponId );
        hashAvatar.AddHashValue( "costume", eq.BodyId );
        hashAvatar.AddHashValue( "head", eq.HeadId );
        hashAvatar.AddHashValue( "face", eq.FaceId );
        hashAvatar.AddHashValue( "acc1", eq.AvtAcc1Id );
        hashAvatar.AddHashValue( "acc2", eq.AvtAcc2Id );

        QmaHashtable hashStatus = obj.AddHashtable( "status" );
        hashStatus.AddHashValue( "level", chara.Level );
        hashStatus.AddHashValue( "hp", ResponseCacheUtil.GetCharacterStatus( chara, ResponseCacheUtil.Status.Hp ) );
        hashStatus.AddHashValue( "atk", ResponseCacheUtil.GetCharacterStatus( chara, ResponseCacheUtil.Status.Atk ) );
        hashStatus.AddHashValue( "def", ResponseCacheUtil.GetCharacterStatus( chara, ResponseCacheUtil.Status.Def ) );
        hashStatus.AddHashValue( "tec", ResponseCacheUtil.GetCharacterStatus( chara, ResponseCacheUtil.Status.Tec ) );
        hashStatus.AddHashValue( "mnd", ResponseCacheUtil.GetCharacterStatus( chara, ResponseCacheUtil.Status.Mnd ) );
        hashStatus.AddHashValue( "sp_skill_id", chara.SpSkillId );

        // 伸長かけたID
        QmaList fragmentsList = hashStatus.AddList( "fragments" );

        FragmentsSet fraSet = chara.GetFragmentsSet();
        // A zero serial means an empty slot. Empty slots are skipped, so with slots 1 and 3 filled
        // the list holds two fragment ids.
        if ( fraSet.Fragments1Serial != 0 ) {
            UInt32 fraId = ResponseCacheBase<FragmentsCache>.Instance.Find( fraSet.Fragments1Serial ).FragmentsId;
            fragmentsList.Add( fraId );
        }
        if ( fraSet.Fragments2Serial != 0 ) {
            UInt32 fraId = ResponseCacheBase<FragmentsCache>.Instance.Find( fraSet.Fragments2Serial ).FragmentsId;
            fragmentsList.Add( fraId );
        }
        if ( fraSet.Fragments3Serial != 0 ) {
            UInt32 fraId = ResponseCacheBase<FragmentsCache>.Instance.Find( fraSet.Fragments3Serial ).FragmentsId;
            fragmentsList.Add( fraId );
        }
        if ( fraSet.Fragments4Serial != 0 ) {
            UInt32 fraId = ResponseCacheBase<FragmentsCache>.Instance.Find( fraSet.Fragments4Serial ).FragmentsId;
            fragmentsList.Add( fraId );
        }

        // 装着フラグメントのスキル
        QmaList fragmentsSkillList = hashStatus.AddList( "fragments_skills" );

        // Unlike the fragment list, this always gets four entries, one per slot, so each position
        // matches its slot.
        FragmentsSet fSet = chara.GetFragmentsSet();
        AddFragmentsSkill( fragmentsSkillList, fSet.Fragments1Serial );
        AddFragmentsSkill( fragmentsSkillList, fSet.Fragments2Serial );
        AddFragmentsSkill( fragmentsSkillList, fSet.Fragments3Serial );
        AddFragmentsSkill( fragmentsSkillList, fSet.Fragments4Serial );
    
        // 装着武器のスキル
        QmaList weaponSkillList = hashStatus.AddList( "weapon_skills" );
        
        EquipSet eqs = chara.EquipSet;
        // Weapon skills are added only when a weapon serial is set and the weapon is found in the
        // cache.
        if ( eqs.EquipWeaponSerial != 0 ) {
            QmaWeaponInstanceData weapon = ResponseCacheBase<WeaponCache>.Instance.Find( eqs.EquipWeaponSerial );
            if ( weapon != null ) {
                List<UInt32> skills = weapon.GetAllSkillList();
                for ( int i = 0; i < skills.Count; ++i ) {
                    weaponSkillList.Add( skills[i] );
                }
            }
        }

        return obj;
    }

    public void OnPartyBuild()
    {
        StartCoroutine( CoPartyEdit() );
        SoundPlayer.PlaySe( "SD_MODE_SELECT" );
    }

    IEnumerator CoPartyEdit()
    {
        ScreenInfo.WipeIn(
            ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
        yield return ScreenInfo.WaitWipe();

        // Avatars are hidden before the party editor scene is stacked on top.
        DisableCharacters();

        bool bEnd = false;
        // The scene's end callback sets bEnd, and the WaitWhile below holds until then.
        yield return co_scene_stack( "PartyCreate", null, delegate ( SceneFlowBase.UserData ud ) {
            bEnd = true;
        } );

        yield return new WaitWhile(
            () => {
                return bEnd == false;
            }
        );

        // The deck may have changed, so the reload reuses the existing clones with the new deck
        // entries.
        LoadCharacters();

        m_IdxBefore = m_Scroll.GetCurrentContent();
        QmaCharacterInstanceData chara = ResponseCacheBase<CharacterCache>.Instance.Deck[m_IdxBefore];
        m_StatusTable.SetCharaId( chara.CharaId );

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();
    }

    private static void AddFragmentsSkill( QmaList skills, ulong idFragmentsSerial )
    {
        // The sub-list is added before the empty check, so an empty slot still adds an empty
        // entry.
        QmaList skill = skills.AddList();

        if ( idFragmentsSerial == 0 ) {
            return;
        }

        QmaFragmentsData fragments = ResponseCacheBase<FragmentsCache>.Instance.Find( idFragmentsSerial );
        for ( int j = 0; j < fragments.SkillDetails.Count; ++j ) {
            // Each skill detail id is resolved through SkillAccessor, and only its skill_id is
            // kept.
            QmaTableTypes.SkillDetail skillDetail = SkillAccessor.Find( fragments.SkillDetails[j] );
            skill.Add( skillDetail.skill_id );
        }
    }

    /// <summary>
    /// Scene argument that picks the matching mode and, for fragment challenges, the fragment id.
    /// </summary>
    [System.Serializable]
    public class Parameter
    {
        public Mode mode = Mode.INVALID;
        public uint fragmentsId = 0;

        public void SetFragmentsChallengeMatching( uint idFragments )
        {
            mode = Mode.FRAGMENTS_CHALLENGE;
            fragmentsId = idFragments;
        }

        /// <summary>
        /// Circle mode makes the lobby connect as soon as it opens and leave when matching fails.
        /// </summary>
        public void SetCircleMatching( uint idCircle ) // 文字列に代えるかもしれない
        {
            mode = Mode.CIRCLE;
            
        }
    }

    public enum Mode {
        /// <summary>
        /// INVALID is the default until one of the setters chooses a mode.
        /// </summary>
        INVALID = 0,
        FRAGMENTS_CHALLENGE  = 1,
        CIRCLE = 2,
    }
}
