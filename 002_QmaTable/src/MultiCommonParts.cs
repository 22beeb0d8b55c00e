/*
 * Holds the per-player multiplayer UI for up to four matched players: a speech bubble each, a
 * shared "connecting" object, and a pool of star effects. InitStarEffect must run before
 * PlayStarEffect. It aims every template's easing at one target, clones each template
 * iMaxEffectNum times under the Result object, hides the clones and the templates, and resets the
 * counters. PlayStarEffect then takes each player's clones in ring order.
 */
using UnityEngine;
using Easing;
using UnityEngine.Events;
using TMPro;

public class MultiCommonParts : MonoBehaviour {
	/// <summary>
	/// The array sizes below come from these two values.
	/// </summary>
	static int  iMaxMatchingNum = 4;
	static int  iMaxEffectNum = 4;

	public GameObject	objConnecting;
	public GameObject[] objFukidashi	= new GameObject[iMaxMatchingNum];
	public GameObject[] objEffect		= new GameObject[iMaxMatchingNum];
	/// <summary>
	/// Row is the player index, column is one pooled clone of that player's template.
	/// </summary>
	GameObject[,]		objEffectClone	= new GameObject[iMaxMatchingNum, iMaxEffectNum];
	/// <summary>
	/// Next clone column to use per player, wrapped modulo iMaxEffectNum.
	/// </summary>
	int[]				iEffectCnt		= new int[iMaxMatchingNum];

	// Use this for initialization
	void Awake () {
	}

	public void InitStarEffect( Transform target, UnityAction onStarEndAction = null ) {
		// GameObject.Find returns null if no active object exists at this path.
		GameObject resultCanvas = GameObject.Find("MultiCommonParts/Result");

		for(int i = 0; i < objEffect.Length; i++) {
			// The templates are configured first and only cloned in the next loop.
			EasingTransform tEasing = objEffect[i].GetComponentInChildren<EasingTransform>();
			tEasing.IgnoreZ = true;
			tEasing.SetTarget( target );
		}

		for(int i = 0; i < objEffect.Length; i++) {
			for(int j = 0; j < iMaxEffectNum; j++) {
				objEffectClone[i, j] = Instantiate(objEffect[i]);
				objEffectClone[i, j].transform.SetParent(resultCanvas.transform, false);
				// For example, i = 0 and j = 2 gives "Effect1p_3".
				objEffectClone[i, j].name = "Effect" + (i + 1) + "p_" + (j + 1);
				if (onStarEndAction != null)
				{
					// Every clone gets its own listener, so the action runs once per finished
					// star.
					StarEffectController tScript = objEffectClone[i, j].GetComponentInChildren<StarEffectController>();
					tScript.SetOnPlayEndEvent(onStarEndAction);
				}
				objEffectClone[i, j].SetActive(false);
			}

			iEffectCnt[i] = 0;
			// The template is hidden so that only the clones are ever shown.
			objEffect[i].SetActive(false);
		}
	}

	public void PlayFukidashi(int idx, string text) {
		Animator animator = objFukidashi[idx].GetComponent<Animator>();
		animator.SetTrigger("in");

		// Passing true also finds the text on an inactive child.
		TextMeshPro ttext = objFukidashi[idx].GetComponentInChildren<TextMeshPro>(true);
		ttext.text = text;
	}

	public void PlayStarEffect(int idx, Transform start) {
		// Example: if iEffectCnt[2] is 3, clone [2,3] plays and the count becomes 4 % 4 = 0, so
		// the fifth star for that player reuses clone [2,0], which Play resets.
		StarEffectController tScript = objEffectClone[idx, iEffectCnt[idx]].GetComponentInChildren<StarEffectController>(true);
		objEffectClone[idx, iEffectCnt[idx]].SetActive(true);
		tScript.Play(start);

		iEffectCnt[idx]++;
		iEffectCnt[idx] = iEffectCnt[idx] % iMaxEffectNum;
	}

	public void SetActiveConnecting(bool active) {
		objConnecting.SetActive(active);
	}
}
