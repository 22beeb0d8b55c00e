// Stand-in for the game server's account.* commands.
using System;
using System.Collections.Generic;

namespace GameServer
{
	static class AccountCommands
	{
		[Command("account.Regist")]
		static object Regist(Call c)
		{
			string device = c.Str("device_id");
			if (device.Length == 0) throw new CommandError("400", "ACC-001", "device_id is empty");
			var p = new PlayerState { PlayerId = c.State.NewId(), Token = ServerState.NewKey(), DeviceId = device, Platform = c.Str("platform") };
			c.State.Players[p.PlayerId] = p;
			c.State.ByToken[p.Token] = p;
			return new Dictionary<string, object> { ["player_id"] = p.PlayerId, ["token"] = p.Token };
		}

		[Command("account.SignIn")]
		static object SignIn(Call c)
		{
			if (!c.State.ByToken.TryGetValue(c.Str("token"), out var p)) throw new CommandError("401", "ACC-101", "unknown token");
			if (p.Ssid != null) c.State.BySsid.Remove(p.Ssid);
			p.Ssid = ServerState.NewKey();
			c.State.BySsid[p.Ssid] = p;
			return new Dictionary<string, object> { ["ssid"] = p.Ssid, ["notification"] = p.Notification ? 1L : 0L };
		}

		[Command("account.SignOut")]
		static object SignOut(Call c)
		{
			var p = c.NeedPlayer();
			c.State.BySsid.Remove(p.Ssid);
			p.Ssid = null;
			return null;
		}

		[Command("account.RegistAdId")]
		static object RegistAdId(Call c)
		{
			var p = c.NeedPlayer();
			foreach (var k in new[] { "ad_id", "idfv", "adjust_id" }) p.Extra[k] = c.Str(k);
			return null;
		}

		[Command("account.RegistDeviceToken")]
		static object RegistDeviceToken(Call c)
		{
			c.NeedPlayer().Extra["device_token"] = c.Str("device_token");
			return null;
		}

		[Command("account.UnregistDeviceToken")]
		static object UnregistDeviceToken(Call c)
		{
			c.NeedPlayer().Extra.Remove("device_token");
			return null;
		}

		[Command("account.GetNonce")]
		static object GetNonce(Call c)
		{
			var p = c.NeedPlayer();
			p.Extra["nonce"] = ServerState.NewKey();
			return new Dictionary<string, object> { ["nonce"] = p.Extra["nonce"] };
		}
	}
}
