/*
 * Settings window that links the current account to an external ID for a later transfer. Tapping
 * the ID button asks the server for a login URL, opens it in a full-screen web view and polls each
 * frame for the app to receive a redirect URL. The code taken from that URL is sent in an
 * association request. If the server asks for an overwrite, a Yes/No dialog either resends the
 * request with overwrite set or ends the same way as a closed web view. enableButton stays false
 * from the tap until a dialog or failure path sets it back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using GameRequest;

public class TransitSettingWindow : MonoBehaviour
{
    /// <summary>
    /// Passed escaped as the redirect_uri, so the login page returns to the app through this
    /// scheme.
    /// </summary>
    private const string RedirectKey = "jp.garvetra.qmalf://konamiid";

	[SerializeField, ObjNullChecker.NotNull]
	[Header("GameObject")]
	private TextMeshProUGUI title = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI description = null;

    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI attention = null;

    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI garvetraIDButtonLabel = null;

    [SerializeField, ObjNullChecker.NotNull]
    private Animator animator = null;

	[SerializeField, ObjNullChecker.NotNull]
	[Header("Button")]
	private Button back = null;

	[SerializeField, ObjNullChecker.NotNull]
	private Button garvetraIDButton = null;

	private UnityAction closeAction = null;
    /// <summary>
    /// Set by the opener. TransitWindow uses it to destroy this window and unregister its back key.
    /// </summary>
    public UnityAction CloseAction{
        get{
            return closeAction;
        }
        set{
            closeAction = value;
        }
    }

    /// <summary>
    /// Request failure callback. It re-enables the buttons and routes through onTapBack.
    /// </summary>
    private void close(RequestParameter _parameter)
    {
        enableButton = true;
        onTapBack();
    }

	private void Awake()
	{
	}

    private bool enableButton = true;

	/// <summary>
	/// Texts come from master strings looked up by key. Listeners are wired here, so the buttons do
	/// nothing until Start has run.
	/// </summary>
	void Start () {
        animator.SetTrigger("in");
        title.text = Master.StringAccessor.Get("TRANSIT_SETTING_TITLE");
        description.text = Master.StringAccessor.Get("TRANSIT_SETTING_DESCRIPTION");
        attention.text = Master.StringAccessor.Get("TRANSIT_SETTING_ATTENTION");
        garvetraIDButtonLabel.text = Master.StringAccessor.Get("TRANSIT_SETTING_KONAMIID_BUTTON");
        enableButton = true;
		back.onClick.AddListener(onTapBack);
        garvetraIDButton.onClick.AddListener(onTapGarvetraId);
	}

	private void onTapBack()
	{
		if (enableButton == false) { return; }
		SoundPlayer.PlaySe("SD_TEACHER2");
		if(closeAction != null){
			closeAction();
		}
        
	}

    /// <summary>
    /// Disables further taps until a callback re-enables them. A failed request goes to close,
    /// which shuts the window.
    /// </summary>
    private void onTapGarvetraId()
    {
		if (enableButton == false) { return; }
      
        enableButton = false;
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        Transit.GetGarvetraIdURL(getGarvetraIdUrlEndCallback, null, close);
    }

    private void getGarvetraIdUrlEndCallback(RequestParameter _parameter)
    {
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK(null);
            enableButton = true;
        }
        else
        {
            // The server URL is extended with the escaped redirect and entry=1. The start window
            // sends entry=0 for the same request.
            string _url = string.Empty;
            Hashtable _tbl = _parameter.Response;
            if (_tbl.ContainsKey("result") && _tbl["result"] is IDictionary)
            {
                Hashtable _resultTbl = new Hashtable((IDictionary)_tbl["result"]);
                if (_resultTbl.ContainsKey("url"))
                {
                    _url = _resultTbl["url"] + string.Empty;
                    _url += "&redirect_uri=" + WWW.EscapeURL(RedirectKey);
                    _url += "&entry=1";
                    // webviewClose is the web view's close callback and is treated as a failed
                    // link. checkIntent is started by name so that webviewClose can stop it by
                    // name.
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
        _dialog.SetMessage(Master.StringAccessor.Get("TRANSIT_SETTING_WEBVIEW_FAILD"));
        _dialog.AddButtonSetOK(null);
        enableButton = true;
        StopCoroutine("checkIntent");
    }

    /// <summary>
    /// Polls once per frame until the plugin reports a non-empty launch URL. It then clears that
    /// URL so it is not handled twice, closes the web view and strips the fixed prefix to get the
    /// code.
    /// </summary>
    private IEnumerator checkIntent()
    {
        string _param = null;
        while (true)
        {
            yield return null; // これをしないとまぁまぁ固まる

			_param = IntentPlugin.Instance.GetInitializeUrl();
            if (_param != null && _param.Length > 0)
            {
                IntentPlugin.Instance.ClearInitializeUrl();
                SingletonBehaviour<WebviewManager>.Instance.CloseWindow();
                string _code = _param.Replace("jp.garvetra.qmalf://konamiid?code=", string.Empty);
                int _overwrite = 0;
                // The code rides along as UserData so an overwrite confirmation can resend it.
                Transit.AssociateGarvetraId(_code, _overwrite, associateGarvetraIdEndCallback, _code, close);
				break;
            }
        }
    }
    private void associateGarvetraIdEndCallback(RequestParameter _parameter)
    {
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK(null);
            enableButton = true;
        }
        else
        {
            Hashtable _tbl = _parameter.Response;
            if (_tbl.ContainsKey("result") && _tbl["result"] is IDictionary)
            {
                Hashtable _resultTbl = new Hashtable((IDictionary)_tbl["result"]);
                bool _hasOverwrite = false;
                string _message = string.Empty;

                if(_resultTbl.ContainsKey("overwrite_confirm")){
                    // Any nonzero overwrite_confirm asks the user to confirm, using the
                    // server-supplied message. For example, 1 shows the Yes/No dialog, while 0 or
                    // a missing key finishes.
                    _hasOverwrite = !(int.Parse(_resultTbl["overwrite_confirm"] + string.Empty) == 0);
                }
                if(_resultTbl.ContainsKey("overwrite_message")){
                    _message = _resultTbl["overwrite_message"] + string.Empty;
                }

                if(_hasOverwrite){
                    Dialog _dialog = Dialog.CreateWithoutCanvas();
                    _dialog.SetTitle(Dialog.Title.Confirm);
                    _dialog.SetMessage(_message);
                    _dialog.AddButtonSetYesNo(() =>
                    {
                        onTapOverwriteConfirmYes(_parameter.UserData + string.Empty);
                    }, onTapOverwriteConfirmNo);
                }else{
                    enableButton = true;
                    Dialog _dialog = Dialog.CreateWithoutCanvas();
                    _dialog.SetTitle(Dialog.Title.Result);
                    _dialog.SetMessage("引継ぎ設定が完了しました");
                    _dialog.AddButtonSetOK(() =>
                    {
                        // close re-enables the buttons and goes through onTapBack, which plays the
                        // back sound and runs CloseAction.
                        close(null);
                    });
                }
            }
        }
    }

    private void onTapOverwriteConfirmYes(string _code)
    {
        int _overwrite = 1;
        // Resends the association with overwrite set to 1.
        Transit.AssociateGarvetraId(_code, _overwrite, associateGarvetraIdEndCallback, null, close);
    }

    private void onTapOverwriteConfirmNo()
    {
        // Declining reuses the web-view-closed path: it shows a caution dialog, re-enables the
        // buttons and stops polling.
        webviewClose();
    }
}
