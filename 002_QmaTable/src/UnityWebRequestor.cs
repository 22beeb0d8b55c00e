/*
 * Wraps one UnityWebRequest per instance: the constructor stores the URL and optional body,
 * Request starts a POST when a body is given and a GET otherwise, and the caller then polls
 * IsDone. The first poll that sees completion copies the response bytes, text and Content-Type. It
 * turns transport errors and HTTP statuses of 300 or more into an error, a user message and a
 * status code, then releases the request. A finished instance never sends again.
 */
using System;
using System.Net;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;



/// <summary>
/// UnityWebRequest 利用
/// </summary>
public class UnityWebRequestor
{
	private const string ContentType = "application/json; charset=utf-8";

	private string url = string.Empty;

	private bool isDone = false;
	private bool isFailed = false;
	private string error = string.Empty;
	private string userError = string.Empty;
	private byte[] form;

	private UnityWebRequest webRequest = null;
	private byte[] bytes;
	private string text = string.Empty;
	private byte[] responseBytes = null;
	private string responceContentType = string.Empty;
	private string requestContentType = string.Empty;
	private QmaRequestStatus.Code statusCode = QmaRequestStatus.Code.OK;
	private bool dispDebugLog = false;
	private WebException requestWebException = null;

	/// <summary>
	/// Shared by all instances and built once, on the first construction that finds it empty.
	/// </summary>
	private static string userAgent = string.Empty;


	public UnityWebRequestor(string _proxyHost, int _proxyPort, string _url, byte[] _form, bool _dispDebugLog = false) 
	{

		// Setup only stores values; any exception here is swallowed and fields keep their initial
		// defaults.
		try{
			url = _url;
			form = _form;
			// Buffer handed to the ResponseHandler that receives the download.
			bytes = new byte[1024];
			dispDebugLog = _dispDebugLog;
			this.requestContentType = ContentType;
			this.error = string.Empty;
			this.userError = string.Empty;
			statusCode = QmaRequestStatus.Code.OK;

			if (userAgent == string.Empty) 
			{
				userAgent = UnityWebRequestor.UserAgent();
			}
		}catch(Exception){
		}

	}


	public static string UserAgent() 
	{
		// Slash-joined OS, device model, engine version and graphics device name, sent as the
		// User-Agent header.
		string optional = string.Format("{0}/{1}/{2}/{3}", SystemInfo.operatingSystem, SystemInfo.deviceModel, Application.unityVersion, SystemInfo.graphicsDeviceName);
		return optional;
	}


	public bool IsDone 
	{
		get 
		{
			if (webRequest == null) {
				return isDone;
			}

			// This branch runs once: webRequest is cleared at its end, so later reads return the
			// stored isDone without touching the finished request.
			if (webRequest.isDone) 
			{
				this.responseBytes = this.webRequest.downloadHandler.data;
				this.text = this.webRequest.downloadHandler.text;

				QmaRequestStatus.Code code = QmaRequestStatus.Code.OK;
				string error = string.Empty; 
				string userError = string.Empty;

				this.responceContentType = webRequest.GetResponseHeader("Content-Type");

				if(this.webRequest.error != null && this.webRequest.error.Length > 0)
				{
					error = "UnityWebRequestor: IsDone: " + this.webRequest.error;
					code = QmaRequestStatus.Code.UnityWebRequestErrror;
					userError = QmaRequestStatus.GetStatusMessage(code);
				}
				// Checked after the transport error, so an HTTP status such as 404 overrides it
				// and becomes the code by casting the number to the enum.
				if(this.webRequest.responseCode >= 300)
				{
					error = "UnityWebRequestor: Check status code : " + this.webRequest.error;
					code = (QmaRequestStatus.Code)this.webRequest.responseCode;
					userError = QmaRequestStatus.GetStatusMessage(code);
				}

				// done marks failure only when a message is non-empty, so a response below 300
				// with no transport error leaves IsFailed false and StatusCode OK.
				this.done(error, userError, code);

				((ResponseHandler)this.webRequest.downloadHandler).Close();
				this.webRequest.Dispose();
				this.webRequest = null;
			}

			return this.isDone;
		}
	}

