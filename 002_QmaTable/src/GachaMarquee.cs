/*
 * Shows the gacha history strings as a scrolling marquee. Init wires the history button and
 * requests the list from the server. The callback fills m_marqueeList, shows the first string and
 * sets m_flagFinMarquee. Until that flag is set, exevMarquee does nothing. After that, each call
 * steps to the next string whenever the animator's loop starts over. The button opens GachaWindow
 * with the whole list.
 */
using static ObjNullChecker;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// ガチャクラス
/// </summary>
public class GachaMarquee : MonoBehaviour
{

	[SerializeField]
	[NotNull]
	public Text m_textMarquee;

	int m_marqueeIndex = 0;
	float m_preMarqueeAnimNormalizedTime = 0.0f;
	/// <summary>
	/// Set only by a successful callback; on an error or partial maintenance it stays false, so the
	/// marquee never advances.
	/// </summary>
	bool m_flagFinMarquee = false;

	[SerializeField]
	[NotNull]
	public Button m_button;

	[SerializeField]
	[NotNull]
	public Animator m_animator;                 // アニメーター

	GachaWindow m_gachaWindow;

	List<string> m_marqueeList = new List<string>();

	private void close(RequestParameter _parameter)
	{
	}


	/// <summary>
	/// マルクリの取得
	/// </summary>
	private void GetMarqueeCallback(RequestParameter _parameter)
	{
		// エラー
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() =>
			{
				Exit();
			});
			return;
		}
		// 部分メンテナンス
		if (QmaRequest.IsPartialMaintenance(_parameter, QmaRequest.PartialMaintenanceType.Gacha))
		{
			Dialog dialog = QmaRequest.CreatePartialMaintenanceDialogWithoutCanvas(_parameter);
			dialog.AddButtonSetOK(() =>
			{
				Exit();
			});
			return;
		}

		m_marqueeList = new List<string>();
		// Reads result → gacha_marquee. Items without a "str" key are skipped, and a missing list
		// leaves m_marqueeList empty.
		IList para_marquee = Utils.FindDictionaryValueNested((IDictionary)_parameter.Response["result"], "gacha_marquee", false) as IList;
		if (null != para_marquee)
        {
			foreach (object item in para_marquee)
			{
				IDictionary<string, object> marquee = item as Dictionary<string, object>;
				if (marquee.ContainsKey("str"))
				{
					m_marqueeList.Add(marquee["str"].ToString());
				}
			}
		}

		m_marqueeIndex = 0;
		// Clearing the text first means an empty list shows no text.
		m_textMarquee.text = null;
		if (m_marqueeList.Count > 0)
		{
			m_textMarquee.text = m_marqueeList[m_marqueeIndex];
		}

		m_flagFinMarquee = true;
	}


	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(GachaWindow gachaWindow)
	{
		m_marqueeIndex = 0;
		m_textMarquee.text = null;
		m_gachaWindow = gachaWindow;
		// Old listeners are removed first, so calling Init again does not stack handlers.
		m_button.onClick.RemoveAllListeners();
		m_button.onClick.AddListener(() =>
		{
			// The lambda reads the field when clicked, so it passes the list created by the latest
			// callback.
			m_gachaWindow.Open("履歴", m_marqueeList);
		}
		);


		// マルクリを取得
		GameRequest.Gacha.GetMarquee((RequestParameter _parameter) => { GetMarqueeCallback(_parameter); }, null, close);
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// Marqueeの実行
	/// </summary>
	public void exevMarquee()
	{
		if (!m_flagFinMarquee)
		{
			return;
		}
		if (m_marqueeList.Count > 0)
		{
			//	安直にAnimationのnormalizedTimeを使う
			AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
			// normalizedTime counts completed loops, so % 1 gives the position within the current
			// loop. A drop such as 0.97 to 0.02 means a loop just finished. With three strings,
			// the index then goes 2 → 0.
			float normalizedTime = info.normalizedTime % 1.0f;

			if (m_preMarqueeAnimNormalizedTime > normalizedTime)
			{
				m_marqueeIndex++;
				if (m_marqueeIndex >= m_marqueeList.Count)
				{
					m_marqueeIndex = 0;
				}

				m_textMarquee.text = m_marqueeList[m_marqueeIndex];
			}
			m_preMarqueeAnimNormalizedTime = normalizedTime;
		}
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
