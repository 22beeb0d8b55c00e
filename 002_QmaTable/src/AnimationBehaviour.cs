/*
 * Lets code outside the animator react when a state is entered or left. SetCallback stores two
 * callbacks and a parameter object, and the state machine events forward to them with that object.
 * Each SetCallback call replaces the previous pair, and a null callback is skipped.
 */
using UnityEngine;

public class AnimationBehaviour : StateMachineBehaviour
{
    public delegate void AnimeBehaviourCallback( Animator animator, AnimatorStateInfo stateInfo, int layerIndex, object obj );

    private AnimeBehaviourCallback  cbEnter;
    private AnimeBehaviourCallback  cbExit;
    private object  objParam;

    public void SetCallback( AnimeBehaviourCallback enter, AnimeBehaviourCallback exit, object _objParam )
    {
        cbEnter = enter;
        cbExit = exit;
        objParam = _objParam;
    }

    override public void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        if(cbEnter!=null)
        {
            cbEnter.Invoke( animator, stateInfo, layerIndex, objParam);
        }
    }
    override public void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        if(cbExit!=null)
        {
            cbExit.Invoke( animator, stateInfo, layerIndex, objParam);
        }
    }
}
