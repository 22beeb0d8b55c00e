/*
 * A MyPageSceneBase screen that waits out any running wipe, then wipes the screen in. It reads
 * from the scene argument which footer button opened it, so that it can fade to black on exit and
 * reactivate that button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class Wanted : MyPageSceneBase
{
    public static readonly string ReturnKey = "footer.LastKind";
    /// <summary>footerで開いた場合呼び元表示に戻るためにこの画面が開かれたボタン種類を保持 </summary>
    private FooterMenu.ButtonKind m_return_footerkind = FooterMenu.ButtonKind.Mission;

    void Awake()
    {
        base.Awake();

        this.SetBackButtonEvent(OnExitButtonPush);
    }

    protected override IEnumerator Start()
    {
        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();

        yield return base.Start();
        // If there is no Hashtable argument or no ReturnKey entry, the value stays Mission, and on
        // exit Mission leaves the footer unchanged.
        m_return_footerkind = FooterMenu.ButtonKind.Mission;
        var arg = userData.sceneArg as Hashtable;
        if(arg != null){
			if(arg.ContainsKey(ReturnKey))
				m_return_footerkind = (FooterMenu.ButtonKind)arg[ReturnKey];
		}
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// 退出ボタンを押した際の処理
    /// </summary>
    public void OnExitButtonPush()
    {
        // The fade coroutine is assigned before Exit is called, so it is already in place when
        // Exit runs.
        this.CoPreExitUserProcess = CoFadeOut();
        if (m_return_footerkind != FooterMenu.ButtonKind.Mission)
            SingletonBehaviour<FooterMenu>.Instance.ActiveButton(m_return_footerkind);
        this.Exit();
    }

    private IEnumerator CoFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
        // フェードアウト
        yield return ScreenInfo.WaitWipe();
    }
}
