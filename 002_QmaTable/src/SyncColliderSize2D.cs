/*
 * Resizes the BoxCollider2D to the RectTransform's rect in each LateUpdate and shifts its offset
 * by the pivot, so the box covers the rect.
 */
using UnityEngine;

[
	RequireComponent(typeof(RectTransform)),
	RequireComponent(typeof(BoxCollider2D))
]
/// <summary>
/// RectTransformとサイズをあわせる。
/// </summary>
public class SyncColliderSize2D : MonoBehaviour
{
	private RectTransform _rectTransform;
	private BoxCollider2D _boxCollider;

	private void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		_boxCollider = GetComponent<BoxCollider2D>();
	}

	// Update is called once per frame
	void LateUpdate()
	{
		_boxCollider.size = new Vector2(
			_rectTransform.rect.width,
			_rectTransform.rect.height
       	);

		Vector2 pivot = _rectTransform.pivot;
		// Example: a 100x50 rect with pivot (0,0) gives revisePivot (-0.5,-0.5) and offset
		// (50,25); pivot (0.5,0.5) gives zero offset.
		Vector2 revisePivot = new Vector2(pivot.x - 0.5f, pivot.y - 0.5f);

		Vector2 boxColliderOffset = new Vector2(
			_boxCollider.size.x * -revisePivot.x,
			_boxCollider.size.y * -revisePivot.y
       	);

		_boxCollider.offset = boxColliderOffset;
	}
}
