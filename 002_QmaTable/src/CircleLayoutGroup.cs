/*
 * Places each child RectTransform evenly on a circle of the given radius and recalculates during
 * the vertical layout pass and after animated properties change. With lookAt on, each child's up
 * axis points toward the centre; with it off, each child stays upright.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CircleLayoutGroup : UIBehaviour, ILayoutGroup, ILayoutController
{
	public float offsetAngle;
	public bool lookAt;
	public float radius = 100;

	public void SetLayoutHorizontal(){
	}
		
	public void SetLayoutVertical(){
		calc();
	}

	private void calc(){
		int num = this.gameObject.transform.childCount;
		float angle = 360.0f / num;

		for(int i = 0; i < num; i++ ){
			RectTransform childTragetRect = this.transform.GetChild(i) as RectTransform;
	
			// With offsetAngle 0 and four children, the first sits at the top and the rest follow
			// clockwise at right, bottom and left. For example, i = 1 gives angle2 = 0 and a
			// position of (radius, 0).
			float angle2 = angle * i + offsetAngle - 90.0f;
			float angle3 = -1 * (float)(angle2);

			float r1 = Mathf.Cos((float)(angle3 * Mathf.Deg2Rad));
			float r2 = Mathf.Sin((float)(angle3 * Mathf.Deg2Rad));

			Vector3 pos = radius * new Vector2(r1, r2) ;

			childTragetRect.anchoredPosition = pos;
			if (lookAt)
				childTragetRect.localRotation = Quaternion.AngleAxis(90.0f - angle2, Vector3.forward);
			else
				childTragetRect.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);

		}
	}

	protected override void OnDidApplyAnimationProperties ()
	{
		base.OnDidApplyAnimationProperties ();
		calc ();
	}
}
