using UnityEngine;
using UnityEngine.UI;

public class JunbannatePanel : MonoBehaviour
{
    public Text PanelText;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Red when the panel text exactly equals the answer string, blue otherwise; the comparison is
    /// ordinal and case-sensitive.
    /// </summary>
    public void SetStringColor(string answerString)
    {
        if (PanelText.text == answerString)
        {
            PanelText.color = Color.red;
        }
        else
        {
            PanelText.color = Color.blue;
        }
    }
}
