// Stand-in for the game server's transit.* commands (data transfer through an ID account) and for the ID provider's login that hands the app a one-time code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public partial class ServerState
	{
		public readonly Dictionary<string, string> IdCodes = new Dictionary<string, string>();
	}

	public partial class PlayerState
	{
		public string IdAccount;
	}

	public static class TransitCommands
	{
		/// <summary>The ID provider's side: the account holder signs in on its page; the code it returns is what the app is opened with.</summary>
		public static string SignInAtIdProvider(ServerState s, string account)
		{
			lock (s)
			{
				string code = ServerState.NewKey();
				s.IdCodes[code] = account;
				return code;
			}
		}

		static Dictionary<string, object> Transit(PlayerState p) => new Dictionary<string, object> { ["garvetra_id"] = p.IdAccount != null ? 1L : 0L };

		static string Redeem(Call c)
		{
			string code = c.Str("code");
			if (!c.State.IdCodes.TryGetValue(code, out var account)) throw new CommandError("700", "TRN-001", "the sign-in has expired; please sign in again");
			return account;
		}

		[Command("transit.GetGarvetraIdURL")]
		static object GetGarvetraIdURL(Call c)
		{
			c.NeedPlayer();
			return new Dictionary<string, object> { ["url"] = c.Server.BaseUrl + "web/id_login?client_id=qma&response_type=code" };
		}

		[Command("transit.AssociateGarvetraId")]
		static object AssociateGarvetraId(Call c)
		{
			var p = c.NeedPlayer();
			string account = Redeem(c);
			var other = c.State.Players.Values.FirstOrDefault(x => x != p && x.IdAccount == account);
			if (other != null && c.Int("overwrite") == 0)
				return new Dictionary<string, object> { ["overwrite_confirm"] = 1L, ["overwrite_message"] = "This ID already holds the data of " + other.Name + ". Move it to this data?" };
			if (other != null) other.IdAccount = null;
			c.State.IdCodes.Remove(c.Str("code"));
			p.IdAccount = account;
			return new Dictionary<string, object> { ["overwrite_confirm"] = 0L, ["transit"] = Transit(p) };
		}

		[Command("transit.ReserveGarvetraId")]
		static object ReserveGarvetraId(Call c)
		{
			string account = Redeem(c);
			var owner = c.State.Players.Values.FirstOrDefault(x => x.IdAccount == account) ?? throw new CommandError("700", "TRN-002", "no data is linked to this ID");
			return new Dictionary<string, object> { ["user_id"] = owner.PlayerId, ["name"] = owner.Name };
		}

		[Command("transit.CompleteGarvetraId")]
		static object CompleteGarvetraId(Call c)
		{
			string account = Redeem(c);
			var owner = c.State.Players.Values.FirstOrDefault(x => x.IdAccount == account && x.PlayerId == c.Long("user_id")) ?? throw new CommandError("700", "TRN-002", "no data is linked to this ID");
			c.State.IdCodes.Remove(c.Str("code"));
			c.State.ByToken.Remove(owner.Token);
			owner.Token = ServerState.NewKey();
			c.State.ByToken[owner.Token] = owner;
			return new Dictionary<string, object> { ["player_id"] = owner.PlayerId, ["token"] = owner.Token, ["transit"] = Transit(owner) };
		}
	}
}
