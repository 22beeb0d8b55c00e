/*
 * Shows one button per age bracket passed in as the scene argument, asks for confirmation, and
 * returns the chosen bracket. Start reads the argument dictionary, sorts it by age, clones a
 * hidden template for each entry and wires each button to OnTapButton. A Yes in the dialog stores
 * the choice and calls Exit, which hands a copy back through userData.sceneReturn.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.UI;
using static Master;
using GameObjectExtensions;

public class CheckAge : MyPageSceneBase
{
	// マスタデータ情報
	public class ButtonInfo
	{
		public int Age = 0;
		public string Title = string.Empty;
		public string Info = string.Empty;
	}

	/// <summary>
	/// ゲームオブジェクト
	/// </summary>
	[SerializeField, ObjNullChecker.NotNull, Header("GameObject")]
	private TextMeshProUGUI infomation;
	[SerializeField, ObjNullChecker.NotNull]
	private TextMeshProUGUI attention;
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject buttonRoot;
	[SerializeField, ObjNullChecker.NotNull]
	private GameObject cloneObject;

	/// <summary>
	/// Stays null until a choice is confirmed, so leaving without one returns null.
	/// </summary>
	private ButtonInfo decideInfo = null;

	public override void Exit()
	{
		ButtonInfo info = null;
		if (decideInfo != null)
		{
			// The caller receives a fresh copy, not the instance captured by the button listeners.
			info = new ButtonInfo();
			info.Age = decideInfo.Age;
			info.Title = decideInfo.Title;
			info.Info = decideInfo.Info;
		}
		userData.sceneReturn = info;
		base.Exit();
	}

	void Awake()
	{
		base.Awake();
	}

	protected override IEnumerator Start()
	{
		cloneObject.SetActive(false);
		decideInfo = null;

		List<ButtonInfo> infoList = new List<ButtonInfo>();
		Dictionary<string, object> sceneArg = userData.sceneArg as Dictionary<string, object>;
		if (sceneArg != null)
		{
			foreach (string key in sceneArg.Keys)
			{
				// Each key must parse as an int, and each value must be a dictionary with title
				// and description entries. Appending string.Empty turns a null value into an empty
				// string.
				Dictionary<string, object> value = sceneArg[key] as Dictionary<string, object>;
				int age = int.Parse(key);
				string title = value["title"] + string.Empty;
				string description = value["description"] + string.Empty;

				ButtonInfo info = new ButtonInfo();
				info.Age = age;
				info.Title = title;
				info.Info = description;
				infoList.Add(info);
			}
		}

		// Sorted by ascending age, so buttons appear youngest bracket first.
		infoList.Sort((l, r) => {
			if(l.Age < r.Age) { return -1; }
			if (l.Age > r.Age) { return 1; }
			return 0; });

		for (int i = 0; i < infoList.Count; ++i)
		{
			var info = infoList[i];
			// The template is hidden and each clone is made active, so only the generated buttons
			// show.
			var clone = UnityEngine.Object.Instantiate(cloneObject, buttonRoot.transform);
			clone.name = clone.transform.name = cloneObject.name;
			clone.SetActive(true);

			var buttonObject = clone.FindChildRecursively("Button");
			var button = buttonObject.GetComponent<Button>();
			TextMeshProUGUI title = buttonObject.FindChildRecursively("Title").GetComponent<TextMeshProUGUI>();
			TextMeshProUGUI info_txt = buttonObject.FindChildRecursively("Info").GetComponent<TextMeshProUGUI>();
			title.text = info.Title;
			info_txt.text = info.Info;
			// info is declared inside the loop, so each listener captures its own entry.
			button.onClick.AddListener(() => OnTapButton(info));
		}

		infomation.text = StringAccessor.Get("CHECK_AGE_INFOMATION");

		attention.text = StringAccessor.Get("CHECK_AGE_ATTENTION");

		yield return base.Start();
	}

	private void OnTapButton(ButtonInfo _info)
	{
		if(_info == null) { return; }

		string description = _info.Title + "(" + _info.Info + ")";
		string message = StringAccessor.GetFormat("CHECK_AGE_MESSAGE", description);

		Dialog dialog = Dialog.CreateWithoutCanvas();
		dialog.SetTitle(StringAccessor.Get("CHECK_AGE_TITLE"));
		dialog.SetMessage(message);
		// Only Yes acts; No has no callback here, so the scene stays open for another pick.
		dialog.AddButtonSetYesNo(() =>
		{
			decideInfo = _info;
			Exit();
		}
		, null);
	}

}
