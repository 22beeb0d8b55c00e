/*
 * Queues character-message sequences and plays them strictly one after another. Create copies the
 * character list and callback into a RequestInfo and enqueues it. Update dequeues the next request
 * only while isEndAnimation is true, clearing the flag before starting playAnimation. The
 * coroutine shows each character in turn through a fresh prefab clone and may show a first-access
 * tutorial window. It then invokes the callback and sets isEndAnimation again, which lets the next
 * request start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static ObjNullChecker;

/// <summary>
/// セリフを一つ一つ再生する奴
/// </summary>
public class OpenCharacterMessage : SingletonBehaviour<OpenCharacterMessage>
{
    //=========================================================
    // Class/Struct
    //=========================================================
    private class RequestInfo
    {
        public List<QmaEnums.CharaId> CharaList = new List<QmaEnums.CharaId>();
        public UnityAction Callback;
    }

    //=========================================================
    // SerializeField
    //=========================================================
    [SerializeField]
    [NotNull]
    [Header("BasePrefab")]
    private GameObject prefab;

    //=========================================================
    // overrideMethod
    //=========================================================

    protected override void initialize()
    {
        base.initialize();

        // The queue exists only after initialize; Update returns early while it is null.
        reqestQueue = new Queue<RequestInfo>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// 生成
    /// </summary>
    private void Awake()
    {
    }

    /// <summary>
    /// 演出生成
    /// </summary>
    public void Create(List<QmaEnums.CharaId> _charaList, UnityAction _callback)
    {
        var info = new RequestInfo();
        // Copying the list keeps later changes to the caller's list from affecting a queued
        // request.
        info.CharaList.AddRange(_charaList);
        info.Callback = _callback;

        reqestQueue.Enqueue(info);
    }
    
    /// <summary>
    /// 演出再生
    /// </summary>
    private System.Collections.IEnumerator playAnimation(RequestInfo _req)
    {
        yield return null;

        var charaList = _req.CharaList;

        BackKeyManager.Instance.Regist(BACK_KEY, backKeyEvent);

        for (var i = 0; i < charaList.Count; i ++)
        {
            var charaId = charaList[i];

            GameObject clone = GameObject.Instantiate(prefab,this.gameObject.transform);
            clone.transform.name = clone.name = prefab.name;

            OpenCharacterMessagePrefab charaMessage = clone.GetComponent<OpenCharacterMessagePrefab>();

            // Waits for the clone's own coroutine, which ends only after the player taps past the
            // finished message.
            yield return charaMessage.Create(charaId);
            Object.DestroyObject(clone);
            clone = null;
        }

        // The NewStudent tutorial is shown only on first access; the loop polls each frame until
        // the window's close callback clears wait.
        if(TutorialPopWindow.isFirstAccess(QmaEnums.TutorialInterruptType.NewStudent))
        {
            bool wait = true;
            TutorialPopWindow window = new TutorialPopWindow();
            window.OpenWindow(QmaEnums.TutorialInterruptType.NewStudent,()=>{wait = false;});

            while(wait)
            {
                yield return null;
            }
            window = null;
        }

        BackKeyManager.Instance.Unregist(BACK_KEY);
        
        // Skips callbacks whose Target is null, such as static methods, and callbacks whose Target
        // is a destroyed Unity object.
        if (null != _req.Callback && null != _req.Callback.Target && !_req.Callback.Target.Equals(null))
        {
            _req.Callback();
        }

        // This must stay the last step: if the coroutine is stopped or throws before reaching it,
        // Update never dequeues another request.
        this.isEndAnimation = true;
        
        _req = null;
    }

    /// <summary>
    /// バックキーイベントを検知
    /// </summary>
    private void backKeyEvent(){}

    
    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        if (null == this.reqestQueue)
        {
            return;
        }

        if (0 >= this.reqestQueue.Count)
        {
            return;
        }

        if (isEndAnimation == false)
        {
            return;
        }

        this.isEndAnimation = false;
        var req = this.reqestQueue.Dequeue();
        
        this.StopCoroutine("playAnimation");
        this.StartCoroutine("playAnimation",req);

    }

    //=========================================================
    // private vars
    //=========================================================
    private Queue<RequestInfo> reqestQueue;
    private string BACK_KEY = "OpenCharacterMessageBackKey";
    private bool isEndAnimation = true;
}
