using UnityEngine;


[
	ExecuteInEditMode()
]
public class SyncImageToSprite2D : MonoBehaviour
{
	[
		SerializeField
	]
	private RectTransform m_srcRectTransform;

	[
		SerializeField
	]
	private SpriteRenderer m_dstSprite;

	// Use this for initialization
	void Start()
	{ }

	// Update is called once per frame
	void Update()
	{
		if( !IsReady() )
		{
			return;
		}

		// サイズを合わせる
		if( m_dstSprite.drawMode == SpriteDrawMode.Sliced )
		{
			// Treats 100 pixels as one unit. Example: a 200x100 rect gives a sprite size of 2x1.
			const float DefaultPixelsPerUnit = 0.01f;

			float width = m_srcRectTransform.rect.width;
			float height = m_srcRectTransform.rect.height;
			m_dstSprite.size = new Vector2( width, height ) * DefaultPixelsPerUnit;
		}
	}

	/// <summary>
	/// インスペクタの値検証
	/// </summary>
	/// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
	private bool IsReady()
	{
		// Unity's null check is also true for destroyed objects.
		if( null == m_srcRectTransform || null == m_dstSprite )
		{
			return false;
		}

		return true;
	}

}
