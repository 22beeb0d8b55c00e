/*
 * Runs the exchange shop scene. Start labels the four tabs and hides the node template.
 * updateExchangeList then fetches the merchandise list and flattens every layout's item_list into
 * ExchangeParam records. initSellList rebuilds one ShopChangeNode per record, and SwitchSellList
 * shows only the current layout. CallCoDialog starts a confirmation or quantity dialog that Update
 * advances by hand. A successful purchase reaches ExecCallback, which syncs the header, shows a
 * notification and sets a flag so the next Update reloads the list.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Nodes and tabs receive this base type in their Init calls. Its two virtual hooks are empty here
/// and overridden by ShopChange.
/// </summary>
public class ShopChangeBase : MyPageSceneBase
{
    /// <summary>
    /// One purchasable entry from the server. A field whose key is missing keeps its default, so
    /// num stays 1 and isLimit stays true.
    /// </summary>
    public class ExchangeParam
    {
        public uint                 layout_id;
        /// <summary>
        /// The merchandise id from the "id" key. Purchase is sent this value, not id, which holds
        /// "item_id".
        /// </summary>
        public uint                 idx;
        public QmaEnums.ItemCategory   itemCategory;
        public uint                 id;
        public uint                 num				= 1;
        public uint					cost;
        public uint					costType;

        public bool					isLimit				= true;
        public int					limitType;
        public int					limitNum;

        public int					remainCount;

        public System.DateTime		startTime;
        public System.DateTime		endTime;

        public RewardExParam        exParam;
    }

    /// <summary>
    /// initSellList builds a single instance and passes the same object to every node.
    /// </summary>
    public class CostParam
    {
        public Sprite				spriteIcon;
        public string				unitName;
    }

    [SerializeField][ObjNullChecker.NotNull][Header("GameObject")]
    protected ShopChangeNode        m_nodeItem;
    [SerializeField][ObjNullChecker.NotNull]
    protected Transform             m_transformNodeRoot;

    /// <summary>
    /// After initSellList, m_listNodeItem holds one node per record of m_listExchange, in the same
    /// order.
    /// </summary>
    protected List<ShopChangeNode>  m_listNodeItem = new List<ShopChangeNode>();
    protected List<ExchangeParam>   m_listExchange = new List<ExchangeParam>();

    public virtual void SwitchSellList(uint no)
    {

    }

    public virtual void CallCoDialog(ExchangeParam param)
    {
    }
}

public class ShopChange : ShopChangeBase
{

    /// <summary>
    /// Lets another scene pick the layout that opens. Start copies a non-zero value into
    /// m_dispLayout and then clears it, so it applies to one opening only.
    /// </summary>
    public static uint forcusdispLayout { get; set; }

    [SerializeField][ObjNullChecker.NotNull]
    ShopChangeTab           m_shopTab1;
    [SerializeField][ObjNullChecker.NotNull]
    ShopChangeTab           m_shopTab2;
    [SerializeField][ObjNullChecker.NotNull]
    ShopChangeTab           m_shopTab3;
    [SerializeField][ObjNullChecker.NotNull]
    ShopChangeTab           m_shopTab4;

    [SerializeField][ObjNullChecker.NotNull]
    TextMeshProUGUI         m_textNone;

    List<ShopChangeTab>		m_listShopTab	= new List<ShopChangeTab>();
    /// <summary>
    /// updateExchangeList sets this to midnight at the start of the next server day.
    /// </summary>
    System.DateTime			m_endTime		= new System.DateTime(0);

    /// <summary>
    /// CoDialog builds this text just before a purchase is sent, and ExecCallback shows it when the
    /// purchase succeeds.
    /// </summary>
    string					m_result;

    /// <summary>
    /// The layout currently shown. A value of 0 means none has been chosen yet, and initSellList
    /// then picks one.
    /// </summary>
    uint					m_dispLayout;
    /// <summary>
    /// Set by ExecCallback and read by Update, so the reload starts on a later frame instead of
    /// inside the response callback.
    /// </summary>
    bool					m_flagUpdateList;

    /// <summary>
    /// Non-null while a dialog coroutine is running. Update advances it one step per frame.
    /// </summary>
    IEnumerator				m_coDialog;

    IEnumerator updateExchangeList()
    {
        ResponseCallback responseCallBack = new ResponseCallback();

        GameRequest.Shop.MerchandiseList(0, responseCallBack.Callback, null, responseCallBack.CloseCallback);

        yield return responseCallBack.CoWaitForFinish();

        // On error, the old m_listExchange and nodes stay as they are, because the list is cleared
        // only further down.
        if (responseCallBack.isError)
        {
            yield return responseCallBack.CoErrorDialog();
            yield break;
        }

        System.DateTime nowTime = ServerTime.GetDateTime;
        // Example: a server time of 23:30 moves to 23:30 on the next day. The format string's
        // literal zeros then make it parse back as 00:00 of that day.
        nowTime = nowTime.AddDays(1.0);
        m_endTime = System.DateTime.Parse(nowTime.ToString("yyyy/MM/dd 00:00:00"));

        m_listExchange.Clear();
        // Expects "shop/refresh" to be a list of layout dictionaries, each holding a layout_id and
        // an item_list of merchandise dictionaries.
        var listShopLayout = Utils
            .FindDictionaryValueNested(responseCallBack.responseResult, "shop/refresh", false)
            as System.Collections.IList;

        if (null != listShopLayout)
        {
            foreach (var resultShopItem in listShopLayout)
            {
                var shopLayoutDict = resultShopItem as System.Collections.Generic.Dictionary<string, object>;
                uint layout_id = 0;

                // A layout without layout_id or item_list contributes no records.
                if (shopLayoutDict.ContainsKey("layout_id"))
                {
                    // Appending string.Empty turns the boxed value into text first, so numbers and
                    // numeric strings parse alike. Every field below uses the same pattern.
                    layout_id = uint.Parse(shopLayoutDict["layout_id"] + string.Empty);
                    if (shopLayoutDict.ContainsKey("item_list"))
                    {
                        var listShopItem = shopLayoutDict["item_list"] as System.Collections.IList;

                        if (listShopItem != null)
                        {
                            foreach (var resultMerchandiseInfo in listShopItem)
                            {
                                var exchangeParam = new ExchangeParam();
                                var merchandiseDict = resultMerchandiseInfo as System.Collections.Generic.Dictionary<string, object>;


                                exchangeParam.layout_id				= layout_id;
                                exchangeParam.exParam				= null;

                                if ( merchandiseDict.ContainsKey("category") ) {
                                    exchangeParam.itemCategory		= (QmaEnums.ItemCategory)int.Parse( merchandiseDict["category"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("id"))
                                {
                                    exchangeParam.idx				= uint.Parse(merchandiseDict["id"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("item_id"))
                                {
                                    exchangeParam.id				= uint.Parse(merchandiseDict["item_id"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("num"))
                                {
                                    exchangeParam.num				= uint.Parse(merchandiseDict["num"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("cost_type"))
                                {
                                    exchangeParam.costType			= uint.Parse(merchandiseDict["cost_type"] + string.Empty);
                                }
								if (merchandiseDict.ContainsKey("cost"))
								{
									exchangeParam.cost				= uint.Parse(merchandiseDict["cost"] + string.Empty);
								}

                                if (merchandiseDict.ContainsKey("is_limit"))
                                {
                                    exchangeParam.isLimit			= bool.Parse(merchandiseDict["is_limit"]+string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("limit_type"))
                                {
                                    exchangeParam.limitType			= int.Parse(merchandiseDict["limit_type"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("limit_num"))
                                {
                                    exchangeParam.limitNum			= int.Parse(merchandiseDict["limit_num"] + string.Empty);
                                }
                                if (merchandiseDict.ContainsKey("remain_count"))
                                {
                                    exchangeParam.remainCount		= int.Parse(merchandiseDict["remain_count"] + string.Empty);
                                }

                                if (merchandiseDict.ContainsKey("start_time"))
                                {
                                    exchangeParam.startTime			= System.DateTime.Parse(merchandiseDict["start_time"].ToString());
                                }
                                if (merchandiseDict.ContainsKey("end_time"))
                                {
                                    exchangeParam.endTime			= System.DateTime.Parse(merchandiseDict["end_time"].ToString());
                                }

                                m_listExchange.Add(exchangeParam);
                            }
                        }
                    }
                }
            }
        }

        // Runs even when no layouts came back, so the old nodes are still removed and the
        // empty-list message can appear.
        initSellList();
        yield return null;
    }

    void OnExitButtonPush()
    {
        Exit();
    }

    IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false);
        yield return ScreenInfo.WaitWipe();
    }

    void Awake()
    {
        // Registered as the pre-exit step. It wipes the screen to black and waits for the wipe to
        // finish.
        CoPreExitUserProcess = CoFadeOut();
        SetBackButtonEvent(OnExitButtonPush);
        base.Awake();
    }

    protected override System.Collections.IEnumerator Start()
    {
        if ( 0 != forcusdispLayout ) {
            m_dispLayout		= forcusdispLayout;
            forcusdispLayout	= 0;
        }

        m_listShopTab.Add(m_shopTab1);
        m_listShopTab.Add(m_shopTab2);
        m_listShopTab.Add(m_shopTab3);
        m_listShopTab.Add(m_shopTab4);

        // Tabs are labelled by position, from SHOP_TAB_1 for the first to SHOP_TAB_4 for the
        // fourth. SwitchSellList uses the same 1-based positions.
        var idx = 1;
        foreach (var shopSwitch in m_listShopTab)
        {
            var key = "SHOP_TAB_" + idx;
            shopSwitch.Init(this, Master.StringAccessor.Get(key));
            idx++;
        }

        //ListItemのテンプレになるObj;
        m_nodeItem.gameObject.SetActive(false);

        // The list is built before WipeOut, so the screen is revealed with the nodes already in
        // place.
        yield return this.updateExchangeList();

        ScreenInfo.WipeOut();
        yield return ScreenInfo.WaitWipe();

        yield return base.Start();
    }

    protected override void Update()
    {
        if (m_flagUpdateList)
        {
            StartCoroutine(updateExchangeList());
            m_flagUpdateList = false;
        }

        // Each Update advances the dialog by one step, so a yielded WaitForEndOfFrame is not
        // waited on. The field is cleared once the coroutine ends.
        if ( null != m_coDialog
             && !m_coDialog.MoveNext()
            )
        {
            m_coDialog = null;
        }

        base.Update();
    }

    void initSellList()
    {
        // Each node receives the user's Magica value as read here at rebuild time.
        QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();

        //一度生成済みのものは削除して作りなおす（ロードし直すため）
        if ( 0<m_listNodeItem.Count )
        {
            foreach ( var node in m_listNodeItem )
            {
                GameObject.Destroy(node.gameObject);
            }
        }
        m_listNodeItem.Clear();

        //ListItemのテンプレなので、
        //ここでActiveにしないと生成がおかしくなる。
        m_nodeItem.gameObject.SetActive(true);

        var shopChange = this;
        var costParam = new CostParam();
        costParam.spriteIcon    = null;
        costParam.unitName      = "マジカ";

        foreach ( var paramItem in m_listExchange )
        {
            // Copies the template while it is active. CoDialog later uses the template's
            // m_thumbPos for thumbnails.
            var insimage = GameObject.Instantiate(m_nodeItem.gameObject);

            insimage.transform.SetParent(
                m_transformNodeRoot,
                false
            );

            var node = insimage.GetComponent<ShopChangeNode>();
            node.Init(shopChange, userData.Magica, paramItem, costParam);
            m_listNodeItem.Add(node);
        }

        m_nodeItem.gameObject.SetActive(false);

        
        // Picks the smallest layout id among buyable nodes, starting from 4. With buyable nodes in
        // layouts 3 and 2 the result is 2. With no buyable node, or only ids of 4 and above, it
        // stays 4.
        if ( 0 == m_dispLayout )
        {
            m_dispLayout = 4;
            foreach ( var node in m_listNodeItem )
            {
                if (
                    node.GetBuyEnable()
                    &&
                    m_dispLayout > node.GetLayoutId()
                )
                {
                    m_dispLayout = node.GetLayoutId();
                }
            }
        }

        SwitchSellList( m_dispLayout );
    }


    /// <summary>
    /// Each node decides its own visibility and reports whether it is shown. The count of shown
    /// nodes decides whether the empty-list message appears.
    /// </summary>
    public override void SwitchSellList( uint no )
    {
        m_dispLayout			= no;
        var dispCnt				= 0;
        foreach ( var node in m_listNodeItem )
        {
            if ( node.SetActive2( m_dispLayout ) )
                ++dispCnt;
        }

        foreach ( var node in m_listNodeItem )
        {
            // Called on every node in m_listNodeItem order, whether or not SetActive2 showed it.
            node.SetOrderLast();
        }

        // The tab at the 1-based position equal to no gets SetActive(false), and the others get
        // true. For no = 2, tabs 1, 3 and 4 get true. For a layout outside 1..4, all four get
        // true.
        var idx = 1;
        foreach (var shopSwitch in m_listShopTab)
        {
            if (idx != no)
            {
                shopSwitch.SetActive(true);
            }
            else
            {
                shopSwitch.SetActive(false);
            }
            idx++;

        }

        if ( 0 < dispCnt ) {
            m_textNone.gameObject.SetActive( false );
        }
        else {
            m_textNone.gameObject.SetActive( true );
        }
    }

    void ExecCallback(RequestParameter _parameter)
    {
        // On error, a dialog with an OK button that exits the scene is shown, and neither the
        // header nor the list is refreshed.
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
            dialog.AddButtonSetOK(
				() => {
					Exit();
				}
			);
            return;
        }

        HeaderStatus.SyncUserParameter();

        // CoDialog built m_result just before calling Purchase, so it names the item and amount of
        // this purchase.
        SingletonBehaviour<GameNotification>.Instance.Request(m_result, false, false);

		m_flagUpdateList = true;
    }

    IEnumerator CoDialog(ExchangeParam param)
    {
        var userData = ResponseCacheBase<UserDataCache>.Instance.Get();

        // Item-category goods open a number dialog built from the item's master data, with
        // limitNum among its arguments. Other categories get a Yes/No confirmation for exactly one
        // unit, shown with a reward thumbnail.
        if ( param.itemCategory == QmaEnums.ItemCategory.Item )
        {
            var itemDetail = Master.ItemAccessor.Find(param.id);
            SingletonBehaviour<DialogNumber>.Instance.CreateFromDetail(
                itemDetail,
                1,
                0,
                (uint)param.limitNum,
                (isClose, cnt) => {
                    // Purchase is sent only when the dialog was not closed, with the chosen count
                    // and the merchandise idx.
                    if (!isClose)
                    {
                        m_result = string.Format(
                            Master.StringAccessor.Get("SHOP_RESULT_CHANGE"),
                            itemDetail.name,
                            cnt
                        );
                        GameRequest.Shop.Purchase(
                            param.idx,
                            cnt,
                            ExecCallback,
                            null,
                            _parameter =>
                            {
                                Exit();
                            }
                            );
                    }
                }
            );
        }
        else
        {
            var textSentence = Master.StringAccessor.Get("SHOP_CONFIRM");
            Dialog dialog = Dialog.Create(this.gameObject);
            dialog.SetTitle(Dialog.Title.Confirm);
            dialog.SetMessage(textSentence);
            dialog.AddButtonSetYesNo();

            //アイテム情報の表示
            var thumb = Thumbnail.Factory.CreateRewardThumbnail(
                m_nodeItem.m_thumbPos, param.itemCategory, param.id, 0, param.num,
                false, true, param.exParam
            );
            dialog.AddUserContentsForThumbnail(thumb);

            while (!dialog.IsSelected())
            {
                yield return new WaitForEndOfFrame();
            }

            // Any answer other than Yes ends the coroutine without sending a request.
            if (Dialog.Button.Yes == dialog.GetSelectedButton())
            {
                // The name comes from the thumbnail built above. The amount is fixed at 1,
                // matching the quantity sent to Purchase.
                m_result = string.Format(
                    Master.StringAccessor.Get("SHOP_RESULT_CHANGE"),
                    thumb.thumbnailName,
                    1
                    );
                GameRequest.Shop.Purchase(
                    param.idx,
                    1,
                    ExecCallback,
                    null,
                    _parameter =>
                    {
                        Exit();
                    }
                    );
            }
        }

        // In the Item branch nothing above waits, so the coroutine ends within a couple of Updates
        // whether or not the number dialog is still open.
        yield return null;
    }

    /// <summary>
    /// The sound plays on every call. A call made while a dialog coroutine is still running starts
    /// nothing new.
    /// </summary>
    public override void CallCoDialog(ExchangeParam param)
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        if ( null == m_coDialog )
        {
            m_coDialog = CoDialog(param);
        }
    }
}
