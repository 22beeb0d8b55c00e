/*
 * Dungeon icon variant that adds nothing to the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace WorldMapScene
{
    public class DungeonIconWeekDay : DungeonIconBase
    {
    }

}
