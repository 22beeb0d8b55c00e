using QScript.Function.ADV;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

//*********************************************************************************
/// <summary>
/// チュートリアルボード.
/// </summary>
//*********************************************************************************
public class TutorialBoard : MonoBehaviour
{
    //=========================================================================
    //=========================================================================
    // prefabからセットする
    [SerializeField] private Animator m_animatorCut = null;
    [SerializeField] private GameObject m_objWipe = null;
    [SerializeField] private GameObject m_objFinger = null;
    [SerializeField] private GameObject m_objTouchGuard = null;
    [SerializeField] private Canvas m_canvas = null;
    [SerializeField] private LongTapButton m_button = null;

    //=========================================================================
    // public
    //=========================================================================
    //-------------------------------------------------------------------------
    /// <summary>
    /// 初期化処理
    /// </summary>
    //-------------------------------------------------------------------------
    public void Initialize()
    {
        // Hides the finger and wipe before enabling the canvas, so the first visible frame shows
        // neither.
        SetFingerVisible(false);
        SetWipeVisible(false);
        SetEnable(true);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// アクティブ設定
    /// </summary>
    //-------------------------------------------------------------------------
    public void SetEnable(bool _enable)
    {
        m_canvas.enabled = _enable;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// カット再生
    /// </summary>
    /// <param name="_no"></param>
    //-------------------------------------------------------------------------
    public void PlayCut(int _no, CutTapMode _tapMode, UnityAction _onEnd)
    {
        // Only one cut runs at a time: a new request stops any cut still waiting, and that cut's
        // _onEnd is then never called.
        StopAllCoroutines();
        StartCoroutine(CoPlayCut(_no, _tapMode, m_animatorCut, _onEnd));
    }

    private System.Collections.IEnumerator CoPlayCut(int _no, CutTapMode _tapMode, Animator _animator, UnityAction _onEnd)
    {
        SetWipeVisible(true);
        SetFingerVisible(false);

        // A cut number with no matching "cut_N" animator parameter skips the animation and tap
        // wait and calls _onEnd at once.
        bool bHasTrigger = false;
        string triggerName = "cut_" + _no;
        
        for(int a = 0 ; a < m_animatorCut.parameterCount ; a++)
        {
            if(m_animatorCut.parameters[a].name == triggerName)
            {
                bHasTrigger = true;
                break;
            }
        }
        
        if(bHasTrigger)
        {
            m_animatorCut.SetTrigger(triggerName);
            // Waits one frame so the trigger's transition starts before the state's normalizedTime
            // is read; otherwise the previous state's finished time could end the wait at once.
            yield return null;

            // カット終了待ち
            yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
            
            // タップ待ち
            m_button.onClick.RemoveAllListeners();

            // Only onClick listeners are cleared above; a listener added to onLongTap by an
            // earlier LongTap cut stays attached.
            if(_tapMode == CutTapMode.Tap)
            {
                SetFingerVisible(true);

                bool bTouched = false;

                m_button.onClick.AddListener(() =>
                {
                    bTouched = true;
                });

                while(!bTouched)
                {
                    yield return null;
                }

                SetFingerVisible(false);
            }
            else if(_tapMode == CutTapMode.LongTap)
            {
                SetFingerVisible(true);

                bool bTouched = false;

                m_button.onLongTap.AddListener(() =>
                {
                    bTouched = true;
                });

                while(!bTouched)
                {
                    yield return null;
                }

                SetFingerVisible(false);
            }
        }
        
        // _onEnd must not be null; it is invoked with no check.
        _onEnd();
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 指の表示設定
    /// </summary>
    //-------------------------------------------------------------------------
    private void SetFingerVisible(bool _visible)
    {
        // The finger object is optional in the prefab, unlike the wipe, which is used without a
        // null check.
        if(m_objFinger == null)
            return;

        m_objFinger.gameObject.SetActive(_visible);
    }
    //-------------------------------------------------------------------------
    /// <summary>
    /// ワイプの表示設定
    /// </summary>
    //-------------------------------------------------------------------------
    private void SetWipeVisible(bool _visible)
    {
        m_objWipe.gameObject.SetActive(_visible);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 表示の可否
    /// </summary>
    /// <param name="bVisible">true=表示</param>
    //-------------------------------------------------------------------------
    public void SetVisible(bool bVisible)
    {
        // Resets the cut animator to cut 0 whatever bVisible is, so hiding also rewinds the cut.
        m_animatorCut.SetTrigger("cut_0");

        SetFingerVisible(bVisible);
        SetWipeVisible(bVisible);
    }

    public enum CutTapMode
    {
        None,
        Tap,
        LongTap,
    }

}
