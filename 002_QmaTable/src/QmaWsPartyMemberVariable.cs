using UnityEngine;
using System.Collections.Generic;

using MiniJSON;

/// <summary>
/// 100%属人的な実装している
/// 
/// パーティーメンバー間で同じデータを持つ場合、
/// 重複しないようにする為の名称とコードのラップします。
/// 
/// 現状、全パーティーメンバー間で全部引っさらっていくので、
/// 保持できる変数としては、ルーム内で参照する
/// </summary>
public class QmaWsPartyMemberVariable
{
	private QmaWsVariableManager m_VarMan;
	private string m_MyId;


	public QmaWsPartyMemberVariable(QmaWsVariableManager var_man,string id)
	{
		m_VarMan = var_man;
		m_MyId = id;
	}

	// パーティーメンバーの変数の完全名を作成する。
	public static string MakeFullName(string name,string id)
	{
		// For example name "score" and id "p1" give "score@p1"; an @ inside the name makes the
		// split ambiguous.
		return name + "@" + id;
	}

	public void AddHashValue(Dictionary<string,object>	hash,string name,object var)
	{
		string	fullname = MakeFullName (name, m_MyId);
		// Each value is stored as a JSON string, and Get deserializes it back, so nested values
		// keep their structure.
		string	fullvalue = Json.Serialize (var);

		QmaHashtable.AddHashValue (hash, fullname, fullvalue);
	}

	/// <summary>
	/// 自分の変数を取得
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public object GetSelf(string name)
	{
		return Get(name,m_MyId);
	}

	/// <summary>
	/// 指定した名前、IDの情報を取得する
	/// </summary>
	/// <param name="name"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	public object Get(string name,string id)
	{
		string 	fullname = MakeFullName (name, id);
		string	value_string = m_VarMan.GetValue<string>(fullname);
		// Numbers come back in MiniJSON's types (long or double), not the type that was stored.
		object	value = Json.Deserialize (value_string);
		return value;
	}

	/// <summary>
	/// IDの名前が登録されているか
	/// </summary>
	/// <param name="name"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	public bool IsContains(string name,string id)
	{
		string 	fullname = MakeFullName (name, id);
		return m_VarMan.IsContains (fullname);
	}

}
