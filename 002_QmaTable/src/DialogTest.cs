/*
 * Drives dialogs and popup messages from the keyboard and an IMGUI button. Space toggles one held
 * dialog: if none is held, it builds one whose buttons spawn colored popups, put a popup on
 * ScreenInfo, or open a titled dialog; otherwise it exits the held one. P spawns a green popup, O
 * replays the assigned popup message, and the GUI button asks DialogManager to delete every
 * dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogTest : MonoBehaviour
{
	/// <summary>
	/// Map背景
	/// </summary>
	public Canvas m_canvas;
	/// <summary>
	/// Held dialog: Space checks it for null to choose between creating and exiting, and
	/// CreateTitle replaces it with a new one.
	/// </summary>
	private Dialog m_dialog;
	public PopupMessage m_popupMsg;

	public Transform m_screenInfoPopupPos;

	void Start()
	{
	}

	private void Update()
	{
		if(Input.GetKeyUp(KeyCode.Space))
		{
			// ダイアログ削除
			if (null == m_dialog)
			{
				List<Button> checkBtnList = new List<Button>();

				// Dialogを採取する
				m_dialog = Dialog.Create(this.gameObject);

				// ボタン追加
				m_dialog.AddButton("赤", () =>
				{
					CreatePopup(PopupMessage.Color.Red);
				});
				m_dialog.AddButton("青", () =>
				{
					CreatePopup(PopupMessage.Color.Blue);
				});
				m_dialog.AddButton("緑", () =>
				{
					CreatePopup(PopupMessage.Color.Green);
				});
				m_dialog.AddButton("ScreenInfoに作成", () =>
				{
					PopupMessage msg = ScreenInfo.CreatePopupMessage();
					msg.SetMessage("ScreenInfoに作った");
					msg.SetColor(PopupMessage.Color.Red);
					msg.SetDispTime(5.0f);
					msg.transform.position = m_screenInfoPopupPos.position;
				});
				// Only this button and the next are collected into checkBtnList, so they are the
				// ones passed to SetActiveCheckBox below.
				checkBtnList.Add(m_dialog.AddButton("警", () =>
				{
					CreateTitle(Dialog.Title.Caution);
				}));
				checkBtnList.Add(m_dialog.AddButton("確", () =>
				{
					CreateTitle(Dialog.Title.Confirm);
				}));
				m_dialog.AddButton("結", () =>
				{
					CreateTitle(Dialog.Title.Result);
				});

				// チェック
				m_dialog.SetActiveCheckBox(checkBtnList, "チェックを入れてね！");
			}
			else
			{
				m_dialog.Exit();
			}
		}

		if (Input.GetKeyUp(KeyCode.P))
		{
			CreatePopup(PopupMessage.Color.Green);
		}

		if (Input.GetKeyUp(KeyCode.O))
		{
			m_popupMsg.Play();
		}
	}

	private void CreateTitle(Dialog.Title title)
	{
		// ダイアログ削除
		if (m_dialog)
		{
			m_dialog.Exit();
		}

		m_dialog = Dialog.CreateWithoutCanvas();
		m_dialog.SetTitle(Dialog.Title.Caution);
		m_dialog.SetTitle(Dialog.Title.Confirm);
		m_dialog.SetTitle(Dialog.Title.Result);
	}

	private void CreatePopup(PopupMessage.Color color)
	{
		// Each call creates a new popup under m_canvas with a random display time of 0.1 to 2.0
		// seconds. It then shifts the popup by one random amount on all three axes, so a draw of
		// -20 moves it by (-20, -20, -20).
		PopupMessage msg = PopupMessage.Create(m_canvas.transform);
		msg.SetMessage("コインを入れて下さい");
		msg.SetDispTime(Random.Range(0.1f, 2.0f));
		msg.SetColor(color);
		msg.transform.position += Vector3.one * Random.Range(-50.0f, 50.0f);
	}

	private void OnGUI()
	{
		if(GUILayout.Button("ダイアログ全部殺す"))
		{
			DialogManager.Instance.DialogAllDelete();
		}
	}
}
