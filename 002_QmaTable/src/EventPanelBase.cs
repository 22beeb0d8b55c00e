using UnityEngine;
using UnityEngine.UI;

public class EventPanelBase : MonoBehaviour
{
    Text title;

	// Use this for initialization
	void Awake ()
	{
        // Looked up in Awake, so SetTitle needs the object to have been awakened and to contain a
        // Text.
        title = this.gameObject.GetComponentInChildren<Text>();
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

    public void SetTitle(string name)
    {
        title.text = name;
    }
}
