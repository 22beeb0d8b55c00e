// Stand-in for the game server's command dispatch: [Command] handlers, their call context and error answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GameServer
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class CommandAttribute : Attribute
	{
		public readonly string Name;
		public CommandAttribute(string name) { Name = name; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ExtendAttribute : Attribute
	{
		public readonly string Name;
		public ExtendAttribute(string name) { Name = name; }
	}

	public sealed class CommandError : Exception
	{
		public readonly string ResultCode, ErrorCode;
		public readonly object Result;
		public CommandError(string resultCode, string errorCode, string message = "", object result = null) : base(message)
		{
			ResultCode = resultCode; ErrorCode = errorCode; Result = result;
		}
	}

	public sealed class Call
	{
		public StandInServer Server;
		public ServerState State;
		public PlayerState Player;
		public WampSession Session;
		public string Command;
		public Dictionary<string, object> Request, Params;
		public long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (State?.ClockOffset ?? 0);

		public object Get(string key) => Params != null && Params.TryGetValue(key, out var v) ? v : null;
		public string Str(string key, string def = "") => Get(key)?.ToString() ?? def;
		public long Long(string key, long def = 0)
		{
			var v = Get(key);
			if (v is bool b) return b ? 1 : 0;
			return v != null && double.TryParse(v.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (long)d : def;
		}
		public int Int(string key, int def = 0) => (int)Long(key, def);
		public bool Bool(string key) => Long(key) != 0 || Get(key) is string s && s.Equals("true", StringComparison.OrdinalIgnoreCase);
		public List<object> List(string key) => Get(key) as List<object> ?? new List<object>();
		public Dictionary<string, object> Dict(string key) => Get(key) as Dictionary<string, object> ?? new Dictionary<string, object>();
		public PlayerState NeedPlayer() => Player ?? throw new CommandError("401", "SES-101", "session expired");
	}

	public static class Commands
	{
		static Dictionary<string, Func<Call, object>> table;
		static ILookup<string, Action<Call, Dictionary<string, object>>> extensions;

		public static Func<Call, object> Find(string name)
		{
			if (table == null)
			{
				var methods = typeof(Commands).Assembly.GetTypes().SelectMany(x => x.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).ToList();
				extensions = methods.SelectMany(m => m.GetCustomAttributes<ExtendAttribute>().Select(a => (a.Name, f: (Action<Call, Dictionary<string, object>>)m.CreateDelegate(typeof(Action<Call, Dictionary<string, object>>)))))
					.ToLookup(x => x.Name, x => x.f);
				var t = new Dictionary<string, Func<Call, object>>();
				foreach (var m in methods)
					foreach (var a in m.GetCustomAttributes<CommandAttribute>())
						t.Add(a.Name, (Func<Call, object>)m.CreateDelegate(typeof(Func<Call, object>)));
				table = t;
			}
			return name != null && table.TryGetValue(name, out var f) ? f : null;
		}

		public static Dictionary<string, object> Run(StandInServer server, Dictionary<string, object> request, WampSession session = null)
		{
			var c = new Call { Server = server, State = server.State, Session = session, Request = request };
			c.Command = request.TryGetValue("command_name", out var n) ? n as string : null;
			c.Params = request.TryGetValue("params", out var p) && p is Dictionary<string, object> d ? d : new Dictionary<string, object>();
			string ssid = session?.Ssid ?? (request.TryGetValue("ssid", out var s) ? s as string : null);
			if (!string.IsNullOrEmpty(ssid)) server.State.BySsid.TryGetValue(ssid, out c.Player);
			var answer = new Dictionary<string, object>();
			try
			{
				var f = Find(c.Command) ?? throw new CommandError("404", "CMD-404", "unknown command " + c.Command);
				object result;
				lock (server.State)
				{
					Gate.Check(c);
					result = f(c);
					if (result is Dictionary<string, object> r)
						foreach (var x in extensions[c.Command]) x(c, r);
				}
				answer["resultCode"] = "200";
				answer["result"] = result ?? new Dictionary<string, object>();
			}
			catch (Exception e)
			{
				var ce = e as CommandError ?? (e as TargetInvocationException)?.InnerException as CommandError;
				answer["resultCode"] = ce?.ResultCode ?? "500";
				answer["errorCode"] = ce?.ErrorCode ?? "SYS-500";
				answer["errorMessageTitle"] = "Error";
				answer["errorMessage"] = e.Message;
				answer["debugMessage"] = ce != null ? e.Message : e.ToString();
				answer["result"] = ce?.Result ?? new Dictionary<string, object>();
			}
			answer["timestamp"] = c.Now;
			return answer;
		}
	}
}
