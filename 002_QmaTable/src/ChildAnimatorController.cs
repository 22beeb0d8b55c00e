/*
 * Sets the playback speed of every Animator on this object and all its descendants: 0 to freeze, 1
 * for normal speed, or a slider's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChildAnimatorController : MonoBehaviour {
	private delegate void Func(Animator _animator, object _object);
	private void setTimeScale(Animator _animator, object _object) {
		// Unboxing needs a boxed float, so callers pass 0f rather than 0.
		_animator.speed = (float)_object;
	}
	private void recursively(Transform _tra, Func _func, object _object) {
		Animator anim = _tra.gameObject.GetComponent<Animator>();
		if (anim != null) _func(anim, _object);
		if (_tra.childCount <= 0) return;
		// Iterating a Transform yields only direct children; the recursion reaches deeper levels.
		foreach (Transform t in _tra) recursively(t, _func, _object);
	}


	public void Stop() {
		recursively(gameObject.transform, setTimeScale, 0f);
	}
	public void Play() {
		recursively(gameObject.transform, setTimeScale, 1f);
	}
	public void SetTimeScale(Slider _slider) {
		recursively(gameObject.transform, setTimeScale, _slider.value);
	}
}
