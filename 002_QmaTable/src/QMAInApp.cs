/*
 * Runs Android in-app purchases: it checks that billing works, registers a purchase with the game
 * server, opens the store, then sends the receipt to the server and consumes the item. Before a
 * new purchase, Buy uses GetUnfinishedPurchase to find items still owned but not consumed. It
 * settles a pending copy of the same product through the checkUnfinished coroutine and sends the
 * JPY total of the others with the registration. Context between async steps travels in Hashtables
 * passed as request user data, and the completion table is polled each frame until a callback sets
 * "finished". Callers get the result as a QMAInAppInfo through EndCallback, mostly after the user
 * closes a dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// QMAインアプリ
/// </summary>
public class QMAInApp : SingletonBehaviour<QMAInApp>
{
	/// <summary>
	/// 商品情報
	/// </summary>
	public class ItemInfo
	{
		/// <summary>
		/// Purchase holds the PribeDex.Purchase from the inventory and is cast back when
		/// the item is consumed.
		/// </summary>
		public string ProductId = string.Empty;
		/// <summary>
		/// Price, Currency and DisplayPrice stay 0 or empty until getItemDetailCallback copies them
		/// from the product details with the same productId.
		/// </summary>
		public float Price;
		public string Currency = string.Empty;
		public string DisplayPrice = string.Empty;
		public object Purchase;
	}

	/// <summary>
	/// 購入処理の結果
	/// </summary>
	public class QMAInAppInfo
	{
		/// <summary>
		/// Set on failure paths; checkFinished sets it equal to ForceExit.
		/// </summary>
		public bool IsFailed;
		/// <summary>
		/// True when a server request is closed through closeCallback or completeCloseCallback;
		/// checkUnfinished stops working through the remaining items when it sees this.
		/// </summary>
		public bool ForceExit;
		/// <summary>
		/// IsBack and BackMessage are filled in checkUnfinished from the last FinishInfo whose
		/// IsBack was true.
		/// </summary>
		public bool IsBack;
		public string BackMessage = string.Empty;
	}

	/// <summary>
	/// 終了コールバック
	/// </summary>
	/// <param name="_info">結果</param>
	public delegate void EndCallback(QMAInAppInfo _info);

	/// <summary>
	/// 未完了リスト取得コールバック
	/// </summary>
	/// <param name="_faildMessage">失敗時のメッセージ</param>
	/// <param name="_list">未完了の商品リスト</param>
	public delegate void GetListCallback(string _faildMessage, List<ItemInfo> _list);

	/// <summary>
	/// サブシーンの追加処理
	/// </summary>
	/// <param name="sceneName">シーン名</param>
	/// <param name="sceneArg">シーン引数</param>
	/// <param name="onSceneEndCallback">シーン終了コールバック</param>
	public delegate void AddSubScene(string sceneName, object sceneArg = null, UnityAction<SceneFlowBase.UserData> onSceneEndCallback = null);
	/// <summary>
	/// サブシーンの追加クラス
	/// </summary>
	private AddSubScene addSubScene;

	/// <summary>
	/// サブシーンの追加をセットします
	/// </summary>
	public AddSubScene AddSubSceneFunc {
		// Must be set from outside for the age check to work; createRequireAgeWindow shows nothing
		// while it is null or its target object has been destroyed.
		set {
			addSubScene = value; 
		}
		get {
			return addSubScene;  
		}
	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	protected override void initialize()
	{
		base.initialize();
		InAppBilling.RunOnMainThread(initializeInApp);
	}

	/// <summary>
	/// インアプリ初期化
	/// </summary>
	void initializeInApp()
	{
	}

	/// <summary>
	/// インアプリが動作するかチェックする
	/// </summary>
	/// <returns>true実行可能／false実行不可</returns>
	bool canMakePayment()
	{
		bool result = false;

		// Used both by the dialog version below and by GetUnfinishedPurchase, which skips the
		// inventory query when this returns false.
		result = PribeDex.AndroidIAB.canMakePayment();

		return result;
	}

	/// <summary>
	/// インアプリが動作するかダイアログ付でチェックする
	/// </summary>
	/// <param name="_canNotOpen">実行不可時のコールバック</param>
	/// <returns>true実行可能／false実行不可</returns>
	public bool CanMakePayment(UnityAction _canNotOpen)
	{
		bool result = this.canMakePayment();

		string message = string.Empty;
		message = "INAPP_CANNOT_OPEN_STORE_ANDROID";		

		// On false the method returns at once; _canNotOpen runs later, only after the user presses
		// OK, and not at all when billing works.
		if (!result)
		{
			var dialog = Dialog.CreateWithoutCanvas();
			dialog.SetTitle( string.Empty );
			dialog.SetMessage( Master.StringAccessor.Get( message ) );
			dialog.AddButtonSetOK( () => {
				if (_canNotOpen != null)
				{
					_canNotOpen();
				}
			} );
		}

		return result;
	}

	/// <summary>
	/// 商品情報取得
	/// </summary>
	/// <param name="_pids">取得対象の商品情報です</param>
	/// <param name="_callback">商品情報取得の戻り値を受け取る
	/// 商品ID、価格、通貨単位(ISO-4217)、表示価格、コード内価格（可変小数点16桁）、通貨記号
	/// </param>
	public void GetItemDetails(List<string> _pids, PribeDex.IabDelegate.OnGetItemDetailsFinished _callback)
	{
		// The id list is turned into an array for getItemDetails; the details arrive later in
		// _callback.
		PribeDex.AndroidIAB.getItemDetails(_pids.ToArray(), _callback);
	}

	/// <summary>
	/// 商品購入
	/// </summary>
	/// <param name="_product">購入する商品</param>
	/// <param name="_nonce">ノンス</param>
	/// <param name="_callback">商品購入の戻り値を受け取る</param>
	public bool BuyItem(PribeDex.ProductInfo _product, string _nonce, PribeDex.IabDelegate.OnBuyFinishedDelegate _callback)
	{
		bool result = false;

		// True only means the store purchase was started; the outcome comes later through
		// _callback, and registEndCallback shows the cannot-open dialog when this is false.
		result = PribeDex.AndroidIAB.buyItem(_product, _nonce, _callback);

		return result;
	}

	/// <summary>
	/// アイテム情報を取得した後のコールバック
	/// </summary>
	/// <param name="result">結果</param>
	/// <param name="details">取得した商品情報</param>
	/// <param name="_unfinishedList">購入途中で終了している商品のリスト</param>
	/// <param name="_endCallback">終了コールバック</param>
	void getItemDetailCallback(PribeDex.Result result, List<PribeDex.ProductInfo> details, List<ItemInfo> _unfinishedList, GetListCallback _endCallback)
	{
		string faildMessage = string.Empty;
		List<ItemInfo> list = new List<ItemInfo>();

		// On failure the callback gets the message and an empty list, so the inventory entries
		// gathered so far are dropped.
		if (!result.isSuccess())
		{
			faildMessage = Master.StringAccessor.Get("INAPP_GETITEM_FAILED");
		}
		else
		{
			// The ItemInfo objects are shared with the caller's unfinishedList, so the prices
			// written below are seen there too.
			list.AddRange(_unfinishedList);

			// Matches by productId, and the first matching detail wins. Example: unfinished p1 and
			// p2 with details only for p1 at 120 JPY give p1 Price 120 and Currency JPY, while p2
			// keeps Price 0 and an empty Currency, so Buy later leaves p2 out of its JPY total.
			for (int i = 0; i < list.Count; i++)
			{
				for (int k = 0; k < details.Count; k++)
				{
					if (list[i].ProductId == details[k].productId)
					{
						list[i].Price = details[k].price;
						list[i].DisplayPrice = details[k].displayedPrice;
						list[i].Currency = details[k].currency;
						break;
					}
				}
			}
		}

		// When the receiver is a Unity object that has been destroyed, Target.Equals(null) is
		// true, so the callback is skipped once its owner is gone; the same guard recurs
		// throughout the class.
		if (_endCallback != null && _endCallback.Target.Equals(null) == false)
		{
			_endCallback(faildMessage, list);
		}
	}

	/// <summary>
	/// 購入途中で終了しているものを取得する
	/// </summary>
	/// <param name="_endCallback">未完了の商品リストを受け取るコールバック</param>
	public void GetUnfinishedPurchase(GetListCallback _endCallback)
	{
		// The list is filled inside the inventory callback and handed, possibly empty, to every
		// exit path.
		List<ItemInfo> unfinishedList = new List<ItemInfo>();

		// When billing is unavailable, the callback gets an empty list and no message.
		if (!this.canMakePayment() && _endCallback != null && _endCallback.Target.Equals(null) == false)
		{
			_endCallback(string.Empty, unfinishedList);
			return;
		}

		// Both catches handle exceptions thrown out of the getInventory call itself and report
		// INAPP_GET_UNFINISHED together with whatever the list holds.
		try
		{
			PribeDex.AndroidIAB.getInventory((result, purchases) =>
			{
				string faildMessage = string.Empty;

				// Each owned purchase becomes an ItemInfo with its price fields cleared. The raw
				// purchase is kept so it can be consumed later.
				if (result.isSuccess())
				{
					List<string> pidList = new List<string>();

					for (int i = 0; i < purchases.Count; i++)
					{
						PribeDex.Purchase info = purchases[i];

						ItemInfo item = new ItemInfo();
						item.ProductId = info.productId;
						item.Price = 0;
						item.Currency = string.Empty;
						item.DisplayPrice = string.Empty;
						item.Purchase = info;
						unfinishedList.Add(item);

						pidList.Add(item.ProductId);
					}

					// Prices are fetched only when something is owned; otherwise the empty list is
					// returned with no message.
					if (pidList.Count > 0)
					{
						this.GetItemDetails(pidList, (_result, _details) =>
						{
							this.getItemDetailCallback(_result, _details, unfinishedList, _endCallback);
						});
					}
					else
					{
						if (_endCallback != null && _endCallback.Target.Equals(null) == false)
						{
							_endCallback(faildMessage, unfinishedList);
						}
					}
				}
				else
				{
					// A failed inventory query gives the message and an empty list.
					faildMessage = Master.StringAccessor.Get("INAPP_GET_UNFINISHED");

					if (_endCallback != null && _endCallback.Target.Equals(null) == false)
					{
						_endCallback(faildMessage, unfinishedList);
					}
				}
			});
		}
		catch (UnityEngine.AndroidJavaException)
		{
			
			string faildMessage = Master.StringAccessor.Get("INAPP_GET_UNFINISHED");

			if (_endCallback != null && _endCallback.Target.Equals(null) == false)
			{
				_endCallback(faildMessage, unfinishedList);
			}
		}
		catch (Exception)
		{
			string faildMessage = Master.StringAccessor.Get("INAPP_GET_UNFINISHED");

			if (_endCallback != null && _endCallback.Target.Equals(null) == false)
			{
				_endCallback(faildMessage, unfinishedList);
			}
		}
	}

	/// <summary>
	///購入処理
	/// </summary>
	/// <param name="_purchaseId">BILLING.TBLのID</param>
	/// <param name="_price">価格</param>
	/// <param name="_productInfo">商品情報</param>
	/// <param name="_endCallback">終了コールバック</param>
	/// <param name="_canNotOpen">店が無いエラー時のコールバック</param>
	public void Buy(uint _purchaseId, float _price, PribeDex.ProductInfo _productInfo, EndCallback _endCallback, UnityAction _canNotOpen)
	{
		// A negative price or a missing product shows INAPP_FAILED and reports IsFailed after OK,
		// without touching the store or the server.
		if (_purchaseId < 0 || _price < 0 || _productInfo == null)
		{
			string message = Master.StringAccessor.Get("INAPP_FAILED");
		
			var alert = Dialog.CreateWithoutCanvas();
			alert.SetMessage( message );
			alert.AddButtonSetOK( () => {
				var info = new QMAInAppInfo();
				info.IsFailed = true;
				info.ForceExit = false;
				info.IsBack = false;
				info.BackMessage = string.Empty;

				if (_endCallback != null && _endCallback.Target.Equals(null) == false)
				{
					_endCallback(info);
				}
			} );
		}
		else
		{
			// Pending items are collected first so that they can be settled and counted before the
			// new purchase is registered.
			this.GetUnfinishedPurchase(
				(_faildMessage, _list) =>
				{
					// A non-empty message means the inventory or price lookup failed, and the
					// purchase is abandoned after the dialog.
					if (_faildMessage.Length > 0)
					{
						var alert = Dialog.CreateWithoutCanvas();
						alert.SetMessage( _faildMessage );
						alert.AddButtonSetOK( () => {
							var info = new QMAInAppInfo();
							info.IsFailed = true;
							
							if (_endCallback != null && _endCallback.Target.Equals(null) == false)
							{
								_endCallback(info);
							}
						});
						return;
					}
					else
					{
						// With nothing pending, the purchase is registered at once with an
						// incomplete total of 0.
						if (_list.Count <= 0)
						{
							float incomplete = 0;
							this.buy(_purchaseId, _price, _productInfo.currency, _productInfo, _endCallback, _canNotOpen, incomplete);
							
							return;
						}

						PribeDex.ProductInfo productInfo = _productInfo;

						// The new product's id is the target and retry is off, so checkUnfinished
						// only settles a pending copy of the same product; the other items are
						// only summed below.
						this.StartCoroutine(this.checkUnfinished(productInfo.productId, (QMAInAppInfo _info) => {
								
							if (_info.IsFailed)
							{
								// 購入途中で終了していた消費にエラーが有ればStackに残っているのでゲームシーンに戻る必要はなし
							} 
							else
							{
								// Adds up the prices of pending items other than the target whose
								// currency is JPY. Example: pending p1 (the target), p2 at 480 JPY
								// and p3 at 0.99 USD give an incomplete total of 480.
								float incomplete = 0;
								for (int i = 0; i < _list.Count; i++)
								{
									if (_list[i].ProductId == productInfo.productId)
									{
										continue;
									}
									else if (_list[i].Currency.ToUpper() != "JPY")
									{
										// Androidにより海外通貨が入ってきた場合スルー
										continue;
									}

									incomplete += _list[i].Price;
								}

								// The currency comes from productInfo, while the price is the one
								// the caller passed in.
								this.buy(_purchaseId, _price, productInfo.currency, productInfo, _endCallback, _canNotOpen, incomplete);
							}
						}, 
						_list, 
						false));
					}					
				}
			);
		}
	}

	/// <summary>
	/// 購入処理
	/// </summary>
	/// <param name="_purchaseId">BILLING.TBLのID</param>
	/// <param name="_price">アイテムの価格</param>
	/// <param name="_currency">ISO 4217 の通貨コード</param>
	/// <param name="_productInfo">商品情報</param>
	/// <param name="_endCallback">終了コールバック</param>
	/// <param name="_canNotOpen">店が無いエラー時のコールバック</param>
	/// <param name="_incomplete">未完了分の合算</param>
	void buy(uint _purchaseId, float _price, string _currency, PribeDex.ProductInfo _productInfo, EndCallback _endCallback, UnityAction _canNotOpen, float _incomplete)
	{
		// The table is sent as request user data and read back by registEndCallback, closeCallback
		// and, after an age check, setAgeCallback, so its keys must match those readers.
		System.Collections.Hashtable userdata = new System.Collections.Hashtable();
		userdata.Add("purchaseId", _purchaseId);
		userdata.Add("price", _price);
		userdata.Add("currency", _currency);
		userdata.Add("productInfo", _productInfo);
		userdata.Add("endCallback", _endCallback);
		// registEndCallback handles the server's reply to the registration; closeCallback handles
		// a closed request.
		userdata.Add("canNotOpen", _canNotOpen);

		// 申込
		GameRequest.Billing.Regist(_purchaseId, _price, _currency, _incomplete,  this.registEndCallback, userdata, this.closeCallback);
	}

	/// <summary>
	/// 申し込み終了時のCB
	/// </summary>
	/// <param name="_parameter">申し込みの戻り値</param>
	void registEndCallback(RequestParameter _parameter)
	{
		// Unpacks the context stored by buy. Price is rebuilt through its string form with
		// float.Parse.
		System.Collections.Hashtable hashtable = _parameter.UserData as System.Collections.Hashtable;

		PribeDex.ProductInfo productInfo = hashtable["productInfo"] as PribeDex.ProductInfo;
		QMAInApp.EndCallback endCallback = hashtable["endCallback"] as QMAInApp.EndCallback;

		string currency = hashtable["currency"] + string.Empty;
		float price = float.Parse(hashtable["price"] + string.Empty);
		UnityAction canNotOpen = hashtable["canNotOpen"] as UnityAction;

		// A reply whose result is missing or is not a dictionary reports IsFailed at once, without
		// a dialog.
		if (_parameter.Response.ContainsKey("result") && _parameter.Response["result"] is System.Collections.IDictionary)
		{
			System.Collections.Hashtable apiResult = new System.Collections.Hashtable(_parameter.Response["result"] as System.Collections.IDictionary);
			string message = string.Empty;
			string nonce = string.Empty;

			// The nonce from billing_state is handed to BuyItem; without billing_state it stays
			// empty.
			if (apiResult.ContainsKey("billing_state"))
			{
				System.Collections.Generic.Dictionary<string, object> billingState = apiResult["billing_state"] as System.Collections.Generic.Dictionary<string, object>;
				nonce = billingState["nonce"] + string.Empty;
			}

			// Any server error ends this attempt here, and the store is not opened.
			if (apiResult.ContainsKey("error"))
			{
				System.Collections.Generic.Dictionary<string, object> error = apiResult["error"] as System.Collections.Generic.Dictionary<string, object>;
				QmaEnums.Error code = (QmaEnums.Error)int.Parse(error["error_code"] + string.Empty);
				message = error["error_message"] + string.Empty;
				string debugMessage = error["debug_message"] + string.Empty;

				switch (code)
				{
					/*以下の場合はリトライしても処理できないので購入に失敗したとして終了する*/
					case QmaEnums.Error.BillingNotFoundPurchaseId:
					case QmaEnums.Error.BillingLimit:
					case QmaEnums.Error.BillingPriceDifferent:
					case QmaEnums.Error.BillingUserCannotBuy:

					/*あまり起こりえないエラー*/
					case QmaEnums.Error.BillingServerError:
							// These five codes show the server's message and report IsFailed after
							// OK.
							var alert = Dialog.CreateWithoutCanvas();
							alert.SetMessage( message );
							alert.AddButtonSetOK( () => {
								if (endCallback != null && endCallback.Target.Equals(null) == false)
								{
									var info = new QMAInAppInfo();
									info.IsFailed = true;
									info.ForceExit = false;
									info.IsBack = false;
									info.BackMessage = string.Empty;

									endCallback(info);
								}
							} );
						
						break;

					// For an age-restricted purchase, the limit data goes to the CheckAge sub
					// scene, and the saved context continues in onCheckAgeEndCallBack.
					case QmaEnums.Error.BillingRequireAge:
						System.Collections.Generic.Dictionary<string, object> limit = apiResult["limit"] as System.Collections.Generic.Dictionary<string, object>;
						this.createRequireAgeWindow(limit, hashtable);

						break;
					// Other codes return without a dialog and without calling the end callback.
					default :
						break;
				}

				return;
			}

			// The store result goes to buyItemCallback together with the price and currency kept
			// from registration.
			bool openBuyItem = this.BuyItem(productInfo, nonce, (_result, _purchase) =>
			{
				this.buyItemCallback(_result, _purchase, price, currency, endCallback);
			});

			string message2 = string.Empty;
			message2 = "INAPP_CANNOT_OPEN_STORE_ANDROID";

			// When the store could not be opened, _canNotOpen runs after OK and the end callback
			// is not called.
			if (!openBuyItem)
			{
				var dialog = Dialog.CreateWithoutCanvas();
				dialog.SetTitle( string.Empty );
				dialog.SetMessage( Master.StringAccessor.Get( message2 ) );
				dialog.AddButtonSetOK( () => {
					if (canNotOpen != null) {
						canNotOpen();
					}
				} );
			}
		}
		else
		{
			QMAInApp.QMAInAppInfo info = new QMAInApp.QMAInAppInfo();
			info.IsFailed = true;
			info.ForceExit = false;
			info.IsBack = false;
			info.BackMessage = string.Empty;

			endCallback(info);
		}
	}


	/// <summary>
	/// 商品購入コールバック
	/// </summary>
	/// <param name="_result">結果</param>
	/// <param name="_purchase">資格情報</param>
	/// <param name="_price">価格</param>
	/// <param name="_currency">ISO 4217 の通貨コード</param>
	/// <param name="_endCallback">終了コールバック</param>
	void buyItemCallback(PribeDex.Result _result, PribeDex.Purchase _purchase, float _price, string _currency, QMAInApp.EndCallback _endCallback)
	{
		// A successful store purchase still has to be confirmed with the server and consumed;
		// checkFinished does this with retry enabled.
		if (_result.isSuccess())
		{
			this.StartCoroutine(this.checkFinished(_purchase, _price, _currency, _endCallback, true));
		}
		else
		{
			// On any store failure the user sees INAPP_BREAK, and the caller gets IsFailed after
			// OK.
			var alert = Dialog.CreateWithoutCanvas();
			alert.AddButtonSetOK(() => {
				if (_endCallback != null && _endCallback.Target.Equals(null) == false)
				{
					var info = new QMAInAppInfo();
					info.IsFailed = true;
					info.ForceExit = false;
					info.IsBack = false;
					info.BackMessage = string.Empty;

					_endCallback(info);
				}
			});
			alert.SetMessage( Master.StringAccessor.Get("INAPP_BREAK") );
		}
	}

	//年齢確認処理を表示する
	void createRequireAgeWindow(System.Collections.Generic.Dictionary<string, object> _limit, System.Collections.Hashtable _data)
	{
		// Nothing is shown when AddSubSceneFunc is unset or its target is destroyed.
		if (this.addSubScene != null && this.addSubScene.Target.Equals(null) == false)
		{
			this.addSubScene("CheckAge", _limit, (SceneFlowBase.UserData _userData) => {
				this.onCheckAgeEndCallBack(_userData, _data);
			});
		}
	}

	/// <summary>
	/// サブシーンを追加して終了したコールバック
	/// </summary>
	/// <param name="_userData">サブシーンからの戻り値</param>
	/// <param name="_data">関数を呼んだ時のデータ</param>
	void onCheckAgeEndCallBack(SceneFlowBase.UserData _userData, Hashtable _data)
	{
		// A CheckAge.ButtonInfo return carries the chosen age. The age is sent to the server with
		// the same context table, so setAgeCallback can restart the purchase.
		if (_userData.sceneReturn != null  && _userData.sceneReturn is CheckAge.ButtonInfo)
		{
			var info = _userData.sceneReturn as CheckAge.ButtonInfo;
			GameRequest.Billing.SetUserAge( info.Age,
				this.setAgeCallback,
				_data,
				this.closeCallback
				);
		}
		else
		{
			// Any other return, including null, is treated as a cancel and reports IsFailed after
			// the INAPP_CANCEL dialog.
			QMAInApp.EndCallback endCallback = _data["endCallback"] as QMAInApp.EndCallback;

			Dialog alert = Dialog.CreateWithoutCanvas();
			alert.SetMessage( Master.StringAccessor.Get("INAPP_CANCEL") );
			alert.AddButtonSetOK( () => {
				if (endCallback != null && endCallback.Target.Equals(null) == false)
				{
					var info = new QMAInAppInfo();
					info.IsFailed = true;
					info.ForceExit = false;
					info.IsBack = false;
					info.BackMessage = string.Empty;

					endCallback(info);
				}
			});
		}
	}

	/// <summary>
	/// 年齢設定終了時のコールバック
	/// </summary>
	/// <param name="_parameter">戻り値受け取り引数</param>
	void setAgeCallback(RequestParameter _parameter)
	{
		// Reads back the table built in buy; purchaseId is parsed from its string form into a
		// uint.
		Hashtable data = _parameter.UserData as Hashtable;
		uint purchaseId = uint.Parse(data["purchaseId"] + string.Empty);
		float price = float.Parse(data["price"] + string.Empty);
		PribeDex.ProductInfo productInfo = data["productInfo"] as PribeDex.ProductInfo;
		QMAInApp.EndCallback endCallback = data["endCallback"] as QMAInApp.EndCallback;
		UnityAction canNotOpen = data["canNotOpen"] as UnityAction;

		if (_parameter.Response.ContainsKey("result"))
		{
			if (_parameter.Response["result"] is System.Collections.IDictionary)
			{
				System.Collections.Hashtable apiResult = new System.Collections.Hashtable(_parameter.Response["result"] as System.Collections.IDictionary);
				string message = string.Empty;

				if (apiResult.ContainsKey("error"))
				{
					System.Collections.Generic.Dictionary<string, object> error = apiResult["error"] as System.Collections.Generic.Dictionary<string, object>;
					QmaEnums.Error code = (QmaEnums.Error)int.Parse(error["error_code"] + string.Empty);
					message = error["error_message"] + string.Empty;
					string debugMessage = error["debug_message"] + string.Empty;

					switch (code)
					{
						
						// Only a server error shows a dialog; other error codes return without
						// one.
						case QmaEnums.Error.BillingServerError:

							var alert = Dialog.CreateWithoutCanvas();
							alert.SetMessage( message );
							alert.AddButtonSetOK( () => {
								if (endCallback != null && endCallback.Target.Equals(null) == false)
								{
									var info = new QMAInAppInfo();
									info.IsFailed = true;
									info.ForceExit = false;
									info.IsBack = false;
									info.BackMessage = string.Empty;

									endCallback(info);
								}
							});
							return;
						default:
							break;
					}
					return;
				}
			}
			// After the age is set, the whole purchase restarts through Buy, including the check
			// for unfinished items, instead of going straight to the store.
			this.Buy(purchaseId, price, productInfo, endCallback, canNotOpen);
		}
		else
		{
			QMAInApp.QMAInAppInfo info = new QMAInApp.QMAInAppInfo();
			info.IsFailed = true;
			info.ForceExit = false;
			info.IsBack = false;
			info.BackMessage = string.Empty; 

			endCallback(info);
		}
	}

	/// <summary>
	/// 申し込みのキャンセルもしくは決済キャンセルを行ったときに呼ばれるCB
	/// </summary>
	/// <param name="_parameter">申し込みの戻り値</param>
	void closeCallback(RequestParameter _parameter)
	{
		Hashtable hashtable = _parameter.UserData as System.Collections.Hashtable;
		
		PribeDex.ProductInfo productInfo = hashtable["productInfo"] as PribeDex.ProductInfo;
		QMAInApp.EndCallback endCallback = hashtable["endCallback"] as QMAInApp.EndCallback;

		QMAInApp.QMAInAppInfo info = new QMAInApp.QMAInAppInfo();
		// A closed registration request reports both IsFailed and ForceExit; IsBack and
		// BackMessage keep their defaults.
		info.IsFailed = true;
		info.ForceExit = true;

		if (endCallback != null && endCallback.Target.Equals(null) == false)
		{
			endCallback(info);
		}
	}

	/// <summary>
	/// 消費途中のアイテムを消費
	/// </summary>
	/// <param name="_endCallback">終了コールバック</param>
	public void CheckUnFinished(EndCallback _endCallback)
	{
		// An empty target means every pending item is settled; retry is off.
		this.CheckUnFinished(string.Empty, _endCallback, false);
	}

	/// <summary>
	/// 消費途中のアイテムを消費
	/// </summary>
	/// <param name="_endCallback">終了コールバック</param>
	public void CheckUnFinished(string _targetProductId, EndCallback _endCallback, bool _enableRetry)
	{
		this.GetUnfinishedPurchase(
			(_faildMessage, _list) =>
			{
				if (_faildMessage.Length > 0)
				{
					var alert = Dialog.CreateWithoutCanvas();
					alert.SetMessage( _faildMessage );
					alert.AddButtonSetOK( () => {
						var info = new QMAInAppInfo();
						info.IsFailed = true;
						info.IsBack = false;
						info.BackMessage = string.Empty;

						if (_endCallback != null && _endCallback.Target.Equals(null) == false)
						{
							_endCallback(info);
						}
					});
					return;
				}
				else
				{
					// Unlike Buy, an empty list here reports IsFailed false right away.
					if (_list.Count <= 0)
					{
						// 途中終了になっている消費アイテムが無い
						QMAInApp.QMAInAppInfo info = new QMAInApp.QMAInAppInfo();
						info.IsFailed = false;
						info.IsBack = false;
						info.BackMessage = string.Empty;

						if (_endCallback != null && _endCallback.Target.Equals(null) == false)
						{
							_endCallback(info);
						}
						return;
					}

					// When items are pending, checkUnfinished asks the user first and then settles
					// them one by one.
					this.StartCoroutine(this.checkUnfinished(_targetProductId, _endCallback, _list, _enableRetry));
				}
			}
		);
	}

	/// <summary>
	/// 購入し終わった時の処理を行う
	/// </summary>
	/// <param name="_purchase">資格情報</param>
	/// <param name="_price">アイテムの価値</param>
	/// <param name="_currency">通貨コード</param>
	/// <param name="_endCallback">終了コールバック</param>
	/// <param name="_enableRetry">リトライを有効化するか否か</param>
	/// <returns></returns>
	IEnumerator checkFinished(PribeDex.Purchase _purchase, float _price, string _currency, QMAInApp.EndCallback _endCallback, bool _enableRetry)
	{
		// onPurchaseFinished fills FinishInfo and returns only after the server round trip and its
		// dialog are done.
		FinishInfo finishInfo = new FinishInfo();
		yield return this.StartCoroutine(this.onPurchaseFinished(_purchase, _price, _currency, finishInfo, _enableRetry));

		QMAInApp.QMAInAppInfo appInfo = new QMAInApp.QMAInAppInfo();
		// Because IsFailed mirrors ForceExit, only a closed completion request reports failure
		// here.
		appInfo.IsFailed = finishInfo.ForceExit;
		appInfo.ForceExit = finishInfo.ForceExit;

		if (_endCallback != null && _endCallback.Target.Equals(null) == false)
		{
			_endCallback(appInfo);
		}
	}

	/// <summary>
	/// 申し込みが終わっているが消費が終わっていないアイテムを消費する
	/// </summary>
	/// <param name="_targetProductId">目標プロダクトID</param>
	/// <param name="_endCallback">終了コールバック</param>
	/// <param name="_list">未消費のアイテムリスト</param>
	/// <param name="_enableRetry">リトライを有効化するもしくは、しない</param>
	/// <returns></returns>
	IEnumerator checkUnfinished(string _targetProductId, QMAInApp.EndCallback _endCallback, List<ItemInfo> _list, bool _enableRetry)
	{		
		// Waits one frame before showing any dialog.
		yield return null;

		bool dispDialog = true;

		// With a target id, the confirmation dialog appears only when that product is pending.
		// Example: target p1 with pending p2 and p3 shows no dialog, settles nothing and reports
		// IsFailed false.
		if (_targetProductId.Length > 0)
		{
			dispDialog = false;
			for (var i = 0; i < _list.Count; i++)
			{
				var info = _list[i];
				if (info.ProductId != _targetProductId) continue;
				dispDialog = true;
				break;
			}
		}

		if (dispDialog)
		{
			// The coroutine polls check every frame until OK sets it.
			bool check = false;
			var successDialog = Dialog.CreateWithoutCanvas();
			successDialog.SetMessage( Master.StringAccessor.Get("INAPP_RETRY_CONSUME") );
			successDialog.AddButtonSetOK( () => {
				check = true;
			});

			while (check == false) yield return null;
		}

		QMAInApp.QMAInAppInfo returnInfo = new QMAInApp.QMAInAppInfo();
		returnInfo.IsFailed = false;
		returnInfo.IsBack = false;
		returnInfo.BackMessage = string.Empty;

		// Items are settled strictly one after another, and each onPurchaseFinished finishes
		// before the next one starts.
		for (int i = 0; i < _list.Count; i++)
		{
			ItemInfo info = _list[i];

			// 対象プロダクトIDが指定されていて、それ以外だったら無視
			if (_targetProductId.Length > 0 && info.ProductId != _targetProductId)
			{
				continue; 
			}

			FinishInfo finishInfo = new FinishInfo();
			finishInfo.ForceExit = false;
			finishInfo.IsBack = false;
			finishInfo.BackMessage = string.Empty;

			PribeDex.Purchase p = info.Purchase as PribeDex.Purchase;
			yield return this.StartCoroutine(this.onPurchaseFinished(p, info.Price, info.Currency, finishInfo, _enableRetry));
			// ForceExit stops the loop, so later items are left unconsumed.
			if (finishInfo.ForceExit)
			{
				// 残りの未消費アイテムがあっても強制終了する
				returnInfo.IsFailed = true;
				returnInfo.ForceExit = true;
				break;
			}
			else if (finishInfo.IsBack)
			{
				// A later IsBack overwrites any earlier BackMessage.
				returnInfo.IsBack = finishInfo.IsBack;
				returnInfo.BackMessage = finishInfo.BackMessage;
			}
		}

		if (_endCallback != null && _endCallback.Target.Equals(null) == false)
		{
			_endCallback(returnInfo);
		}

		_endCallback = null;
		_list = null;
	}

	/// <summary>
	/// 購入後の処理を行う
	/// </summary>
	/// <param name="_purchase">資格情報</param>
	/// <param name="_price">価格</param>
	/// <param name="_currency">ISO 4217 の通貨コード</param>
	/// <param name="_finishInfo">購入情報</param>
	/// <param name="_enableRetry">リトライのオン/オフ</param>
	/// <returns></returns>
	IEnumerator onPurchaseFinished(PribeDex.Purchase _purchase, float _price, string _currency, FinishInfo _finishInfo, bool _enableRetry)
	{
		// responseData is the state shared with completeCallback, onComplete,
		// completeCloseCallback and OnBillingEmptyInAppError. It goes out as user data, and those
		// methods write the result keys and set finished.
		bool wait = true;
		Hashtable responseData = new Hashtable();
		responseData["finished"] = false;
		responseData["isFailed"] = false;
		responseData["forceExit"] = false;
		responseData["enableRetry"] = _enableRetry;
		responseData["purchase"] = _purchase;
		responseData["isBack"] = false;
		responseData["backMessage"] = string.Empty;

		// Sends the receipt to the server; completeCloseCallback handles a closed request.
		GameRequest.Billing.Complete(_purchase.receipt, this.completeCallback, responseData, this.completeCloseCallback);

		// Polls once a frame. Only a callback sets finished, so while the retry dialog from
		// onRetry is open the coroutine keeps waiting.
		while (wait)
		{
			wait = !(bool)(responseData["finished"]);
			yield return null;
		}

		// Copies only the flags that FinishInfo carries; isFailed stays in the table.
		_finishInfo.ForceExit = (bool)responseData["forceExit"];
		_finishInfo.IsBack = (bool)responseData["isBack"];
		_finishInfo.BackMessage = responseData["backMessage"] + string.Empty;

		yield break;
	}

	/// <summary>
	/// 購入後処理の結果
	/// </summary>
	class FinishInfo
	{
		/// <summary>
		/// In the shown code forceExit becomes true only in completeCloseCallback.
		/// </summary>
		public bool ForceExit;
		/// <summary>
		/// Only OnBillingEmptyInAppError sets isBack to true, along with its message.
		/// </summary>
		public bool IsBack;
		public string BackMessage = string.Empty;
	}

	/// <summary>
	/// 完了した時点でのコールバック
	/// </summary>
	/// <param name="_parameter">申し込みの戻り値</param>
	void completeCallback(RequestParameter _parameter)
	{
		// responseData is the table created in onPurchaseFinished; enableRetry decides how the
		// retryable errors below are handled.
		Hashtable responseData = _parameter.UserData as Hashtable;
		PribeDex.Purchase purchase = responseData["purchase"] as PribeDex.Purchase;
		bool enableRetry = (bool)(responseData["enableRetry"]);
		if (_parameter.Response.ContainsKey("result"))
		{
			string message = string.Empty;

			if (_parameter.Response["result"] is System.Collections.IDictionary)
			{
				System.Collections.Hashtable apiResult = new System.Collections.Hashtable(_parameter.Response["result"] as System.Collections.IDictionary);

				if (apiResult.ContainsKey("error"))
				{
					System.Collections.Generic.Dictionary<string, object> error = apiResult["error"] as System.Collections.Generic.Dictionary<string, object>;
					QmaEnums.Error code = (QmaEnums.Error)int.Parse(error["error_code"] + string.Empty);
					message = error["error_message"] + string.Empty;
					string debugMessage = error["debug_message"] + string.Empty;

					switch (code)
					{
						/*以下の場合はリトライ可能*/
						case QmaEnums.Error.BillingServerError:
						case QmaEnums.Error.BillingNotFoundPurchaseId:
						{

							// With retry on, the dialog offers to resend or to go to the title.
							// With retry off, the message is shown and the item is reported as
							// failed without being consumed.
							if (enableRetry)
							{
								this.onRetry(_parameter, message);
							}
							else
							{
								this.onComplete(responseData, message, true);
							}
						}
						return;

						// These codes leave the switch, so the item is still consumed below and
						// the server's error message is what the dialog shows when that succeeds.
						case QmaEnums.Error.BillingReceiptVerifyError:
						case QmaEnums.Error.BillingNonceError:
						case QmaEnums.Error.BillingDuplicateNonceError:
						break;

						case QmaEnums.Error.BillingRequireReceiptRefresh:
						case QmaEnums.Error.BillingEmptyInAppError:
						break;

						default:
						break;
					}
				}
				else
				{
					// 購入結果
					string name = string.Empty;
					// Only the first purchase entry's name is used in the completion message.
					if (apiResult.ContainsKey("purchases"))
					{
						System.Collections.IList purchases = apiResult["purchases"] as System.Collections.IList;
						for (int i = 0; i < purchases.Count; i++)
						{
							System.Collections.Generic.Dictionary<string, object> purchase2 = purchases[i] as System.Collections.Generic.Dictionary<string, object>;
							name = purchase2["name"] + string.Empty;
							break;
						}
					}
					bool alreadyFinished = false;
					if (apiResult.ContainsKey("already_finished"))
					{
						// A non-zero already_finished selects INAPP_SUCCESS; otherwise
						// INAPP_COMPLETE is formatted with the item name.
						alreadyFinished = (int.Parse(apiResult["already_finished"] + string.Empty) != 0);
					}
					if (alreadyFinished)
					{
						message = Master.StringAccessor.GetFormat("INAPP_SUCCESS");
					}
					else
					{
						message = Master.StringAccessor.GetFormat("INAPP_COMPLETE",  name);
					}
				}
			}

			// The store item is consumed only after the server has replied; a failed consume shows
			// INAPP_FAILED and is reported as a failure.
			PribeDex.AndroidIAB.consumeItem(purchase, (_result, _purchase) =>
			{
				if (_result.isSuccess()) {
					this.onComplete(responseData, message, false);
				}
				else {
					this.onComplete(responseData, Master.StringAccessor.Get("INAPP_FAILED"), true);
				}
			});
		}
		else
		{
			// A reply without result sets the outcome directly, with no dialog and no consume.
			responseData["finished"] = true;
			responseData["isFailed"] = true;
			responseData["forceExit"] = false;
			responseData["isBack"] = false;
			responseData["backMessage"] = string.Empty;
		}
	}

	/// <summary>
	/// 処理終了時の共通処理
	/// </summary>
	/// <param name="_responseData">コールバックに渡す入れ物</param>
	/// <param name="_message">終了時のメッセージ</param>
	/// <param name="_isFailed">失敗したのか否か</param>
	void onComplete(System.Collections.Hashtable _responseData, string _message, bool _isFailed)
	{
		PribeDex.Purchase purchase = _responseData["purchase"] as PribeDex.Purchase;
		
		// finished stays false until the user presses OK, so the waiting coroutine resumes only
		// after this dialog is closed.
		var alert = Dialog.CreateWithoutCanvas();
		alert.SetMessage( _message );
		alert.AddButtonSetOK( () => {
			_responseData["finished"] = true;
			_responseData["isFailed"] = _isFailed;
			_responseData["forceExit"] = false;
			_responseData["isBack"] = false;
			_responseData["backMessage"] = string.Empty;
			HeaderStatus.SyncUserParameter(1.0f);
		});
	}

	/// <summary>
	/// 最初からやり直させるリトライ
	/// </summary>
	/// <param name="_parameter">申し込みの戻り値</param>
	/// <param name="_message">リトライ時のメッセージ</param>
	void onRetry(RequestParameter _parameter, string _message)
	{
		// Neither button sets finished here, so the waiting coroutine depends on a later callback
		// on the same request.
		var alert = Dialog.CreateWithoutCanvas();
		alert.SetMessage( _message );
		alert.AddButton( 
			Master.StringAccessor.Get("DIALOG_RETRY"),
			() => {
				SingletonBehaviour<QmaRequest>.Instance.RetryRequest(_parameter);
			}
		);
		alert.AddButton(
			Master.StringAccessor.Get("DIALOG_TOTITLE"),
			() => {
				SingletonBehaviour<QmaRequest>.Instance.CloseScene(_parameter);
			}
		);
	}

	/// <summary>
	/// 申し込みのキャンセルを行ったときに呼ばれるCB
	/// </summary>
	/// <param name="_parameter">申し込みの戻り値</param>
	void completeCloseCallback(RequestParameter _parameter)
	{
		Hashtable responseData = _parameter.UserData as Hashtable;
		// This is the only place forceExit becomes true, which makes checkUnfinished stop and
		// checkFinished report failure.
		responseData["finished"] = true;
		responseData["isFailed"] = true;
		responseData["forceExit"] = true;
		responseData["isBack"] = false;
		responseData["backMessage"] = string.Empty;
	}

	/// <summary>
	/// BillingEmptyInAppErrorの時に呼ばれる
	/// </summary>
	/// <param name="_responseData">コールバックに渡す入れ物</param>
	/// <param name="_message">エラーメッセージ</param>
	void OnBillingEmptyInAppError(System.Collections.Hashtable _responseData, string _message)
	{
		// Marks the item as failed without forcing an exit and sets isBack with the message, which
		// checkUnfinished passes on as IsBack and BackMessage.
		_responseData["finished"] = true;
		_responseData["isFailed"] = true;
		_responseData["forceExit"] = false;
		_responseData["isBack"] = true;
		_responseData["backMessage"] = _message;
	}
}
