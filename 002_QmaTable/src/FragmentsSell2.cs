/*
 * Lets the player choose up to SELL_MAX_COUNT fragments from a thumbnail list and sell them in one
 * request. initSellList builds a fixed row of empty slots once. initThumbnailList creates the
 * owned-fragment list, whose select events go to addSellList or delSellList; these fill or clear a
 * slot and keep m_sellPrice and m_sellCnt as running totals. onSell collects the serial ids of
 * filled slots, shows a confirmation that adds warnings for rare, levelled or limit-broken
 * fragments, and sends the sale. sellEndCallback then clears slots and totals, rebuilds the
 * thumbnail list and reports the magica gained.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Thumbnail;

/// <summary>
/// フラグメント売却
/// </summary>
public class FragmentsSell2 : MyPageSceneBase
{
    #region GameObject

    /// <summary>
    /// 売却候補案内
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull, Header("GameObject")]
    TextMeshProUGUI m_textSellHelp;

    /// <summary>
    /// 売却するカードがない場合
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    TextMeshProUGUI m_textNoItem;

    /// <summary>
    /// 売値
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    TextMeshProUGUI m_priceText;

    /// <summary>
    /// 売却ボタン
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    Button m_buttonSell;

    /// <summary>
    ///	カードのローカル座標を取るためのインスタンス
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    GameObject m_cardPos;

    /// <summary>
    /// Parent of the slot copies; their sibling order under it is the order the player sees.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    Transform m_transformCardRoot;

    /// <summary>
    ///	サムネリストの親あるて
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    RectTransform m_rectTransformThumbList;

    /// <summary>
    /// ソート変更
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull, Header("test_sort")]
    Button m_buttonSort;

    /// <summary>
    /// ソートメニュー
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    ThumbnailListSortMenu m_sortMenu;

    #endregion

    /// <summary>
    ///	カードリスト
    /// </summary>
    ThumbnailListBase m_thumbList;

    /// <summary>
    ///	フラグメント売却価格
    /// </summary>
    uint m_sellPrice;

    /// <summary>
    /// フラグメント売却枚数
    /// </summary>
    int m_sellCnt;

    /// <summary>
    /// 表示するフラグメントがないか
    /// </summary>
    bool m_isNoneItem;

    /// <summary>
    /// フラグメントの売却最大枚数
    /// </summary>
    const int SELL_MAX_COUNT = 20;

    /// <summary>
    /// 売るカードリスト
    /// </summary>
    List<FragmentsParam> m_listFragmentsParam = new List<FragmentsParam>();

    /// <summary>
    /// ソート設定の保存名
    /// </summary>
    string m_savetitle = "sortsettingfragmentssell";

    /// <summary>
    /// リストデータ
    /// </summary>
    public class FragmentsParam
    {
        /// <summary>
        /// サムネイル
        /// </summary>
        public FragmentsThumbnail thumbnail;

        /// <summary>
        /// フラグメントデータ
        /// </summary>
        public QmaFragmentsData data;

        /// <summary>
        /// ゲームオブジェクト
        /// </summary>
        public GameObject obj;
    }

    /// <summary>
    /// Passed as the last callback to GameRequest.Fragments.Sell in onSell; it ignores its
    /// parameter.
    /// </summary>
    void Close(RequestParameter _parameter)
    {
    }

    /// <summary>
    /// Assigned to CoPreExitUserProcess in Awake: it starts a black wipe and waits until the wipe
    /// finishes.
    /// </summary>
    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);
        yield return ScreenInfo.WaitWipe();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Awake()
    {
        // フッターを触れないようにします
        SingletonBehaviour<FooterMenu>.Instance.SetInteractable(false);
        // 演出を入れます
        CoPreExitUserProcess = CoFadeOut();
        // Androidデバイスの[戻る]ボタンを有効にします
        SetBackButtonEvent(OnExitButtonPush);

        // The base Awake runs only after the exit coroutine and back-button handler are assigned,
        // so both are already set when it runs.
        base.Awake();
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator Start()
    {
        // カード一覧リストを作ります
        initSellList(m_cardPos, m_transformCardRoot);

        // サムネリストを作ります
        initThumbnailList(m_rectTransformThumbList);

        // 売却ボタンを押された時のイベントを追加
        m_buttonSell.onClick.AddListener(onSell);
        // 選択無しは売却ボタンを押せないようにします
        m_buttonSell.interactable = false;

        // m_sellPrice is still 0 at this point, so the label starts at "0".
        m_priceText.text = m_sellPrice.ToString();

        // ソートメニューの作成
        m_sortMenu.AddFilter(Master.StringAccessor.Get("FRAGMENTS_RARITY_N"));
        m_sortMenu.AddFilter(Master.StringAccessor.Get("FRAGMENTS_RARITY_R"));
        m_sortMenu.AddFilter(Master.StringAccessor.Get("FRAGMENTS_RARITY_SR"));
        m_sortMenu.AddFilter(Master.StringAccessor.Get("FRAGMENTS_RARITY_SSR"));
        m_sortMenu.AddFilter(Master.StringAccessor.Get("FRAGMENTS_RARITY_UR"));
        m_sortMenu.AddSort(Master.StringAccessor.Get("SORT_GET_TIME"));
        m_sortMenu.AddSort(Master.StringAccessor.Get("SORT_LV"));
        m_sortMenu.AddSort(Master.StringAccessor.Get("SORT_RARITY"));
        m_sortMenu.AddSort(Master.StringAccessor.Get("WORD_ATK_JP"));
        m_sortMenu.AddSort(Master.StringAccessor.Get("WORD_DEF_JP"));
        m_buttonSort.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_MODE_SELECT");

            // CoPlay reports through the callback whether the menu was confirmed; on confirm, the
            // filter, sort and order are applied to m_thumbList, and on cancel only a sound plays.
            StartCoroutine(m_sortMenu.CoPlay((bool _bOk) =>
            {
                if (_bOk)
                {
                    SoundPlayer.PlaySe("SD_MODE_SELECT");

                    int _filterFlag = 0;
                    {
                        int[] _selectArray = m_sortMenu.GetSelectFilters();
                        for (int i = 0; i < _selectArray.Length; i++)
                        {
                            // Each selected filter index becomes one bit; for example, selections
                            // {0, 2} give 1 | 4 = 5.
                            _filterFlag |= 1 << _selectArray[i];
                        }
                    }

                    m_thumbList.SetFilterFlag(_filterFlag);
                    m_thumbList.SortById(m_sortMenu.GetSelectSort());
                    m_thumbList.SetSortOrder(m_sortMenu.GetSortOrder());

                    // With no filter selected the flag is 0, so the list is hidden and the no-item
                    // text is shown without asking the list for its count.
                    if (_filterFlag == 0)
                    {
                        m_rectTransformThumbList.gameObject.SetActive(false);
                        m_textNoItem.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_rectTransformThumbList.gameObject.SetActive(true);

                        // Otherwise the no-item text follows how many thumbnails remain active
                        // after filtering.
                        m_isNoneItem = m_thumbList.GetNumActive() == 0 ? true : false;
                        m_textNoItem.gameObject.SetActive(m_isNoneItem);
                    }

                }
                else
                {
                    SoundPlayer.PlaySe("SD_TEACHER2");
                }
            }));
        });

        // フェードインを入れます
        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        // The base Start runs only after the fade-in has finished.
        yield return base.Start();
    }

    /// <summary>
    /// 売却リストを作成
    /// </summary>
    /// <param name="cardPos">FragmentsCard</param>
    void initSellList(GameObject cardPos, Transform transform)
    {
        // 雛形をActiveにします
        cardPos.SetActive(true);
        int cnt = 0;
        // The number of slots equals the selection limit set on the thumbnail list, so each
        // selected fragment can find an empty slot.
        for (int i = 0; i < SELL_MAX_COUNT; i++)
        {
            FragmentsParam tmp = new FragmentsParam();

            // カードを複製します
            GameObject temp_obj = Instantiate(cardPos);
            // 親子付け
            temp_obj.transform.SetParent(transform, false);

            // 表示
            temp_obj.SetActive(true);

            // 背景枠の削除
            var _img = temp_obj.transform.GetComponentInChildren<Image>();
            // GetComponentInChildren also checks the clone itself; only the first Image found is
            // hidden.
            if (_img != null)
            {
                _img.enabled = false;
            }

            // サムネイルを差し替えします
            var _thumbnail = Factory.CreateFragmentsThumbnail(temp_obj.transform, Factory.ThumbnailSize.Normal);
            // デフォルトのアイコンにします
            _thumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
            // 当たり判定
            _thumbnail.SetCollisionEnable(false);
            // 枠を四角にします
            _thumbnail.SetRectType(ThumbnailBase.RectType.Square);
            // NEW表示を削除します
            _thumbnail.isNew = false;
            // 名前
            _thumbnail.thumbnailNameVisible = false;

            tmp.thumbnail = _thumbnail;
            // A null data marks a slot as empty; every other method here tells filled slots from
            // empty ones by this test.
            tmp.data = null;
            tmp.obj = temp_obj;

            cnt += 1;
            m_listFragmentsParam.Add(tmp);
        }
        // The template is hidden again so that only its copies stay visible.
        cardPos.SetActive(false);
    }

    /// <summary>
    /// 売却リストをリセット
    /// </summary>
    void ResetSellList()
    {
        foreach (var item in m_listFragmentsParam)
        {
            // Only filled slots are reset; sibling order and the totals are left alone, and
            // sellEndCallback resets the totals itself.
            if (item.data != null)
            {
                item.thumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
                item.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
                item.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
                item.thumbnail.SetCollisionEnable(false);

                item.thumbnail.thumbnailNameVisible = false;

                // Drops the tap handler added by addSellList, so a reused slot cannot clear an old
                // serial.
                item.thumbnail.onTap.RemoveAllListeners();
                item.data = null;
            }
        }
    }

    /// <summary>
    /// 売却リストに追加
    /// </summary>
    /// <param name="data">カードデータ</param>
    void addSellList(QmaFragmentsData data)
    {
        // The first empty slot in creation order takes the fragment; if none is empty, nothing
        // changes, including the totals.
        foreach (var item in m_listFragmentsParam)
        {
            if (item.data == null)
            {
                // フラグメントのサムネイルを差し替えます
                item.thumbnail.SetFromDetail(data.Detail);
                item.thumbnail.buttonState = FragmentsThumbnail.ButtonState.Get;
                item.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
                item.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
                item.thumbnail.SetCollisionEnable(true);
                // NEW表示を削除します
                item.thumbnail.isNewVisible = false;
                // 名称を非表示にします
                item.thumbnail.thumbnailNameVisible = false;

                // 詳細でデータが取れなくなったので荒技
                item.thumbnail.onTap.AddListener((ThumbnailBase m) =>
                {
                    // The closure captures this call's data, so each slot's tap clears the
                    // selection of the fragment it holds in the thumbnail list.
                    List<ulong> _selectlist = new List<ulong>() { data.SerialId };

                    m_thumbList.SetSelectedBySerialIds(_selectlist, false);
                });

                // Places the slot right after the filled ones; for example, with 3 filled slots
                // the new one goes to sibling index 3, so slots appear in the order they were
                // picked.
                item.obj.transform.SetSiblingIndex(m_sellCnt);

                item.data = data;

                // The price the label shows is the sum of SellPrice over the filled slots.
                m_sellPrice += data.SellPrice;
                m_sellCnt++;
                m_priceText.text = m_sellPrice.ToString();
                break;
            }
        }
    }

    /// <summary>
    ///	売却リストから削除
    /// </summary>
    void delSellList(QmaFragmentsData data)
    {
        foreach (var item in m_listFragmentsParam)
        {
            // Slots are matched by SerialId, and only the first match is cleared.
            if ((item.data != null) && (item.data.SerialId == data.SerialId))
            {
                item.thumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
                item.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
                item.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
                item.thumbnail.SetCollisionEnable(false);
                item.thumbnail.thumbnailNameVisible = false;

                item.thumbnail.onTap.RemoveAllListeners();

                // Subtracts the same SellPrice that addSellList added for this fragment.
                m_sellPrice -= data.SellPrice;
                m_sellCnt--;
                m_priceText.text = m_sellPrice.ToString();

                // Moving the emptied slot to the end keeps the filled slots together at the front;
                // for example, with A, B, C filled, removing B gives A, C, B, and the next add
                // goes to index 2.
                item.obj.transform.SetAsLastSibling();

                item.data = null;

                break;
            }
        }
    }

    //-------------------------------------
    // サムネイルリストの初期化から更新
    //-------------------------------------

    /// <summary>
    /// サムネイルリストの初期化
    /// </summary>
    void initThumbnailList(RectTransform rectTransform)
    {
        // Adds a new list component on each call; this runs at Start and again after every
        // successful sale.
        var _thumbList = gameObject.AddComponent<Thumbnail.FragmentsList>();
        _thumbList.Initialize(rectTransform);
        _thumbList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        
        // 選択可能数
        _thumbList.SetSelectMaxNum(SELL_MAX_COUNT);

        // シーンのデータを保持します
        _thumbList.SetStackScene(this);

        // シリアルリストを取得（制限無し）
        List<ulong> _useBlackList = new List<ulong> { };
        // An empty exclusion list, so no owned serial is left out.
        _thumbList.GeneratePossessionsListForSell(_useBlackList);

        //タップの際のイベント
        _thumbList.onSelect.AddListener((ThumbnailBase _selectThumb, bool _bSelectState) =>
        {
            // Selections that are not fragment thumbnails are ignored.
            FragmentsThumbnail _fragmentsThumb = _selectThumb as FragmentsThumbnail;

            if (_fragmentsThumb != null)
            {

                if (_bSelectState)
                {
                    addSellList(_fragmentsThumb.instanceData);
                    SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
                }
                else
                {
                    delSellList(_fragmentsThumb.instanceData);
                    SoundPlayer.PlaySe("SD_NO1");
                }

                // The sell button is enabled only while the total price is non-zero, so fragments
                // whose SellPrice is 0 cannot enable it by themselves.
                if (m_sellPrice == 0)
                {
                    m_buttonSell.interactable = false;
                }
                else
                {
                    m_buttonSell.interactable = true;
                }
            }
        });

        // 長押しの際のイベント
        _thumbList.onLongTap.AddListener((ThumbnailBase _selectThumb) =>
        {
            FragmentsThumbnail _fragmentsThumb = _selectThumb as FragmentsThumbnail;

            if (_fragmentsThumb != null)
            {
                // A long press opens the detail screen for that serial.
                StartCoroutine(CallFragmentDetail(_fragmentsThumb.instanceData.SerialId));
            }
        });
        // リストを変数内にコピー
        m_thumbList = _thumbList;

        // Applies sort id 2 and sets no filter flag, so a rebuild does not reapply the menu's
        // choices through this method.
        m_thumbList.SortById(2);

        // Shows the no-item text when the new list has no active thumbnails.
        m_isNoneItem = m_thumbList.GetNumActive() == 0 ? true : false;
        m_textNoItem.gameObject.SetActive(m_isNoneItem);
    }


    /// <summary>
    /// 終了ボタンが押された時
    /// </summary>
    private void OnExitButtonPush()
    {
        Exit();
    }

    /// <summary>
    /// 一枚でもレア度が高いなら true
    /// </summary>
    /// <returns></returns>
    bool checkRarity()
    {
        bool _bUseHigh = false;
        foreach (var item in m_listFragmentsParam)
        {
            if (item.data == null)
            {
                continue;
            }
            // Relies on the Rarity enum's order: SuperRare and every value above it count as high
            // rarity; empty slots are skipped, and an empty row returns false.
            if (item.data.Detail.rarity >= QmaEnums.Rarity.SuperRare)
            {
                _bUseHigh = true;
                break;
            }
        }
        return _bUseHigh;
    }

    /// <summary>
    /// 一枚でもレベルありなら true
    /// </summary>
    /// <returns></returns>
    bool checklevel()
    {
        bool _bUseHigh = false;
        foreach (var item in m_listFragmentsParam)
        {
            if (item.data == null)
            {
                continue;
            }
            // Any level above the starting level 1 counts.
            if (item.data.Level > 1)
            {
                _bUseHigh = true;
                break;
            }
        }
        return _bUseHigh;
    }

    /// <summary>
    /// 一枚でも限界突破ありなら true
    /// </summary>
    /// <returns></returns>
    bool checkLimitbreak()
    {
        bool _bUseHigh = false;
        foreach (var item in m_listFragmentsParam)
        {
            if (item.data == null)
            {
                continue;
            }
            // Any rank of 1 or more counts as limit-broken.
            if (item.data.Rank >= 1)
            {
                _bUseHigh = true;
                break;
            }
        }
        return _bUseHigh;
    }

    /// <summary>
    /// セールするリストの取得
    /// </summary>
    /// <returns></returns>
    List<ulong> getSellRequestList()
    {
        // Serial ids follow the slot creation order, not the display order.
        List<UInt64> _listSell = new List<ulong>();

        foreach (var item in m_listFragmentsParam)
        {
            if (item.data == null)
            {
                continue;
            }
            _listSell.Add(item.data.SerialId);
        }
        return _listSell;
    }

    /// <summary>
    /// 売却ボタンを押したとき
    /// </summary>
    void onSell()
    {
        List<UInt64> _listSell = getSellRequestList();

        // Nothing happens when no slot is filled.
        if (_listSell.Count <= 0)
        {
            return;
        }

        SoundPlayer.PlaySe("SD_MODE_SELECT");

        Dialog _dialog = Dialog.CreateWithoutCanvas();
        _dialog.SetTitle(Dialog.Title.Confirm);

        // The warning dialog is used if any of the three checks is true; otherwise a plain yes/no
        // confirmation is shown.
        if (checkRarity() || checklevel() || checkLimitbreak())
        {
            string _strMessage = Master.StringAccessor.GetFormat("FRAGMENTS_SELL_CONFIRM", _listSell.Count, m_sellPrice);

            // Each warning is put in front of the message, so the final text reads rarity, level,
            // limit-break, then the confirmation; for example, with all three true it is RARE +
            // LEVEL + LIMITBREAK + CONFIRM.
            if (checkLimitbreak())
            {
                _strMessage = Master.StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS") + _strMessage;
            }

            if (checklevel())
            {
                _strMessage = Master.StringAccessor.Get("SELL_LEVEL_FRAGMENTS") + _strMessage;
            }

            if (checkRarity())
            {
                _strMessage = Master.StringAccessor.Get("SELL_RARE_FRAGMENTS") + _strMessage;
            }

            // The Yes button is gathered into a list and passed to SetActiveCheckBox together with
            // the SELL_CHECKBOX label.
            List<Button> _yes = new List<Button>();
            _dialog.AddButton(Master.StringAccessor.Get("DIALOG_NO"));
            _dialog.SetMessage(_strMessage);
            _yes.Add(_dialog.AddButton(Master.StringAccessor.Get("DIALOG_YES"), () =>
            {
                // The request sends the serial list built when the sell button was pressed.
                GameRequest.Fragments.Sell(_listSell, sellEndCallback, null, Close);
            }));

            _dialog.SetActiveCheckBox(_yes, Master.StringAccessor.Get("SELL_CHECKBOX"));
        }
        else
        {
            string _strMessage = Master.StringAccessor.GetFormat("FRAGMENTS_SELL_CONFIRM", _listSell.Count, m_sellPrice);
            _dialog.SetMessage(_strMessage);
            _dialog.AddButtonSetYesNo(() =>
            {
                GameRequest.Fragments.Sell(_listSell, sellEndCallback, null, Close);
            });
        }
        SoundPlayer.PlaySe("SD_MODE_SELECT");
    }

    private void sellEndCallback(RequestParameter _parameter)
    {
        // On an error response only an error dialog is shown; selections, totals and the list are
        // left as they were.
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            //エラー
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK();
            return;
        }

        // リセット
        ResetSellList();
        m_buttonSell.interactable = false;
        m_sellPrice = 0;
        m_sellCnt = 0;
        m_priceText.text = m_sellPrice.ToString();

        // mpマジック更新
        HeaderStatus.SyncUserParameter();

        // リストを一回消す
        foreach (Transform n in m_rectTransformThumbList)
        {
            Destroy(n.gameObject);
        }

        m_thumbList = null;
        // サムネを新しく作って持ってくる
        initThumbnailList(m_rectTransformThumbList);

        Hashtable _response = _parameter.Response;
        if (_response.ContainsKey("result") && _response["result"] is IDictionary)
        {
            Hashtable _result = new Hashtable((IDictionary)_response["result"]);
            if (_result.ContainsKey("get_magica"))
            {
                // The value is turned into a string and then parsed; for example, 150 becomes
                // "150" and then 150u.
                uint _get_magica = uint.Parse(_result["get_magica"] + "");

                // フラグメント通知
                SingletonBehaviour<GameNotification>.Instance.Request(Master.StringAccessor.GetFormat("SELL_RESULT", _get_magica), false);
            }
        }
    }

    /// <summary>
    /// Pushes the "FragmentsDetials" scene with the cached data for the serial, waits for that
    /// coroutine and for its callback to set bOk, then waits one more frame.
    /// </summary>
    private IEnumerator CallFragmentDetail(ulong serial)
    {
        bool bOk = false;

        Hashtable sceneArg = new Hashtable();
        var fragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(serial);
        sceneArg["fragmentsData"] = fragmentsData;
        Coroutine coEventDetail = StartCoroutine(co_scene_stack(
            "FragmentsDetials",
            sceneArg,
            (SceneFlowBase.UserData ud) =>  
            {
                bOk = true;
            }
        ));

        yield return coEventDetail;

        yield return new WaitWhile(() => !bOk);

        yield return null;
    }
}
