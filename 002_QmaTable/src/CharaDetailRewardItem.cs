/*
 * A row of four labels (level, status, skill, story) controlled through write-only properties.
 * Each text property sets one label's content, each Enable property shows or hides that label's
 * GameObject, and Alpha fades all four together.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaDetailRewardItem : MonoBehaviour
{
	[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
	Text lvText;
	[SerializeField, ObjNullChecker.NotNull]
	Text statusText;
	[SerializeField, ObjNullChecker.NotNull]
	Text skillText;
	[SerializeField, ObjNullChecker.NotNull]
	Text storyText;
	[SerializeField, Range(0, 1)]
	float alpha = 0;

	public uint LvText
	{
		set
		{
			// For example, 12 is shown as "Lv12".
			lvText.text = "Lv" + value.ToString();
		}
	}

	public bool LvTextEnable
	{
		set
		{
			lvText.gameObject.SetActive(value);
		}
	}

	public string StatusText
	{
		set
		{
			statusText.text = value;
		}
	}

	public bool StatusTextEnable
	{
		set
		{
			statusText.gameObject.SetActive(value);
		}
	}

	public string SkillText
	{
		set
		{
			skillText.text = value;
		}
	}

	public bool SkillTextEnable
	{
		set
		{
			skillText.gameObject.SetActive(value);
		}
	}

	public string StoryText
	{
		set
		{
			storyText.text = value;
		}
	}

	public bool StoryTextEnable
	{
		set
		{
			storyText.gameObject.SetActive(value);
		}
	}

	public float Alpha
	{
		set
		{
			alpha = value;
			updateAlpha(alpha);
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// Keeps each label's own RGB and replaces only the alpha, so with 0.5 every label is drawn
	/// half transparent in its original colour.
	/// </summary>
	void updateAlpha(float _alpha)
	{
		lvText.color = new Color(lvText.color.r, lvText.color.g, lvText.color.b, _alpha);
		statusText.color = new Color(statusText.color.r, statusText.color.g, statusText.color.b, _alpha);
		skillText.color = new Color(skillText.color.r, skillText.color.g, skillText.color.b, _alpha);
		storyText.color = new Color(storyText.color.r, storyText.color.g, storyText.color.b, _alpha);
	}
}
