/*
 * Runs one star effect. Play moves the controller to the start point's x and y and starts its
 * EasingTransform. Once the ease stops, Update hides the star and raises the end event. After a
 * further fTime seconds it fades the Renderer's alpha by 0.1 per frame and then deactivates
 * objParent. Play resets the timer, the star and the color each time.
 */
using UnityEngine;
using Easing;
using UnityEngine.Events;

public class StarEffectController : MonoBehaviour {
	public GameObject objParent;
	public GameObject objController;
	public GameObject objStar;
	public GameObject objParticle;

	// Timer counter
	private float fCurTime = 0;

	public float fTime = 1;

	/// <summary>
	/// Taken off once per frame. From alpha 1 it takes about eleven subtractions to go below 0, and
	/// the next frame hides the parent.
	/// </summary>
	Color cAlpha = new Color(0, 0, 0, 0.1f);

	/// <summary>
	/// Each SetOnPlayEndEvent adds one more listener, and none are ever removed.
	/// </summary>
	UnityEvent onPlayEndEvent = new UnityEvent();

	// Use this for initialization
	void Start () {
		Reset();
	}

	void Reset() {
		fCurTime = 0;

		if(objStar.activeSelf == false) {
			objStar.SetActive(true);
		}

		Renderer renderer = this.GetComponent<Renderer>();
		if(null != renderer) {
			// Color takes 0–1 floats, so 1 is full white and opaque.
			renderer.material.color = new Color(1, 1, 1, 1);
		}
	}

	public void Play( Transform start ) {
		Reset();

		EasingTransform tEasing = objController.GetComponent<EasingTransform>();
		// Only x and y come from start; this object's own z is kept.
		tEasing.transform.position = new Vector3(start.position.x, start.position.y, this.transform.position.z);
		tEasing.StartEase();
	}

	public void SetOnPlayEndEvent(UnityAction action) {
		onPlayEndEvent.AddListener(action);
	}

	// Update is called once per frame
	void Update () {
		if(objParent.activeSelf == true) {
			if(objController.GetComponent<EasingTransform>().IsRunning() == false) {
				// The star's active state makes the end event fire once per play, because Reset
				// turns the star back on.
				if(objStar.activeSelf == true) {
					objStar.SetActive(false);
					onPlayEndEvent.Invoke();
				}

				// The timer advances only after the ease has stopped.
				fCurTime += Time.deltaTime;
				if(fCurTime >= fTime) {
					Renderer renderer = this.GetComponent<Renderer>();
					if(null != renderer) {
						// Hiding waits until alpha drops below 0.
						if(renderer.material.color.a >= 0) {
							renderer.material.color -= cAlpha;
						} else {
							objParent.SetActive(false);
						}
					} else {
						// Without a Renderer, the parent is hidden as soon as fTime has elapsed.
						objParent.SetActive(false);
					}
				}
			}
		}
	}
}
