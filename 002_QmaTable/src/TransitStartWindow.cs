/*
 * Start-of-transfer window for bringing an existing account onto this device. The ID button
 * records the current player id, requests a login URL, opens it in a web view and polls for the
 * redirect URL. The extracted code is sent as a reservation, and on success TransitWindow opens
 * the confirmation dialog. When that dialog finishes, this window is closed through its close
 * button, and FinishAction learns whether the player id stayed the same.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using GameRequest;

public class TransitStartWindow : MonoBehaviour
{
    /// <summary>
    /// Back-key registration name, which close removes.
    /// </summary>
    private const string BackKeyManagerKey = "TransitStartWindow";
    private const string RedirectKey = "jp.garvetra.qmalf://konamiid";

	[SerializeField, ObjNullChecker.NotNull]
	[Header("GameObject")]
	private TextMeshProUGUI title = null;

    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI attention = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button transitButton = null;

    [SerializeField, ObjNullChecker.NotNull]
    private Button transitGarvetraIdButton = null;

    [SerializeField, ObjNullChecker.NotNull]
    private Button closeButton = null;

    [SerializeField, ObjNullChecker.NotNull]
	private Button contactButton = null;

    private UnityAction<bool> finishAction = null;

	private string beforePlayerId = string.Empty;

	public UnityAction<bool> FinishAction
	{
		set
		{
			finishAction = value;
		}
	}

	/// <summary>
	/// The back key is only registered once the transit button is tapped. Pressing it then acts
	/// like the close button.
	/// </summary>
	public void RegistBackKey()
	{
		transitButton.onClick.AddListener(() =>
		{
			SingletonBehaviour<BackKeyManager>.Instance.Regist(BackKeyManagerKey, () =>
			{
				closeButton.onClick.Invoke();
			});
		});
	}

    /// <summary>
    /// Only unregisters the back key and destroys nothing. Request failures also route here.
    /// </summary>
    private void close(RequestParameter _parameter)
    {
        SingletonBehaviour<BackKeyManager>.Instance.Unregist(BackKeyManagerKey);
    }

	void Start () {
        attention.text = Master.StringAccessor.Get("TRANSIT_START_ATTENTION");
        transitGarvetraIdButton.onClick.AddListener(onTapGarvetraId);
        contactButton.onClick.AddListener(onTapContact);

        // Close plays the back sound and unregisters the back key.
        closeButton.onClick.AddListener(() =>
        {
            SoundPlayer.PlaySe("SD_TEACHER2");
            close(null);
        });
	}

    private void onTapGarvetraId()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
		// Saved before the transfer so the finish callback can tell whether the account changed.
		beforePlayerId = QmaAccountFile.GetInstance().player_id;
		GameRequest.Transit.GetGarvetraIdURL(getGarvetraIdUrlEndCallback, null, close);
    }

    private void onTapContact()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        SingletonBehaviour<WebviewManager>.Instance.Open(Utils.GetContactAccountUri().ToString(), string.Empty);
    }

    private void getGarvetraIdUrlEndCallback(RequestParameter _parameter)
    {
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK(null);
        }
        else
        {
            string _url = string.Empty;
            Hashtable _tbl = _parameter.Response;
            if(_tbl.ContainsKey("result") && _tbl["result"] is IDictionary){
                Hashtable _resultTbl = new Hashtable((IDictionary)_tbl["result"]);
                if(_resultTbl.ContainsKey("url")){
                    _url = _resultTbl["url"] + string.Empty;
                    _url += "&redirect_uri=" + WWW.EscapeURL(RedirectKey);
                    // Uses entry=0 here, versus entry=1 in the settings window for the same URL
                    // request.
                    _url += "&entry=0";
                    SingletonBehaviour<WebviewManager>.Instance.Open(_url, title.text, WebviewManager.WindowType.FullScreen, webviewClose);
                    StartCoroutine("checkIntent");
                }
            }
        }
    }

    private void webviewClose()
    {
        Dialog _dialog = Dialog.CreateWithoutCanvas();
        _dialog.SetTitle(Dialog.Title.Caution);
        _dialog.SetMessage(Master.StringAccessor.Get("TRANSIT_START_WEBVIEW_FAILED"));
        _dialog.AddButtonSetOK(null);
        // Stops the checkIntent poll by name, so a redirect arriving after the web view closes is
        // ignored.
        StopCoroutine("checkIntent");
    }

    private IEnumerator checkIntent()
    {
        string _param = null;
        while(true){
            yield return null; // これをしないとまぁまぁ固まる

            _param = IntentPlugin.Instance.GetInitializeUrl();
            if (_param != null && _param.Length > 0)
            {
                IntentPlugin.Instance.ClearInitializeUrl();
                SingletonBehaviour<WebviewManager>.Instance.CloseWindow();
                // Stripping the fixed redirect prefix leaves the code. A URL without that exact
                // prefix passes through unchanged.
                string _code = _param.Replace("jp.garvetra.qmalf://konamiid?code=", string.Empty);
                // The code is passed as UserData so the callback can hand it to the confirm
                // dialog.
                Transit.ReserveGarvetraId(_code, reserveGarvetraIdEndCallback, _code, close);
                break;
            }
        }
    }

    private void reserveGarvetraIdEndCallback(RequestParameter _parameter)
    {
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK(null);
        }
        else
        {
			// Both the server response and the code go to the confirm dialog, whose completion
			// request uses them.
			string _code = _parameter.UserData + string.Empty;
			SingletonBehaviour<TransitWindow>.Instance.OpenConfirm(_parameter.Response, _code, () =>
			{
				closeButton.onClick.Invoke();
				string _playerId = QmaAccountFile.GetInstance().player_id;
				bool _isSameClient = false;
				// For example, player id A before and A after gives true, while A then B gives
				// false.
				if (beforePlayerId == _playerId) { _isSameClient = true; }
				if (finishAction != null)
				{
					finishAction(_isSameClient);
				}
			});
        }
    }
}
