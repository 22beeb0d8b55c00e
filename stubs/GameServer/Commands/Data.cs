// Stand-in for the game server's data.* commands.
using System.Collections.Generic;

namespace GameServer
{
	static class DataCommands
	{
		[Command("data.GetServerURL")]
		static object GetServerURL(Call c)
		{
			string web = c.Server.BaseUrl + "web";
			return new Dictionary<string, object>
			{
				["server_url"] = new Dictionary<string, object>
				{
					["env"] = "standin", ["api"] = c.Server.ApiUrl, ["socket"] = c.Server.SocketUrl, ["asset"] = c.Server.AssetUrl,
					["webview"] = web, ["img"] = c.Server.BaseUrl + "img/", ["news_list"] = web + "/news_list", ["news_pickup"] = web + "/news_pickup",
					["notice_list"] = web + "/notice_list",
				},
			};
		}
	}
}
