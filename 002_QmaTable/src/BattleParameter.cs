/*
 * Defines member data and party ordering for a battle. BattleEmblemBonus holds red, blue and green
 * bonus values that start at a base of 1000 and receive sums from fragments via
 * BattleMemberStatus.CalcEmblemBonus. BattleMemberStatus carries one member's equipment, stats and
 * skill ids and resolves them through master-data accessors. BattleParty keeps the members both in
 * received (origin) order and in view order, with two index maps between them; in multi mode the
 * local player is moved to view index 0. SetMember creates all of BattleParty's lists, so it must
 * be called first, and most local-player queries throw unless the party was set as multi.
 */
using System;
using System.Collections.Generic;
using QmaTableTypes;

/**<summary>紋章の加護のボーナス</summary>
*/
[Serializable]
public class BattleEmblemBonus
{
  /// <summary>
  /// Clear resets each color to this value, and GetBonus returns it for None.
  /// </summary>
  public static readonly int EmblemBonusBase = 1000;

  int m_Red;
  int m_Blue;
  int m_Green;

  /// <summary>
  /// A new instance has all three fields at 0, not at the base, so Clear must run before AddBonus.
  /// </summary>
  public void Clear()
  {
    m_Red = EmblemBonusBase;
    m_Blue = EmblemBonusBase;
    m_Green = EmblemBonusBase;
  }
  public int red { get { return m_Red; } }
  public int blue { get { return m_Blue; } }
  public int green { get { return m_Green; } }

  /// <summary>
  /// None is ignored; any enum value outside the four listed cases throws.
  /// </summary>
  public void AddBonus(QmaEnums.Emblem emblem, int add)
  {
    switch (emblem)
    {
      case QmaEnums.Emblem.None:
        break;
      case QmaEnums.Emblem.Red:
        m_Red += add;
        break;
      case QmaEnums.Emblem.Blue:
        m_Blue += add;
        break;
      case QmaEnums.Emblem.Green:
        m_Green += add;
        break;
      default:
        throw new System.Exception();
    }
  }

  /// <summary>
  /// Returns the base for None and the accumulated value for a color; any other value throws.
  /// </summary>
  public int GetBonus(QmaEnums.Emblem emblem)
  {
    switch (emblem)
    {
      case QmaEnums.Emblem.None:
        return EmblemBonusBase;
      case QmaEnums.Emblem.Red:
        return red;
      case QmaEnums.Emblem.Blue:
        return blue;
      case QmaEnums.Emblem.Green:
        return green;
      default:
        break;
    }

    throw new System.Exception();
  }
}

/**<summary>対戦設定</summary>
  マルチでは プレイヤーステータスの順番が、サーバから受け取った memberList に依存する。
  サーバがプレイヤーを退場させると、他プレイヤーが押し出されてくる仕様なので
  シングル用、マルチ用の(真)の インデックスというものが出来た。
  
  	オリジン・・・パーティ受信順。
  	ビュー・・・・マルチのときだけ変わるインデックスで、自分、右、上、左で定まるインデックス
*/
[Serializable]
public class BattleMemberStatus
{
  // WAMP用
  public string idPlayer;
  public uint idUser;

  public string comment;
  public string name;

  // キャラ情報
  public QmaEnums.CharaId idChara;
  public uint idWeapon;
  public uint idBody;
  public uint idHead;
  public uint idFace;
  public uint idAcc1;
  public uint idAcc2;

  // パラメータ
  public QmaEnums.QuizGenre idSpellBook;
  public uint level;
  public uint hp;
  public uint atk;
  public uint def;
  public uint tec;
  public uint mnd;

  // スキル情報
  public uint idSpSkill;

  public List<uint> charaSkills;
  public List<uint> weaponSkills;
  public List<BattleFragmentsSkill> fragments;

  /// <summary>
  /// The three lists start out empty.
  /// </summary>
  public BattleMemberStatus()
  {
    charaSkills = new List<uint>();
    weaponSkills = new List<uint>();
    fragments = new List<BattleFragmentsSkill>();
  }

  // 武器スキルの倍率段数
  public int weaponMaxSkill { get { return weaponSkills.Count; } }

  public int GetSpGaugeMax()
  {
    // Looks up the SP skill by idSpSkill and narrows its need_gauge_value to int.
    return (int)QmaTable.SpSkillAccessor.GetInstance().Find(idSpSkill).need_gauge_value;
  }

  public void GetSpSkillInfo(out string sp_skill_name, out SpSkillEffectDetail[] effectList)
  {
    SpSkillDetail detail = Master.SpSkillAccessor.Find(idSpSkill);
    sp_skill_name = detail.sp_name;
    var accessor = Master.SpSkillEffectAccessor;
    // The effects come back ordered by their seq value.
    effectList = accessor.GetFromSpEffectIdOrderBySeq(detail.sp_effect_id).ToArray();
  }

  public QmaEnums.SkillEffectType GetSpSkillEffectType()
  {
    SpSkillDetail detail = Master.SpSkillAccessor.Find(idSpSkill);
    var accessor = Master.SkillAccessor;
    // Only the first effect type of the linked skill is returned.
    return accessor.Find(detail.skill_id).effect_type1;
  }

