/*
 * Builds an AE stage in code and checks its composition list and lookup, its layers' order, color,
 * opacity and size, and the copy of a composition under a parent. It also checks that the state
 * behaviour passes the parent's animator state to inner copies, and that a composition can be
 * removed.
 */
using System.Linq;
using AEPToUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Story
{
	public class AEPTests : StoryTest
	{
		/// <summary>
		/// Each created layer is Reset before use and returned, so it can be made and set up in one
		/// expression.
		/// </summary>
		static T Made<T>(T layer) where T : AELayer { layer.Reset(); return layer; }

		[Fact]
		public void StageHoldsCompositionsAndInnerCopiesFollowTheParentState()
		{
			var stage = AEStage.Create();
			var main = Made(AEComposition.Create("Main"));
			var inner = Made(AEComposition.Create("Inner"));
			inner.SetIsInner(true);
			stage.AddComposition(main);
			stage.AddComposition(inner);
			Assert.Equal(new[] { "Main", "Inner" }, stage.GetCompositions().Select(c => c.name));
			Assert.Null(stage.GetComposition("Other"));

			var bitmap = Made(AEBitmap.Create("face"));
			var solid = Made(AESolid.Create("back"));
			main.AddLayer(bitmap);
			main.AddLayer(solid);
			solid.SetColor(Color.red);
			bitmap.SetOpacity(0.5f);
			bitmap.SetSize(64, 32);
			// GetLayers lists the solid before the bitmap, the reverse of the order they were
			// added.
			Assert.Equal(new AELayer[] { solid, bitmap }, main.GetLayers());
			Assert.Equal(Color.red, solid.GetComponent<RawImage>().color);
			Assert.Equal(0.5f, bitmap.canvasGroup.alpha);
			Assert.Equal(new Vector2(64, 32), bitmap.GetSize());

			var copy = stage.DuplicateComposition("Inner(2)", main.gameObject);
			Assert.Same(main.transform, copy.transform.parent);
			Assert.True(copy.isInnerComposition);

			// Starts the Open state a quarter of the way in, and the frames let the animator apply
			// it.
			main.animator.Play("Base Layer.Open", 0, 0.25f);
			Frames(3);
			var state = main.animator.GetCurrentAnimatorStateInfo(0);
			// Calling the behaviour's enter directly passes main's state and time to its inner
			// copy, compared to three decimal places.
			ScriptableObject.CreateInstance<AECompositionStateBehaviour>().OnStateEnter(main.animator, state, 0);
			var copied = copy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			Assert.Equal(state.fullPathHash, copied.fullPathHash);
			Assert.Equal(state.normalizedTime, copied.normalizedTime, 3);
			// The first inner composition is not under main, so it keeps its own state.
			Assert.NotEqual(state.fullPathHash, inner.animator.GetCurrentAnimatorStateInfo(0).fullPathHash);

			stage.DestroyComposition(inner.gameObject);
			Assert.Equal(new[] { "Main" }, stage.GetCompositions().Select(c => c.name));
		}
	}
}
