// Stand-in for the game server's gate in front of every command: the version-up (VER-101) and maintenance (MNT-101) answers.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class ServerState
	{
		public string MinVersion, UpdateUrl;
		public long ClockOffset;
		public Dictionary<string, object> Maintenance;
	}

	static class Gate
	{
		internal static void Check(Call c)
		{
			var s = c.State;
			if (s.Maintenance != null)
				throw new CommandError("503", "MNT-101", s.Maintenance.TryGetValue("body", out var b) ? b + "" : "", new Dictionary<string, object> { ["maintenance_info"] = s.Maintenance });
			if (s.MinVersion != null && (!Version.TryParse(c.Request.TryGetValue("version", out var v) ? v + "" : "", out var have) || have < Version.Parse(s.MinVersion)))
				throw new CommandError("503", "VER-101", "version " + s.MinVersion + " or later is needed", new Dictionary<string, object> { ["update"] = new Dictionary<string, object> { ["url"] = s.UpdateUrl ?? "" } });
		}
	}
}
