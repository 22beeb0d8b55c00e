using UnityEngine;

public class LorvivelEffectController : MonoBehaviour {
	public GameObject objMyself;

	// Timer counter
	private float fCurTime = 0;
	public float fMaxTime = 3;

	// Use this for initialization
	void Start () {
		fCurTime = 0;
	}
	
	// Update is called once per frame
	void Update () {
		// The timer resets when the object hides, so enabling it again shows it for fMaxTime.
		fCurTime += Time.deltaTime;
		if( fCurTime >= fMaxTime && objMyself.activeSelf == true) {
			fCurTime = 0;
			objMyself.SetActive(false);
		}
	}
}
