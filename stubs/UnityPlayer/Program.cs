// Stand-in for the Unity player's executable: starts the stand-in server (unless --url), runs the boot to a frame limit or Ctrl+C.
using System;
using System.Threading;

namespace UnityPlayer
{
	static class Program
	{
		static int Main(string[] args)
		{
			string url = null, data = null;
			int frames = 3600;
			for (int i = 0; i + 1 < args.Length; i += 2)
				switch (args[i])
				{
					case "--url": url = args[i + 1]; break;
					case "--frames": frames = int.Parse(args[i + 1]); break;
					case "--data": data = args[i + 1]; break;
					default: Console.Error.WriteLine("usage: UnityPlayer [--url <apiUrl>] [--frames N] [--data <dir>]"); return 2;
				}
			if (data != null) Environment.SetEnvironmentVariable("UNITY_DATA_ROOT", data);
			using var cts = new CancellationTokenSource();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; cts.Cancel(); };
			IDisposable server = null;
			if (url == null)
			{
				var s = GameServer.StandInServer.Start(0);
				server = s;
				url = s.ApiUrl;
				Console.WriteLine("stand-in server: " + s.BaseUrl);
			}
			using (server)
			{
				Console.WriteLine("api: " + url + ", data: " + UnityEngine.Application.persistentDataPath);
				Host.SetUp(url);
				Host.Start();
				int n = Host.Run(frames, cts.Token);
				foreach (var w in Host.Waiting()) Console.WriteLine(w);
				Console.WriteLine((cts.IsCancellationRequested ? "stopped" : "exit") + " after " + n + " frames");
			}
			return 0;
		}
	}
}
