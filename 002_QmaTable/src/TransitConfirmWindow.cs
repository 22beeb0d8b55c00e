/*
 * Confirmation dialog for completing an account transfer. Initialize fills the player details, the
 * two vm_amounts values and the remaining transfer count from a server result table, then wires
 * the buttons. OK sends the completion request with the user id and the code passed in, while
 * cancel and back call the close action. A successful request leads to a result dialog whose OK
 * calls the finish action. The enableButton flag blocks repeated taps while a request is in
 * flight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using System.Collections;
using System.Collections.Generic;
using GameRequest;

public class TransitConfirmWindow : MonoBehaviour
{
	[SerializeField, ObjNullChecker.NotNull]
	[Header("GameObject")]
	private TextMeshProUGUI playerId = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI playerName = null;

    [SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI stone = null;

    [SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI attention = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI remain = null;

	[SerializeField, ObjNullChecker.NotNull]
	[Header("Button")]
    private Button cancel = null;

    [SerializeField, ObjNullChecker.NotNull]
    private Button ok = null;

    [SerializeField, ObjNullChecker.NotNull]
    private Button back = null;

    private UnityAction closeAction = null;
    private UnityAction finishAction = null;
    public UnityAction CloseAction
    {
        set
        {
            closeAction = value;
        }
    }
    public UnityAction FinishAction
    {
        set
        {
            finishAction = value;
        }
    }

    /// <summary>
    /// Request failure path. It re-enables the buttons first so the guard in onTapCancel passes,
    /// then closes the window.
    /// </summary>
    private void close(RequestParameter _parameter)
    {
        enableButton = true;
        onTapCancel();
    }

    private bool enableButton = true;

    /// <summary>
    /// Missing keys leave the matching text unchanged and userId at 0. Numeric fields go through
    /// Parse, which throws on text that is not a number. Listeners are added, not replaced, on each
    /// call.
    /// </summary>
    public void Initialize(Hashtable _tbl, string _code)
    {
        uint userId = 0;
        if(_tbl.ContainsKey("result") && _tbl["result"] is IDictionary){
            Hashtable _resultTbl = new Hashtable((IDictionary)_tbl["result"]);
            if(_resultTbl.ContainsKey("user_id")){
                userId = uint.Parse(_resultTbl["user_id"] + string.Empty);
            }
            if(_resultTbl.ContainsKey("player_id")){
                playerId.text = _resultTbl["player_id"] + string.Empty;
            }
            if(_resultTbl.ContainsKey("name")){
                playerName.text = _resultTbl["name"] + string.Empty;
            }
            if(_resultTbl.ContainsKey("vm_amounts") && _resultTbl.ContainsKey("vm_amounts_free")){
                stone.text = "有償魔法石 " + _resultTbl["vm_amounts"] + "個" + "\n" + "無償魔法石 " + _resultTbl["vm_amounts_free"] + "個";
            }
            if(_resultTbl.ContainsKey("transit_count") && _resultTbl.ContainsKey("max_transit_count")){
                int _max = int.Parse(_resultTbl["max_transit_count"] + string.Empty);
                
                int _sub = int.Parse(_resultTbl["transit_count"] + string.Empty);

                // Remaining transfers gate the OK button. Max 3 with 3 used gives 0 and disables
                // OK, while 3 with 1 used gives 2 and enables it.
                int _rem = _max - _sub;
                remain.text = "あと" + _rem + "回";
                if(_rem <= 0){
                    ok.interactable = false;
                }else{
                    ok.interactable = true;
                }
            }
        }

        enableButton = true;

        // userId and _code are captured here, so OK sends the values read at initialization.
        ok.onClick.AddListener(() =>
        {
            onTapOk(userId, _code);
        });
        back.onClick.AddListener(onTapCancel);
        cancel.onClick.AddListener(onTapCancel);
    }

    private void onTapCancel()
    {
        if (enableButton == false) { return; }
        SoundPlayer.PlaySe("SD_TEACHER2");
        if (closeAction != null)
        {
            closeAction();
        }
    }

    private void onTapOk(uint _userId, string _code)
    {
        if (enableButton == false) { return; }
        // The flag is cleared before the request and set back by either callback, so a second tap
        // cannot send a duplicate.
        enableButton = false;
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        Transit.CompleteGarvetraId(_userId, _code, completeGarvetraIdEndCallback, null, close);
    }

    private void completeGarvetraIdEndCallback(RequestParameter _parameter)
    {
        enableButton = true;
        // Either way the buttons are re-enabled. The error dialog's OK closes the window, while
        // the success dialog's OK runs the finish action instead.
        if (QmaRequest.IsErrorResponse(_parameter))
        {
            Dialog _dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            _dialog.AddButtonSetOK(() =>
            {
                close(null);
            });
        }
        else
        {
            Dialog _dialog = Dialog.CreateWithoutCanvas();
            _dialog.SetTitle(Dialog.Title.Result);
            _dialog.SetMessage("引継ぎが完了しました");
            _dialog.AddButtonSetOK(onTapFinish);

        }
    }

    private void onTapFinish()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
        if (finishAction != null)
        {
            finishAction();
        }
    }
}
