/*
 * Holds only a reference Transform and three sync flags, with no behaviour here.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SyncTransform : MonoBehaviour
{
	public Transform refer;

	public bool enablePosition;
	public bool enableRotate;
	public bool enableLocalScale;
}
