/*
 * Spawns a looping effect prefab under a parent that stays until Destroy is called. Start records
 * the child particle systems and picks the exit type, so Destroy can let the particles finish
 * before the object is removed.
 */
using UnityEngine;

public class GameEffectLoop : MonoBehaviour
{
    public enum ExitType
    {
        Normal,
        Particle
    }

    private ExitType m_exitType;
    private ParticleSystem[] m_particles;

    /// <summary>
    /// Start assigns the exit type, replacing any value set on this property before Start runs.
    /// </summary>
    public ExitType exitType { get { return m_exitType; } set { m_exitType = value; } }

    public static GameEffectLoop CreateSingle(string name, Transform parent, Transform srt)
    {
        // Unlike GameEffect, the name is always placed under Effect/ with .prefab appended. The
        // method returns null when loading fails.
        GameObject prefab = AbUtil.CreateResourceDefault<GameObject>("Effect/" + name + ".prefab");
        if (prefab == null) return null;

        GameObject createObj = GameObject.Instantiate(prefab) as GameObject;
        GameEffectLoop cmp = createObj.AddComponent<GameEffectLoop>();
        cmp.gameObject.transform.SetParent(parent, false);

        if (srt != null)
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

    public void Destroy()
    {
        float maxDuration = 0.0f;
        // In Particle mode, every child particle system is stopped and destruction waits for the
        // longest main.duration. For example, durations of 0.5 and 2 seconds mean the object is
        // removed 2 seconds later. In Normal mode it is removed at once.
        if (m_exitType == ExitType.Particle)
        {
            foreach (var particle in m_particles)
            {
                particle.Stop();
                maxDuration = Mathf.Max(maxDuration, particle.main.duration);
            }
        }
        GameObject.Destroy(gameObject, maxDuration);
    }

    public void StopParticles()
    {
        float maxDuration = 0.0f;
        // Stops every child particle system but leaves the object alive. m_particles is filled in
        // Start, so this needs Start to have run.
        foreach (var particle in m_particles)
        {
            particle.Stop();
            maxDuration = Mathf.Max(maxDuration, particle.main.duration);
        }
    }

    private void Start()
    {
        // Collects the child particle systems once; Destroy and StopParticles reuse this array.
        m_particles = GetComponentsInChildren<ParticleSystem>();
        if (m_particles != null)
        {
            m_exitType = ExitType.Particle;
        }
        else
        {
            m_exitType = ExitType.Normal;
            GameObject.Destroy(gameObject, 1);
        }
    }
}
