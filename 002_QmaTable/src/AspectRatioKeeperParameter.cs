/*
 * Holds the two limit aspect ratios as width and height pairs, the offsets that split spare space
 * between opposite bars, and the canvas reference height. The manager loads this asset from
 * Resources by name.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class AspectRatioKeeperParameter : ScriptableObject
{
	[SerializeField]
	private float	m_Ratio1W = 9.0f;
	[SerializeField]
	private float	m_Ratio1H = 16.0f;

	[SerializeField]
	private float	m_Ratio2W = 3.0f;
	[SerializeField]
	private float	m_Ratio2H = 4.0f;

	[SerializeField,Range(0.0f,1.0f)]
	private float	m_OffsetX = 0.5f;
	[SerializeField,Range(0.0f,1.0f)]
	private float	m_OffsetY = 0.5f;

	[SerializeField]
	private UInt32	m_Height = 1920;


	private float	m_Ratio1;
	private float	m_Ratio2;


	public float ratio1W	{ get { return m_Ratio1W; } }
	public float ratio1H	{ get { return m_Ratio1H; } }

	public float ratio2W	{ get { return m_Ratio2W; } }
	public float ratio2H	{ get { return m_Ratio2H; } }

	public float offsetX	{ get { return m_OffsetX; } }
	public float offsetY	{ get { return m_OffsetY; } }

	public float ratio1		{ get { return m_Ratio1; } }
	public float ratio2		{ get { return m_Ratio2; } }
	public UInt32 height	{ get { return m_Height; } }

    private void OnEnable()
	{
		// Derived once on enable; for example, the defaults give 9 / 16 = 0.5625 and 3 / 4 = 0.75.
		m_Ratio1 = m_Ratio1W / m_Ratio1H;
		m_Ratio2 = m_Ratio2W / m_Ratio2H;
	}

	public override int GetHashCode()
	{
		// The manager compares this sum to notice edits; m_Height is not part of it, so changing
		// only the height does not trigger a recalculation.
		int	temp = 7;

		temp += 31 * m_Ratio1W.GetHashCode();
		temp += 31 * m_Ratio1H.GetHashCode();

		temp += 31 * m_Ratio2W.GetHashCode();
		temp += 31 * m_Ratio2H.GetHashCode();
		
		temp += 31 * m_OffsetX.GetHashCode();
		temp += 31 * m_OffsetY.GetHashCode();

		return temp;
	}
}
