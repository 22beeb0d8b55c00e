/*
 * Shows one achievement row. Its setters write the explanation, the current and goal counts and
 * the days left as text. The two count setters also store their numbers and redraw the slider.
 * Start applies the stored mode, and the mode decides whether the receive button is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementNode : MonoBehaviour
{
	public enum Mode
	{
		Challange = 0,
		Reward,
		Done,
	}

	Mode m_mode;

	[SerializeField, ObjNullChecker.NotNull]
	Text m_explain;

	[SerializeField, ObjNullChecker.NotNull]
	Slider m_gauge;

	int m_goalCountNowNum = 0;
	[SerializeField, ObjNullChecker.NotNull]
	TextMeshProUGUI m_goalCountNow;

	int m_goalCountMaxNum = 0;
	[SerializeField, ObjNullChecker.NotNull]
	TextMeshProUGUI m_goalCountMax;

	[SerializeField, ObjNullChecker.NotNull]
	TextMeshProUGUI m_daysLeft;

    [SerializeField, ObjNullChecker.NotNull]
	Button m_recieveButton;

	public string explain
	{
		set
		{
			m_explain.text = value;
		}
	}
	public int goalCountNow
	{
		set
		{
			m_goalCountNowNum = value;
			m_goalCountNow.text = value.ToString();
			UpdateGauge();
		}
	}
	public int goalCountMax
	{
		set
		{
			m_goalCountMaxNum = value;
			m_goalCountMax.text = value.ToString();
			UpdateGauge();
		}
	}
	public int daysLeft
	{
		set
		{
			m_daysLeft.text = value.ToString();
		}
	}

	public Button recieveButton
	{
		get
		{
			return m_recieveButton;
		}
	}

	void Start()
	{
		// モード初期化処理
		SetMode(m_mode);
	}

	/// <summary>
	/// ミッション達成度画面モード切替処理
	/// </summary>
	/// <param name="mode">受け取り後ミッションの情報を見れなくしたいので状態を用意</param>
	void SetMode(Mode mode)
	{
		m_mode = mode;
		// モードごとの描画設定
		switch(m_mode)
		{
			// The button shows only in Reward; Challange and Done hide it.
			case Mode.Challange:
				m_recieveButton.gameObject.SetActive(false);
				break;
			case Mode.Done:
				m_recieveButton.gameObject.SetActive(false);
				break;
			case Mode.Reward:
				m_recieveButton.gameObject.SetActive(true);	// 報酬受け取りではActiveに戻す
				break;
		}
	}

	/// <summary>
	/// ゲージ の 表示更新
	/// </summary>
	void UpdateGauge()
	{
		// Both count setters call this method. The slider therefore ends up right once both counts
		// are set, in either order.
		if (null == m_gauge)
		{
			return;
		}
		// The slider runs from 0 to the goal count and sits at the current count. For example, a
		// current count of 3 and a goal of 10 fill it to 3 of 10.
		m_gauge.minValue = 0;
		m_gauge.maxValue = m_goalCountMaxNum;
		m_gauge.value = m_goalCountNowNum;
	}

}
