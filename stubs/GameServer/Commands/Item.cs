// Stand-in for the game server's item stock: counts and changes of the player's items, as the item cache reads them.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	static class ItemCommands
	{
		public static readonly long[] ExpItems = { 2400, 7200, 14400, 36000, 108000 };

		public static long Count(PlayerState p, long id) => MasterRows.N(p.Items.FirstOrDefault(i => MasterRows.N(i, "item_id") == id), "num");

		public static Dictionary<string, object> Add(PlayerState p, long id, long num)
		{
			var item = p.Items.FirstOrDefault(i => MasterRows.N(i, "item_id") == id);
			if (item == null) p.Items.Add(item = new Dictionary<string, object> { ["item_id"] = id, ["num"] = 0L });
			item["num"] = System.Math.Max(0, MasterRows.N(item, "num") + num);
			return item;
		}

		[Extend("user.GetUserData")]
		static void UserDataItems(Call c, Dictionary<string, object> r)
		{
			r["item"] = new Dictionary<string, object> { ["refresh"] = c.Player.Items.Cast<object>().ToList() };
			r["avatar"] = new Dictionary<string, object> { ["refresh"] = (c.Player.Extra.TryGetValue("avatar", out var a) ? a as List<object> : null) ?? new List<object>() };
		}
	}
}
