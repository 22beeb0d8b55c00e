/*
 * Shows the logo animation, then wipes to white and exits. A tap skips the logo only when the
 * saved skip key equals the running app version, and a full viewing saves that version. Update
 * moves through WAIT, DECIDE, WAIT_WIPE and END, and calls the base Update every frame.
 */
using UnityEngine;

public class LogoScene : SceneFlowBase
{
	[SerializeField]
	private Animator animatorLogo;
	private STEP step = STEP.WAIT;

	private enum STEP
	{
		WAIT = 0,
		DECIDE,
		WAIT_WIPE,
		END
	}

	QmaSettingFile setting;
	bool enableSkip;
	readonly static string SKIPKEY = "konamilogo_skip_ver";

	// 初期処理
	void Start()
	{
		setting = QmaSettingFile.GetInstance();
		object value = setting.GetSaveData(SKIPKEY);
		enableSkip = false;
		if (value != null)
		{
			string version = value as string;
			// CompareTo returns 0 only on an exact match, so any change of Application.version
			// makes the logo unskippable again for one viewing.
			if (version.CompareTo(Application.version) == 0)
			{
				enableSkip = true;
			}
		}

		// 開始
		ScreenInfo.WipeOut();
	}

	// 更新処理
	void Update()
	{
		switch (step)
		{
			case STEP.WAIT:
				if(enableSkip && QMAInput.GetTouchCount() > 0)
				{
					step = STEP.DECIDE;
				}
				if (animatorLogo.GetCurrentAnimatorStateInfo(0).IsName("logo_end"))
				{
					step = STEP.DECIDE;
				}
				break;

			case STEP.DECIDE:
				// ワイプアウト開始
				ScreenInfo.WipeIn(ScreenInfo.WipePattern.White, true, false, false, QmaEnums.TipsType.Other);
				// The version is saved only after a full viewing, because when skipping is enabled
				// the stored value already matches.
				if(!enableSkip)
				{
					//ワイプ開始すると消えてしまうので、そのあとにスキップバージョンを更新
					setting = QmaSettingFile.GetInstance();
					setting.SetSaveData(SKIPKEY, Application.version);
					setting.Save();
				}

				step = STEP.WAIT_WIPE;
				break;

			case STEP.WAIT_WIPE:
				// 消えるまで待機
				if (ScreenInfo.IsWipeSync())
				{
					Exit();
					step = STEP.END;
				}
				break;

			case STEP.END:
				break;

			default:
				break;
		}
		base.Update();
	}

}
