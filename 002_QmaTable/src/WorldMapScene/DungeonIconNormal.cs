/*
 * Dungeon icon variant that adds only a reference to its own GameObject, cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace WorldMapScene
{
    public class DungeonIconNormal : DungeonIconBase
    {
        private GameObject m_root;

        void Start()
        {
            m_root = gameObject;
        }

        // Update is called once per frame
        void Update()
        {

        }
    }

}
