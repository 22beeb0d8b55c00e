/*
 * Keeps nested compositions in step with their parent. On entering a state, each inner child
 * composition that has its own Animator plays the same state hash, on the same layer and at the
 * parent's normalized time.
 */
using UnityEngine;

using AEPToUnity;

public class AECompositionStateBehaviour : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // search child compositions
        var a = animator.gameObject.GetComponentsInChildren<AEPToUnity.AEComposition>();
        foreach (var composition in a)
        {
            if (composition.isInnerComposition == false)
            {
                continue;
            }

            var animator2 = composition.GetComponent<Animator>();
            if (null == animator2)
            {
                continue;
            }

            // Skips the animator's own object, which GetComponentsInChildren includes, and also
            // any child that shares its name.
            if (composition.name == animator.gameObject.name)
            {
                continue;
            }

            animator2.Play(stateInfo.fullPathHash, layerIndex, stateInfo.normalizedTime);
        }
    }
}
