/*
 * Shows a tabbed status panel for one character. Each tab redraws the panel from the local
 * response caches and master tables: character stats, level-up rewards, equipped cards, weapon,
 * and base bonuses. A tab handler builds a list of small row structs, and SetNode turns each row
 * into a clone of a matching inactive prototype object. Every clone is recorded in m_node, and
 * setmode destroys them all before the next tab draws. Init must run before SetCharaId or any tab
 * switch, because it builds the tab buttons, prepares the card prototype and creates m_node.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

using QmaEnums;
using QmaTableTypes;

using TMPro;

public class StatusTable : MonoBehaviour {

	/// <summary>
	/// Optional outside listener. OnClick calls it after the panel has already redrawn itself.
	/// </summary>
	UnityAction<TagType> callback;
	public void SetClickEvent(UnityAction<TagType> _callback)
	{
		callback = _callback;
	}

	/// <summary>
	/// Handler wired to every tab button by Init. It plays the select sound, redraws the panel,
	/// then notifies the outside listener.
	/// </summary>
	public void OnClick(TagType type) {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        onClick(type);
		// Only a delegate bound to an instance is invoked, because a static method has a null
		// Target. Equals(null) also catches a destroyed UnityEngine.Object target, since Unity
		// overrides Equals for destroyed objects.
		if(callback != null) if(callback.Target != null) if(!callback.Target.Equals(null)) callback(type);
	}

    /// <summary>
    /// Holds the first tab as a child named "tab". Init clones it for the other tabs.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_tagGroupObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_StatusTableObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_StSkillObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject      m_StParamObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_ScrollViewObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_SvLevelObj;
    /// <summary>
    /// Root of the card view. m_CdNodeObj below is the per-card prototype that ccard.initPrefab
    /// reshapes.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    GameObject		m_CardObj;
    [SerializeField, ObjNullChecker.NotNull]
    GameObject      m_CdNodeObj;

	/// <summary>
	/// Character whose data every tab reads from the caches. SetCharaId sets it.
	/// </summary>
	QmaEnums.CharaId m_charaid;


	/// <summary>
	/// Tab currently shown. SetCharaId uses it to redraw the same tab for a new character.
	/// </summary>
	TagType				m_tagtype;
	// クリックされたボタンは処理を積んで情報を取ってこよう
	void Start(){
		// Init returns at once once m_tab exists, so an earlier manual call makes this one
		// harmless.
		Init();
	}

	void Update(){
	}

    /// <summary>
    /// Background colour of the total-power row in the character tab. t_param packs it into a uint.
    /// </summary>
    [SerializeField]
    private Color Nodebase4power = new Color(113.0f / 255.0f, 53.0f / 255.0f, 223.0f / 255.0f);

	//----------------------------------------------------
	//  保存してあるWeapon以外を、ダミーとして作るときの属性を取得する
	//----------------------------------------------------
	private static Emblem DummyAttackType {
		// Random.Range with int bounds returns 0 to 2. The default label only satisfies the
		// compiler's need for every path to return.
		get {
			switch ( UnityEngine.Random.Range(0, 3) ) {
				default:
				case 0: return Emblem.Red;
				case 1: return Emblem.Blue;
				case 2: return Emblem.Green;
			}
		}
	}

	// 内部管理のデータ構造
	struct t_InitTbl {
		public TagType		type;
		public string		title;
		/// <summary>
		/// One tab definition: the tab's enum value and its already localised title.
		/// </summary>
		public t_InitTbl(TagType t, string n){ type=t; title=n; }
	};
	/// <summary>
	/// A live tab button paired with its enum value. Its index in m_tab equals the enum's integer
	/// value.
	/// </summary>
	struct t_tab {
		public GameObject	obj;
		public TagType		type;
	};
	// 表示するデータ構造
	struct t_param {
		public string		name;
		public object		icon;
		public string		now;
		public string		plus;
		public uint			backcolor;
		/// <summary>
		/// Name, current value and plus text pass through Cnv, so uppercase string IDs become
		/// localised text and null becomes an empty string. A backcolor of 0 keeps the prefab's own
		/// colour.
		/// </summary>
		public t_param(object n, object i, object c, object p=null, uint _backcol=0){
			name		= Cnv(n).Clone() as string;
			icon		= i;
			now			= Cnv(c).Clone() as string;
			plus		= Cnv(p).Clone() as string;
			backcolor	= _backcol;
		}
		/// <summary>
		/// Same as the constructor above, but it takes a Color and packs it through
		/// AfterStatus.param.c2u. cparam reads that value back as red, green, blue and alpha bytes,
		/// from the high byte down.
		/// </summary>
		public t_param(object n, object i, object c, object p, UnityEngine.Color _backcol){
			name		= Cnv(n).Clone() as string;
			icon		= i;
			now			= Cnv(c).Clone() as string;
			plus		= Cnv(p).Clone() as string;
			backcolor	= AfterStatus.param.c2u(_backcol);
		}
	};
	/// <summary>
	/// Row with a name and one trailing text. SetNode draws it from m_StSkillObj, and it also pads
	/// weapon lists.
	/// </summary>
	struct t_skill {
		public string		name;
		public string		after;
		public t_skill(string n, string a){
			name		= Cnv(n).Clone() as string;
			after		= Cnv(a).Clone() as string;
		}
	};
	/// <summary>
	/// One level-up node: whether the character has reached it, the level, and every reward line
	/// for that level. The plus list is shared by reference, so copies of the struct add to the
	/// same list.
	/// </summary>
	struct t_level {
		public bool			mark;
		public uint			level;
		public List<string>	plus;
		public t_level(bool m,uint l,string p){ mark=m; level=l; plus=new List<string>(); plus.Add(p); }
	};

	/// <summary>
	/// One card slot, identified by the serial used to look it up in the fragments cache.
	/// </summary>
	struct t_card {
		public ulong FragmentsSerialId;

		public t_card(ulong fs)
		{
			FragmentsSerialId = fs;
		}
	}

	// ツールチップ管理
	class clevel {
		t_level data;
		public clevel(t_level d){ data=d; }
		/// <summary>
		/// Fills one level node cloned from m_SvLevelObj. The first reward line goes into the
		/// existing Status_skill row, and each further line gets its own clone of that row.
		/// </summary>
		public void set(GameObject obj){
			if( obj == null ) return;

			// 置き換え
			//----------------------------------------
			obj.transform.Find("check").gameObject.SetActive(data.mark);
			obj.transform.Find("level_num").gameObject.GetComponent<TMP_Text>().text = string.Format("Lv{0}",data.level);
			// 基本数値
			GameObject s_skill = obj.transform.Find("Status_skill").gameObject;
			TMP_Text t_skill_name = s_skill.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>();
			t_skill_name.text		= data.plus[0];
			// Reached levels use the StatusPlus colour and unreached levels use DefaultMagica.
			t_skill_name.color = ColorDefine.Get(data.mark ? "StatusPlus" : "DefaultMagica");
			// 獲得ストーン数を探す
			string subs = string.Format(cnv("RECEPTION_RECEIVE_STONE"),string.Empty);
			// 後続
			for(int i=1;i<data.plus.Count;i++){
				// Each extra reward row is cloned from the first row and placed beside it under
				// the same parent.
				GameObject tmp	= GameObject.Instantiate(s_skill) as GameObject;
				tmp.transform.SetParent(s_skill.transform.parent,false);
				TMP_Text  t_skill_nxt	= tmp.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>();

				t_skill_nxt.text	= data.plus[i];
				// A line counts as a stone reward when it starts with the stone text formatted
				// with an empty number. Such a row shows its check image.
				if(data.plus[i] != null)
				{
					// ストーン獲得の場合
					if(data.plus[i].IndexOf(subs) == 0)
					{
						// チェック表示
						tmp.transform.Find("Image").gameObject.SetActive(true);
					}
				}
			}

			obj.SetActive(true);
		}
	};
	// ツールチップ管理
	class cskill {
		t_skill data;
		public cskill(t_skill d){ data=d; }
		/// <summary>
		/// Writes the name and trailing text into a row cloned from m_StSkillObj and shows it.
		/// </summary>
		public void set(GameObject obj){
			if( obj == null ) return;

			TMP_Text  t_name= obj.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>();
			TMP_Text  t_after	= obj.transform.Find("Text_after").gameObject.GetComponent<TMP_Text>();

			// 置き換え
			//----------------------------------------
			t_name.text	= data.name;
			t_after.text	= data.after;

			obj.SetActive(true);
		}
	};
	class ccard {
		t_card data;

		public ccard(t_card d){ data=d; }
		/// <summary>
		/// Fills one card node, which must already have the numbered children made by initPrefab.
		/// When the serial is not in the fragments cache, for example an empty slot, every stat row
		/// and the thumbnail are hidden, but the node itself is still shown.
		/// </summary>
		public void set(GameObject obj){
			if( obj == null ) return;

			uint Id = 0;
			var fragmentsInData = ResponseCacheBase<FragmentsCache>.Instance.Find(data.FragmentsSerialId);
			if(fragmentsInData == null)
			{
				var obj_thumbPos = obj.transform.Find("thumbPos").gameObject;
				bool isEnable = false;

				obj.transform.Find("Status_element" + 0).gameObject.SetActive(isEnable);
				obj.transform.Find("Status_skill" + 0).gameObject.SetActive(isEnable);
				obj.transform.Find("Status_param" + 2).gameObject.SetActive(isEnable);
				obj.transform.Find("Status_param" + 1).gameObject.SetActive(isEnable);
				obj.transform.Find("Status_param" + 0).gameObject.SetActive(isEnable);
				obj_thumbPos.SetActive(isEnable);
			}else
			{
				// Master data for this card gives the emblem and rarity used for the element row.
				Id = fragmentsInData.FragmentsId;

				var master = Master.FragmentsAccessor.Find(Id);

				TMP_Text pStatus = obj.transform.Find("Status_param" + 0 + "/Text_now").gameObject.GetComponent<TMP_Text>();
				TMP_Text aStatus = obj.transform.Find("Status_param" + 1 + "/Text_now").gameObject.GetComponent<TMP_Text>();
				TMP_Text dStatus = obj.transform.Find("Status_param" + 2 + "/Text_now").gameObject.GetComponent<TMP_Text>();

				// The first row shows the sum of all five stats. For example, Hp 100, Atk 50, Def
				// 30, Tec 20 and Mnd 10 show 210. The next two rows show Atk and Def alone.
				pStatus.text = string.Format("{0}",fragmentsInData.Hp + fragmentsInData.Atk + fragmentsInData.Def + fragmentsInData.Tec + fragmentsInData.Mnd);
				aStatus.text = string.Format("{0}",fragmentsInData.Atk);
				dStatus.text = string.Format("{0}",fragmentsInData.Def);

				List<uint> skill = fragmentsInData.SkillDetails;

				// Only the first skill of the card is shown. A card with no skills hides both the
				// skill row and the element row.
				if (skill.Count > 0)
				{
					var skillMaster = Master.SkillAccessor.Find(skill[0]);

					TMP_Text t_name = obj.transform.Find("Status_skill" + 0 + "/Text_name").gameObject.GetComponent<TMP_Text>();

					t_name.text = skillMaster.name;

					//属性
					{
						Image emblemIconImage = obj.transform.Find("Status_element" + 0 + "/icon").gameObject.GetComponent<Image>();
						emblemIconImage.sprite = IconUtility.attackType.GetSpriteSmall(master.emblem);
					}

					{
						TMP_Text tGetStatus = obj.transform.Find("Status_element" + 0 + "/Text_after").gameObject.GetComponent<TMP_Text>();
						// The bonus percent depends only on the card's rarity.
						tGetStatus.text = string.Format("+{0}%", UtilsEnum.GetFragmentsEmblemBonus(master.rarity));
					}

				}else
				{
					obj.transform.Find("Status_skill" + 0).gameObject.SetActive(false);
					obj.transform.Find("Status_element" + 0).gameObject.SetActive(false);
				}

				//------------------------------------------
				//絵柄(背面なし)
				var obj_thumbPos = obj.transform.Find("thumbPos").gameObject;
				// A thumbnail is built under thumbPos in view mode with its level gauge visible.
				var ft = Thumbnail.Factory.CreateFragmentsThumbnail(obj_thumbPos.transform, Thumbnail.Factory.ThumbnailSize.Normal);
				ft.SetFromInstance(fragmentsInData);
				ft.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
				//ここでLvGaugeを表示するように設定
				ft.LvGauge.Visible = true;
				ft.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);

			}


			obj.SetActive(true);
		}//void set end

		/// <summary>
		/// Turns the card prototype into the fixed layout that set expects: Status_param0 to
		/// Status_param2, Status_skill0 and Status_element0. It also hides the prototype. It must
		/// run exactly once, before any card node is cloned, because a second run would not find
		/// the unnumbered children.
		/// </summary>
		public static void initPrefab(GameObject obj)
		{
			// 各項目にひとつもオブジェクトを作成する必要があるので、一個をプロトタイプにします
			//----------------------------------------------------------------------------------
			GameObject s_params			= obj.transform.Find("Status_param").gameObject;
			s_params.name = "Status_param" + 0;
			GameObject s_param;
			{
				// Both clones are taken before row 0 is relabelled. Row 1 therefore keeps the
				// prefab's original label, row 2 is relabelled as DEF, and row 0 becomes the power
				// row.
				s_param		= GameObject.Instantiate(s_params);
				s_param.name = "Status_param" + 1;
				s_param.transform.SetParent(s_params.transform.parent,false);
				s_param		= GameObject.Instantiate(s_params);
				s_param.name = "Status_param" + 2;
				s_param.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>().text = cnv("WORD_DEF_JP");
				s_param.transform.SetParent(s_params.transform.parent,false);
				s_params.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>().text = cnv("WORD_POWER_JP");
			}
			// ★プロトタイプ
			GameObject s_skills			= obj.transform.Find("Status_skill").gameObject;
			// The unnumbered skill and element children are hidden and kept. Clones of a hidden
			// object start hidden too, so each numbered copy is activated explicitly.
			s_skills.SetActive(false);
			s_param		= GameObject.Instantiate(s_skills);
			s_param.transform.SetParent(s_skills.transform.parent,false);
			s_param.name			= "Status_skill" + 0;
			s_param.SetActive(true);
			// 属性プロトタイプ
			GameObject s_elements		= obj.transform.Find("Status_element").gameObject;
			s_elements.SetActive(false);
			s_param		= GameObject.Instantiate(s_elements);
			s_param.name			= "Status_element" + 0;
			s_param.transform.SetParent(s_elements.transform.parent,false);
			s_param.SetActive(true);
			//消す
			obj.SetActive(false);
		}
	};
	// ツールチップ管理
	class cparam {
		t_param data;
		public cparam(t_param d){ data=d; }
		/// <summary>
		/// Fills one row cloned from m_StParamObj: label, an optional icon chosen by the icon's
		/// runtime type, the current value, and the plus text.
		/// </summary>
		public void set(GameObject obj){
			if( obj == null ) return;

			TMP_Text  t_name	= obj.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>();
			t_name.text	= data.name;

			Image t_icon	= obj.transform.Find("icon").gameObject.GetComponent<Image>();
			// Emblem icons are drawn for None, Red, Blue and Green, and any other emblem hides the
			// icon.
			if(data.icon.GetType() == typeof(Emblem)){
				Emblem em = (Emblem)data.icon;
				switch(em){
				case Emblem.None:case Emblem.Red:case Emblem.Blue:case Emblem.Green:
					t_icon.sprite	= IconUtility.attackType.GetSpriteSmall(em);
					break;
				default:
					t_icon.enabled	= false;
					break;
				}
			}else{
				if(data.icon.GetType() == typeof(EquipType)){
					EquipType et = (EquipType)data.icon;
					t_icon.sprite	= IconUtility.equipType.GetSpriteFromId(IconUtility.IconSize.Small,(EquipType)data.icon);
				}
				// A uint icon is treated as a skill ID and uses the large skill-slot sprite. The
				// literal 0 passed by most rows is a boxed int, so those rows end up with the icon
				// disabled.
				if(data.icon.GetType() == typeof(uint)){
					t_icon.sprite	= IconUtility.skillSlot.GetSpriteFromId(IconUtility.IconSize.Large,(uint)data.icon);
					// スキルの場合、コロンがあると邪魔
					obj.transform.Find("Text_colon").gameObject.SetActive(false);
				}
				else{
					t_icon.enabled	= false;
				}
			}

			// 置き換え
			//----------------------------------------
			TMP_Text  t_now			= obj.transform.Find("Text_now").gameObject.GetComponent<TMP_Text>();
			TMP_Text t_after		= obj.transform.Find("Text_after").gameObject.GetComponent<TMP_Text>();

			t_now.text		= data.now;
			t_after.text	= data.plus;

			// ステータスの背景色変更
			if( data.backcolor != 0)
			{
				// backcolor is unpacked from the high byte down as red, green, blue and alpha. For
				// example, 0xFF000080 gives pure red at about half opacity.
				var image = obj.GetComponent<Image>();
				if(image != null)
				{
					image.color = new UnityEngine.Color(
						(float)((data.backcolor>>24)&0xff) / 255.0f,
						(float)((data.backcolor>>16)&0xff) / 255.0f,
						(float)((data.backcolor>>8)&0xff) / 255.0f,
						(float)((data.backcolor>>0)&0xff) / 255.0f);
				}
			}

			obj.SetActive(true);
		}
	};
	/// <summary>
	/// Shows only the panel that belongs to the mode, then destroys every row clone from the
	/// previous tab. Without this step, rows from different tabs would pile up under the same
	/// parents.
	/// </summary>
	void setmode(submode sm){
		m_ScrollViewObj.SetActive(sm == submode.scrollview);
		m_StatusTableObj.SetActive(sm == submode.status);
		m_CardObj.SetActive(sm == submode.card);
		// nodeを削除
		foreach(GameObject n in m_node){
			Destroy(n);
		}
		m_node.Clear();
	}

	private static string cnv(string strId)
	{
		// Always looks the ID up in the string master and returns its text, unlike Cnv.
		return Master.StringAccessor.Find(strId).str;
	}

	// 文字列に直す
	public static string Cnv( object o )
	{
		// Converts a row value to display text. Null becomes empty. A string is looked up as a
		// string ID only when it starts with an uppercase A to Z, and it is returned unchanged if
		// it has no entry. For example, "+5" is returned as is.
		if(o==null) return string.Empty;
		if(o.GetType() == typeof(string)){
			string s = o as string;
			if(s.Length == 0) return s;
			if(('A' <= s[0] && s[0] <= 'Z') == false) return s;
			QmaTableTypes.StringDetail str =	Master.StringAccessor.Find( s );
			if(str.str == null){
				return s;
			}
			return str.str;
		}else if(o.GetType() == typeof(QmaEnums.EquipType)){
			// Equipment types and character features map to their localised names, and any other
			// type becomes an empty string.
			return Master.StringAccessor.GetEquipTypeName((QmaEnums.EquipType)o);
		}else if(o.GetType() == typeof(QmaEnums.CharaFeature)){
			return Master.StringAccessor.GetCharaFeature((QmaEnums.CharaFeature)o);
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns null for 0, and Cnv later turns null into an empty string, so zero stats show as a
	/// blank cell. For example, plus(0, "+{0}") shows nothing and plus(12, "+{0}") shows "+12".
	/// </summary>
	private static string plus(uint p, string frm="{0}"){
		if(p==0) return null;
		return string.Format(frm,p);
	}
	/// <summary>
	/// Unlike plus, this always formats the number, so 0 shows as "0".
	/// </summary>
	private static string numset(uint p, string frm="{0}"){
		return string.Format(frm,p);
	}

	/// <summary>
	/// Shows an owned weapon by its serial. No character is passed, so the character-dependent
	/// parts of the stat lookups use CharaId.Invalid.
	/// </summary>
	public void SetWepon(ulong weponSerial)
	{
		setmode(submode.status);

		var cacheData = ResponseCacheBase<WeaponCache>.Instance.Find(weponSerial);
		set_weapon_node(weponSerial, cacheData.WeaponId, QmaEnums.CharaId.Invalid);
	}

	/// <summary>
	/// Shows a weapon from master data only, using its base attack and maximum sub stat. For
	/// example, atk 100 with sub_type Def and sub_max 20 gives power 120, weapon power 100 and a
	/// DEF row of 20. Serial 0 means no extra skills are listed.
	/// </summary>
	public void SetWepon(uint weponId)
	{
		setmode(submode.status);

		var wepon = Master.WeaponAccessor.Find(weponId);
		uint fullpower	= wepon.atk;
		uint basepower	= wepon.atk;
		uint Hp = 0;
		uint Atk = 0;
		uint Def = 0;
		uint Tec = 0;
		uint Mnd = 0;

		switch (wepon.sub_type)
		{
		case QmaEnums.WeaponSubParamType.Hp:
			Hp = wepon.sub_max;
			break;

		case QmaEnums.WeaponSubParamType.Atk:
			Atk = wepon.sub_max;
			break;

		case QmaEnums.WeaponSubParamType.Def:
			Def = wepon.sub_max;
			break;

		case QmaEnums.WeaponSubParamType.Tec:
			Tec = wepon.sub_max;
			break;

		case QmaEnums.WeaponSubParamType.Mnd:
			Mnd = wepon.sub_max;
			break;
		}

		set_weapon_node(wepon.name, fullpower + Hp + Def + Tec + Mnd, basepower, 0, 0, 0, 0, 0, Hp, Atk, Def, Tec, Mnd, 0);
	}

	void set_weapon(){
		setmode(submode.status);
		// 装備中の武器を表示
		QmaCharacterInstanceData s_chara = ResponseCacheBase<CharacterCache>.Instance.Find(m_charaid);
		// Uses the serial and ID of the weapon currently equipped on m_charaid.
		var equipSet = s_chara.EquipSet;
		set_weapon_node(equipSet.EquipWeaponSerial, equipSet.EquipWeaponId, m_charaid);
	}

	/// <summary>
	/// Gathers the numbers for one weapon and passes them to the row builder. fullpower starts as
	/// the weapon's attack status, and basepower is the sum of its five sub stats.
	/// </summary>
	private void set_weapon_node(ulong weponSerial, uint weponId, QmaEnums.CharaId charId){
		var wepon = Master.WeaponAccessor.Find(weponId);
		uint fullpower	= ResponseCacheUtil.GetWeaponStatus(weponSerial, charId, ResponseCacheUtil.Status.Atk);
		uint basepower	= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Hp) + ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Atk) + ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Def) + ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Tec) + ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Mnd);
		uint bhp, batk, bdef, btec, bmnd, atkShowWeapon;
		var chara = Master.CharacterAccessor.Find( charId );
		// The attack of the character's default weapon is used only for the serial-0 case below.
		atkShowWeapon = Master.WeaponAccessor.Find(chara.default_weapon_id).atk;

		// Serial 0 shows the character's base stats. The default weapon's attack is taken out of
		// ATK, and the other four base stats are added to power. With an owned weapon, its sub
		// stats are shown, and the weapon-power row shows the weapon's attack status.
		if (weponSerial == 0)
		{
			// ベスコン＝基礎能力値
			bhp		= ResponseCacheUtil.GetWeaponStatus(0, charId, ResponseCacheUtil.Status.Hp);
			batk	= ResponseCacheUtil.GetWeaponStatus(0, charId, ResponseCacheUtil.Status.Atk);
			bdef	= ResponseCacheUtil.GetWeaponStatus(0, charId, ResponseCacheUtil.Status.Def);
			btec	= ResponseCacheUtil.GetWeaponStatus(0, charId, ResponseCacheUtil.Status.Tec);
			bmnd	= ResponseCacheUtil.GetWeaponStatus(0, charId, ResponseCacheUtil.Status.Mnd);

			// 武器による表示の時は、ベスコンのATKはとりあえずいったん引いておく
			batk -= atkShowWeapon;

			// 表示用には、とりあえずベスコンの内容を足していく
			fullpower += bhp + bdef + btec + bmnd;
		}
		else
		{
			// サブパラメータだけを取得
			bhp		= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Hp);
			batk	= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Atk);
			bdef	= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Def);
			btec	= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Tec);
			bmnd	= ResponseCacheUtil.GetWeaponSubStatus(weponSerial, ResponseCacheUtil.Status.Mnd);

			// あとは、ベスコン分必要だった処理をクリア
			atkShowWeapon = fullpower;
		}

		// The bonus statuses fill the plus column, and the local values computed above fill the
		// current-value column.
		set_weapon_node(
			wepon.name,
			fullpower + basepower, atkShowWeapon,
			ResponseCacheUtil.GetWeaponBonusStatus(weponSerial, ResponseCacheUtil.Status.Hp),
			ResponseCacheUtil.GetWeaponBonusStatus(weponSerial, ResponseCacheUtil.Status.Atk),
			ResponseCacheUtil.GetWeaponBonusStatus(weponSerial, ResponseCacheUtil.Status.Def),
			ResponseCacheUtil.GetWeaponBonusStatus(weponSerial, ResponseCacheUtil.Status.Tec),
			ResponseCacheUtil.GetWeaponBonusStatus(weponSerial, ResponseCacheUtil.Status.Mnd),
			bhp, batk, bdef, btec, bmnd, weponSerial );
	}

	/// <summary>
	/// Builds the weapon rows. The current-value column takes the s-prefixed arguments and the plus
	/// column takes the b-prefixed ones. Every stat equal to 0 shows blank.
	/// </summary>
	void set_weapon_node(
		string name,
		uint fullpower,
		uint basepower,
		uint bhp,
		uint batk,
		uint bdef,
		uint btec,
		uint bmnd,
		uint shp,
		uint satk,
		uint sdef,
		uint stec,
		uint smnd,
		ulong weponSerial
		)
	{
		object[] arr = new object[]{
			new t_param( "WORD_NAME_JP"		, 0                 , name						),
			new t_param( "WORD_POWER_JP"	, 0                 , numset(fullpower)			, null),
			new t_param( "WORD_WEPON_POWER_JP"	, 0               , numset(basepower)			, null),
			new t_param( "WORD_HP_JP"		, 0                 , plus(shp)					, plus(bhp,"+{0}")),
			new t_param( "WORD_ATK_JP"		, 0                 , plus(satk)				, plus(batk,"+{0}")),
			new t_param( "WORD_DEF_JP"		, 0                 , plus(sdef)				, plus(bdef,"+{0}")),
			new t_param( "WORD_TEC_JP"		, 0                 , plus(stec)				, plus(btec,"+{0}")),
			new t_param( "WORD_MND_JP"		, 0                 , plus(smnd)				, plus(bmnd,"+{0}")),
		};
		// 追加スキルの処理
		List<object> arr2 = new List<object>();
		foreach(object t in arr){
			arr2.Add(t);
		}

		// Only an owned weapon has extra skills in the weapon cache. Master entries with skill_id
		// 0 are skipped.
		if(weponSerial != 0)
		{
			var cacheData = ResponseCacheBase<WeaponCache>.Instance.Find(weponSerial);
			// 追加スキルを取得
			foreach(uint Id in cacheData.Skill)
			{
				var skill = Master.SkillAccessor.Find(Id);
				if (skill.skill_id == 0)
				{
					continue;
				}

				t_param a = new t_param(
							string.Empty	, skill.skill_id		, skill.name			, null);
				arr2.Add(a);
			}
		}

		// ダミースキルを足す
		for(int i=arr2.Count; i<16; i++){
			// Pads the list with empty skill rows up to 16. For example, 8 stat rows plus 2 skills
			// gives 6 blank rows. Longer lists are not trimmed.
			t_skill a = new t_skill(
						string.Empty	, string.Empty);
			arr2.Add(a);
		}

		SetNode(arr2);
	}

	/// <summary>
	/// Shows the five base bonus stats and their sum as power, with no plus column.
	/// </summary>
	void set_bounus(){
		setmode(submode.status);
		// 武器パワー
		uint Hp = ResponseCacheUtil.GetBaseBonusStatus(ResponseCacheUtil.Status.Hp);
		uint Atk = ResponseCacheUtil.GetBaseBonusStatus(ResponseCacheUtil.Status.Atk);
		uint Def = ResponseCacheUtil.GetBaseBonusStatus(ResponseCacheUtil.Status.Def);
		uint Tec = ResponseCacheUtil.GetBaseBonusStatus(ResponseCacheUtil.Status.Tec);
		uint Mnd = ResponseCacheUtil.GetBaseBonusStatus(ResponseCacheUtil.Status.Mnd);

		object[] arr = new object[]{
			new t_param( "WORD_POWER_JP"		, 0                 , string.Format("{0}",Hp+Atk+Def+Tec+Mnd)		, null),
			new t_param( "WORD_HP_JP"			, 0                 , string.Format("{0}",Hp)						, null),
			new t_param( "WORD_ATK_JP"			, 0                 , string.Format("{0}",Atk)						, null),
			new t_param( "WORD_DEF_JP"			, 0                 , string.Format("{0}",Def)						, null),
			new t_param( "WORD_TEC_JP"			, 0                 , string.Format("{0}",Tec)						, null),
			new t_param( "WORD_MND_JP"			, 0                 , string.Format("{0}",Mnd)						, null),
		};
		SetNode(arr);
	}
	/// <summary>
	/// Shows the character's level, experience, each stat's base value with its total plus, power,
	/// type, feature, special skill, equipment categories and emblem bonuses.
	/// </summary>
	void set_character(){
		setmode(submode.status);
		// データは管理しているキャッシュ
		QmaTableTypes.CharacterDetail	t_chara		= Master.CharacterAccessor.Find(m_charaid);
		QmaCharacterInstanceData s_chara		= ResponseCacheBase<CharacterCache>.Instance.Find(m_charaid);

		// ちょっと処理が煩雑で汚いので、並べます
		uint tmp_base;
		uint tmp_plus;

		// Each stat's base value and total plus are read in turn. Power is later shown as the sum
		// of the bases, with the sum of the pluses beside it.
		tmp_base = ResponseCacheUtil.GetCharacterBaseStatus(s_chara, ResponseCacheUtil.Status.Hp);
		tmp_plus = ResponseCacheUtil.GetCharacterTotalPlusStatus(s_chara, ResponseCacheUtil.Status.Hp);
		uint hp0 = tmp_base;
		uint hp1 = tmp_plus;
		tmp_base = ResponseCacheUtil.GetCharacterBaseStatus(s_chara, ResponseCacheUtil.Status.Atk);
		tmp_plus = ResponseCacheUtil.GetCharacterTotalPlusStatus(s_chara, ResponseCacheUtil.Status.Atk);
		uint atk0 = tmp_base;
		uint atk1 = tmp_plus;
		tmp_base = ResponseCacheUtil.GetCharacterBaseStatus(s_chara, ResponseCacheUtil.Status.Def);
		tmp_plus = ResponseCacheUtil.GetCharacterTotalPlusStatus(s_chara, ResponseCacheUtil.Status.Def);
		uint dfe0 = tmp_base;
		uint dfe1 = tmp_plus;
		tmp_base = ResponseCacheUtil.GetCharacterBaseStatus(s_chara, ResponseCacheUtil.Status.Tec);
		tmp_plus = ResponseCacheUtil.GetCharacterTotalPlusStatus(s_chara, ResponseCacheUtil.Status.Tec);
		uint tec0 = tmp_base;
		uint tec1 = tmp_plus;
		tmp_base = ResponseCacheUtil.GetCharacterBaseStatus(s_chara, ResponseCacheUtil.Status.Mnd);
		tmp_plus = ResponseCacheUtil.GetCharacterTotalPlusStatus(s_chara, ResponseCacheUtil.Status.Mnd);
		uint mnd0 = tmp_base;
		uint mnd1 = tmp_plus;

		// 置ける奴は皆置こう
		//----------------------------------------
		object[] arr = new object[]{
			new t_param( "WORD_NAME_JP"		, 0                 , t_chara.name)
			,new t_param( "WORD_LV_JP"			, 0                 , string.Format("Lv{0}",s_chara.Level)		, null)
			,new t_param( "WORD_EXP_JP"			, 0                 , string.Format("{0}/{1}",s_chara.Exp,s_chara.Exp+s_chara.ExpNextMax)		, null)
			,new t_param( "WORD_HP_JP"			, 0                 , string.Format("{0}",hp0)					, string.Format("(+{0})",hp1))
			,new t_param( "WORD_ATK_JP"			, 0                 , string.Format("{0}",atk0)					, string.Format("(+{0})",atk1))
			,new t_param( "WORD_DEF_JP"			, 0                 , string.Format("{0}",dfe0)					, string.Format("(+{0})",dfe1))
			,new t_param( "WORD_TEC_JP"			, 0                 , string.Format("{0}",tec0)					, string.Format("(+{0})",tec1))
			,new t_param( "WORD_MND_JP"			, 0                 , string.Format("{0}",mnd0)					, string.Format("(+{0})",mnd1))
			// ↓ここは計算しながら
			,new t_param( "WORD_POWER_JP"		, 0                 , string.Format("{0}",hp0+atk0+dfe0+tec0+mnd0)				, string.Format("(+{0})",hp1+atk1+dfe1+tec1+mnd1), Nodebase4power)
			,new t_param( "WORD_TYPE_JP"		, 0                 , t_chara.feature_id)
			,new t_param( "WORD_FEATURE_JP"		, 0                 , Master.SkillAccessor.Find(t_chara.feature_skill_id).name)
			,new t_skill( "WORD_SP_SKILL_JP", Master.SpSkillAccessor.Find(s_chara.SpSkillId).sp_name )
			,new t_param( "WORD_EQUIPPED_JP", 0, string.Format("{0},{1}",Master.StringAccessor.GetEquipTypeName(t_chara.equip_category1),Master.StringAccessor.GetEquipTypeName(t_chara.equip_category2) ))
			,new t_param( "WORD_EMBLEM_JP", Emblem.Red, string.Format("{0}%", ResponseCacheUtil.GetEmblemBonus(s_chara.GetFragmentsSet(), Emblem.Red)))
			,new t_param( "WORD_EMBLEM_JP", Emblem.Blue, string.Format("{0}%", ResponseCacheUtil.GetEmblemBonus(s_chara.GetFragmentsSet(), Emblem.Blue)))
			,new t_param( "WORD_EMBLEM_JP", Emblem.Green, string.Format("{0}%", ResponseCacheUtil.GetEmblemBonus(s_chara.GetFragmentsSet(), Emblem.Green)))
		};
		// The experience row shows current over current plus remaining. For example, Exp 120 with
		// ExpNextMax 80 shows "120/200".
		SetNode(arr);
	}

	/// <summary>
	/// Lists level-up rewards in the scroll view, one node per level, in the order each level first
	/// appears in the master list.
	/// </summary>
	void set_levelup(){
		setmode(submode.scrollview);
		//----------------------------------------
		// レベルアップとキャラクター情報、スキルを取得してみる
		//----------------------------------------
		QmaCharacterInstanceData	s_chara		= ResponseCacheBase<CharacterCache>.Instance.Find(m_charaid);
		List<CharacterSkillDetail>	tbl_csrc	= Master.CharacterSkillAccessor.Find(m_charaid);

		// 取得したデータを整理して突っ込んで行きます
		List<object> arr = new List<object>();
		// Every reward becomes one text line. Stat rewards read like "HP+10", skill rewards show
		// the skill name, and stone rewards use the stone format.
		foreach(CharacterSkillDetail t in tbl_csrc){
			string s = string.Empty;
			switch(t.category){
			case LevelBonusType.UpHp:
				s = string.Format("{0}+{1}",cnv("WORD_HP_JP"),t.bonus);
				break;
			case LevelBonusType.UpAtk:
				s = string.Format("{0}+{1}",cnv("WORD_ATK_JP"),t.bonus);
				break;
			case LevelBonusType.UpDef:
				s = string.Format("{0}+{1}",cnv("WORD_DEF_JP"),t.bonus);
				break;
			case LevelBonusType.UpTec:
				s = string.Format("{0}+{1}",cnv("WORD_TEC_JP"),t.bonus);
				break;
			case LevelBonusType.UpMnd:
				s = string.Format("{0}+{1}",cnv("WORD_MND_JP"),t.bonus);
				break;
			case LevelBonusType.AddSkill:
				s = Master.SkillAccessor.Find(t.bonus).name;
				break;
			case LevelBonusType.SkillLevelUp:
				s = cnv("STATUS_LEVELUP_SKILLUP");
				break;
			case LevelBonusType.Stone:
				s = string.Format(cnv("RECEPTION_RECEIVE_STONE"),t.bonus);
				break;
			case LevelBonusType.FragmentsSlot:
				s = cnv("STATUS_LEVELUP_OPENSLOT");
				break;
			}
			if(s == null) continue;

			// 該当に登録
			bool found = false;
			// A reward for a level already in the list joins that node. For example, two rewards
			// at level 5 and one at level 10 give two nodes, and the Lv5 node holds two lines.
			for(int i=0;i<arr.Count;i++){
				t_level tl = (t_level)arr[i];
				if(tl.level == t.level){
					tl.plus.Add(s);
					arr[i] = tl;
					found = true;
					break;
				}
			}
			if(found) continue;
			// 新規登録
			t_level tmp = new t_level(s_chara.Level>=t.level,t.level,s);
			arr.Add(tmp);
		}
		// 取得データをひとつづつ表示していく
		SetNode(arr);
	}


	/// <summary>
	/// Shows the four card slots of the character's fragment set in the card view.
	/// </summary>
	void set_card(){
		setmode(submode.card);

		QmaCharacterInstanceData	s_chara		= ResponseCacheBase<CharacterCache>.Instance.Find(m_charaid);

		//キャラ情報から装着カード群を取得
		var fragmentsSet = s_chara.GetFragmentsSet();
		//配列で用意する
		ulong[] serials = { fragmentsSet.Fragments1Serial, fragmentsSet.Fragments2Serial, fragmentsSet.Fragments3Serial, fragmentsSet.Fragments4Serial };

		List<object> arr = new List<object>();
		// Every slot adds a node, including empty ones, so the layout always has four cards.
		for (int i = 0; i < serials.Length;++i )
		{
			arr.Add(new t_card( serials[i]));
		}
		//結果データをSetNodeに送って画面データを作成する。
		SetNode(arr);
	}

	/// <summary>
	/// Array form of SetNode. It copies the array into a list and delegates.
	/// </summary>
	void SetNode(object[] contents){
		// インスタンシングしながら突っ込んでいく
		List<object> arr = new List<object>();
		foreach(object t in contents){
			arr.Add(t);
		}
		SetNode(arr);
	}
	/// <summary>
	/// Picks the prototype by each row's exact runtime type, clones it under the prototype's
	/// parent, records the clone in m_node, and fills it. Rows of any other type are skipped.
	/// </summary>
	void SetNode(List<object> contents){
		// インスタンシングしながら突っ込んでいく
		foreach(object t in contents){
			if(t.GetType() == typeof(t_level)){
				GameObject obj				= GameObject.Instantiate(m_SvLevelObj);
				obj.transform.SetParent(m_SvLevelObj.transform.parent,false);
				m_node.Add(obj);
				clevel cpobj	= new clevel((t_level)t);
				cpobj.set(obj);
			}else if(t.GetType() == typeof(t_skill)){
				GameObject obj	= GameObject.Instantiate(m_StSkillObj);
				obj.transform.SetParent(m_StSkillObj.transform.parent,false);
				m_node.Add(obj);
				cskill cpobj	= new cskill((t_skill)t);
				cpobj.set(obj);
			}else if(t.GetType() == typeof(t_param)){
				GameObject obj				= GameObject.Instantiate(m_StParamObj);
				obj.transform.SetParent(m_StParamObj.transform.parent,false);
				m_node.Add(obj);
				cparam cpobj	= new cparam((t_param)t);
				cpobj.set(obj);
			}else if(t.GetType() == typeof(t_card))
			{
				GameObject obj = GameObject.Instantiate(m_CdNodeObj);
				obj.transform.SetParent(m_CdNodeObj.transform.parent, false);
				m_node.Add(obj);
				ccard cpobj	= new ccard((t_card)t);
				cpobj.set(obj);
			}
		}
	}

	/// <summary>
	/// Changes the character and redraws the current tab. Init must have run first, since the
	/// redraw uses m_tab and m_node.
	/// </summary>
	public void SetCharaId(QmaEnums.CharaId charaId)
	{
		m_charaid	= charaId;
		onClick(m_tagtype);
	}

	// タブクリック
	t_tab[]			m_tab;
	/// <summary>
	/// Row clones of the visible tab. setmode empties it, and only Init creates it.
	/// </summary>
	List<GameObject>	m_node;
	/// <summary>
	/// Marks the chosen tab by showing its "on" child and hiding the others, then redraws the panel
	/// for that tab. This relies on tab index i matching the enum value.
	/// </summary>
	void onClick(TagType tt){
		int tag = (int)tt;
		m_tagtype	= tt;
		// onとoffを切り替える
		for( int i=0;i<m_tab.Length;i++ ){
			GameObject s = m_tab[i].obj.transform.Find("on").gameObject;
			s.SetActive(i==tag);
		}

		// Switching tabs always destroys the previous rows first through each handler's setmode
		// call.
		switch(tt){
		case TagType.CHARACTER:
			set_character();
			break;
		case TagType.LEVELUP:
			set_levelup();
			break;
		case TagType.CARD:
			set_card();
			break;
		case TagType.WEAPON:
			set_weapon();
			break;
		case TagType.BONUS:
			set_bounus();
			break;
		}
	}

	/// <summary>
	/// Integer values double as indices into m_tab and as the index checked when lighting a tab.
	/// </summary>
	public enum TagType{
		CHARACTER	= 0,
		LEVELUP,
		CARD,
		WEAPON,
		BONUS,
	}
	/// <summary>
	/// Chooses which of the three panels setmode shows.
	/// </summary>
	enum submode{
		status,
		scrollview,
		card
	}
	// 初期化に依存して生成するタイプなので、早めにInitializeします
	public void Init(){
		// 生成してなければ初期化
		if(m_tab != null) return;

		// Listed in enum order so that tab index i matches (TagType)i.
		t_InitTbl[] tag= new t_InitTbl[]{
			new t_InitTbl( TagType.CHARACTER	, cnv("STATUSTABLE_TAB_CHARA"))
			,new t_InitTbl( TagType.LEVELUP		, cnv("STATUSTABLE_TAB_LVUP"))
			,new t_InitTbl( TagType.CARD	    , cnv("STATUSTABLE_TAB_CARD"))
			,new t_InitTbl( TagType.WEAPON		, cnv("STATUSTABLE_TAB_WEAPON"))
			,new t_InitTbl( TagType.BONUS		, cnv("STATUSTABLE_TAB_BONUS"))
		};

		// enum数だけインスタンスを用意
		m_tab				= new t_tab[System.Enum.GetNames(typeof(TagType)).Length];
		// The first tab reuses the existing "tab" child, and each later tab is a clone added at
		// the end of the same parent.
		for(int i=0;i<tag.Length;i++){
			// 最初のインデックスのみ、すでに用意されているのでこちらを使う
			if(i==0) m_tab[0].obj = m_tagGroupObj.transform.Find("tab").gameObject;
			// あとは必要分用意して末尾に配置
			else{
				m_tab[i].obj				= GameObject.Instantiate(m_tab[0].obj) as GameObject;
				m_tab[i].obj.transform.SetParent(m_tab[0].obj.transform.parent,false);
			}
			// インスタンスをひっつかんでくる
			m_tab[i].type  = tag[i].type;
			// 名前を設定
			m_tab[i].obj.transform.Find("Text_name").gameObject.GetComponent<TMP_Text>().text = tag[i].title;

			Button bt = m_tab[i].obj.GetComponent<Button>();
			// Each closure captures its own copy. Capturing the shared loop variable i would make
			// every button report the final value 5.
			int j = i;
			bt.onClick.AddListener(() => OnClick((TagType)j));
		}
		// 表示データを更新しよう
		ccard.initPrefab( m_CdNodeObj );
		// プロトタイプは非アクティブにします
		m_StSkillObj.SetActive(false);
		// The prototypes are hidden so that only their clones appear. Clones start hidden, and
		// each filler activates its own.
		m_StParamObj.SetActive(false);
		m_SvLevelObj.SetActive(false);
		// Created last, right before the first redraw, which is the first code to need it.
		m_node				= new List<GameObject>();
		// 何もしないのは寂しい気がするので、キャラステータスだけ表示
		onClick(TagType.CHARACTER);
	}
}
