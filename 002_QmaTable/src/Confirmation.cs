/*
 * Shows the consent dialog. Start picks the platform message and ad section, clears the shared
 * agreement flag and hooks the device back key. The agree or decline button then sets s_bAgree,
 * removes the back-key hook and calls Exit. The link buttons open policy pages, either in the
 * in-app WebviewManager dialog or in the external browser through Application.OpenURL, and they
 * leave the agreement flag as it is.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// 同意ダイアログ実装
/// </summary>
public class Confirmation : SceneFlowBase
{
	private enum Mode
	{
		Android,
		iOS,
	}
	[SerializeField]
	private Mode m_Mode;
	[SerializeField]
	private GameObject m_ObjAd;				// AD用
	[SerializeField]
	private TMP_Text m_TextConfirmMessage;  // メッセージ

	// 同意状態を外に伝えたい
	public static bool s_bAgree;

	/// <summary>
	/// Registration key for BackKeyManager. Start registers under it, and both consent handlers
	/// unregister the same key before Exit, so this dialog's back-key callback is removed before it
	/// leaves.
	/// </summary>
	private static string bkkey = "Confirmation";

	// Use this for initialization
	private void Start()
	{
		// 現在はAndroidのみしか審査の予定がないのでmode振り分けはしません
		m_Mode = Mode.Android;
		if (Mode.Android == m_Mode)
		{
			m_ObjAd.SetActive(true);
			m_TextConfirmMessage.text = Master.StringAccessor.Get ("CONFIRM_MESSAGE_ANDROID");
		}
		else
		{
			m_ObjAd.SetActive(false);
			m_TextConfirmMessage.text = Master.StringAccessor.Get ("CONFIRM_MESSAGE_IOS");
		}
		// Cleared on every Start, so a value left from an earlier showing is reset before the user
		// answers.
		s_bAgree = false;

		// 端末側の戻るボタンにコールバックを登録
		SingletonBehaviour<BackKeyManager>.Instance.Regist(bkkey, OnBackkey);
	}

	/// <summary>
	/// 端末側の戻るボタンが押された時のコールバック
	/// </summary>
	void OnBackkey()
	{
		// The device back key counts as declining, with the same sound, flag value and exit.
		this.OnDoNotConsent();
	}

	/// <summary>
	/// 同意ボタンクリック時に通知されるメソッド
	/// </summary>
	public void OnConsent()
	{
		SoundPlayer.PlaySe ("SD_YES1");
		s_bAgree = true;

		// バックキー登録解除
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(bkkey);

		Exit();
	}

	/// <summary>
	/// 同意しないボタンクリック時に通知されるメソッド
	/// </summary>
	public void OnDoNotConsent()
	{
		SoundPlayer.PlaySe ("SD_TEACHER2");
		s_bAgree = false;

		// バックキー登録解除
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(bkkey);

		Exit();
	}

	/// <summary>
	/// コンテンツ利用規約を見る時のコールバック
	/// </summary>
	public void OnViewContentesAgreement()
	{
		SoundPlayer.PlaySe ("SD_MODE_SELECT");
		SingletonBehaviour<WebviewManager>.Instance.Open(Utils.CombineUriFromStringTableAbsSup("URL_CONTENTS_POLICY").ToString (), Master.StringAccessor.Get ("WEBVIEW_TITLE_CONTENTS_POLICY"));
	}

	/// <summary>
	/// 利用石ルールを見る時のコールバック
	/// </summary>
	public void OnViewStoneAgreement()
	{
		SoundPlayer.PlaySe ("SD_MODE_SELECT");
		SingletonBehaviour<WebviewManager>.Instance.Open(Utils.CombineUriFromStringTableAbsSup("URL_STONE_AGREEMENT").ToString (), Master.StringAccessor.Get ("WEBVIEW_TITLE_STONE_AGREEMENT"));
	}

	/// <summary>
	/// プライバシーポリシーを別ブラウザで開く
	/// </summary>
	public void OnViewPrivacyPolicy()
	{
		SoundPlayer.PlaySe ("SD_MODE_SELECT");
		Application.OpenURL (Utils.CombineUriFromStringTableAbsSup("URL_PRIVACY_POLICY").ToString ());
	}

	/// <summary>
	/// 広告追加疑問を別ブラウザで開く
	/// </summary>
	public void OnViewAdId()
	{
		SoundPlayer.PlaySe ("SD_MODE_SELECT");
		Application.OpenURL (Utils.CombineUriFromStringTableAbsSup("URL_AD_ATTENTION").ToString ());
	}
}
