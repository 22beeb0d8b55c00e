/*
 * Builds a point display under m_transParent. Init clones num_group point-group rows and one
 * history view from templates. SetInfo and SetDisp forward to a single row chosen by index, and
 * SetDispAll shows or hides the whole object.
 */
using System.Collections.Generic;
using static ObjNullChecker;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// ガチャクラス
/// </summary>
public class GachaPoint : MonoBehaviour
{
	/// <summary>
	/// The number of point-group rows Init creates; valid indexes for SetInfo and SetDisp run from
	/// 0 to num_group - 1.
	/// </summary>
	static int num_group = 2;

	List<GachaPointGroup> m_listPointGroup = new List<GachaPointGroup>();
	GachaHistory m_gachaHistory;

	[SerializeField]
	[NotNull]
	public RectTransform m_transParent;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(GachaPointGroup gachaPointGroup, GachaHistory gachaHistory)
	{
		for (int i = 0; i < num_group; ++i)
		{
			GameObject obj_group = GameObject.Instantiate(gachaPointGroup.gameObject);
			GachaPointGroup group = obj_group.GetComponent<GachaPointGroup>();
			// Passing false keeps the template's local layout, so each clone sits inside the
			// parent rect rather than keeping its world position.
			obj_group.transform.SetParent(m_transParent, false);
			obj_group.SetActive(true);
			m_listPointGroup.Add(group);
		}
		GameObject obj_history = GameObject.Instantiate(gachaHistory.gameObject);
		m_gachaHistory = obj_history.GetComponent<GachaHistory>();
		obj_history.transform.SetParent(m_transParent, false);
		m_gachaHistory.SetActive(true);
	}

	public void SetInfo(int idx, Sprite icon, string costName, string costNum, string costUnit)
	{
		// An index outside the rows created by Init throws from List indexing before the null
		// check runs.
		if (null != m_listPointGroup[idx])
		{
			m_listPointGroup[idx].SetInfo(icon, costName, costNum, costUnit);
		}
	}

	public void SetDisp(int idx, bool flag)
	{
		if (null != m_listPointGroup[idx])
		{
			m_listPointGroup[idx].SetDisp(flag);
		}
	}

	public void SetDispAll(bool flag)
	{
		this.gameObject.SetActive(flag);
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
	}

	/// <summary>
	/// 終了
	/// </summary>
	void Exit()
	{
	}
}
