/*
 * Shows a one-button dialog with a title, a message and an optional button label, started by
 * InitializeDialog after instantiation, which also plays the opening animation and sound. The
 * button runs closeEvent, which plays a sound, calls the stored callback and removes the back-key
 * entry. The back key itself never closes the dialog; it only shows a notification.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// メティスで標準的に使われているダイアログ
/// </summary>
public class DialogMetis : MonoBehaviour
{
    /// <summary>ダイアログ文章のタイトル</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI title;

    /// <summary>ダイアログの本文</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI message;

    /// <summary>OKボタン</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Button close;

    /// <summary>OKボタンのラベル</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TextMeshProUGUI buttonLabel;

    /// <summary>アニメーター</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Animator animator;

    UnityEngine.Events.UnityAction closeCallback;

    private string BACK_KEY = "DialogMetisBackKey";

    private void Awake()
    {
    }

    /// <summary>
    /// パラメータをセットする。
    /// </summary>
    /// <param name="_title">タイトル</param>
    /// <param name="_message">本文</param>
    /// <param name="_close">閉じた時に呼び出される関数</param>
    /// <param name="_buttonLabel">OKボタンラベル</param>
    public void InitializeDialog(
        string _title, 
        string _message, 
        UnityEngine.Events.UnityAction _close, 
        string _buttonLabel = "")
    {
        title.text = _title;
        message.text = _message;
        closeCallback = _close;
        // Clearing listeners first means a second InitializeDialog replaces the handler instead of
        // adding another.
        close.onClick.RemoveAllListeners();
        close.onClick.AddListener(closeEvent);

        // The key is the same fixed string for every instance of this class.
        BackKeyManager.Instance.Regist(BACK_KEY, backKeyEvent);

        // An empty label keeps the text already set in the prefab.
        if (_buttonLabel.Length > 0)
        {
            buttonLabel.text = _buttonLabel;
        }

        // アニメーションの起動
        animator.SetTrigger("in");

        // ■SE■ ダイアログが開いた時のSE
        SoundPlayer.PlaySe("SD_LOGIN_BONUS1");
    }

    /// <summary>
    /// ダイアログを閉じるイベント
    /// </summary>
    void closeEvent()
    {
        // ■SE■ ダイアログを閉じた時のSE
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // Runs the callback only when it is bound to a live target: Target.Equals(null) is true
        // for a destroyed Unity object, so callbacks on destroyed components are skipped.
        if (closeCallback != null && 
            closeCallback.Target != null && 
            !closeCallback.Target.Equals(null))
        {
            closeCallback();
        }

        // Unregistering after the callback still works when that callback destroys this object,
        // because Unity carries out the destroy at the end of the frame.
        BackKeyManager.Instance.Unregist(BACK_KEY);
    }

    void backKeyEvent()
    {
        SingletonBehaviour<GameNotification>.Instance.Request(Master.StringAccessor.Get("DIALOG_BACK_KEY_INVALID"), false);
    }
}
