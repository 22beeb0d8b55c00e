/*
 * Applies one of three frame-rate presets and turns vSync off so that targetFrameRate takes
 * effect. High runs at 60 fps with a 0.02 s physics step; Middle and Low both run at 30 fps with
 * 0.04 s.
 */
using UnityEngine;


public class FpsUtil
{
	////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// FPSを指定して、アプリの「描画コマンド発行」・「更新処理頻度」を指定する
	/// VSync設定が1なら60FPSになる
	/// </summary>
	public enum FpsSetting{
		High,
		Middle,
		Low,
	}

	public static void SetFps( FpsSetting fps ){
		switch ( fps ) {
		case FpsSetting.High:
			Application.targetFrameRate = 60;
			QualitySettings.vSyncCount = 0;
			Time.fixedDeltaTime = 0.02f;	// default = 0.02
			break;
		case FpsSetting.Middle:
			Application.targetFrameRate = 30;
			QualitySettings.vSyncCount = 0;
			Time.fixedDeltaTime = 0.04f;	// default = 0.02
			break;
		case FpsSetting.Low:
			Application.targetFrameRate = 30;
			QualitySettings.vSyncCount = 0;
			Time.fixedDeltaTime = 0.04f;	// default = 0.02
			break;
		default:
			// Only a value outside the enum, such as a cast integer, reaches this branch.
			throw new System.Exception();
		}
	}
	/////////////////////////////////
}
