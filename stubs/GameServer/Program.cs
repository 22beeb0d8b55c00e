// Stand-in for the game's servers: command-line start.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = int.TryParse(Environment.GetEnvironmentVariable("GAMESERVER_PORT"), out var ep) ? ep : 8080, socketPort = 0;
			string assets = null;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--socket-port") socketPort = int.Parse(args[++i]);
				else if (args[i] == "--assets") assets = args[++i];
			}
			using var server = StandInServer.Start(port, socketPort, assets);
			server.Log += Console.WriteLine;
			Console.WriteLine("api    " + server.ApiUrl);
			Console.WriteLine("socket " + server.SocketUrl);
			Console.WriteLine("asset  " + server.AssetUrl);
			var quit = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			quit.Wait();
		}
	}
}
