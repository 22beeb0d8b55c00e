/*
 * Plays queued number-change animations for a total power value. Callers enqueue before/after
 * pairs through Request, and Update takes at most one pair per frame while IsAutoFlush is true.
 * Each pair spawns a fresh copy of the prefab under this object, runs its TotalPowerPrefab number
 * animation, then destroys the copy. StopFlg is mirrored into the live copy so an animation can be
 * held at its end.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class TotalPower : SingletonBehaviour<TotalPower>
{
    private class RequestInfo
    {
        public uint before = 0;
        public uint after = 0;
    }
	[SerializeField, ObjNullChecker.NotNull]
	[Header("BasePrefab")]
	private GameObject prefab = null;

	private GameObject clone = null;

    private bool isAutoFlush = true;
    private Queue<RequestInfo> reqestQueue;
    private bool stopFlg = false;

    public bool IsAutoFlush
    {
        get{ return isAutoFlush; }
        set{ isAutoFlush = value; }
    }

    /// <summary>
    /// Setting the flag also pushes it to the copy currently shown, so a hold or release takes
    /// effect mid-animation. New copies read the flag when they are created.
    /// </summary>
    public bool StopFlg {
        get{
            return stopFlg;
        }
        set{
            stopFlg = value;
            if(clone != null){
                TotalPowerPrefab _tmp = (TotalPowerPrefab)clone.GetComponent<TotalPowerPrefab>();
                _tmp.StopFlg = stopFlg;
            }
        }
    }

	private void Awake()
	{
	}

    protected override void initialize()
    {
        base.initialize();
        reqestQueue = new Queue<RequestInfo>();
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

    public void Request(uint _befoire, uint _after)
    {
        RequestInfo _tmp = new RequestInfo();
        _tmp.before = _befoire;
        _tmp.after = _after;
        reqestQueue.Enqueue(_tmp);
    }
    /// <summary>
    /// If a stopped run left a copy behind, it is removed one frame later, before the new copy is
    /// made.
    /// </summary>
    private IEnumerator playAnimation(RequestInfo _req){
        if(clone != null){
            yield return null;
            DestroyObject(clone);
            clone = null;
        }
        clone = Instantiate(prefab, this.gameObject.transform);
        TotalPowerPrefab _prefabCompornent = clone.GetComponent<TotalPowerPrefab>();
        _prefabCompornent.StopFlg = stopFlg;
        yield return _prefabCompornent.StartNumberAnimation(_req.before, _req.after);

        DestroyObject(clone);
        clone = null;
        yield return null;
    }

    void Update(){
        if(reqestQueue == null){ return; }
        if(reqestQueue.Count <= 0){ return; }
        if(isAutoFlush == false){ return; }
        RequestInfo _req = reqestQueue.Dequeue();
        // The animation was started by name, so stopping by name ends it. The new request replaces
        // it rather than waiting for it.
        StopCoroutine("playAnimation");
        StartCoroutine("playAnimation", _req);
    }
}
