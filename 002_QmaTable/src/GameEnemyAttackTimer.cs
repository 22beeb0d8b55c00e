/*
 * Shows the enemy's attack countdown as a number and as a radial-style fill gauge. The remaining
 * turns change immediately through Init, Decrement, Add, Restore or SetForce, and the text is
 * refreshed on each change. Update eases the displayed fill toward 1 − remain/max_turn at a fixed
 * rate per second. Only Init sets the fill instantly.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

// 敵攻撃タイマー


public class GameEnemyAttackTimer : MonoBehaviour 
{
	[SerializeField]
	private Image imgGauge = null;

	[SerializeField]
	private TMP_Text textTimer = null;

	private uint m_Turn = 0;
	private uint m_Remain = 0;
	private float m_Amount = 0f;

	public uint max_turn { get { return m_Turn; }}
	public uint remain   { get { return m_Remain; }}


	/// <summary>
	/// タイマー初期化
	/// </summary>
	public void Init(uint _turn, uint _remain) {	

		// 残り時間初期化
		m_Turn = _turn;
		m_Remain = _remain;
		// The fill is the elapsed fraction, set without easing: 5 turns with 2 remaining gives
		// 0.6.
		m_Amount = 1.0f - (float)remain / (float)m_Turn;

		// 残りターン数表示更新
		textTimer.text = remain.ToString();
		SetImgGaugeFillAmount();
	}

	/// <summary>
	/// 残り時間を1ターン進める
	/// </summary>
	/// <returns>残り時間が0かどうか</returns>
	public bool Decrement() {
		// 時間経過
		if (m_Remain > 0)
		{
			m_Remain--;
		}

		// 残りターン数表示更新
		textTimer.text = m_Remain.ToString(); 

		return (m_Remain == 0);
		
	}

	public void Add(uint add) {
		// 時間を追加
		m_Remain += add;

		// 残りターン数表示更新
		textTimer.text = m_Remain.ToString(); 
	}

	public void Restore() {		
		// 残り時間リストア
		m_Remain = m_Turn;
		// 残りターン数表示更新
		textTimer.text = m_Remain.ToString(); 
	}

	/// <summary>
	/// 強制的に残りターンを設定する
	/// </summary>
	/// <param name="counter">残りターン</param>
	public void SetForce(uint counter) {
		m_Remain = counter;
		// 残りターン数表示更新
		textTimer.text = m_Remain.ToString();
	}

	// Update is called once per frame
	void Update () {

		float targetAmount = 1.0f - (float)remain / (float)m_Turn;
		if (targetAmount == m_Amount) {
			return;
		}

		// At 3 units per second and 60 fps each frame moves the fill by about 0.05; when the gap
		// is smaller than one step it snaps exactly to the target, so the early return then stops
		// further work.
		const float Speed = 3.0f;
		float deltaAmount = Speed * Time.deltaTime;
		float diffVal = targetAmount - m_Amount;
		if (Mathf.Abs(diffVal) < deltaAmount)
		{
			m_Amount = targetAmount;
		}
		else if (targetAmount > m_Amount)
		{
			m_Amount += deltaAmount;
		}
		else
		{
			m_Amount -= deltaAmount;
		}
		SetImgGaugeFillAmount();
	}

	/// <summary>
	/// 本体ゲージにフィルアモント設定
	/// </summary>
	private void SetImgGaugeFillAmount()
	{
		// Clamps the applied fill to the range 0 to 1 while leaving m_Amount itself unclamped.
		if (m_Amount > 1f) {
			imgGauge.fillAmount = 1.0f;	
		}
		else if (m_Amount < 0) {
			imgGauge.fillAmount = 0.0f;	
		}
		else {
			imgGauge.fillAmount = m_Amount;	
		}
	}

}
