/*
 * Computes status totals for characters, the current deck, fragments and weapons by reading the
 * character, fragment, weapon, user-bonus and user-data caches plus the master tables. Small
 * per-source getters map a Status value to one field and return 0 for an empty serial, a cache
 * miss or an unmatched Status. Mid-level methods add the four fragment slots and the equipped
 * weapon to a character. The deck and power methods sum those results over filled deck slots and
 * over all five statuses. The class holds no fields, so nothing is kept between calls.
 */
using UnityEngine;
using QmaEnums;
using QmaTableTypes;
/// <summary>
/// レスポンスキャッシュに格納されたデータを利用するユーティリティ
/// レスポンスの取得とデータの加工を行う
/// </summary>
public class ResponseCacheUtil
{
	/// <summary>
	/// These are the five stat kinds every getter switches on; a value outside these five falls
	/// through each switch and yields 0.
	/// </summary>
	public enum Status
	{
		Hp,
		Atk,
		Def,
		Tec,
		Mnd
	}

    #region 戦力
    /// <summary>
    /// デッキの戦力値を取得
    /// </summary>
    /// <returns></returns>
    public static uint GetTotalPower()
    {
        // Sums GetDeckFullStatus over all five statuses, giving, for every filled deck slot, the
        // base and bonus parts of the character and its gear plus the user-wide bonus. The
        // user-wide bonus sits inside GetCharacterTotalBonusStatus, so it is counted once per
        // filled slot: with three filled slots and a user Atk bonus of 10, 30 goes into the total.
        uint power = 0;
        power += GetDeckFullStatus(ResponseCacheUtil.Status.Atk);
        power += GetDeckFullStatus(ResponseCacheUtil.Status.Hp);
        power += GetDeckFullStatus(ResponseCacheUtil.Status.Def);
        power += GetDeckFullStatus(ResponseCacheUtil.Status.Tec);
        power += GetDeckFullStatus(ResponseCacheUtil.Status.Mnd);
        return power;
    }

    /// <summary>
    /// キャラ単体の戦力を取得
    /// </summary>
    /// <param name="idChara"></param>
    /// <returns></returns>
    public static uint GetCharacterPower(QmaEnums.CharaId idChara)
    {
        // Gives the same figure that one filled deck slot adds to GetTotalPower, but it looks the
        // character up in the cache again for each of the ten calls.
        uint power = 0;
        power += GetCharacterStatus(idChara, ResponseCacheUtil.Status.Atk);
        power += GetCharacterTotalBonusStatus(idChara, ResponseCacheUtil.Status.Atk);
        power += GetCharacterStatus(idChara, ResponseCacheUtil.Status.Hp);
        power += GetCharacterTotalBonusStatus(idChara, ResponseCacheUtil.Status.Hp);
        power += GetCharacterStatus(idChara, ResponseCacheUtil.Status.Def);
        power += GetCharacterTotalBonusStatus(idChara, ResponseCacheUtil.Status.Def);
        power += GetCharacterStatus(idChara, ResponseCacheUtil.Status.Tec);
        power += GetCharacterTotalBonusStatus(idChara, ResponseCacheUtil.Status.Tec);
        power += GetCharacterStatus(idChara, ResponseCacheUtil.Status.Mnd);
        power += GetCharacterTotalBonusStatus(idChara, ResponseCacheUtil.Status.Mnd);
        return power;
    }
    #endregion


	#region デッキ

    /// <summary>
    /// デッキのフルステータス
    /// </summary>
    /// <returns></returns>
    public static uint GetDeckFullStatus(ResponseCacheUtil.Status status)
    {
        // An empty Deck list, or one with no filled slots, yields 0. Each filled slot adds its
        // character's equipment-inclusive stat and its total bonus.
        uint statusPoint = 0;
        var listDeck = CharacterCache.Instance.Deck;
        for(int i = 0; i < listDeck.Count; i++)
        {
            // コアリスの空を計算しない
            if(listDeck[i].CharaId == CharaId.Invalid)
            {
                continue;
            }
            statusPoint += GetCharacterStatus(listDeck[i], status);
            statusPoint += GetCharacterTotalBonusStatus(listDeck[i], status);
        }

        return statusPoint;
    }

