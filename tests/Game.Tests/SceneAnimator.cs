using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>A scene's Animator on the object whose MonoBehaviour its clip's events call, with its controller, as the scene file holds it.</summary>
	static class SceneAnimator
	{
		public static Animator OnRoot(Component owner, string field, string controller, bool enabled = true)
		{
			var anim = owner.gameObject.AddComponent<Animator>();
			anim.enabled = enabled;
			anim.runtimeAnimatorController = (RuntimeAnimatorController)EngineLoop.LoadAsset(controller, typeof(RuntimeAnimatorController));
			owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, anim);
			return anim;
		}
	}
}
