/*
 * Each frame, even in edit mode, sets the material color RGBA from local position xyz and scale x.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIColorAnim : MonoBehaviour
{
	[SerializeField]
	Material target_mat_;

	void Update()
	{
		if( target_mat_ != null ) {
			target_mat_.color = new Color( transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, transform.localScale.x );
		}
	}
}
