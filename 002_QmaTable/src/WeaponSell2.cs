/*
 * Handles selling weapons in bulk. Start builds 20 fixed sell slots, creates a thumbnail list of
 * owned weapons and fills the sort menu with attack-range filters. Selecting a weapon in the list
 * fills the first free slot and adds its price, and unselecting frees that slot and subtracts the
 * price. onSell shows a confirmation that warns about rare, levelled or multi-skill weapons, then
 * sends the slots' serial ids. sellEndCallback clears the slots and totals, rebuilds the list and
 * reports the magica gained. m_sellPrice, m_sellCnt and the slots' data must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Thumbnail;
using UnityEngine;
using UnityEngine.UI;

public class WeaponSell2 : MyPageSceneBase
{
	/// <summary>
	/// Used both as the number of slot objects created and as the thumbnail list's selection cap.
	/// </summary>
	private const int SELL_MAX_COUNT = 20;
	private const int SELL_ALERT_ATK = 400;
	private const int SELL_ALERT_SKILL = 3;

	[SerializeField, ObjNullChecker.NotNull, Header("GameObject")]
	private TMPro.TextMeshProUGUI m_textSellHelp;
	[SerializeField, ObjNullChecker.NotNull]
	private TMPro.TextMeshProUGUI m_textNoItem;
	[SerializeField, ObjNullChecker.NotNull]
	private TMPro.TextMeshProUGUI m_priceText;
	[SerializeField, ObjNullChecker.NotNull]
	private Button m_buttonSell;
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject m_weaponPos;
	[SerializeField, ObjNullChecker.NotNull]
	private Transform m_transformWeaponRoot;
	[SerializeField, ObjNullChecker.NotNull]
	private RectTransform m_rectTransformThumbList;

	[SerializeField, ObjNullChecker.NotNull, Header("test_sort")]
	Button m_buttonSort;

	[SerializeField, ObjNullChecker.NotNull]
	ThumbnailListSortMenu m_sortMenu;

	ThumbnailListBase m_thumbList;

	/// <summary>
	/// Sum of SellPrice over filled slots; the sell button is enabled only while this is non-zero.
	/// </summary>
	uint m_sellPrice = 0;

	/// <summary>
	/// Count of filled slots, also used as the sibling index so filled slots sit packed at the
	/// front of the row.
	/// </summary>
	int m_sellCnt = 0;

	bool m_isNoneItem = false;

	private readonly List<WeaponParam> m_SellList = new List<WeaponParam>();

	/// <summary>
	/// Attack ranges for the sort menu; Start adds them in this order, so a menu index is also an
	/// index here (index 2 filters 0 to 400).
	/// </summary>
	private List<FilterParam> m_filterList = new List<FilterParam>()
	{
		new FilterParam{min = 0, max = 200},
		new FilterParam{min = 0, max = 300},
		new FilterParam{min = 0, max = 400},
		new FilterParam{min = 0, max = 500},
		new FilterParam{min = 0, max = 600},
		new FilterParam{min = 0, max = 700},
		new FilterParam{min = 0, max = 800},
		new FilterParam{min = 0, max = 900},
		new FilterParam{min = 0, max = 1000},
		new FilterParam{min = 1001, max = uint.MaxValue},
	};

	void Close(RequestParameter _parameter)
	{
	}

	IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false);
		yield return ScreenInfo.WaitWipe();
	}

	void Awake()
	{
		FooterMenu.Instance.SetInteractable(false);

		CoPreExitUserProcess = CoFadeOut();

		SetBackButtonEvent(OnExitButtonPush);

		base.Awake();
	}

	protected override void OnSceneComeback(string _sceneName)
	{
		ScreenInfo.WipeOut();
	}

	protected override IEnumerator Start()
	{
		initSellList(m_weaponPos, m_transformWeaponRoot);

		initThumbnailList(m_rectTransformThumbList);

		m_textSellHelp.text = Master.StringAccessor.Get("WEAPON_LIST_SELL_SELECT_WEAPONS");

		m_buttonSell.onClick.AddListener(onSell);
		m_buttonSell.interactable = false;

		m_priceText.text = m_sellPrice.ToString();

		// Builds each menu label: a bounded range gives "min～max", for example "0～200". An open
		// top with min 0 gives "全て", and other open tops give "min～", as in "1001～".
		foreach(FilterParam param in m_filterList)
		{
			string filterText = string.Empty;
			if (param.max == uint.MaxValue)
			{
				if (param.min == 0)
				{
					filterText = "全て";
				}
				else
				{
					filterText = param.min.ToString() + "～";
				}
			}
			else
			{
				filterText = param.min.ToString() + "～" + param.max.ToString();
			}
			m_sortMenu.AddSort(filterText);
		}

		m_sortMenu.SetActiveSortOrder(false);

		m_sortMenu.SetTitleSort(Master.StringAccessor.Get("CHARAEQUIP_TAB_WEAPON") + Master.StringAccessor.Get("WORD_WEPON_POWER_JP"));
		// Initial filter, sort key and order; the same three calls are repeated after a sale
		// rebuilds the list.
		m_thumbList.SetFilterFlag(1);
		m_thumbList.SortById(2);
		m_thumbList.SetSortOrder(ThumbnailListSortMenu.SortOrder.Ascend);

		m_buttonSort.onClick.AddListener(() =>
		{
			SoundPlayer.PlaySe("SD_MODE_SELECT");

			StartCoroutine(m_sortMenu.CoPlay((bool _bOk) =>
			{
				if (_bOk)
				{
					SoundPlayer.PlaySe("SD_MODE_SELECT");

					// The selected menu index is used directly as an index into m_filterList.
					int sortKey = m_sortMenu.GetSelectSort();
					WeaponThumbnailList weaponList = m_thumbList as WeaponThumbnailList;
					weaponList.SetFilterAtkRangeValue(m_filterList[sortKey].min, m_filterList[sortKey].max);
					// Shows the "no item" label when the chosen range leaves nothing visible.
					m_isNoneItem = m_thumbList.GetNumActive() == 0 ? true : false;
					m_textNoItem.gameObject.SetActive(m_isNoneItem);
				}
				else
				{
					// 閉じる音
					SoundPlayer.PlaySe("SD_TEACHER2");
				}
			}));
		});

		ScreenInfo.WipeOut();
		yield return ScreenInfo.WaitWipe();

		yield return base.Start();
	}

	/// <summary>
	/// Clones the template once per slot under the root. Each clone gets an empty, non-tappable
	/// square thumbnail, and a null data value marks the slot as free. The template is active only
	/// during cloning, so the clones start active and the template stays hidden.
	/// </summary>
	private void initSellList(GameObject cardPos, Transform transform)
	{
		cardPos.SetActive(true);

		int cnt = 0;
		for(int i = 0; i < SELL_MAX_COUNT; i++)
		{
			WeaponParam sellWeapon = new WeaponParam();

			var card = Instantiate(cardPos);
			card.transform.SetParent(transform, false);
			card.SetActive(true);

			// GetComponentInChildren also checks the card itself, so this hides the first Image
			// found on the clone.
			var custom = card.transform.GetComponentInChildren<Image>();
			if(custom != null)
			{
				custom.enabled = false;
			}

			var weaponThumb = Factory.CreateWeaponThumbnail(card.transform);
			weaponThumb.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
			weaponThumb.SetCollisionEnable(false);
			weaponThumb.SetRectType(ThumbnailBase.RectType.Square);
			weaponThumb.thumbnailNameVisible = false;

			sellWeapon.thumbnail = weaponThumb;
			sellWeapon.data = null;
			sellWeapon.obj = card;

			cnt++;

			m_SellList.Add(sellWeapon);
		}

		cardPos.SetActive(false);
	}

	/// <summary>
	/// Frees every filled slot but leaves the price and count alone; sellEndCallback resets those
	/// itself.
	/// </summary>
	private void ResetSellList()
	{
		foreach(WeaponParam obj in m_SellList)
		{
			if(obj.data != null)
			{
				obj.thumbnail.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
				obj.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
				obj.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
				obj.thumbnail.SetCollisionEnable(false);
				obj.thumbnail.thumbnailNameVisible = false;
				obj.thumbnail.onTap.RemoveAllListeners();
				obj.data = null;
			}
		}
	}

	/// <summary>
	/// Takes the first free slot in list order; if every slot is filled, nothing changes and the
	/// totals stay as they were.
	/// </summary>
	private void addSellList(QmaWeaponInstanceData data)
	{
		foreach(WeaponParam obj in m_SellList)
		{
			if(obj.data == null)
			{
				obj.thumbnail.SetFromInstance(data);
				obj.thumbnail.buttonState = WeaponThumbnail.ButtonState.View;
				obj.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
				obj.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
				obj.thumbnail.SetCollisionEnable(true);
				obj.thumbnail.thumbnailNameVisible = false;
				// Tapping a filled slot unselects that weapon by serial id in the thumbnail list.
				obj.thumbnail.onTap.AddListener(m => {
					List<ulong> unselect = new List<ulong>()
					{
						data.SerialId
					};

					m_thumbList.SetSelectedBySerialIds(unselect, false);
				});

				// Uses the count before it is incremented, so with 2 slots filled the new one
				// becomes sibling 2, the third in the row.
				obj.obj.transform.SetSiblingIndex(m_sellCnt);

				obj.data = data;
				m_sellPrice += data.SellPrice;
				++m_sellCnt;
				m_priceText.text = m_sellPrice.ToString();

				break;
			}
		}
	}

	/// <summary>
	/// Matches on SerialId and clears only the first matching slot.
	/// </summary>
	private void delSellList(QmaWeaponInstanceData data)
	{
		foreach(WeaponParam obj in m_SellList)
		{
			if(obj.data != null)
			{
				if(obj.data.SerialId == data.SerialId)
				{
					obj.thumbnail.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
					obj.thumbnail.SetRectType(ThumbnailBase.RectType.Square);
					obj.thumbnail.touchMode = ThumbnailBase.ButtonMode.Button;
					obj.thumbnail.SetCollisionEnable(false);
					obj.thumbnail.thumbnailNameVisible = false;
					obj.thumbnail.onTap.RemoveAllListeners();

					// Subtracts only a price that addSellList added for this weapon, so the uint
					// total returns to its earlier value.
					m_sellPrice -= data.SellPrice;
					--m_sellCnt;
					m_priceText.text = m_sellPrice.ToString();

					// Sends the freed slot to the end so the filled slots stay together at the
					// front, as the sibling index in addSellList expects.
					obj.obj.transform.SetAsLastSibling();

					obj.data = null;

					break;
				}
			}
		}
	}

	/// <summary>
	/// Adds a new WeaponList component to this GameObject each time it runs, including the rebuild
	/// after a sale.
	/// </summary>
	private void initThumbnailList(RectTransform rectTransform)
	{
		WeaponList thumbList = gameObject.AddComponent<WeaponList>();
		thumbList.Initialize(rectTransform);
		thumbList.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);

		thumbList.SetSelectMaxNum(SELL_MAX_COUNT);
		thumbList.SetStackScene(this);

		List<ulong> synthesisSerialIds = new List<ulong>();
		thumbList.GeneratePossessionsListForSell(synthesisSerialIds);

		thumbList.onSelect.AddListener((_selectThumb, _bSelectState) =>
		{
			WeaponThumbnail thumb = _selectThumb as WeaponThumbnail;

			if (thumb != null)
			{
				if (_bSelectState)
				{
					addSellList(thumb.instanceData);

					SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
				}
				else
				{
					delSellList(thumb.instanceData);

					SoundPlayer.PlaySe("SD_NO1");
				}

				// The sell button's state follows the total price: 0 disables it, anything else
				// enables it.
				if(m_sellPrice == 0)
				{
					m_buttonSell.interactable = false;
				}
				else
				{
					m_buttonSell.interactable = true;
				}
			}
		});

		m_thumbList = thumbList;
		m_isNoneItem = m_thumbList.GetNumActive() == 0 ? true : false;
		m_textNoItem.gameObject.SetActive(m_isNoneItem);
	}

	private void OnExitButtonPush()
	{
		Exit();
	}

	/// <summary>
	/// checkRarity, checklevel and checkSkill each scan only filled slots and stop at the first
	/// weapon that matches.
	/// </summary>
	private bool checkRarity()
	{
		bool allow = false;

		foreach(var obj in m_SellList)
		{
			if(obj.data != null)
			{
				// Rarity is compared by numeric enum value, so SuperRare and every higher value
				// count.
				if((int)obj.data.Detail.rarity >= (int)QmaEnums.Rarity.SuperRare)
				{    // レアリティ２以上？
					allow = true;
					break;
				}
			}
		}

		return allow;
	}

	private bool checklevel()
	{
		bool allow = false;

		foreach(var obj in m_SellList)
		{
			if(obj.data != null)
			{
				if(obj.data.level > 1)
				{    // レベルが１より上から
					allow = true;
					break;
				}
			}
		}

		return allow;
	}

	private bool checkSkill()
	{
		bool allow = false;

		foreach(var obj in m_SellList)
		{
			if(obj.data != null)
			{
				if(obj.data.Skill.Count >= 3)
				{    // スロットが３以上
					allow = true;
					break;
				}
			}
		}

		return allow;
	}

	private bool checkAtk()
	{
		bool allow = false;

		foreach(var obj in m_SellList)
		{
			if(obj.data != null)
			{
				if(obj.data.Atk >= 400)
				{    // ステータスが４００以上
					allow = true;
					break;
				}
			}
		}

		return allow;
	}

	/// <summary>
	/// Serial ids are returned in slot list order, skipping free slots.
	/// </summary>
	private List<ulong> getSellRequestList()
	{
		List<ulong> allow = new List<ulong>();

		foreach(var obj in m_SellList)
		{
			if(obj.data != null)
			{
				allow.Add(obj.data.SerialId);
			}
		}

		return allow;
	}

	private void onSell()
	{
		List<ulong> sellRequestList = getSellRequestList();

		// With no filled slot, no sound and no dialog.
		if(sellRequestList.Count <= 0)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_MODE_SELECT");

		Dialog dialog = Dialog.CreateWithoutCanvas();
		dialog.SetTitle(Dialog.Title.Confirm);

		bool checkRarity = this.checkRarity();
		bool checkLv = this.checklevel();
		bool checkSkill = this.checkSkill();
		bool checkAtk = false;

		// The warning prefixes are prepended in the order skill, level, rarity, so a rare levelled
		// weapon reads rarity, then level, then the confirm text.
		if(checkRarity || checkLv || checkSkill || checkAtk)
		{
			string message = Master.StringAccessor.GetFormat("WEAPON_LIST_SELL_CONFIRM", sellRequestList.Count, m_sellPrice);

			if(checkSkill)
			{
				message = Master.StringAccessor.Get("SELL_SKILL_WEAPON") + message;
			}

			if(checkLv)
			{
				message = Master.StringAccessor.Get("SELL_LEVEL_WEAPON") + message;
			}

			if(checkRarity)
			{
				message = Master.StringAccessor.Get("SELL_RARE_WEAPON") + message;
			}

			if(checkAtk)
			{
				message = Master.StringAccessor.Get("SELL_ATK_WEAPON") + message;
			}

			List<Button> buttonList = new List<Button>();
			dialog.AddButton(Master.StringAccessor.Get("DIALOG_NO"), null);

			dialog.SetMessage(message);
			buttonList.Add(dialog.AddButton(Master.StringAccessor.Get("DIALOG_YES"), () =>
			{
				GameRequest.Weapon.Sell(sellRequestList, sellEndCallback, null, Close);
			}));
			// Attaches the SELL_CHECKBOX check box to the Yes button collected in buttonList.
			dialog.SetActiveCheckBox(buttonList, Master.StringAccessor.Get("SELL_CHECKBOX"));
		}
		else
		{
			dialog.SetMessage(Master.StringAccessor.GetFormat("WEAPON_LIST_SELL_CONFIRM", sellRequestList.Count, m_sellPrice));

			dialog.AddButtonSetYesNo(() => {
				GameRequest.Weapon.Sell(sellRequestList, sellEndCallback, null, Close);
			});
		}

		SoundPlayer.PlaySe("SD_MODE_SELECT");
	}

	private void sellEndCallback(RequestParameter _parameter)
	{
		// On error only an OK dialog is shown; the slots and totals keep their state.
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			QmaRequest.CreateErrorWithoutCanvas(_parameter, null).AddButtonSetOK();
			return;
		}

		ResetSellList();

		m_sellPrice = 0;
		m_sellCnt = 0;
		m_buttonSell.interactable = false;
		m_priceText.text = m_sellPrice.ToString();

		HeaderStatus.SyncUserParameter();

		// Destroys every thumbnail under the list root before initThumbnailList regenerates the
		// list from current possessions.
		foreach (Transform trans in m_rectTransformThumbList)
		{
			UnityEngine.Object.Destroy(trans.gameObject);
		}

		m_thumbList = null;

		initThumbnailList(m_rectTransformThumbList);

		m_sortMenu.SetActiveSortOrder(false);

		m_thumbList.SetFilterFlag(1);
		m_thumbList.SortById(2);
		m_thumbList.SetSortOrder(ThumbnailListSortMenu.SortOrder.Ascend);

		m_isNoneItem = m_thumbList.GetNumActive() == 0 ? true : false;
		m_textNoItem.gameObject.SetActive(m_isNoneItem);

		var response = _parameter.Response;
		if (response.ContainsKey("result") &&
			response["result"] is IDictionary)
		{
			Hashtable result = new Hashtable(response["result"] as IDictionary);

			if (result.ContainsKey("get_magica"))
			{
				// Concatenating with an empty string turns the boxed value into text before
				// uint.Parse reads it.
				uint magica = uint.Parse(result["get_magica"] + string.Empty);
				GameNotification.Instance.Request(Master.StringAccessor.GetFormat("SELL_RESULT", magica));
			}
		}
	}

	/// <summary>
	/// One sell slot: its thumbnail, its card object, and the weapon placed in it, which is null
	/// while the slot is free.
	/// </summary>
	public class WeaponParam
	{
		public WeaponThumbnail thumbnail;

		public QmaWeaponInstanceData data;

		public GameObject obj;
	}

	/// <summary>
	/// Attack bounds passed to SetFilterAtkRangeValue; a max of uint.MaxValue marks an open top in
	/// the menu label.
	/// </summary>
	public class FilterParam
	{
		public uint min;

		public uint max;
	}
}
