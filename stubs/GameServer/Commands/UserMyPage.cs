// Stand-in for the game server's my-page user commands: user.GetMyRoomUpdateInfo and user.RecoveryAp.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public const int ApSeconds = 180, ApRecoveryCost = 100;

		public long CurrentAp(DateTime now) => Ap >= MaxAp ? Ap : Math.Min(MaxAp, Ap + (long)(now - ApUpdateTime).TotalSeconds / ApSeconds);

		public void SpendStone(long n)
		{
			long free = Math.Min(StoneFree, n);
			StoneFree -= free;
			StoneBuy -= n - free;
		}
	}

	static class UserMyPageCommands
	{
		static bool Flag(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) && v != null && v.ToString() != "0" && !v.ToString().Equals("false", StringComparison.OrdinalIgnoreCase);

		[Command("user.GetMyRoomUpdateInfo")]
		static object GetMyRoomUpdateInfo(Call c)
		{
			var p = c.NeedPlayer();
			SpecialMissionCommands.Load(c.Server.Cdn.Root);
			p.CountLogin();
			p.CountMission(MissionCondition.MyPage);
			var r = DungeonListCommands.Lists(c, p);
			foreach (var kv in new Dictionary<string, object>
			{
				["user_data"] = p.UserData(),
				["special_mission"] = SpecialMissionCommands.Update(p),
				["present_box"] = new Dictionary<string, object> { ["cnt"] = (long)p.Presents.Count(x => !Flag(x, "received")), ["last_update"] = PlayerState.Date(p.Modified) },
				["mail_box"] = new Dictionary<string, object> { ["vendor_num"] = (long)p.Mails.Count(x => !Flag(x, "read") && !Flag(x, "circle")), ["circle_num"] = (long)p.Mails.Count(x => !Flag(x, "read") && Flag(x, "circle")) },
				["achievement_badge"] = new Dictionary<string, object> { ["badge_num"] = (long)p.Achievements.Count(x => Flag(x, "receivable")) },
				["game_flags"] = new Dictionary<string, object> { ["refresh"] = new Dictionary<string, object> { ["call_mypage_api"] = 0L, ["free_gacha_available"] = 0L } },
				["game_notification"] = p.TakeNotices(),
			}) r[kv.Key] = kv.Value;
			return r;
		}

		[Command("user.RecoveryAp")]
		static object RecoveryAp(Call c)
		{
			var p = c.NeedPlayer();
			var now = DateTime.UtcNow;
			if (p.PaidAp >= 100) throw new CommandError("400", "USR-201", "AP cannot be recovered any further");
			if (p.StoneFree + p.StoneBuy < PlayerState.ApRecoveryCost) throw new CommandError("400", "USR-202", "not enough gems");
			p.SpendStone(PlayerState.ApRecoveryCost);
			long total = p.CurrentAp(now) + p.MaxAp;
			p.Ap = Math.Min(total, p.MaxAp);
			p.PaidAp = Math.Min(100, p.PaidAp + total - p.Ap);
			p.ApUpdateTime = now;
			SpecialMissionCommands.Load(c.Server.Cdn.Root);
			p.CountMission(MissionCondition.RecoveryAp);
			return new Dictionary<string, object> { ["user_data"] = p.UserData(), ["special_mission"] = SpecialMissionCommands.Update(p), ["game_notification"] = p.TakeNotices() };
		}
	}
}
