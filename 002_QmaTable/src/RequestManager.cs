/*
 * RequestCoroutine sends one request. It serializes and encrypts the parameters, polls the HTTP
 * requestor until it is done or times out, and parses the JSON reply into
 * RequestParameter.Response. It also records a status code and messages. RequestManager queues
 * RequestParameters and processes them one at a time in a single coroutine. It retries failed
 * sends, then passes each request to the matching delegate. Its onResponse hook runs inside
 * Execute before the retry decision, so a subclass's ResponseHandling can turn a parsed reply into
 * a failure that gets retried.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// 1件のリクエストの送受信
/// </summary>
public class RequestCoroutine
{
	/// <summary>
	/// 暗号化された本文のコンテントタイプ
	/// </summary>
	public const string CryptContentType = "application/octet-stream";

	private RequestParameter parameter;
	private RequestCoroutineDelegate finishDelegate;

	public QmaRequestStatus.Code StatusCode = QmaRequestStatus.Code.OK;
	public string Error = string.Empty;
	public string UserError = string.Empty;

	public RequestParameter Parameter
	{
		get { return parameter; }
	}

	public RequestCoroutine(RequestParameter _parameter, RequestCoroutineDelegate _finishDelegate)
	{
		parameter = _parameter;
		finishDelegate = _finishDelegate;
	}

	/// <summary>
	/// 送信して応答を待つ。応答はRequestParameter.Responseに入る
	/// </summary>
	public IEnumerator Execute(float _timeout)
	{
		NetEnvironment env = SingletonBehaviour<NetEnvironment>.Instance;
		Crypt crypt = new Crypt();
		// Cleared first so a failed attempt keeps no reply from an earlier one.
		parameter.Response = null;
		parameter.MismatchContentType = false;

		HttpWebRequestor requestor = new HttpWebRequestor(env.ProxyHost, env.ProxyPort, parameter.Url, crypt.Encrypt(Json.Serialize(parameter.Parameter)));
		requestor.RequestContentType = CryptContentType;
		requestor.Request();

		// The deadline is in real UTC time and is checked once per frame.
		DateTime limit = DateTime.UtcNow.AddSeconds(_timeout);
		while (!requestor.IsDone && DateTime.UtcNow < limit)
		{
			yield return null;
		}

		if (!requestor.IsDone)
		{
			setError(QmaRequestStatus.Code.Timeout, "RequestCoroutine: timeout " + parameter.Url);
		}
		else if (requestor.IsFailed)
		{
			StatusCode = requestor.StatusCode;
			Error = requestor.Error;
			UserError = requestor.UserError;
		}
		else
		{
			try
			{
				byte[] bytes = requestor.ResponceBytes;
				string text;
				// Only a reply typed as octet-stream is decrypted. Any other type is read as plain
				// text and flagged in MismatchContentType.
				if ((requestor.ResponceContentType ?? string.Empty).StartsWith(CryptContentType))
				{
					text = crypt.Decrypt(ref bytes);
				}
				else
				{
					parameter.MismatchContentType = true;
					text = requestor.Text;
				}
				Dictionary<string, object> response = Json.Deserialize(text) as Dictionary<string, object>;
				if (response == null)
				{
					// A reply that is valid JSON but not an object counts as a parse failure.
					throw new FormatException("response is not a JSON object");
				}
				parameter.Response = new Hashtable(response);
			}
			catch (Exception e)
			{
				setError(QmaRequestStatus.Code.ResponseFailedException, "RequestCoroutine: " + e.Message);
			}
		}

		// Called on success and failure alike.
		if (finishDelegate != null)
		{
			finishDelegate(this);
		}
	}

	private void setError(QmaRequestStatus.Code _code, string _error)
	{
		StatusCode = _code;
		Error = _error;
		UserError = QmaRequestStatus.GetStatusMessage(_code);
	}
}

/// <summary>
/// リクエストを順番に送信し、リトライと結果の振り分けを行う
/// </summary>
public class RequestManager<T> : SingletonBehaviour<T> where T : RequestManager<T>
{
	private const string LoadingTag = "RequestManager";

	private Queue<RequestParameter> requestQueue = new Queue<RequestParameter>();
	private bool isRunning = false;

	protected override void initialize()
	{
		base.initialize();
		requestQueue.Clear();
		isRunning = false;
	}

	private void OnDisable()
	{
		// Disabling the component stops its coroutine, so the flag is reset to let the next
		// PushRequest start a new runner. Queued requests remain in the queue.
		isRunning = false;
	}

	/// <summary>
	/// リクエストを積む
	/// </summary>
	public void PushRequest(RequestParameter _parameter)
	{
		requestQueue.Enqueue(_parameter);
		// Allowing only one runner at a time keeps requests in push order.
		if (!isRunning)
		{
			isRunning = true;
			StartCoroutine(coRequestQueue());
		}
	}

	/// <summary>
	/// 返却情報の共通処理。falseで失敗扱い
	/// </summary>
	protected virtual bool ResponseHandling(RequestParameter _parameter, ref QmaRequestStatus.Code _statusCode, ref string _error, ref string _userError)
	{
		return true;
	}

	private IEnumerator coRequestQueue()
	{
		while (requestQueue.Count > 0)
		{
			yield return coRequest(requestQueue.Dequeue());
		}
		isRunning = false;
	}

	private IEnumerator coRequest(RequestParameter _parameter)
	{
		NetEnvironmentKind env = SingletonBehaviour<NetEnvironment>.Instance.Environment;
		RequestCoroutine sender;
		int retry = 0;

		setLoading(true);
		while (true)
		{
			sender = new RequestCoroutine(_parameter, onResponse);
			yield return sender.Execute(env.NetworkTimeout);
			// With NetworkRetry at 2, a request gets at most 3 attempts. Attempts are
			// NetworkRetryWait real seconds apart, unaffected by timeScale.
			if (sender.StatusCode == QmaRequestStatus.Code.OK || !_parameter.EnableRetry || retry >= env.NetworkRetry)
			{
				break;
			}
			++retry;
			yield return new WaitForSecondsRealtime(env.NetworkRetryWait);
		}
		setLoading(false);

		_parameter.UserError = sender.UserError;
		if (sender.StatusCode == QmaRequestStatus.Code.OK)
		{
			// A ForceMovingDelegate that returns true takes over the success path, and
			// UserDelegate is skipped. If it throws, that counts as false.
			if (_parameter.ForceMovingDelegate == null || !invoke(_parameter.ForceMovingDelegate, _parameter))
			{
				invoke(_parameter.UserDelegate, _parameter);
			}
		}
		else if (_parameter.ManualRetry && _parameter.RetryDelegate != null)
		{
			// A failure goes to RetryDelegate when manual retry is set, otherwise to
			// FaildDelegate, and otherwise to UserDelegate with UserError already set.
			invoke(_parameter.RetryDelegate, _parameter);
		}
		else if (_parameter.FaildDelegate != null)
		{
			invoke(_parameter.FaildDelegate, _parameter);
		}
		else
		{
			invoke(_parameter.UserDelegate, _parameter);
		}
	}

	private void onResponse(RequestCoroutine _sender)
	{
		// Runs only when a reply was parsed, so timeouts and transport errors keep their codes.
		if (_sender.Parameter.Response == null)
		{
			return;
		}
		QmaRequestStatus.Code code = _sender.StatusCode;
		string error = _sender.Error;
		string userError = _sender.UserError;
		try
		{
			// A false return changes the code only if it was still OK. An exception is logged, and
			// whatever the handler had written so far is kept.
			if (!ResponseHandling(_sender.Parameter, ref code, ref error, ref userError) && code == QmaRequestStatus.Code.OK)
			{
				code = QmaRequestStatus.Code.UnknownError;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		_sender.StatusCode = code;
		_sender.Error = error;
		_sender.UserError = userError;
	}

	private void setLoading(bool _show)
	{
		Loading loading = SingletonBehaviour<Loading>.Instance;
		if (loading == null)
		{
			return;
		}
		if (_show)
		{
			loading.Show(LoadingTag);
		}
		else
		{
			loading.Hide(LoadingTag);
		}
	}

	private static void invoke(RequestDelegate _delegate, RequestParameter _parameter)
	{
		if (_delegate == null)
		{
			return;
		}
		try
		{
			_delegate(_parameter);
		}
		catch (Exception e)
		{
			// Handler exceptions are logged so the queue keeps running.
			Debug.LogException(e);
		}
	}

	private static bool invoke(FoceMoving _delegate, RequestParameter _parameter)
	{
		try
		{
			return _delegate(_parameter);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		return false;
	}
}
