/*
 * Runs the gem purchase scene. `Start` fetches the server's purchase list, and
 * `getPurchasesCallback` turns it into `PurchaseInfo` entries sorted by priority. It then asks
 * `QMAInApp` for store product details, which `getItemDetailCallback` merges by product id before
 * `makeList` syncs the item buttons. The first pass also checks for unfinished store transactions,
 * and that check fetches the list again with the check off. `unFinishedFlg` blocks `Exit` and item
 * taps until this is done, and `buyItem` blocks overlapping purchases until `buyEndCallback`
 * fetches the list once more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Master;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopGem : MyPageSceneBase
{
    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("GameObject")]
    private GameObject itemBase;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject stoneInfoObject;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button stoneInfo;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject useRuleObject;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button useRule;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject tokuteishouObject;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button tokuteishou;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button buyHistory;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private ShopGemHistory gemHistory;

    /// <summary>
    /// One sellable product, combining the server row, the master purchase detail and later the
    /// store's product data.
    /// </summary>
    private class PurchaseInfo
    {
        public QmaTableTypes.PurchasesDetail Detail = new QmaTableTypes.PurchasesDetail();
        public string Name = string.Empty;
        public string Description = string.Empty;
        public PribeDex.ProductInfo ProductInfo = null;
        public string ProductId = string.Empty;
        public float Price = 0.0f;
        public string DisplayPrice = string.Empty;
        public int RestNum = 0;
        public DateTime StartTime = DateTime.Now;
        public DateTime EndTime = DateTime.Now;
        public string ImageName = string.Empty;

        public PurchaseInfo()
        {
        }

        public PurchaseInfo(Dictionary<string, object> _data)
        {
            // Each value is joined with `string.Empty` to turn the object into a string. A missing
            // key throws `KeyNotFoundException`, and non-numeric text makes `uint.Parse` or
            // `int.Parse` throw.
            Detail = PurchasesAccessor.Find(uint.Parse(_data["purchase_id"] + string.Empty));
            Name = _data["name"] + string.Empty;
            Description = _data["description"] + string.Empty;
            ProductInfo = null;
            ProductId = _data["product_id"] + string.Empty;
            // This master price, and a display price such as "120" made from it, remain only until
            // `getItemDetailCallback` replaces them with the store's values.
            Price = (float)Detail.price;
            DisplayPrice = Price + string.Empty;
            RestNum = int.Parse(_data["rest_num"] + string.Empty);
            // Both times must match "yyyy-MM-dd HH:mm:ss" exactly, or `ParseExact` throws
            // `FormatException`.
            StartTime = DateTime.ParseExact((_data["start_time"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
            EndTime = DateTime.ParseExact((_data["end_time"] + string.Empty), "yyyy-MM-dd HH:mm:ss", null);
            ImageName = _data["thumbnail"] + string.Empty;
        }
    }

    List<PurchaseInfo> itemList;
    /// <summary>
    /// Starts true so that `Exit` and item taps are ignored until the unfinished-transaction check
    /// or an error path clears it.
    /// </summary>
    bool unFinishedFlg = true;
    bool buyItem;

    /// <summary>
    /// 終了処理
    /// </summary>
    public override void Exit()
    {
        // While loading is unfinished, `Exit` does nothing; every error path clears the flag
        // before calling it.
        if (this.unFinishedFlg)
            return;

        base.Exit();
    }

    /// <summary>
    /// Pidチェックエラー終了
    /// </summary>
    private void close(RequestParameter _parameter)
    {
    }

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        base.Awake();
    }

    protected override IEnumerator Start()
    {
        //ボタンイベント登録
        stoneInfo.onClick.AddListener(this.onTapStoneInfo);
        useRule.onClick.AddListener(this.onTapUseRule);
        tokuteishou.onClick.AddListener(this.onTapTokuteishou);
        buyHistory.onClick.AddListener(this.onTapBuyHistory);

        itemBase.SetActive(false);

        // The button listeners and the hidden template are set before the base start and the wipe,
        // so they are ready before the screen appears.
        yield return base.Start();

        //タッチ防止とwipe
        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();


        //一度だけ呼ばれる追加シーンコールバック登録
        SingletonBehaviour<QMAInApp>.Instance.AddSubSceneFunc = AddSubScene;

        //課金可能チェック
        bool ret = SingletonBehaviour<QMAInApp>.Instance.CanMakePayment(
            delegate ()
            {
                //課金不可能なら終了
                this.unFinishedFlg = false;
                this.Exit();
            });

        //ダイアログを出したので止める
        if (ret == false)
        {
            // No purchase list is requested in this case; clearing the flag lets an `Exit` from
            // the delegate above go through.
            this.unFinishedFlg = false;
            yield break;
        }

        //リスト初期化
        this.itemList = new List<PurchaseInfo>();
        // Only the first fetch passes true for `checkUnFinished`; the later fetches pass false, so
        // the unfinished check runs once.
        this.buyItem = false;
        this.unFinishedFlg = true;

        bool checkUnFinished = true;

        //購入チェック
        RequestDelegate callback = delegate (RequestParameter _parameter)
        {
            getPurchasesCallback(_parameter, checkUnFinished);
        };




        //購入チェック
        GameRequest.Billing.GetPurchases(
            callback
            , null
            , this.close
        );
    }

    /// <summary>
    /// Fills `_pids` with product ids in server order, before sorting. A response without "result"
    /// or "purchases" yields an empty list and adds no ids.
    /// </summary>
    private List<PurchaseInfo> getItemList(RequestParameter _parameter, List<string> _pids)
    {
        List<PurchaseInfo> purchasesInfoList = new List<PurchaseInfo>();

        if (_parameter.Response.ContainsKey("result"))
        {
            Hashtable result = new Hashtable(_parameter.Response["result"] as Dictionary<string, object>);

            if (result.ContainsKey("purchases"))
            {
                IList purchasesList = result["purchases"] as IList;

                for (int i = 0; i < purchasesList.Count; i++)
                {
                    Dictionary<string, object> data = purchasesList[i] as Dictionary<string, object>;

                    PurchaseInfo info = new PurchaseInfo(data);

                    purchasesInfoList.Add(info);
                    _pids.Add(info.ProductId);
                }

                // Sorts ascending by master priority; for example, priorities 3, 1 and 2 become 1,
                // 2 and 3. `List.Sort` is not stable, so equal priorities may change places.
                purchasesInfoList.Sort((PurchaseInfo l, PurchaseInfo r) =>
                {
                    if (l.Detail.priority < r.Detail.priority)
                        return -1;
                    else if (l.Detail.priority > r.Detail.priority)
                        return 1;

                    return 0;
                });
            }
        }

        return purchasesInfoList;
    }

    private void getPurchasesCallback(RequestParameter _parameter, bool _checkUnFinished)
    {
        // A server error ends the scene after the OK button; the flag is cleared first so `Exit`
        // is not ignored.
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            this.unFinishedFlg = false;

            Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
            dialog.AddButtonSetOK(
                delegate ()
                {
                    this.Exit();
                });

            return;
        }

        bool visible = false;

        if (_parameter.Response.ContainsKey("result"))
        {
            Hashtable result = new Hashtable(_parameter.Response["result"] as Dictionary<string, object>);

            if (result.ContainsKey("is_enabled"))
            {
                // `Boolean.Parse` accepts "True" or "true". A missing "result" or "is_enabled"
                // leaves visible false, which shows the store-closed message below.
                visible = Boolean.Parse((result["is_enabled"]) + string.Empty);
            }
        }

        if (visible == false)
        {
            this.unFinishedFlg = false;

            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetTitle(string.Empty);
            dialog.SetMessage(Master.StringAccessor.Get("INAPP_CANNOT_OPEN_STORE_APP"));

            dialog.AddButtonSetOK(
                delegate ()
                {
                    this.Exit();
                });

            return;
        }

        //念のためのクリア
        List<string> pids = new List<string>();
        this.itemList.Clear();

        //商品リスト作成
        this.itemList = getItemList(_parameter, pids);

        // BaseUnityの商品情報取得
        SingletonBehaviour<QMAInApp>.Instance.GetItemDetails(
            pids
            , delegate (PribeDex.Result _result, List<PribeDex.ProductInfo> _details)
            {
                getItemDetailCallback(_result, _details, _checkUnFinished);
            });
    }

    /// <summary>
    /// A failed store query, or one with no products, closes the scene after a message.
    /// </summary>
    private void getItemDetailCallback(PribeDex.Result _result, List<PribeDex.ProductInfo> _details, bool _checkUnFinished)
    {
        if (_result.isSuccess() == false || _details.Count <= 0)
        {
            this.unFinishedFlg = false;

            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetMessage(Master.StringAccessor.Get("INAPP_GETITEM_FAILED"));
            dialog.AddButtonSetOK(this.Exit);

            return;
        }

        //商品情報反映
        for (int i = 0; i < _details.Count; ++i)
        {
            PribeDex.ProductInfo info = _details[i];

            // Each store product is matched against every entry with the same product id. Entries
            // with no match keep the master price and a null `ProductInfo`.
            for (int j = 0; j < this.itemList.Count; ++j)
            {
                PurchaseInfo purchaseInfo = this.itemList[j];

                if (purchaseInfo.ProductId != info.productId)
                    continue;

                purchaseInfo.Price = info.price;
                purchaseInfo.DisplayPrice = info.displayedPrice;
                purchaseInfo.ProductInfo = info;
            }
        }

        //リスト作成
        this.makeList(this.itemList);

        //未確認購入チェック
        if (_checkUnFinished)
        {
            // On the first pass `unFinishedFlg` is still true here, so items stay untappable until
            // `checkUnFinishedCallback` clears it. The coroutine is started by name, so the string
            // must match the method name.
            StartCoroutine("startCheckUnFinished");
        }
    }

    private IEnumerator startCheckUnFinished()
    {
        // Waits one frame before collecting ids and starting the check.
        yield return null;

        List<string> pids = new List<string>();

        for (int i = 0; i < itemList.Count; i++)
        {
            pids.Add(this.itemList[i].ProductId);
        }

        // The ids follow the sorted item list.
        SingletonBehaviour<QMAInApp>.Instance.CheckUnFinished(
            delegate (QMAInApp.QMAInAppInfo _info)
            {
                checkUnFinishedCallback(_info, pids);
            });
    }

    private void checkUnFinishedCallback(QMAInApp.QMAInAppInfo _info, List<string> _pids)
    {
        //問答無用で終了のチェック
        if (_info.ForceExit)
            return;

        // A forced exit returns above with the flag still set, which leaves items untappable and
        // `Exit` blocked. Every other outcome clears it here.
        this.unFinishedFlg = false;

        //戻ったフラグのチェック
        if (_info.IsBack)
        {
            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetMessage(_info.BackMessage);
            dialog.AddButtonSetOK(this.Exit);

            return;
        }

        // After the unfinished check, the list is fetched again without a further check, so the
        // buttons show the latest stock.
        bool checkUnFinished = false;

        //未処理のものを処理後に決済リストを再度取得
        GameRequest.Billing.GetPurchases(
            delegate (RequestParameter _parameter)
            {
                getPurchasesCallback(_parameter, checkUnFinished);
            }
            , null
            , this.close
        );
    }

    /// <summary>
    /// Finds an existing item button among the template's siblings by name. It relies on `makeList`
    /// naming each clone after its product id, and returns null when none match.
    /// </summary>
    private GameObject findItemButton(string _productId)
    {
        GameObject find = null;

        Transform parent = itemBase.transform.parent;

        foreach (Transform child in parent)
        {
            string name = child.gameObject.name;

            if (name != _productId)
                continue;

            find = child.gameObject;
            break;
        }

        return find;
    }

    private void makeList(List<PurchaseInfo> _list)
    {
        // Stale children are collected first and destroyed after the loop, so the child list is
        // not changed while it is being enumerated.
        List<GameObject> deleteObjects = new List<GameObject>();
        Transform parent = itemBase.transform.parent;

        // Keeps the template, the three fixed buttons and any child whose name matches a product
        // id in the list; every other child is removed.
        foreach (Transform child in parent)
        {
            //ベースのオブジェクトはそのまま
            if (itemBase.GetInstanceID() == child.gameObject.GetInstanceID())
                continue;

            //石情報ボタンはそのまま
            if (stoneInfoObject.GetInstanceID() == child.gameObject.GetInstanceID())
                continue;
            //使用規約ボタンはそのまま
            if (useRuleObject.GetInstanceID() == child.gameObject.GetInstanceID())
                continue;
            //特定商取引法に基づく表記ボタンはそのまま
            if (tokuteishouObject.GetInstanceID() == child.gameObject.GetInstanceID())
                continue;

            string name = child.gameObject.name;
            bool isFind = false;

            for (int i = 0; i < _list.Count; i++)
            {
                PurchaseInfo purchaseInfo = _list[i];

                if (purchaseInfo.ProductId != name)
                    continue;

                isFind = true;
                break;
            }

            //なくなったので削除
            if (isFind == false)
            {
                deleteObjects.Add(child.gameObject);
                continue;
            }
        }

        for (int i = 0; i < deleteObjects.Count; i++)
        {
            GameObject.DestroyObject(deleteObjects[i]);
        }

        deleteObjects.Clear();

        for (int i = 0; i < _list.Count; i++)
        {
            PurchaseInfo purchaseInfo = _list[i];

            //消費、もしくは無期限限定アイテムで在庫が無い場合は表示しない
            if ((QmaEnums.Billing)purchaseInfo.Detail.kind != QmaEnums.Billing.PurchaseKindLimited)
            {
                // Non-limited products with no stock left get no button; limited products always
                // show.
                if (purchaseInfo.RestNum <= 0)
                    continue;
            }

            GameObject item = findItemButton(purchaseInfo.ProductId);

            if (item == null)
            {
                // New buttons are clones of the hidden template, placed under the same parent and
                // named after the product id so `findItemButton` finds them next time.
                item = GameObject.Instantiate<GameObject>(itemBase, itemBase.transform.parent);
                item.transform.name = item.name = purchaseInfo.ProductId;
                item.SetActive(true);
            }

            ShopItemButton button = item.GetComponent<ShopItemButton>();

            button.SetTitle(purchaseInfo.Detail.kind, purchaseInfo.Name);
            button.SetExplain(purchaseInfo.Detail.kind, purchaseInfo.Description);
            button.SetEndTime(purchaseInfo.Detail.kind, purchaseInfo.EndTime);
            button.SetRestnum(purchaseInfo.Detail.kind, purchaseInfo.RestNum);
            button.SetImage(purchaseInfo.ImageName);

            // Shows the store's price text once merged; otherwise it shows the master price.
            button.itemPrice.text = purchaseInfo.DisplayPrice;

            // Existing listeners are removed first, so a reused button keeps one handler after
            // each refresh.
            button.button.onClick.RemoveAllListeners();
            button.button.onClick.AddListener(
                delegate ()
                {
                    // `purchaseInfo` is declared inside the loop, so each button captures its own
                    // entry.
                    this.onTapItem(purchaseInfo);
                });
        }
        //最後に移動
        {
            // The three fixed buttons end up after all items, in this order: stone info, usage
            // rules, then `tokuteishou`.
            stoneInfoObject.transform.SetAsLastSibling();
            useRuleObject.transform.SetAsLastSibling();
            tokuteishouObject.transform.SetAsLastSibling();
        }
    }
    /// <summary>
    /// 石情報ボタンタッチ時のコールバック
    /// </summary>
    private void onTapStoneInfo()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        var dialog = Dialog.CreateWithoutCanvas();
        dialog.SetTitle(Master.StringAccessor.Get("STONE_INFOMATION_TITLE"));
        var cache = ResponseCacheBase<UserDataCache>.Instance.Get();
        // The message is formatted with the purchased and free stone counts from the cached user
        // data.
        dialog.SetMessage(Master.StringAccessor.GetFormat("STONE_INFOMATION_BODY", cache.StoneBuy, cache.StoneFree));
        dialog.AddButtonSetOK();
    }
    /// <summary>
    /// 石使用規約ボタンタッチ時のコールバック
    /// </summary>
    private void onTapUseRule()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // This link is built from a string-table key, whereas the `tokuteishou` button below opens
        // its string-table value directly.
        var uri = Utils.CombineUriFromStringTable("URL_OPTION_License2");
        SingletonBehaviour<WebviewManager>.Instance.Open(uri.ToString(), Master.StringAccessor.Get("WEBVIEW_TITLE_STONE_AGREEMENT"));
    }
    /// <summary>
    /// 特定商取引法に基づく表記ボタンタッチ時のコールバック
    /// </summary>
    private void onTapTokuteishou()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        var url = Master.StringAccessor.Get("URL_OPTION_License3");
        SingletonBehaviour<WebviewManager>.Instance.Open(url, Master.StringAccessor.Get("WEBVIEW_TITLE_TOKUTEI"));
    }
    /// <summary>
    /// 購入履歴ボタンタッチ時のコールバック
    /// </summary>
    private void onTapBuyHistory()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        gemHistory.Open();
    }

    private void onTapItem(PurchaseInfo _purchaseInfo)
    {
        //初期化中は購入操作不可
        if (this.unFinishedFlg)
            return;

        //購入中は購入操作不可
        if (this.buyItem)
            return;

        // Set before the confirm dialog, so a second tap while the dialog is open is ignored.
        // Choosing No clears it; after Yes it stays set until `buyEndCallback` runs.
        this.buyItem = true;

        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        string message = Master.StringAccessor.GetFormat("INAPP_CONFIRM_BUY", new object[] { _purchaseInfo.Name, _purchaseInfo.DisplayPrice });

        Dialog dialog = Dialog.CreateWithoutCanvas();
        dialog.SetMessage(message);
        // Buy receives the store price and `ProductInfo` if the merge found a match. `Exit` is
        // passed as the second callback.
        dialog.AddButtonSetYesNo(
            () =>
            {
                SingletonBehaviour<QMAInApp>.Instance.Buy(
                    _purchaseInfo.Detail.purchase_id
                    , _purchaseInfo.Price
                    , _purchaseInfo.ProductInfo
                    , this.buyEndCallback
                    , this.Exit);
            }
            , () =>
            {
                //キャンセル
                this.buyItem = false;
            }
        );
    }

    private void buyEndCallback(QMAInApp.QMAInAppInfo _info)
    {
        // Cleared before any other check, so even the forced-exit path leaves purchasing
        // unblocked.
        this.buyItem = false;

        //問答無用で終了のチェック
        if (_info.ForceExit)
            return;

        //戻ったフラグのチェック
        if (_info.IsBack)
        {
            Dialog dialog = Dialog.CreateWithoutCanvas();
            dialog.SetMessage(_info.BackMessage);
            dialog.AddButtonSetOK(this.Exit);

            return;
        }

        //購入リストを更新しておかないと、返金等されているはずなのにメッセージを表示してしまう
        HeaderStatus.SyncUserParameter();

        // The list fetched after a purchase skips the unfinished check and rebuilds the buttons
        // with the new stock.
        bool checkUnFinished = false;

        //購入リストを再度取得
        GameRequest.Billing.GetPurchases(
            delegate (RequestParameter _parameter)
            {
                getPurchasesCallback(_parameter, checkUnFinished);
            }
            , null
            , this.close
        );
    }
}