    /// <summary>
    /// デッキのステータス
    /// </summary>
    /// <returns></returns>
    public static uint GetDeckStatus(ResponseCacheUtil.Status status)
    {
        // Uses the same loop as GetDeckFullStatus without GetCharacterTotalBonusStatus, so no
        // character, fragment, weapon or user-wide bonus is included.
        uint statusPoint = 0;
        var listDeck = CharacterCache.Instance.Deck;
        for (int i = 0; i < listDeck.Count; i++)
        {
            // コアリスの空を計算しない
            if (listDeck[i].CharaId == CharaId.Invalid)
            {
                continue;
            }
            statusPoint += GetCharacterStatus(listDeck[i], status);
        }

        return statusPoint;
    }

    #endregion

    #region キャラ
	
    /// <summary>
    /// The id is expected to be in the character cache, since the object found is dereferenced by
    /// the overload below.
    /// </summary>
    public static uint GetCharacterStatus(QmaEnums.CharaId  idChara, ResponseCacheUtil.Status status)
	{
        // 検索漏れ
        QmaCharacterInstanceData chara = CharacterCache.Instance.Find(idChara);
        return GetCharacterStatus(chara, status);
	}

    public static uint GetCharacterStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        // This is the non-bonus stat: the character base, the base stats of the four fragment
        // slots, the equipped weapon's base (or the default weapon for bare hands) and the
        // weapon's sub stat. Bonus parts are left to GetCharacterTotalBonusStatus, so the two can
        // be added without overlap.
        uint value = GetCharacterBaseStatus(chara, status);

        FragmentsSet fs = chara.GetFragmentsSet();
        value += GetFragmentsStatus(fs.Fragments1Serial, status);
        value += GetFragmentsStatus(fs.Fragments2Serial, status);
        value += GetFragmentsStatus(fs.Fragments3Serial, status);
        value += GetFragmentsStatus(fs.Fragments4Serial, status);
        value += GetWeaponStatus(chara.EquipSet.EquipWeaponSerial, chara.CharaId, status);
        value += GetWeaponSubStatus(chara.EquipSet.EquipWeaponSerial, status);

