using UnityEngine;

public class designer_aimTarget : MonoBehaviour
{
	public GameObject aimTarget;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Turns every frame so this object keeps facing the target as it moves.
		transform.LookAt (aimTarget.transform);
	}
}
