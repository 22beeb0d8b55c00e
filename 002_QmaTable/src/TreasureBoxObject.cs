/*
 * Waits, from Start, until the Animator's "takarabakoFalldown" animation ends, then calls the
 * callback given to Callback. The check runs once, so a callback registered after the wait ends is
 * never called.
 */
using System.Collections;
using UnityEngine;

public class TreasureBoxObject : MonoBehaviour
{
    private int _hash;
    private Animator _anim;

    public delegate void CALLBACK();
    private CALLBACK _cb;

    public TreasureBoxObject() { }

    public void Callback(CALLBACK cb)
    {
        _cb = cb;
    }

    void Start()
    {
        _anim = gameObject.GetComponent<Animator>();
        StartCoroutine(CoAction());
    }

    // Update is called once per frame
    void Update()
    {
    }

    //!---------------------------------------------------------------------
    //! [CoAction] 
    //! @param none
    //! @return なし
    //!---------------------------------------------------------------------
    IEnumerator CoAction()
    {
        yield return Utils.WaitAnimEnd(_anim, "takarabakoFalldown");
        if (_cb != null) _cb();
    }

    void ExecuteCallback()
    {
    }
}
