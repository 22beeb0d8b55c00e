/*
 * Plays a judgement mark (correct, real-time correct, wrong or time-up) by firing a trigger on
 * that mark's Animator and playing a sound effect. It stores that Animator so IsPlaying can poll
 * it. Each Play method replaces the stored Animator, so IsPlaying reports on the mark started most
 * recently.
 */
using UnityEngine;
using static ObjNullChecker;

/// <summary>
/// クイズ再生時の正誤判定クラス
/// </summary>
public class QuizJudge : MonoBehaviour
{
    [NotNull]
    [Header("GameObjects")]
    [SerializeField] private Transform m_judgeGood;
    [NotNull]
    [SerializeField] private Transform m_judgeBad;
    [NotNull]
    [SerializeField] private Transform m_judgeTimeUp;

    /// <summary>
    /// Animator of the mark started most recently; it is null until the first Play call.
    /// </summary>
    private Animator m_animatorCurrent;

    public void Awake()
    {
    }

    /// <summary>
    /// 正解時に正解マークを再生
    /// </summary>
    public void PlayGood()
    {
        // Nothing plays when the Transform is unassigned, and m_animatorCurrent keeps its earlier
        // value.
        if (m_judgeGood != null)
        {
            m_animatorCurrent = m_judgeGood.GetComponent<Animator>();
            m_animatorCurrent.SetTrigger("answer");
            SoundPlayer.PlaySe("SD_YES2");
        }
    }

    /// <summary>
    /// リアルタイム対戦で正解時に正解マークを再生
    /// </summary>
    public void PlayGoodGreat()
    {
        if (m_judgeGood != null)
        {
            m_animatorCurrent = m_judgeGood.GetComponent<Animator>();
            m_animatorCurrent.SetTrigger("answer");
            SoundPlayer.PlaySe("SD_YES2_L");
        }
    }

    /// <summary>
    /// 不正解時に不正解マークを再生
    /// </summary>
    public void PlayBad()
    {
        if (m_judgeBad != null)
        {
            m_animatorCurrent = m_judgeBad.GetComponent<Animator>();
            m_animatorCurrent.SetTrigger("noanswer");
            SoundPlayer.PlaySe("SD_NO2");
        }
    }

    /// <summary>
    /// 時間切れ時にタイムアップマークを再生
    /// </summary>
    public void PlayTimeUp()
    {
        if (m_judgeTimeUp != null)
        {
            m_animatorCurrent = m_judgeTimeUp.GetComponent<Animator>();
            m_animatorCurrent.SetTrigger("timeup");
            SoundPlayer.PlaySe("SD_NO2");
        }
    }

    /// <summary>
    /// 正誤判定の再生が終わったか判定
    /// </summary>
    /// <returns>再生が終わっていればtrue、それ以外はfalse</returns>
    public bool IsPlaying()
    {
        // Before any Play call there is no Animator to poll, so this returns false.
        if (m_animatorCurrent == null)
        {
            return false;
        }

        // normalizedTime on layer 0 counts passes through the current state, so a value above 1.0
        // means the mark has played once; true therefore means the animation has finished.
        if (m_animatorCurrent.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
        {
            return true;
        }

        return false;
    }
}
