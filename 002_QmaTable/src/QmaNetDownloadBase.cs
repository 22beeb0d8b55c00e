/*
 * Adds byte counters and progress reporting to the GET request, plus shared handling of a
 * WebException raised while a response is read.
 */
using System.Net;
using System.Net.Security;

public class QmaNetDownloadBase : QmaNetGet
{
	// ========================================================================
	//    変数
	// ========================================================================	
	protected long m_Length;
	protected long m_Readed;


	// ========================================================================
	//    関数
	// ========================================================================	
	public float GetProgress()
	{
		// With no known length, progress is 0; equal counters give exactly 1; otherwise the ratio
		// is returned, so 512 of 2048 bytes read gives 0.25.
		if(m_Length == 0)
		{
			return 0;
		}
		else if(m_Readed == m_Length)
		{
			return 1.0f;
		}

		return (float)((float)m_Readed / (float)m_Length);
	}

	public long GetDownloadSize()
	{
		return m_Readed;
	}

	public long GetSize()
	{
		return m_Length;
	}

	// ========================================================================
	//    プロテクト
	// ========================================================================	
	protected void WebExceptionProc(QmaRequestStatus.Code defaultCode, WebException e)
	{
		using (HttpWebResponse errorResponse = (HttpWebResponse)e.Response)
		{
			// A 304 Not Modified counts as success. m_Length is set to m_Readed so that the length
			// check in the downloaders does not turn it into an error afterwards.
			if (e.Status == WebExceptionStatus.ProtocolError
					&& errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotModified)
			{
				SetFinish(QmaRequestStatus.Code.NotModified);
				m_Length = m_Readed;
			}
			else
			{
				// Other failures are recorded under the stage code current at the moment the read
				// failed.
				SetError(m_CodeCurrent, e);
			}
		}
	}
}
