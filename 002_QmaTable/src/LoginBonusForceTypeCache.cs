/*
 * Collects login bonus entries parsed from a response list. Parse appends to the list without
 * clearing it, and Find reads an entry by its position.
 */
using System.Collections.Generic;

public class LoginBonusForceTypeCache : ResponseCacheBase<LoginBonusForceTypeCache>
{
	#region プロパティ
	private List<QmaLoginBonusForceInstanceData> list;
	public List<QmaLoginBonusForceInstanceData> List { get { return new List<QmaLoginBonusForceInstanceData>(list); } }
	#endregion

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		list = new List<QmaLoginBonusForceInstanceData>();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse( object _obj )
	{
		List<object> ForceList = _obj as List<object>;
		for ( int i = 0; i < ForceList.Count; i++ )
		{
			Dictionary<string, object> dic = ForceList[i] as Dictionary<string, object>;
			// A non-dictionary element ends parsing there; entries already added stay.
			if( dic == null ) return;
			QmaLoginBonusForceInstanceData p = new QmaLoginBonusForceInstanceData();
			p.Parse( dic );
			list.Add( p );
		}
	}

	#region メソッド
	/// <summary>
	/// 取得
	/// </summary>
	/// <param name="_loginBonusId">取得したいログボのデータ</param>
	public QmaLoginBonusForceInstanceData Find( uint _loginBonusId )
	{
		QmaLoginBonusForceInstanceData result = null;
		// The id is used as a list index and is not compared with any field of the entries.
		result = list[(int)_loginBonusId];
		return result;
	}
    #endregion
}