  public EquipSet ConvertEquipSet()
  {
    EquipSet item = new EquipSet();
    item.EquipWeaponSerial = 0;
    item.EquipWeaponId = idWeapon;
    // The weapon is looked up unconditionally, unlike the avatar slots below.
    item.EquipBaseWeaponId = Master.WeaponAccessor.Find(idWeapon).weapon_base_id;
    item.HeadId = idHead;
    // An id of 0 marks an empty slot, so the matching AcId field is left at its default.
    if (idHead != 0)
    {
      item.HeadAcId = Master.AvatarItemAccessor.Find(idHead).ac_avatar_id;
    }
    item.FaceId = idFace;
    if (idFace != 0)
    {
      item.FaceAcId = Master.AvatarItemAccessor.Find(idFace).ac_avatar_id;
    }
    item.BodyId = idBody;
    if (idBody != 0)
    {
      item.BodyAcId = Master.AvatarItemAccessor.Find(idBody).ac_avatar_id;
    }
    item.AvtAcc1Id = idAcc1;
    if (idAcc1 != 0)
    {
      item.AvtAcc1AcId = Master.AvatarItemAccessor.Find(idAcc1).ac_avatar_id;
    }
    item.AvtAcc2Id = idAcc2;
    if (idAcc2 != 0)
    {
      item.AvtAcc2AcId = Master.AvatarItemAccessor.Find(idAcc2).ac_avatar_id;
    }
    return item;
  }

  //紋章の加護の割合
  public BattleEmblemBonus CalcEmblemBonus()
  {
    BattleEmblemBonus emblemBonus = new BattleEmblemBonus();
    // Clear is required so that each color starts from 1000 before the fragment bonuses are added.
    emblemBonus.Clear();

    // 紋章
    for (int i = 0; i < this.fragments.Count; i++)
    {
      var fragments = this.fragments[i];

      // Fragment slots with id 0 are skipped.
      if (fragments.fragments_id != 0)
      {
        FragmentsDetail fragmentsDetail = Master.FragmentsAccessor.Find(fragments.fragments_id);
        uint bonus = UtilsEnum.GetFragmentsEmblemBonus(fragmentsDetail.rarity);
        //ボーナス数値を10~に戻す
        bonus *= 10;
        emblemBonus.AddBonus(fragmentsDetail.emblem, (int)bonus);
      }
    }

    return emblemBonus;
  }
};

/// <summary>
/// Holds the party in two orders. In single mode both index maps are the identity, and every method
/// that asks about the local player throws InvalidOperationException.
/// </summary>
public class BattleParty
{
  //対戦パーティ　生
  List<BattleMemberStatus> m_BattleMemberOrg;
  //対戦パーティ　見た目順
  List<BattleMemberStatus> m_BattleMemberView;
  //Origin→View
  List<int> m_IdxConvertView2Origin;
  //View→Origin
  List<int> m_IdxConvertOrigin2View;

  string m_IdMyself;
  int m_IdxMyselfView;
  bool m_IsMulti;

  public BattleParty() { }

  public List<BattleMemberStatus> GetOrgList()
  {
    return m_BattleMemberOrg;
  }

  public void SetMember( List<BattleMemberStatus> list, string idMyself, bool isMulti )
  {
    // All lists are recreated, so each call replaces the previous party entirely.
    m_BattleMemberOrg = new List<BattleMemberStatus>();
    m_BattleMemberView = new List<BattleMemberStatus>();
    m_IdxConvertView2Origin = new List<int>();
    m_IdxConvertOrigin2View = new List<int>();

    m_IdxMyselfView = -1;

    for ( int i = 0; i < list.Count; ++i )
    {
      m_BattleMemberOrg.Add( list[i] );
      m_BattleMemberView.Add( list[i] );

      // The first member whose idPlayer matches idMyself is taken as the local player.
      if ( m_IdxMyselfView < 0 && list[i].idPlayer.CompareTo( idMyself ) == 0 )
      {
        m_IdxMyselfView = i;
      }

      m_IdxConvertView2Origin.Add( i );
    }

    //失敗するべきではないけど、0で遊んどこう
    if ( m_IdxMyselfView < 0 ) { m_IdxMyselfView = 0; }

    m_IdMyself = idMyself;
    m_IsMulti = isMulti;

    //Multiは自分が0番目になるように入れ替え
    if ( isMulti )
    {
      // Example: origin [A,B,C,D] with myself C at 2 gives view [C,A,B,D] and a View2Origin of
      // [2,0,1,3].
      BattleMemberStatus org = m_BattleMemberView[m_IdxMyselfView];
      int orgIdx = m_IdxConvertView2Origin[m_IdxMyselfView];

      m_BattleMemberView.RemoveAt( m_IdxMyselfView );
      m_BattleMemberView.Insert( 0, org );

      m_IdxConvertView2Origin.RemoveAt( m_IdxMyselfView );
      m_IdxConvertView2Origin.Insert( 0, orgIdx );

      m_IdxMyselfView = 0;
    }

    // Inverts View2Origin: entry i is the view position that holds origin i. For the example above
    // this gives [1,2,0,3].
    for ( int i = 0; i < m_IdxConvertView2Origin.Count; ++i )
    {
      int idx = -1;

      for ( int j = 0; j < m_IdxConvertView2Origin.Count; ++j )
      {
        if ( i == m_IdxConvertView2Origin[j] ) { idx = j; break; }
      }

      if ( idx < 0 ) throw new System.Exception();

      m_IdxConvertOrigin2View.Add( idx );
    }
  }

