/*
 * Runs an asynchronous HTTP GET and records how it ended. ExecuteGet builds the request, lets the
 * subclass adjust it in PreRequest, installs the certificate callback and begins the request.
 * ResponseCallback receives the response, hands it to the subclass's Resposse, maps exceptions to
 * status codes, and finally marks the request finished and calls OnFinish. m_CodeCurrent is
 * advanced stage by stage so that a failure reports the stage it happened in.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using UnityEngine;

public class QmaNetGet : QmaNet
{
	// ========================================================================
	//    変数
	// ========================================================================	
	protected QmaRequestStatus.Code m_CodeCurrent;



	// ========================================================================
	//    関数
	// ========================================================================	
	protected IAsyncResult ExecuteGet(string uri, IWebProxy proxy, object state)
	{
		m_CodeCurrent = QmaRequestStatus.Code.UnConnectionError;

		m_Uri = uri;
		m_Request = (HttpWebRequest)WebRequest.Create(uri);
		m_Request.Method = "GET";
		m_Request.AutomaticDecompression = DecompressionMethods.None;
		m_Request.Proxy = proxy;

		// リクエスト前処理
		PreRequest(m_Request);
		DumpHeaders(m_Request.Headers);

		CertificateValidation.Init();
		// ServicePointManager's callback is process-wide, so this assignment applies to every
		// request made through it, not only this one.
		ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback) CertificateValidation.RemoteCertificateValidationCallback;

		m_TimestampBegin = DateTime.UtcNow;

		try
		{
			m_CodeCurrent = QmaRequestStatus.Code.ConnectionBeginError;
			// This method returns the pending result at once, and ResponseCallback runs later, on
			// completion.
			return m_Request.BeginGetResponse(new AsyncCallback(ResponseCallback), state);
		}
		catch(WebException e)
		{
			// On these paths the request is already finished as an error and null is returned.
			SetError(QmaRequestStatus.GetStatusCode(QmaRequestStatus.Code.ConnectionBeginErrorWebException, null), e);
		}
        catch(Exception)
        {
		    SetError(QmaRequestStatus.Code.ConnectionBeginErrorException, null);
        }

		return null;
	}
	
	private void ResponseCallback(IAsyncResult ar)
	{
		HttpWebResponse response = null;

		try
		{
            m_CodeCurrent = QmaRequestStatus.Code.ResponseBegineError;
			using (response = (HttpWebResponse) m_Request.EndGetResponse(ar))
			{
				DumpHeaders(response.Headers);
				DumpStatusCode(response.StatusCode);
                m_CodeCurrent = QmaRequestStatus.Code.UnknownError;
				Resposse(response);
			}
		}
		catch(WebException e)
		{
			using (response = (HttpWebResponse)e.Response)
			{
				if (e.Status == WebExceptionStatus.ProtocolError
					&& response != null && response.StatusCode == HttpStatusCode.NotModified)
				{
					SetFinish(QmaRequestStatus.Code.NotModified);
				}
				else
				{
					SetError(QmaRequestStatus.Code.ResponseFailedWebException, e);
				}
			}
		}
		catch(Exception)
		{
			// WebException で SetError がコールされている場合は上書きしない
			if(!IsError())
			{
				SetError(QmaRequestStatus.Code.ResponseFailedException, null);
			}
		}
		finally
		{
			if(IsAbort())
			{
				SetError(QmaRequestStatus.Code.UserAbort, null);
			}
			// Every path through the callback ends finished: an unsettled outcome becomes
			// UnknownError, and OnFinish always runs last.
			if(!IsFinish())
			{
				SetFinish(QmaRequestStatus.Code.UnknownError);
			}
			OnFinish();
		}
	}


	// ========================================================================
	//    仮想関数
	// ========================================================================	
	protected virtual void Resposse(HttpWebResponse response){}
}
