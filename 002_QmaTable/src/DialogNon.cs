/*
 * Shows a message with a single close button, set up by InitializeDialog after instantiation.
 * Unlike DialogMetis, it has no title and plays no opening sound. The button plays a sound, runs
 * the stored callback and removes the back-key entry; the back key only shows a notification.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 返事不要タイプのダイアログ
/// </summary>
public class DialogNon : MonoBehaviour
{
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

    private string BACK_KEY = "DialogNonBackKey";

    private void Awake()
    {
    }

    /// <summary>
    /// パラメータをセットする。
    /// </summary>
    /// <param name="_message">本文</param>
    /// <param name="_close">閉じた時に呼び出される関数</param>
    /// <param name="_buttonLabel">OKボタンラベル</param>
    public void InitializeDialog(
        string _message, 
        UnityEngine.Events.UnityAction _close, 
        string _buttonLabel = "")
    {
        message.text = _message;
        closeCallback = _close;
        // Clearing listeners first keeps repeated initialisation from stacking handlers.
        close.onClick.RemoveAllListeners();
        close.onClick.AddListener(closeEvent);

        // Every instance registers under this one fixed key.
        BackKeyManager.Instance.Regist(BACK_KEY, backKeyEvent);

        // An empty label keeps the prefab's own button text.
        if (_buttonLabel.Length > 0)
        {
            buttonLabel.text = _buttonLabel;
        }

        // アニメーションの起動
        animator.SetTrigger("in");
    }

    /// <summary>
    /// ダイアログを閉じるイベント
    /// </summary>
    void closeEvent()
    {
        // ■SE■ ダイアログを閉じた時のSE
        SoundPlayer.PlaySe("SD_MODE_SELECT");

        // Skips a callback whose target is missing or is a destroyed Unity object, which compares
        // equal to null.
        if (closeCallback != null && 
            closeCallback.Target != null && 
            !closeCallback.Target.Equals(null))
        {
            closeCallback();
        }

        // Still reached when the callback destroys this object, since the destroy is deferred to
        // the end of the frame.
        BackKeyManager.Instance.Unregist(BACK_KEY);
    }

    void backKeyEvent()
    {
        SingletonBehaviour<GameNotification>.Instance.Request(Master.StringAccessor.Get("DIALOG_BACK_KEY_INVALID"), false);
    }
}
