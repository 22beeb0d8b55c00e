/*
 * Records the short name hash of the state this behaviour is attached to and whether that state is
 * active, so other code can check them through CompareHash and IsEnter.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Events;

// animator.json用のステートビヘイビア
public class AnimationEventMuteOption : StateMachineBehaviour
{
  public string[] muteList = null;
  private int hash;
  private bool enter;

  private AnimationEventMuteOption()
  {
    this.hash = 0;
    this.enter = false;
  }

  public bool CompareHash(int _hash)
  {
    return (this.hash == _hash);
  }

  public bool IsEnter()
  {
    return this.enter;
  }

  // On enter of a state
  // ステートにいりました
  public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    // The hash is set only on the first entry, so it is never overwritten afterwards; 0 marks a
    // hash that has not been recorded yet.
    if (this.hash == 0)
    {
      this.hash = stateInfo.shortNameHash;
    }
    this.enter = true;
  }

  // On exit of a state
  // ステートから出ました
  public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    this.enter = false;
  }
}
