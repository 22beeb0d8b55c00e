/*
 * Lets the player enter a name of up to eight characters, confirm it in a dialog and send it to
 * the server, and exits on success or on back. Start fills the field from the user cache and wires
 * the listeners. onEndEdit and onDecide both pass the text through checkText. The Yes button of
 * the confirmation sends the request, and setUserNameCallback reads the server's result code to
 * show a rejection dialog, force a reboot or exit. The static isBackEnable and isDispAttention are
 * read in Start, so they must be set before the scene starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using TMPro;
using static ObjNullChecker;

// 名前入力
public class NameInput : SceneFlowBase
{
	[SerializeField]
	[HeaderAttribute("GameObject")]
	[NotNull]
	private InputField inputField = null;
	[SerializeField]
	[NotNull]
	private Button decideButton = null;
	[SerializeField]
	[NotNull]
	private TextMeshProUGUI decideButtonLabel = null;
	[SerializeField]
	[NotNull]
	private TextMeshProUGUI infoText = null;
	[SerializeField]
	[NotNull]
	private GameObject attentionButtonRoot = null;
	[SerializeField]
	[NotNull]
	private Button attentionButton = null;
	[SerializeField]
	[NotNull]
	private GameObject closeButtonObject = null;
	[SerializeField]
	[NotNull]
	private Button closeButton = null;

	/// <summary>
	/// Counted in C# chars (UTF-16 code units), since checkText counts each char as one.
	/// </summary>
	private const int characterLimit = 8;
	private const string BACK_KEY_NAME_INPUT = "name_input";

	#region StaticVariables

	public static bool isBackEnable
	{
		get;
		set;
	}

	public static bool isDispAttention
	{
		get;
		set;
	}

	#endregion

	#region Functions

	void Awake()
	{

	}

	// 初期処理
	void Start()
	{
		inputField.enabled = false;
		inputField.text = ResponseCacheBase<UserDataCache>.Instance.Get().Name;
		inputField.enabled = true;
		inputField.onEndEdit.AddListener(onEndEdit);
		decideButton.onClick.AddListener(onDecide);
		attentionButton.onClick.AddListener(onTapAttention);
		closeButton.onClick.AddListener(onTapClose);
		if (isBackEnable)
		{
			closeButtonObject.SetActive(true);
			SingletonBehaviour<BackKeyManager>.Instance.Regist(BACK_KEY_NAME_INPUT, () => { doBack(); });
		}
		else
		{
			closeButtonObject.SetActive(false);
		}
		// 「注意」の下に、名前用の入力禁止文字を表示
		infoText.text = Master.StringAccessor.Get("NAME_INPUT_MOJI_CNT") + "\n" + Master.StringAccessor.Get("NAME_INPUT_INFOMATION");
		// initial state of the attentionButton
		attentionButtonRoot.SetActive(true);
		if (isDispAttention)
		{
			decideButtonLabel.text = Master.StringAccessor.Get("DIALOG_AGREE");
		}
		else
		{
			decideButtonLabel.text = Dialog.Button.Ok;
		}
	}

	// テキストを正しい状態に変換
	private string checkText(string _input, int _limitCount)
	{
		// Keeps the first _limitCount chars of the validated string. For example, with a limit of
		// 8 a 10-char input keeps its first 8 chars.
		string out_str = string.Empty;

		string tmpStr = StringUtil.ValidateString(_input);
		int srcLen = 0;
		for (int i = 0; i < tmpStr.Length; i++)
		{
			int one_char_len = 1;
			srcLen += one_char_len;
			// The count is raised before this check, so the loop breaks on the char that would be
			// number _limitCount+1.
			if(srcLen > _limitCount)
			{
				break;
			}
			out_str += tmpStr[i];
		}

		// 先頭から連続していないスペースを詰める
		// ・スペースだけならコンテンツに影響なしのため制限なし
		// ・スペースのみのデータはSaveRequoetでサーバーに弾かれるため、空文字として認識するように補正
		string tmpString = out_str.Replace(" ", string.Empty).Replace("　", string.Empty);
		if (tmpString.Length <= 0)
		{
			out_str = string.Empty;
		}

		return out_str;
	}

	// 入力終了時＝フォーカス消失時のみ
	// 日本語入力の変換中は呼び出されない
	private void onEndEdit(string _text)
	{
		inputField.enabled = false;
		inputField.text = checkText(_text, characterLimit);
		inputField.enabled = true;
	}

	// 決定
	private void onDecide()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		string validatedText = checkText(inputField.text, characterLimit);
		inputField.enabled = false;
		inputField.text = validatedText;
		inputField.enabled = true;
		//入力した名前を表示
		string m = Master.StringAccessor.GetFormat("NAME_INPUT_CONFIRM", Utils.SanitizingRitchText(validatedText));
		Dialog d = Dialog.CreateWithoutCanvas();
		d.SetUseTextComponent(Dialog.TextComponent.Legacy);
		d.SetTitle(Master.StringAccessor.Get("NAME_INPUT_CONFIRM_TITLE"));
		d.SetMessage(m);
		// The lambda captures validatedText, so Yes sends the text that was shown in the dialog
		// even if the field changes later. No has no handler.
		d.AddButtonSetYesNo(() => { yes(validatedText); }, null);
	}

	private void yes(string _name)
	{
		GameRequest.User.SetUserName(_name, setUserNameCallback);
	}

	private void setUserNameCallback(RequestParameter _parameter)
	{
		bool isError = QmaRequest.IsErrorResponse(_parameter);
		// エラー
		if (isError)
		{
			Dialog d = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			d.AddButtonSetOK();
			return;
		}
		Hashtable response = _parameter.Response;
		if (response.ContainsKey("result"))
		{
			Hashtable resulthash = new Hashtable((IDictionary)response["result"]);
			if (resulthash.ContainsKey("result"))
			{
				// The nested result is parsed from its string form. The value 0 means the input
				// was rejected and 2 means a failure that reboots to the title. Any other value,
				// or a missing "result" key, falls through to Exit as a success.
				int re = int.Parse(resulthash["result"] + string.Empty);
				switch (re)
				{
					case 0:
						{
							//ここ来るときには空白だけで名前が構成されているか、注意文字が含まれているかの2パターン
							//入力文字
							string moji = resulthash["input_string"] + string.Empty;
							string mes = Master.StringAccessor.GetFormat("NAME_INPUT_NG", Utils.SanitizingRitchText(moji));
							Dialog d = Dialog.CreateWithoutCanvas();
							d.SetUseTextComponent(Dialog.TextComponent.Legacy);
							d.SetTitle(Master.StringAccessor.Get("NAME_INPUT_CONFIRM_TITLE"));
							d.SetMessage(mes);
							// Closing the rejection dialog runs onTapNG, which clears the field
							// for a new entry.
							d.AddButtonSetOK(onTapNG);
						}
						return;
					case 2:
						Dialog d2 = Dialog.CreateWithoutCanvas();
						d2.SetTitle("設定失敗");
						d2.SetMessage("タイトルに戻ります");
						d2.AddButtonSetOK(() => { RootScene.RebootRequest(); });
						return;
				}
			}
		}
		// 成功
		Exit();
	}

	private void onTapNG()
	{
		inputField.enabled = false;
		inputField.text = string.Empty;
		inputField.enabled = true;
	}

	// 注意
	private void onTapAttention()
	{
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		Dialog d = Dialog.CreateWithoutCanvas();
		d.SetTitle(Master.StringAccessor.Get("TEXT_INPUT_ATTENTION_TITLE"));
		d.SetMessage(Master.StringAccessor.Get("TEXT_INPUT_ATTENTION"));
		d.AddButtonSetOK();
	}

	private void onTapClose()
	{
		SoundPlayer.PlaySe("SD_TEACHER2");
		doBack();
	}

	// バック
	public void doBack()
	{
		Exit();
	}


	// 更新
	void Update()
	{
		base.Update();
		// Decide is enabled only when the field has text and has lost focus, so onEndEdit has
		// already trimmed the text by the time it can be pressed.
		bool full = inputField.text.Length > 0 && !inputField.isFocused;
		decideButton.interactable = full;
	}

	/// <summary>
	/// The back key is unregistered under the same isBackEnable condition that registered it in
	/// Start.
	/// </summary>
	public override void Exit()
	{
		if (isBackEnable)
		{
			SingletonBehaviour<BackKeyManager>.Instance.Unregist(BACK_KEY_NAME_INPUT);
		}

		base.Exit();
	}
	#endregion // function
}
