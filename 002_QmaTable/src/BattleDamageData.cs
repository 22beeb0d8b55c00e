/*
 * Holds plain records for a battle: damage a member deals, damage a target receives along with
 * reflection and guts results, and a monster entry paired with its box rewards. The types have no
 * logic beyond constructors that copy their arguments into fields, so callers fill and read them
 * directly. BattleMonsterData is a serializable struct whose fields are exposed only through
 * getters. MonsterInfo pairs that struct with a table detail row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦闘中のダメージ情報を格納管理する.
/// </summary>
public class BattleSendDamageData
{
    public int idxMemberOrigin;                             //!< ダメージを与えたキャラのインデックス.
    public uint damage;                                     //!< ダメージ量.
    public uint damage_total;                               //!< 表示用にダメージ量.
    public int bonus;
    public bool bCritical;                                  //!< クリティカル発動フラグ.
    public bool bDefIgnore;                                 //!< 防御無視.
    public uint[] skillGram;                                //!< 与えたダメージに影響しているスキルの資料.
    public List<BattleSkillInfo> skill;                     //!< 参照するスキル情報.
    public QmaEnums.WeaponType weaponType;                //!< 攻撃に使用した武器の種類.
    public BattleSendDamageData(
        int _idxMemberOrigin,
        uint _damage,
        bool _bCritical,
        int _bonus,
        bool _bDefIgnore,
        uint[] _skillGram, 
        QmaEnums.WeaponType _weaponType)
                                                            //!< コンストラクタ.
    {
        idxMemberOrigin = _idxMemberOrigin;
        damage = _damage;
        // The display total starts equal to the dealt damage, so a 120-point hit gives
        // damage_total 120; nothing here changes it afterwards.
        damage_total = damage;
        bonus = _bonus;
        bCritical = _bCritical;
        bDefIgnore = _bDefIgnore;
        // A null array is replaced with a fresh four-element zero array, so readers can index 0 to
        // 3 without a null check. A non-null array is kept by reference, so the caller's later
        // changes show through.
        if (_skillGram == null)
        {
            skillGram = new uint[4];
        }
        else
        {
            skillGram = _skillGram;
        }
        weaponType = _weaponType;
        // Starts null rather than empty, so readers must check for null.
        skill = null;
    }
}

/// <summary>
/// 戦闘中のダメージ情報を格納管理する.
/// </summary>
public class BattleReceiveDamageData
{
    public uint damage;                                     //!< ダメージ量.
    public uint[] skillGram;                                //!< ダメージ量に影響しているスキルの資料.
    public uint reflect_damage;                             //!< 反射ダメージ量.
    public bool guts;                                       //!< ガッツ発動フラグ.
    public BattleReceiveDamageData(uint _damage, uint[] _skillGram, uint _reflect_damage, bool _guts)
                                                            //!< コンストラクタ.
    {
        damage = _damage;
        // Unlike the sending side, a null array is stored as is.
        skillGram = _skillGram;
        reflect_damage = _reflect_damage;
        guts = _guts;
    }
}

/// <summary>
/// モンスター情報と報酬を保持する.
/// </summary>
[System.Serializable]
public struct BattleMonsterData
{
    [SerializeField] private QmaDungeonRoomInstanceData.Monster m_Monster;    //!< 元データ.
    [SerializeField] private List<QmaDungeonRoomInstanceData.BoxReward> m_Reward;
    [SerializeField] private uint m_RewardNum;
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public BattleMonsterData(QmaDungeonRoomInstanceData.Monster _monster, List<QmaDungeonRoomInstanceData.BoxReward> _reward, uint _rewardNum)
    {
        m_Monster = _monster;
        m_Reward = _reward;
        m_RewardNum = _rewardNum;
    }

    /// <summary>
    /// 元データ.
    /// </summary>
    public QmaDungeonRoomInstanceData.Monster monster { get { return m_Monster; } }

    /// <summary>
    /// Returns the stored list itself, so callers can change its contents even though the property
    /// has no setter.
    /// </summary>
    public List<QmaDungeonRoomInstanceData.BoxReward> reward { get { return m_Reward; } }

    public uint rewardNum { get { return m_RewardNum; } }
}

/// <summary>
/// モンスター基礎情報と戦闘用基礎データ.
/// </summary>
public class MonsterInfo
{
    public BattleMonsterData monsterData;               //!< 戦闘用モンスターデータ.
    public QmaTableTypes.DungeonMonsterDetail detail;   //!< モンスター基礎情報.
    /// <summary>
    /// Both fields keep their defaults until assigned.
    /// </summary>
    public MonsterInfo() { }
}
