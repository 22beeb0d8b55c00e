/*
 * Exercises the game's dialog on the engine with no scene loaded. OpenDialog builds a
 * DialogManager holding the dialog prefab, creates a dialog under it and shows it. Each test sets
 * texts or buttons, clicks through them and waits for the dialog object to be destroyed. Clicks
 * are delivered straight to the button's OnPointerClick.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Core
{
	public class DialogTests : EngineTest
	{
		public DialogTests() => Strings("DIALOG_OK", "OK", "DIALOG_YES", "Yes", "DIALOG_NO", "No", "DIALOG_TITLE_CAUTION", "Caution");

		/// <summary>
		/// Hides the base Click and sends a pointer click built with a null event system, so only
		/// the button's own click handler runs.
		/// </summary>
		static new void Click(Button b) => b.OnPointerClick(new PointerEventData(null));

		static Dialog OpenDialog()
		{
			var manager = new GameObject("DialogManager").AddComponent<DialogManager>();
			Set(manager, "m_prefabDialog", EngineLoop.LoadAsset("Assets/Prefabs/Dialog.prefab", typeof(Dialog)));
			var dialog = Dialog.CreateWithoutCanvas();
			// CreateWithoutCanvas must find the manager just built and parent the new dialog to
			// it.
			Assert.Same(manager.transform, dialog.transform.parent);
			dialog.gameObject.SetActive(true);
			return dialog;
		}

		[Fact]
		public void Ok_SetsTexts_ClickRunsTheActionAndClosesTheDialog()
		{
			var dialog = OpenDialog();
			dialog.SetTitle(Dialog.Title.Caution);
			dialog.SetMessage("Really?");
			int clicks = 0;
			var ok = dialog.AddButtonSetOK(() => clicks++);
			Assert.Equal("Caution", Get<TextMeshProUGUI>(dialog, "m_title").text);
			Assert.Equal("Really?", Get<TextMeshProUGUI>(dialog, "m_message").text);
			Assert.True(Get<TextMeshProUGUI>(dialog, "m_message").gameObject.activeSelf);
			Assert.Equal("Really?", Get<Text>(dialog, "m_messageNormalText").text);
			Assert.Equal("OK", ok.GetComponentInChildren<TextMeshProUGUI>().text);
			Assert.True(Get<GameObject>(dialog, "m_buttonRoot").activeSelf);
			Assert.False(Get<Button>(dialog, "m_buttonClose").gameObject.activeSelf);
			EngineLoop.Run(2);
			Assert.True(Get<Animator>(dialog, "m_animator").GetBool("in"));
			// Unity's overloaded == makes a destroyed object equal null, so this check and the
			// later ones test destruction, not the reference.
			Assert.True(dialog != null);
			Click(ok);
			Assert.Equal(1, clicks);
			Assert.True(dialog.IsSelected());
			Assert.Equal("OK", dialog.GetSelectedButton());
			Assert.True(EngineLoop.RunUntil(() => dialog == null, 10));
			Assert.True(ok == null);
		}

		[Fact]
		public void YesNo_CloseButtonSelectsNo_AndTheCheckBoxGatesYes()
		{
			var dialog = OpenDialog();
			var log = new List<string>();
			var buttons = dialog.AddButtonSetYesNo(() => log.Add("yes"), () => log.Add("no"));
			Assert.Equal(new[] { "No", "Yes" }, buttons.ConvertAll(b => b.GetComponentInChildren<TextMeshProUGUI>().text));
			var close = Get<Button>(dialog, "m_buttonClose");
			Assert.True(close.gameObject.activeSelf);
			dialog.SetActiveCheckBox(new List<Button> { buttons[1] }, "I agree");
			Assert.Equal("I agree", Get<TextMeshProUGUI>(dialog, "m_textCheck").text);
			Click(buttons[1]);
			// Yes is gated by the unticked check box, so its action does not run.
			Assert.Empty(log);
			Click(Get<Button>(dialog, "m_toggleCheck"));
			Assert.True(Get<GameObject>(dialog, "m_toggleCheckMark").activeSelf);
			Assert.True(buttons[1].interactable);
			Click(close);
			// The close button selects No and runs the No action.
			Assert.Equal(new[] { "no" }, log);
			Assert.Equal("No", dialog.selectedButton);
			Assert.True(EngineLoop.RunUntil(() => dialog == null, 10));
		}

		[Fact]
		public void DialogAllDelete_ClosesEveryOpenDialog()
		{
			var a = OpenDialog();
			// A second dialog made through Dialog.Create, so the delete is seen to reach more than
			// the first dialog.
			var b = Dialog.Create(null);
			b.gameObject.SetActive(true);
			EngineLoop.Frame();
			DialogManager.Instance.DialogAllDelete();
			Assert.True(EngineLoop.RunUntil(() => a == null && b == null, 10));
		}
	}
}
