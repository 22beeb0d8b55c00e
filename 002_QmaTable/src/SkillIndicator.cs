/*
 * Marker that hides itself at start and can be placed above a target object, then shown or hidden
 * on request.
 */
using UnityEngine;

public class SkillIndicator : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    // Use this for initialization
    private void Start()
    {
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void SetTargetObject(GameObject go)
    {
        // Starts at the object's origin and raises the height to the highest top of any skinned
        // mesh bounds, so the marker sits above the model. The x and z values stay at the origin.
        SkinnedMeshRenderer[] array = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        Vector3 localobjpos = go.transform.position;
        foreach (SkinnedMeshRenderer renderer in array)
        {
            Bounds bounds = renderer.bounds;
            float yMax = bounds.max.y;
            if (localobjpos.y < yMax)
                localobjpos.y = yMax;
        }
        this.gameObject.transform.position = localobjpos;
        this.gameObject.transform.rotation = go.transform.rotation;
    }

    public void SetSkillActive(bool bActive)
    {
        this.gameObject.SetActive(bActive);
    }
}
