// Stand-in for the game server's login bonus: the first my-page update of a day after the forced tutorial advances each running campaign one step and grants that day's reward; the tutorial's end asks for that update.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public DateTime LoginBonusDay;
		public readonly Dictionary<long, long> LoginBonusSteps = new Dictionary<long, long>();
	}

	static class LoginBonusCommands
	{
		static bool Due(PlayerState p) => p.LoginBonusDay != DateTime.Today && p.TutorialStep > (int)QmaEnums.TutorialStep.FreeStart;

		[Extend("tutorial.SetStep")]
		static void TutorialEnd(Call c, Dictionary<string, object> result)
		{
			if (Due(c.Player)) result["game_flags"] = new Dictionary<string, object> { ["refresh"] = new Dictionary<string, object> { ["call_mypage_api"] = 1L } };
		}

		[Extend("user.GetMyRoomUpdateInfo")]
		static void Info(Call c, Dictionary<string, object> result)
		{
			var p = c.Player;
			var list = new List<object>();
			result["login_bonus_info"] = list;
			if (!Due(p)) return;
			p.LoginBonusDay = DateTime.Today;
			var now = DateTime.Now;
			foreach (var b in MasterRows.Rows(c, "ms_login_bonus").Where(b => new DateTime(MasterRows.N(b, "start_date_raw")) <= now && now < new DateTime(MasterRows.N(b, "end_date_raw"))))
			{
				long id = MasterRows.N(b, "bonus_id"), step = (p.LoginBonusSteps.TryGetValue(id, out var s) ? s : 0) + 1;
				var days = MasterRows.Rows(c, "ms_login_bonus_reward").Where(r => MasterRows.N(r, "reward_id") == MasterRows.N(b, "reward_id") && MasterRows.N(r, "step") == step).ToList();
				if (step > MasterRows.N(b, "step") || days.Count == 0) continue;
				p.LoginBonusSteps[id] = step;
				list.Add(new Dictionary<string, object> { ["login_bonus_id"] = id, ["title"] = b["title"], ["step"] = step, ["get_item"] = days.Select(r => Grant(p, r)).ToList() });
			}
			result["user_data"] = p.UserData();
			result["item"] = new Dictionary<string, object> { ["refresh"] = p.Items };
		}

		static object Grant(PlayerState p, Dictionary<string, object> r)
		{
			long cat = MasterRows.N(r, "category_type"), id = MasterRows.N(r, "category_id"), num = MasterRows.N(r, "num");
			switch (cat)
			{
			case 4: p.StoneFree += num; break;
			case 6: p.Magica += num; break;
			case 5:
				var item = p.Items.FirstOrDefault(i => MasterRows.N(i, "item_id") == id);
				if (item == null) p.Items.Add(item = new Dictionary<string, object> { ["item_id"] = id, ["num"] = 0L });
				item["num"] = MasterRows.N(item, "num") + num;
				break;
			}
			return new Dictionary<string, object> { ["category"] = cat, ["id"] = id, ["num"] = num };
		}
	}
}
