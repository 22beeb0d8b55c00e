/*
 * Exposes a dungeon entry's name and description as write-only text setters, and hands out its
 * image and button so callers can set the sprite and attach click handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class DungeonButton : MonoBehaviour
{
	[SerializeField]
	private Text m_textName;

	[SerializeField]
	private Text m_textExplain;

	[SerializeField]
	private Image m_imageDungeon;

	[SerializeField]
	private Button m_button;

	public string dungeonName
	{
		set
		{
			m_textName.text = value;
		}
	}

	public string dungeonExplain
	{
		set
		{
			m_textExplain.text = value;
		}
	}

	public Image dungeonImage
	{
		get
		{
			return m_imageDungeon;
		}
	}

	public Button button
	{
		get
		{
			return m_button;
		}
	}
}
