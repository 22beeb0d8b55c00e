/*
 * Freezes groups of Animators, each group registered under an integer key. A stop sets every
 * animator in the group to speed 0 and starts one coroutine that counts the group's time down, or
 * holds it while the time is -1. When the time reaches 0 the coroutine sets the animators back to
 * speed 1. Calling again while a group is stopped only changes its remaining time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameStopManager : MonoBehaviour {

	/// <summary>
	/// Time left to hold; -1 holds until released, and 0 ends the stop.
	/// </summary>
	private class StopWork {
    public Animator[] animatorList;
		public float time;
    public bool isStop;
	}

	//止める時間指定１～３
	[SerializeField, Header("止める時間(秒)")]
	float[] m_StopTime = new float[3];

	/// <summary>
	/// A key registered twice throws.
	/// </summary>
	Dictionary<int, StopWork> m_WorkList = new Dictionary<int, StopWork>();
	
	public void SetAnimator(int idx, Animator[] list) {
		if (m_WorkList.ContainsKey(idx)) {
			throw new System.Exception();
		}
		var newWork = new StopWork();
    newWork.animatorList = list;
    newWork.time = 0;
    newWork.isStop = false;
		m_WorkList.Add(idx, newWork);
	}

	public void RemoveAnimator(int idx) {
		m_WorkList.Remove(idx);
	}

	//モードで止める
	public void SetStopWithMode(int idx, int mode) {
		//無効の可能性
		if (mode > 0 && mode <= m_StopTime.Length) {
			// Mode 1 to 3 picks the preset durations at index 0 to 2.
			mode--;
			var work = m_WorkList[idx];
			work.time = m_StopTime[mode];
			if (!work.isStop) {
				work.isStop = true;
				StartCoroutine(CoStop(work));
			}
		}
		else {
			throw new System.ArgumentOutOfRangeException();
		}
	}

	//ずっと止める
	public void SetStop(int idx) {
		var work = m_WorkList[idx];
		// A negative time is never counted down, so the group stays stopped until ReleaseStop.
		work.time = -1;
		if (!work.isStop) {
			work.isStop = true;
			StartCoroutine(CoStop(work));
		}
	}

	//止めてたの解除
	public void ReleaseStop(int idx) {
		var work = m_WorkList[idx];
		// The running coroutine sees 0 and restores the animators on its next check.
		work.time = 0;
	}

	//止めてるようにするために立ち上げるの
	IEnumerator CoStop(StopWork work) {
    for (int i = 0; i < work.animatorList.Length; i++) {
      work.animatorList[i].speed = 0;
    }
		while (work.time != 0) {
			if (work.time > 0) {
				work.time -= Time.deltaTime;
				if (work.time < 0) {
					work.time = 0;
				}
			}
			yield return new WaitForEndOfFrame();
		}
    // Speed goes back to 1 whatever it was before the stop, and isStop is cleared so a later stop
    // starts a new coroutine.
    for (int i = 0; i < work.animatorList.Length; i++) {
      work.animatorList[i].speed = 1;
    }
    work.isStop = false;
  }
}