	public bool IsFailed 
	{
		get { return this.isFailed; }
	}

	public string Error 
	{
		get { return this.error; }
	}

	public string UserError
	{
		get { return this.userError; }
	}

	public QmaRequestStatus.Code StatusCode 
	{
		get { return this.statusCode; }
	}

	public WebException RequestWebException 
	{
		get { return requestWebException; }
	}

	public string Text
	{
		get { return this.text; }
	}

	public string ResponceContentType
	{
		get { return this.responceContentType; }
	}

	public byte[] ResponceBytes 
	{
		get { return this.responseBytes; }
	}

	/// <summary>
	/// Reports 0 before Request and again after IsDone has released the request.
	/// </summary>
	public float Progress 
	{
		get 
		{
			if(webRequest == null){
				return 0.0f;
			}
			return webRequest.downloadProgress;
		}
	}

	public string RequestContentType
	{
		get { return this.requestContentType; }
		set { this.requestContentType = value; }
	}


	/// <summary>
	/// Records the outcome and sets isDone, which also blocks any further Request on this instance.
	/// </summary>
	private void done(string _error = "", string _userError = "", QmaRequestStatus.Code _statusCode = QmaRequestStatus.Code.OK, WebException _webException= null) 
	{
		if (_error.Length > 0) 
		{
			this.error = _error;
			this.isFailed = true;
		}
		if (_userError.Length > 0) 
		{
			this.userError = _userError;
			this.isFailed = true;
		}
		this.statusCode = _statusCode;
		this.requestWebException = _webException;
		this.isDone = true;
	}


	public void Request() 
	{
		// Does nothing when already finished or when no URL was given.
		if (isDone) { return; }
		if (url.Length <= 0) { return; }

		try{
			Dictionary<string,string> header = new Dictionary<string, string> ();
			header.Add ("Content-Type", this.requestContentType);
			header.Add("Content-Length", form != null ? form.Length + string.Empty: 0 + string.Empty);
			if (userAgent.Length > 0) {
				header.Add ("User-Agent", userAgent);
			}
				
			if (form != null) {
				// A body means POST with the raw bytes uploaded as-is; no body means GET with
				// chunked transfer turned off.
				this.webRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
				webRequest.uploadHandler = new UploadHandlerRaw(form);
			}
			else{
				this.webRequest = UnityWebRequest.Get(url);
				webRequest.chunkedTransfer = false;
			}
			if(this.webRequest == null) 
			{
				QmaRequestStatus.Code code = QmaRequestStatus.Code.ConnectionBeginError;
				string userMsg = QmaRequestStatus.GetStatusMessage(code);
				this.done("request: WebRequest.BeginGetRequest() failed.", userMsg, code);
				((ResponseHandler)this.webRequest.downloadHandler).Close();
				this.webRequest.Dispose();
				this.webRequest = null;
			}
			else
			{
				// Set after creation for both verbs, so IsDone can read data and text from it and
				// close it.
				this.webRequest.downloadHandler = new ResponseHandler(this.bytes);
				foreach (KeyValuePair<string, string> pair in header) {
					if (pair.Key != "Content-Length") {
						this.webRequest.SetRequestHeader(pair.Key, pair.Value);
					}
				}
				// Starts the transfer without waiting; completion is observed only by polling
				// IsDone.
				webRequest.Send();
			}
		}catch(Exception e){
			// Any exception while building or sending ends the instance as failed and releases
			// whatever request and handler were created.
			QmaRequestStatus.Code code = QmaRequestStatus.Code.ConnectionBeginErrorException;
			string userMsg = QmaRequestStatus.GetStatusMessage(code);
			this.done("UnityWebRequestor: Request: " + e.ToString(), userMsg, code);
			if (this.webRequest != null)
			{
				ResponseHandler handler = this.webRequest.downloadHandler as ResponseHandler;
				if (handler != null)
				{
					handler.Close();
				}
				this.webRequest.Dispose();
				this.webRequest = null;
			}
		}
	}
}
