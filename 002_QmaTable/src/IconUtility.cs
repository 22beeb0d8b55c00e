/*
 * Turns ids of game entities into icon sprite paths and loads the sprites. IconBase is a template:
 * GetName maps an id to an icon name, mostly through Master table lookups. GetPath then builds a
 * path from the size and name, and the base methods chain the two into a synchronous or
 * asynchronous AbUtil load. Each icon kind is a subclass held in one shared static instance
 * exposed by a property. RewardIcon picks one of those instances by item category. AttackTypeIcon
 * stands apart, with fixed texture paths keyed by emblem.
 */
using UnityEngine;

public class IconUtility
{
	//アイコンのサイズ
	public enum IconSize
	{
		Small,
		Medium,
		Large,
	}

	/// <summary>
	/// Returns the size folder segment. A value outside the enum gives an empty string, which
	/// yields a path like "SceneData/Icon//name.png".
	/// </summary>
	public static string GetIconSize(IconSize size)
	{
		switch (size) {
			case IconSize.Small:
				return "small";
			case IconSize.Medium:
				return "medium";
			case IconSize.Large:
				return "large";
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// A subclass supplies GetName and GetPath. The load methods are virtual, so a kind can replace
	/// how sprites are created.
	/// </summary>
	public abstract class IconBase<Type>
	{
		public abstract string GetName(Type id);
		public abstract string GetPath(IconSize size, string name);

		public virtual Sprite GetSpriteFromId(IconSize size ,Type id)
		{
			// The id is resolved to a name first, and the name to a path: for example, item id →
			// prefab_name → "SceneData/Icon/small/<name>.png".
			string icon_name = this.GetName(id);
			return GetSpriteFromIconName(size, icon_name);
		}
		public virtual AbAsyncLoadRequest GetSpriteFromIdAsync(IconSize size, Type id)
		{
			string icon_name = this.GetName(id);
			return GetSpriteFromIconNameAsync(size, icon_name);
		}

		public virtual Sprite GetSpriteFromIconName(IconSize size, string name)
		{
			return AbUtil.CreateResourceDefault<Sprite>(GetPath(size, name));
		}

		/// <summary>
		/// The returned request completes later; LoadAsyncCallback can watch it and call back when
		/// done.
		/// </summary>
		public virtual AbAsyncLoadRequest GetSpriteFromIconNameAsync(IconSize size, string name)
		{
			return AbUtil.CreateResourceDefaultAsync<Sprite>(GetPath(size, name));
		}
	}
	
	//アイテム
	public class ItemIcon : IconBase<uint>
	{
		public override string GetName(uint item_id)
		{
			// Items use the prefab_name column of the item master, not an icon_name column.
			return Master.ItemAccessor.Find(item_id).prefab_name;
		}
		public override string GetPath(IconSize size, string name)
		{
			// For example, Medium and "item_01" give "SceneData/Icon/medium/item_01.png".
			return "SceneData/Icon/" + GetIconSize(size) + "/" + name + ".png";
		}
	}
	//武器
	public class WeaponIcon : IconBase<uint>
	{
		public override string GetName(uint weapon_id)
		{
			// This takes two lookups. The weapon detail supplies weapon_base_id, and that id keys
			// the weapon status table that holds icon_name.
			QmaTableTypes.WeaponDetail weapondetail = Master.WeaponAccessor.Find(weapon_id);
			return Master.WeaponStatusAccessor.Find(weapondetail.weapon_base_id).icon_name;

		}
		public override string GetPath(IconSize size, string name)
		{
			// Weapon and avatar icons live under "unit/thumbnail/<size>/" instead of
			// "SceneData/Icon/".
			return "unit/thumbnail/"+ GetIconSize(size) + "/" + name + ".png";
		}
	}
	//着せ替え
	public class CustumizedIcon : IconBase<uint>
	{
		public override string GetName(uint avatarid)
		{
			return Master.AvatarItemAccessor.Find(avatarid).icon_name;
		}
		public override string GetPath(IconSize size, string name)
		{
			return "unit/thumbnail/"+ GetIconSize(size) + "/" + name + ".png";
		}
	}
	//スキル
	public class SkillIcon : IconBase<uint>
	{
		public override string GetName(uint id)
		{
			return Master.SkillAccessor.Find(id).icon_name;
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/" + GetIconSize(size) + "/" + name + ".png";
		}
	}
	//ジャンル
	public class GenreIcon : IconBase<uint>
	{
		public override string GetName(uint _id)
		{
			// The id is cast straight to QuizGenre, so callers pass the genre's numeric enum
			// value.
			return Utils.GetGenreIconName((QmaEnums.QuizGenre)_id);
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/"+ GetIconSize(size) + "/" + name + ".png";
		}
	}
	//問題形式
	public class QuizTypeIcon : IconBase<uint>
	{
		public override string GetName(uint _id)
		{
			// As with genres, the id is taken as the numeric QuizType value.
			return Utils.GetQuzieTypeIconName((QmaEnums.QuizType)_id);
		}

		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/"+ GetIconSize(size) + "/" + name + ".png";
		}
	}
	
	// 武器種別
	public class WeaponTypeIcon : IconBase<QmaEnums.WeaponType>
	{
		public override string GetName(QmaEnums.WeaponType id)
		{
			// Enum.GetName gives the member name, for example "skil_" + "Sword" for a member named
			// Sword. For a value not defined in WeaponType, it returns null, and the result is
			// just "skil_".
			return "skil_" + System.Enum.GetName(typeof(QmaEnums.WeaponType), id);
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/"+ GetIconSize(size) + "/" + name + ".png";
		}
	}
	
	// 攻撃タイプ
	public class AttackTypeIcon
	{
		/// <summary>
		/// Emblem icons are fixed textures, so these methods take no IconSize. The size choice is
		/// the separate Size enum used by the two-argument GetSprite.
		/// </summary>
		public Sprite GetSprite(QmaEnums.Emblem id)
		{
			return AbUtil.CreateResourceDefault<Sprite>(GetSpritePath(id));
		}
		public virtual AbAsyncLoadRequest GetSpriteAsync(QmaEnums.Emblem id)
		{
			return AbUtil.CreateResourceDefaultAsync<Sprite>(GetSpritePath(id));
		}
		static string GetSpritePath(QmaEnums.Emblem id)
		{
			// Any emblem not listed in the switch falls back to the red texture. The file numbers
			// do not follow the emblem order: Green uses 3 and Blue uses 2.
			string path = "SceneData/Common/texture/icon_Attribute_1.png";//デフォルトは赤
			switch(id)
			{
				case QmaEnums.Emblem.Red		: path = "SceneData/Common/texture/icon_Attribute_1.png"; break;
				case QmaEnums.Emblem.None		: path = "SceneData/Common/texture/icon_Attribute_0.png"; break;
				case QmaEnums.Emblem.Green	    : path = "SceneData/Common/texture/icon_Attribute_3.png"; break;
				case QmaEnums.Emblem.Blue	    : path = "SceneData/Common/texture/icon_Attribute_2.png"; break;
			}
			return path;
		}

		public Sprite GetSpriteSmall(QmaEnums.Emblem id)
		{
			return AbUtil.CreateResourceDefault<Sprite>(GetSpritePathSmall(id));
		}
		public virtual AbAsyncLoadRequest GetSpriteAsyncSmall(QmaEnums.Emblem id)
		{
			return AbUtil.CreateResourceDefaultAsync<Sprite>(GetSpritePathSmall(id));
		}
		static string GetSpritePathSmall(QmaEnums.Emblem id)
		{
			// This is the same mapping as GetSpritePath, with the "_s" variant of each texture.
			string path = "SceneData/Common/texture/icon_Attribute_1_s.png";//デフォルトは赤
			switch(id)
			{
				case QmaEnums.Emblem.Red		: path = "SceneData/Common/texture/icon_Attribute_1_s.png"; break;
				case QmaEnums.Emblem.None		: path = "SceneData/Common/texture/icon_Attribute_0_s.png"; break;
				case QmaEnums.Emblem.Green	    : path = "SceneData/Common/texture/icon_Attribute_3_s.png"; break;
				case QmaEnums.Emblem.Blue	    : path = "SceneData/Common/texture/icon_Attribute_2_s.png"; break;
			}
			return path;
		}
		
		public enum Size
		{
			NORMAL,//通常
			SMALL,//小さい
		}
		public Sprite GetSprite(QmaEnums.Emblem id, Size size)
		{
			switch(size)
			{
				// Values other than SMALL, including ones outside the enum, load the normal
				// texture.
				default:
				case Size.NORMAL:
					return GetSprite(id);
				case Size.SMALL:
					return GetSpriteSmall(id);
			}
		}
	}
	
	// スロットタイプ
	public class SkillSlotIcon : IconBase<uint>
	{
		public override string GetName(uint id)
		{
			// Id 0 stands for an empty slot and maps to a fixed name without a table lookup. Any
			// other id uses the skill's rone_icon_name.
			if (0 == id) {
				return "mini_slot_0";
			}
			return Master.SkillAccessor.Find(id).rone_icon_name;
		}
		public override string GetPath(IconSize size, string name)
		{
			// This ignores the size folders. Small and Medium share the base image, and Large adds
			// "_l", as in "SceneData/Common/texture_v1/mini_slot_0_l.png".
			string lsize = string.Empty;
			switch( size )
			{
			default:
			case IconSize.Small:
			case IconSize.Medium:
				lsize = string.Empty;
				break;
			case IconSize.Large: lsize = "_l"; break;
			}
			return "SceneData/Common/texture_v1/" + name + lsize + ".png";
		}
	}
	
	//装備
	public class EquipTypeIcon : IconBase<QmaEnums.EquipType>
	{
		public override string GetName(QmaEnums.EquipType id)
		{
			// The name uses the numeric enum value, so a member with value 2 gives "EquipType_2".
			return "EquipType_" + (int)id;
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/" + GetIconSize(size) + "/" + name + ".png";
		}
	}
	
	//キャラ
	public class CharaIcon : IconBase<QmaEnums.CharaId>
	{
		public override string GetName(QmaEnums.CharaId id)
		{
			// The character's GenderIdName plus "_face". CharaPinIcon uses the same name with
			// "_pin".
			return CharaData.Get(id).GenderIdName + "_face";
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/" + GetIconSize(size) + "/" + name + ".png";
		}
	}
	//ピンキャラ
	public class CharaPinIcon : IconBase<QmaEnums.CharaId>
	{
		public override string GetName(QmaEnums.CharaId id)
		{
			return CharaData.Get(id).GenderIdName + "_pin";
		}
		public override string GetPath(IconSize size, string name)
		{
			return "SceneData/Icon/" + GetIconSize(size) + "/" + name + ".png";
		}
	}

	// 報酬アイテム
	public class RewardIcon
	{
		public static IconBase<uint> GetIconUtility(QmaEnums.ItemCategory categoryType)
		{
			// Avatar maps to the customized icon and Weapon to the weapon icon. Magica, Item,
			// Stone and every other category use the item icon.
			switch(categoryType)
			{
				case (QmaEnums.ItemCategory.Avatar):	return customized;
				case (QmaEnums.ItemCategory.Weapon):	return weapon;
				case (QmaEnums.ItemCategory.Magica):
				case (QmaEnums.ItemCategory.Item):
				case (QmaEnums.ItemCategory.Stone):		return item;//原石、アイテム
				default:
					break;
			}
			return item;
		}
		/// <summary>
		/// The name comes from the category's icon instance.
		/// </summary>
		public virtual string GetName(IconUtility.IconSize size, QmaEnums.ItemCategory categoryType, uint id)
		{
			IconBase<uint> prizeicon = GetIconUtility(categoryType);
			return prizeicon.GetName(id);
		}
		public virtual string GetPath(IconUtility.IconSize size, QmaEnums.ItemCategory categoryType, uint id)
		{
			IconBase<uint> prizeicon = GetIconUtility(categoryType);
			
			// The path is built with that same instance, so the folder follows the category, for
			// example "unit/thumbnail/" for weapons.
			string name = prizeicon.GetName(id);
			return prizeicon.GetPath(size, name);
		}

		public virtual Sprite GetSpriteFromId(IconUtility.IconSize size, QmaEnums.ItemCategory categoryType, uint id)
		{
			IconBase<uint> prizeicon = GetIconUtility(categoryType);
			return prizeicon.GetSpriteFromId(size, id);
		}
		public virtual AbAsyncLoadRequest GetSpriteFromIdAsync(IconUtility.IconSize size, QmaEnums.ItemCategory categoryType, uint id)
		{
			IconBase<uint> prizeicon = GetIconUtility(categoryType);

			// Resolving the name here and loading by name has the same effect as the chosen
			// instance's GetSpriteFromIdAsync, because no subclass overrides it.
			string name = prizeicon.GetName(id);
			return prizeicon.GetSpriteFromIconNameAsync(size, name);
		}
	}

	//アイテム
	private static ItemIcon s_ItemIcon = new ItemIcon();
	/// <summary>
	/// Each icon kind is created once during type initialization and shared by every caller. The
	/// subclasses hold no state, so sharing changes no results.
	/// </summary>
	public static IconBase<uint> item { get { return s_ItemIcon; } }

	//武器
	private static WeaponIcon s_WeaponIcon = new WeaponIcon();
	public static IconBase<uint> weapon { get { return s_WeaponIcon; } }

	//着せ替え
	private static CustumizedIcon s_CustomizedIcon = new CustumizedIcon();
	public static IconBase<uint> customized { get { return s_CustomizedIcon; } }

	//スキル
	private static SkillIcon s_SkillIcon = new SkillIcon();
	public static IconBase<uint> skill { get { return s_SkillIcon; } }

	//ジャンル
	private static GenreIcon s_GenreIcon = new GenreIcon();
	public static IconBase<uint> genre { get { return s_GenreIcon; } }

	//クイズ出題形式
	private static QuizTypeIcon s_QuizeTypeIcon = new QuizTypeIcon();
	public static IconBase<uint> quizetype { get { return s_QuizeTypeIcon; } }

	//武器種別
	private static WeaponTypeIcon s_WeaponTypeIcon = new WeaponTypeIcon();
	public static IconBase<QmaEnums.WeaponType> weaponType { get { return s_WeaponTypeIcon; } }

	//攻撃タイプ
	private static AttackTypeIcon s_AttackTypeIcon = new AttackTypeIcon();
	/// <summary>
	/// This property is exposed as its own type because AttackTypeIcon does not derive from
	/// IconBase.
	/// </summary>
	public static AttackTypeIcon attackType { get { return s_AttackTypeIcon; } }

	//スロットタイプ
	private static SkillSlotIcon s_SkillSlotIcon = new SkillSlotIcon();
	public static IconBase<uint> skillSlot { get { return s_SkillSlotIcon; } }

	//装備タイプ
	private static EquipTypeIcon s_EquipTypeIcon = new EquipTypeIcon();
	public static IconBase<QmaEnums.EquipType> equipType { get { return s_EquipTypeIcon; } }

	//キャラアイコン
	private static CharaIcon s_CharaIcon = new CharaIcon();
	public static IconBase<QmaEnums.CharaId> chara { get { return s_CharaIcon; } }

	//ピンキャラアイコン
	private static CharaPinIcon s_CharaPinIcon = new CharaPinIcon();
	public static IconBase<QmaEnums.CharaId> charaPin { get { return s_CharaPinIcon; } }

	// 報酬アイテム
	private static RewardIcon s_RewardIcon = new RewardIcon();
	/// <summary>
	/// Callers reach category-based reward icons through this instance, for example
	/// reward.GetSpriteFromId(size, category, id).
	/// </summary>
	public static RewardIcon reward { get { return s_RewardIcon; } }

}
