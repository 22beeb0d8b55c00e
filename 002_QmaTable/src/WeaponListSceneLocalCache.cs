/*
 * Gives the weapon list scene one place to read shared data. The party, user and weapon lists are
 * read from their cache singletons on each access. The selected character is looked up by the id
 * stored through SetChara. Each read of the two hand weapon properties builds a new empty
 * instance.
 */
using QmaEnums;
using System.Collections.Generic;

internal class WeaponListSceneLocalCache
{
	#region 情報取得
	/// <summary>
	/// Holds its default value until SetChara is called, and CharaData looks it up again on every
	/// read.
	/// </summary>
	private CharaId m_charaId;
	// 編成リスト
	public QmaCharacterInstanceData[] PartyData { get { return CharacterCache.Instance.List.ToArray(); } }
	// ユーザーリスト
	public QmaUserInstanceData UserData { get { return UserDataCache.Instance.Get(); } }
	// 選択キャラクター
	public QmaCharacterInstanceData CharaData { get { return CharacterCache.Instance.Find( m_charaId ); } }

	// 所持リスト
	public List<QmaWeaponInstanceData > WeaponList { get { return ResponseCacheBase<WeaponCache>.Instance.List; } }
	// 右手武器
	public QmaWeaponInstanceData WeaponR { get { return new QmaWeaponInstanceData(); } }
	// 右手武器詳細
	public QmaTableTypes.WeaponDetail WeaponDetailR { get { return WeaponR.Detail; } }
	// 左手武器
	public QmaWeaponInstanceData WeaponL { get { return new QmaWeaponInstanceData(); } }
	// 左手武器詳細
	public QmaTableTypes.WeaponDetail WeaponDetailL { get { return WeaponL.Detail; } }
    // 魔力数
    public uint Magica { get { return UserDataCache.Instance.Get().Magica; } }
	#endregion

	// キャラクター情報を設定
	public void SetChara( CharaId charaId )
	{
		m_charaId = charaId;
	}
}
