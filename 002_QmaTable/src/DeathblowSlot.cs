/*
 * Displays one skill slot: a name, an icon chosen by skill type, and a tooltip on tap. A
 * SetParameter overload fills the slot and stores the canvas and display area that ShowTooltip
 * later passes to a newly instantiated Tooltip. SetOriginalSkillSprite can replace the icon
 * afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// スキルスロットに表示する必殺技
/// </summary>
public class DeathblowSlot : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _deathblowName = null;
	[SerializeField]
	private Image _slotImage = null;
	[SerializeField]
	private Tooltip _tooltip = null;
	[SerializeField]
	private Button _btn = null;
	[SerializeField]
	private RectTransform _tooltipReferenceRectTransform = null;
	/// <summary> 原初必殺技 </summary>
	[SerializeField, Space(20), Header("スキルスロット用アイコン"), Header("原初必殺技")]
	private Sprite _originalSkillSprite = null;
	/// <summary> バトルスキル </summary>
	[SerializeField, Header("バトルスキル")]
	private Sprite _battleSkillSprite = null;
	/// <summary> ステータススキル </summary>
	[SerializeField, Header("ステータススキル")]
	private Sprite _statusSkillSprite = null;
	/// <summary> 空 </summary>
	[SerializeField, Header("空")]
	private Sprite _emptySkillSlotSprite = null;

	private TooltipDisplayArea _dispArea = null;
	private Canvas _canvas = null;
	private QmaTableTypes.SkillDetail _detail;

	/// <summary>
	/// True by default; when false, taps do nothing.
	/// </summary>
	private bool _enableShowTooltip = true;

	public bool enableShowTooltip
	{
		set { _enableShowTooltip = value; }
	}
	
	/// <summary>
	/// 名前を指定してパラメータを設定する
	/// </summary>
	public void SetParameter(string name, Canvas canvas, TooltipDisplayArea dispArea) {
		_deathblowName.text = name;
		_canvas = canvas;
		_dispArea = dispArea;

		// Each call adds one more listener, so calling it twice opens two tooltips per tap.
		_btn.onClick.AddListener(() => this.ShowTooltip());
	}

	/// <summary>
	/// スキル詳細を指定してパラメータを設定する
	/// </summary>
	public void SetParameter(QmaTableTypes.SkillDetail detail, Canvas canvas, TooltipDisplayArea dispArea) {
		// skill_id 0 marks an empty slot: the name is blanked, the empty icon is used, and no tap
		// listener is added.
		if (detail.skill_id != 0)
		{
			_detail = detail;
			_deathblowName.text = _detail.name;
			_canvas = canvas;
			_dispArea = dispArea;

			if (_btn != null) {
				_btn.onClick.AddListener(() => this.ShowTooltip());
			}
			// Types other than Battle and Status keep whatever sprite the image already has.
			if (_detail.type == QmaEnums.SkillType.Battle)
			{
				// Each call assigns a new copy of the sprite.
				_slotImage.sprite = Instantiate<Sprite>(_battleSkillSprite);
			}
			else if (_detail.type == QmaEnums.SkillType.Status)
			{
				_slotImage.sprite = Instantiate<Sprite>(_statusSkillSprite);
			}
		}
		else
		{
			_deathblowName.text = string.Empty;
			_canvas = canvas;
			_dispArea = dispArea;

			_slotImage.sprite = Instantiate<Sprite>(_emptySkillSlotSprite);
		}
	}
	
	private void ShowTooltip() {

		if (!_enableShowTooltip)
		{
			return;
		}

		string desc = StringUtil.QMCRichTextParse(_detail.description);
		string tooltipText;
		// The description is formatted with effect1 only when it contains {0}.
		if (desc.Contains("{0}"))
		{
			tooltipText = string.Format(desc, _detail.effect1);
		}
		else
		{
			tooltipText = desc;
		}

		// tooltip setting
		Tooltip tooltip = Instantiate<Tooltip>(_tooltip);
		tooltip.SetParameter(_tooltipReferenceRectTransform, _dispArea, _canvas, tooltipText);
	}

	/// <summary>
	/// 原初スキルの時にこのメソッドを呼んでアイコンを変更する
	/// </summary>
	public void SetOriginalSkillSprite()
	{
		// Call this after SetParameter, because a later SetParameter replaces the sprite again.
		_slotImage.sprite = Instantiate<Sprite>(_originalSkillSprite);
	}
}
