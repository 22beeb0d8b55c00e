/*
 * Moves a unit object under an attach object while that object is active in the hierarchy, and
 * puts the unit back when the attach object goes inactive. Setup records the unit's original
 * parent and its local position, rotation and scale. LateUpdate then compares the attach object's
 * active state with the isAttach flag each frame, and calls ToAttach or ToOrigin only when they
 * differ. Each of those runs its matching callback. Restore returns the unit to the saved pose and
 * stops the watching until Setup is called again.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActiveParentSwitcher : MonoBehaviour
{
    private GameObject m_Unit;
    private GameObject m_Attach;
    private UnityAction m_ActionAttach;
    private UnityAction m_ActionRestore;
    //保存
    private Transform parent;
    private Vector3 localPos;
    private Vector3 localRot;
    private Vector3 localScale;

    /// <summary>
    /// Both flags start false. isSetup gates every transform change, so nothing moves before Setup
    /// or after Restore.
    /// </summary>
    private bool isSetup = false;
    private bool isAttach = false;

    protected ActiveParentSwitcher()
    {
    }

    public virtual void Setup(GameObject attach, GameObject unit, UnityAction actionAttach, UnityAction actionRestore)
    {
        isSetup = true;
        m_Attach = attach;
        m_Unit = unit;
        this.m_ActionAttach = actionAttach;
        this.m_ActionRestore = actionRestore;

        //保存
        parent = m_Unit.transform.parent;
        localPos = m_Unit.transform.localPosition;
        localRot = m_Unit.transform.localEulerAngles;
        localScale = m_Unit.transform.localScale;
        isAttach = false;
    }

    public void Restore()
    {
        ToOrigin();
        isAttach = false;
        isSetup = false;
    }

    private void ToAttach()
    {
        if (isSetup)
        {
            // worldPositionStays is false and the pose is then reset, so the unit snaps to the
            // attach point with zero offset, zero rotation and unit scale instead of keeping its
            // world placement.
            m_Unit.transform.SetParent(m_Attach.transform, false);
            m_Unit.transform.localPosition = Vector3.zero;
            m_Unit.transform.localEulerAngles = Vector3.zero;
            m_Unit.transform.localScale = Vector3.one;

            if (m_ActionAttach != null)
            {
                m_ActionAttach();
            }
        }
    }
    private void ToOrigin()
    {
        if (isSetup)
        {
            m_Unit.transform.SetParent(parent, false);
            m_Unit.transform.localPosition = localPos;
            m_Unit.transform.localEulerAngles = localRot;
            m_Unit.transform.localScale = localScale;

            if (m_ActionRestore != null)
            {
                m_ActionRestore();
            }
        }
    }

    private void LateUpdate()
    {
        if (isSetup == false)
        {
            return;
        }
        if (m_Attach.activeInHierarchy == false && isAttach == true)
        {
            ToOrigin();
            isAttach = m_Attach.activeInHierarchy;
        }
        else if (m_Attach.activeInHierarchy == true && isAttach == false)
        {
            ToAttach();
            isAttach = m_Attach.activeInHierarchy;
        }
    }
}
