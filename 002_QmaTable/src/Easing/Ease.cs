/*
 * Names the easing curves: linear, quadratic, back and bounce variants.
 */
using UnityEngine;


namespace Easing
{
	public enum Ease
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInBack,
		EaseOutBack,
		EaseInOutBack,
		EaseInBounce,
		EaseOutBounce,
		EaseInOutBounce,
	}
}
