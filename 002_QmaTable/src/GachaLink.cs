/*
 * Shows a named button that, while displayed, plays a sound and moves to the WorldMap scene with
 * an openList flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class GachaLink : MonoBehaviour
{
	[SerializeField]
	[ObjNullChecker.NotNull]
	public Button m_button = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	public TextMeshProUGUI m_textName = null;

	public void SetInfo(string str)
	{
		m_textName.text = str;
	}
	public Button GetButton()
	{
		return m_button;
	}

	public void SetDisp(bool flag)
	{
		gameObject.SetActive(flag);

		if (flag == true)
		{
			// Removing all listeners first means repeated SetDisp(true) leaves exactly one
			// handler; hiding leaves listeners untouched.
			m_button.onClick.RemoveAllListeners();
			m_button.onClick.AddListener
			(delegate ()
			{
				string scene_name = string.Empty;
				object param = null;
				{
					// The target scene receives a Hashtable whose "openList" key is true.
					Hashtable tbl = new Hashtable();
					tbl.Add("openList", true);
					param = tbl;
				}
				scene_name = "WorldMap";
				SoundPlayer.PlaySe("SD_MODE_SELECT");

				// trans page
				if (MyPage.instance != null)
				{
					MyPage.instance.TransitScene(scene_name, param);
				}

			});
		}
	}


	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{

	}

	void Exit()
	{

	}
}
