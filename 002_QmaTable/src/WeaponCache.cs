/*
 * Caches the player's weapons in a list kept sorted by serial id. Parse applies a response's
 * refresh, update, add and delete sections in that order and then sorts, and Find's binary search
 * depends on that order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// 武器のキャッシュ情報クラス.
/// </summary>
public class WeaponCache : ResponseCacheBase<WeaponCache> {
	private List<QmaWeaponInstanceData> list;
	
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public WeaponCache() {}
	
	/// <summary>
	/// 武器のコピーリストを返します.
	/// </summary>
	/// <value>武器のコピーリスト.</value>
	public List<QmaWeaponInstanceData> List {
		// Returns a new list on each call, so callers can reorder or change it without touching
		// the cache; the weapon objects themselves are shared.
		get {return new List<QmaWeaponInstanceData>(list);}
	}
	
	protected override void Initialize() {
		base.Initialize();
		list = new List<QmaWeaponInstanceData>();
	}
	/// <summary>
	/// パース処理.
	/// </summary>
	/// <param name="_obj">レスポンス.</param>
	public override void Parse(System.Object _obj)
	{
		Dictionary<string, System.Object> dictionary = _obj as Dictionary<string, System.Object>;
		if ( dictionary == null ) {
			return ;
		}
		if ( dictionary.ContainsKey("refresh") ) {
			list.Clear();
			IList weaponList = dictionary["refresh"] as IList;
			for ( int i = 0; i < weaponList.Count; ++i ){
				var w = new QmaWeaponInstanceData();
				w.Parse( weaponList[i] );
				list.Add(w);
			}
		}
		// Replaces the entry that has the same serial. An update whose serial is not in the list
		// is dropped rather than added.
		if ( dictionary.ContainsKey("update") ) {
			IList weaponList = dictionary["update"] as IList;
			for ( int i = 0; i < weaponList.Count; ++i ){
				var w = new QmaWeaponInstanceData();
				w.Parse( weaponList[i] );
				for ( int j = list.Count - 1; j >= 0; j-- ){
					if ( w.SerialId != list[j].SerialId ) {
						continue;
					}
					list[j] = w;
					break;
				}
			}
		}
		if ( dictionary.ContainsKey("add") ) {
			IList weaponList = dictionary["add"] as IList;
			for ( int i = 0; i < weaponList.Count; ++i ){
				var w = new QmaWeaponInstanceData();
				w.Parse( weaponList[i] );
				list.Add(w);
			}
		}
		// Every entry is parsed in full, but only its serial is used to find the weapon to remove.
		if ( dictionary.ContainsKey("delete") ) {
			IList weaponList = dictionary["delete"] as IList;
			for ( int i = 0; i < weaponList.Count; ++i ){
				var w = new QmaWeaponInstanceData();
				w.Parse( weaponList[i] );
				for ( int j = list.Count - 1; j >= 0; j-- ){
					if ( w.SerialId != list[j].SerialId ) {
						continue;
					}
					list.RemoveAt(j);
					break;
				}
			}
		}
		// New weapons are appended at the end, so this sort is what keeps Find correct after an
		// add.
		sort();
	}

	/// <summary>
	/// ソート.
	/// </summary>
	private void sort(){
		list.Sort(
			(QmaWeaponInstanceData _lhs, QmaWeaponInstanceData _rhs)=>{
				if (_lhs == null && _rhs == null) {
					return 0;
				}
				if (_lhs == null) {
					return -1;
				}
				if (_rhs == null) {
					return 1;
				}
				if (_lhs.SerialId < _rhs.SerialId){
					return -1;
				}
				if (_lhs.SerialId > _rhs.SerialId){
					return 1;
				}
				return 0;
			}
			);
	}

	public QmaWeaponInstanceData Find( ulong _serialId ){
		QmaWeaponInstanceData ret = null;
		int sta = 0;
		int end = list.Count - 1;
		while ( sta <= end )
		{
			// Example: with serials 3, 8 and 12 and a search for 12, the first probe is index 1
			// (8), then sta moves to 2 and index 2 matches. A serial not present ends the loop and
			// returns null.
			int i = sta + ( end - sta ) / 2;
			QmaWeaponInstanceData w = list[i];
			if ( _serialId < w.SerialId )
			{
				end = i - 1;
			}else if ( _serialId > w.SerialId )
			{
				sta = i + 1;
			}else{
				return w;
			}
		}
		return ret;
	}


	/// <summary>
	/// 武器一覧を取得する.
	/// </summary>
	/// <returns>条件に合う武器情報リスト.</returns>
	public List<QmaWeaponInstanceData> FindFromWeaponId(uint _weaponId) {
		// Scans the whole list, so the results come back in serial order.
		return list.FindAll(
			(QmaWeaponInstanceData _data)=>{
				return _data.WeaponId == _weaponId;
			}
			);
	}
}
