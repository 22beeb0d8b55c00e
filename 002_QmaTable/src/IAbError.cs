/// <summary>
/// AssetBundleのエラー情報インターフェース
/// </summary>
public interface IAbError
{
	/// <summary>
	/// ステータスコード
	/// </summary>
	QmaRequestStatus.Code statusCode { get; }
	/// <summary>
	/// HTTP例外クラス
	/// </summary>
	System.Net.WebException exception { get; }
}
