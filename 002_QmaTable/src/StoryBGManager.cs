using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Empty behaviour with no state or logic.
/// </summary>
public class StoryBGManager : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
	}

	// Update is called once per frame
	void Update ()
    {
	}
}