        return value;
    }

    /// <summary>
    /// Has the same lookup precondition as the id overload of GetCharacterStatus.
    /// </summary>
    public static uint GetCharacterTotalBonusStatus(QmaEnums.CharaId idChara, ResponseCacheUtil.Status status)
    {
        // 検索漏れ
        QmaCharacterInstanceData chara = CharacterCache.Instance.Find(idChara);
        return GetCharacterTotalBonusStatus(chara, status);
    }

    public static uint GetCharacterTotalBonusStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        uint value = 0;

        // Collects every bonus part not in GetCharacterStatus: the character's own bonus, the four
        // fragments' bonuses, the weapon bonus and the user-wide bonus. Weapon sub stats are not
        // added here because GetCharacterStatus already has them.
        value += GetCharacterBonusStatus(chara, status);

        FragmentsSet fs = chara.GetFragmentsSet();
        value += GetFragmentsBonusStatus(fs.Fragments1Serial, status);
        value += GetFragmentsBonusStatus(fs.Fragments2Serial, status);
        value += GetFragmentsBonusStatus(fs.Fragments3Serial, status);
        value += GetFragmentsBonusStatus(fs.Fragments4Serial, status);
        value += GetWeaponBonusStatus(chara.EquipSet.EquipWeaponSerial, status);
        value += GetBaseBonusStatus(status);
        return value;
    }

    public static uint GetCharacterTotalPlusStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        // Covers everything except the character's base stat. Fragments are taken as base plus
        // bonus and the weapon as base plus bonus plus sub, so adding GetCharacterBaseStatus to
        // this equals GetCharacterStatus plus GetCharacterTotalBonusStatus. For example, a base
        // Atk of 100 and a plus value of 40 make the 140 that those two methods sum to.
        uint value = 0;
        value += GetCharacterBonusStatus(chara, status);

        FragmentsSet fs = chara.GetFragmentsSet();
        value += GetFragmentsFullStatus(fs.Fragments1Serial, status);
        value += GetFragmentsFullStatus(fs.Fragments2Serial, status);
        value += GetFragmentsFullStatus(fs.Fragments3Serial, status);
        value += GetFragmentsFullStatus(fs.Fragments4Serial, status);
        value += getWeaponFullStatus(chara.EquipSet.EquipWeaponSerial, chara.CharaId, status);
        value += GetBaseBonusStatus(status);
        return value;
    }

    public static uint GetCharacterFullStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        // Counts only the character's own base and bonus fields; fragments, weapon and user-wide
        // bonus are not included.
        uint statusPoint = 0;
        statusPoint += GetCharacterBaseStatus(chara, status);
        statusPoint += GetCharacterBonusStatus(chara, status);
        return statusPoint;
    }

    public static uint GetCharacterBaseStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        // Maps a Status to the matching base field; any other value returns 0.
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return chara.HP;
            case ResponseCacheUtil.Status.Atk:
                return chara.Atk;
            case ResponseCacheUtil.Status.Def:
                return chara.Def;
            case ResponseCacheUtil.Status.Tec:
                return chara.Tec;
            case ResponseCacheUtil.Status.Mnd:
                return chara.Mnd;
        }

        return 0;
    }

    /// <summary>
    /// This is the bonus counterpart of GetCharacterBaseStatus, with the same fallback to 0.
    /// </summary>
    public static uint GetCharacterBonusStatus(QmaCharacterInstanceData chara, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return chara.BonusHp;
            case ResponseCacheUtil.Status.Atk:
                return chara.BonusAtk;
            case ResponseCacheUtil.Status.Def:
                return chara.BonusDef;
            case ResponseCacheUtil.Status.Tec:
                return chara.BonusTec;
            case ResponseCacheUtil.Status.Mnd:
                return chara.BonusMnd;
        }

        return 0;
    }

	#endregion

	#region フラグメンツ

	/// <summary>
	/// のーまるとぼーなすの合計
	/// </summary>
	/// <param name="fragmentsSet">Fragments set.</param>
	/// <param name="status">Status.</param>
	public static uint GetFragmentsFullStatusAll(FragmentsSet fragmentsSet, ResponseCacheUtil.Status status)
	{
		// Adds base plus bonus over all four fragment slots; empty or uncached slots add 0.
		uint statusPoint = 0;
		statusPoint += GetFragmentsStatusAll(fragmentsSet, status);
		statusPoint += GetFragmentsBonusStatusAll(fragmentsSet, status);
		return statusPoint;
	}

	/// <summary>
	/// のーまるのみの合算
	/// </summary>
	/// <param name="fragmentsSet">Fragments set.</param>
	/// <param name="status">Status.</param>
	public static uint GetFragmentsStatusAll(FragmentsSet fragmentsSet, ResponseCacheUtil.Status status)
	{
		uint statusPoint = 0;
		statusPoint += GetFragmentsStatus(fragmentsSet.Fragments1Serial, status);
		statusPoint += GetFragmentsStatus(fragmentsSet.Fragments2Serial, status);
		statusPoint += GetFragmentsStatus(fragmentsSet.Fragments3Serial, status);
		statusPoint += GetFragmentsStatus(fragmentsSet.Fragments4Serial, status);
		return statusPoint;
	}

	/// <summary>
	/// ぼーなすのみの合算
	/// </summary>
	/// <param name="fragmentsSet">Fragments set.</param>
	/// <param name="status">Status.</param>
	public static uint GetFragmentsBonusStatusAll(FragmentsSet fragmentsSet, ResponseCacheUtil.Status status)
	{
		uint statusPoint = 0;
		statusPoint += GetFragmentsBonusStatus(fragmentsSet.Fragments1Serial, status);
		statusPoint += GetFragmentsBonusStatus(fragmentsSet.Fragments2Serial, status);
		statusPoint += GetFragmentsBonusStatus(fragmentsSet.Fragments3Serial, status);
		statusPoint += GetFragmentsBonusStatus(fragmentsSet.Fragments4Serial, status);
		return statusPoint;
	}

    /// <summary>
    /// This is the single-fragment counterpart: base plus bonus for one serial, where each half
    /// returns 0 on serial 0 or on a cache miss.
    /// </summary>
    public static uint GetFragmentsFullStatus(ulong idSerial, ResponseCacheUtil.Status status)
    {
        uint statusPoint = 0;
        statusPoint += GetFragmentsStatus(idSerial, status);
        statusPoint += GetFragmentsBonusStatus(idSerial, status);
        return statusPoint;
    }

    public static uint GetFragmentsStatus(ulong idSerial, ResponseCacheUtil.Status status)
    {
        // Serial 0 marks an empty fragment slot and is answered without a cache lookup; a serial
        // missing from FragmentsCache also gives 0.
        if (idSerial == 0)
        {
            return 0;
        }

        QmaFragmentsData fragments = FragmentsCache.Instance.Find(idSerial);
        if(fragments == null)
        {
            return 0;
        }
        uint statusPoint = GetFragmentsBaseStatus(fragments, status);
        
        return statusPoint;
    }

    public static uint GetFragmentsBonusStatus(ulong idSerial, ResponseCacheUtil.Status status)
    {
        uint statusPoint = 0;
        if (idSerial == 0)
        {
            return statusPoint;
        }

        QmaFragmentsData fragments = FragmentsCache.Instance.Find(idSerial);
        if(fragments == null)
        {
            return statusPoint;
        }
        statusPoint = GetFragmentsBonusStatus(fragments, status);
        
        return statusPoint;
    }

    /// <summary>
    /// フラグメンツの基礎戦力
    /// </summary>
    /// <param name="idSerial"></param>
    /// <returns></returns>
    public static uint GetFragmentsBasePower(ulong idSerial)
    {
        // Sums the fragment's base over all five statuses. GetFragmentsFullPower does the same
        // with base plus bonus, so the difference between the two is the fragment's total bonus.
        uint power = 0;
        power += GetFragmentsStatus(idSerial, ResponseCacheUtil.Status.Atk);
        power += GetFragmentsStatus(idSerial, ResponseCacheUtil.Status.Def);
        power += GetFragmentsStatus(idSerial, ResponseCacheUtil.Status.Hp);
        power += GetFragmentsStatus(idSerial, ResponseCacheUtil.Status.Mnd);
        power += GetFragmentsStatus(idSerial, ResponseCacheUtil.Status.Tec);
        return power;
    }

    /// <summary>
    /// フラグメンツの合計戦力
    /// </summary>
    /// <param name="idSerial"></param>
    /// <returns></returns>
    public static uint GetFragmentsFullPower(ulong idSerial)
    {
        uint power = 0;
        power += GetFragmentsFullStatus(idSerial, ResponseCacheUtil.Status.Atk);
        power += GetFragmentsFullStatus(idSerial, ResponseCacheUtil.Status.Def);
        power += GetFragmentsFullStatus(idSerial, ResponseCacheUtil.Status.Hp);
        power += GetFragmentsFullStatus(idSerial, ResponseCacheUtil.Status.Mnd);
        power += GetFragmentsFullStatus(idSerial, ResponseCacheUtil.Status.Tec);
        return power;
    }

    public static uint GetFragmentsBaseStatus(QmaFragmentsData fragments, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return fragments.Hp;
            case ResponseCacheUtil.Status.Atk:
                return fragments.Atk;
            case ResponseCacheUtil.Status.Def:
                return fragments.Def;
            case ResponseCacheUtil.Status.Tec:
                return fragments.Tec;
            case ResponseCacheUtil.Status.Mnd:
                return fragments.Mnd;
        }
        return 0;
    }

    public static uint GetFragmentsBonusStatus(QmaFragmentsData fragments, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return fragments.BonusHp;
            case ResponseCacheUtil.Status.Atk:
                return fragments.BonusAtk;
            case ResponseCacheUtil.Status.Def:
                return fragments.BonusDef;
            case ResponseCacheUtil.Status.Tec:
                return fragments.BonusTec;
            case ResponseCacheUtil.Status.Mnd:
                return fragments.BonusMnd;
        }
        return 0;
    }
	#endregion

	#region ウエポン

    public static uint getWeaponFullStatus(ulong idSerial, QmaEnums.CharaId charaId, ResponseCacheUtil.Status status)
    {
        // The full weapon stat is base (with the bare-hand fallback) plus bonus plus sub. For
        // serial 0 the bonus and sub parts are 0, so only the default weapon's master values
        // count.
        uint point = 0;
        point += GetWeaponStatus(idSerial, charaId, status);
        point += GetWeaponBonusStatus(idSerial, status);
        point += GetWeaponSubStatus(idSerial, status);
        return point;
    }

    public static uint GetWeaponStatus(ulong idSerial, QmaEnums.CharaId charaId, ResponseCacheUtil.Status status)
    {
        // 素手はidSerialに0がはいるので
        if (idSerial == 0)
        {
            // Serial 0 means bare hands, and the stat comes from the master entry of the
            // character's default weapon. With no valid character there is no default weapon, so
            // the result is 0.
            if (charaId == QmaEnums.CharaId.Invalid)
            {
                return 0;
            }
            var chara = Master.CharacterAccessor.Find(charaId);
            var detailWeapon = Master.WeaponAccessor.Find(chara.default_weapon_id);
            // The master entry folds the sub value into the matching status, and
            // GetWeaponSubStatus returns 0 for serial 0, so the sub value is counted once.
            return GetWeaponDetailBaseStatus(detailWeapon, status);
        }

        // An owned weapon is read from WeaponCache; a serial not in the cache gives 0.
        QmaWeaponInstanceData weapon = WeaponCache.Instance.Find(idSerial);
        if(weapon == null)
        {
            return 0;
        }
        uint statusPoint = GetWeaponBaseStatus(weapon, status);
        return statusPoint;
    }

    /// <summary>
    /// Five-status sum of getWeaponFullStatus; getWeaponTotalStatus below sums only the base part.
    /// </summary>
    public static uint getWeaponTotalFullStatus(ulong idSerial, QmaEnums.CharaId charaId)
    {
        uint point = getWeaponFullStatus(idSerial, charaId, ResponseCacheUtil.Status.Hp) +
            getWeaponFullStatus(idSerial, charaId, ResponseCacheUtil.Status.Atk) +
            getWeaponFullStatus(idSerial, charaId, ResponseCacheUtil.Status.Def) +
            getWeaponFullStatus(idSerial, charaId, ResponseCacheUtil.Status.Tec) +
            getWeaponFullStatus(idSerial, charaId, ResponseCacheUtil.Status.Mnd);
        return point;
    }

    public static uint getWeaponTotalStatus(ulong idSerial, QmaEnums.CharaId charaId)
    {
        uint point = GetWeaponStatus(idSerial, charaId, ResponseCacheUtil.Status.Hp) +
            GetWeaponStatus(idSerial, charaId, ResponseCacheUtil.Status.Atk) +
            GetWeaponStatus(idSerial, charaId, ResponseCacheUtil.Status.Def) +
            GetWeaponStatus(idSerial, charaId, ResponseCacheUtil.Status.Tec) +
            GetWeaponStatus(idSerial, charaId, ResponseCacheUtil.Status.Mnd);
        return point;
    }

    public static uint GetWeaponBonusStatus(ulong idSerial, ResponseCacheUtil.Status status)
    {
        uint statusPoint = 0;
        // For a ulong this test only catches 0, the bare-hand serial, which has no bonus.
        if(idSerial <= 0)
        {
            return statusPoint;
        }

        QmaWeaponInstanceData weapon = WeaponCache.Instance.Find(idSerial);
        if(weapon == null)
        {
            return statusPoint;
        }
        statusPoint = GetWeaponBonusStatus(weapon, status);
        
        return statusPoint;
    }

    public static uint GetWeaponSubStatus(ulong idSerial, ResponseCacheUtil.Status status)
    {
        uint statusPoint = 0;
        if(idSerial <= 0)
        {
            return statusPoint;
        }

        QmaWeaponInstanceData weapon = WeaponCache.Instance.Find(idSerial);
        if(weapon == null)
        {
            return statusPoint;
        }
        statusPoint = GetWeaponSubStatus(weapon, status);
        
        return statusPoint;
    }

    /// <summary>
    /// Master weapon data has a base atk and one sub stat of kind sub_type with value sub_max. For
    /// atk 50, sub_type Atk and sub_max 20, Atk gives 70 and the others 0. With sub_type Def and
    /// sub_max 20, Atk gives 50 and Def gives 20.
    /// </summary>
    public static uint GetWeaponDetailBaseStatus(QmaTableTypes.WeaponDetail weapon, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                if(weapon.sub_type == QmaEnums.WeaponSubParamType.Hp) { return weapon.sub_max; }
                return 0;
            case ResponseCacheUtil.Status.Atk:
                if (weapon.sub_type == QmaEnums.WeaponSubParamType.Atk) { return weapon.atk + weapon.sub_max; }
                return weapon.atk;
            case ResponseCacheUtil.Status.Def:
                if (weapon.sub_type == QmaEnums.WeaponSubParamType.Def) { return weapon.sub_max; }
                return 0;
            case ResponseCacheUtil.Status.Tec:
                if (weapon.sub_type == QmaEnums.WeaponSubParamType.Tec) { return weapon.sub_max; }
                return 0;
            case ResponseCacheUtil.Status.Mnd:
                if (weapon.sub_type == QmaEnums.WeaponSubParamType.Mnd) { return weapon.sub_max; }
                return 0;
        }
        return 0;
    }

    public static uint GetWeaponBaseStatus(QmaWeaponInstanceData weapon, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
				return 0;	// 装備品の基礎HPは持ってないので、今は0を返しておく。
            case ResponseCacheUtil.Status.Atk:
                return weapon.Atk;
            case ResponseCacheUtil.Status.Def:
                return weapon.Def;
            case ResponseCacheUtil.Status.Tec:
                return weapon.Tec;
            case ResponseCacheUtil.Status.Mnd:
                return weapon.Mnd;
        }
        return 0;
    }

    public static uint GetWeaponBonusStatus(QmaWeaponInstanceData weapon, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return weapon.BonusHp;
            case ResponseCacheUtil.Status.Atk:
                return weapon.BonusAtk;
            case ResponseCacheUtil.Status.Def:
                return weapon.BonusDef;
            case ResponseCacheUtil.Status.Tec:
                return weapon.BonusTec;
            case ResponseCacheUtil.Status.Mnd:
                return weapon.BonusMnd;
        }
        return 0;
    }

    public static uint GetWeaponSubStatus(QmaWeaponInstanceData weapon, ResponseCacheUtil.Status status)
    {
        switch (status)
        {
            case ResponseCacheUtil.Status.Hp:
                return weapon.SubHp;
            case ResponseCacheUtil.Status.Atk:
                return weapon.SubAtk;
            case ResponseCacheUtil.Status.Def:
                return weapon.SubDef;
            case ResponseCacheUtil.Status.Tec:
                return weapon.SubTec;
            case ResponseCacheUtil.Status.Mnd:
                return weapon.SubMnd;
        }
        return 0;
    }
	#endregion

	#region ユーザーボーナス
	/// <summary>
	/// Returns the user-wide bonus from BonusStatusCache, which is the same for every character; an
	/// unmatched Status returns 0.
	/// </summary>
	public static uint GetBaseBonusStatus(ResponseCacheUtil.Status  status)
	{
		switch (status)
		{
			case ResponseCacheUtil.Status.Hp:
				return BonusStatusCache.Instance.Hp;

			case ResponseCacheUtil.Status.Atk:
				return BonusStatusCache.Instance.Atk;

			case ResponseCacheUtil.Status.Def:
				return BonusStatusCache.Instance.Def;

			case ResponseCacheUtil.Status.Tec:
				return BonusStatusCache.Instance.Tec;

			case ResponseCacheUtil.Status.Mnd:
				return BonusStatusCache.Instance.Mnd;
		}
		return 0;
	}
	#endregion

	#region エンブレムボーナス
	/// <summary>
	/// キャラのエンブレムボーナスを取得する
	/// エンブレムを持たないフラグメンツはレア度0になっているので0が加算される
	/// </summary>
	/// <param name="charaId"></param>
	/// <param name="attackType"></param>
	/// <returns></returns>
	public static uint GetEmblemBonus(CharaId charaId, Emblem attackType)
	{
		// The character must be in the cache, since its fragment set is read directly.
		QmaCharacterInstanceData chara = CharacterCache.Instance.Find(charaId);
		FragmentsSet fs = chara.GetFragmentsSet();
		ulong[] fragmentsSerial = new ulong[4]{fs.Fragments1Serial,fs.Fragments2Serial,fs.Fragments3Serial,fs.Fragments4Serial};

		uint emblemBonusValue = 0;

		for (int i = 0; i < fragmentsSerial.Length; i++)
		{
			// Slots whose serial finds nothing in FragmentsCache add nothing. The others add their
			// rarity-based bonus only when their emblem equals attackType, so two matching
			// fragments add two bonuses and a non-matching one adds 0.
			QmaFragmentsData fragments = FragmentsCache.Instance.Find(fragmentsSerial[i]);
			if(fragments == null) { continue; }
			FragmentsDetail fragmentsDetail = fragments.Detail;
			if(fragmentsDetail.emblem != attackType){continue;}

			emblemBonusValue += UtilsEnum.GetFragmentsEmblemBonus(fragmentsDetail.rarity);
		}

		return emblemBonusValue;
	}

	/// <summary>
	/// キャラのエンブレムボーナスを取得する
	/// エンブレムを持たないフラグメンツはレア度0になっているので0が加算される
	/// </summary>
	/// <param name="fragmentsSet"></param>
	/// <param name="attackType"></param>
	/// <returns></returns>
	public static uint GetEmblemBonus(FragmentsSet fragmentsSet, Emblem attackType)
	{
		// Computes the same sum for a fragment set given directly, without a character lookup.
		ulong[] fragmentsSerial = new ulong[4]{fragmentsSet.Fragments1Serial,fragmentsSet.Fragments2Serial,fragmentsSet.Fragments3Serial,fragmentsSet.Fragments4Serial};

		uint emblemBonusValue = 0;

		for (int i = 0; i < fragmentsSerial.Length; i++)
		{
			QmaFragmentsData fragments = FragmentsCache.Instance.Find(fragmentsSerial[i]);
			if(fragments == null) { continue; }
			FragmentsDetail fragmentsDetail = fragments.Detail;
			if(fragmentsDetail.emblem != attackType){continue;}

			emblemBonusValue += UtilsEnum.GetFragmentsEmblemBonus(fragmentsDetail.rarity);
		}

		return emblemBonusValue;
	}

    #endregion

    #region キャラの２０レベル閾値の計算
    /// <summary>
    /// キャラ経験値から上限20を適応したレベルを算出する
    /// </summary>
    /// <param name="exp"></param>
    /// <returns></returns>
    public static uint GetCharaLvFromExpWithCap(uint exp)
    {
        // Takes the level from the master level table for this exp and caps it at the user's
        // CharaMaxLevel: a level of 25 with a cap of 20 gives 20, and a level of 12 gives 12.
        CharacterLevelDetail detail = Master.CharacterLevelAccessor.FindFromExp(exp);
        uint lvCap = UserDataCache.Instance.Get().CharaMaxLevel;
        return detail.level < lvCap ? detail.level : lvCap;
    }
    #endregion

}
