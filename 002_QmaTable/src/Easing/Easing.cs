/*
 * Provides easing curves that map a normalized time from 0 to 1 onto a value between start and
 * end, for floats and component-wise for Vector3, and can look one up from an Ease value.
 * EasingBase runs a coroutine that waits for a delay, records a start time and then runs the
 * subclass's EasingProcess. EasingTransform uses it to move and scale its own GameObject toward a
 * target Transform along the chosen curve, then snaps exactly onto the target.
 */
namespace Easing
{
    using UnityEngine;

    public class EasingFunction
    {
        /// <summary>
        /// These signatures match the static overloads, so the method groups convert directly in
        /// GetFuncFloat and GetFuncVector3.
        /// </summary>
        public delegate float FuncFloat(float start, float end, float time);
        public delegate Vector3 FuncVector3(Vector3 start, Vector3 end, float time);

        public static float Linear(float start, float end, float time)
        {
            return Mathf.Lerp(start, end, time);
        }

        public static Vector3 Linear(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                Linear(start.x, end.x, time),
                Linear(start.y, end.y, time),
                Linear(start.z, end.z, time));
        }


        public static float EaseInQuad(float start, float end, float time)
        {
            end -= start;
            // With start 0, end 10 and time 0.5, this gives 10 * 0.25 = 2.5, which is slow at
            // first.
            return end * time * time + start;
        }

