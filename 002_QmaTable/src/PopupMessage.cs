/*
 * Shows a timed message banner that fades out. Create instantiates the prefab under a parent with
 * AutoStart and AutoDestroy on, so Start calls Play. Play restarts CoPlay, which sets alpha to 1,
 * waits m_dispTime seconds and fades along m_curveFadeOut. It then fires OnFadeEnd and destroys
 * the object when AutoDestroy is set. SetDispTime takes effect even during a run, since the wait
 * rereads m_dispTime each frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ObjNullChecker;

public class PopupMessage : MonoBehaviour
{
    #region publicEnum
    public enum Color
    {
        Blue,
        Red,
        Green,
    }
    #endregion

    #region guiUnityPins
    [Header("GameObjects")]

    [SerializeField]
    [NotNull]
    private Text m_textMessage;

    [SerializeField]
    [NotNull]
    private Image m_imageBg;

    [SerializeField]
    [NotNull]
    private CanvasGroup m_canvasGroup;

    [SerializeField]
    [NotNull]
    private Color m_color = Color.Blue;

    [SerializeField]
    [NotNull]
    private bool m_autoStart = false;

    [SerializeField]
    [NotNull]
    private bool m_autoDestroy = false;

    [SerializeField]
    [NotNull]
    [Range(0.1f, 30.0f)]
    [Header("Settings")]
    private float m_dispTime = 3.0f;

    [SerializeField]
    [NotNull]
    private UnityEvent m_onFadeEnd = new UnityEvent();
    #endregion

    #region privateリソースパス
    const string PREFAB_PATH = "SceneData/Common/popupMessage.prefab";
    #endregion

    #region privateアニメーションカーブ
    /// <summary>
    /// Goes from alpha 1 at time 0 to alpha 0 at 0.1 seconds, with eased ends.
    /// </summary>
    AnimationCurve m_curveFadeOut = AnimationCurve.EaseInOut(0, 1, 0.1f, 0);
    #endregion

    #region publicアクセッサ
    public bool AutoStart { get { return m_autoStart; } set { m_autoStart = value; } }
    public bool AutoDestroy { get { return m_autoDestroy; } set { m_autoDestroy = value; } }
    public UnityEvent OnFadeEnd { get { return m_onFadeEnd; } }
    #endregion

    #region 実装メソッド
    public static PopupMessage Create(Transform parent)
    {
        // Prefabの取得.
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(PREFAB_PATH);

        // 生成.
        prefab = GameObject.Instantiate(prefab);

        prefab.transform.SetParent(parent, false);

        var message = prefab.GetComponent<PopupMessage>();
        // These flags make Start play the message and destroy it after the fade.
        message.AutoStart = true;
        message.AutoDestroy = true;

        return prefab.GetComponent<PopupMessage>();
    }

    private void Start()
    {
        if (AutoStart)
        {
            Play();
        }
    }

    /// <summary>
    /// メッセージ設定
    /// </summary>
    /// <param name="message"></param>
    public void SetMessage(string message)
    {
        m_textMessage.text = message;
    }

    /// <summary>
    /// 色設定
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        // Values outside the three enum members leave the background unchanged.
        switch (color)
        {
            case Color.Blue:
                m_imageBg.color = new UnityEngine.Color(0, 0.38f, 1.0f);
                break;
            case Color.Red:
                m_imageBg.color = new UnityEngine.Color(1.27f, 0.13f, 0);//1.27,0.13,0
                break;
            case Color.Green:
                m_imageBg.color = new UnityEngine.Color(0.09f, 0.78f, 0);//0.09,0.78,0
                break;
        }
    }

    /// <summary>
    /// 表示時間
    /// </summary>
    /// <param name="time"></param>
    public void SetDispTime(float time)
    {
        m_dispTime = time;
    }

    /// <summary>
    /// 再生
    /// </summary>
    public void Play()
    {
        // Stopping first means a repeat Play restarts the full display time instead of running two
        // fades.
        StopAllCoroutines();
        StartCoroutine(CoPlay());
    }

    /// <summary>
    /// 指定の時間表示させてフェードアウト
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoPlay()
    {
        m_canvasGroup.alpha = 1;

        float waitStartTime = Time.time;
        // Waits until elapsed time exceeds m_dispTime; e.g. with 3.0 the fade begins on the first
        // frame after 3 seconds.
        yield return new WaitUntil(() => m_dispTime < (Time.time - waitStartTime));

        float fadeElapsedTime = 0;
        // The fade length is the time of the curve's last key, 0.1 seconds here.
        float fadeOutTime = m_curveFadeOut.keys[m_curveFadeOut.keys.Length - 1].time;

        // Loops until elapsed passes the last key, so the final evaluation lands beyond it, where
        // the curve returns its last value, alpha 0.
        while (fadeElapsedTime <= fadeOutTime)
        {
            fadeElapsedTime += Time.deltaTime;
            m_canvasGroup.alpha = m_curveFadeOut.Evaluate(fadeElapsedTime);
            yield return null;
        }

        m_onFadeEnd.Invoke();

        if (AutoDestroy)
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
