// Stand-in for the game server's ac.* commands: linkage codes the arcade cabinet redeems, the linked card's data and its one-time reward, unlinking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		public long AcCode;
		public DateTime AcCodeExpires;
		public string AcName, AcStudentNo;
		public bool AcRewarded;
	}

	public static class AcCommands
	{
		public const int CodeSeconds = 120;
		public const long LinkRewardGems = 100;
		static readonly Random random = new Random();

		/// <summary>The arcade cabinet's side: a card holder types the code shown in the app; true when it matched a live code.</summary>
		public static bool RedeemAtArcade(ServerState s, long code, string cardName, string studentNo)
		{
			lock (s)
			{
				var p = s.Players.Values.FirstOrDefault(x => x.AcCode == code && x.AcCodeExpires > DateTime.Now);
				if (p == null) return false;
				p.AcCode = 0;
				p.AcName = cardName;
				p.AcStudentNo = studentNo;
				p.Extra["ac_linked"] = true;
				return true;
			}
		}

		[Command("ac.GetACData")]
		static object GetACData(Call c)
		{
			var p = c.NeedPlayer();
			var r = new Dictionary<string, object> { ["linked"] = p.AcName != null, ["reward_list"] = new List<object>() };
			if (p.AcName == null) return r;
			r["name"] = p.AcName;
			r["student_no"] = p.AcStudentNo;
			if (!p.AcRewarded)
			{
				p.AcRewarded = true;
				p.StoneFree += LinkRewardGems;
				r["reward_list"] = new List<object> { new Dictionary<string, object> { ["category"] = 4L, ["id"] = 1L, ["num"] = LinkRewardGems, ["is_direct"] = 1L, ["is_new"] = "False" } };
				r["user_data"] = p.UserData();
			}
			return r;
		}

		[Command("ac.GenerateLinkageCode")]
		static object GenerateLinkageCode(Call c)
		{
			var p = c.NeedPlayer();
			if (p.AcName != null) throw new CommandError("700", "AC-001", "this account is already linked");
			do p.AcCode = 100000000000L + (long)(random.NextDouble() * 899999999999L);
			while (c.State.Players.Values.Any(x => x != p && x.AcCode == p.AcCode));
			p.AcCodeExpires = DateTime.Now.AddSeconds(CodeSeconds);
			return new Dictionary<string, object> { ["linkage_code"] = p.AcCode };
		}

		[Command("ac.UnregistLinkage")]
		static object UnregistLinkage(Call c)
		{
			var p = c.NeedPlayer();
			bool had = p.AcName != null;
			p.AcName = p.AcStudentNo = null;
			p.Extra.Remove("ac_linked");
			return new Dictionary<string, object> { ["status"] = had ? 0L : 1L };
		}
	}
}
