/*
 * Places the object at one of two local positions chosen by the type field, on Start and on each
 * inspector change; values outside the enum fall back to UI.
 */
using UnityEngine;

[ExecuteInEditMode]
/// <summary>
/// Camera用。位置設定用イーブントを持ってきた
/// </summary>
public class SetCamPos : MonoBehaviour {

	[SerializeField]
	private Type type;

	public enum Type
	{
		UI,
		UI3D,
	}




	private Vector3[] poslist = {new Vector3(0,0,0),new Vector3(500,0,0)};

	void Start () {
		gameObject.transform.localPosition = poslist [(int)type];
	}

	void OnValidate()
	{
		if(type != Type.UI && type != Type.UI3D)	type= Type.UI;
		gameObject.transform.localPosition = poslist [(int)type];
	}

}
