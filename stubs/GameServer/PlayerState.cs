// Stand-in for the game server's database: players (account, user data, lists) held in memory.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public partial class ServerState
	{
		public readonly Dictionary<long, PlayerState> Players = new Dictionary<long, PlayerState>();
		public readonly Dictionary<string, PlayerState> BySsid = new Dictionary<string, PlayerState>();
		public readonly Dictionary<string, PlayerState> ByToken = new Dictionary<string, PlayerState>();
		long lastId = 100000000;

		public long NewId() => ++lastId;
		public static string NewKey() => Guid.NewGuid().ToString("N");

		public PlayerState Find(long id) => Players.TryGetValue(id, out var p) ? p : null;
	}

	public partial class PlayerState
	{
		public long PlayerId;
		public string Token, Ssid, DeviceId, Platform, Name = "", Comment = "";
		public bool Registered, Notification = true;
		public int TutorialStep = (int)QmaEnums.TutorialStep.Start, TutorialSkip;
		public long StoneBuy, StoneFree, Magica, Kiseki, Ap = 50, MaxAp = 50, PaidAp;
		public DateTime RegistTime = DateTime.UtcNow, Modified = DateTime.UtcNow, ApUpdateTime = DateTime.UtcNow;
		public readonly List<Dictionary<string, object>> Characters = new List<Dictionary<string, object>>(), Fragments = new List<Dictionary<string, object>>(),
			Weapons = new List<Dictionary<string, object>>(), Items = new List<Dictionary<string, object>>(), Presents = new List<Dictionary<string, object>>(),
			Mails = new List<Dictionary<string, object>>(), Achievements = new List<Dictionary<string, object>>();
		public readonly Dictionary<string, object> Dungeon = new Dictionary<string, object>(), Extra = new Dictionary<string, object>();

		public static string Date(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss");

		public Dictionary<string, object> UserData() => new Dictionary<string, object>
		{
			["user_id"] = PlayerId, ["name"] = Name, ["comment"] = Comment, ["magica"] = Magica, ["vm_amounts"] = StoneBuy,
			["vm_amounts_free"] = StoneFree, ["kiseki"] = Kiseki, ["ap"] = Ap, ["max_ap"] = MaxAp, ["paid_ap"] = PaidAp,
			["ap_update_time"] = Date(ApUpdateTime), ["chara_max_level"] = 100L, ["fragments_trunk"] = 300L, ["weapon_trunk"] = 300L,
			["regist_datetime"] = Date(RegistTime), ["modified"] = Date(Modified), ["ac_linked"] = false,
		};

		public Dictionary<string, object> Tutorial() => new Dictionary<string, object> { ["step"] = (long)TutorialStep, ["skip"] = (long)TutorialSkip };
	}
}
