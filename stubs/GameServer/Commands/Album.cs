// Stand-in for the game server's fragments.GetAlbum and fragments.MultiLevelUp: the album of fragments the player has owned, its training levels spent from multi-play counts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class PlayerState
	{
		/// <summary>Training per album fragment: fragments_id -> (level, multi_count).</summary>
		public readonly Dictionary<long, (long level, long count)> Album = new Dictionary<long, (long, long)>();
	}

	static class AlbumCommands
	{
		static long Gauge(Call c, long rarity, long level) =>
			MasterRows.N(MasterRows.Rows(c, "ms_album_level").FirstOrDefault(r => MasterRows.N(r, "rarity") == rarity && MasterRows.N(r, "level") == level), "gauge");

		static Dictionary<string, object> Entry(Call c, PlayerState p, long id)
		{
			var m = MasterRows.Row(c, "ms_fragments", "fragments_id", id);
			var (level, count) = p.Album.TryGetValue(id, out var a) ? a : (1L, 0L);
			return new Dictionary<string, object>
			{
				["album_id"] = MasterRows.N(m, "album_id"), ["fragments_id"] = id, ["get_flag"] = 1L, ["level"] = level, ["multi_count"] = count,
				["max_count"] = Gauge(c, MasterRows.N(m, "rarity"), level),
			};
		}

		static List<object> Owned(Call c, PlayerState p) =>
			p.Fragments.Select(f => MasterRows.N(f, "fragments_id")).Concat(p.Album.Keys).Distinct().OrderBy(x => x).Select(id => (object)Entry(c, p, id)).ToList();

		[Command("fragments.GetAlbum")]
		static object GetAlbum(Call c)
		{
			var p = c.NeedPlayer();
			return new Dictionary<string, object> { ["album_list"] = new Dictionary<string, object> { ["refresh"] = Owned(c, p) } };
		}

		[Command("fragments.MultiLevelUp")]
		static object MultiLevelUp(Call c)
		{
			var p = c.NeedPlayer();
			long id = c.Long("fragments_id");
			var entry = Entry(c, p, id);
			long level = MasterRows.N(entry, "level"), count = MasterRows.N(entry, "multi_count"), need = MasterRows.N(entry, "max_count");
			if (need <= 0 || count < need) throw new CommandError("700", "ALB-001", "not enough training to grow");
			long rarity = MasterRows.N(MasterRows.Row(c, "ms_fragments", "fragments_id", id), "rarity");
			while (need > 0 && count >= need)
			{
				count -= need;
				level++;
				need = Gauge(c, rarity, level);
			}
			p.Album[id] = (level, count);
			return new Dictionary<string, object> { ["album_list"] = new Dictionary<string, object> { ["update"] = new List<object> { Entry(c, p, id) } }, ["user_data"] = p.UserData() };
		}
	}
}
