/// <summary>
/// ビルド定義を行っています
/// </summary>
public enum NetBuildTarget
{
    /// <summary>
    /// ローカル
    /// </summary>
    Local,
    /// <summary>
    /// 開発
    /// </summary>
    Develop,
    /// <summary>
    /// QC
    /// </summary>
    QC,
    /// <summary>
    /// ステージング
    /// </summary>
    Staging,
    /// <summary>
    /// 本番
    /// </summary>
    Product,
    /// <summary>
    /// 外部 Apple
    /// </summary>
    ExApple,
    /// <summary>
    /// 外部 Google
    /// </summary>
    ExGoogle,
    /// <summary>
    /// ローカル 個人用
    /// </summary>
    LocalDraretor,
}
