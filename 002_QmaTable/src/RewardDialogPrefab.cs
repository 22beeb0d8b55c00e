/*
 * Shows one reward window. Play clones the hidden template object once per reward, builds a reward
 * thumbnail inside each clone, and counts rewards not sent directly for the present-box line. It
 * then plays a sound and waits for the close button or the get-item animation. While it waits, the
 * back key is registered to show a notification instead of acting, and the stored callback runs
 * only from InvokeCallback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System;
using TMPro;
using Qma;

/// <summary>
/// 報酬獲得ダイアログ
/// </summary>
public class RewardDialogPrefab : MonoBehaviour {

	/// <summary>
	/// アニメーション時間
	/// </summary>
	const float DefaultAnimatonTime = 2f;

	[ObjNullChecker.NotNull, SerializeField, Header("GameObject")]
	private GameObject clonePos;

	[SerializeField, Header("Option")]
	private Button close;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private GameObject presentBase;

	[SerializeField]
	private TextMeshProUGUI presentCount;

	private UnityAction callback;

	string BACK_KEY = "RewardDialogPrefabBackKey";

	public void InvokeCallback() {
		// Runs the callback only when it has a target that is neither null nor a destroyed Unity
		// object.
		if (this.callback != null && this.callback.Target != null && !this.callback.Target.Equals(null)) {
			this.callback();
		}
	}

	/// <summary>
	/// 再生開始
	/// </summary>
	/// <param name="_rewards">リワードリスト</param>
	/// <param name="_callback">終了時のコールバック（消化用のCloneは１ダイアログ分ずつ途中終了）</param>
	public IEnumerator Play (List<RewardDialog.RewardInfo> _rewards, UnityAction _callback) {
		this.callback = _callback;
		if (clonePos != null) {
			// The template stays hidden so only the clones appear.
			clonePos.SetActive(false);
		}

		var presentCnt = 0;

		//報酬スプライト作成
		for (var i = 0; i < _rewards.Count; ++i) {
			
			if (clonePos == null) {
				continue;
			}
			
			//報酬スプライト作成
			var go = Instantiate(clonePos, clonePos.transform.parent) as GameObject;
			go.name = go.transform.name = clonePos.name;
			go.SetActive(true);

			//クローンオブジェクトの設定
			var reward = _rewards[i];

			var thumb = Thumbnail.Factory.CreateRewardThumbnail(
				go.transform
				, reward.Category
				, reward.Id
				, reward.Ex1
				, reward.Num
				, reward.isNew
				, reward.isDirect
				, reward.exParam);
			// A reward with no thumbnail keeps its empty clone and is not counted.
			if (thumb == null) {
				continue;
			}

			thumb.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
			thumb.thumbnailNameVisible = false;

			if (!reward.isDirect) {
				presentCnt++;
			}
		}

		presentBase.SetActive(presentCnt > 0);
		presentCount.text = Master.StringAccessor.GetFormat("REWARD_DIALOG", new object[] { presentCnt });

		SoundPlayer.PlaySe("SD_GET1");


		SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY, backKeyEvent);

		if (close != null) {
			bool next = false;
			if (close != null) {
				// The listener only sets a local flag that ends the wait loop below.
				close.onClick.AddListener(() => {
					SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
					next = true;
				});
			}
			while (!next) {
				yield return null;
			}
		} else {
			// Without an animator the wait is the 2-second default; otherwise it is whatever
			// Utils.GetAnimationTime returns for Prefab_Getitem.
			float time = DefaultAnimatonTime;
			if (animator != null) {
				time = Utils.GetAnimationTime(animator, "Prefab_Getitem");
			}

			yield return new WaitForSeconds(time);
		}
		SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY);

		//設定に使ったリストの参照削除
		_rewards = null;
		yield return null;
	}

	void backKeyEvent() {
		SingletonBehaviour<GameNotification>.Instance.Request(Master.StringAccessor.Get("DIALOG_BACK_KEY_INVALID"), false, false);
	}
}
