// Stand-in for UnityEngine.Networking's UnityWebRequest and its handlers: real HTTP (and file reads) through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, UseProxy = false, AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		class Reply { public long code; public string error; public Result result; public byte[] body; public Dictionary<string, string> headers; }

		public const string kHttpVerbPOST = "POST";

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> responseHeaders;
		Task<Reply> task;
		CancellationTokenSource cts;
		long received, expected = -1;
		volatile bool aborted;
		bool done;

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		/// <summary>
		/// Stored but never read: the body always goes as one buffered payload, whatever this is
		/// set to.
		/// </summary>
		public bool chunkedTransfer { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		Result res;
		public Result result { get { Poll(); return done ? res : Result.InProgress; } }
		public bool isDone { get { Poll(); return done; } }
		public float downloadProgress
		{
			get
			{
				if (isDone) return 1f;
				if (task == null) return 0f;
				long e = Interlocked.Read(ref expected);
				return e > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref received) / e) : 0f;
			}
		}

		public UnityWebRequest(string url = null, string method = "GET", DownloadHandler downloadHandler = null, UploadHandler uploadHandler = null)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer()); }
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			string body = string.Join("&", formFields.Select(kv => WebUtility.UrlEncode(kv.Key) + "=" + WebUtility.UrlEncode(kv.Value ?? string.Empty)));
			return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)) { contentType = "application/x-www-form-urlencoded" });
		}

		/// <summary>
		/// Takes an empty name here; Unity throws ArgumentException for a null or empty name.
		/// </summary>
		public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

		public string GetResponseHeader(string name)
		{
			Poll();
			return responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
			var operation = new UnityWebRequestAsyncOperation(this);
			cts = new CancellationTokenSource();
			if (timeout > 0) cts.CancelAfter(timeout * 1000);
			byte[] body = uploadHandler?.data;
			string ctype = requestHeaders.TryGetValue("Content-Type", out var set) ? set : uploadHandler?.contentType ?? "application/octet-stream";
			task = Task.Run(() => Fetch(url, method ?? "GET", body, ctype, cts.Token));
			Engine.s_Ops.Add(operation);
			return operation;
		}

		public AsyncOperation Send() { return SendWebRequest(); }

		async Task<Reply> Fetch(string u, string verb, byte[] body, string ctype, CancellationToken token)
		{
			var r = new Reply { headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
			try
			{
				if (!Uri.TryCreate(u, UriKind.Absolute, out var uri)) throw new HttpRequestException("Cannot resolve destination host");
				if (uri.IsFile)
				{
					r.body = File.ReadAllBytes(uri.LocalPath);
					Interlocked.Exchange(ref expected, r.body.Length);
					Interlocked.Exchange(ref received, r.body.Length);
					r.code = 200;
					r.headers["Content-Length"] = r.body.Length.ToString();
					return r;
				}
				using (var msg = new HttpRequestMessage(new HttpMethod(verb), uri))
				{
					foreach (var h in requestHeaders)
						if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
					if (body != null)
					{
						msg.Content = new ByteArrayContent(body);
						msg.Content.Headers.TryAddWithoutValidation("Content-Type", ctype);
					}
					using (var resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
					{
						r.code = (long)resp.StatusCode;
						foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.headers[h.Key] = string.Join(", ", h.Value);
						Interlocked.Exchange(ref expected, resp.Content.Headers.ContentLength ?? -1);
						var ms = new MemoryStream();
						using (var s = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
						{
							var buf = new byte[16384];
							int n;
							while ((n = await s.ReadAsync(buf, 0, buf.Length, token).ConfigureAwait(false)) > 0)
							{
								ms.Write(buf, 0, n);
								Interlocked.Add(ref received, n);
							}
						}
						r.body = ms.ToArray();
						if (r.code >= 400)
						{
							r.result = Result.ProtocolError;
							r.error = "HTTP/1.1 " + r.code + " " + resp.ReasonPhrase;
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				r.result = Result.ConnectionError;
				r.error = aborted ? "Request aborted" : "Request timeout";
			}
			catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
			{
				r.result = Result.ConnectionError;
				r.error = e is HttpRequestException && e.InnerException == null ? e.Message : "Cannot connect to destination host";
			}
			return r;
		}

		void Poll()
		{
			if (done || task == null || !task.IsCompleted) return;
			Reply r = task.Result;
			done = true;
			responseCode = r.code;
			error = r.error;
			res = r.result == Result.InProgress ? Result.Success : r.result;
			responseHeaders = r.headers;
			// Hands over the body only once the whole reply is in, on whichever thread polls;
			// Unity feeds a script handler's ReceiveData as data arrives.
			if (downloadHandler != null && r.body != null && !aborted) downloadHandler.Deliver(r.body);
		}

		public void Abort()
		{
			if (task == null || done) return;
			aborted = true;
			cts.Cancel();
			try { task.Wait(); } catch (AggregateException) { }
			Poll();
		}

		public void Dispose()
		{
			if (task != null && !done) Abort();
			downloadHandler?.Dispose();
			uploadHandler?.Dispose();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; }
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
		internal override bool CanFinish { get { m_Progress = webRequest.downloadProgress; return webRequest.isDone; } }
	}

	public class DownloadHandler : IDisposable
	{
		internal byte[] preallocated;
		public byte[] data { get { return GetData(); } }
		public string text { get { return GetText(); } }

		protected virtual byte[] GetData() { return null; }
		/// <summary>
		/// Always decodes as UTF-8; Unity's handler uses the charset named in the Content-Type
		/// header.
		/// </summary>
		protected virtual string GetText() { byte[] d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
		protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }

		internal void Deliver(byte[] body)
		{
			int chunk = preallocated != null && preallocated.Length > 0 ? preallocated.Length : Math.Max(body.Length, 1);
			for (int off = 0; off < body.Length; off += chunk)
			{
				int n = Math.Min(chunk, body.Length - off);
				byte[] buf = preallocated ?? body;
				if (buf != body || off != 0) Buffer.BlockCopy(body, off, buf, 0, n);
				if (!ReceiveData(buf, n)) break;
			}
		}

		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		readonly MemoryStream buffer = new MemoryStream();
		protected override bool ReceiveData(byte[] data, int dataLength) { buffer.Write(data, 0, dataLength); return true; }
		protected override byte[] GetData() { return buffer.ToArray(); }
	}

	public class DownloadHandlerScript : DownloadHandler
	{
		public DownloadHandlerScript() { }
		public DownloadHandlerScript(byte[] preallocatedBuffer) { preallocated = preallocatedBuffer; }
	}

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}
}
