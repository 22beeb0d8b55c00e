/*
 * Fetches the player's draw history from the server and turns it into display text.
 * CallCoDialogGachaHistory, bound to the button by SetActive(true), requests up to numReadRecord
 * records. On success, execCallbackHistory shows this object, decodeParameter rebuilds
 * m_historyList from the response, and getContentAllList hands the window one string per draw.
 * decodeParameter also places every draw on a virtual line grid of max_lines lines per page, which
 * getContent and getContentAll use through convertHistory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GachaHistory : MonoBehaviour
{
	[SerializeField, NotNull]
	public UnityEngine.UI.Button m_button;
	[SerializeField, NotNull]
	private GachaWindow m_gachaWindow;

	/// <summary>
	/// 召喚履歴を一度に表示できる上限数
	/// </summary>
	public static uint numReadRecord = 100;

	private bool m_flagOk;
	private int m_pageNow;
	private int m_pageMax;
	/// <summary>
	/// Lines per page of the virtual grid; decodeParameter pads entries against it and
	/// convertHistory cuts pages with it.
	/// </summary>
	private static int max_lines = 10;

	private class RewardInfo
	{
		public QmaEnums.ItemCategory category;
		public uint id;
		public uint num;
		public string name;
	}

	private class HistoryInfo
	{
		public int gachaId;
		public string gachaName;
		public DateTime drawTime;
		public List<RewardInfo> rewardList;
		/// <summary>
		/// True when decodeParameter appended one blank line after this entry, which happens when
		/// the entry does not end exactly on a page boundary.
		/// </summary>
		public bool is_space;
		/// <summary>
		/// First grid line of the entry (its name line); lineEnd is the line just past it, padding
		/// included.
		/// </summary>
		public int lineTop;
		public int lineEnd;
	}

	private List<HistoryInfo> m_historyList = new List<HistoryInfo>();

	private void Start()
	{
		m_historyList = new List<HistoryInfo>();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Clears and refills m_historyList, giving each draw two grid lines for name and time, one per
	/// reward, plus one blank line unless the running total is a multiple of max_lines. Example: a
	/// draw with 3 rewards starting at 0 reaches 5 and is padded to 6; a next draw with 2 rewards
	/// starts at 6 and ends at 10 unpadded. An error response shows an OK dialog and returns before
	/// anything is cleared.
	/// </summary>
	public void decodeParameter(RequestParameter _parameter)
	{
		// エラー処理
		bool isCheck = QmaRequest.IsErrorResponse(_parameter);
		if (isCheck)
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			dialog.AddButtonSetOK(null);
			return;
		}
		int linesMax = 0;

		m_historyList.Clear();
		//レスポンスの解析
		if (_parameter.Response["result"] is IDictionary)
		{
			// コンテンツ取得
			var results = new Hashtable((IDictionary)_parameter.Response["result"]);
			if (results.ContainsKey("list"))
			{
				IList objList = results["list"] as IList;
				for (int i = 0; i < objList.Count; ++i)
				{
					Dictionary<string, object> historyData = objList[i] as Dictionary<string, object>;

					HistoryInfo historyInfo = new HistoryInfo();
					historyInfo.lineTop = linesMax;

					// ガチャキーの取得
					if (historyData.ContainsKey("gacha_id"))
					{
						historyInfo.gachaId = int.Parse("" + historyData["gacha_id"]);
					}
					// ガチャのタイトル表示
					if (historyData.ContainsKey("gacha_name"))
					{
						historyInfo.gachaName = historyData["gacha_name"].ToString();
					}
					// ガチャ実行年月日
					if (historyData.ContainsKey("draw_time"))
					{
						historyInfo.drawTime = DateTime.Parse(historyData["draw_time"].ToString());
					}
					linesMax += 2;

					// 報酬取得
					historyInfo.rewardList = new List<RewardInfo>();
					Dictionary<string, object> result = historyData["result"] as Dictionary<string, object>;
					if (result.ContainsKey("reward_list"))
					{
						IList rewardList = result["reward_list"] as IList;
						for (int j = 0; j < rewardList.Count; ++j){
							Dictionary<string, object> rewardData = rewardList[j] as Dictionary<string, object>;
							RewardInfo rewardInfo = new RewardInfo();
							if (rewardData.ContainsKey("category"))
							{
								rewardInfo.category = (QmaEnums.ItemCategory)uint.Parse("" + rewardData["category"]);
							}
							if (rewardData.ContainsKey("id"))
							{
								rewardInfo.id = uint.Parse("" + rewardData["id"]);
							}
							if (rewardData.ContainsKey("num"))
							{
								rewardInfo.num = uint.Parse("" + rewardData["num"]);
							}
							historyInfo.rewardList.Add(rewardInfo);
							linesMax+=1;
						}
					}
					if(linesMax%max_lines!=0)
					{
						linesMax += 1;
						historyInfo.is_space = true;
					}
					historyInfo.lineEnd = linesMax;
					m_historyList.Add(historyInfo);
				}
			}
		}
		m_pageNow = 0;
		if(max_lines>0)
		{
			// linesMax / max_lines is integer division, so 25 lines gives 2.
			m_pageMax = (int)Mathf.Round(linesMax / max_lines);
		}
	}
	
	/// <summary>
	/// Renders one entry, emitting a line only when its grid index lies in [page*max_lines,
	/// (page+1)*max_lines), or always when isAll is true. The blank separator after a non-last
	/// entry appears for isAll, or when the entry was padded and its padding line lies on this
	/// page.
	/// </summary>
	private string convertHistory(HistoryInfo info, int page, bool lsLast, bool isAll)
	{
		string content = null;
		int pageTop = page * max_lines;
		int pageEnd = (page+1)*max_lines;
		int now = info.lineTop;
		if(((now < pageTop) || (now >= pageEnd)) && !isAll){ }else{
			content += (info.gachaName + " ");
		}
		++now;
		if (((now < pageTop) || (now >= pageEnd)) && !isAll) { }else{
			content += info.drawTime.ToString("yyyy/MM/dd HH:mm:ss");
			content += "\n";
		}
		++now;

		foreach(var reward in info.rewardList)
		{
			if (((now < pageTop) || (now >= pageEnd)) && !isAll) { }else{
				content += string.Format("  {0}\n", RewardUtils.GetRewardName(reward.category, reward.id));
			}
			++now;
		}

		if (lsLast == false)
		{
			if (((now >= pageTop) && (now < pageEnd) && info.is_space) || isAll) { 
				content += "\n";
			}
		}
		return content;
	}

	/// <summary>
	/// Builds one string per draw for the window, with the timestamp inside a grey color tag.
	/// Fragments rewards show rarity and name from the master table; other rewards show an indented
	/// reward name. With no history it returns a single placeholder entry.
	/// </summary>
	private List<string> getContentAllList() { 
		List<string> contents = new List<string>();
		if (m_historyList.Count == 0) {
			contents.Add("履歴はありません");
		} else {
			foreach (var info in m_historyList) {
				string stringBuilder = string.Empty;
				stringBuilder += (info.gachaName + " ");
				stringBuilder += info.drawTime.ToString("<color=#a0a0a0>yyyy/MM/dd HH:mm:ss\n</color>");
				foreach (var reward in info.rewardList) {
					if (reward.category == QmaEnums.ItemCategory.Fragments) {
						QmaTableTypes.FragmentsDetail detail = Master.FragmentsAccessor.Find(reward.id);
						stringBuilder += string.Format("【{0}】 {1}\n", Master.StringAccessor.GetRarity(detail.rarity), detail.name);
					} else {
						stringBuilder += string.Format("  {0}\n", RewardUtils.GetRewardName(reward.category, reward.id));
					}
				}
				contents.Add(stringBuilder);
			}
			
		}
		return contents;

	}
	/// <summary>
	/// Page text starting with a newline and holding only those lines of every entry that fall on
	/// the given page.
	/// </summary>
	public string getContent(int page)
	{
		string content = null;
		if (m_historyList.Count == 0)
		{
			content += "履歴はありません";
		}
		else
		{
			content = "\n";
			for (int i=0;i< m_historyList.Count;++i)
			{
				bool isLast = true;
				if (i < m_historyList.Count - 1)
				{
					isLast = false;
				}
				content += convertHistory(m_historyList[i], page, isLast,false);
			}
		}
		return content;

	}
	/// <summary>
	/// Same as getContent but ignores paging, and puts a blank line between every pair of entries.
	/// </summary>
	public string getContentAll()
	{
		string content = null;
		if (m_historyList.Count == 0)
		{
			content += "履歴はありません";
		}
		else
		{
			for (int i = 0; i < m_historyList.Count; ++i)
			{
				bool isLast = true;
				if (i < m_historyList.Count - 1)
				{
					isLast = false;
				}
				content += convertHistory(m_historyList[i],0, isLast,true);
			}
		}
		return content;

	}

	/// <summary>
	/// An error shows a dialog and leaves this object hidden or shown as it was; only success
	/// activates it and decodes.
	/// </summary>
	private void execCallbackHistory(RequestParameter _parameter)
	{
		// エラー処理
		bool isCheck = QmaRequest.IsErrorResponse(_parameter);
		if (isCheck)
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			dialog.AddButtonSetOK(null);
			return;
		}

		//// ここまで来たらサーバーとの通信は成功してる
		this.gameObject.SetActive(true);

		decodeParameter(_parameter);

		// ウィンドウOpen
		m_gachaWindow.Open("召喚履歴", getContentAllList());
	}

	/// <summary>
	/// Listeners are removed before adding, so repeated calls keep exactly one request per click.
	/// </summary>
	public void SetActive(bool flag)
	{
		this.gameObject.SetActive(flag);
		if (flag)
		{
			m_button.onClick.RemoveAllListeners();
			m_button.onClick.AddListener(() =>
			{
				CallCoDialogGachaHistory();

			});
		}
	}
	public void CallCoDialogGachaHistory()
	{
		uint offset = 0;
		uint numRead = GachaHistory.numReadRecord;
		GameRequest.Gacha.History(offset, numRead, this.execCallbackHistory, null, null);
	}

	/*
		戻るボタンを押したときの挙動
	*/
	public void CallExitGachaHistory()
	{
		this.gameObject.SetActive(false);
	}
}