        public static Vector3 EaseInQuad(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseInQuad(start.x, end.x, time),
                EaseInQuad(start.y, end.y, time),
                EaseInQuad(start.z, end.z, time));
        }


        public static float EaseOutQuad(float start, float end, float time)
        {
            end -= start;
            // With start 0, end 10 and time 0.5, this gives -10 * 0.5 * -1.5 = 7.5, which is fast
            // at first.
            return -end * time * (time - 2.0f) + start;
        }

        public static Vector3 EaseOutQuad(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseOutQuad(start.x, end.x, time),
                EaseOutQuad(start.y, end.y, time),
                EaseOutQuad(start.z, end.z, time));
        }


        public static float EaseInBack(float start, float end, float time)
        {
            end -= start;
            // Time is already normalized, so dividing by a duration of 1 leaves it as it is.
            time /= 1f;
            var s = 1.70158f;
            // With start 0, end 10 and time 0.5, this gives 10 * 0.25 * (2.70158 * 0.5 - 1.70158)
            // ≈ -0.88, so the value dips below start before rising to end at time 1.
            return end * time * time * ((s + 1) * time - s) + start;
        }

        public static Vector3 EaseInBack(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseInBack(start.x, end.x, time),
                EaseInBack(start.y, end.y, time),
                EaseInBack(start.z, end.z, time));
        }


        public static float EaseOutBack(float start, float end, float time)
        {
            var s = 1.70158f;
            end -= start;
            time -= 1;
            // Time is shifted to the range -1..0, so at time 1 the bracket is exactly 1. With
            // start 0, end 10 and time 0.5, this gives about 10.88, which overshoots end before
            // settling.
            return end * (time * time * ((s + 1) * time + s) + 1) + start;
        }

        public static Vector3 EaseOutBack(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseOutBack(start.x, end.x, time),
                EaseOutBack(start.y, end.y, time),
                EaseOutBack(start.z, end.z, time));
        }


        public static float EaseInOutBack(float start, float end, float time)
        {
            var s = 1.70158f;
            end -= start;
            // Time is rescaled to the range 0..2. The first half eases in over half the distance,
            // and the second half eases out from the midpoint, with s enlarged by 1.525 in both
            // halves.
            time = time / 0.5f;
            if (time < 1)
            {
                s *= 1.525f;
                return end * 0.5f * (time * time * ((s + 1) * time - s)) + start;
            }
            time -= 2;
            s *= 1.525f;
            return end * 0.5f * (time * time * ((s + 1) * time + s) + 2) + start;
        }

        public static Vector3 EaseInOutBack(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseInOutBack(start.x, end.x, time),
                EaseInOutBack(start.y, end.y, time),
                EaseInOutBack(start.z, end.z, time));
        }


        public static float EaseInBounce(float start, float end, float time)
        {
            end -= start;
            var d = 1f;
            // Mirrors the out-bounce by running it on reversed time and subtracting from the full
            // change. At time 0 this yields end - end + start = start.
            return end - EaseOutBounce(0, end, d - time) + start;
        }

        public static Vector3 EaseInBounce(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseInBounce(start.x, end.x, time),
                EaseInBounce(start.y, end.y, time),
                EaseInBounce(start.z, end.z, time));
        }


        public static float EaseOutBounce(float start, float end, float time)
        {
            time /= 1f;
            end -= start;
            // Four parabolic arcs, each ending higher than the last. With start 0, end 10 and time
            // 0.2, the first arc gives 10 * 7.5625 * 0.04 ≈ 3.03. At time 1, the last arc gives
            // exactly end.
            if (time < (1 / 2.75f))
            {
                return end * (7.5625f * time * time) + start;
            }
            else if (time < (2 / 2.75f))
            {
                time -= (1.5f / 2.75f);
                return end * (7.5625f * time * time + 0.75f) + start;
            }
            else if (time < (2.5 / 2.75))
            {
                time -= (2.25f / 2.75f);
                return end * (7.5625f * time * time + 0.9375f) + start;
            }
            else
            {
                time -= (2.625f / 2.75f);
                return end * (7.5625f * time * time + 0.984375f) + start;
            }
        }

        public static Vector3 EaseOutBounce(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseOutBounce(start.x, end.x, time),
                EaseOutBounce(start.y, end.y, time),
                EaseOutBounce(start.z, end.z, time));
        }


        public static float EaseInOutBounce(float start, float end, float time)
        {
            end -= start;
            var d = 1f;
            if (time < d / 2)
            {
                // The first half runs in-bounce over half the distance. The second half runs
                // out-bounce from the midpoint, so at time 0.5 the value is start plus half the
                // change.
                return EaseInBounce(0, end, time * 2) * 0.5f + start;
            }
            else
            {
                return EaseOutBounce(0, end, time * 2 - d) * 0.5f + end * 0.5f + start;
            }
        }

        public static Vector3 EaseInOutBounce(Vector3 start, Vector3 end, float time)
        {
            return new Vector3(
                EaseInOutBounce(start.x, end.x, time),
                EaseInOutBounce(start.y, end.y, time),
                EaseInOutBounce(start.z, end.z, time));
        }


        public static FuncFloat GetFuncFloat(Ease ease)
        {
            switch (ease)
            {
                case Ease.Linear: return Linear;
                case Ease.EaseInQuad: return EaseInQuad;
                case Ease.EaseOutQuad: return EaseOutQuad;
                case Ease.EaseInBack: return EaseInBack;
                case Ease.EaseOutBack: return EaseOutBack;
                case Ease.EaseInOutBack: return EaseInOutBack;
                case Ease.EaseInBounce: return EaseInBounce;
                case Ease.EaseOutBounce: return EaseOutBounce;
                case Ease.EaseInOutBounce: return EaseInOutBounce;
            }
            // Any Ease value not listed falls back to Linear.
            return Linear;
        }

        public static FuncVector3 GetFuncVector3(Ease ease)
        {
            switch (ease)
            {
                case Ease.Linear: return Linear;
                case Ease.EaseInQuad: return EaseInQuad;
                case Ease.EaseOutQuad: return EaseOutQuad;
                case Ease.EaseInBack: return EaseInBack;
                case Ease.EaseOutBack: return EaseOutBack;
                case Ease.EaseInOutBack: return EaseInOutBack;
                case Ease.EaseInBounce: return EaseInBounce;
                case Ease.EaseOutBounce: return EaseOutBounce;
                case Ease.EaseInOutBounce: return EaseInOutBounce;
            }
            return Linear;
        }
    }


    public class EasingBase : MonoBehaviour
    {
        public Ease ease;
        /// <summary>
        /// Set for the whole run, including the delay, so StartEase calls during that time are
        /// ignored.
        /// </summary>
        protected bool isRunning;
        protected float timeStart;
        protected EasingFunction.FuncVector3 easeFunc = EasingFunction.Linear;
        [Range(0, 1000)]
        public float time;
        [Range(0, 1000)]
        public float timeDelay;
        public bool isAutoStart;

        void Start()
        {
            if (isAutoStart)
            {
                StartEase();
            }
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        public void StartEase()
        {
            if (!isRunning)
            {
                // The delay is passed by value, so calling SetDelayTime during a run does not
                // affect it.
                StartCoroutine(CoMainRoutine(timeDelay));
            }
        }

        public void SetDelayTime(float delay_)
        {
            // Negative delays are clamped to 0; SetDurationTime clamps its value the same way.
            timeDelay = Mathf.Max(delay_, 0);
        }

        public void SetDurationTime(float time_)
        {
            time = Mathf.Max(time_, 0);
        }

        public virtual System.Collections.IEnumerator EasingProcess()
        {
            yield return null;
        }

        System.Collections.IEnumerator CoMainRoutine(float delay)
        {
            isRunning = true;
            yield return new WaitForSeconds(delay);
            // Elapsed time in EasingProcess is measured against this Time.fixedTime value, which
            // is taken after the delay and advances in fixed-step increments.
            timeStart = Time.fixedTime;
            // isRunning is cleared only after the subclass's coroutine has finished.
            yield return StartCoroutine(EasingProcess());
            isRunning = false;
        }
    }

    public class EasingTransform : EasingBase
    {
        [System.Serializable]
        public class TransformData
        {
            public Vector3 position;
            public Vector3 scale;
        }

        [HideInInspector]
        TransformData start = new TransformData();
        public Transform targetTransform;
        [SerializeField]
        private bool ignoreZ;

        public bool IgnoreZ
        {
            get
            {
                return ignoreZ;
            }
            set
            {
                ignoreZ = value;
            }
        }

        public override System.Collections.IEnumerator EasingProcess()
        {
            easeFunc = EasingFunction.GetFuncVector3(this.ease);
            // Position is taken in world space and scale in local space, matching how each is
            // written back.
            start.position = gameObject.transform.position;
            start.scale = gameObject.transform.localScale;

            // timeLeft holds the seconds elapsed since timeStart. With a duration of 0 the loop is
            // skipped and only the final snap runs, which avoids dividing by zero.
            float timeLeft = Time.fixedTime - timeStart;
            while (timeLeft < this.time)
            {
                if (null == targetTransform)
                {
                    // Losing the target mid-run ends the loop, and the final snap below is skipped
                    // as well.
                    break;
                }
                timeLeft = Time.fixedTime - timeStart;
                // timeLeft is refreshed after the loop test, so on the last frame the ratio can
                // exceed 1. The snap to exactly 1 after the loop sets the final values.
                gameObject.transform.position = easeFunc(start.position, targetTransform.position, timeLeft / time);

                if(IgnoreZ)
                {
                    // IgnoreZ keeps the z coordinate the object had when the run began.
                    gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y , start.position.z);
                }

                // The target is read every frame, so a target that moves during the run is
                // followed.
                gameObject.transform.localScale = easeFunc(start.scale, targetTransform.localScale, timeLeft / time);
                yield return null;
            }

            if (null != targetTransform)
            {
                gameObject.transform.position = easeFunc(start.position, targetTransform.position, 1f);

                if(IgnoreZ)
                {
                    gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y , start.position.z);
                }

                gameObject.transform.localScale = easeFunc(start.scale, targetTransform.localScale, 1f);
            }
        }

        public void SetTarget(Transform targetTransform_)
        {
            this.targetTransform = targetTransform_;
        }
    }
}
