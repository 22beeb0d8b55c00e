/*
 * Sets up the achievement screen. Awake hands a black wipe-in coroutine to the base class. Start
 * hooks up the platform button, runs the base start, and then wipes the screen out once any
 * running wipe has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Achievement : MyPageSceneBase
{
	// mainの設定項目
	[SerializeField]
	GameObject m_achievementNodePrefab;
	[SerializeField]
	Transform m_challangeListRoot;

	[SerializeField]
	Button m_platformButton;

	Dialog m_dialog = null;

	void Awake()
	{
		base.Awake();
		// Calling CoFadeOut only builds the iterator. None of its body runs until the base class
		// steps through it.
		CoPreExitUserProcess = CoFadeOut();
	}

	protected override IEnumerator Start()
	{
		// ボタン設定
		m_platformButton.onClick.AddListener(OnTapPlatformButton);

		yield return base.Start();


		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();

	}

	private void OnTapPlatformButton()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		ResponseCacheBase<QMAAchivement>.Instance.OpenWindow();
	}

	protected override void Update()
	{
		base.Update();
	}

	private IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}
}
