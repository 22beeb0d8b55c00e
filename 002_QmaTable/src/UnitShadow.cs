/*
 * In each LateUpdate, places this shadow under the character at the hip's X and Z and the
 * character root's Y. It can restore the local rotation captured in Awake. The hip is found lazily
 * by a recursive search for a child named Hip, and nothing moves while either transform is missing
 * or IgnoreAdjustPosition is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitShadow : MonoBehaviour
{
    public Transform objChara;
    public Transform objHip;

    public bool ignoreRotate;

    private bool ignoreAdjustPosition;

    public bool IgnoreAdjustPosition
    {
        set { ignoreAdjustPosition = value; }
    }

    private Quaternion originalRotate = Quaternion.identity;

    void Awake()
    {
        originalRotate = this.transform.localRotation;
    }

    void LateUpdate()
    {
        if (objChara == null)
        {
            return;
        }

        if (objHip == null)
        {
            objHip = Utils.TransformFindChildRecursive(objChara.transform, "Hip");
        }
        if (objHip == null)
        {
            return;
        }

        if (ignoreAdjustPosition)
        {
            return;
        }

        this.transform.position = new Vector3(objHip.position.x, objChara.position.y, objHip.position.z);

        if (ignoreRotate)
        {
            this.transform.rotation = originalRotate;
        }
    }
}
