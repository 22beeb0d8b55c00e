// Stand-in for the game's asset CDN: ablist.xml and one bundle per folder of Assets/Bundle (Boot) and per folder of Assets/BundleDeferred* (Deferred/DeferredDL; the files below it, the first folder of a name), each bundle the list of its asset paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GameServer
{
	public sealed class Cdn
	{
		public sealed class Bundle
		{
			public string Name, HashName, Type = "Boot";
			public bool Encrypt = true;
			public byte[] Data;
			public DateTime Modified;
		}

		public readonly string Root;
		public bool Encrypt = true;
		readonly Dictionary<string, Bundle> byHash = new Dictionary<string, Bundle>();
		byte[] list;
		DateTime listTime;
		string built;

		public Cdn(string root) { Root = root; }

		public IReadOnlyCollection<Bundle> Bundles { get { lock (byHash) { Build(); return byHash.Values.ToList(); } } }

		void Build()
		{
			var dir = new DirectoryInfo(Path.Combine(Root, "Bundle"));
			var deferred = Directory.Exists(Root) ? new DirectoryInfo(Root).GetDirectories("BundleDeferred*").OrderBy(d => d.Name, StringComparer.Ordinal).ToList() : new List<DirectoryInfo>();
			string state = Encrypt + string.Concat(deferred.Prepend(dir).Where(d => d.Exists).SelectMany(d => d.GetFiles("*", SearchOption.AllDirectories)).Select(f => f.FullName + f.LastWriteTimeUtc.Ticks + f.Length));
			if (state == built) return;
			built = state;
			byHash.Clear();
			var root = new DirectoryInfo(Root).Parent.FullName;
			var xml = new XElement("ablist");
			listTime = DateTime.MinValue;
			var sets = (dir.Exists ? dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).Select(d => (d, SearchOption.AllDirectories, "Boot")) : Enumerable.Empty<(DirectoryInfo, SearchOption, string)>())
				.Concat(deferred.SelectMany(t => t.GetDirectories("*", SearchOption.AllDirectories).OrderBy(d => d.FullName, StringComparer.Ordinal).Select(d => (d, SearchOption.AllDirectories)).Prepend((t, SearchOption.TopDirectoryOnly))
					.Select(d => (d.Item1, d.Item2, t.Name == "BundleDeferredDL" ? "DeferredDL" : "Deferred"))));
			foreach (var (d, depth, type) in sets)
			{
				var files = d.GetFiles("*", depth).Where(f => f.Extension != ".meta").OrderBy(f => f.FullName, StringComparer.Ordinal).ToList();
				if (files.Count == 0 || byHash.ContainsKey(Utils.MakeHashName(d.Name.ToLowerInvariant()))) continue;
				var b = new Bundle { Name = d.Name.ToLowerInvariant(), Encrypt = Encrypt, Type = type };
				b.HashName = Utils.MakeHashName(b.Name);
				b.Data = Encoding.UTF8.GetBytes(string.Join("\n", files.Select(f => Path.GetRelativePath(root, f.FullName).Replace('\\', '/'))) + "\n");
				uint crc = Crc32.HashToUInt32(b.Data);
				if (b.Encrypt) b.Data = Utils.EncryptAes(b.Data, b.Name, Utils.MakeSalt(b.Name));
				b.Modified = Seconds(files.Max(f => f.LastWriteTimeUtc));
				if (b.Modified > listTime) listTime = b.Modified;
				byHash[b.HashName] = b;
				var hash = new MemoryStream(b.Data);
				xml.Add(new XElement("ab", new XElement("name", b.Name), new XElement("crc", crc), new XElement("type", b.Type),
					new XElement("size", b.Data.Length), new XElement("offset", 0), new XElement("hash", Utils.ByteArrayToHexString(Utils.GetStreamHash(hash))),
					new XElement("encrypt", b.Encrypt ? 1 : 0), new XElement("compress", 0), new XElement("tag", b.Name)));
			}
			if (listTime == DateTime.MinValue) listTime = Seconds(DateTime.UtcNow);
			xml.Add(new XElement("timestamp", listTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
			var text = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml);
			list = Utils.EncryptAes(Utils.EncodeGZip(text), AbConfig.filename, Utils.MakeSalt(AbConfig.filename));
		}

		static DateTime Seconds(DateTime t) => new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

		public void Serve(HttpListenerContext ctx, string path)
		{
			byte[] data;
			DateTime modified;
			lock (byHash)
			{
				Build();
				string name = path.Substring(path.LastIndexOf('/') + 1);
				if (path == AbConfig.filename) { data = list; modified = listTime; }
				else if (path == "key.dat") { data = Utils.GetMemoryHash(ref list); modified = listTime; }
				else if (byHash.TryGetValue(name, out var b) && (path == "debug/" + name || path == AbFolderGroup.CalcGroupCode(name) + "/" + name)) { data = b.Data; modified = b.Modified; }
				else { ctx.Response.StatusCode = 404; return; }
			}
			var res = ctx.Response;
			res.ContentType = "application/octet-stream";
			res.Headers["Last-Modified"] = modified.ToString("r");
			var since = ctx.Request.Headers["If-Modified-Since"];
			if (since != null && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var s) && modified <= s)
			{
				res.StatusCode = 304;
				return;
			}
			int from = 0;
			var range = ctx.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes=") && int.TryParse(range.Substring(6).Split('-')[0], out from) && from > 0)
			{
				if (from >= data.Length)
				{
					res.StatusCode = 416;
					res.Headers["Content-Range"] = "bytes */" + data.Length;
					return;
				}
				res.StatusCode = 206;
				res.Headers["Content-Range"] = "bytes " + from + "-" + (data.Length - 1) + "/" + data.Length;
			}
			else from = 0;
			res.ContentLength64 = data.Length - from;
			if (ctx.Request.HttpMethod != "HEAD") res.OutputStream.Write(data, from, data.Length - from);
		}
	}
}
