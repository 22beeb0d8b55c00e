/*
 * Event that carries the selected dungeon's uint id to its listeners.
 */
using UnityEngine.Events;

namespace WorldMapScene
{
	public class EventDungeonSelect : UnityEvent<uint> { }
}
