/*
 * Forwards play and stop requests to the shared BgmManager instance and records a fever flag.
 */
using UnityEngine;

public class GameBgmManager : MonoBehaviour
{
    [SerializeField]
    private string fever = "BGM_FEVER";

    private bool bFever;

    void Start()
    {
        bFever = false;
    }

    public void Play(string bgm_name){
        BgmManager.instance.Play(bgm_name);
    }

    public void SetFever(bool _bFever){
        bFever = _bFever;
    }

    public void End(){
        BgmManager.instance.Stop();
    }


}
