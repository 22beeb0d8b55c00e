using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// サークル選択ボタン
/// </summary>
public class CircleSelectButton : MonoBehaviour
{
	[SerializeField]
	/// <summary> サークル名 </summary>
	private Text m_textName;

	[SerializeField]
	/// <summary> サークル解説 </summary>
	private Text m_textExplain;

	[SerializeField]
	/// <summary> サークルマーク </summary>
	private Image m_imageEmblem;

	[SerializeField]
	/// <summary> ボタン </summary>
	private Button m_button;

	
	/// <summary>
	/// Write-only setters push text straight into the serialized labels, which must be assigned.
	/// </summary>
	public string circleName
	{
		set
		{
			m_textName.text = value;
		}
	}

	public string circleExplain
	{
		set
		{
			m_textExplain.text = value;
		}
	}

	/// <summary>
	/// Emblem and button are exposed so callers set the sprite and click handlers.
	/// </summary>
	public Image imageEmblem
	{
		get
		{
			return m_imageEmblem;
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
