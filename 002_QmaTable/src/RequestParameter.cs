/// <summary>
/// 汎用リクエストデリゲート
/// </summary>
public delegate void RequestDelegate(RequestParameter _parameter);

/// <summary>
/// 汎用リクエストコルーチンデリゲート
/// </summary>
public delegate void RequestCoroutineDelegate(RequestCoroutine _sender);

/// <summary>
/// リクエストタイプ定義を行っています
/// </summary>
public enum RequestType
{
    /// <summary>
    /// API
    /// </summary>
    Api,
    /// <summary>
    /// その他 (各IABなど)
    /// </summary>
    Other,
    /// <summary>
    /// MAX
    /// </summary>
    Max,
}

/// <summary>
/// 送信タイプ定義を行っています
/// </summary>
public enum MethodTypes
{
    /// <summary>
    /// No explicit values, so GET is 0 and POST is 1 by declaration order.
    /// </summary>
    GET,
    POST,
};

/// <summary>
/// 受信タイプ定義を行っています
/// </summary>
public enum ResponseTypes
{
    /// <summary>
    /// TEXT is 0 and BYTE is 1; reordering the members changes these values.
    /// </summary>
    TEXT,
    BYTE
};

/// <summary>
/// 強制遷移判定デリゲート
/// </summary>
public delegate bool FoceMoving(RequestParameter _parameter);

/// <summary>
/// リクエスト情報
/// </summary>
public class RequestParameter
{
    public RequestType RequestType = RequestType.Api;
    public string Url = string.Empty;
    public System.Collections.Hashtable Parameter;
    public string RequestId = string.Empty;
    public long RetryInfo;
    public RequestDelegate UserDelegate;
    public object UserData;
    public RequestDelegate CloseDelegate;
    public RequestDelegate FaildDelegate;
    public bool ManualRetry;
    public FoceMoving ForceMovingDelegate;
    public RequestDelegate RetryDelegate;
    public bool EnableRetry = true;
    public System.Collections.Hashtable Response;
    public string UserError = string.Empty;
    public bool MismatchContentType;
}
