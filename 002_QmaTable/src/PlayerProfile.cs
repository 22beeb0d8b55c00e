/*
 * Shows a player profile popup, either the local player's or the one named by the scene argument,
 * and lets the local player edit the name and a short comment. Start decides ownership, wires the
 * buttons and input field, blanks every label with clear() and requests the profile;
 * getProfileCallback then fills the labels from the response. Comment edits are trimmed by
 * checkText both when editing ends and before the confirmation dialog, then sent with
 * SetUserComment, and setUserNameCallback handles the server verdict. Update re-checks every frame
 * whether the send button may be pressed, comparing the field with the cached comment.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;
using static Master;
using TMPro;

public class PlayerProfile : MyPageSceneBase
{
	/// <summary>
	/// Maximum number of characters checkText keeps, applied both on end of edit and again just
	/// before the comment is sent.
	/// </summary>
	[SerializeField]
	private int limitInputCount = 20;

	// お名前.
	[SerializeField, NotNull]
	private Text name;
	// ちから、らんく.
	[SerializeField, NotNull]
	private TextMeshProUGUI totalPower;
	[SerializeField, NotNull]
	private TextMeshProUGUI totalPowerRank;
	// AC連動.
	[SerializeField, NotNull]
	private TextMeshProUGUI acLinkage;
	// ひとこと.
	[SerializeField, NotNull]
	private TextMeshProUGUI messageUpdate;
	[SerializeField, NotNull]
	private TextMeshProUGUI totalCorrect;
	// アニゲ.
	[SerializeField, NotNull]
	private TextMeshProUGUI anigeCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI sportsCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI geinouCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI lifestyleCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI shakaiCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI bunkeiCorrect;
	[SerializeField, NotNull]
	private TextMeshProUGUI rikeiCorrect;
	// レベル.
	[SerializeField, NotNull]
	private TextMeshProUGUI totalCharaLevel;
	[SerializeField, NotNull]
	private TextMeshProUGUI totalCharaLevelRank;
	// マルチ.
	[SerializeField, NotNull]
	private TextMeshProUGUI multiClearCount;
	[SerializeField, NotNull]
	private TextMeshProUGUI multiClearCountRank;
	// アイテム.
	[SerializeField, NotNull]
	private TextMeshProUGUI customizeItemCount;
	[SerializeField, NotNull]
	private TextMeshProUGUI customizeItemCountRank;
	// 撃破数.
	[SerializeField, NotNull]
	private TextMeshProUGUI mvp;
	[SerializeField, NotNull]
	private TextMeshProUGUI mvpRank;
	// 最後のボスダンジョン.
	[SerializeField, NotNull]
	private TextMeshProUGUI floor;
	// 総所持マジカ.
	[SerializeField, NotNull]
	private TextMeshProUGUI totalMagica;
	// ログイン日数.
	[SerializeField, NotNull]
	private TextMeshProUGUI loginCount;

	/// ひとことカスタム.
	[SerializeField, NotNull]
	private InputField messageInput;
	/// お名前変更ボタン.
	[SerializeField, NotNull]
	private Button nameChangeButton;
	/// 決定ボタン.
	[SerializeField, NotNull]
	private Button profileUpdateButton;
	/// とじるボタン.
	[SerializeField, NotNull]
	private Button closeButton;

	private static UnityEngine.Events.UnityAction clu;

	/// 全部消す.
	private void clear()
	{
		// Placeholder dashes stay visible until the response arrives, and stay for good on any
		// section the response lacks, because getProfileCallback only overwrites sections it
		// finds.
		name.text = "----";

		totalPower.text = "----";
		totalPowerRank.text = "(----位)";

		acLinkage.text = "----";

		messageUpdate.text = "----";

		totalCorrect.text = "----";
		anigeCorrect.text = "----";
		sportsCorrect.text = "----";
		geinouCorrect.text = "----";
		lifestyleCorrect.text = "----";
		shakaiCorrect.text = "----";
		bunkeiCorrect.text = "----";
		rikeiCorrect.text = "----";

		totalCharaLevel.text = "----";
		totalCharaLevelRank.text = "(----位)";

		multiClearCount.text = "----";
		multiClearCountRank.text = "(----位)";

		customizeItemCount.text = "----";
		customizeItemCountRank.text = "(----位)";

		mvp.text = "----";
		mvpRank.text = "(----位)";

		floor.text = "----";

		totalMagica.text = "----";

		loginCount.text = "----";
	}

	/// 初期レイヤーを設定
	private void Awake()
	{
		base.Awake();

		// シーン切り替わった時にpopupを消さない.
		LeaveParentDisp = true;
	}

	/// リクエストでJsonGetしてUI表示するだけ.
	protected override IEnumerator Start()
	{
		// 自分のかどうかのbool.
		bool bMine = true;
		// With no scene argument the profile is the local player's own and bMine stays true.
		string playerId = QmaRequest.Instance.PlayerId;

		var sceneArg = userData.sceneArg as Hashtable;
		// Concatenating with string.Empty turns the boxed id into text so it compares with the
		// local id as a string, e.g. an int 12345 argument against local "12345" gives bMine true.
		if (sceneArg != null && sceneArg.ContainsKey("playerId"))
		{
			bMine = sceneArg["playerId"] + string.Empty == playerId;
			playerId = sceneArg["playerId"] + string.Empty;
		}

		// The name-change and send buttons are hidden through their parent objects when viewing
		// another player.
		nameChangeButton.transform.parent.gameObject.SetActive(bMine);
		profileUpdateButton.transform.parent.gameObject.SetActive(bMine);

		//-----ボタン登録.
		closeButton.onClick.AddListener(() =>
		{
			SoundPlayer.PlaySe("SD_TEACHER2");
			Exit();
		});
		nameChangeButton.onClick.AddListener(onTapNameChansgeButton);
		profileUpdateButton.onClick.AddListener(onTapProfileUpdateButton);

		// コメント更新の入力確定コールバックを登録.
		messageInput.onEndEdit.AddListener(onEndEdit);

		// Another player's comment is read-only and its placeholder text is blanked so no input
		// prompt appears.
		messageInput.interactable = bMine;
		if (null != messageInput.placeholder && !bMine)
		{
			messageInput.placeholder.GetComponent<Text>().text = string.Empty;
		}

		// bMine is passed as request user data and comes back through _parameter.UserData in
		// getProfileCallback; the last lambda closes the popup when the request fails.
		clear();
		GameRequest.User.GetProfile(
			playerId, 
			getProfileCallback,
			bMine,
			(_parameter) => { Exit(); }
		);

		return base.Start();
	}

	/// getProfileコールバック.
	private void getProfileCallback(RequestParameter _parameter)
	{
		// An error response shows a dialog whose OK closes the profile, leaving the dashes from
		// clear() until then.
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			Dialog error = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			error.AddButtonSetOK(Exit);
			return;
		}

		bool bMine = (bool)_parameter.UserData;
		var response = _parameter.Response;
		// Only a dictionary "result" is read; anything else leaves every label at its dashes.
		if (response.ContainsKey("result") &&
			response["result"] is System.Collections.IDictionary)
		{
			System.Collections.Hashtable userData = new System.Collections.Hashtable((System.Collections.IDictionary)response["result"]);

			// お名前更新
			name.text = userData["name"] + string.Empty;

			// Each stat block must be a Dictionary<string, object>; otherwise the as-cast yields
			// null and that block keeps its dashes.
			var total_power = userData["total_power"] as System.Collections.Generic.Dictionary<string, object>;
			if (total_power != null)
			{
				totalPower.text = total_power["value"] + string.Empty;

				// Ranking is parsed as uint, so the check matches only 0, shown as "(圏外)"; a rank
				// of 15 becomes "(15位)". The same pattern repeats for the other ranked stats
				// below.
				uint totalpower_rank = uint.Parse(total_power["ranking"] + string.Empty);
				totalPowerRank.text = "(" + (totalpower_rank <= 0 ? "圏外" : (totalpower_rank + "位")) + ")";
			}

			// ACリンク
			acLinkage.text = bMine
				? (int.Parse(userData["arcade"] + string.Empty) != 0 ? "ON" : "OFF")
				: "----";

			//コメント更新
			messageInput.text = userData["comment"] + string.Empty;

			// Days since the last comment update, truncated toward zero by the int cast, e.g. 2
			// days 23 hours ago gives 2.
			var diff = ServerTime.GetDateTime - System.DateTime.ParseExact(userData["last_comment_update"] + string.Empty, "yyyy-MM-dd HH:mm:ss", null);
			int intervalDay = (int)diff.TotalDays;

			messageUpdate.text = StringAccessor.GetFormat("PLAYER_PROFILE_COMMENT_UPDATE", intervalDay);

			var correct_num = userData["correct_num"] as System.Collections.Generic.Dictionary<string, object>;
			if (correct_num != null)
			{
				totalCorrect.text = correct_num["total"] + string.Empty;
				anigeCorrect.text = correct_num["anime"] + string.Empty;
				sportsCorrect.text = correct_num["sports"] + string.Empty;
				geinouCorrect.text = correct_num["geinou"] + string.Empty;
				lifestyleCorrect.text = correct_num["lifestyle"] + string.Empty;
				shakaiCorrect.text = correct_num["shakai"] + string.Empty;
				bunkeiCorrect.text = correct_num["bunkei"] + string.Empty;
				rikeiCorrect.text = correct_num["rikei"] + string.Empty;
			}

			var chara_level = userData["chara_level"] as System.Collections.Generic.Dictionary<string, object>;
			if (chara_level != null)
			{
				totalCharaLevel.text = chara_level["value"] + string.Empty;
				uint totalCharaLevel_rank = uint.Parse(chara_level["ranking"] + string.Empty);
				totalCharaLevelRank.text = "(" + (totalCharaLevel_rank <= 0 ? "圏外" : (totalCharaLevel_rank + "位")) + ")";
			}

			// The "avatar" block feeds the customize-item labels and "album" below feeds the
			// multi-clear labels.
			var avatar = userData["avatar"] as System.Collections.Generic.Dictionary<string, object>;
			if (avatar != null)
			{
				customizeItemCount.text = avatar["value"] + string.Empty;
				uint customizeItemCount_rank = uint.Parse(avatar["ranking"] + string.Empty);
				customizeItemCountRank.text = "(" + (customizeItemCount_rank <= 0 ? "圏外" : (customizeItemCount_rank + "位")) + ")";
			}

			var album = userData["album"] as System.Collections.Generic.Dictionary<string, object>;
			if (album != null)
			{
				multiClearCount.text = album["value"] + string.Empty;
				uint multiClearCount_rank = uint.Parse(album["ranking"] + string.Empty);
				multiClearCountRank.text = "(" + (multiClearCount_rank <= 0 ? "圏外" : (multiClearCount_rank + "位")) + ")";
			}

			var mvpData = userData["mvp"] as System.Collections.Generic.Dictionary<string, object>;
			if (mvpData != null)
			{
				mvp.text = mvpData["value"] + string.Empty;
				uint mvp_rank = uint.Parse(mvpData["ranking"] + string.Empty);
				mvpRank.text = "(" + (mvp_rank <= 0 ? "圏外" : (mvp_rank + "位")) + ")";
			}

			// Dungeon and quest ids are resolved through master data at Normal difficulty and
			// shown as "dungeon/floor".
			var floorData = userData["floor"] as System.Collections.Generic.Dictionary<string, object>;
			if (floorData != null)
			{
				uint dungeon_id = uint.Parse(floorData["dungeon_id"] + string.Empty);
				uint quest_id = uint.Parse(floorData["quest_id"] + string.Empty);

				var dungeon = Master.WorldDungeonAccessor.FindDungeon(dungeon_id);
				var floorSt = Master.DungeonFloorAccessor.Find(dungeon_id, quest_id, QmaEnums.DungeonDifficulty.Normal);

				floor.text = dungeon.name + "/" + floorSt.name;
			}

			// A missing key makes the Hashtable indexer return null, so the label shows only the
			// unit suffix.
			totalMagica.text = userData["magica"] + "マジカ";
			loginCount.text = userData["login"] + "日";
		}
	}

#pragma warning disable 1998
	/// ユーザー名変更(ver4.1 2018/12/11 new)
	private void onTapNameChansgeButton()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		StartCoroutine(nameInputStart());
	}

	System.Collections.IEnumerator nameInputStart()
	{
		// The NameInput back setting is forced on for this visit and restored afterwards; the
		// displayed name is reread from the user data cache once that scene ends.
		bool beforeSetting = NameInput.isBackEnable;
		NameInput.isBackEnable = true;
		yield return SceneFlowBase.co_scene("NameInput", SceneFlowBase.CoSceneOption.SceneEnd);
		name.text = ResponseCacheBase<UserDataCache>.Instance.Get().Name;
		NameInput.isBackEnable = beforeSetting;
		yield break;
	}
#pragma warning restore 1998

	/// 文字制限をかけたものをSetする。
	private void onTapProfileUpdateButton()
	{
		// An empty field does nothing, not even the sound.
		if (messageInput.text.Length <= 0) { return; }

		SoundPlayer.PlaySe("SD_MODE_SELECT");

		// 文字数制限(サーバー送信前にここで制限を行う)
		string inputText = checkText(messageInput.text, limitInputCount);
		// The field is disabled while its text is replaced and re-enabled afterwards; every place
		// in this class that rewrites the field does the same.
		messageInput.enabled = false;
		messageInput.text = inputText;
		messageInput.enabled = true;

		// 確認画面(コメントを<>のタグを削除して表示).
		string messageText = StringAccessor.GetFormat("COMMENT_INPUT_CONFIRM", Utils.SanitizingRitchText(inputText));

		// The lambda captures the trimmed inputText, so Yes sends exactly what the dialog showed
		// even if the field changes meanwhile.
		var confirmDialog = Dialog.CreateWithoutCanvas();
		confirmDialog.SetUseTextComponent(Dialog.TextComponent.Legacy);
		confirmDialog.SetTitle(StringAccessor.Get("COMMENT_INPUT_CONFIRM_TITLE"));
		confirmDialog.SetMessage(messageText);
		confirmDialog.AddButtonSetYesNo(() => { yes(inputText); });
	}

	/// <summary>
	/// The comment also travels as request user data so the callback can restore it after a
	/// rejection.
	/// </summary>
	private void yes(string _comment)
	{
		// 送信
		GameRequest.User.SetUserComment(_comment, setUserNameCallback, _comment);
	}

	/// コメント更新のコールバック.
	private void setUserNameCallback(RequestParameter _parameter)
	{
		// A transport or server error only shows an OK dialog; the field keeps the unsent text.
		bool is_error = QmaRequest.IsErrorResponse(_parameter);
		if (is_error)
		{
			var error = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			error.AddButtonSetOK(null);
			return;
		}

		var response = _parameter.Response;
		// The inner "result" code decides: 0 shows the rejected string and restores the sent
		// comment on OK, 2 reboots to the title, and any other or missing code falls through to
		// the success path.
		if (response.ContainsKey("result"))
		{
			System.Collections.Hashtable hashTable = new System.Collections.Hashtable((System.Collections.IDictionary)response["result"]);

			// リザルトが存在する場合
			if (hashTable.ContainsKey("result"))
			{
				switch (int.Parse(hashTable["result"] + string.Empty))
				{
					case 0:
						// NGワードチェックがNGだった場合
						string errorMessage = hashTable["input_string"] + string.Empty;

						// sanitize
						errorMessage = StringAccessor.GetFormat("NAME_INPUT_NG", Utils.SanitizingRitchText(errorMessage));

						var ret = Dialog.CreateWithoutCanvas();
						ret.SetUseTextComponent(Dialog.TextComponent.Legacy);
						ret.SetTitle(StringAccessor.Get("COMMENT_INPUT_CONFIRM_TITLE"));
						ret.SetMessage(errorMessage);
						ret.AddButtonSetOK(()=> { onTapNG(_parameter.UserData + string.Empty); });
						return;
					case 2:
						var error = Dialog.CreateWithoutCanvas();
						error.SetTitle("設定失敗");
						error.SetMessage("タイトルに戻ります");
						error.AddButtonSetOK(()=> { RootScene.RebootRequest(false, false, false); });
						return;
				}
			}
		}

		// 登録成功した場合
		messageInput.enabled = false;
		// On success the field shows the comment from the user data cache rather than the text
		// that was sent, and the update label is reset to 0 days.
		messageInput.text = ResponseCacheBase<UserDataCache>.Instance.Get().Comment;
		messageInput.enabled = true;

		// 更新時刻
		messageUpdate.text = StringAccessor.GetFormat("PLAYER_PROFILE_COMMENT_UPDATE", 0);
	}

	/// コメント制限時のキャンセル処理.
	private void onTapNG(string _inputComment)
	{
		// Puts the rejected comment back so the player can edit it instead of retyping.
		messageInput.enabled = false;
		messageInput.text = _inputComment;
		messageInput.enabled = true;
	}

	/// 入力確定時の文字制限.
	private void onEndEdit(string _text)
	{
		// Clearing the field restores the cached comment instead of leaving it empty.
		if (0 >= _text.Length)
		{
			_text = ResponseCacheBase<UserDataCache>.Instance.Get().Comment;
		}
		messageInput.enabled = false;

		// 入力直後の文字制限を行う
		messageInput.text = checkText(_text, limitInputCount);
		messageInput.enabled = true;
	}

	/// 文字制限、特殊文字制限.
	private string checkText(string _input, int _limitCount)
	{
		// Sanitizes with ValidateString, then copies characters one by one until the limit, e.g.
		// limit 20 with 25 characters keeps the first 20. Counting is per UTF-16 char, so a
		// surrogate pair uses two. A result made only of half-width or full-width spaces becomes
		// empty.
		string retStr = string.Empty;

		// 送る文字列はここでサニタイズ
		string inputStr = StringUtil.ValidateString(_input);

		// 文字数制限
		int count = 0;
		for (int i = 0; i < inputStr.Length; i++)
		{
			count++;
			if (count > _limitCount) { break; }
			retStr += inputStr[i];
		}

		// スペースのみの文字列
		string str_cmp = retStr.Replace(" ", "").Replace("　", "");
		if(str_cmp.Length <= 0) retStr = string.Empty;

		return retStr;
	}

	/// 更新ボタン制限.
	private void updateButton()
	{
		// Called every frame: the button works only when the field is non-empty and differs from
		// the cached comment.
		profileUpdateButton.interactable = (messageInput.text.Length > 0 && messageInput.text != ResponseCacheBase<UserDataCache>.Instance.Get().Comment);
	}

	/// ボタン有効化.
	private void Update()
	{
		updateButton();
	}
}
