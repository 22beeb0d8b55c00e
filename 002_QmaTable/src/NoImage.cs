/*
 * Makes an invisible UI graphic that still takes part in raycasting and layout. OnPopulateMesh
 * empties the vertex buffer so no mesh is drawn. IsRaycastLocationValid accepts every point the
 * event system tests. Layout sees zero minimum and preferred sizes with no flexibility. In the
 * editor, gizmos outline the rect in green.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[AddComponentMenu("UI/NoImage", 11)]
public class NoImage : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement {
	protected NoImage () {
		useLegacyMeshGeneration = false;
	}

	protected override void OnPopulateMesh (VertexHelper vh) {
		// Leaving the helper empty means nothing renders, while the component still exists for
		// raycasts.
		vh.Clear();
	}

	private void OnDrawGizmos(){
		var rectTrans = rectTransform;

		// Corners sit symmetrically about the local origin, the pivot; w of 1 lets the matrix
		// apply translation.
		var halfSize = new Vector2 (rectTrans.rect.width * 0.5f, rectTrans.rect.height * 0.5f);
		var halfSizeInv = new Vector2 (rectTrans.rect.width * -0.5f, rectTrans.rect.height * -0.5f);

		var v = new Vector4[] {
			new Vector4 (halfSizeInv.x, halfSizeInv.y, 0f, 1f),
			new Vector4 (halfSizeInv.x, halfSize.y, 0f, 1f),
			new Vector4 (halfSize.x, halfSize.y, 0f, 1f),
			new Vector4 (halfSize.x, halfSizeInv.y, 0f, 1f)
		};
		for ( int i = 0; i < v.Length; ++i ) {
			v[i] = rectTrans.localToWorldMatrix * v[i];
		}

		// Each pair is one edge, giving 0-1, 1-2, 2-3, 3-0 and closing the outline.
		var lineIndexes = new int[] {
			0, 1, 1, 2, 2, 3, 3, 0
		};

		Gizmos.color = Color.green;
		for ( int i = 0; i < lineIndexes.Length / 2; ++i ) {
			var fromIdx = lineIndexes[i * 2];
			var toIdx = lineIndexes[i * 2 + 1];
			Gizmos.DrawLine (new Vector3(v[fromIdx].x,v[fromIdx].y,v[fromIdx].z), new Vector3(v[toIdx].x,v[toIdx].y,v[toIdx].z));
		}
	}

	public virtual float minWidth {
		get {
			return 0.0f;
		}
	}

	public virtual float preferredWidth {
		get {
			return 0.0f;
		}
	}

	public virtual float flexibleWidth {
		get {
			// A negative flexible size tells layout groups to ignore this value.
			return -1.0f;
		}
	}

	public virtual float minHeight {
		get {
			return 0.0f;
		}
	}

	public virtual float preferredHeight {
		get {
			return 0.0f;
		}
	}

	public virtual float flexibleHeight {
		get {
			return -1.0f;
		}
	}

	public virtual int layoutPriority {
		get {
			return 0;
		}
	}

	public virtual void CalculateLayoutInputHorizontal () {
	}

	public virtual void CalculateLayoutInputVertical () {
	}

	public virtual bool IsRaycastLocationValid (Vector2 screenPoint, Camera eventCamera) {
		// Every point this filter is asked about counts as a hit.
		return true;
	}
}
