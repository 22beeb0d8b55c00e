/*
 * Holds the outcome of one request made through QmaRequest. Callback stores the returned
 * RequestParameter and marks it finished, and a coroutine can wait for that with CoWaitForFinish
 * before reading isError, response or responseResult. Reading isError or response before any
 * response has arrived throws ArgumentException.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using QmaEnums;
using UnityEngine;

public class ResponseCallback
{
	//終了したかどうか
	private bool m_bFinish;

	//リクエスト先での返却
	private RequestParameter m_Response;

	public ResponseCallback()
	{
		this.m_bFinish = false;
	}

	//終了したかどうか
	public bool isFinish
	{
		get
		{
			return this.m_bFinish;
		}
	}

	//エラーかどうか
	public bool isError
	{
		get
		{
			if (this.m_Response == null)
			{
				throw new ArgumentException("response not recive");
			}
			else
			{
				return QmaRequest.IsErrorResponse(m_Response);
			}
		}
	}

	//レスポンス
	public RequestParameter response
	{
		get
		{
			if (m_Response == null)
			{
				throw new ArgumentException("response not recive");
			}
			else
			{
				return m_Response;
			}
		}
	}

	//result の情報
	public Dictionary<string, object> responseResult
	{
		get
		{
			// Returns null on an error response, when the response has no result key, or when that
			// value is not a Dictionary<string, object>.
			if (isError)
			{
				return null;
			}

			if (m_Response.Response.ContainsKey("result") == false)
			{
				return null;
			}

			return m_Response.Response["result"] as Dictionary<string, object>; ;
		}
	}

	/// <summary>
	/// 終了まで待機（他の更新処理が処理できるようになる）
	/// </summary>
	public IEnumerator CoWaitForFinish()
	{
		yield return new WaitWhile(() => isFinish == false);

		yield break;
	}

	/// <summary>
	/// リトライ処理
	/// </summary>
	public void Retry ()
    {
		// Clears the finished flag and resends the stored response, so a response must already be
		// present or the response getter throws.
		m_bFinish = false;
		SingletonBehaviour<QmaRequest>.Instance.RetryRequest(this.response);
	}

	/// <summary>
	/// レスポンスを取得
	/// </summary>
	/// <param name="_parameter"></param>
	public void Callback(RequestParameter _parameter)
	{
		m_Response = _parameter;
		m_bFinish = true;

	}

	/// <summary>
	/// レスポンスを取得（破棄用）
	/// </summary>
	/// <param name="_parameter"></param>
	public void CloseCallback(RequestParameter _parameter)
	{
		// Stores the response without marking the callback finished, so waiters in CoWaitForFinish
		// keep waiting.
		m_Response = _parameter;
	}

	/// <summary>
	/// エラー時処理
	/// </summary>
	public IEnumerator CoErrorDialog()
	{
		//エラー時処理
		if (this.isError == false)
		{
			yield break;
		}

		//エラーコード・メッセージを取得
		string errorCode = QmaRequest.GetErrorCode(this.response);
		string errorMessage = QmaRequest.GetErrorMessage(this.response);

		//エラーコードを表示
		Dialog dialog = DialogManager.Instance.Create();
		dialog.SetTitle(Dialog.Title.Caution);
		dialog.SetMessage(errorCode + "\n" + errorMessage);
		dialog.AddButtonSetOK(() => { });
		yield return new WaitWhile(() => dialog != null);
	}
}
