/*
 * Runs a coroutine on its own temporary GameObject, calls an optional callback when it finishes,
 * then destroys that object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using static ObjNullChecker;

public class GlobalCoroutine : MonoBehaviour
{
    private UnityAction m_onEnd;
    public UnityAction OnEnd { set { m_onEnd = value; } }

    public static GameObject Go(IEnumerator coroutine, string name = null, UnityAction onEnd=null)
    {
        // 新規GameObject追加
        GameObject gameObject = new GameObject();
        gameObject.name = name ?? "GlobalCoroutine";

        GlobalCoroutine globalCoroutine = gameObject.AddComponent<GlobalCoroutine>();
        if( globalCoroutine != null ) {
            globalCoroutine.OnEnd = onEnd;
            globalCoroutine.StartCoroutine( globalCoroutine.Do(coroutine) );
        }
        return gameObject;
    }

    IEnumerator Do(IEnumerator src)
    {
        // Yielding the IEnumerator runs it to completion as a nested coroutine before the
        // callback. If the object is destroyed first, neither the callback nor the cleanup here
        // runs.
        yield return src;
        if(m_onEnd!=null) m_onEnd();
        Destroy(gameObject);
    }
}
