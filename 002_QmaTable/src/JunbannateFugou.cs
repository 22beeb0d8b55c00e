using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty MonoBehaviour; both Unity callbacks do nothing.
/// </summary>
public class JunbannateFugou : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
