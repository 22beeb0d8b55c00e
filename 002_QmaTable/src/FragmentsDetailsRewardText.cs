/*
 * Write-only wrapper over one TextMeshPro label that sets its text, toggles its GameObject and
 * changes its alpha.
 */
using UnityEngine;
using static ObjNullChecker;
using TMPro;

public class FragmentsDetailsRewardText : MonoBehaviour
{
	[Header( "GameObjects" )]
	[NotNull]
	[SerializeField]
	private TextMeshProUGUI m_text;

	public string SetText
	{
		set { this.m_text.text = value; }
	}

	public bool SetTextEnable
	{
		set { this.m_text.gameObject.SetActive( value ); }
	}

	public void SetAlfaColor( float _alfa )
	{
		// Keeps the current RGB and replaces only the alpha.
		this.m_text.color = new Color( this.m_text.color.r, this.m_text.color.g, this.m_text.color.b, _alfa );
	}

}
