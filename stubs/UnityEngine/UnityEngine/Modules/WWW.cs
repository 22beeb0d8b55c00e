// Stand-in for Unity's WWW: a UnityWebRequest GET (HTTP, file URL or plain file path) read back the old way.
using System;
using System.IO;
using System.Net;
using UnityEngine.Networking;

namespace UnityEngine
{
	/// <summary>
	/// Sends one UnityWebRequest GET on construction, first turning a rooted path without a scheme
	/// into a file URL.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest request;

		public WWW(string url)
		{
			request = UnityWebRequest.Get(Path.IsPathRooted(url) && !url.Contains("://") ? new Uri(Path.GetFullPath(url)).AbsoluteUri : url);
			request.SendWebRequest();
		}

		public bool isDone { get { return request.isDone; } }
		public float progress { get { return request.downloadProgress; } }
		public string error { get { return isDone ? request.error : null; } }
		public byte[] bytes { get { return isDone ? request.downloadHandler.data : new byte[0]; } }
		public override bool keepWaiting { get { return !isDone; } }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

		public void Dispose() { request.Dispose(); }
	}
}
