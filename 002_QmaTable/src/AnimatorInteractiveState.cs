/*
 * Makes an animator state advance on user input. While the state runs, any tap sets every
 * configured trigger, and leaving the state resets them so an unused trigger cannot fire in a
 * later state.
 */
using UnityEngine;

/// <summary>ユーザー操作に反応するステートクラス</summary>
public class AnimatorInteractiveState : StateMachineBehaviour
{
    [SerializeField] private string[] m_tapTriggers = new string[0];

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (0 < QMAInput.GetTapCount())
        {
            foreach (var it in m_tapTriggers) animator.SetTrigger(it);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var it in m_tapTriggers) animator.ResetTrigger(it);
    }
}
