/*
 * Builds and refreshes a three-tab mission list (daily, weekly, special) and handles reward claims
 * from it. Start clears the placeholder nodes and launches two coroutines. One records a viewed
 * time whenever the scroll view reports a tab change. The other, co_list_update, fetches the
 * mission list, orders it and fills each tab one node per frame. Each node gets get_reward as its
 * claim callback; a single or bulk claim disables the buttons, waits on a callback flag, shows the
 * new-character and reward dialogs in turn, then rebuilds the list from the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Wanted_Content : MonoBehaviour
{
	[SerializeField]
	private ScrollRectAdsorb ScrollRectAdsorb_;
	[SerializeField]
	private GameObject pf_Node_tokubetukadai_;
	[SerializeField]
	private Transform ts_DailyContent_;
	[SerializeField]
	private Transform ts_WeeklyContent_;
	[SerializeField]
	private Transform ts_SpecialContent_;
	[SerializeField]
	private Button btn_GetRewardInBulk_;
	[SerializeField]
	private Canvas cv_RewardListDialog_;
	[SerializeField]
	private Image image_NewTab_Daily_;
	[SerializeField]
	private Image image_NewTab_Weekly_;
	[SerializeField]
	private Image image_NewTab_Special_;
	[SerializeField]
	private TutorialPopWindowButton tutorialPopWindowButton_;

	/// <summary>
	/// Sibling component on the same GameObject that holds the last-viewed time per period; it is
	/// read to mark missions as new and written when a tab is viewed.
	/// </summary>
	private Wanted_BadgeDateTime Wanted_BadgeDateTime_;
	/// <summary>
	/// Captured once in Start. If the tutorial had not reached End on entry, the first tab lists
	/// First-period missions and the beginner help is used for the rest of this screen's life.
	/// </summary>
	private bool m_bTutorialAtEntry;
	/// <summary>
	/// Set by Callback_GetMissionList; co_list_update polls it to resume after the list request.
	/// </summary>
	private bool is_list_update_;
	private const int firstmission_last_id = 1009;
	/// <summary>
	/// Schedule id of mission 1009 as last seen in the list, compared in get_reward. It stays 0
	/// until that mission appears, and keeps its old value if the mission later drops out.
	/// </summary>
	private uint m_firstmission_last_scheduleid;
	/// <summary>
	/// Set together with m_GetRewardResponse by Callback_GetReward; both reward coroutines poll it.
	/// </summary>
	private bool is_got_reward_;
	private RequestParameter m_GetRewardResponse;
	/// <summary>
	/// True while no reward dialog is open. show_get_reward_list clears it only when it opens one,
	/// and the dialog's close callback sets it again.
	/// </summary>
	private bool m_bShowGetReowd;
	private bool is_first_list_update_ = true;

	private void Awake()
	{
		Wanted_BadgeDateTime_ = GetComponent<Wanted_BadgeDateTime>();
	}

	private void Start()
	{
		m_bTutorialAtEntry = (int)ResponseCacheBase<TutorialCache>.Instance.Step < (int)QmaEnums.TutorialStep.End;
		// Removes any nodes placed in the tab containers in the scene before the first list build.
		delete_content_items();
		btn_GetRewardInBulk_.onClick.AddListener(get_reward_in_bulk);
		ScrollRectAdsorb_.SetAdorbTargetByContentIdx(0);
		StartCoroutine(co_watch_last_content_index_change());
		StartCoroutine(co_list_update(true));
	}

	private IEnumerator co_watch_last_content_index_change()
	{
		int last_content_index = ScrollRectAdsorb_.LastContentIndex_;
		DateTime last_date_time = ScrollRectAdsorb_.LastContentIndexChangeDateTime_;
		for (;;)
		{
			// Fires on a newer change timestamp rather than a different index, so every reported
			// change is recorded, even one back to the same tab.
			yield return new WaitUntil(() => last_date_time < ScrollRectAdsorb_.LastContentIndexChangeDateTime_);
			last_content_index = ScrollRectAdsorb_.LastContentIndex_;
			last_date_time = ScrollRectAdsorb_.LastContentIndexChangeDateTime_;
			save_date_time_by_tab_index(last_content_index, DateTime.Now);
		}
	}

	/// <summary>
	/// Indexes 0, 1 and 2 map to daily, weekly and special; any other index is ignored. Hides that
	/// tab's badge and stores dt, so missions that started before dt no longer count as new.
	/// </summary>
	private void save_date_time_by_tab_index(int index, DateTime dt)
	{
		switch (index)
		{
		case 0:
			image_NewTab_Daily_.enabled = false;
			Wanted_BadgeDateTime_.SaveDateTime(QmaEnums.SpecialMissionPeriod.Daily, dt);
			break;
		case 1:
			image_NewTab_Weekly_.enabled = false;
			Wanted_BadgeDateTime_.SaveDateTime(QmaEnums.SpecialMissionPeriod.Weekly, dt);
			break;
		case 2:
			image_NewTab_Special_.enabled = false;
			Wanted_BadgeDateTime_.SaveDateTime(QmaEnums.SpecialMissionPeriod.Special, dt);
			break;
		}
	}

	private void delete_content_items()
	{
		// Collects the children of all three containers first, then destroys them. Unity defers
		// destruction to the end of the frame, so the yields in co_list_update after this call let
		// the containers empty before new nodes are added.
		var children = new List<Transform>();
		for (int i = 0; i < ts_DailyContent_.childCount; i++)
		{
			children.Add(ts_DailyContent_.GetChild(i));
		}
		for (int i = 0; i < ts_WeeklyContent_.childCount; i++)
		{
			children.Add(ts_WeeklyContent_.GetChild(i));
		}
		for (int i = 0; i < ts_SpecialContent_.childCount; i++)
		{
			children.Add(ts_SpecialContent_.GetChild(i));
		}
		for (int i = 0; i < children.Count; i++)
		{
			Destroy(children[i].gameObject);
		}
	}

	private void AllButtonEnabled()
	{
		allbuttonenabled(ts_DailyContent_.gameObject);
		allbuttonenabled(ts_WeeklyContent_.gameObject);
		allbuttonenabled(ts_SpecialContent_.gameObject);
	}

	/// <summary>
	/// Calls SetButtonEnabled(false) on every mission node under obj and skips children without the
	/// node component, so no further claim can start while a request runs.
	/// </summary>
	private void allbuttonenabled(GameObject obj)
	{
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			GameObject child = obj.transform.GetChild(i).gameObject;
			Wanted_Node_tokubetukadai node = child.GetComponent<Wanted_Node_tokubetukadai>();
			if (node == null)
			{
				continue;
			}
			node.SetButtonEnabled(false);
		}
	}

	private IEnumerator co_list_update(bool bComm = true)
	{
		// Bulk claim stays off until a rebuild finds a claimable mission.
		btn_GetRewardInBulk_.interactable = false;
		yield return null;

		delete_content_items();
		yield return null;

		// Before the StartMission tutorial step, no list request is made and the cached list is
		// used as it is.
		if ((int)ResponseCacheBase<TutorialCache>.Instance.Step < (int)QmaEnums.TutorialStep.StartMission)
		{
			bComm = false;
		}
		if (bComm)
		{
			is_list_update_ = false;
			GameRequest.SpecialMission.GetMissionList(Callback_GetMissionList, null, Callback_GetMissionListClose);
			// The callback sets the flag on success and on error alike, so after an error the list
			// is still built from the cache.
			yield return new WaitWhile(() => !is_list_update_);
		}

		List<QmaSpecialMissionData> all = ResponseCacheBase<SpecialMissionCache>.Instance.List;

		QmaSpecialMissionData first_last = all.Find(smd => smd.mission_id == firstmission_last_id);
		if (first_last != null)
		{
			m_firstmission_last_scheduleid = first_last.schedule_id;
		}

		// Claimable means cnt has reached need_cnt and the reward is not taken yet. For example,
		// need_cnt 5, cnt 5 and get_reward false is completed; with get_reward true it goes to
		// received whatever the counts are.
		List<QmaSpecialMissionData> completed = all.Where(smd => smd.need_cnt <= smd.cnt && !smd.get_reward).ToList();
		List<QmaSpecialMissionData> received = all.Where(smd => smd.get_reward).ToList();

		// Each bucket is removed from others before the next one is drawn, so a mission lands in
		// exactly one bucket. Priority order: completed, received, new daily, new weekly, new
		// special, mission 1009.
		var others = new List<QmaSpecialMissionData>(all);
		others.RemoveAll(completed.Contains);
		others.RemoveAll(received.Contains);

		// A mission is new when it started after the tab's last viewed time. DateTime.Parse throws
		// if start_date cannot be parsed.
		List<QmaSpecialMissionData> new_daily = others.Where(smd => smd.period == QmaEnums.SpecialMissionPeriod.Daily && Wanted_BadgeDateTime_.SaveDateTime_Dairy_ < DateTime.Parse(smd.start_date)).ToList();
		others.RemoveAll(new_daily.Contains);
		List<QmaSpecialMissionData> new_weekly = others.Where(smd => smd.period == QmaEnums.SpecialMissionPeriod.Weekly && Wanted_BadgeDateTime_.SaveDateTime_Weekly_ < DateTime.Parse(smd.start_date)).ToList();
		others.RemoveAll(new_weekly.Contains);
		List<QmaSpecialMissionData> new_special = others.Where(smd => smd.period == QmaEnums.SpecialMissionPeriod.Special && Wanted_BadgeDateTime_.SaveDateTime_Special_ < DateTime.Parse(smd.start_date)).ToList();
		others.RemoveAll(new_special.Contains);
		List<QmaSpecialMissionData> first_last_list = others.Where(smd => smd.mission_id == firstmission_last_id).ToList();
		others.RemoveAll(first_last_list.Contains);

		image_NewTab_Daily_.enabled = 0 < new_daily.Count;
		image_NewTab_Weekly_.enabled = 0 < new_weekly.Count;
		image_NewTab_Special_.enabled = 0 < new_special.Count;

		// Display order: claimable first, then the new ones per tab, then the rest, then mission
		// 1009 if it is still unplaced, and claimed rewards last.
		var sorted = new List<QmaSpecialMissionData>();
		sorted.AddRange(completed);
		sorted.AddRange(new_daily);
		sorted.AddRange(new_weekly);
		sorted.AddRange(new_special);
		sorted.AddRange(others);
		sorted.AddRange(first_last_list);
		sorted.AddRange(received);

		bool is_end_daily = false;
		bool is_end_weekly = false;
		bool is_end_special = false;

		QmaEnums.SpecialMissionPeriod daily_period = m_bTutorialAtEntry ? QmaEnums.SpecialMissionPeriod.First : QmaEnums.SpecialMissionPeriod.Daily;

		// The three tabs fill in parallel. Each coroutine reports through its lambda, and the wait
		// below resumes only once all three have finished.
		StartCoroutine(co_list_update_items(sorted.Where(smd => smd.period == daily_period).ToList(), ts_DailyContent_, r => is_end_daily = r));
		StartCoroutine(co_list_update_items(sorted.Where(smd => smd.period == QmaEnums.SpecialMissionPeriod.Weekly).ToList(), ts_WeeklyContent_, r => is_end_weekly = r));
		StartCoroutine(co_list_update_items(sorted.Where(smd => smd.period == QmaEnums.SpecialMissionPeriod.Special).ToList(), ts_SpecialContent_, r => is_end_special = r));
		yield return new WaitUntil(() => is_end_daily && is_end_weekly && is_end_special);

		QmaEnums.TutorialInterruptType help_id = m_bTutorialAtEntry ? QmaEnums.TutorialInterruptType.BeginnerMission : QmaEnums.TutorialInterruptType.Mission;
		tutorialPopWindowButton_.m_help_id = help_id;
		// The help id depends on the tutorial state at entry; the popup opens only when
		// isFirstAccess returns true for it.
		if (TutorialPopWindow.isFirstAccess(help_id, true))
		{
			var window = new TutorialPopWindow();
			window.OpenWindow(help_id, null);
		}

		if (completed.Count > 0)
		{
			if (is_first_list_update_)
			{
				is_first_list_update_ = false;
			}
			btn_GetRewardInBulk_.interactable = true;
		}

		SingletonBehaviour<FooterMenu>.Instance.CheckEvent();
		// Marks the tab now in view as seen, which clears the badge that was just set above for
		// that tab.
		save_date_time_by_tab_index(ScrollRectAdsorb_.LastContentIndex_, DateTime.Now);
	}

	private void Callback_GetMissionList(RequestParameter _parameter)
	{
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			dialog.AddButtonSetOK(null);
		}
		is_list_update_ = true;
	}

	private void Callback_GetMissionListClose(RequestParameter _parameter)
	{
	}

	private IEnumerator co_list_update_items(List<QmaSpecialMissionData> qsmd_list, Transform ts_content, Action<bool> end_call)
	{
		// Its Color_ is passed to every node of this tab.
		Wanted_Acquired wa = GetComponent<Wanted_Acquired>();
		for (int i = 0; i < qsmd_list.Count; i++)
		{
			// Yields before each node, so a tab of n missions takes n frames to fill. An empty
			// list finishes at once and still reports true.
			yield return null;

			QmaSpecialMissionData qsmd = qsmd_list[i];
			GameObject go_item = Instantiate(pf_Node_tokubetukadai_, ts_content, false);
			Wanted_Node_tokubetukadai wnt = go_item.GetComponent<Wanted_Node_tokubetukadai>();
			DateTime dt_start = DateTime.Parse(qsmd.start_date);

			// Tutorial locks per mission: a listed mission whose lock step is not reached yet gets
			// the tip text. For example, 1004 before ClearDungeon1 gets its tip, and after that
			// step it gets null. The -1 step for 1009 fails the limitstep > 0 test, so that
			// mission never gets a tip.
			firstlimit_t[] tbl_firstlimit = new firstlimit_t[]
			{
				new firstlimit_t(1001u, QmaEnums.TutorialStep.StartMission, null),
				new firstlimit_t(1002u, QmaEnums.TutorialStep.StartMission, null),
				new firstlimit_t(1003u, QmaEnums.TutorialStep.StartMission, null),
				new firstlimit_t(1004u, QmaEnums.TutorialStep.ClearDungeon1, "TUTORIAL_LOCKED_BY_DUNGEON1"),
				new firstlimit_t(1005u, QmaEnums.TutorialStep.ClearDungeon2, "TUTORIAL_LOCKED_BY_DUNGEON2"),
				new firstlimit_t(1006u, QmaEnums.TutorialStep.StartMission, null),
				new firstlimit_t(1007u, QmaEnums.TutorialStep.ClearDungeon3, "TUTORIAL_LOCKED_BY_DUNGEON3"),
				new firstlimit_t(1008u, QmaEnums.TutorialStep.ClearDungeon3, "TUTORIAL_LOCKED_BY_DUNGEON3"),
				new firstlimit_t(1009u, -1, null),
			};

			string waitTips = null;
			foreach (firstlimit_t limit in tbl_firstlimit)
			{
				if (qsmd.mission_id == limit.missionId)
				{
					if (limit.limitstep > 0 && (int)ResponseCacheBase<TutorialCache>.Instance.Step < limit.limitstep)
					{
						waitTips = Master.StringAccessor.Find(limit.tipsId).str;
					}
					break;
				}
			}

			bool is_new = false;
			// First-period missions use the daily timestamp, which matches their placement in the
			// daily tab during the tutorial.
			switch (qsmd.period)
			{
			case QmaEnums.SpecialMissionPeriod.Daily:
			case QmaEnums.SpecialMissionPeriod.First:
				is_new = Wanted_BadgeDateTime_.SaveDateTime_Dairy_ < dt_start;
				break;
			case QmaEnums.SpecialMissionPeriod.Weekly:
				is_new = Wanted_BadgeDateTime_.SaveDateTime_Weekly_ < dt_start;
				break;
			case QmaEnums.SpecialMissionPeriod.Special:
				is_new = Wanted_BadgeDateTime_.SaveDateTime_Special_ < dt_start;
				break;
			}
			wnt.SetQmaSpecialMissionData(qsmd, is_new, wa.Color_, get_reward, waitTips);
		}
		end_call(true);
	}

	private void get_reward(uint schedule_id, string start_date)
	{
		// A claim for mission 1009's schedule is sent as a bulk claim instead of a single one.
		if (schedule_id == m_firstmission_last_scheduleid)
		{
			get_reward_in_bulk();
			return;
		}
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		AllButtonEnabled();
		btn_GetRewardInBulk_.interactable = false;
		StartCoroutine(co_get_reward(schedule_id, start_date));
	}

	private IEnumerator co_get_reward(uint schedule_id, string start_date)
	{
		is_got_reward_ = false;
		m_GetRewardResponse = null;
		GameRequest.SpecialMission.GetReward(schedule_id, start_date, Callback_GetReward, null, Callback_GetRewardClose);
		yield return new WaitWhile(() => !is_got_reward_);

		IDictionary resultobj = m_GetRewardResponse.Response["result"] as IDictionary;
		var newcharalist = new List<QmaEnums.CharaId>();
		// Only character rewards in reward_list start the NewStudent sequence, which must finish
		// before the reward dialog opens.
		IList rewardList = Utils.FindDictionaryValueNested(resultobj, "reward_list", false) as IList;
		if (rewardList != null)
		{
			newcharalist = UtilsEnum.GetCharacterRewardList(rewardList);
			if (newcharalist.Count > 0)
			{
				bool bOk0 = false;
				SingletonBehaviour<NewStudent>.Instance.Create(() => { bOk0 = true; });
				yield return new WaitWhile(() => !bOk0);
			}
		}

		// Passes true as autoDelete to RewardDialog for a single claim; the bulk path passes
		// false.
		show_get_reward_list(m_GetRewardResponse, true);

		// Only when new characters arrived does this wait for the reward dialog to close before
		// showing the character message.
		if (newcharalist.Count > 0)
		{
			yield return new WaitWhile(() => !m_bShowGetReowd);
			bool bOk2 = false;
			SingletonBehaviour<OpenCharacterMessage>.Instance.Create(newcharalist, () => { bOk2 = true; });
			yield return new WaitWhile(() => !bOk2);
		}
		// Rebuilds from the cache without a new list request; the rebuild turns bulk claim back on
		// if claimable missions remain.
		StartCoroutine(co_list_update(false));
	}

	private void Callback_GetReward(RequestParameter param)
	{
		// Stores the response before raising the flag, so the waiting coroutine can read it as
		// soon as it resumes.
		m_GetRewardResponse = param;
		is_got_reward_ = true;
	}

	private void Callback_GetRewardClose(RequestParameter param)
	{
	}

	private void get_reward_in_bulk()
	{
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		btn_GetRewardInBulk_.interactable = false;
		AllButtonEnabled();
		StartCoroutine(co_get_reward_in_bulk());
	}

	private IEnumerator co_get_reward_in_bulk()
	{
		is_got_reward_ = false;
		m_GetRewardResponse = null;
		GameRequest.SpecialMission.GetRewardInBulk(Callback_GetReward, null, Callback_GetRewardClose);
		yield return new WaitWhile(() => !is_got_reward_);

		IDictionary resultobj = m_GetRewardResponse.Response["result"] as IDictionary;
		var newcharalist = new List<QmaEnums.CharaId>();
		IList rewardList = Utils.FindDictionaryValueNested(resultobj, "reward_list", false) as IList;
		if (rewardList != null)
		{
			newcharalist = UtilsEnum.GetCharacterRewardList(rewardList);
			if (newcharalist.Count > 0)
			{
				bool bOk0 = false;
				SingletonBehaviour<NewStudent>.Instance.Create(() => { bOk0 = true; });
				yield return new WaitWhile(() => !bOk0);
			}
		}

		show_get_reward_list(m_GetRewardResponse, false);
		// Unlike the single claim, this always waits for the reward dialog to close.
		yield return new WaitWhile(() => !m_bShowGetReowd);

		if (newcharalist.Count > 0)
		{
			bool bOk2 = false;
			SingletonBehaviour<OpenCharacterMessage>.Instance.Create(newcharalist, () => { bOk2 = true; });
			yield return new WaitWhile(() => !bOk2);
		}
		StartCoroutine(co_list_update(false));
	}

	private void show_get_reward_list(RequestParameter param, bool autoDelete)
	{
		// Set first, so an error or a result without reward_list leaves no dialog for callers to
		// wait on.
		m_bShowGetReowd = true;
		if (QmaRequest.IsErrorResponse(param))
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(param, null);
			dialog.AddButtonSetOK(null);
		}
		else if (param.Response.Contains("result"))
		{
			Hashtable response = param.Response;
			if (response["result"] is IDictionary)
			{
				var result = new Hashtable((IDictionary)response["result"]);
				if (result.ContainsKey("reward_list"))
				{
					m_bShowGetReowd = false;
					SingletonBehaviour<RewardDialog>.Instance.Create(result["reward_list"], autoDelete, () => { m_bShowGetReowd = true; });
				}
			}
		}
		// Runs on every path, the error path included.
		HeaderStatus.SyncUserParameter(null);
	}

	/// <summary>
	/// One tutorial lock entry: the mission id, the tutorial step it needs as an int, and the
	/// string id of the tip shown while it is locked.
	/// </summary>
	private struct firstlimit_t
	{
		public uint missionId;
		public int limitstep;
		public string tipsId;

		public firstlimit_t(uint _id, QmaEnums.TutorialStep _step, string _tips)
		{
			missionId = _id;
			limitstep = (int)_step;
			tipsId = _tips;
		}

		/// <summary>
		/// The raw int form lets the table use -1, which turns the lock off for that mission.
		/// </summary>
		public firstlimit_t(uint _id, int _step, string _tips)
		{
			missionId = _id;
			limitstep = _step;
			tipsId = _tips;
		}
	}
}
