/*
 * Records the screen size at startup and derives three target sizes from it. High caps the width
 * at 1080 and scales the height by the same whole-number percent, while Middle and Low scale High
 * to 83% and 66%. SetResolution applies one of the three and keeps the current fullscreen state.
 */
using UnityEngine;
using QmaEnums;

/// <summary>
/// 解像度切り替え
/// </summary>
public class ResoUtil
{
	/*元の解像度*/
	static RESO_INFO	org;
	/*変更先の解像度*/
	static RESO_INFO	high;
	static RESO_INFO	middle;
	static RESO_INFO	low;

	public enum ResoSetting
	{
		High,
		Middle,
		Low
	};

	public struct RESO_INFO
	{
		public int w;
		public int h;
		public RESO_INFO(int _w, int _h)
		{
			w = _w;
			h = _h;
		}

		public override string ToString()
		{
			return w + "x" + h;
		}
	}

	/*起動時に自動的に実行される*/
	[RuntimeInitializeOnLoadMethod]
	static void OnRuntimeMethodLoad()
	{
		/*元の解像度を設定*/
		org	= new RESO_INFO( Screen.width, Screen.height );

		/*出力解像度を落とす*/
		int w, h;
		const int SCREEN_HEIGHT_PER = 66;
        // (100 - 66) / 2 + 66 = 83, halfway between 66% and 100%.
        const int SCREEN_HEIGHT_PER_MID = (100 - SCREEN_HEIGHT_PER) / 2 + SCREEN_HEIGHT_PER;
        if (org.w > 1080)
        {
            w = 1080;
            //横に比率を掛けてハイトも算出
            int perW = (100 * 1080) / org.w;
            // The ratio is taken in whole percent. For 1440x2560, 108000 / 1440 = 75 gives a
            // height of 1920, so High is 1080x1920, Middle 896x1593 and Low 712x1267 after
            // truncation.
            h = (org.h * perW) / 100;
        }
        else
        {
            w = org.w;
            h = org.h;
        }
		high = new RESO_INFO(w, h);

		w = (high.w * SCREEN_HEIGHT_PER_MID) / 100;
		h = (high.h * SCREEN_HEIGHT_PER_MID) / 100;
		middle = new RESO_INFO(w, h);

		w = (high.w * SCREEN_HEIGHT_PER) / 100;
		h = (high.h * SCREEN_HEIGHT_PER) / 100;
		low = new RESO_INFO(w, h);
	}

	/** 解像度を調整 */
	public static void SetResolution(ResoSetting reso)
	{
		RESO_INFO info = GetInfo(reso);

		Screen.SetResolution(info.w, info.h, Screen.fullScreen);
	}

	//オリジナルの解像度情報取得
	public static RESO_INFO GetOrgInfo()
	{
		return org;
	}

	/** 解像度情報を取得 */
	public static RESO_INFO GetInfo(ResoSetting reso)
	{
		RESO_INFO info;

		switch (reso)
		{
			case ResoSetting.High:		info = high;	break;
			case ResoSetting.Middle:	info = middle;	break;
			case ResoSetting.Low:		info = low;		break;
			// Any value outside the three settings throws.
			default:					throw new System.Exception();
		}

		return info;
	}
}
