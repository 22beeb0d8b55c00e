/*
 * Caches the player's data in a single QmaUserInstanceData created in Initialize. Each Parse feeds
 * the response into that same object, so between calls to Initialize, Get returns the same
 * instance.
 */
using UnityEngine;
using System;

/// <summary>
/// ユーザー情報キャッシュ情報クラス.
/// </summary>
public class UserDataCache : ResponseCacheBase<UserDataCache> {
	private QmaUserInstanceData playerInstance;

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public UserDataCache() {}
	
	protected override void Initialize() {
		base.Initialize();
		playerInstance = new QmaUserInstanceData();
	}
	
	public override void Parse(System.Object _obj)
	{
		// プレイヤー情報
		playerInstance.Parse(_obj);
	}
	
	/// <summary>
	/// プレイヤー情報.
	/// </summary>
	public QmaUserInstanceData Get() {
		return playerInstance;
	}
}
