using SceneWorldMapState;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Global = DungeonActionResponseMsgsV5EpisodeDescription.Global;

namespace WorldMapScene
{
    /// <summary>
    /// Weekday dungeon icon, with no behaviour beyond the base class.
    /// </summary>
    public class DungeonIconWeekDay : DungeonIconBase
    {
    }

}
