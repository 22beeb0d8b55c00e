/*
 * Downloads a URI into a file, resuming partial files and revalidating complete ones. The
 * constructor opens the target for appending, loads a '.info' sidecar holding the last
 * Content-Length and Last-Modified, and then starts the GET. PreRequest uses the sidecar and the
 * file's current size to choose a Range or If-Modified-Since header, and Resposse streams the body
 * into the file and updates the sidecar. The stream and sidecar must be set before ExecuteGet,
 * because PreRequest runs inside it.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using UnityEngine;

// ダウンロード（使用しているダウンローダ）
public class QmaNetDownloadFile : QmaNetDownloadBase
{
	// ========================================================================
	//    変数
	// ========================================================================	
	private string m_dstPath;
	private Stream m_StreamWrite;
	private QmaNetFileInfo m_Info;
	private bool m_Keepalive;



	// ========================================================================
	//    関数
	// ========================================================================	
	protected QmaNetDownloadFile(string uri, IWebProxy proxy, string dstDir, string name,bool keepalive)
	{
		m_dstPath = Path.Combine(dstDir, name);
		m_Keepalive = keepalive;

		// 失敗したファイルが残ってる可能性があるのでここでストレージエラー
		m_CodeCurrent = QmaRequestStatus.Code.StorageError;
		// Append mode keeps the bytes from an earlier partial download, and m_Readed starts at
		// their count so that the resume offset and the progress include them.
		m_StreamWrite = new FileStream(m_dstPath, FileMode.Append, FileAccess.Write);
		m_Readed = (int) m_StreamWrite.Length;
		
		m_Info = QmaNetFileInfo.Create(dstDir, name + ".info");
		
		ExecuteGet(uri, proxy, null);
	}
	
	public static QmaNetDownloadFile Create(string uri, IWebProxy proxy, string dstDir, string name,bool keepalive)
	{
		QmaNetDownloadFile download = new QmaNetDownloadFile(uri, proxy, dstDir, name, keepalive);
		return download;
	}
	
	~QmaNetDownloadFile()
	{
		if(m_StreamWrite != null)
		{
			m_StreamWrite.Close();
			m_StreamWrite = null;
		}
	}

	protected override void PreRequest(HttpWebRequest request)
	{
		if (m_Info.IsLoaded())
		{
			// Three cases are compared against the recorded length. A file longer than recorded
			// resets the record and sends no extra header. A file of equal length is revalidated
			// with If-Modified-Since. A shorter non-empty file resumes, so 4000 of 10000 bytes
			// sends Range: bytes=4000-.
			if (m_StreamWrite.Length > m_Info.contentsLength)
			{
				m_Info.lastModified = string.Empty;
				m_Info.contentsLength = -1;
				m_Info.Save();
			}
			else if (m_StreamWrite.Length == m_Info.contentsLength)
			{
				if (!string.IsNullOrEmpty(m_Info.lastModified))
				{
					// m_Request is the same object as request here, because ExecuteGet assigns it
					// before calling PreRequest.
					m_Request.IfModifiedSince = DateTime.Parse(m_Info.lastModified);
				}
			}
			else if(m_StreamWrite.Length != 0)
			{
				request.AddRange((int)m_StreamWrite.Length);
			}
		}

		// KeepAliveをやめてみる
		request.KeepAlive = false;

		request.ServicePoint.ConnectionLimit = ServicePointManager.DefaultConnectionLimit;
	}

	protected override void Resposse(HttpWebResponse response)
	{
		try
		{
			m_CodeCurrent = QmaRequestStatus.Code.ResponseStreamFailed;
			
			if (response.StatusCode == HttpStatusCode.OK)
			{
				// A 200 means the server sent the whole body rather than a range, so any earlier
				// bytes are discarded by recreating the file empty.
				if(m_Readed != 0)
				{
					// ファイルにアペンドがあるかもしれないので
					m_StreamWrite.Close();
					m_StreamWrite = new FileStream(m_dstPath, FileMode.Create, FileAccess.Write);
					m_Readed = 0;
				}
				m_Info.contentsLength = response.ContentLength;
				m_Info.lastModified = response.Headers.Get("Last-Modified");
				m_Info.Save();
			}
			else if (response.StatusCode == HttpStatusCode.PartialContent)
			{
				// A 206 leaves the recorded full length unchanged, because its Content-Length
				// covers only the remaining bytes.
				m_Info.lastModified = response.Headers.Get("Last-Modified");
				m_Info.Save();
			}

			byte[] buf = new byte[4096];
			using (Stream stream = response.GetResponseStream())
			{
				// The expected total is what was already on disk plus this body, so 4000 kept
				// bytes and a 6000-byte range give 10000.
				m_Length = m_Readed + response.ContentLength;

				int ret;
				// Reads 4096-byte chunks until the stream ends or Abort is called; the final
				// zero-byte read writes nothing.
				do
				{
					ret = stream.Read(buf, 0, buf.Length);
					m_StreamWrite.Write(buf, 0, ret);
					m_Readed += ret;
				} while(ret > 0 && !IsAbort());
			}
			m_StreamWrite.Close();
			m_StreamWrite = null;
			
			m_CodeCurrent = QmaRequestStatus.Code.OK;
			SetFinish(QmaRequestStatus.Code.OK);
		}
		catch(WebException e)
		{
			WebExceptionProc(m_CodeCurrent, e);
		}
		finally
		{
			if(m_StreamWrite != null)
			{
				m_StreamWrite.Close();
				m_StreamWrite = null;
			}

			// These checks run after SetFinish, and the length check comes last, so a download
			// aborted part-way ends with ResponseStreamFailed rather than UserAbort.
			if (IsAbort())
			{
				SetError(QmaRequestStatus.Code.UserAbort, null);
			}

			if (m_Readed != m_Length)
			{
				m_CodeCurrent = QmaRequestStatus.Code.ResponseStreamFailed;
				SetError(m_CodeCurrent, null);
			}
		}
	}

	protected override void OnFinish()
	{
		// Covers paths where Resposse never ran, such as a failed EndGetResponse, which would
		// otherwise leave the appended file open.
		if(m_StreamWrite != null)
		{
			m_StreamWrite.Close();
			m_StreamWrite = null;
		}
	}
}
