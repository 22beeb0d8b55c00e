/*
 * Hands out inspector-assigned sprites by index; an index past the array end returns null instead
 * of throwing.
 */
using UnityEngine;

/// <summary>
/// ゲームプレイでのリソース管理
/// </summary>
public class GamePlayResource : MonoBehaviour
{
	[Header("プレイヤーステップアイコン")]
	[SerializeField]
	private Sprite[] m_aPlyerStepIcon = null;

	[Header("属性画像")]
	[SerializeField]
	private Sprite[] m_aEnemyAttribute = null;

	public Sprite GetPlayerStepIconImage(uint step)
	{
		if (step < m_aPlyerStepIcon.Length)
		{
			return m_aPlyerStepIcon[step];
		}
		return null;
	}

	public Sprite GetAttributeImage(QmaEnums.Emblem idAttr)
	{
		// Casting to uint makes a negative enum value very large, so it also returns null.
		if ((uint)idAttr < m_aEnemyAttribute.Length)
		{
			return m_aEnemyAttribute[(uint)idAttr];
		}
		return null;
	}
}
