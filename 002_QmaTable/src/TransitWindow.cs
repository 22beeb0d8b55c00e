/*
 * Singleton that spawns the transfer settings and confirm windows and decides when to remind the
 * player to set up a transfer. CheckTransit runs the caller's callback at once when the transfer
 * is already complete, the tutorial is unfinished or the stored reminder time is still ahead.
 * Otherwise it opens the settings window, which calls the callback on close, and stores the next
 * reminder time.
 */
using System.Collections;
using UnityEngine;
using System;
using UnityEngine.Events;
using TMPro;
using GameRequest;

public class TransitWindow : SingletonBehaviour<TransitWindow>
{
    private const string TransitRemindKey = "TransitRemindKey";
    private const string TransitBackKey = "TransitBackKey";

	[SerializeField, ObjNullChecker.NotNull]
	private TransitSettingWindow settingWindow = null;

	[SerializeField, ObjNullChecker.NotNull]
	private TransitConfirmWindow confirmWindow = null;

	protected override void initialize()
	{
		base.initialize();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void OpenSetting(UnityAction _close){
		TransitSettingWindow _tmp = Instantiate(settingWindow, this.transform);
        // Renaming to the prefab name drops the suffix Unity adds to instantiated copies.
        _tmp.transform.name = settingWindow.name;
        _tmp.name = settingWindow.name;
        // Shared by the back button path and the back key. It destroys the window, runs the
        // caller's callback and removes the key.
        _tmp.CloseAction = () =>
        {
            DestroyObject(_tmp.gameObject);
            if(_close != null){
                _close();
            }
            SingletonBehaviour<BackKeyManager>.Instance.Unregist(TransitBackKey);
        };

        SingletonBehaviour<BackKeyManager>.Instance.Regist(TransitBackKey, () =>
        {
			_tmp.CloseAction();
        });
    }

    public void OpenConfirm(Hashtable _tbl, string _code, UnityAction _finish)
    {
        TransitConfirmWindow _tmp = Instantiate(confirmWindow, this.transform);
        _tmp.transform.name = confirmWindow.name;
        _tmp.name = confirmWindow.name;
        _tmp.Initialize(_tbl, _code);

        // Cancel only destroys the window. The caller's callback runs only on finish.
        _tmp.CloseAction = () =>
        {
            DestroyObject(_tmp.gameObject);
        };

        _tmp.FinishAction = () =>
        {
            DestroyObject(_tmp.gameObject);
            if(_finish != null){
                _finish();
            }
        };
    }

    public void CheckTransit(UnityAction _close)
    {
        bool _hasTransit = ResponseCacheBase<TransitCache>.Instance.CompleteGarvetraId;
        if(_hasTransit){
            if (_close != null)
            {
                _close();
            }
        }else{
            bool _beginMain = ResponseCacheBase<TutorialCache>.Instance.EndTutorial;
            if(_beginMain == false){
                if(_close != null){
                    _close();
                }
            }else{
                object _obj = QmaSettingFile.GetInstance().GetSaveData(TransitRemindKey);
                if(_obj == null){
                    OpenSetting(_close);
                    saveNextTime();
                }else{
                    // The saved value is DateTime ticks written by saveNextTime. For example, a
                    // stored time one day after now keeps the window closed, while one at or
                    // before now reopens it.
                    DateTime _next = new DateTime(long.Parse(_obj + string.Empty));
                    DateTime _now = ServerTime.GetDateTime;
                    if(_next > _now){
                        if(_close != null){
                            _close();
                        }
                    }else{
                        OpenSetting(_close);
                        saveNextTime();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the next reminder time as ticks and saves the file at once.
    /// </summary>
    private void saveNextTime(){
        DateTime _next = Utils.NextSeparationMonth();
        QmaSettingFile.GetInstance().SetSaveData(TransitRemindKey, _next.Ticks);
        QmaSettingFile.GetInstance().Save();
    }

}
