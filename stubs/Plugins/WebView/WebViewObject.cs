// Stand-in for the unity-webview plugin's WebViewObject: keeps its callbacks, URL history, margins and visibility; pages never load unless a test says so.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string msg);

	Callback onMessage, onError, onLoaded;
	readonly List<string> history = new List<string>();
	int current = -1;

	public bool Initialized { get; private set; }
	public bool Transparent { get; private set; }
	public string UserAgent { get; private set; }
	public bool Visible { get; private set; }
	public int Left { get; private set; }
	public int Top { get; private set; }
	public int Right { get; private set; }
	public int Bottom { get; private set; }
	public string Url { get { return current < 0 ? null : history[current]; } }

	public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback ld = null, bool enableWKWebView = false)
	{
		onMessage = cb; onError = err; onLoaded = ld;
		Transparent = transparent; UserAgent = ua;
		Initialized = true;
	}

	public void LoadURL(string url)
	{
		if (string.IsNullOrEmpty(url)) return;
		history.RemoveRange(current + 1, history.Count - current - 1);
		history.Add(url);
		current++;
	}

	public void SetVisibility(bool v) { Visible = v; }

	public bool GetVisibility() { return Visible; }

	public void SetMargins(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

	/// <summary>
	/// Reads only the history LoadURL records here, where the plugin asks the native web view.
	/// </summary>
	public bool CanGoBack() { return current > 0; }

	public void GoBack() { if (CanGoBack()) current--; }

	public void CallOnLoaded(string url) { onLoaded?.Invoke(url); }

	public void CallFromJS(string message) { onMessage?.Invoke(message); }

	public void CallOnError(string error) { onError?.Invoke(error); }
}
