/// <summary>
/// Receives an animation event together with its string parameters and the prop behaviour that
/// raised it.
/// </summary>
public interface BattlePropReceiver
{
	void RevieveAnimationEvent(AnimationEvent ae, string[] param, AnimationEventPropBehavior prop);
}
