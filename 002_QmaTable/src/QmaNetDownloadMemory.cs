/*
 * Downloads a URI into a byte array sized from the response's Content-Length, with keep-alive
 * chosen by the caller. Create stores the keep-alive choice and starts the GET. The response
 * callback then fills m_Data, which GetData returns once IsFinish is true. On any error the array
 * is dropped.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;

// ダウンロード（メモリ上に保持するもの）
public class QmaNetDownloadMemory : QmaNetDownloadBase
{
	// ========================================================================
	//    変数
	// ========================================================================	
	public byte[] m_Data;
	private bool m_bKeepalive;



	// ========================================================================
	//    関数
	// ========================================================================	

	public static QmaNetDownloadMemory Create(string uri,IWebProxy proxy,bool keepalive)
	{
		QmaNetDownloadMemory download = new QmaNetDownloadMemory();
		download.ExecuteGet(uri, proxy, null, keepalive);
		return download;
	}

	public byte[] GetData()
	{
		return m_Data;
	}

	// ========================================================================
	//    プロテクト
	// ========================================================================	

	protected IAsyncResult ExecuteGet(string uri, IWebProxy proxy, object state,bool keepalive)
	{
		// Stored before the base ExecuteGet runs, because PreRequest, called from inside it, reads
		// this field.
		m_bKeepalive = keepalive;
		return ExecuteGet(uri, proxy, state);
	}

	protected override void PreRequest(HttpWebRequest request)
	{
		base.PreRequest(request);
		request.KeepAlive = m_bKeepalive;
	}

	protected override void Resposse(HttpWebResponse response)
	{
		try
		{
			m_CodeCurrent = QmaRequestStatus.Code.ResponseStreamFailed;
			
			using(Stream stream = response.GetResponseStream())
			{
				m_Length = m_Readed + response.ContentLength;
				m_Data = new byte[m_Length];

				int buff_size = 4096;
				// 分割して受け取る為の、変更数
				int temp_size;

				int ret;
				do
				{
					// バッファサイズ
					temp_size = buff_size;
					// 受け取るデータを超えないように調整
					if (temp_size > m_Length - m_Readed){ temp_size = (int)(m_Length - m_Readed); }
					
					// Each read is capped at the bytes still missing, so the array is never
					// overrun. For example, 10000 bytes arrive as reads of 4096, 4096 and 1808;
					// the next count is 0, Read returns 0 and the loop ends.
					ret = stream.Read(m_Data, (int)m_Readed,temp_size);
					m_Readed += ret;
				} while(ret > 0 && !IsAbort());
			}

			m_CodeCurrent = QmaRequestStatus.Code.OK;
			SetFinish(QmaRequestStatus.Code.OK);
		}
		catch(WebException e)
		{
			WebExceptionProc(m_CodeCurrent, e);
		}
		finally
		{
			if (IsAbort())
			{
				SetError(QmaRequestStatus.Code.UserAbort, null);
			}

			// This check compares against the response's Content-Length directly. Any error,
			// including an abort, then clears m_Data, so a failed download never exposes a partial
			// array.
			if (m_Readed != response.ContentLength)
			{
				m_CodeCurrent = QmaRequestStatus.Code.ResponseStreamFailed;
				SetError(m_CodeCurrent, null);
			}
		
			if (IsError())
			{
				m_Data = null;
			}
		}
	}
}
