using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds one help text; visibility is switched by activating this GameObject.
/// </summary>
public class GachaTips : MonoBehaviour {

    [SerializeField]
    [ObjNullChecker.NotNull]
    public TextMeshProUGUI m_textHelp;


    public void Init(string str)
    {
        this.m_textHelp.text = str;

    }


    public void SetDisp(bool flag)
    {
        // Deactivating also stops any coroutines running on this object.
        this.gameObject.SetActive(flag);

    }

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    private void Exit()
    {


    }

}
