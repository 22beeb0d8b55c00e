/*
 * Runs a weapon-merge screen: the player picks a base weapon and up to ten material weapons, sees
 * a preview of the new enhancement level and its cost, confirms in a dialog, sends a composite
 * request, and then sees a result sub-scene. One coroutine, started in Start, reads currentMode
 * every frame and runs the sub-coroutine for that mode. Taps on the base slot or a material slot
 * set the mode to BaseChoice or MaterialChoice, and the selector and dialog callbacks move it on
 * from there. The shared state is the base serial id and its cache entry, the material id and data
 * lists, and the ten material thumbnails built in Awake, which are indexed in step with the id
 * list. The overlay objects follow the mode only when SetCursor runs.
 */
using static Master;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeaponMarge : MyPageSceneBase
{
	/// <summary>
	/// Modes polled by WeaponMargeMainCorutine; the Wait modes run nothing and hold until a tap, a
	/// button or a callback changes the mode.
	/// </summary>
	public enum WeaponMargeMode
	{
		BaseChoiceWait,
		BaseChoice,
		MaterialChoiceWait,
		MaterialChoice,
		MargeWait,
		MargeDecidedWait,
		MargeAnim
	}

	private enum WeaponStatus
	{
		SetFragments,
		Marge,
		Normal
	}

	/// <summary>
	/// Steps of the local state machine inside CoWeaponMarge.
	/// </summary>
	public enum MargeState
	{
		Wait,
		APICall,
		APIWait,
		AnimIn,
		AnimWait
	}

	/// <summary>
	/// Steps of the local state machine inside CoWeaponMargeWait.
	/// </summary>
	public enum MargeWaiteState
	{
		Wait,
		CreateDialog,
		DecidedWait,
		Decided,
		Cancel
	}

	[SerializeField]
	[ObjNullChecker.NotNull]
	[Header("GameObjects")]
	private GameObject m_baseListObj;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_baseCardPos;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private Transform m_materialRoot;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private Transform m_materialBasePos;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private Button m_allRemoveButton;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private ExecutionButton m_buttonLevelUp;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private Text m_weaponNameText;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private Text m_resultText;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_baseChoiceObj;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_baseCursorObj;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_materialChoiceObj;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_materialCursorObj;
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_resultCursorObj;
	/// <summary>
	/// Read every frame by the main loop and used as the loop or guard condition of each
	/// sub-coroutine, so changing it from a callback ends or skips the running step.
	/// </summary>
	private WeaponMargeMode currentMode;
	private Thumbnail.WeaponList m_weaponList;
	/// <summary>
	/// Zero (ulong.MinValue) means no base is selected; both choice coroutines test for it.
	/// </summary>
	private ulong m_baseSerialId;
	private QmaWeaponInstanceData m_baseInstanceData;
	/// <summary>
	/// Replaced wholesale by the selector callback; its order decides which thumbnail slot shows
	/// which material.
	/// </summary>
	private List<ulong> m_materialIDList;
	/// <summary>
	/// Rebuilt from the cache by SetMaterialImage; the level, skill and rarity checks read it, and
	/// it is also passed to the result scene.
	/// </summary>
	private List<QmaWeaponInstanceData> m_materialDataList;
	private List<Image> m_materialImageList;
	private Sprite m_emptySlotSprite;
	/// <summary>
	/// Shown as the button price whenever no materials are selected.
	/// </summary>
	private uint magicaDefault;
	/// <summary>
	/// Set to true before the composite request and cleared by ApiCallbackWeaponMarge;
	/// CoWeaponMarge polls it.
	/// </summary>
	private bool m_bRequestWait;
	private bool m_bRequestSuccess;
	private Dialog m_dialog;
	/// <summary>
	/// Set by CreateDialogWindow; CoWeaponMargeWait adds the Yes/No buttons only while it is true,
	/// and clears it once an answer is given.
	/// </summary>
	private bool m_bdialog;
	/// <summary>
	/// True when the confirmation message carries at least one warning, so the Yes button goes
	/// through the dialog's checkbox.
	/// </summary>
	private bool m_bCheckBox;
	/// <summary>
	/// Number of material slots; it matches the ten thumbnails made in ResetMaterialWeaponsList and
	/// the cap of 10 passed to the material selector.
	/// </summary>
	private int m_materialCount = 10;
	private Thumbnail.WeaponThumbnail m_baseWeaponThumb;
	private List<Thumbnail.WeaponThumbnail> m_materialWeaponThumbList;

	public WeaponMargeMode MargeMode
	{
		set
		{
			this.SetWeaponMargeMode(value);
		}
	}

	private void SetWeaponMargeMode(WeaponMargeMode mode)
	{
		this.currentMode = mode;
	}

	/// <summary>
	/// Maps the mode onto five overlay objects: BaseChoiceWait shows the base choice panel and its
	/// cursor, MaterialChoiceWait shows the material panel and its cursor, MaterialChoice shows
	/// only the result cursor, and every other mode hides all five.
	/// </summary>
	private void SetCursor()
	{
		bool active = false;
		bool active2 = false;
		bool active3 = false;
		bool active4 = false;
		bool active5 = false;
		switch (this.currentMode)
		{
		case WeaponMargeMode.BaseChoiceWait:
			active = true;
			active2 = true;
			break;
		case WeaponMargeMode.BaseChoice:
			break;
		case WeaponMargeMode.MaterialChoiceWait:
			active3 = true;
			active4 = true;
			break;
		case WeaponMargeMode.MaterialChoice:
			active5 = true;
			break;
		case WeaponMargeMode.MargeWait:
			break;
		case WeaponMargeMode.MargeDecidedWait:
			break;
		case WeaponMargeMode.MargeAnim:
			break;
		default:
			break;
		}
		this.m_baseChoiceObj.SetActive(active);
		this.m_baseCursorObj.SetActive(active2);
		this.m_materialChoiceObj.SetActive(active3);
		this.m_materialCursorObj.SetActive(active4);
		this.m_resultCursorObj.SetActive(active5);
	}

	/// <summary>
	/// Wait modes and MargeWait only yield one frame per pass. The other modes run their
	/// sub-coroutine to the end before the mode is read again, so one that returns without changing
	/// the mode starts again on the next pass.
	/// </summary>
	private IEnumerator WeaponMargeMainCorutine()
	{
		while (true)
		{
			switch (this.currentMode)
			{
			case WeaponMargeMode.BaseChoiceWait:
				break;
			case WeaponMargeMode.BaseChoice:
				yield return base.StartCoroutine(this.CoWeaponBaseChoice());
				break;
			case WeaponMargeMode.MaterialChoiceWait:
				break;
			case WeaponMargeMode.MaterialChoice:
				yield return base.StartCoroutine(this.CoWeaponMaterialChoice());
				break;
			case WeaponMargeMode.MargeWait:
				yield return null;
				break;
			case WeaponMargeMode.MargeDecidedWait:
				yield return base.StartCoroutine(this.CoWeaponMargeWait());
				break;
			case WeaponMargeMode.MargeAnim:
				yield return base.StartCoroutine(this.CoWeaponMarge());
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// The weapon list is created on the first visit, under the base list's parent, and kept.
	/// CoWeaponMaterialChoice uses it without creating it, which works because a nonzero base
	/// serial can only come from this selector.
	/// </summary>
	private IEnumerator CoWeaponBaseChoice()
	{
		if (this.currentMode != WeaponMargeMode.BaseChoice)
		{
			yield break;
		}
		if (null == this.m_weaponList)
		{
			this.m_weaponList = Thumbnail.WeaponList.Create(this.m_baseListObj.transform.parent);
			this.m_weaponList.SetStackScene(this);
		}
		// Any change of base drops the materials chosen so far through RemoveMaterialAll. A
		// returned id of zero means the base was cleared, so the name, thumbnail and stats are
		// blanked.
		yield return this.m_weaponList.CoSelectCombineBase(this.m_baseSerialId, delegate(ulong _selectedSerialId)
		{
			m_baseSerialId = _selectedSerialId;
			this.m_baseInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(this.m_baseSerialId);
			RemoveMaterialAll();
			if (this.m_baseSerialId != ulong.MinValue)
			{
				this.m_weaponNameText.text = this.m_baseInstanceData.Detail.name;
				this.m_baseWeaponThumb.buttonState = Thumbnail.WeaponThumbnail.ButtonState.EquipSlot;
				this.m_baseWeaponThumb.thumbnailNameVisible = false;
				this.m_baseWeaponThumb.SetFromInstance(this.m_baseInstanceData, QmaEnums.CharaId.Invalid);
				this.SetBaseWeaponInfoText();
			}
			else
			{
				this.m_weaponNameText.text = string.Empty;
				this.m_baseWeaponThumb.buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
				this.m_resultText.text = string.Empty;
			}
			// This replaces the mode RemoveMaterialAll just set, so MaterialChoiceWait follows in
			// both branches.
			this.SetWeaponMargeMode(WeaponMargeMode.MaterialChoiceWait);
		}, delegate(ulong _longTappedSerialId)
		{
		});
	}

	private IEnumerator CoWeaponMaterialChoice()
	{
		if (this.currentMode != WeaponMargeMode.MaterialChoice)
		{
			yield break;
		}
		// With no base there is nothing to merge into, so it falls back to BaseChoiceWait without
		// opening the selector.
		if (this.m_baseSerialId != ulong.MinValue)
		{
			// All slots are emptied before the selector opens; SetMaterialImage fills the chosen
			// ones again in the callback.
			for (int i = 0; i < this.m_materialCount; i++)
			{
				this.m_materialWeaponThumbList[i].buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
			}
			// A non-empty selection previews the result and cost; an empty one restores the base
			// stats and the default price and disables both buttons.
			yield return this.m_weaponList.CoSelectCombineSozai(this.m_baseSerialId, this.m_materialIDList, 10, delegate(List<ulong> _selectedList)
			{
				this.m_materialIDList = _selectedList;
				this.SetMaterialImage();
				if (this.m_materialIDList.Count != 0)
				{
					this.m_allRemoveButton.interactable = true;
					this.SetMargeResult();
				}
				else
				{
					this.SetBaseWeaponInfoText();
					this.m_buttonLevelUp.Price = UtilsMath.Clamp(this.magicaDefault, 0u, uint.MaxValue);
					this.m_allRemoveButton.interactable = false;
					this.m_buttonLevelUp.Button.interactable = false;
				}
				// MargeWait idles in the main loop until the level-up button calls
				// CreateDialogWindow.
				this.SetWeaponMargeMode(WeaponMargeMode.MargeWait);
			}, delegate(ulong _longTappedSerialId)
			{
			});
		}
		else
		{
			this.SetWeaponMargeMode(WeaponMargeMode.BaseChoiceWait);
		}
	}

	/// <summary>
	/// Starts at CreateDialog but adds buttons only once m_bdialog is set. The button delegates
	/// write the captured local state. Decided switches to MargeAnim, which ends the loop. Cancel
	/// only clears the flag, so the loop waits in CreateDialog, still in MargeDecidedWait, until
	/// another CreateDialogWindow call sets m_bdialog and buttons are added to the new dialog.
	/// </summary>
	private IEnumerator CoWeaponMargeWait()
	{
		WeaponMarge.MargeWaiteState state = WeaponMarge.MargeWaiteState.CreateDialog;
		while (this.currentMode == WeaponMargeMode.MargeDecidedWait)
		{
			switch (state)
			{
			case WeaponMarge.MargeWaiteState.Wait:
				break;
			case WeaponMarge.MargeWaiteState.CreateDialog:
				if (this.m_bdialog)
				{
					this.m_dialog.AddButton(Dialog.Button.No, delegate
					{
						state = WeaponMarge.MargeWaiteState.Cancel;
					}, true, null);
					// When a warning was shown, the Yes button is handed to the dialog's checkbox
					// setup together with the DIALOG_YES label.
					if (this.m_bCheckBox)
					{
						List<Button> list = new List<Button>();
						list.Add(this.m_dialog.AddButton(Dialog.Button.Yes, delegate
						{
							state = WeaponMarge.MargeWaiteState.Decided;
						}, true, null));
						m_dialog.SetActiveCheckBox(list, Master.StringAccessor.Get("DIALOG_YES"));
					}
					else
					{
						this.m_dialog.AddButton(Dialog.Button.Yes, delegate
						{
							state = WeaponMarge.MargeWaiteState.Decided;
						}, true, null);
					}
					state = WeaponMarge.MargeWaiteState.DecidedWait;
				}
				break;
			case WeaponMarge.MargeWaiteState.DecidedWait:
				break;
			case WeaponMarge.MargeWaiteState.Decided:
				this.SetWeaponMargeMode(WeaponMargeMode.MargeAnim);
				this.m_bdialog = false;
				state = WeaponMarge.MargeWaiteState.CreateDialog;
				break;
			case WeaponMarge.MargeWaiteState.Cancel:
				this.m_bdialog = false;
				state = WeaponMarge.MargeWaiteState.CreateDialog;
				break;
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// True if any selected material has a level above zero; an empty list gives false. It reads
	/// m_materialDataList, so it depends on SetMaterialImage having run.
	/// </summary>
	private bool CheckWeaponLevel()
	{
		bool result = false;
		for (int i = 0; i < this.m_materialDataList.Count; i++)
		{
			if (this.m_materialDataList[i].level > 0u)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// True if any selected material has at least one skill.
	/// </summary>
	private bool CheckSkill()
	{
		bool result = false;
		for (int i = 0; i < this.m_materialDataList.Count; i++)
		{
			if (this.m_materialDataList[i].Skill.Count > 0)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// True if any material's rarity, compared as an int, is SuperRare or higher.
	/// </summary>
	private bool CheckRarity()
	{
		bool result = false;
		for (int i = 0; i < this.m_materialDataList.Count; i++)
		{
			if ((int)this.m_materialDataList[i].Detail.rarity >= (int)QmaEnums.Rarity.SuperRare)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Called from the level-up button. It adds one warning each for levelled, skilled and rare
	/// materials, in that order, then the fixed confirmation sentence. Any warning turns on the
	/// checkbox path. The buttons themselves are added later by CoWeaponMargeWait.
	/// </summary>
	private void CreateDialogWindow()
	{
		bool hasLeveledMaterial = this.CheckWeaponLevel();
		bool hasSkillMaterial = this.CheckSkill();
		bool hasRareMaterial = this.CheckRarity();
		this.m_dialog = DialogManager.Instance.Create();
		this.m_dialog.SetTitle(Dialog.Title.Confirm);
		string text = string.Empty;
		if (hasLeveledMaterial || hasSkillMaterial || hasRareMaterial)
		{
			if (hasLeveledMaterial)
			{
				text += Master.StringAccessor.Get("SELL_LEVEL_WEAPON");
			}
			if (hasSkillMaterial)
			{
				text += Master.StringAccessor.Get("SELL_SKILL_WEAPON");
			}
			if (hasRareMaterial)
			{
				text += Master.StringAccessor.Get("SELL_RARE_WEAPON");
			}
			this.m_bCheckBox = true;
		}
		else
		{
			this.m_bCheckBox = false;
		}
		text += "合成します。よろしいですか？\n";
		this.m_dialog.SetMessage(text);
		this.m_bdialog = true;
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		// m_bdialog is already true at this point, so the first pass of CoWeaponMargeWait attaches
		// the buttons.
		this.SetWeaponMargeMode(WeaponMargeMode.MargeDecidedWait);
	}

	/// <summary>
	/// APICall sends the request once, and APIWait polls the callback flag. On success, AnimIn
	/// opens the result scene; on failure, it goes straight to AnimWait. AnimWait idles until
	/// something moves the mode off MargeAnim, which OnSceneEndCallback does.
	/// </summary>
	private IEnumerator CoWeaponMarge()
	{
		WeaponMarge.MargeState state = WeaponMarge.MargeState.APICall;
		while (this.currentMode == WeaponMargeMode.MargeAnim)
		{
			switch (state)
			{
			case WeaponMarge.MargeState.Wait:
				break;
			case WeaponMarge.MargeState.APICall:
			{
				// Raised before the request so APIWait cannot read the flag before the callback
				// clears it.
				this.m_bRequestWait = true;
				GameRequest.Weapon.Composite(this.m_baseInstanceData.SerialId, this.m_materialIDList, this.ApiCallbackWeaponMarge, null, delegate(RequestParameter _parameter)
				{
					this.Exit();
				});
				state = WeaponMarge.MargeState.APIWait;
				break;
			}
			case WeaponMarge.MargeState.APIWait:
				if (!this.m_bRequestWait)
				{
					if (this.m_bRequestSuccess)
					{
						state = WeaponMarge.MargeState.AnimIn;
					}
					else
					{
						state = WeaponMarge.MargeState.AnimWait;
					}
				}
				break;
			case WeaponMarge.MargeState.AnimIn:
				this.CallWeaponMargeScene();
				state = WeaponMarge.MargeState.AnimWait;
				break;
			case WeaponMarge.MargeState.AnimWait:
				break;
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Clears the wait flag first and assumes failure. An error response opens an error dialog with
	/// an OK button. Otherwise success needs both result/delete_serial as a list and
	/// result/composite_info/cost to be present.
	/// </summary>
	private void ApiCallbackWeaponMarge(RequestParameter _parameter)
	{
		this.m_bRequestWait = false;
		this.m_bRequestSuccess = false;
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			string errorCode = QmaRequest.GetErrorCode(_parameter);
			string errorMessage = QmaRequest.GetErrorMessage(_parameter);
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			dialog.AddButtonSetOK(null);
		}
		else
		{
			IList list = Utils.FindDictionaryValueNested(_parameter.Response, "result/delete_serial", false) as IList;
			object obj = Utils.FindDictionaryValueNested(_parameter.Response, "result/composite_info/cost", false);
			if (obj != null && list != null)
			{
				this.m_bRequestSuccess = true;
			}
		}
	}

	/// <summary>
	/// Shows the base's level, Atk, Def and Tec as four white lines, or nothing when no base is
	/// set.
	/// </summary>
	private void SetBaseWeaponInfoText()
	{
		if (this.m_baseInstanceData != null)
		{
			uint level = this.m_baseInstanceData.level;
			uint atk = this.m_baseInstanceData.Atk;
			uint def = this.m_baseInstanceData.Def;
			uint tec = this.m_baseInstanceData.Tec;
			string levelLine = "<color=#ffffff>強化値：＋ " + level.ToString() + "</color>";
			string atkLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "：" + atk + "</color>";
			string defLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "：" + def + "</color>";
			string tecLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpTec) + "：" + tec + "</color>";
			this.m_resultText.text = string.Concat(new string[]
			{
				levelLine,
				"\n",
				atkLine,
				"\n",
				defLine,
				"\n",
				tecLine
			});
		}
		else
		{
			this.m_resultText.text = string.Empty;
		}
	}

	/// <summary>
	/// Each material adds its own level plus one. For example, materials at levels 0 and 2 give
	/// plusLv 1 + 3 = 4, so a +5 base shows "+ 5 → + 9". Atk, Def and Tec show the current values
	/// only. Every material id must be in the weapon cache.
	/// </summary>
	private void SetMargeResult()
	{
		uint level = this.m_baseInstanceData.level;
		uint atk = this.m_baseInstanceData.Atk;
		uint def = this.m_baseInstanceData.Def;
		uint tec = this.m_baseInstanceData.Tec;
		uint plusLv = 0u;
		for (int i = 0; i < this.m_materialIDList.Count; i++)
		{
			QmaWeaponInstanceData qmaWeaponInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(this.m_materialIDList[i]);
			plusLv += qmaWeaponInstanceData.level + 1u;
		}
		QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(this.m_baseInstanceData.WeaponId);
		string levelLine = "<color=#ffffff>強化値：＋ " + level.ToString() + " → </color>＋ " + (level + plusLv).ToString();
		string atkLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpAtk) + "：" + atk;
		string defLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpDef) + "：" + def;
		string tecLine = "<color=#ffffff>" + Utils.GetFragmentsBonusName(QmaEnums.LevelBonusType.UpTec) + "：" + tec;
		this.m_resultText.text = string.Concat(new string[]
		{
			levelLine,
			"\n",
			atkLine,
			"\n",
			defLine,
			"\n",
			tecLine
		});
		uint cost = this.CalcWeaponMargeCost(plusLv);
		this.m_buttonLevelUp.Price = cost;
		this.m_buttonLevelUp.Button.interactable = true;
		this.SetCursor();
	}

	/// <summary>
	/// Takes the highest level among the materials and the base. Only the levels from there up to
	/// base + plusLv are charged, and step s costs default + (s + 1 + up) * s. Base 5 with
	/// materials at 0 and 2 gives result 9 and 4 steps, costing 4*default + 20 + 6*up. Because each
	/// material adds level + 1, the result is always above the highest material level, so the
	/// subtraction cannot wrap.
	/// </summary>
	private uint CalcWeaponMargeCost(uint plusLv)
	{
		uint totalCost = 0u;
		uint highestLevel = 0u;
		for (int i = 0; i < this.m_materialIDList.Count; i++)
		{
			QmaWeaponInstanceData qmaWeaponInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(this.m_materialIDList[i]);
			if (qmaWeaponInstanceData.level >= highestLevel)
			{
				highestLevel = qmaWeaponInstanceData.level;
			}
		}
		highestLevel = ((this.m_baseInstanceData.level >= highestLevel) ? this.m_baseInstanceData.level : highestLevel);
		uint resultLevel = this.m_baseInstanceData.level + plusLv;
		uint defaultCost = (uint)QmaEnums.WeaponCompositeSettings.MixCostDefaultValue;
		uint upCost = (uint)QmaEnums.WeaponCompositeSettings.MixCostUpValue;
		uint paidSteps = resultLevel - highestLevel;
		for (uint step = 0u; step < paidSteps; step += 1u)
		{
			totalCost += defaultCost + (step + 1u + upCost) * step;
		}
		return totalCost;
	}

	/// <summary>
	/// Fills slots 0 to n-1 in id order; the remaining slots stay empty from earlier. The list must
	/// not exceed the ten thumbnails.
	/// </summary>
	private void SetMaterialImage()
	{
		this.m_materialDataList.Clear();
		for (int i = 0; i < this.m_materialIDList.Count; i++)
		{
			this.m_materialDataList.Add(ResponseCacheBase<WeaponCache>.Instance.Find(this.m_materialIDList[i]));
			this.m_materialWeaponThumbList[i].SetFromInstance(this.m_materialDataList[i], QmaEnums.CharaId.Invalid);
			this.m_materialWeaponThumbList[i].buttonState = Thumbnail.WeaponThumbnail.ButtonState.EquipSlot;
			this.m_materialWeaponThumbList[i].thumbnailNameVisible = false;
		}
		this.SetCursor();
	}

	/// <summary>
	/// Leaves the mode at MaterialChoiceWait when a base is still set, otherwise at BaseChoiceWait,
	/// and refreshes the overlays to match.
	/// </summary>
	private void RemoveMaterialAll()
	{
		this.m_materialDataList.Clear();
		this.m_materialIDList.Clear();
		this.m_allRemoveButton.interactable = false;
		for (int i = 0; i < this.m_materialCount; i++)
		{
			this.m_materialWeaponThumbList[i].buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
		}
		this.SetBaseWeaponInfoText();
		this.m_buttonLevelUp.Price = UtilsMath.Clamp(this.magicaDefault, 0u, uint.MaxValue);
		this.m_buttonLevelUp.Button.interactable = false;
		if (this.m_baseInstanceData != null)
		{
			this.SetWeaponMargeMode(WeaponMargeMode.MaterialChoiceWait);
		}
		else
		{
			this.SetWeaponMargeMode(WeaponMargeMode.BaseChoiceWait);
		}
		this.SetCursor();
	}

	/// <summary>
	/// A serial of zero and null data together mark "no base", which the choice coroutines and
	/// RemoveMaterialAll test.
	/// </summary>
	private void RemoveBaseWeapon()
	{
		this.m_baseSerialId = 0uL;
		this.m_baseInstanceData = null;
		this.m_baseWeaponThumb.buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
		this.m_weaponNameText.text = string.Empty;
		this.m_buttonLevelUp.Price = UtilsMath.Clamp(this.magicaDefault, 0u, uint.MaxValue);
		this.m_buttonLevelUp.Button.interactable = false;
		this.SetWeaponMargeMode(WeaponMargeMode.BaseChoiceWait);
		this.m_resultText.text = string.Empty;
		this.SetCursor();
	}

	/// <summary>
	/// m_baseInstanceData still holds the entry found at selection time, while baseWeaponDataAfter
	/// is looked up again after the request. The header buy buttons are disabled for the sub-scene
	/// and re-enabled in OnSceneEndCallback.
	/// </summary>
	private void CallWeaponMargeScene()
	{
		if (this.currentMode != WeaponMargeMode.MargeAnim)
		{
			return;
		}
		Hashtable hashtable = new Hashtable();
		hashtable["baseWeaponData"] = this.m_baseInstanceData;
		hashtable["baseWeaponDataAfter"] = ResponseCacheBase<WeaponCache>.Instance.Find(this.m_baseInstanceData.SerialId);
		hashtable["materialWeaponData"] = this.m_materialDataList;
		HeaderStatus.EnableGemBuyButton(false);
		HeaderStatus.EnableStaminBuyButton(false);
		this.AddSubScene("WeaponMargeResult", hashtable, new UnityEngine.Events.UnityAction<SceneFlowBase.UserData>(this.OnSceneEndCallback));
	}

	/// <summary>
	/// Reloads the base from the cache before RemoveMaterialAll, so the stats text shows the merged
	/// values. A base at level 99 is removed, so a new base must be chosen; any other base stays
	/// selected for more materials.
	/// </summary>
	private void OnSceneEndCallback(SceneFlowBase.UserData _userData)
	{
		this.m_baseInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(this.m_baseInstanceData.SerialId);
		this.RemoveMaterialAll();
		HeaderStatus.SyncUserParameter(null);
		HeaderStatus.EnableGemBuyButton(true);
		HeaderStatus.EnableStaminBuyButton(true);
		if (this.m_baseInstanceData.level != 99u)
		{
			this.m_baseWeaponThumb.SetFromInstance(this.m_baseInstanceData, QmaEnums.CharaId.Invalid);
			this.SetWeaponMargeMode(WeaponMargeMode.MaterialChoiceWait);
		}
		else
		{
			this.RemoveBaseWeapon();
			this.SetWeaponMargeMode(WeaponMargeMode.BaseChoiceWait);
		}
	}

	/// <summary>
	/// The lists are created before ResetMaterialWeaponsList, which clears and fills the thumbnail
	/// list. SetCursor here sees the default mode, BaseChoiceWait.
	/// </summary>
	private void Awake()
	{
		this.SetCursor();
		this.m_materialIDList = new List<ulong>();
		this.m_materialImageList = new List<Image>();
		this.m_materialDataList = new List<QmaWeaponInstanceData>();
		this.m_resultText.text = string.Empty;
		this.m_materialWeaponThumbList = new List<Thumbnail.WeaponThumbnail>();
		this.m_buttonLevelUp.Price = UtilsMath.Clamp(this.magicaDefault, 0u, uint.MaxValue);
		this.m_allRemoveButton.interactable = false;
		this.m_buttonLevelUp.Button.interactable = false;
		this.m_buttonLevelUp.Label = "合成開始";
		this.ResetBaseWeapon();
		this.ResetMaterialWeaponsList();
	}

	/// <summary>
	/// Wires the buttons after base.Start, starts the main loop, then sets MaterialChoiceWait.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();
		this.m_allRemoveButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.AllMaterialRemove));
		// Any result from the level-up button opens the confirmation dialog.
		this.m_buttonLevelUp.Initialize(delegate(ExecutionButton.Result _result)
		{
			this.CreateDialogWindow();
		});
		HeaderStatus.SyncUserParameter(null);
		base.StartCoroutine(this.WeaponMargeMainCorutine());
		this.SetWeaponMargeMode(WeaponMargeMode.MaterialChoiceWait);
	}

	protected override void Update()
	{
		base.Update();
	}

	private void AllMaterialRemove()
	{
		SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
		this.RemoveMaterialAll();
	}

	private void ResetBaseWeapon()
	{
		this.m_baseWeaponThumb = Thumbnail.Factory.CreateWeaponThumbnail(this.m_baseCardPos.transform);
		this.m_baseWeaponThumb.onTap.AddListener(delegate(Thumbnail.ThumbnailBase _weaponThumnail)
		{
			this.TapBaseWeaponSlot();
		});
		this.m_baseWeaponThumb.buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
		this.m_weaponNameText.text = string.Empty;
	}

	private void TapBaseWeaponSlot()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		this.SetWeaponMargeMode(WeaponMargeMode.BaseChoice);
	}

	/// <summary>
	/// Destroys earlier Image children other than the template, clones the template ten times under
	/// the root, and then hides the template so that only the clones show. Unity defers Destroy to
	/// the end of the frame.
	/// </summary>
	private void ResetMaterialWeaponsList()
	{
		foreach (Transform transform in this.m_materialRoot)
		{
			if (null != transform.GetComponent<Image>() && transform != this.m_materialBasePos)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
		this.m_materialWeaponThumbList.Clear();
		for (int i = 0; i < 10; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_materialBasePos.gameObject);
			gameObject.gameObject.transform.SetParent(this.m_materialRoot, false);
			Thumbnail.WeaponThumbnail weaponThumbnail = Thumbnail.Factory.CreateWeaponThumbnail(gameObject.transform);
			weaponThumbnail.onTap.AddListener(delegate(Thumbnail.ThumbnailBase _weaponThumnail)
			{
				this.TapMaterialWeaponSlot();
			});
			weaponThumbnail.buttonState = Thumbnail.WeaponThumbnail.ButtonState.EmptyButton;
			this.m_materialWeaponThumbList.Add(weaponThumbnail);
		}
		this.m_materialBasePos.gameObject.SetActive(false);
	}

	/// <summary>
	/// Every material slot shares this handler, so which slot was tapped does not matter.
	/// </summary>
	private void TapMaterialWeaponSlot()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		this.SetWeaponMargeMode(WeaponMargeMode.MaterialChoice);
	}
}
