// Stand-in for the game server's mail.* and present.* commands: the mail box pages, read marks, deletion; the present box by category and sort, receiving into the player's holdings, the receive history.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public readonly List<Dictionary<string, object>> PresentHistory = new List<Dictionary<string, object>>();

		/// <summary>Sends the player a mail (type 1 notice, 2 club join request, 3 club invitation, 4 own request).</summary>
		public Dictionary<string, object> SendMail(ServerState s, long type, string title, string body, long fromUser = 0, long circleId = 0)
		{
			var m = new Dictionary<string, object>
			{
				["mail_id"] = s.NewId(), ["user_id"] = PlayerId, ["circle_id"] = circleId, ["type"] = type, ["status"] = 1L, ["send_user_id"] = fromUser,
				["title"] = title, ["list_body"] = body.Split('\n')[0], ["body"] = body, ["send_date"] = Date(DateTime.Now), ["end_date"] = Date(DateTime.Now.AddDays(30)),
			};
			Mails.Insert(0, m);
			return m;
		}

		/// <summary>Puts a present in the player's box (category as QmaEnums.ItemCategory).</summary>
		public Dictionary<string, object> SendPresent(ServerState s, long category, long id, long num, string name, int days = 30)
		{
			var p = new Dictionary<string, object>
			{
				["present_id"] = s.NewId(), ["category_type"] = category, ["category_id"] = id, ["name"] = name, ["description"] = name + " x" + num, ["num"] = num,
				["limit_date"] = Date(DateTime.Now.AddDays(days)), ["obtain"] = DateTime.Now.Ticks,
			};
			Presents.Add(p);
			return p;
		}
	}

	static class MailCommands
	{
		const int MailPerPage = 20, PresentPerPage = 20;

		static object MailPage(PlayerState p, int page)
		{
			var live = p.Mails.Where(m => MasterRows.N(m, "status") != 5).ToList();
			int total = Math.Max(1, (live.Count + MailPerPage - 1) / MailPerPage);
			page = Math.Clamp(page, 1, total);
			return new Dictionary<string, object>
			{
				["mail"] = live.Skip((page - 1) * MailPerPage).Take(MailPerPage).Cast<object>().ToList(), ["mail_num"] = (long)live.Count,
				["page"] = (long)page, ["page_total"] = (long)total,
				["mail_box"] = new Dictionary<string, object>
				{
					["vendor_num"] = (long)live.Count(m => MasterRows.N(m, "status") == 1 && MasterRows.N(m, "type") == 1),
					["circle_num"] = (long)live.Count(m => MasterRows.N(m, "status") == 1 && MasterRows.N(m, "type") != 1),
				},
			};
		}

		[Command("mail.GetMailList")]
		static object GetMailList(Call c) => MailPage(c.NeedPlayer(), c.Int("page", 1));

		[Command("mail.SetRead")]
		static object SetRead(Call c)
		{
			var p = c.NeedPlayer();
			var m = p.Mails.FirstOrDefault(x => MasterRows.N(x, "mail_id") == c.Long("mail_id")) ?? throw new CommandError("700", "MAL-001", "no such mail");
			if (MasterRows.N(m, "status") == 1) m["status"] = 2L;
			return MailPage(p, 1);
		}

		[Command("mail.Delete")]
		static object Delete(Call c)
		{
			var p = c.NeedPlayer();
			var ids = c.List("mail_id").Select(x => Convert.ToInt64(x)).ToHashSet();
			if (ids.Count == 0) throw new CommandError("700", "MAL-002", "no mail chosen");
			p.Mails.RemoveAll(m => ids.Contains(MasterRows.N(m, "mail_id")));
			return MailPage(p, c.Int("page", 1));
		}

		static IEnumerable<Dictionary<string, object>> Sorted(PlayerState p, long category, long sort)
		{
			var q = p.Presents.Where(x => category == 0 || MasterRows.N(x, "category_type") == category);
			switch (sort)
			{
				case 0: return q.OrderByDescending(x => MasterRows.N(x, "obtain"));
				case 1: return q.OrderBy(x => MasterRows.N(x, "obtain"));
				case 2: return q.OrderBy(x => (string)x["limit_date"]);
				default: return q.OrderByDescending(x => (string)x["limit_date"]);
			}
		}

		static Dictionary<string, object> PresentPage(PlayerState p, long category, long sort, int page)
		{
			var list = Sorted(p, category, sort).ToList();
			int max = (list.Count + PresentPerPage - 1) / PresentPerPage;
			page = Math.Clamp(page, 1, Math.Max(1, max));
			return new Dictionary<string, object>
			{
				["present_list"] = list.Skip((page - 1) * PresentPerPage).Take(PresentPerPage).Select(x => (object)x.Where(kv => kv.Key != "obtain").ToDictionary(kv => kv.Key, kv => kv.Value)).ToList(),
				["present_num"] = (long)p.Presents.Count, ["category_type"] = category, ["sort_type"] = sort, ["page"] = (long)page, ["page_max"] = (long)max,
				["present_box"] = new Dictionary<string, object> { ["cnt"] = (long)p.Presents.Count, ["last_update"] = PlayerState.Date(DateTime.Now) },
			};
		}

		[Command("present.GetPresentList")]
		static object GetPresentList(Call c) => PresentPage(c.NeedPlayer(), c.Long("category_type"), c.Long("sort_type"), c.Int("page", 1));

		[Command("present.ReceivePresent")]
		static object ReceivePresent(Call c)
		{
			var p = c.NeedPlayer();
			var ids = c.List("present_ids").Select(x => Convert.ToInt64(x)).ToHashSet();
			var got = p.Presents.Where(x => ids.Contains(MasterRows.N(x, "present_id"))).ToList();
			if (got.Count == 0) throw new CommandError("700", "PRS-001", "these presents are no longer in the box");
			var rewards = new List<object>();
			var fragments = new List<object>();
			foreach (var x in got)
			{
				long cat = MasterRows.N(x, "category_type"), id = MasterRows.N(x, "category_id"), num = MasterRows.N(x, "num");
				var reward = new Dictionary<string, object> { ["category"] = cat, ["id"] = id, ["num"] = num, ["is_direct"] = 1L, ["is_new"] = "False" };
				switch (cat)
				{
					case 1:
						for (int i = 0; i < num; i++) { var f = GachaCommands.NewFragment(c, id); p.Fragments.Add(f); fragments.Add(f); reward["ex_id"] = f["serial_id"]; }
						break;
					case 4: p.StoneFree += num; break;
					case 5: ItemCommands.Add(p, id, num); break;
					case 6: p.Magica += num; break;
					case 7: p.Kiseki += num; break;
					case 9: p.Characters.Add(UserCommands.Character(MasterRows.Rows(c, "ms_character").First(r => MasterRows.N(r, "chara_id") == id), p)); break;
					default: throw new CommandError("700", "PRS-002", "presents of category " + cat + " cannot be received here");
				}
				p.Presents.Remove(x);
				p.PresentHistory.Insert(0, new Dictionary<string, object> { ["name"] = x["name"], ["num"] = num, ["description"] = x["description"], ["receive_date"] = PlayerState.Date(DateTime.Now) });
				rewards.Add(reward);
			}
			var r = PresentPage(p, c.Long("category_type"), c.Long("sort_type"), c.Int("page", 1));
			r["reward_list"] = rewards;
			r["user_data"] = p.UserData();
			r["item"] = new Dictionary<string, object> { ["refresh"] = p.Items.Cast<object>().ToList() };
			r["character"] = new Dictionary<string, object> { ["refresh"] = p.Characters.ToList<object>() };
			if (fragments.Count > 0) r["fragments"] = new Dictionary<string, object> { ["add"] = fragments };
			return r;
		}

		[Command("present.GetHistory")]
		static object GetHistory(Call c) => new Dictionary<string, object> { ["receive_list"] = c.NeedPlayer().PresentHistory.Take(100).Cast<object>().ToList() };
	}
}
