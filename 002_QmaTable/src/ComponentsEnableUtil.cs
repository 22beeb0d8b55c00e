/*
 * Records which Behaviour components on a root GameObject and its children are enabled or
 * disabled, so they can later be restored to that state or all switched together. SnapShot must
 * run first, because the other two methods only touch components captured in the last snapshot.
 */
using System.Collections.Generic;
using UnityEngine;




/**
 * コンポーネントスナップショット取得
 */
public class ComponentsEnableUtil
{
    private List<Behaviour> m_on = new List<Behaviour>();
    private List<Behaviour> m_off = new List<Behaviour>();

    /// <summary>
    /// Replaces any earlier snapshot. Components are sorted only by their enabled flag at this
    /// moment.
    /// </summary>
    public void SnapShot( GameObject _rootObj )
    {
        m_on.Clear();
        m_off.Clear();

        Behaviour[] coms = _rootObj.GetComponents<Behaviour>();
        for( int c = 0; c < coms.Length;c++ )
        {
            if( coms[c].enabled )
            {
                m_on.Add( coms[c] );
            }else
            {
                m_off.Add( coms[c] );
            }
        }

        coms = _rootObj.GetComponentsInChildren<Behaviour>();
        for( int c = 0; c < coms.Length;c++ )
        {
            if( coms[c].enabled )
            {
                m_on.Add( coms[c] );
            }else
            {
                m_off.Add( coms[c] );
            }
        }
    }

    public void RevertToSnapShot()
    {
        for( int i = 0; i < m_on.Count;i++ )
        {
            m_on[i].enabled = true;
        }
        for( int i = 0; i < m_off.Count;i++ )
        {
            m_off[i].enabled = false;
        }
    }

    /// <summary>
    /// Sets both lists to the same flag, overriding the recorded mix. A later RevertToSnapShot call
    /// is needed to restore it.
    /// </summary>
    public void SetEnable( bool bEnable )
    {
        for( int i = 0; i < m_on.Count;i++ )
        {
            m_on[i].enabled = bEnable;
        }
        for( int i = 0; i < m_off.Count;i++ )
        {
            m_off[i].enabled = bEnable;
        }
    }
}
