/*
 * Exposes one read-only Inspector colour, gray by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class Wanted_Acquired :MonoBehaviour
{
	[SerializeField]
	private Color AcquiredColor_ = Color.gray;

	public Color Color_
	{
		get
		{
			return AcquiredColor_;
		}
	}
}
