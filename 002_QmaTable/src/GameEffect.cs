/*
 * Spawns a one-shot effect prefab under a parent and destroys it on its own. Once state 0 of its
 * Animator has played through, the object is destroyed; without an Animator it is destroyed after
 * one second. The overloads differ only in how the transform is set after the prefab is cloned.
 */
using UnityEngine;

public class GameEffect : MonoBehaviour
{

    Animator anim;

    public static GameEffect CreateSingle(string name, Transform parent)
    {
        string path = string.Empty;

        // The pattern matches any name with at least one character before "prefab" (slashes
        // optional), and such a name is used as given; any other name becomes a path under
        // Effect/, so "Hit" loads "Effect/Hit.prefab".
        if (System.Text.RegularExpressions.Regex.IsMatch(name, "/*.prefab"))
        {
            // パス指定されている
            path = name;
        }
        else
        {
            path = "Effect/" + name + ".prefab";
        }

        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(path);
        // Returns null when the prefab cannot be loaded, and every overload passes that null on.
        if ( prefab == null )    return null;

        GameObject createObj = GameObject.Instantiate(prefab) as GameObject;
        // The component is added at run time, so the prefab does not need to carry it.
        GameEffect cmp = createObj.AddComponent<GameEffect>();
        cmp.gameObject.transform.SetParent(parent, false);

        return cmp;
    }

    public static GameEffect CreateSingle(string name, Transform parent, Vector3? srtPos, Quaternion? srtRot, Vector3? srtScale) {
        GameEffect cmp = CreateSingle(name, parent);
        if (cmp == null) {
            return null;
        }

        // Only non-null values are applied: position and rotation are world values and scale is
        // local, and any value that is left out keeps the prefab's own setting.
        if (srtPos != null) {
            cmp.gameObject.transform.position = srtPos.Value;
        }
        if (srtRot != null) {
            cmp.gameObject.transform.rotation = srtRot.Value;
        }
        if (srtScale != null) {
            cmp.gameObject.transform.localScale = srtScale.Value;
        }
        return cmp;
    }

    public static GameEffect CreateSingle(string name, Transform parent, Transform srt)
    {
        GameEffect cmp = CreateSingle(name, parent);
        if ( cmp == null )    return null;

        // A non-null srt has its world position and rotation copied, plus its local scale; a null
        // srt puts the effect at the parent's origin.
        if ( srt != null )
        {
            cmp.gameObject.transform.position = srt.position;
            cmp.gameObject.transform.rotation = srt.rotation;
            cmp.gameObject.transform.localScale = srt.localScale;
        }
        else
        {
            cmp.gameObject.transform.localPosition = Vector3.zero;
        }

        return cmp;
    }

    private void Start()
    {
        anim = GetComponentInChildren<Animator>();
        // An effect without an Animator is given a fixed lifetime of one second.
        if (anim == null) GameObject.Destroy(gameObject, 1);
    }

    private void Update()
    {
        if (anim == null) return;
        // normalizedTime passes 1 after one full play of the current state on layer 0, so a
        // looping state is also destroyed after its first cycle.
        if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
        {
            GameObject.Destroy(gameObject);
        }
    }

    private void DestroyWaitParticles()
    {
        float maxDuration = 0.0f;
        var particles = GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in particles )
        {
            particle.Stop();
            maxDuration = Mathf.Max(maxDuration, particle.main.duration);
        }
        GameObject.Destroy(gameObject, maxDuration);
    }

}
