using System.Collections.Generic;

public class TransitCache : ResponseCacheBase<TransitCache>
{
	/// <summary>
	/// False until a response containing garvetra_id is parsed.
	/// </summary>
	bool completeGarvetraId;

	#region プロパティ
	public bool CompleteGarvetraId
	{
		get
		{
			return completeGarvetraId;
		}
	}
	#endregion

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">レスポンス</param>
	public override void Parse(object _obj)
	{
		Dictionary<string, object> dic = _obj as Dictionary<string, object>;

		if (dic == null)
		{
			return;
		}

		if (dic.ContainsKey("garvetra_id"))
		{
			// Any non-zero number means true; a missing key leaves the earlier value.
			this.completeGarvetraId = int.Parse(dic["garvetra_id"] + string.Empty) == 0 ? false : true;
		}
	}
}
