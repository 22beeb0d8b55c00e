/*
 * Base for table readers. A derived constructor calls CheckAndReadCSV with a table asset path,
 * which loads the CSV list from the "table" asset bundle and keeps it in csvData for the getters.
 * A second call on the same instance keeps the data already loaded.
 */
using UnityEngine;

/// <summary>
/// 以前の実装を、実装思想に合わない問題を回避しつつ、共通関数や変数の名前を整えた。
/// 現在この処理は非推奨で、本来はManagerなどシーン内で１度だけ実施し、 そこで作ったデータを渡す処理にしましょう。
/// こんな処理を作っちゃいけませんし、Unity嫌悪を加速させるのでご注意ください。
/// </summary>
public class GameDataCsvBase
{
	protected CsvAssetData.CsvDataList csvData;

	public GameDataCsvBase()
	{
	}


	/// <summary>
	/// CSVデータのチェックと読み込み
	/// 使用について注意、破壊的定義がある模様(既に読み込まれていたらやめるみたい)
	/// </summary>
	protected void CheckAndReadCSV( string bundlePath )
	{
		// 既に読んでいたら終了する
		if(null != csvData) return;

		csvData = ReadCSV( bundlePath );
	}


	/// <summary>
	/// CSV読み込み
	///  パッと見、内部に何かないが非推奨。
	/// </summary>
	public static CsvAssetData.CsvDataList ReadCSV( string bundlePath )
	{
		CsvAssetData.CsvDataList retObj = null;

		retObj = AssetBundleManager.CreateResource<CsvAssetData.CsvDataList>("table", bundlePath);

		return retObj;
	}
}
