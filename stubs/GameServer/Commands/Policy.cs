// Stand-in for the game server's policy.* commands.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class ServerState
	{
		public readonly Dictionary<long, long> PolicyRevisions = new Dictionary<long, long> { [1] = 1, [2] = 1, [3] = 1 };
	}

	static class PolicyCommands
	{
		[Command("policy.CheckUsePolicy")]
		static object CheckUsePolicy(Call c)
		{
			var kinds = c.List("check_kind").Select(k => System.Convert.ToInt64(k)).ToList();
			var revs = c.List("check_rev").Select(r => System.Convert.ToInt64(r)).ToList();
			var needKind = new List<object>();
			var needRev = new List<object>();
			foreach (var p in c.State.PolicyRevisions)
			{
				int i = kinds.IndexOf(p.Key);
				if (p.Value != 0 && (i < 0 || i >= revs.Count || revs[i] != p.Value))
				{
					needKind.Add(p.Key);
					needRev.Add(p.Value);
				}
			}
			return new Dictionary<string, object> { ["need_kind"] = needKind, ["need_rev"] = needRev };
		}
	}
}
