// Stand-in for the game server's event.item_drop.* commands (scenario read marks of the item-drop event).
using System.Collections.Generic;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly HashSet<long> EventScenariosRead = new HashSet<long>();
	}

	static class EventItemDropCommands
	{
		[Command("event.item_drop.ReadScenario")]
		static object ReadScenario(Call c)
		{
			var p = c.NeedPlayer();
			long id = MasterRows.N(MasterRows.Row(c, "ms_ev_event_scenario", "scenario_id", c.Long("scenario_id")), "scenario_id");
			bool first = p.EventScenariosRead.Add(id);
			return new Dictionary<string, object> { ["scenario_id"] = id, ["first"] = first ? 1L : 0L };
		}
	}
}
