/*
 * Hides one of two pictures at random on start.
 */
using UnityEngine;

public class designer_switchPicture : MonoBehaviour
{
	public GameObject pic0;
	public GameObject pic1;

	// Use this for initialization
	void Start ()
	{
		// Range yields 0 or 1.
		switch (Random.Range (0, 2)) {
		case 0:
			pic0.SetActive (false);
			break;
		case 1:
			pic1.SetActive (false);
			break;
		}
	}
}
