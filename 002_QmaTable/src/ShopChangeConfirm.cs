/*
 * A quantity picker for exchanging one shop entry. Open stores the entry, the item name and the
 * player's money, works out the largest count allowed, draws the texts and wires the four buttons.
 * Minus and Plus step the count through updateCount, which keeps it between 1 and that maximum and
 * shows the money before and after. OK sends one purchase request for the chosen count. A result
 * dialog or an error dialog then ends in Exit, while cancel calls Exit directly. Exit strips every
 * listener, so each Open starts with exactly one handler per button.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using static ObjNullChecker;

public class ShopChangeConfirm : MonoBehaviour
{
	// Inspectorの表示名に「 」をいれないこと！（外部ファイルから編集するため）
	[Header("GameObject")]
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textItemName;
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textItemNum;
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textCostName;
	[SerializeField]
	[NotNull]
	TextMeshProUGUI m_textCostDiff;

	[Header("Button")]
	[SerializeField]
	[NotNull]
	Button m_ButtonMinus;
	[SerializeField]
	[NotNull]
	Button m_ButtonPlus;
	[SerializeField]
	[NotNull]
	Button m_ButtonOk;
	[SerializeField]
	[NotNull]
	Button m_ButtonNg;

	ShopChangeBase.ExchangeParam	m_param;
	string				m_name;
	uint						m_money;

	int					m_max;
	int					m_cnt;

	bool				m_flagOk;
	bool				m_flagUpdate;

	private void Exit()
	{
		m_ButtonMinus.onClick.RemoveAllListeners();
		m_ButtonPlus.onClick.RemoveAllListeners();
		m_ButtonOk.onClick.RemoveAllListeners();
		m_ButtonNg.onClick.RemoveAllListeners();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Called with 0 from Open to set up the texts and button states, and with ±1 from the buttons.
	/// m_flagUpdate is raised while this runs so the button lambdas ignore taps until it finishes.
	/// </summary>
	void updateCount(int add)
	{
		m_flagUpdate = true;
		m_cnt += add;

		m_textItemNum.text = m_cnt.ToString();

		if (m_cnt <= 1) {
			m_cnt = 1;
			m_ButtonMinus.interactable = false;
		}else{
			m_ButtonMinus.interactable = true;
		}

		if (m_cnt >= m_max) {
			m_cnt = m_max;
			m_ButtonPlus.interactable = false;
		}else{
			m_ButtonPlus.interactable = true;
		}
		// The cost line is computed in uint. Example: money 1000, cost 300, count 2 gives "1000 →
		// 400".
		m_textCostDiff.text = m_money.ToString() + " → " + (m_money - (m_param.cost * (uint)m_cnt)).ToString();
		m_flagUpdate = false;
	}

	public void Open(ShopChangeBase.ExchangeParam param, string name, uint money)
	{
		m_flagOk = false;
		m_param = param;
		m_name = name;
		m_money = money;
		m_cnt	= 1;
		// Example: money 1000 and cost 300 give a quotient of about 3.33. With limitNum 2 the cap
		// below lowers the maximum to 2. A limitNum of 0 or less leaves the maximum uncapped.
		m_max = UtilsMath.FloorToIntParam((float)m_money / (float)m_param.cost);
		if (m_max > m_param.limitNum && m_param.limitNum > 0) {
			m_max = m_param.limitNum;
		}

		m_textItemName.text = m_name;
		m_textCostName.text = "マジカ";
		updateCount(0);
		gameObject.SetActive(true);

		m_ButtonMinus.onClick.AddListener(() => {
			if (m_flagUpdate) {
				return;
			}
			updateCount(-1);
		});
		m_ButtonPlus.onClick.AddListener(() => {
			if (m_flagUpdate) {
				return;
			}
			updateCount(1);
		});
		m_ButtonOk.onClick.AddListener(() => { onTapOk(); });
		m_ButtonNg.onClick.AddListener(() => { onTapCancel(); });
	}

	private void onTapCancel()
	{
		Exit();
	}

	private void onTapOk()
	{
		// m_flagOk stops a second tap from sending a duplicate purchase. Only Open clears it
		// again.
		if (m_flagOk) {
			return;
		}
		m_flagOk = true;
		// Success or error is handled in ExecCallback. The last callback passed to Purchase also
		// calls Exit.
		GameRequest.Shop.Purchase(m_param.idx, (uint)m_cnt, ExecCallback, null, (RequestParameter _parameter) =>{Exit();} );
	}

	private void ExecCallback( RequestParameter _parameter )
	{
		if( QmaRequest.IsErrorResponse( _parameter ) )
		{
			var dialog = QmaRequest.CreateErrorWithoutCanvas( _parameter, null );
			dialog.AddButtonSetOK( () => { Exit(); } );
			return;
		}

		HeaderStatus.SyncUserParameter();

		var mes = m_name + m_cnt + "個を入手しました。";
		var modal = Dialog.CreateWithoutCanvas( null );
		modal.SetTitle( Dialog.Title.Result );
		modal.SetMessage( mes );
		modal.AddButtonSetOK( onTapFinish );
	}
	private void onTapFinish()
	{
		Exit();
	}
}
