/*
 * Builds and sends the game's API requests and handles their responses. PushRequest stamps each
 * request Hashtable with the session id, app version, asset list version, a unique id and a retry
 * count of 0, then queues it on the base manager. ResponseHandling overrides the base hook: it
 * syncs server time, pulls error strings, stores any new credentials and session, and routes each
 * named section of the response's result map into its cache. When a request fails, three handlers
 * show dialogs. One shows a generic failure, one maps result and error codes to update,
 * maintenance or download notices, and one offers a retry that resends the same request through
 * RetryRequest. Every dialog either reboots through CloseScene or resends the request. The static
 * helpers read error codes, error messages and partial-maintenance state from a finished
 * RequestParameter.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;

public class QmaRequest : RequestManager<QmaRequest> {

	/// <summary>
	/// These keys name request fields (ssid, params, version, bundle_version, unique_id,
	/// retry_info). They are also the keys of the response result map that ResponseHandling sends
	/// to caches. Renaming one changes both the wire format and the routing.
	/// </summary>
	public  const string REQ_MSG_USER_DATA = "user_data";
	public  const string REQ_MSG_MAINTENANCE_INFO = "maintenance_info";
	public  const string REQ_MSG_COMMAND_NAME = "command_name";
	public  const string REQ_MSG_SESSION_ID = "ssid";
	public  const string REQ_MSG_PARAMETERS = "params";
	public  const string REQ_MSG_TOKEN = "token";
	public  const string REQ_MSG_NOTIFICATION = "notification";
	public  const string REQ_MSG_PLAYER_ID = "player_id";
	public  const string REQ_MSG_SERVER_URL = "server_url";
	public  const string REQ_MSG_WEAPON = "weapon";
	public  const string REQ_MSG_AVATAR = "avatar";
	public  const string REQ_MSG_FRAGMENTS = "fragments";
	public  const string REQ_MSG_ITEM = "item";
	public  const string REQ_MSG_DUNGEON_STORY = "dungeon_story";
	public  const string REQ_MSG_DUNGEON_WEEKLY = "dungeon_weekly";
	public  const string REQ_MSG_CHARACTER = "character";
	public  const string REQ_MSG_ACHIEVEMENT = "achievement";
	public  const string REQ_MSG_ACHIEVEMENT_BADGE = "achievement_badge";
	public  const string REQ_MSG_LOGIN_BONUS_INFO = "login_bonus_info";
	public  const string REQ_MSG_COMPENSATION_INFO = "compensation_info";
	public  const string REQ_MSG_SCENARIO = "scenario";
	public  const string REQ_MSG_TRANSIT = "transit";
	public  const string REQ_MSG_APP_VERSION = "version";
	public  const string REQ_MSG_ASSET_VERSION = "bundle_version";
	public  const string REQ_MSG_UNIQUE_ID = "unique_id";
	public  const string REQ_MSG_RETRY_INFO = "retry_info";
	public  const string REQ_MSG_UPDATE = "update";
	public  const string REQ_MSG_CIRCLE_INFO = "circle_info";
	public  const string REQ_MSG_SPECIAL_MISSION_INFO ="special_mission_list";
	public  const string REQ_MSG_QUIZ_TUTORIAL ="quiz_tutorial";
	public  const string REQ_MSG_TUTORIAL ="tutorial";
	public  const string REQ_MSG_ACHIEVEMENT_LIST ="achievement_list";
	public  const string REQ_MSG_QUIZ_RECORD ="quiz_record";
	public  const string REQ_MSG_MAIL_BOX ="mail_box";
	public  const string REQ_MSG_PRESENT_BOX ="present_box";
	public  const string REQ_MSG_SPECIAL_MISSION ="special_mission";
	public  const string REQ_MSG_GAME_NOTIFICATION ="game_notification";
	public  const string REQ_MSG_BONUS_STATUS ="bonus_status";
	public  const string REQ_MSG_GAME_FLAGS ="game_flags";
	public  const string REQ_MSG_ALBUM_LIST ="album_list";
	public  const string REQ_MSG_EVENT_LIST ="event_list";
	/// <summary>
	/// Result codes are kept as strings because every check turns the response value into text with
	/// + string.Empty. A numeric 503 therefore compares equal to "503".
	/// </summary>
	private const string RESULT_OK = "200";
	private const string RESULT_BAD_REQUEST = "400";
	private const string RESULT_UNAUTHORIZED = "401";
	private const string RESULT_PAYMENT_REQUIRED = "402";
	private const string RESULT_FORBIDDEN = "403";
	private const string RESULT_NOT_FOUND = "404";
	private const string RESULT_NOT_ACCEPTABLE = "406";
	private const string RESULT_CONFRICT = "409";
	private const string RESULT_INTERNAL_SERVER_ERROR = "500";
	private const string RESULT_NOT_IMPLEMENTED = "501";
	private const string RESULT_SERVICE_UNAVAILABLE = "503";
	private const string RESULT_USER_ERROR = "700";
	private const string RESULT_SYSTEM_ERROR = "800";
	private const string RESULT_FATAL_ERROR = "900";
	/// <summary>
	/// forceMovingCallBack only checks these error codes when the result code is 503. Each one
	/// picks a different dialog: app update, maintenance or asset download.
	/// </summary>
	private const string VERSION_ERROR_CODE = "VER-101";
	private const string MAINTEN_ERROR_CODE = "MNT-101";
	private const string ASSET_VERSION_ERROR_CODE = "BND-101";

	/// <summary>
	/// This prefab is instantiated into the full maintenance dialog. It needs a
	/// UnityApplilinkListener component, because the code sets adName on what GetComponent returns.
	/// </summary>
	[SerializeField]
	private GameObject applilinkButton;

	/// <summary>
	/// playerId and token mirror QmaAccountFile. An empty session means not logged in. A non-empty
	/// switchUrl replaces the environment URL for every new request.
	/// </summary>
	protected string playerId = string.Empty;
	protected string token = string.Empty;
	protected string friendCode = string.Empty;
	protected string session = string.Empty;
	protected string switchUrl = string.Empty;
	
	public string PlayerId{
		get{return this.playerId;}
	} 
	public string Token{
		get{return this.token;}
	}
	public string FriendCode{
		get{return friendCode;}
	}
	public string SwitchUrl{
		get{return this.switchUrl;}
		set{switchUrl = value;}
	}

	/// <summary>
	/// Clearing the session here means each initialization starts logged out. A session is only
	/// obtained again when ResponseHandling sees an ssid in a response.
	/// </summary>
	protected override void initialize()
	{
		base.initialize();

		this.session = string.Empty;

		this.RefreshAccount();
	}


	/// <summary>
	/// プレイヤーID,トークンの更新
	/// </summary>
	public void RefreshAccount()
	{
		// Credentials are read from the account file. ResponseHandling writes them back to the
		// file when the server returns a new player_id and token pair.
		this.playerId = QmaAccountFile.GetInstance().player_id;
		this.token = QmaAccountFile.GetInstance().token;
	}


	/// <summary>
	/// ログイン情報を持っているかセッションIDのみで確認
	/// </summary>
	public bool IsLogged()
	{
		bool ret = false;
		// Only the session is checked, so a stored player id and token without a session still
		// counts as not logged in.
		ret = (this.session.Length > 0);
		return ret;
	}

	/// <summary>
	/// 現在有効のセッションIDの取得
	/// </summary>
	public string GetSession()
	{
		return this.session;
	}


	/// <summary>
	/// シーン終了時に行われる[Unityより自動で呼ばれます]
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Passes null for the failure, force-moving and retry handlers, so none of this class's
	/// default dialogs are attached to the request.
	/// </summary>
	public void SimpleReques(Hashtable _req, bool _manualRetry, RequestDelegate _func, object _data, RequestDelegate _closeFunc ){
		PushRequest(_req,_manualRetry,_func,_data,_closeFunc,null,null,null);
	}

	/// <summary>
	/// リクエスト
	/// </summary>
	public void PushRequest(
		Hashtable _req,bool _manualRetry,RequestDelegate _func,object _data,RequestDelegate _closeFunc
		){		PushRequest(_req,_manualRetry,_func,_data,_closeFunc,defaultFaildCallBack,forceMovingCallBack,retryCallBack);
	}

	/// <summary>
	/// The full overload: every other PushRequest and SimpleReques call ends here before the
	/// RequestParameter reaches the base queue.
	/// </summary>
	public void PushRequest(
		Hashtable _req,bool _manualRetry 
		,RequestDelegate _func,object _data,RequestDelegate _closeFunc
		,RequestDelegate _faildFunc,FoceMoving _forceMoving
		,RequestDelegate _retryFunc
		){
		// The id is the server time formatted to the millisecond as a 17-digit string. It is also
		// sent as unique_id and reused unchanged by RetryRequest.
		string requestId = ServerTime.GetDateTime.ToString("yyyyMMddHHmmssfff");
		NetEnvironmentKind environment = SingletonBehaviour<NetEnvironment>.Instance.Environment;

		// The caller's Hashtable is changed in place. Common keys go in first, then the retry
		// keys, so reusing one table for several requests overwrites these fields each time.
		addCommonParameter(_req);
		// The first send always carries retry_info 0. The parameter's RetryInfo is set to
		// ServerTime.Get, and RetryRequest later writes that value into retry_info.
		addRetryParameter(_req,requestId,0);

		RequestParameter p = new RequestParameter();
		p.RequestType = RequestType.Api;
		// A non-empty switchUrl wins. For example, with switchUrl "" the environment's RequestUrl
		// is used.
		p.Url = switchUrl.Length > 0  ? switchUrl : environment.RequestUrl;
		p.Parameter = _req;
		p.RequestId = requestId;
		p.RetryInfo = ServerTime.Get;
		p.UserDelegate = _func;
		p.UserData = _data;
		p.CloseDelegate = _closeFunc;

		p.FaildDelegate = _faildFunc;
		p.ManualRetry = _manualRetry;
		p.ForceMovingDelegate = _forceMoving;
		p.RetryDelegate = _retryFunc;

		this.PushRequest(p);
	}

	/// <summary>
	/// The session, app version and asset list version are overwritten with current values on every
	/// PushRequest. RetryRequest never calls this, so a retry resends the values captured at the
	/// first send.
	/// </summary>
	private void addCommonParameter(Hashtable _req){
		if(_req.ContainsKey(REQ_MSG_PARAMETERS)){
		}

		_req[REQ_MSG_SESSION_ID] = this.session;
		_req[REQ_MSG_APP_VERSION] = UnityEngine.Application.version;
		_req[REQ_MSG_ASSET_VERSION] = AbSetup.GetAbListVersion();
	}
	private void addRetryParameter(Hashtable _req,string _requestId,long _retryInfo){
		_req[REQ_MSG_UNIQUE_ID] = _requestId;
		_req[REQ_MSG_RETRY_INFO] = _retryInfo;
	}

	/// <summary>
	/// リトライ
	/// </summary>
	public void RetryRequest(RequestParameter _parameter)
	{
		// Every field is copied into a new RequestParameter. The same Parameter Hashtable instance
		// and the same RequestId are kept, so the resend carries the original unique_id.
		RequestParameter p = new RequestParameter();
		p.RequestType = _parameter.RequestType;
		p.Url = _parameter.Url;
		p.Parameter = _parameter.Parameter;
		p.RequestId = _parameter.RequestId;
		p.RetryInfo = _parameter.RetryInfo;
		p.UserDelegate = _parameter.UserDelegate;
		p.UserData = _parameter.UserData;
		p.CloseDelegate = _parameter.CloseDelegate;

		p.FaildDelegate = _parameter.FaildDelegate;
		p.ManualRetry = _parameter.ManualRetry;
		p.ForceMovingDelegate = _parameter.ForceMovingDelegate;
		p.RetryDelegate = _parameter.RetryDelegate;

		// Only the copy made here sets EnableRetry to false. Requests built by PushRequest leave
		// it at its default.
		p.EnableRetry = false;

		// Replaces retry_info 0 with the stored RetryInfo value, so the resent table differs from
		// the first send only in this field.
		this.addRetryParameter(p.Parameter,p.RequestId,p.RetryInfo);

		this.PushRequest(p);
	}


	/// <summary>
	/// The generic failure dialog shows the request's UserError under the connection-failed title.
	/// OK reboots through CloseScene.
	/// </summary>
	private void defaultFaildCallBack(RequestParameter _parameter){
		Dialog dialog = Dialog.Create(gameObject);
		dialog.SetTitle(Dialog.Title.ConnectionFailed);
		dialog.SetMessage(_parameter.UserError);
		dialog.AddButton( Dialog.Button.Ok, ()=>{
			this.CloseScene(_parameter);
		});
	}

	/// <summary>
	/// Returns true only when a dialog has been built. Each such dialog ends in CloseScene. A null
	/// parameter, an unlisted result code, or a 503 whose error code or result data doesn't match
	/// leaves it false.
	/// </summary>
	private bool forceMovingCallBack(RequestParameter _parameter){

		bool ret = false;
		if(_parameter == null){return ret;}

		Hashtable response = _parameter.Response;
		// When the content type does not match, this branch returns only once the update dialog is
		// built; any other such response falls through to the result-code checks below.
		if(_parameter.MismatchContentType){
			if(response.ContainsKey("resultCode")){
				// Turning the value into a string lets both numeric and string result codes
				// compare against the constants.
				string resultCode = response["resultCode"] + string.Empty;
				if(resultCode == RESULT_SERVICE_UNAVAILABLE
					&& GetErrorCode(_parameter) == VERSION_ERROR_CODE){
					if(response["result"] is IDictionary){
						// The result map is copied into a Hashtable so it can be checked with
						// ContainsKey whatever dictionary type the response used.
						Hashtable result = new Hashtable(response["result"] as IDictionary);

						if(result.ContainsKey(REQ_MSG_UPDATE)){
							// The update entry must be a Dictionary<string,object>. Its url is
							// read only when OK is pressed.
							Dictionary<string,object> update = result[REQ_MSG_UPDATE] as Dictionary<string,object>;

							Dialog dialog = Dialog.Create(gameObject);
							dialog.SetTitle(Master.StringAccessor.Get("DIALOG_APP_UPDATE_TITLE"));
							dialog.SetMessage(GetErrorMessage(_parameter));
							dialog.AddButton( Dialog.Button.Ok, ()=>{
								// The store URL is opened first, then the scene reboots.
								Application.OpenURL((update["url"] + string.Empty));
								this.CloseScene(_parameter);
							});
							ret = true;
						}


					}
				}
			}
			if(ret){ return ret; }
		}
		if(response.ContainsKey("resultCode")){
			string resultCode = response["resultCode"] + string.Empty;
			// These codes all share one connection-failed dialog with the server's message. 503 is
			// handled separately below.
			if(resultCode == RESULT_BAD_REQUEST
				|| resultCode == RESULT_UNAUTHORIZED
				|| resultCode == RESULT_PAYMENT_REQUIRED
				|| resultCode == RESULT_FORBIDDEN
				|| resultCode == RESULT_NOT_FOUND
				|| resultCode == RESULT_NOT_ACCEPTABLE
				|| resultCode == RESULT_CONFRICT
				|| resultCode == RESULT_INTERNAL_SERVER_ERROR
				|| resultCode == RESULT_NOT_IMPLEMENTED
				){
				Dialog dialog = Dialog.Create(gameObject);
				dialog.SetTitle(Master.StringAccessor.Get("DIALOG_TITLE_CONNECTION_FAILED"));
				dialog.SetMessage(GetErrorMessage(_parameter));
				dialog.AddButton( Dialog.Button.Ok, ()=>{ this.CloseScene(_parameter); } );
				ret = true;

			}else if(resultCode == RESULT_SERVICE_UNAVAILABLE){
				// The maintenance branch needs result.maintenance_info. Without it ret stays false
				// and no dialog appears.
				if(GetErrorCode(_parameter) == MAINTEN_ERROR_CODE){
					if(response.ContainsKey("result") && response["result"] is IDictionary){
						Hashtable result = new Hashtable(response["result"] as IDictionary);
						if(result.ContainsKey(REQ_MSG_MAINTENANCE_INFO)){
							Dictionary<string,object> maintenance = result[REQ_MSG_MAINTENANCE_INFO] as Dictionary<string,object>;
							string title = maintenance["title"] + string.Empty;
							string body = maintenance["body"] + string.Empty;
							// show_char is parsed as an integer. "0" gives false, and any other
							// integer, such as "1", gives true. A non-integer makes int.Parse
							// throw FormatException.
							bool show_char = (int.Parse( maintenance["show_char"] + string.Empty) == 0) ? false : true;

							// The resident display shows only the body. The title is used only by
							// the normal dialog below.
							if(show_char){
								//常設表示.
								DialogNonManager.Instance.Create(
									body,
									()=>{ CloseScene(_parameter); },
									Dialog.Button.Ok
								);
							}else{

								Dialog dialog = Dialog.Create(gameObject);
								dialog.SetTitle(title);
								dialog.SetMessage(body);
								dialog.AddButton( Dialog.Button.Ok, ()=>{ this.CloseScene(_parameter); });

								//applilink bunner screen
								GameObject b = UnityEngine.Object.Instantiate(applilinkButton);
								UnityApplilinkListener applilink = b.GetComponent<UnityApplilinkListener>() as UnityApplilinkListener;
								applilink.adName = "AD_MAINTENANCE";

								dialog.AddUserContents(b);
							}
							// Set for both display styles, so either one stops the caller from
							// treating the failure as unhandled.
							ret = true;

						}
					}
				}else if(GetErrorCode(_parameter) == VERSION_ERROR_CODE){
					if(response["result"] is IDictionary){
						Hashtable result = new Hashtable(response["result"] as IDictionary);
						if(result.ContainsKey(REQ_MSG_UPDATE)){
							Dictionary<string,object> update = result[REQ_MSG_UPDATE] as Dictionary<string,object>;

							Dialog dialog = Dialog.Create(gameObject);
							dialog.SetTitle(Master.StringAccessor.Get("DIALOG_APP_UPDATE_TITLE"));
							dialog.SetMessage(GetErrorMessage(_parameter));
							dialog.AddButton( Dialog.Button.Ok, ()=>{
								Application.OpenURL((update["url"] + string.Empty));
								this.CloseScene(_parameter);
							});
							ret = true;
						}


					}
				}else if(GetErrorCode(_parameter) == ASSET_VERSION_ERROR_CODE){
					if(response["result"] is IDictionary){
						Hashtable result = new Hashtable(response["result"] as IDictionary);
						if(result.ContainsKey(REQ_MSG_UPDATE)){
							Dictionary<string,object> update = result[REQ_MSG_UPDATE] as Dictionary<string,object>;

							Dialog dialog = Dialog.Create(gameObject);
							dialog.SetTitle(Master.StringAccessor.Get("DIALOG_NET_DOWNLOAD_NOTICE_TITLE"));
							dialog.SetMessage(GetErrorMessage(_parameter));
							dialog.AddButton( Dialog.Button.Ok, ()=>{ this.CloseScene(_parameter); });
							ret = true;
						}


					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// The retry dialog is built without a canvas. Retry resends the same RequestParameter through
	/// the singleton's RetryRequest, and the other button reboots.
	/// </summary>
	private void retryCallBack(RequestParameter _parameter){
		Dialog dialog = Dialog.CreateWithoutCanvas(null);
		dialog.SetMessage(_parameter.UserError);

		dialog.AddButton( Master.StringAccessor.Get("DIALOG_RETRY"), ()=>{ //リトライ
			QmaRequest.Instance.RetryRequest(_parameter);
		}
		);

		// On the title screen the second button reads as restart, and anywhere else as back to
		// title. Both call CloseScene.
		string stringKey = RootScene.isInTitle ? "DIALOG_RESTART" : "DIALOG_TOTITLE"; //タイトルへ/リスタート
		dialog.AddButton( Master.StringAccessor.Get(stringKey), ()=>{ this.CloseScene(_parameter); }
		);
	}

	/// <summary>
	/// 現在のシーンリロード.
	/// </summary>
	/// <param name="_parameter">Parameter.</param>
	public void CloseScene(RequestParameter _parameter){
		// The wipe flag is set before the reboot request.
		ScreenInfo.SetWipeForceFlg = true;
		RootScene.RebootRequest(false,false,false);
		// The close delegate is skipped when null. It is also skipped when its target is a
		// destroyed UnityEngine.Object, because that type's Equals reports a destroyed object as
		// equal to null.
		if(_parameter.CloseDelegate != null && !_parameter.CloseDelegate.Target.Equals(null)){
			_parameter.CloseDelegate(_parameter);
		}
	}

	/// <summary>
	/// 返却情報を分析して、共通したパラメータを反映させるなどの処理
	/// </summary>
	protected override bool ResponseHandling(RequestParameter _parameter ,ref QmaRequestStatus.Code _statusCode, ref string _error, ref string _userError ){
		// The shown paths always return true. The status code ref is left untouched, and only the
		// error strings are written for Api requests.
		bool ret = true;

		Hashtable response = _parameter.Response;
		RequestType requestType = _parameter.RequestType;
		if(response.ContainsKey("timestamp")){
			// サーバー時間の設定
			long timestamp = (long)response["timestamp"];
			ServerTime.Update(timestamp);
		}

		switch(requestType){
		case RequestType.Api:
		{
			// For Api requests, errorMessage becomes the user-facing text and debugMessage the
			// developer text. For example, "X" becomes "request failed. \n server error X", while
			// an empty debugMessage stays empty.
			if(response.ContainsKey("errorMessage")){
				_userError = response["errorMessage"] + string.Empty;
			}
			if(response.ContainsKey("debugMessage")){
				_error = response["debugMessage"] + string.Empty;
				if(_error.Length > 0){
					_error = "request failed. \n server error " + _error;
				}
			}
		}
			break;
		case RequestType.Other:
		{
			ret = true;
		}
			break;
		default:break;
		}

		// Section routing runs only when result is a dictionary. It is copied so that ContainsKey
		// works uniformly.
		if(response.ContainsKey("result") &&
			(response["result"] as IDictionary) != null){
			Hashtable result = new Hashtable(response["result"] as IDictionary);

			// Credentials are replaced only when both keys arrive together. They are then saved at
			// once to the account file, which RefreshAccount reads back.
			if(result.ContainsKey(REQ_MSG_TOKEN) && result.ContainsKey(REQ_MSG_PLAYER_ID)){
				this.playerId = result[REQ_MSG_PLAYER_ID] + string.Empty;
				this.token = result[REQ_MSG_TOKEN] + string.Empty;
				QmaAccountFile.GetInstance().player_id = playerId;
				QmaAccountFile.GetInstance().token = token;
				QmaAccountFile.GetInstance().Save();
			}

			if(result.ContainsKey(REQ_MSG_NOTIFICATION) && result[REQ_MSG_NOTIFICATION] != null){
				// A notification value of "0" turns push off and clears all scheduled local
				// notifications. Any other integer turns push on. A non-integer makes int.Parse
				// throw.
				bool flg = (int.Parse( result[REQ_MSG_NOTIFICATION] + string.Empty) == 0) ? false : true;
				QmaSettingFile setting = QmaSettingFile.GetInstance();
				setting.push_on = flg;
				setting.Save();

				//通知フラグを見て、通知が予約されていたら解除する
				if(setting.push_on == false){
					LocalNotificationHelper.RemoveAll();
				}
			}


			// A new ssid replaces the session that addCommonParameter sends with every later
			// request.
			if(result.ContainsKey(REQ_MSG_SESSION_ID)){
				this.session = result[REQ_MSG_SESSION_ID] + string.Empty;
			}

			// Each section below is independent: a missing key leaves that cache as it was, and
			// the sections are parsed in this fixed order.
			if(result.ContainsKey(REQ_MSG_USER_DATA)){
				ResponseCacheBase<UserDataCache>.Instance.Parse(result[REQ_MSG_USER_DATA]);
			}

			if(result.ContainsKey(REQ_MSG_SERVER_URL)){
				ResponseCacheBase<ServerURLCache>.Instance.Parse(result[REQ_MSG_SERVER_URL]);
			}

			if(result.ContainsKey(REQ_MSG_WEAPON)){
				ResponseCacheBase<WeaponCache>.Instance.Parse(result[REQ_MSG_WEAPON]);
			}

			if(result.ContainsKey(REQ_MSG_AVATAR)){
				ResponseCacheBase<AvatarCache>.Instance.Parse(result[REQ_MSG_AVATAR]);
			}

			if(result.ContainsKey(REQ_MSG_FRAGMENTS)){
				ResponseCacheBase<FragmentsCache>.Instance.Parse(result[REQ_MSG_FRAGMENTS]);
			}

			if(result.ContainsKey(REQ_MSG_ITEM)){
				ResponseCacheBase<ItemCache>.Instance.Parse(result[REQ_MSG_ITEM]);
			}
			if(result.ContainsKey(REQ_MSG_DUNGEON_STORY)){
				ResponseCacheBase<DungeonCache>.Instance.Parse(result[REQ_MSG_DUNGEON_STORY]);
			}
			if(result.ContainsKey(REQ_MSG_DUNGEON_WEEKLY)){
				ResponseCacheBase<DungeonWeekCache>.Instance.Parse(result[REQ_MSG_DUNGEON_WEEKLY]);
			}

			if(result.ContainsKey(REQ_MSG_CHARACTER)){
				ResponseCacheBase<CharacterCache>.Instance.Parse(result[REQ_MSG_CHARACTER]);
			}

			if(result.ContainsKey(REQ_MSG_ACHIEVEMENT)){
				ResponseCacheBase<QMAAchivement>.Instance.Parse(result[REQ_MSG_ACHIEVEMENT]);
			}
			if(result.ContainsKey(REQ_MSG_ACHIEVEMENT_BADGE)){
				ResponseCacheBase<AchievementBadgeCache>.Instance.Parse(result[REQ_MSG_ACHIEVEMENT_BADGE]);
			}
			if(result.ContainsKey(REQ_MSG_LOGIN_BONUS_INFO)){
				// Only the login bonus list cache has Clean called before Parse.
				ResponseCacheBase<LoginBonusListTypeCache>.Clean();
				ResponseCacheBase<LoginBonusListTypeCache>.Instance.Parse(result[REQ_MSG_LOGIN_BONUS_INFO]);
			}
			if(result.ContainsKey(REQ_MSG_COMPENSATION_INFO)){
				ResponseCacheBase<LoginBonusForceTypeCache>.Instance.Parse(result[REQ_MSG_COMPENSATION_INFO]);
			}
			if(result.ContainsKey(REQ_MSG_SCENARIO)){
				ResponseCacheBase<ScenarioCache>.Instance.Parse(result[REQ_MSG_SCENARIO]);
			}
			if(result.ContainsKey(REQ_MSG_CIRCLE_INFO)){
				ResponseCacheBase<CircleInfoCache>.Instance.Parse(result[REQ_MSG_CIRCLE_INFO]);
			}
			if(result.ContainsKey(REQ_MSG_TRANSIT)){
				ResponseCacheBase<TransitCache>.Instance.Parse(result[REQ_MSG_TRANSIT]);
			}
			if(result.ContainsKey(REQ_MSG_SPECIAL_MISSION_INFO)){
				ResponseCacheBase<SpecialMissionCache>.Instance.Parse(result[REQ_MSG_SPECIAL_MISSION_INFO]);
			}
			if(result.ContainsKey(REQ_MSG_QUIZ_TUTORIAL)){
				ResponseCacheBase<QuizTutorialCache>.Instance.Parse(result[REQ_MSG_QUIZ_TUTORIAL]);
			}
			if(result.ContainsKey(REQ_MSG_TUTORIAL)){
				ResponseCacheBase<TutorialCache>.Instance.Parse(result[REQ_MSG_TUTORIAL]);
			}
			if(result.ContainsKey(REQ_MSG_ACHIEVEMENT_LIST)){
				ResponseCacheBase<AchievementCache>.Instance.Parse(result[REQ_MSG_ACHIEVEMENT_LIST]);
			}
			if(result.ContainsKey(REQ_MSG_QUIZ_RECORD)){
				ResponseCacheBase<QuizRecordCache>.Instance.Parse(result[REQ_MSG_QUIZ_RECORD]);
			}
			if(result.ContainsKey(REQ_MSG_MAIL_BOX)){
				ResponseCacheBase<MailBoxCache>.Instance.Parse(result[REQ_MSG_MAIL_BOX]);
			}
			if(result.ContainsKey(REQ_MSG_PRESENT_BOX)){
				ResponseCacheBase<PresentBoxCache>.Instance.Parse(result[REQ_MSG_PRESENT_BOX]);
			}
			if(result.ContainsKey(REQ_MSG_SPECIAL_MISSION)){
				ResponseCacheBase<SpecialMissionUpdateCache>.Instance.Parse(result[REQ_MSG_SPECIAL_MISSION]);
			}
			if(result.ContainsKey(REQ_MSG_GAME_NOTIFICATION)){
				// The game_notification section is parsed only when the GameNotification singleton
				// exists, and is dropped otherwise.
				if(SingletonBehaviour<GameNotification>.Instance != null){

					SingletonBehaviour<GameNotification>.Instance.Parse(result[REQ_MSG_GAME_NOTIFICATION]);
				}
			}

			if(result.ContainsKey(REQ_MSG_BONUS_STATUS)){
				ResponseCacheBase<BonusStatusCache>.Instance.Parse(result[REQ_MSG_BONUS_STATUS]);
			}
			if(result.ContainsKey(REQ_MSG_GAME_FLAGS)){
				ResponseCacheBase<GameFlagsCache>.Instance.Parse(result[REQ_MSG_GAME_FLAGS]);
			}

			if(result.ContainsKey(REQ_MSG_ALBUM_LIST)){
				ResponseCacheBase<AlbumCache>.Instance.Parse(result[REQ_MSG_ALBUM_LIST]);

			}

			if(result.ContainsKey(REQ_MSG_EVENT_LIST)){
				ResponseCacheBase<EventListCache>.Instance.Parse(result[REQ_MSG_EVENT_LIST]);
			}
			// The presence of my_page_banner_info triggers parsing, but the cache is given the
			// whole result map rather than that single entry.
			if(result.ContainsKey("my_page_banner_info")){
				ResponseCacheBase<MyPageBannerInfoCache>.Instance.Parse(response["result"]);
			}
		}

		// This runs after every handled response, even one without a result map, so total power is
		// recorded each time.
		TotalPowerCapture.Instance.Regist(ResponseCacheUtil.GetTotalPower());

		return ret;
	}
		
	/// <summary>
	/// エラーチェック
	/// </summary>
	/// <returns>エラーならtrue</returns>
	/// <param name="_parameter">Parameter.</param>
	public static bool IsErrorResponse(RequestParameter _parameter){
		// A null parameter gives false and a null response gives true. A missing resultCode gives
		// false. Any resultCode other than "200", for example "503", gives true.
		bool ret = false;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if( response == null){
			ret = true;
			return ret;
		}
		
		if(response.ContainsKey("resultCode")){
			string resultCode = response["resultCode"] + string.Empty;
			
			if(resultCode != RESULT_OK){
				//エラーランタイム生成
				ret = true;
			}
		}

		return ret;
	}

	/// <summary>
	/// The enum value is mapped to a string key, and gameState.category_maintenance_status is
	/// searched for an entry equal to it. Gacha maps to "gacha". A null response counts as under
	/// maintenance.
	/// </summary>
	public static bool IsPartialMaintenance(RequestParameter _parameter, PartialMaintenanceType _type){
		bool ret = false;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if( response == null){
			ret = true;
			return ret;
		}
		// Any type without a case keeps the empty key, so it matches only a list entry that
		// converts to an empty string.
		string typeKey = string.Empty;
		switch(_type){
		case PartialMaintenanceType.Gacha:
			{
				typeKey = "gacha";
			}
			break;
		}
		if(response.ContainsKey("gameState") && response["gameState"] is IDictionary){
			Hashtable gameState = new Hashtable(response["gameState"] as IDictionary);
			IList maintenanceStatuses = gameState["category_maintenance_status"] as IList;
			for (int i = 0; maintenanceStatuses != null && i < maintenanceStatuses.Count; i++) {
				if((maintenanceStatuses[i] + string.Empty) == typeKey){
					ret = true;
					break;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Reads body from gameState.category_maintenance_info. It returns an empty string when the
	/// parameter, response, gameState or info is absent.
	/// </summary>
	public static string GetPartialMaintenanceMessage(RequestParameter _parameter){
		string ret = string.Empty;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if( response == null){
			return ret;
		}
		if(response.ContainsKey("gameState") && response["gameState"] is IDictionary){
			Hashtable gameState = new Hashtable(response["gameState"] as IDictionary);
			if(gameState.ContainsKey("category_maintenance_info")){
				Hashtable maintenance_info = new Hashtable(gameState["category_maintenance_info"] as IDictionary);
				ret = maintenance_info["body"] + string.Empty;
			}
		}
		
		return ret;
	}
	/// <summary>
	/// Same lookup as the message, but reads the title field of category_maintenance_info.
	/// </summary>
	public static string GetPartialMaintenanceTitle(RequestParameter _parameter){
		string ret = string.Empty;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if( response == null){
			return ret;
		}
		if(response.ContainsKey("gameState") && response["gameState"] is IDictionary){
			Hashtable gameState = new Hashtable(response["gameState"] as IDictionary);
			if(gameState.ContainsKey("category_maintenance_info")){
				Hashtable maintenance_info = new Hashtable(gameState["category_maintenance_info"] as IDictionary);
				ret = maintenance_info["title"] + string.Empty;
			}
		}
		
		return ret;
	}

	/// <summary>
	/// Fills in only the title and message. The caller adds the buttons.
	/// </summary>
	public static Dialog CreatePartialMaintenanceDialog(RequestParameter _parameter,GameObject _parent){
		Dialog dialog = Dialog.Create(_parent);
		dialog.SetTitle(GetPartialMaintenanceTitle(_parameter));
		dialog.SetMessage(GetPartialMaintenanceMessage(_parameter));
		return dialog;
	}
	public static Dialog CreatePartialMaintenanceDialogWithoutCanvas(RequestParameter _parameter, GameObject _parent = null){
		Dialog dialog = Dialog.CreateWithoutCanvas(_parent);
		dialog.SetTitle(GetPartialMaintenanceTitle(_parameter));
		dialog.SetMessage(GetPartialMaintenanceMessage(_parameter));
		return dialog;
	}



	/// <summary>
	/// Returns the errorCode as a string, or empty when the parameter is null or the key is
	/// missing. forceMovingCallBack compares it to the VER, MNT and BND codes.
	/// </summary>
	public static string GetErrorCode(RequestParameter _parameter){
		string ret = string.Empty;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if(response.ContainsKey("errorCode")){
			ret = response["errorCode"] + string.Empty;
		}
		
		return ret;
	}

	/// <summary>
	/// Starts from errorMessage. On the title screen, errorMessageTitle replaces it when present.
	/// </summary>
	public static string GetErrorMessage(RequestParameter _parameter){
		string ret = string.Empty;
		if(_parameter == null){ return ret; }
		Hashtable response = _parameter.Response;
		if(response.ContainsKey("errorMessage")){
			ret = response["errorMessage"] + string.Empty;
		}
		//タイトル画面からだと強制アップデート
		if(RootScene.isInTitle && response.ContainsKey("errorMessageTitle")){
			ret = ret = response["errorMessageTitle"] + string.Empty;
		}
		return ret;
	}
	/// <summary>
	/// Sets only the error message text. The title and buttons are left to the caller.
	/// </summary>
	public static Dialog CreateErrorDialog(RequestParameter _parameter,GameObject _parent){
		Dialog dialog = Dialog.Create(_parent);
		dialog.SetMessage(GetErrorMessage(_parameter));
		return dialog;
	}
	public static Dialog CreateErrorWithoutCanvas(RequestParameter _parameter, GameObject _parent = null){
		Dialog dialog = Dialog.CreateWithoutCanvas(_parent);
		dialog.SetMessage(GetErrorMessage(_parameter));
		return dialog;
	}

	public static string GetDebugMessage(RequestParameter _parameter){
		string ret = string.Empty;
		return ret;
	}

	/// <summary>
	/// Gacha is the only member. IsPartialMaintenance matches it through the string gacha, not
	/// through this number.
	/// </summary>
	public enum PartialMaintenanceType
	{
		Gacha = 2,
	}
}
