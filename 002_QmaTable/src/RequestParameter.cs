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
