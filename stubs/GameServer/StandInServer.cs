// Stand-in for the game's servers: the HTTP API, the asset CDN and the WAMP websocket server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MiniJSON;

namespace GameServer
{
	public sealed partial class StandInServer : IDisposable
	{
		public const string CryptContentType = "application/octet-stream";
		readonly HttpListener http = new HttpListener();
		public readonly ServerState State = new ServerState();
		public readonly Cdn Cdn;
		public Wamp Wamp { get; private set; }
		public event Action<string> Log;
		internal void Write(string line) => Log?.Invoke(line);
		public int Port { get; }
		public string BaseUrl => "http://127.0.0.1:" + Port + "/";
		public string ApiUrl => BaseUrl + "api";
		public string AssetUrl => BaseUrl + "asset";
		public string SocketUrl => Wamp.Url;

		StandInServer(int port, string assetsRoot)
		{
			Port = port == 0 ? FreePort() : port;
			Cdn = new Cdn(assetsRoot ?? FindAssets());
			http.Prefixes.Add(BaseUrl);
		}

		public static StandInServer Start(int port = 0, int socketPort = 0, string assetsRoot = null)
		{
			var s = new StandInServer(port, assetsRoot);
			s.http.Start();
			s.Wamp = new Wamp(s, socketPort == 0 ? (port == 0 ? FreePort() : port + 1) : socketPort);
			Task.Run(s.Loop);
			return s;
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		static string FindAssets()
		{
			var env = Environment.GetEnvironmentVariable("GAMESERVER_ASSETS");
			if (!string.IsNullOrEmpty(env)) return env;
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "002_QmaTable", "Assets"))) return Path.Combine(d.FullName, "002_QmaTable", "Assets");
			return Path.Combine(Directory.GetCurrentDirectory(), "002_QmaTable", "Assets");
		}

		async Task Loop()
		{
			while (http.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await http.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			try
			{
				string path = ctx.Request.Url.AbsolutePath;
				if (path.StartsWith("/asset/")) { Cdn.Serve(ctx, path.Substring(7)); Write(ctx.Request.HttpMethod + " " + path + " " + ctx.Request.Headers["Range"] + " -> " + ctx.Response.StatusCode); }
				else if (path.StartsWith("/web/")) Page(ctx, path.Substring(5));
				else if (path.StartsWith("/img/")) File(ctx, Path.Combine(Cdn.Root, "img", path.Substring(5).Replace("..", "")));
				else if (ctx.Request.HttpMethod == "POST") Api(ctx);
				else { ctx.Response.StatusCode = 404; }
			}
			catch (Exception e)
			{
				try { ctx.Response.StatusCode = 500; } catch (Exception) { }
				Console.Error.WriteLine(e);
			}
			try { ctx.Response.Close(); } catch (Exception) { }
		}

		void Api(HttpListenerContext ctx)
		{
			var ms = new MemoryStream();
			ctx.Request.InputStream.CopyTo(ms);
			byte[] body = ms.ToArray();
			var crypt = new Crypt();
			string json = (ctx.Request.ContentType ?? "").StartsWith(CryptContentType) ? crypt.Decrypt(ref body) : System.Text.Encoding.UTF8.GetString(body);
			var request = Json.Deserialize(json) as Dictionary<string, object>;
			var answer = request == null
				? new Dictionary<string, object> { ["resultCode"] = "400", ["errorCode"] = "REQ-400", ["errorMessage"] = "bad request", ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
				: Commands.Run(this, request);
			Write("api " + (request?["command_name"] ?? "?") + " -> " + answer["resultCode"]);
			byte[] bytes = crypt.Encrypt(Json.Serialize(answer));
			ctx.Response.ContentType = CryptContentType;
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static void Page(HttpListenerContext ctx, string name)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<html><body><h1>" + WebUtility.HtmlEncode(name) + "</h1></body></html>");
			ctx.Response.ContentType = "text/html; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static void File(HttpListenerContext ctx, string path)
		{
			if (!System.IO.File.Exists(path)) { ctx.Response.StatusCode = 404; return; }
			byte[] bytes = System.IO.File.ReadAllBytes(path);
			ctx.Response.ContentType = "application/octet-stream";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			try { http.Stop(); http.Close(); } catch (Exception) { }
			Wamp?.Dispose();
		}
	}
}
