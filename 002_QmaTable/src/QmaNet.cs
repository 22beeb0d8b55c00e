/*
 * Base for the HTTP request classes: it holds the request, its URI and the completion state that
 * subclasses set through SetFinish and SetError, while a caller polls IsFinish, IsError,
 * statusCode and exception. PreRequest and OnFinish are hooks a subclass overrides to adjust the
 * request before it is sent and to release resources once it ends. GetProxy supplies the proxy
 * configured in the NetEnvironment singleton.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Text;

using UnityEngine;
using System.Net.Sockets;

public class QmaNet
{
	public static IWebProxy GetProxy()
	{
		if (SingletonBehaviour<NetEnvironment>.Instance.UseProxy)
		{
			// Returning null instead leaves the request with no proxy, so it connects directly.
			return new WebProxy(SingletonBehaviour<NetEnvironment>.Instance.ProxyHost, SingletonBehaviour<NetEnvironment>.Instance.ProxyPort);
		}
		
		return null;
	}

	public static void DumpHeaders(WebHeaderCollection headers)
	{
		StringBuilder headerList = new StringBuilder();
		headerList.Append("---DumpHeaders---\n");
		for (int i = 0; i < headers.AllKeys.Length; ++i)
		{
			headerList.Append(headers.GetKey(i));
			headerList.Append(" : ");
			headerList.Append(headers.Get(i));
			headerList.Append("\n");
		}
	}

	public static void DumpStatusCode(HttpStatusCode code)
	{
	}

	protected string hash_string(byte[] hash_data)
	{
		StringBuilder hash_string = new StringBuilder(hash_data.Length * 2);

		for (int i = 0; i < hash_data.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives '0aff'; the
			// builder's capacity is twice the input length.
			hash_string.Append(hash_data[i].ToString("x2"));
		}
		return hash_string.ToString();
	}


	// ========================================================================
	//    仮想関数
	// ========================================================================	
	protected virtual void PreRequest(HttpWebRequest request){}
	protected virtual void OnFinish(){}


	// ========================================================================
	//    変数
	// ========================================================================	
	protected HttpWebRequest m_Request;
	protected string m_Uri;
	/// <summary>
	/// These flags are volatile so that writes made in the asynchronous response callback are seen
	/// by the thread that polls them.
	/// </summary>
	private volatile bool m_Abort = false;
	private volatile bool m_Error = false;
	private volatile bool m_Finish = false;
	private QmaRequestStatus.Code m_StatusCode;
	private WebException m_WebException = null;
	protected DateTime m_TimestampBegin;
	protected DateTime m_TimestampEnd;
	protected System.Object mutex = new System.Object();

	// ========================================================================
	//    関数
	// ========================================================================	
	public void Abort()
	{
		// The request is aborted only once, and only while it is still running; the flag is set
		// either way so later polling reports the abort.
		if(m_Abort == false && IsFinish() == false)
		{
			m_Request.Abort();
		}
		m_Abort = true;
	}
	public bool IsAbort()
	{
		return m_Abort;
	}

	public bool IsFinish()
	{
		return m_Finish;
	}

	public bool IsError()
	{
		return m_Error;
	}

	public QmaRequestStatus.Code statusCode
	{
		get
		{
			return m_StatusCode;
		}
	}

	public WebException exception
	{
		get
		{
			return m_WebException;
		}
	}

	/// <summary>
	/// An error also marks the request finished, so IsFinish alone signals the end of both
	/// outcomes.
	/// </summary>
	protected virtual void SetError(QmaRequestStatus.Code code, WebException exception)
	{
		m_StatusCode = code;
		m_WebException = exception;
		m_Error = true;
		m_Finish = true;
	}

	/// <summary>
	/// Clears the stored exception but leaves m_Error as it was, so a request that recorded an
	/// error keeps IsError true even after a later SetFinish.
	/// </summary>
	protected virtual void SetFinish(QmaRequestStatus.Code code)
	{
		m_StatusCode = code;
		m_WebException = null;
		m_Finish = true;
	}
}
