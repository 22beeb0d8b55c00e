using System;
using UnityEngine;

[System.Serializable]
public class NetEnvironmentKind
{
    public string Name = string.Empty;                  // 環境名.

    public float NetworkTimeout = 5.0f;                 // 通信タイムアウト.

    public int NetworkRetry = 3;                        // 通信リトライ回数.

    public float NetworkRetryWait = 1.0f;               // 通信リトライ時のウェイト.

    /// <summary>
    /// Default points to localhost; each environment entry in the asset is expected to override it.
    /// </summary>
    public string RequestUrl = "http://localhost/index.php";            // リクエストのURL.
}

/// <summary>
/// NetEnvironment
/// 通信環境設定をAssetとして編集できるようにした。
/// 通信ビルドタグ、通信環境設定配列の実装。
/// プロキシ機能、ホスト名とポートを指定し対応
/// </summary>
public class NetEnvironment : SingletonBehaviour<NetEnvironment>
{
    /// <summary>
    /// プロキシ有無.
    /// </summary>
    [SerializeField]
    private bool useProxy = true;

    /// <summary>
    /// プロキシホスト.
    /// </summary>
    [SerializeField]
    private string proxyHost = string.Empty;

    /// <summary>
    /// プロキシポート.
    /// </summary>
    [SerializeField]
    private int proxyPort = 0;

    /// <summary>
    /// 通信環境配列.
    /// </summary>
    public NetEnvironmentKind[] Environments;

    /// <summary>
    /// 通信環境.
    /// </summary>
    public NetBuildTarget Target = NetBuildTarget.Develop;

    #region プロパティ

    /// <summary>
    /// プロキシを使用するかどうか.
    /// </summary>
    public bool UseProxy
    {
        get { return this.useProxy; }
        set { this.useProxy = value; }
    }

    /// <summary>
    /// プロキシホスト取得.
    /// </summary>
    public string ProxyHost
    {
        get
        {
            // With the proxy turned off an empty host is returned, which HttpWebRequestor treats
            // as no proxy.
            if (!this.useProxy) return string.Empty;

            return this.proxyHost;
        }
    }

    /// <summary>
    /// プロキシポート取得.
    /// </summary>
    public int ProxyPort
    {
        get
        {
            // Returns 0 with the proxy off, matching the empty host.
            if (!this.useProxy) return 0;

            return this.proxyPort;
        }
    }

    /// <summary>
    /// 選択されている環境設定を返す.
    /// </summary>
    public NetEnvironmentKind Environment
    {
        // The Target enum's integer value indexes Environments directly, so the array order in the
        // asset must match the enum order, and a short array throws IndexOutOfRangeException.
        get { return this.Environments[(int)this.Target]; }
    }

    /// <summary>
    /// 初期化処理.
    /// </summary>
    protected override void initialize()
    {
        base.initialize();
    }

    /// <summary>
    /// 終了時処理.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    #endregion
}
