/*
 * Plays a one-shot intro animation. Create clears previous children, stores the completion
 * callback and restarts the playAnimaton coroutine. The coroutine registers a no-op back-key
 * handler, spawns the prefab and waits the length of its "NewStudent" animation. It then destroys
 * the clone, unregisters the handler and invokes the callback. Because a repeat Create stops the
 * running coroutine, only the latest callback fires.
 */
using UnityEngine;
using UnityEngine.Events;
using static ObjNullChecker;

public class NewStudent : SingletonBehaviour<NewStudent>
{
    //=========================================================
    // overrideMethod
    //=========================================================

    protected override void initialize()
    {
        base.initialize();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// 新入生演出を開始
    /// </summary>
    public void Create(UnityAction _callback)
    {
        // DestroyObject is deferred to the end of the frame, so childCount stays constant and
        // indexing by i visits every child.
        for(var i = 0 ; i < gameObject.transform.childCount; i ++)
        {
            var child = gameObject.transform.GetChild(i);
            Object.DestroyObject(child.gameObject);
            child = null;
        }

        callback = _callback;

        // String-based calls must match the coroutine's exact method name.
        StopCoroutine("playAnimaton");
        StartCoroutine("playAnimaton");
    }

    //=========================================================
    // privateMethod
    //=========================================================

    private System.Collections.IEnumerator playAnimaton()
    {
        BackKeyManager.Instance.Regist(BACK_KEY, backKeyEvent);

        GameObject clone = GameObject.Instantiate(prefab, this.gameObject.transform);
        clone.transform.name = clone.name = prefab.name;

        Animator animator = clone.GetComponent<Animator>();
        float time = Utils.GetAnimationTime(animator, "NewStudent");

        yield return new WaitForSeconds(time);
        Object.DestroyObject(clone);
        clone = null;

        BackKeyManager.Instance.Unregist(BACK_KEY);


        // Skips callbacks whose Target is null, such as static methods, and callbacks whose Target
        // is a destroyed Unity object.
        if (null != callback && null != callback.Target && !callback.Target.Equals(null))
        {
            callback();
        }

        yield return null;
    }

    /// <summary>
    /// バックキーイベントを検知
    /// </summary>
    private void backKeyEvent(){}


    //=========================================================
    // SerializeField
    //=========================================================
    [SerializeField]
    [NotNull]
    [Header("BasePrefab")]
    private GameObject prefab;


    //=========================================================
    // private vars
    //=========================================================
    private UnityAction callback = null;

    private string BACK_KEY = "NewStudentMessageBackKey";
}
