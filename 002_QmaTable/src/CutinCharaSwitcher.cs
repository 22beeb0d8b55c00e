/*
 * Specialises the parent switcher for a battle player. While attached, the player's whole object
 * tree is put on layer 5 and its "cutin" animation trigger is set. On restore, the layer captured
 * in Setup is put back.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using GameObjectExtensions;

public class CutinCharaSwitcher : ActiveParentSwitcher
{
    private BattleUnitPlayer m_Unit;
    private int layer;

    protected CutinCharaSwitcher()
    {
    }

    public virtual void Setup(GameObject attach, BattleUnitPlayer unit, UnityAction actionAttach, UnityAction actionRestore)
    {
        throw new Exception();
    }

    public void Setup(GameObject attach, BattleUnitPlayer unit)
    {
        m_Unit = unit;
        // The layer is captured before base.Setup, so ActionToRestore can return the whole tree to
        // this layer later.
        layer = m_Unit.gameObject.layer;
        base.Setup(attach, unit.gameObject, ActionToAttach, ActionToRestore);
    }

    private void ActionToAttach()
    {
        m_Unit.gameObject.SetLayerRecursively(5);
        m_Unit.SetAnimationTrigger("cutin");
    }

    private void ActionToRestore()
    {
        m_Unit.gameObject.SetLayerRecursively(layer);
    }
}
