/*
 * Shows one story dialogue line: a speaker name, message text revealed letter by letter, and one
 * of three balloon styles. SetMessage removes wait tags from the text and keeps their delays per
 * letter index. During playback the text effect reports each finished letter. When that letter has
 * a delay, the effect is stopped and a coroutine restarts it after the delay. PlayBaloon uses the
 * trigger name that SetBaloonDirection stored earlier, so the direction should be set before the
 * balloon is played. Fukidashi is a small wrapper that switches one balloon GameObject on or off.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using GameObjectExtensions;

public class StoryMessageBox : MonoBehaviour
{
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public const int MSG_LINE_LETTER_MAX = 19;
    [SerializeField]
    private Text m_message;
    [SerializeField]
    private Animator m_baloonAnimator;
    [SerializeField]
    private TextEffect m_textEffect;
    [SerializeField]
    private GameObject m_objFukidashiNormal;
    [SerializeField]
    private GameObject m_objFukidashiThink;
    [SerializeField]
    private GameObject m_objFukidashiShout;
    /// <summary>
    /// Font sizes that SetTextSize applies for the Small, Normal and Large settings.
    /// </summary>
    [SerializeField]
    private int small = 30;
    [SerializeField]
    private int normal = 64;
    [SerializeField]
    private int large = 80;
    /// <summary>
    /// Text colours used with each balloon style; PlayBaloon resets to the normal colour first, so
    /// a type that matches no case keeps black text.
    /// </summary>
    [SerializeField]
    private Color m_baloonColorNormal = Color.black;
    [SerializeField]
    private Color m_baloonColorThink = Color.magenta;
    [SerializeField]
    private Color m_baloonColorShout = Color.red;
    private TMPro.TextMeshProUGUI m_nameText;
    private GameObject m_objFinger;

    /// <summary>
    /// These wrappers are not serialized, so their m_obj stays null until Awake calls Init; any
    /// SetEnable call before that does nothing.
    /// </summary>
    private Fukidashi m_fukidashiNormal = new Fukidashi();
    private Fukidashi m_fukidashiThink = new Fukidashi();
    private Fukidashi m_fukidashiShout = new Fukidashi();
    private Fukidashi[] m_fukidashiList;
    /// <summary>
    /// Built on first use so that the array holds the three wrapper instances, in the order normal,
    /// think, shout.
    /// </summary>
    private Fukidashi[] FukidashiList
    {
        get
        {
            if(m_fukidashiList == null)
            {
                m_fukidashiList = new Fukidashi[]{ m_fukidashiNormal,
                                                   m_fukidashiThink,
                                                   m_fukidashiShout};
            }
            return m_fukidashiList;
        }                                                  
    }

    /// <summary>
    /// Stays null until SetBaloonDirection runs; while it is null or empty, PlayBaloon fires no
    /// animator trigger.
    /// </summary>
    private string m_fukidashiTriggerName;
    /// <summary>
    /// The trigger used by the previous PlayBaloon call, kept so that repeating the same direction
    /// does not replay the balloon animation.
    /// </summary>
    private string m_fukidashiTriggerNamePrev = string.Empty;
    /// <summary>
    /// Key:表示文字インデックス,Val:待機時間
    /// </summary>
    private Dictionary<int, int> m_messageWaitLetterDict = new Dictionary<int, int>();

    /// <summary>
    /// Initialize runs before the name text and the balloon wrappers are resolved. Its SetName and
    /// PlayBaloon calls therefore reach nothing here, and after Awake all three balloons are
    /// switched off.
    /// </summary>
    private void Awake()
    {
        Initialize();

        Transform trans = this.transform.Find("nameText");
        if( trans != null )
        {
            m_nameText = trans.GetComponent<TMPro.TextMeshProUGUI>();
        }
        // Registers the per-letter callback that the wait-tag pauses depend on.
        m_textEffect.AddOnLetterEndEvent(OnMessageLetterEndListener);

        //Fukidashi初期化
        m_fukidashiNormal.Init(m_objFukidashiNormal);
        m_fukidashiThink.Init(m_objFukidashiThink);
        m_fukidashiShout.Init(m_objFukidashiShout);

        trans = this.transform.Find("next_pos");
        if( trans != null )
        {
            m_objFinger = trans.gameObject;
        }
    }

    /// <summary>
    /// Resets the box to blank text, normal size and a left-aligned normal balloon.
    /// StopAllCoroutines also cancels any pending resume from TextWaitFunc, so a new line cannot be
    /// restarted by the previous line's pause.
    /// </summary>
    public void Initialize()
    {
        SetName(string.Empty);
        SetMessage(string.Empty);
        SetTextSize(QScript.Function.ADV.TextSize.Normal);
        PlayBaloon(QScript.Function.ADV.BaloonType.NormalLeft, false);


        base.StopAllCoroutines();

        SetVisible(false);
    }

    public void SetName(string name)
    {
        if( m_nameText != null )
        {
            m_nameText.text = name;
        }
    }

    public string GetName()
    {
        if( m_nameText != null )
        {
            return m_nameText.text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Delays are stored one less than the tag value and never go below 0. For example, tag values
    /// 500 and 0 become 499 and 0. The dictionary is replaced on every call, so pauses never carry
    /// over from one message to the next.
    /// </summary>
    public void SetMessage(string message)
    {
        //メッセージの中から表示速度が変更されるタグを削除し、辞書にして取得
        Dictionary<int, int> waitDict = new Dictionary<int, int>();
        StringUtil.QMCWaitTagCollectionAndRemove(message, out message, out waitDict);
        //辞書を書き換え
        m_messageWaitLetterDict.Clear();
        foreach( var one in waitDict )
        {
            m_messageWaitLetterDict.Add(one.Key, Mathf.Max(one.Value - 1, 0));
        }

        m_message.text = message;
    }

    /// <summary>
    /// A size not covered by a case leaves the current font size unchanged.
    /// </summary>
    public void SetTextSize(QScript.Function.ADV.TextSize size)
    {
        switch (size)
        {
            case QScript.Function.ADV.TextSize.Small:
                m_message.fontSize = small;
                break;
            case QScript.Function.ADV.TextSize.Normal:
                m_message.fontSize = normal;
                break;
            case QScript.Function.ADV.TextSize.Large:
                m_message.fontSize = large;
                break;
            default:
                break;
        }
    }

    public void SetFingerVisible(bool _visible)
    {
        if (m_objFinger != null)
        {
            m_objFinger.SetActive(_visible);
        }
    }


    /// <summary>
    /// Makes the box visible and restarts the reveal from the first letter; the wait table from the
    /// last SetMessage is used during this playback.
    /// </summary>
    public void PlayMessage()
    {
        //表示Onにして
        SetVisible(true);

        m_textEffect.PlayFromHead();
    }

    public void SkipMessage()
    {
        m_textEffect.Skip();
    }

    public bool IsEndMessage()
    {
        return m_textEffect.IsEnd;
    }

    public void SetVisible(bool visible)
    {
        this.gameObject.SetGraphicsEnableRecursively(visible);
    }

    /// <summary>
    /// First turns off every balloon, then turns on the one for the type and sets its colour and
    /// alignment. Example: after SetBaloonDirection(Left), two calls in a row fire the "left"
    /// trigger only on the first call. The previous-trigger record is updated on every call, even
    /// when no trigger fires.
    /// </summary>
    public void PlayBaloon(QScript.Function.ADV.BaloonType baloonType, bool bPlayFukidashiAnim)
    {
        //吹き出し無効
        foreach (var one in FukidashiList)
        {
            if (one == null)
            {
                continue;
            }
            one.SetEnable(false);
        }

        m_message.color = m_baloonColorNormal;

        switch( baloonType )
        {
            //通常
            case QScript.Function.ADV.BaloonType.NormalLeft:
                m_fukidashiNormal.SetEnable(true);
                m_message.alignment = TextAnchor.MiddleLeft;
                break;
            case QScript.Function.ADV.BaloonType.NormalCenter:
                m_fukidashiNormal.SetEnable(true);
                m_message.alignment = TextAnchor.MiddleCenter;
                break;
            //思考
            case QScript.Function.ADV.BaloonType.ThinkLeft:
                m_fukidashiThink.SetEnable(true);
                m_message.color = m_baloonColorThink;
                m_message.alignment = TextAnchor.MiddleLeft;
                break;
            case QScript.Function.ADV.BaloonType.ThinkCenter:
                m_fukidashiThink.SetEnable(true);
                m_message.color = m_baloonColorThink;
                m_message.alignment = TextAnchor.MiddleCenter;
                break;
            //叫び
            case QScript.Function.ADV.BaloonType.ShoutLeft:
                m_fukidashiShout.SetEnable(true);
                m_message.color = m_baloonColorShout;
                m_message.alignment = TextAnchor.MiddleLeft;
                break;
            case QScript.Function.ADV.BaloonType.ShoutCenter:
                m_fukidashiShout.SetEnable(true);
                m_message.color = m_baloonColorShout;
                m_message.alignment = TextAnchor.MiddleCenter;
                break;
            default:
                break;
        }

        //吹き出しタイプが以前と違っていたらFukidashiアニメーション再生
        if (!string.IsNullOrEmpty(m_fukidashiTriggerName) && m_fukidashiTriggerName != m_fukidashiTriggerNamePrev)
        {
            m_baloonAnimator.SetTrigger(m_fukidashiTriggerName);
        }
        m_fukidashiTriggerNamePrev = m_fukidashiTriggerName;
    }

    /// <summary>
    /// Only stores the animator trigger name; nothing visible changes until the next PlayBaloon
    /// call. A position with no case keeps the earlier name.
    /// </summary>
    public void SetBaloonDirection(QScript.Function.ADV.CharaPos pos)
    {
        switch( pos )
        {
            case QScript.Function.ADV.CharaPos.Invalid:
                m_fukidashiTriggerName = "announce";
                break;
            case QScript.Function.ADV.CharaPos.Left:
                m_fukidashiTriggerName = "left";
                break;
            case QScript.Function.ADV.CharaPos.Center:
                m_fukidashiTriggerName = "center";
                break;
            case QScript.Function.ADV.CharaPos.Right:
                m_fukidashiTriggerName = "right";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// テキスト組、指定のとこで文が停止する時は呼ばれるメソッド
    /// 一時停止をして指定した時間まったらもう一度テキストの更新開始する
    /// </summary>
    /// <param name="letterIdx"></param>
    private void OnMessageLetterEndListener(int letterIdx)
    {
        // Letters without a wait entry let the effect keep running.
        if (!m_messageWaitLetterDict.ContainsKey(letterIdx))
        {
            return;
        }
        m_textEffect.Stop();
        // The stored value is scaled by 0.001. For example, an entry of 499 pauses for 0.499
        // seconds before TextWaitFunc calls Play again.
        StartCoroutine(TextWaitFunc(0.001f * m_messageWaitLetterDict[letterIdx]));
    }

    private IEnumerator TextWaitFunc(float time)
    {
        yield return new WaitForSeconds(time);
        m_textEffect.Play();
    }
}

[System.Serializable]
internal class Fukidashi
{
    [SerializeField]
    private GameObject m_obj;
    [SerializeField]
    private GameObject m_kuchibashi;

    /// <summary>
    /// Takes the balloon root from the message box and starts it switched off.
    /// </summary>
    public void Init(GameObject rootObj)
    {
        m_obj = rootObj;
        SetEnable(false);
    }

    /// <summary>
    /// Does nothing while no root has been assigned.
    /// </summary>
    public void SetEnable(bool bEnable)
    {
        if (m_obj == null)
        {
            return;
        }
        m_obj.SetActive(bEnable);
    }

    public void SetKuchibashiEnable(bool bEnable)
    {
    }
}
