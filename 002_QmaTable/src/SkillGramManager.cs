/*
 * Spawns pooled SkillGram particles that carry skill points to a chosen gauge button, counts those
 * in flight, and lets callers wait until all have landed. SetSkillGauges must be called before
 * emitting, because idxTarget indexes that array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillGramManager : MonoBehaviour
{
    #region Serialize Members
    [SerializeField]
    private Transform m_Parent;
    [SerializeField]
    private SkillGram m_SkillGramOrg;
    #endregion
    
    private Queue<SkillGram> m_Pool = new Queue<SkillGram>();

    private GameSkillGaugeButton[] m_Target;
    private int m_NumActive;

    /// <summary>
    /// Points are split into units of at most this size. For example, add 25 emits three grams
    /// carrying 10, 10 and 5.
    /// </summary>
    private uint m_SkillPerUnit = 10;

    /// <summary>
    /// Limits the gauge sound to one play per frame; LateUpdate clears it.
    /// </summary>
    bool m_bCallSe = false;

    private void LateUpdate()
    {
        m_bCallSe = false;
    }

    public void SetSkillGauges(GameSkillGaugeButton[] target)
    {
        m_Target = target;
    }

    public void EmitSkillGram(Vector3 pos_start, int idxTarget, uint add)
    {
        while (add != 0)
        {
            uint unitAdd = (add < m_SkillPerUnit ? add : m_SkillPerUnit);

            SkillGram skillGram;
            if (m_Pool.Count > 0)
            {
                skillGram = m_Pool.Dequeue();
                skillGram.gameObject.SetActive(true);
            }
            else
            {
                skillGram = Object.Instantiate<SkillGram>(m_SkillGramOrg, m_Parent);
            }
            skillGram.transform.localPosition = pos_start;
            skillGram.Setup(m_Target[idxTarget], unitAdd, SkillGramEndCallback);

            add -= unitAdd;
            ++m_NumActive;
        }

        if (!m_bCallSe)
        {
            SoundPlayer.PlaySe("SD_H_GAUGE_UP1");
            m_bCallSe = true;
        }
    }

    public bool isActiveSkillGram
    {
        get { return m_NumActive > 0; }
    }

    public IEnumerator WaitForInactiveSkillGram()
    {
        yield return new WaitWhile(() => isActiveSkillGram);
    }

    private void SkillGramEndCallback(SkillGram skillGram)
    {
        // Finished grams are kept for reuse by later emits instead of instantiating new copies of
        // the template.
        m_Pool.Enqueue(skillGram);
        skillGram.gameObject.SetActive(false);
        --m_NumActive;
    }
}