  public int GetMemberCount()
  {
    return m_BattleMemberView.Count;
  }

  public BattleMemberStatus GetStatusFromOrigin( int idx )
  {
    return m_BattleMemberOrg[idx];
  }

  public BattleMemberStatus GetStatusFromView( int idx )
  {
    return m_BattleMemberView[idx];
  }

  /// <summary>
  /// Searches in view order and returns null when no member matches.
  /// </summary>
  public BattleMemberStatus GetStatusFromPlayerId( string idPlayer )
  {
    for ( int i = 0; i < m_BattleMemberView.Count; ++i )
    {
      if ( m_BattleMemberView[i].idPlayer.CompareTo( idPlayer ) == 0 )
      {
        return m_BattleMemberView[i];
      }
    }
    return null;
  }

  public BattleMemberStatus[] GetArrayFromOrigin()
  {
    return m_BattleMemberOrg.ToArray();
  }

  public BattleMemberStatus[] GetArrayFromView()
  {
    return m_BattleMemberView.ToArray();
  }

  public int GetMyselfViewIndex()
  {
    if ( m_IsMulti )
    {
      // In multi mode SetMember always leaves this at 0.
      return m_IdxMyselfView;
    }
    throw new InvalidOperationException();
  }

  public int GetMyselfOriginIndex()
  {
    if ( m_IsMulti )
    {
      return m_IdxConvertView2Origin[m_IdxMyselfView];
    }
    throw new InvalidOperationException();
  }

  public BattleMemberStatus GetStatusMyself()
  {
    if ( m_IsMulti )
    {
      return m_BattleMemberView[m_IdxMyselfView];
    }
    throw new InvalidOperationException();
  }

  public int GetViewIndexFromPlayerId( string idPlayer )
  {
    if ( m_IsMulti )
    {
      for ( int i = 0; i < m_BattleMemberView.Count; ++i )
      {
        if ( m_BattleMemberView[i].idPlayer.CompareTo( idPlayer ) == 0 ) return i;
      }
      return -1;
    }
    throw new InvalidOperationException();
  }

  public int GetOriginIndexFromPlayerId( string idPlayer )
  {
    if ( m_IsMulti )
    {
      // Bounded by the view count, which equals the origin count because both lists hold the same
      // members.
      for ( int i = 0; i < m_BattleMemberView.Count; ++i )
      {
        if ( m_BattleMemberOrg[i].idPlayer.CompareTo( idPlayer ) == 0 ) return i;
      }
      return -1;
    }
    throw new InvalidOperationException();
  }

  public int ConvertIndexOriginToView( int idxOrg )
  {
    return m_IdxConvertOrigin2View[idxOrg];
  }
  public int ConvertIndexViewToOrigin( int idxView )
  {
    return m_IdxConvertView2Origin[idxView];
  }

  /// <summary>
  /// 生存してる中で、一番早く入室したのがホストだという考えのもと。
  /// in C++
  /// 退室する前が、マルチ対戦クライアントのホストだった時、ホスト返しは発生しない。ショック！！
  /// </summary>
  /// <param name="memberList"></param>
  /// <returns></returns>
  public bool IsHost( QmaWampMemberList memberList )
  {
    // Walks the members in origin order, and the first one marked alive decides: the caller is
    // host only if that member is the local player. An empty member list counts as host, and a
    // party member missing from the list means not host.
    if ( m_IsMulti )
    {
      if ( memberList.memberCount == 0 ) return true;

      for ( int i = 0; i < m_BattleMemberOrg.Count; ++i )
      {
        QmaWampMemberList.MemberStatus item = memberList.GetMember( m_BattleMemberOrg[i].idPlayer );
        if ( item == null ) return false;
        if ( item.bAlive )
        {
          if ( item.id.CompareTo( m_IdMyself ) == 0 ) return true;
          else return false;
        }
      }
      return false;
    }
    throw new InvalidOperationException();
  }

  public bool IsMyselfOriginIndex( int idx )
  {
    if ( m_IsMulti )
    {
      // Compares the origin entry's player id with the stored local id instead of using the index
      // maps.
      if ( m_BattleMemberOrg[idx].idPlayer.CompareTo( m_IdMyself ) == 0 ) return true;
      return false;
    }
    throw new InvalidOperationException();
  }

  public bool IsMyselfViewIndex( int idx )
  {
    if ( m_IsMulti )
    {
      if ( idx == m_IdxMyselfView ) return true;
      return false;
    }
    throw new InvalidOperationException();
  }
}
