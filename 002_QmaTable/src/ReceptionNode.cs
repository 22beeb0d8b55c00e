/*
 * Displays one present in the present box: its name, description, claim deadline and reward
 * thumbnail. Its claim button hands the present's ID and name back to the owning ReceptionBox.
 * SetParam must run before the button is used, since it sets the owner and the ID and registers
 * the click handler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/*
 * @brief プレゼントノード
*/
public class ReceptionNode : MonoBehaviour
{
	/*
	 * @brief プレゼント名
	*/
	[SerializeField]
	private TextMeshProUGUI _name;

	/*
	 * @brief 説明テキスト
	*/
	[SerializeField]
	private TextMeshProUGUI _description;

	/*
	 * @brief 受取期限
	*/
	[SerializeField]
	private TextMeshProUGUI _limitDate;

	/*
	 * @brief 受取ボタン
	*/
	[SerializeField]
	private Button _receptBtn;

	[SerializeField]
	private RewardPrefab _rewardPrefab;

	/*
	 * @brief 親のプレゼントボックス
	*/
	private ReceptionBox _receptionBox;

	/*
	 * @brief プレゼントID
	*/
	private uint _presentId;

	/*
	 * @brief カテゴリID
	*/
	private uint _categoryId;

	/*
	 * @brief カテゴリタイプ
	*/
	private QmaEnums.ItemCategory _categoryType;

	/*
	 * @brief パラメータの設定
	 * @param info[in] プレゼント情報
	 * @param box[in] 親のプレゼントボックス
	*/
	public void SetParam(PresentInfo info, ReceptionBox box)
	{
        _presentId = info.presentId;
        _categoryId = info.categoryId;
        _categoryType = info.categoryType;

        _name.text = info.name;
        _description.text = info.description;
        _limitDate.text = string.Format(Master.StringAccessor.Get("RECEPTION_RECEIVE_LIMIT"), info.limitDate);

        _receptionBox = box;

		// AddListener adds to the existing listeners, so each further SetParam call on the same
		// node would make one tap claim again.
		_receptBtn.onClick.AddListener(ReceptCallback);

        // The thumbnail is built under the child at the path frame/icon, using the present's
        // category, ID, count and extra parameter.
        Transform icon = transform.Find("frame/icon");
        Thumbnail.Factory.CreateRewardThumbnail(icon, info.categoryType, info.categoryId, 0, info.num, false, true, info.exParam);
	}

	/*
	 * @brief 受取ボタンのコールバック
	*/
	private void ReceptCallback()
	{
		// A node that never received its box through SetParam ignores taps.
		if(_receptionBox == null)
			return;

		List<int> ids = new List<int>() { (int)_presentId };
		// The displayed name goes out as itemName, so single claims get auto-delete on in the
		// reward dialog.
		_receptionBox.ReceiveButtonCallback(ids, _name.text);
	}
}
