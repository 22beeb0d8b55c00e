/*
 * Describes a player character built from a response dictionary, plus two helper sets: the
 * fragment serials in four slots, and the equipped weapon and avatar parts.
 * QmaCharacterInstanceData.Parse reads the stats, level and experience, rebuilds the fragment set
 * and refills the skill list. It then passes the weapon and avatar data to EquipSet, looks up the
 * master record by character id, and derives the experience gauge fill. FragmentsSet and EquipSet
 * compare by value through == and Equals, and each has a copy constructor, so a caller can keep a
 * snapshot and later compare it with the current set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Response slot numbers 1 to 4 map onto Fragments1Serial to Fragments4Serial. A new set holds 0 in
/// every slot.
/// </summary>
public class FragmentsSet
{
	public UInt64 Fragments1Serial;
	public UInt64 Fragments2Serial;
	public UInt64 Fragments3Serial;
	public UInt64 Fragments4Serial;
	public FragmentsSet(){
		Fragments1Serial = 0;
		Fragments2Serial = 0;
		Fragments3Serial = 0;
		Fragments4Serial = 0;
	}
	public FragmentsSet( FragmentsSet _set ){
		Fragments1Serial = _set.Fragments1Serial;
		Fragments2Serial = _set.Fragments2Serial;
		Fragments3Serial = _set.Fragments3Serial;
		Fragments4Serial = _set.Fragments4Serial;
	}

	/// <summary>
	/// Yields all four serials in slot order, zeros included, so an enumeration always produces
	/// four values.
	/// </summary>
	public IEnumerable<UInt64> GetSerials () {
		yield return Fragments1Serial;
		yield return Fragments2Serial;
		yield return Fragments3Serial;
		yield return Fragments4Serial;
	}

	/// <summary>
	/// == of FragmentsSet
	/// 本来Hashcodeから等価比較すればよいが、面倒なので。。。
	/// System.Collection.Generic.EqualityCompare<T>.Equals_impl ( NGUI-UI SystemとFragment Set )
	/// </summary>
	public static bool operator == ( FragmentsSet l, FragmentsSet r ) {
		// The same reference, including both null, is equal, and exactly one null is unequal. The
		// casts to object make the null test a reference comparison; without them it would call
		// this operator again and recurse without end.
		if ( ReferenceEquals( l, r ) ) { return true ; }
		if ( (object)l == null || (object)r == null ) { return false ; }

		if ( l.Fragments1Serial != r.Fragments1Serial ) { return false ; }
		if ( l.Fragments2Serial != r.Fragments2Serial ) { return false ; }
		if ( l.Fragments3Serial != r.Fragments3Serial ) { return false ; }
		if ( l.Fragments4Serial != r.Fragments4Serial ) { return false ; }
		return true ;
	}
	public static bool operator != ( FragmentsSet l, FragmentsSet r ) { return !(l==r) ; }

	/// <summary>
	/// After the type check this defers to ==, so an object of another type compares unequal.
	/// </summary>
	public override bool Equals (object obj) {
		if (obj == null) {
			return false;
		}
		FragmentsSet o = obj as FragmentsSet;
		if ( (object )o == null) {
			return false;
		}
		return this == (FragmentsSet )obj;
	}

	/// <summary>
	/// The index is 0-based, unlike the 1-based slot numbers in the response: index 0 returns
	/// Fragments1Serial. An index outside 0 to 3 returns 0, the same value a new set holds.
	/// </summary>
	public UInt64 GetSerialByIndex(int _index){
		UInt64[] l = new UInt64[]{Fragments1Serial,Fragments2Serial,Fragments3Serial,Fragments4Serial};
		if (_index < 0 || l.Length <= _index) {
			return 0; 
		}
		return l[_index];
	}
	/// <summary>
	/// フラグメントスロットのインデックス取得.
	/// 存在しなければ-1を返す。
	/// </summary>
	/// <returns>フラグメントスロットのインデックス.</returns>
	/// <param name="_serialId">フラグメントSerialID.</param>
	public int GetSlotIndex(UInt64 _serialId){
		// Returns the first matching 0-based index. Example: with serials {7, 0, 9, 0}, searching
		// for 0 gives 1 and searching for 9 gives 2.
		int ret = -1;
		UInt64[] l = new UInt64[]{Fragments1Serial,Fragments2Serial,Fragments3Serial,Fragments4Serial};
		for ( int i = 0; i < l.Length; ++i){
			if ( l[i] == _serialId){
				ret = i;
				break;
			}
		}
		return ret;
	}
}
/// <summary>
/// Keeps the equipped weapon's serial and ids, and pairs each avatar part id with the Ac id from
/// that part's master record.
/// </summary>
public class EquipSet
{
	public UInt64 EquipWeaponSerial;
	public UInt32 EquipWeaponId;
	public UInt32 EquipBaseWeaponId;
	public UInt32 HeadId;
	public UInt32 HeadAcId;
	public UInt32 FaceId;
	public UInt32 FaceAcId;
	public UInt32 BodyId;
	public UInt32 BodyAcId;
	public UInt32 AvtAcc1Id;
	public UInt32 AvtAcc1AcId;
	public UInt32 AvtAcc2Id;
	public UInt32 AvtAcc2AcId;

	/// <summary>
	/// Every field starts at 0 through the two clear methods.
	/// </summary>
	public EquipSet()
	{
		WeaponClear ();
		AvatarClear ();
	}
	/// <summary>
	/// Copies all thirteen fields. They are all value types, so later edits to either set do not
	/// affect the other.
	/// </summary>
	public EquipSet( EquipSet _set)
	{
		EquipWeaponSerial = _set.EquipWeaponSerial;
		EquipWeaponId = _set.EquipWeaponId;
		EquipBaseWeaponId = _set.EquipBaseWeaponId;
		HeadId = _set.HeadId;
		HeadAcId = _set.HeadAcId;
		FaceId = _set.FaceId;
		FaceAcId = _set.FaceAcId;
		BodyId = _set.BodyId;
		BodyAcId = _set.BodyAcId;
		AvtAcc1Id = _set.AvtAcc1Id;
		AvtAcc1AcId = _set.AvtAcc1AcId;
		AvtAcc2Id = _set.AvtAcc2Id;
		AvtAcc2AcId = _set.AvtAcc2AcId;

	}
	public void WeaponClear()
	{
		EquipWeaponSerial = 0;
		EquipWeaponId = 0;
		EquipBaseWeaponId = 0;
	}
	public void AvatarClear()
	{
		HeadId = 0;
		HeadAcId = 0;
		FaceId = 0;
		FaceAcId = 0;
		BodyId = 0;
		BodyAcId = 0;
		AvtAcc1Id = 0;
		AvtAcc1AcId = 0;
		AvtAcc2Id = 0;
		AvtAcc2AcId = 0;
	}

	/// <summary>
	/// == of EquipSet
	/// 本来Hashcodeから等価比較すればよいが、面倒なので。。。
	/// System.Collection.Generic.EqualityCompare<T>.Equals_impl ( NGUI-UI SystemとFragment Set )
	/// </summary>
	public static bool operator == ( EquipSet l, EquipSet r ) {
		// Checks all thirteen fields, so a difference in any one of them, including the Ac ids,
		// makes the sets unequal.
		if ( ReferenceEquals( l, r ) ) { return true ; }
		if ( (object)l == null || (object)r == null ) { return false ; }

		if ( l.EquipWeaponSerial != r.EquipWeaponSerial ) { return false ; }
		if ( l.EquipWeaponId != r.EquipWeaponId ) { return false ; }
		if ( l.EquipBaseWeaponId != r.EquipBaseWeaponId ) { return false ; }
		if ( l.HeadId != r.HeadId ) { return false ; }
		if ( l.HeadAcId != r.HeadAcId ) { return false ; }
		if ( l.FaceId != r.FaceId ) { return false ; }
		if ( l.FaceAcId != r.FaceAcId ) { return false ; }
		if ( l.BodyId != r.BodyId ) { return false ; }
		if ( l.BodyAcId != r.BodyAcId ) { return false ; }
		if ( l.AvtAcc1Id != r.AvtAcc1Id ) { return false ; }
		if ( l.AvtAcc1AcId != r.AvtAcc1AcId ) { return false ; }
		if ( l.AvtAcc2Id != r.AvtAcc2Id ) { return false ; }
		if ( l.AvtAcc2AcId != r.AvtAcc2AcId ) { return false ; }
		return true ;
	}
	public static bool operator != ( EquipSet l, EquipSet r ) { return !(l==r) ; }

	public override bool Equals (object obj) {
		if (obj == null) {
			return false;
		}
		EquipSet o = obj as EquipSet;
		if ( (object )o == null) {
			return false;
		}
		return this == (EquipSet )obj;
	}

	/// <summary>
	/// The weapon fields are cleared first, so a key missing from this response leaves 0 rather
	/// than the previous weapon's value.
	/// </summary>
	public void ParseWeapon( Dictionary<String, System.Object> equipWeapon ){
		WeaponClear ();
		if( equipWeapon.ContainsKey("serial_id" ) ){
			EquipWeaponSerial = UInt64.Parse(equipWeapon["serial_id"]+"");
		}
		if( equipWeapon.ContainsKey("weapon_id" ) ){
			EquipWeaponId = UInt32.Parse(equipWeapon["weapon_id"]+"");
		}
		if( equipWeapon.ContainsKey("weapon_base_id" ) ){
			EquipBaseWeaponId = UInt32.Parse(equipWeapon["weapon_base_id"]+"");
		}
	}
	/// <summary>
	/// Every avatar slot is cleared first, so a slot absent from the list ends up 0. Each entry
	/// must have set_pos and avatar_id, and set_pos picks the slot; AllHead fills both head and
	/// face with the same ids. A position the switch does not handle is ignored, and a later entry
	/// for the same slot overwrites an earlier one.
	/// </summary>
	public void ParseAvatar(IList avatarList){
		AvatarClear();
		for(int i=0;i<avatarList.Count;++i){
			Dictionary<String, System.Object> avatar = avatarList[i] as Dictionary<String, System.Object>;
			int setPos = int.Parse(avatar["set_pos"]+"");
			uint avatarId = uint.Parse(avatar["avatar_id"]+"");
			// The master lookup runs before the switch, so it happens even for a position that is
			// then ignored.
			uint acAvatarId = Master.AvatarItemAccessor.Find ( avatarId ).ac_avatar_id;
			switch( (QmaEnums.AvatarPos)setPos ){
			case (QmaEnums.AvatarPos.Head):
				HeadId = avatarId;
				HeadAcId = acAvatarId;
				break;
			case (QmaEnums.AvatarPos.Face):
				FaceId = avatarId;
				FaceAcId = acAvatarId;
				break;
			case (QmaEnums.AvatarPos.AllHead):
				HeadId = avatarId;
				HeadAcId = acAvatarId;
				FaceId = avatarId;
				FaceAcId = acAvatarId;
				break;
			case (QmaEnums.AvatarPos.Body):
				BodyId = avatarId;
				BodyAcId = acAvatarId;
				break;
			case (QmaEnums.AvatarPos.Accessory1):
				AvtAcc1Id = avatarId;
				AvtAcc1AcId = acAvatarId;
				break;
			case (QmaEnums.AvatarPos.Accessory2):
				AvtAcc2Id = avatarId;
				AvtAcc2AcId = acAvatarId;
				break;
			}
		}
	}

	/// <summary>
	/// アバターIDから、装備の有無を確認
	/// </summary>
	/// <returns><c>true</c>, if 			装備している, <c>false</c> otherwise.</returns>
	/// <param name="_avatarId">Avatar identifier.</param>
	public bool IsEquipAvatar(uint _avatarId){
		// Checks only the five part ids, not the Ac ids. Passing 0 returns true whenever any of
		// the five is still 0.
		bool ret = false;
		if (HeadId == _avatarId) {
			ret = true;
		}
		else if(FaceId == _avatarId) {
			ret = true;
		}
		else if(BodyId == _avatarId) {
			ret = true;
		}
		else if(AvtAcc1Id == _avatarId) {
			ret = true;
		}
		else if(AvtAcc2Id == _avatarId) {
			ret = true;
		}
		return ret;
	}
}
public class QmaCharacterInstanceData
{
	private QmaEnums.CharaId	m_CharaId = QmaEnums.CharaId.Invalid;
	private uint				m_Hp;
	private uint				m_Atk;
	private uint				m_Def;
	private uint				m_Tec;
	private uint				m_Mnd;
	private uint 				m_BonusHp;
	private uint 				m_BonusAtk;
	private uint 				m_BonusDef;
	private uint 				m_BonusTec;
	private uint 				m_BonusMnd;
	private int					m_DeckPosition;
	private int					m_FragmentsSlot;
	private uint				m_Level;
	private uint				m_Exp;
	private uint 				m_ExpNextLevel;
	private uint 				m_ExpNextMax;
	private uint 				m_SpSkillId;
	private float				m_ExpFillAmount;

	/// <summary>
	/// Stays null until a response with a fragments key is parsed, so GetFragmentsSet can return
	/// null.
	/// </summary>
	private FragmentsSet		m_FragmentsSet;
	private EquipSet			m_EquipSet = new EquipSet();
	/// <summary>
	/// Holds skill ids in response order. Parse clears this list before refilling it.
	/// </summary>
	private List<uint>			skill = new List<uint>();
	private QmaTableTypes.CharacterDetail			m_detail = new QmaTableTypes.CharacterDetail();

	public QmaCharacterInstanceData()
	{
	}

	/// <summary>
	/// m_CharaIdのプロパティ
	/// </summary>
	public QmaEnums.CharaId CharaId {
		get { return m_CharaId; }
	}

	/// <summary>
	/// m_Hpのプロパティ
	/// </summary>
	public uint HP {
		get { return m_Hp; }
	}

	/// <summary>
	/// m_Atkのプロパティ
	/// </summary>
	public uint Atk {
		get { return m_Atk; }
	}

	/// <summary>
	/// m_Defのプロパティ
	/// </summary>
	public uint Def {
		get { return m_Def; }
	}

	/// <summary>
	/// m_Tecのプロパティ
	/// </summary>
	public uint Tec {
		get { return m_Tec; }
	}

	/// <summary>
	/// m_Mndのプロパティ
	/// </summary>
	public uint Mnd {
		get { return m_Mnd; }
	}
	
	/// <summary>
	/// 下記の合計
	/// m_Hp
	/// m_Atk
	/// m_Def
	/// m_Tec
	/// m_Mnd
	/// </summary>
	public uint TotalPower {
		// Sums the base stats only; the bonus values are summed separately by BonusTotalPower.
		// Example: 100 + 20 + 30 + 40 + 10 gives 200.
		get { return m_Hp + m_Atk + m_Def + m_Tec + m_Mnd; }
	}

	/// <summary>
	/// m_BonusHpのプロパティ
	/// </summary>
	public uint BonusHp {
		get { return m_BonusHp; }
	}

	/// <summary>
	/// m_BonusAtkのプロパティ
	/// </summary>
	public uint BonusAtk {
		get { return m_BonusAtk; }
	}

	/// <summary>
	/// m_BonusDefのプロパティ
	/// </summary>
	public uint BonusDef {
		get { return m_BonusDef; }
	}

	/// <summary>
	/// m_BonusTecのプロパティ
	/// </summary>
	public uint BonusTec {
		get { return m_BonusTec; }
	}

	/// <summary>
	/// m_BonusMndのプロパティ
	/// </summary>
	public uint BonusMnd {
		get { return m_BonusMnd; }
	}

	/// <summary>
	/// m_BonusTOtalのプロパティ
	/// </summary>
	public uint BonusTotalPower {
		get { return m_BonusHp + m_BonusAtk + m_BonusDef + m_BonusTec + m_BonusMnd; }
	}
	

	/// <summary>
	/// m_Levelのプロパティ
	/// </summary>
	public uint Level {
		get { return m_Level; }
	}

	/// <summary>
	/// m_Expのプロパティ
	/// </summary>
	public uint Exp {
		get { return m_Exp; }
	}

	/// <summary>
	/// デッキの位置のプロパティ
	/// </summary>
	public int DeckPosition {
		get { return m_DeckPosition; }
	}
	/// <summary>
	/// ユーザーのフラグメンツスロットのプロパティ
	/// </summary>
	public int FragmentsSlot {
		get { return m_FragmentsSlot; }
	}

	/// <summary>
	/// 次のレベルに必要な経験値
	/// </summary>
	public uint ExpNextLevel {
		get { return m_ExpNextLevel; }
	}

	/// <summary>
	/// 次のレベルに必要な経験値最大値(Lv99時)
	/// </summary>
	public uint ExpNextMax {
		get { return m_ExpNextMax; }
	}

	/// <summary>
	/// 必殺技ID
	/// </summary>
	public uint SpSkillId {
		get { return m_SpSkillId; }
	}
	
	/// <summary>
	/// 経験値ゲージの塗りつぶし量。0.0～1.0
	/// </summary>
	public float ExpFillAmount {
		get { return m_ExpFillAmount; }
	}

	/// <summary>
	/// フラグメンツIDの取得
	/// </summary>
	/// <returns>フラグメンツSet</returns>
	public FragmentsSet GetFragmentsSet(){
		return m_FragmentsSet;
	}

	/// <summary>
	/// 装備情報
	/// </summary>
	public EquipSet EquipSet {
		get { return m_EquipSet; }
	}
	/// <summary>
	/// スキル
	/// </summary>
	public List<uint> Skill {
		get { return skill; }
	}

	/// <summary>
	/// 指定した武器装備可能判定.
	/// </summary>
	/// <returns><c>true</c> 可能 <c>false</c> 不可能.</returns>
	/// <param name="type">指定武器.</param>
	public bool IsEnableEquipWeapon(QmaEnums.EquipType type){
		// True if the type matches either of the master record's two equip categories. The result
		// reflects whichever detail the last Parse looked up.
		bool ret = false;
		if ( m_detail.equip_category1 == type) {
			ret = true;
		}
		else if( m_detail.equip_category2 == type) {
			ret = true;
		}
		return ret;
	}

	/// <summary>
	/// マスタ詳細のプロパティ
	/// </summary>
	public QmaTableTypes.CharacterDetail MasterDetail {
		get { return m_detail; }
	}

	/// <summary>
	/// Scalar fields keep their previous values when their key is absent. Fragments, skills, weapon
	/// and avatar data are replaced as a whole when their key is present.
	/// </summary>
	public void Parse(System.Object _obj) 
	{
		Dictionary<String, System.Object>	dic	= _obj as Dictionary<String, System.Object>;
		
		if( dic.ContainsKey("chara_id" ) )
		{
			// chara_id arrives as a number and is cast straight to the enum, unlike the enum
			// fields elsewhere that go through Enum.Parse.
			m_CharaId = (QmaEnums.CharaId)int.Parse(dic["chara_id"] + "");
		}
		if( dic.ContainsKey("hp" ) )
		{
			m_Hp = uint.Parse(dic["hp"] + "");
		}
		if( dic.ContainsKey("atk" ) )
		{
			m_Atk = uint.Parse(dic["atk"] + "");
		}
		if( dic.ContainsKey("def" ) )
		{
			m_Def = uint.Parse(dic["def"] + "");
		}
		if( dic.ContainsKey("tec" ) )
		{
			m_Tec = uint.Parse(dic["tec"] + "");
		}
		if( dic.ContainsKey("mnd" ) )
		{
			m_Mnd = uint.Parse(dic["mnd"] + "");
		}
		if( dic.ContainsKey("bonus_hp" ) )
		{
			m_BonusHp = uint.Parse(dic["bonus_hp"] + "");
		}
		if( dic.ContainsKey("bonus_atk" ) )
		{
			m_BonusAtk = uint.Parse(dic["bonus_atk"] + "");
		}
		if( dic.ContainsKey("bonus_def" ) )
		{
			m_BonusDef = uint.Parse(dic["bonus_def"] + "");
		}
		if( dic.ContainsKey("bonus_tec" ) )
		{
			m_BonusTec = uint.Parse(dic["bonus_tec"] + "");
		}
		if( dic.ContainsKey("bonus_mnd" ) )
		{
			m_BonusMnd = uint.Parse(dic["bonus_mnd"] + "");
		}
		if( dic.ContainsKey("level" ) )
		{
			m_Level = uint.Parse(dic["level"] + "");
		}
		if( dic.ContainsKey("exp" ) )
		{
			m_Exp = uint.Parse(dic["exp"] + "");
		}
		if( dic.ContainsKey("next_exp" ) )
		{
			m_ExpNextLevel = uint.Parse(dic["next_exp"] + "");
		}
		if( dic.ContainsKey("next_max" ) )
		{
			m_ExpNextMax = uint.Parse(dic["next_max"] + "");
		}
		if( dic.ContainsKey("sp_skill_id" ) )
		{
			m_SpSkillId = uint.Parse(dic["sp_skill_id"] + "");
		}
		if( dic.ContainsKey("deck_pos" ) )
		{
			m_DeckPosition = int.Parse(dic["deck_pos"] + "");
		}
		if( dic.ContainsKey("fragments_slot" ) )
		{
			m_FragmentsSlot = int.Parse(dic["fragments_slot"] + "");
		}
		if( dic.ContainsKey("fragments" ) )
		{
			// A fresh set replaces the old one, so slots missing from this list end up 0. A set
			// obtained earlier from GetFragmentsSet keeps its own values, so it can be compared
			// with the new one.
			m_FragmentsSet = new FragmentsSet();
			IList list = dic["fragments"] as IList;
			for(int i=0;i<list.Count;++i){
				int num = 0;
				UInt64 serial = 0;
				Dictionary<String, System.Object>	fragDic	= list[i] as Dictionary<String, System.Object>;
				
				num = int.Parse( fragDic["slot"]+"");
				serial = UInt64.Parse( fragDic["serial_id"]+"");
				// Slot numbers are 1-based, and any other number is ignored.
				switch(num){
				case(1):
					m_FragmentsSet.Fragments1Serial = serial;
					break;
				case(2):
					m_FragmentsSet.Fragments2Serial = serial;
					break;
				case(3):
					m_FragmentsSet.Fragments3Serial = serial;
					break;
				case(4):
					m_FragmentsSet.Fragments4Serial = serial;
					break;
				}
			}
		}

		if (dic.ContainsKey ("skill")) {
			// Clearing first makes the list match the response instead of growing across calls.
			// The same List object is kept, so a caller holding Skill sees the new contents.
			skill.Clear();

			IList list = dic["skill"] as IList;
			for(int i=0;i<list.Count;++i){
				uint skillId = 0;
				uint skillLv = 0;
				Dictionary<String, System.Object>	skillDic	= list[i] as Dictionary<String, System.Object>;
				
				skillId = uint.Parse( skillDic["skill_id"]+"");
				skillLv = uint.Parse( skillDic["level"]+"");
				skill.Add(skillId);
			}
		}

		if (dic.ContainsKey ("weapon")) {
			Dictionary<String, System.Object>	weaponDic	= dic["weapon"] as Dictionary<String, System.Object>;
			// The EquipSet object is reused, and ParseWeapon and ParseAvatar clear their own
			// fields. A reference taken from EquipSet therefore sees the new values; use the copy
			// constructor to keep the old ones.
			m_EquipSet.ParseWeapon(weaponDic);
		}
		if (dic.ContainsKey ("avatar")) {
			IList avatarList = dic["avatar"] as IList;
			m_EquipSet.ParseAvatar(avatarList);
		}

		// Uses the id parsed above, or Invalid if none has been parsed yet.
		m_detail = Master.CharacterAccessor.Find( m_CharaId );
		
		// The fill is next_exp divided by next_max; for example, 300 of 1200 gives 0.25. When
		// next_max is 0 or smaller than next_exp, the gauge is shown full at 1.0.
		float expFillAmount = 1.0f;
		if( m_ExpNextMax > 0 && m_ExpNextMax >= m_ExpNextLevel )
		{
			expFillAmount = (float)m_ExpNextLevel / (float)m_ExpNextMax;
		}
		m_ExpFillAmount = expFillAmount;
	}
}
