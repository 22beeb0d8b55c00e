/*
 * Shows a room counter in the form "current / max". Init stores the maximum, writes the name,
 * starts the count at 1 and hides the object. CoDisp then shows it and waits for its alert or
 * normal animation to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameRoomNumber : MonoBehaviour
{
	public GameObject obj;

	[SerializeField]
	TextMeshProUGUI textName = null;
	[SerializeField]
	TextMeshProUGUI textRoomCnt = null;

	Animator animator;
	int roomMax;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void Init(string name, int _roomMax)
	{
		roomMax = _roomMax;

		textName.text = name;
		textRoomCnt.text = "1 / " + roomMax.ToString();
		gameObject.SetActive(false);
	}

	public IEnumerator CoDisp(int roomNo, bool bAlert)
	{
		// roomNo is zero-based, so roomNo 2 with roomMax 5 shows "3 / 5".
		textRoomCnt.text = (roomNo + 1).ToString() + " / " + roomMax.ToString();

		// Activating before using animator also runs Awake if the object started inactive, so
		// animator is filled before SetTrigger.
		gameObject.SetActive(true);
		if (bAlert)
		{
			animator.SetTrigger("alert");
			yield return Utils.WaitAnimEnd(animator, "alert");
		}
		else
		{
			animator.SetTrigger("normal");
			yield return Utils.WaitAnimEnd(animator, "normal");
		}
	}
}
