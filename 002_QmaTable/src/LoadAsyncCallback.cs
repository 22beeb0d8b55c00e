/*
 * Limits how many async resource requests are watched at once before their callbacks run. Request
 * queues an entry. Update moves entries into check coroutines while fewer than MaxParallel are
 * running. Each coroutine waits for its request, invokes the callback and frees a slot. The
 * requests themselves are created by the caller; only the waiting and the callbacks are throttled
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// リソースの非同期生成のコールバック管理
/// (最大並列数以上のRequestを送ると並列数を満たしてからコールバックを返す)
/// </summary>
public class LoadAsyncCallback : SingletonBehaviour<LoadAsyncCallback>
{
	/// <summary>
	/// Counts running check coroutines: Update increments it and check decrements it at the end.
	/// </summary>
	int nowParalle;
	[SerializeField] 
	private int MaxParallel = 4;
	Queue<RequestInfo> requestList = null;

	// Request情報
	public class RequestInfo
	{
		public AbAsyncLoadRequest Request;
		public object UserData;
		public LoadCallBack Func;
	}
	public delegate void LoadCallBack(RequestInfo _info); // Request情報を引数に使わないといけない

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void initialize()
	{
		base.initialize();
		requestList = new System.Collections.Generic.Queue<RequestInfo>();
	}

	/// <summary>
	/// 終了処理
	/// </summary>
	protected override void OnDestroy()
	{
		requestList.Clear();
		requestList = null;

		base.OnDestroy();
	}
	
	/// <summary>
	/// Request情報を登録
	/// </summary>
	public void Request(AbAsyncLoadRequest _request, object _userData, LoadCallBack _func)
	{
		if(_request == null) return;

		RequestInfo info = new RequestInfo();
		info.Request = _request;
		info.UserData = _userData;
		info.Func = _func;

        // A callback whose target is a destroyed Unity object compares equal to null and is
        // rejected with ArgumentException.
        if (info.Func == null || info.Func.Target.Equals(null))
        {
            throw new System.ArgumentException();
        }

        requestList.Enqueue(info);
	}

	/// <summary>
	/// ロードの終了監視
	/// </summary>
	IEnumerator check(RequestInfo _info)
	{
		while(!_info.Request.isDone)
		{
			yield return null;
		}

		// The target is checked again because it may be destroyed while the request runs.
		// Exceptions from the callback are swallowed, so the slot is still released below.
		if (_info.Func != null && !_info.Func.Target.Equals(null))
        {
            try
            {
                _info.Func(_info);
            }
            catch (System.Exception)
            {
            }
		}

		nowParalle--;
		_info = null;
	}

	/// <summary>
	/// update
	/// </summary>
	void Update()
	{
		if(requestList.Count <= 0) return;
		
		if(nowParalle < MaxParallel)
		{
			// With MaxParallel 4, one check running and five queued, three entries start this
			// frame and two wait for freed slots.
			Queue<RequestInfo> executeList = new Queue<RequestInfo>();
			do
			{
				nowParalle++;
				executeList.Enqueue(requestList.Dequeue());
				if(requestList.Count <= 0) break;
				if(nowParalle >= MaxParallel) break;
			}while(true);

			do
			{
				// The coroutine is started by its method name, so check must keep that name.
				StartCoroutine("check", executeList.Dequeue());
				if(executeList.Count <= 0) break;
			}while(true);
		}
	}
}

// EOF
