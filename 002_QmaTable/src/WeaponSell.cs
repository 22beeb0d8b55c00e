/*
 * Lets the player pick up to SELL_MAX_COUNT weapons to sell and sells them. The selection is kept
 * as weapon ids in sellRequestList, and onSelect is where it is replaced: it redraws the slot
 * thumbnails and updates the count, help, buttons and total price. Tapping a slot opens the
 * WeaponList picker, which reports the new selection back through onSelect. onSell asks for
 * confirmation, with extra warnings and a checkbox when a selected weapon is rare, levelled or has
 * a skill. On success sellEndCallback clears the selection, syncs the header status and shows the
 * amount gained.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameObjectExtensions;
using static ObjNullChecker;
using Thumbnail;

public class WeaponSell : MyPageSceneBase
{
	/// <summary>
	/// Largest selection passed to the picker.
	/// </summary>
	const int SELL_MAX_COUNT = 20;

	[SerializeField,NotNull,Header("GameObject")]
	GameObject sellHelp;
	[SerializeField,NotNull]
	Text sellCountText;
	[SerializeField,NotNull]
	Text priceText;
	[SerializeField, NotNull]
	Canvas canvas;

	[SerializeField,NotNull,Header("Button")]
	Button reset;
	[SerializeField,NotNull]
	Button sell;
	
	/// <summary>
	/// Created only after base.Start finishes; until then onTapList ignores taps.
	/// </summary>
	WeaponList weaponList;
	
	/// <summary>
	/// Ids of the selected weapons. They are shown by createList, priced by onSelect, given to the
	/// picker as the current selection and sent in the sell request.
	/// </summary>
	List<ulong> sellRequestList;

	/// <summary>
	/// Total set by onSelect, shown in the confirm message.
	/// </summary>
	uint sellPrice;


	[SerializeField,NotNull]
	List<GameObject> sellList = new List<GameObject>();

    void Close(RequestParameter _parameter)
    {
      
    }

	void Awake()
	{


	}

	/// <summary>
	/// The first onSelect call with an empty list draws empty slots and disables reset and sell
	/// before the base start runs.
	/// </summary>
	protected override IEnumerator Start()
	{
		sellRequestList = new List<ulong>();

		reset.onClick.AddListener( () => {
			
			SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
			
			onSelect(new List<ulong>());
		});
		sell.onClick.AddListener(onSell);

		onSelect(new List<ulong>());

		yield return base.Start();

		weaponList = WeaponList.Create(canvas.transform);
		weaponList.SetStackScene(this);

	}


	void onTapList()
	{
		if(weaponList == null)
		{
			return ;
		}

		SoundPlayer.PlaySe("SD_MODE_SELECT");

		// The picker gets the current selection and the limit, and calls onSelect with the
		// player's choice.
		var wait = weaponList.CoSelectSell(sellRequestList, SELL_MAX_COUNT, onSelect);

		StartCoroutine(wait);
	}

	void onSelect(List<ulong> _list)
	{
		sellRequestList.Clear();
		sellRequestList.AddRange(_list);


		createList(sellRequestList);
		
		sellCountText.text = _list.Count.ToString();
		// An empty selection shows the help object and disables both reset and sell.
		sellHelp.SetActive(_list.Count <= 0);
		
		reset.interactable = _list.Count > 0;
		sell.interactable = _list.Count > 0;

		uint price = 0;
		// Ids not found in WeaponCache add nothing; e.g. weapons selling for 100 and 250 give a
		// total of 350.
		for(int i = 0; i < _list.Count; ++i)
		{
			ulong weaponId = _list[i];
			QmaWeaponInstanceData weaponData = WeaponCache.Instance.Find(weaponId);

			if(weaponData == null)
			{
				continue;
			}
			price += weaponData.SellPrice;
		}

		priceText.text = price.ToString();
		sellPrice = price;

	}

	/// <summary>
	/// True as soon as one weapon's rarity is SuperRare or above in the enum order.
	/// </summary>
	bool checkRarity(List<ulong> _select)
	{
		bool isRem = false;
		for(int i = 0; i < _select.Count; ++i)
		{
			ulong weaponId = _select[i];
			QmaWeaponInstanceData weaponData = WeaponCache.Instance.Find(weaponId);
			if(weaponData.Detail.rarity < QmaEnums.Rarity.SuperRare)
			{
				continue ;
			}
			isRem = true;
			break;
		}

		return isRem;
	}

	/// <summary>
	/// True as soon as one weapon has level 1 or more.
	/// </summary>
	bool checklevel(List<ulong> _select)
	{
		bool isRem = false;
		for(int i =0; i < _select.Count; ++i)
		{
			ulong weaponId = _select[i];
			QmaWeaponInstanceData weaponData = WeaponCache.Instance.Find(weaponId);
			if(weaponData.level < 1)
			{
				continue ;
			}
			isRem = true;
			break;
		}
		return isRem;
	}

	/// <summary>
	/// True as soon as one weapon has at least one skill.
	/// </summary>
	bool checkSkill(List<ulong> _select)
	{
		bool isRem = false;
		for(int i =0; i < _select.Count; ++i)
		{
			ulong weaponId = _select[i];
			QmaWeaponInstanceData weaponData = WeaponCache.Instance.Find(weaponId);
			if(weaponData.Skill.Count <= 0)
			{
				continue ;
			}
			isRem = true;
			break;
		}
		return isRem;
	}


	void onSell()
	{
		if(sellRequestList.Count <= 0)
		{
			return;
		}

		SoundPlayer.PlaySe("SD_MODE_SELECT");

		Dialog dialog = Dialog.CreateWithoutCanvas(null);
		dialog.SetTitle(Dialog.Title.Confirm);

        bool rarRes = checkRarity(sellRequestList);
        bool levRes = checklevel(sellRequestList);
        bool skiRes = checkSkill(sellRequestList);

        if(rarRes||levRes||skiRes)
        {
			string text =  Master.StringAccessor.GetFormat("WEAPON_LIST_SELL_CONFIRM",
				sellRequestList.Count,
				sellPrice
				);

            // Each warning is put in front of the text, so they are checked in reverse: with all
            // three true the message reads rare, level, skill, then the confirm line.
            if (skiRes)
            {
                text = Master.StringAccessor.Get("SELL_SKILL_WEAPON") + text;
            }
            if (levRes)
            {
                text = Master.StringAccessor.Get("SELL_LEVEL_WEAPON") + text;
            }
            if (rarRes)
            {
                text = Master.StringAccessor.Get("SELL_RARE_WEAPON") + text;
            }

            List<Button> targetButtons = new List<Button>();


            // The No button is added first and has no callback.
            dialog.AddButton(Master.StringAccessor.Get("DIALOG_NO"),null, true,null);

            dialog.SetMessage(text);
            targetButtons.Add(
            dialog.AddButton(Master.StringAccessor.Get("DIALOG_YES"), () =>
            {
                GameRequest.Weapon.Sell(sellRequestList, sellEndCallback, null, Close);
            }));
            
            // Only the Yes button is passed with the checkbox label.
            dialog.SetActiveCheckBox(targetButtons, Master.StringAccessor.Get("SELL_CHECKBOX"));

        }
        else
        {
            dialog.SetMessage(Master.StringAccessor.GetFormat("WEAPON_LIST_SELL_CONFIRM",
                sellRequestList.Count,
                sellPrice
                ));

            // Without warnings a plain yes/no pair is used.
            dialog.AddButtonSetYesNo(() =>
            {
                GameRequest.Weapon.Sell(sellRequestList, sellEndCallback, null, Close);
            });
        }

		SoundPlayer.PlaySe("SD_MODE_SELECT");

	}

	void sellEndCallback(RequestParameter _parameter)
	{
		// On an error response only an error dialog appears; the selection and the display stay as
		// they were.
		if(QmaRequest.IsErrorResponse(_parameter))
		{
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			dialog.AddButtonSetOK();

			return;
		}
		onSelect(new List<ulong>());

		HeaderStatus.SyncUserParameter();


		Hashtable response = _parameter.Response;


		// The result dialog appears only when "result" is a dictionary holding "get_magica".
		if(response.ContainsKey("result"))
		{
			if(response["result"] is IDictionary)
			{
				
				Hashtable result = new Hashtable((IDictionary)response["result"]);
				
				if(result.ContainsKey("get_magica"))
				{
					// Concatenating with "" turns a number or a string into text; uint.Parse then
					// expects non-negative integer text.
					uint getMagica = uint.Parse(result["get_magica"] + "");
					Dialog dialog = Dialog.CreateWithoutCanvas(null);
					dialog.SetTitle(Dialog.Title.Result);
					dialog.SetMessage(Master.StringAccessor.GetFormat("SELL_RESULT", getMagica));
					dialog.AddButtonSetOK();
				}
			}
		}
	}

	/// <summary>
	/// Every slot's old children are destroyed and a new thumbnail is made. Slot i shows the i-th
	/// selected id, and any tap on a slot opens the picker.
	/// </summary>
	void createList(List<ulong> _selectList)
	{
		for(int i = 0; i < sellList.Count; ++i)
		{
			GameObject parent = sellList[i];

			for(int j = 0; j < parent.transform.childCount; ++j)
			{
				Transform child = parent.transform.GetChild(j);
				GameObject.DestroyObject(child.gameObject);
				child = null;
			}
		}

		for(int i = 0; i < sellList.Count; ++i)
		{
			GameObject parent = sellList[i];

			WeaponThumbnail instance = Factory.CreateWeaponThumbnail(parent.transform);

			instance.onTap.AddListener(
				(ThumbnailBase _weaponThumnail)=>{
					onTapList();
				}
				);

			// Slots past the end of the selection, or a null selection, show an empty button.
			if(_selectList == null || _selectList.Count <= i)
			{
				instance.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
				continue ;
			}

			
			ulong weaponID =  _selectList[i];

			// Id 0 is treated as an empty slot.
			if(weaponID <= 0)
			{
				instance.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
				continue ;
			}

			QmaWeaponInstanceData weaponData = WeaponCache.Instance.Find(weaponID);

			instance.SetFromInstance(weaponData);

			instance.buttonState = WeaponThumbnail.ButtonState.EquipSlot;

		}
	}
}
