/*
 * Maps network failures to status codes and builds the user-facing message for a code.
 * GetStatusCode prefers what the WebException reveals over the caller's default.
 */
using System.Net;

/// <summary>
/// 通信ステータス
/// </summary>
public static class QmaRequestStatus
{
	/// <summary>
	/// HTTPのステータスはその番号のまま入る
	/// </summary>
	public enum Code
	{
		OK = 0,
		NotModified = 304,
		/// <summary>
		/// Codes from 1000 count up by one, so UserAbort is 1001 and Timeout is 1002.
		/// </summary>
		UnknownError = 1000,
		UserAbort,
		Timeout,
		StorageError,
		UnConnectionError,
		ConnectionBeginError,
		ConnectionBeginErrorException,
		ConnectionBeginErrorWebException,
		ConnectFailure,
		ConnectFailureException,
		ConnectFailureWebException,
		SendFailure,
		SendFailureException,
		SendFailureWebException,
		ResponseBegineError,
		ResponseBegineErrorException,
		ResponseBegineErrorWebException,
		ResponseStreamFailed,
		ResponseFailedException,
		ResponseFailedWebException,
		UnityWebRequestErrror,
	}

	public static Code GetStatusCode(Code _default, WebException _exception)
	{
		if (_exception == null)
		{
			return _default;
		}
		switch (_exception.Status)
		{
			case WebExceptionStatus.ProtocolError:
				HttpWebResponse response = _exception.Response as HttpWebResponse;
				if (response != null)
				{
					// The HTTP status becomes the code directly, so 404 gives (Code)404 even
					// though no member has that name.
					return (Code)(int)response.StatusCode;
				}
				break;
			case WebExceptionStatus.Timeout:
				return Code.Timeout;
			case WebExceptionStatus.RequestCanceled:
				return Code.UserAbort;
			case WebExceptionStatus.NameResolutionFailure:
			case WebExceptionStatus.ProxyNameResolutionFailure:
			case WebExceptionStatus.ConnectFailure:
				return Code.UnConnectionError;
		}
		// Other statuses, and a protocol error without an HTTP response, fall back to _default.
		return _default;
	}

	/// <summary>
	/// Also called from network threads; without a string table only the code is given
	/// </summary>
	public static string GetStatusMessage(Code _code)
	{
		string message = string.Empty;
		// Lookup failures are swallowed, so the message degrades to the code alone, for example
		// "(1002)" for Timeout.
		try
		{
			message = Master.StringAccessor.Get("DIALOG_CONNECTION_MESSAGE_ERROR");
		}
		catch (System.Exception)
		{
		}
		return message + "(" + (int)_code + ")";
	}

	public static string GetStatusMessage(Code _code, WebException _exception)
	{
		return GetStatusMessage(GetStatusCode(_code, _exception));
	}
}
