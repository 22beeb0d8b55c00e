/*
 * Queues reward-display requests and plays them one after another from one persistent object.
 * Create only enqueues; Update dequeues at most one request per frame and restarts the
 * playAnimation coroutine. That coroutine replaces any window still open, turns the raw reward
 * list into RewardInfo values and shows them in windows of at most DispCount rewards each. The
 * windows are cloned from the auto- or manual-delete prefab, and the end callback runs once after
 * the last window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using QmaEnums;
using UnityEngine.Events;

/// <summary>
/// 報酬獲得ダイアログ表示の制御（常駐するUniverseView配下に持たせたいが、同時に開いた時、親が消えた時の処理を考えると、ここで）
/// </summary>
public class RewardDialog : SingletonBehaviour<RewardDialog> {

	/// <summary>
	/// 一度に表示可能な報酬数(一度にPrefabを生成しすぎると重くなるので、一度に生成される数を制限する)
	/// </summary>
	const int DispCount = 10;

	/// <summary>
	/// リクエストパラメータ
	/// </summary>
	private class RequestInfo {
		
		/// <summary>
		/// 報酬情報(IList)
		/// </summary>
		public object RewardList;

		/// <summary>
		/// 終了時のコールバック(null可) 
		/// </summary>
		public UnityAction Callback;

		/// <summary>
		/// 表示終了後オブジェクトの自動破棄を行うかどうか
		/// falseの場合、自分で削除する必要あり
		/// </summary>
		public bool AutoDelete = true;
	}

	/// <summary>
	/// 報酬情報
	/// </summary>
	public struct RewardInfo {

		/// <summary>
		/// 報酬カテゴリ
		/// </summary>
		public ItemCategory Category;

		/// <summary>
		/// ID
		/// </summary>
		public uint Id;

		/// <summary>
		/// ナンバー
		/// </summary>
		public uint Num;

		/// <summary>
		/// テーブルで指定できない追加パラメータ
		/// </summary>
		public ulong Ex1;

		/// <summary>
		/// 初獲得フラグ
		/// </summary>
		public bool isNew;

		/// <summary>
		/// プレゼントボックス直行入りフラグ
		/// </summary>
		public bool isDirect;

		/// <summary>
		/// 報酬の追加情報
		/// </summary>
		public RewardExParam exParam;
	}

	/// <summary>
	/// 自動削除版
	/// </summary>
	[ObjNullChecker.NotNull, SerializeField, Header("CloneObject")]
	private RewardDialogPrefab autoDeleteWindow;

	/// <summary>
	/// 手動削除版
	/// </summary>
	[ObjNullChecker.NotNull, SerializeField]
	private RewardDialogPrefab manualDeleteWindow;

	/// <summary>
	/// クローンオブジェクト
	/// </summary>
	private RewardDialogPrefab clone;

	/// <summary>
	/// 表示リクエストキュー
	/// </summary>
	private Queue<RequestInfo> reqestQueue;

    /// <summary>
    /// Awake.
    /// </summary>
    private void Awake() { }

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void initialize() {
		base.initialize();
		// Update checks for a null queue, so no request is processed before this runs.
		reqestQueue = new Queue<RequestInfo>();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}


	/// <summary>
	/// 表示リクエスト(自動削除)
	/// </summary>
	/// <param name="_rewardList">報酬情報リスト</param>
	/// <param name="_callback">終了時のコールバック(null可)</param>
	public void Create(
		object _rewardList
		, UnityAction _callback
		) {
		Create(_rewardList, true, _callback);
	}

	/// <summary>
	/// 表示リクエスト
	/// </summary>
	/// <param name="_rewardList">報酬情報リスト</param>
	/// <param name="_autoDelete">削除方法(true:自動削除,false:手動削除)</param>
	/// <param name="_callback">終了時のコールバック(null可)</param>
	public void Create(
		object _rewardList
		, bool _autoDelete
		, UnityAction _callback
		) {
		RequestInfo requestInfo = new RequestInfo();
		requestInfo.RewardList = _rewardList;
		requestInfo.AutoDelete = _autoDelete;
		requestInfo.Callback = _callback;
		this.reqestQueue.Enqueue(requestInfo);
	}

	/// <summary>
	/// 表示アニメーション制御
	/// </summary>
	/// <param name="_req">リクエストパラメータ</param>
	private IEnumerator playAnimation(RequestInfo _req) {
		
        //すでにダイアログが開かれていたら削除して閉じる
        if (clone != null) {
			//一応1Frame待たせてから削除し、コールバックを呼ぶ
			yield return null;

			//コールバック処理
			clone.InvokeCallback();
			
			// A window left by an interrupted request gets its callback invoked before it is
			// destroyed, so that request's caller is still notified.
			DestroyObject(clone.gameObject);
			clone = null;
		}

		//リワードリスト取得
		var rewards = new Queue<RewardInfo>();
		IList rewardList = _req.RewardList as IList;
		// Each entry must be a Dictionary<string, object> whose category parses as an int;
		// BonusStatus and FragmentsSlot entries are dropped.
		for (var i = 0; i < rewardList.Count; ++i) {
			var reward = rewardList[i] as Dictionary<string, object>;
			var category = (ItemCategory)int.Parse(reward["category"].ToString());
			switch (category) {
			
				//ボーナスステータスは表示しない
				case ItemCategory.BonusStatus:
					continue;

				//フラグメントスロットも表示しない
				case ItemCategory.FragmentsSlot:
					continue;
			}

			//未取得報酬
			var r = new RewardInfo();
			r.Category = category;
			// Missing id, num and ex_id default to 0 and a missing is_new to false, while a
			// missing is_direct defaults to true. is_direct is an integer where any nonzero value
			// means true, and is_new must read as True or False text.
			r.Id = reward.ContainsKey("id") ? uint.Parse(reward["id"].ToString()) : 0;
			r.Num = reward.ContainsKey("num") ? uint.Parse(reward["num"].ToString()) : 0;
			r.Ex1 = reward.ContainsKey("ex_id") ? ulong.Parse(reward["ex_id"].ToString()) : 0;
			r.isNew = reward.ContainsKey("is_new") ? bool.Parse((reward["is_new"] + string.Empty)) : false;
			r.isDirect = reward.ContainsKey("is_direct") ? int.Parse(reward["is_direct"].ToString()) != 0 : true;
			if (reward.ContainsKey("ex_param")) {
				r.exParam = new RewardExParam();
				r.exParam.Parse(reward["ex_param"], r.Category);
			}
			rewards.Enqueue(r);
		}

		//クローンオブジェクト生成
		var prefab = this.autoDeleteWindow;
		if (!_req.AutoDelete) {
			prefab = this.manualDeleteWindow;
		}
		
		//報酬List消化するまでループ
		while (0 < rewards.Count) {
			//clone削除
			if (clone != null) {
				DestroyObject(clone.gameObject);
				clone = null;
			}

			//初期化
			GameObject cloneObject = GameObject.Instantiate(prefab.gameObject, gameObject.transform) as GameObject;
			clone = cloneObject.GetComponent<RewardDialogPrefab>();
			
			//再生リスト
			List<RewardInfo> playList = new List<RewardInfo>();
			// Takes up to DispCount rewards per window: 23 rewards give windows of 10, 10 and 3,
			// each clone replacing the previous one.
			for (var i = 0; i < DispCount; ++i) {

				//リストが無ければ終了
				if (rewards.Count <= 0) {
					break;
				}

				var r = rewards.Dequeue();
				playList.Add(r);
			}

			// The request callback is handed to each window but only stored there; it is invoked
			// after the loop.
			yield return clone.Play(playList, _req.Callback);
		}

		// Equals(null) also catches a Unity object that was destroyed. The request callback is
		// called directly only when no window exists, as when every reward was filtered out.
		if (clone != null && !clone.Equals(null)) {
			clone.InvokeCallback();
		} else if (_req.Callback != null && _req.Callback.Target != null && !_req.Callback.Target.Equals(null)) {
			_req.Callback();
		}

		if (clone != null) {
			DestroyObject(clone.gameObject);
		}
		clone = null;

		yield return null;
	}

	/// <summary>
	/// Update.
	/// </summary>
	void Update () {

		if (this.reqestQueue == null) {
			return;
		}

		if (this.reqestQueue.Count <= 0) {
			return;
		}

		//リクエスト消化
		var req = this.reqestQueue.Dequeue();
		// StopCoroutine by name stops a playAnimation started by name, so a newer request
		// interrupts the current one and the new run closes the old window.
		StopCoroutine("playAnimation");
		StartCoroutine("playAnimation", req);
    }

}
