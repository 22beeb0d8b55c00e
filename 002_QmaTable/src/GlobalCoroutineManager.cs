/*
 * Singleton that parents each GlobalCoroutine host object under itself, so running coroutines can
 * be found and stopped together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using static ObjNullChecker;

/// <summary>
/// シーンで確実に取れるコルーチンが欲しい
/// </summary>
public class GlobalCoroutineManager : SingletonBehaviour<GlobalCoroutineManager>
{
    public void Go( IEnumerator coroutine, string name = null, UnityAction onEnd = null )
    {
	    GameObject go = GlobalCoroutine.Go(coroutine, name, onEnd);
	    go.transform.SetParent( this.transform, false );
    }

    public void RemoveAll()
    {
        // Destroying a host object stops its coroutine, so its onEnd callback is not called.
        foreach ( Transform child in transform ) {
            Destroy(child.gameObject);
        }
    }
}
