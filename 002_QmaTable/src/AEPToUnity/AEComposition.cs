/*
 * Composition layer that owns an Animator. The isInnerComposition flag marks it as nested in
 * another composition, and AECompositionStateBehaviour reads that flag to choose which animators
 * follow a parent's state.
 */
using UnityEngine;

namespace AEPToUnity
{
    public class AEComposition : AELayer
    {
        public bool isInnerComposition = false;

        public Animator animator { get; private set; }

        public AEComposition()
        {
            type = Types.LayerType.Composition;
        }

        public static AEComposition Create(string name)
        {
            var g = new GameObject(name);
            var e = g.AddComponent<AEComposition>();
            return e;
        }

        public override void Reset()
        {
            // The base setup runs first, so the RectTransform and CanvasGroup exist before the
            // Animator is added and rebound to the current hierarchy.
            base.Reset();

            animator = this.gameObject.AddComponent<Animator>();
            animator.Rebind();

            // For Editor
            if (null == this.gameObject.GetComponent<AEComposition>())
            {
                this.gameObject.AddComponent<AEComposition>();
            }
        }

        public void SetStateMachineBehaviour()
        {
        }

        public void SetIsInner(bool isInner)
        {
            this.isInnerComposition = isInner;
        }
    }
}
