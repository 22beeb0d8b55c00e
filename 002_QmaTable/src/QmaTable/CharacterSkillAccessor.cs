/*
 * Serves rows of the ms_character_skill asset: a single row keyed by character, level, bonus
 * category and bonus, or lists of a character's rows, optionally narrowed to one category. The
 * lists keep table order and are freshly built on each call. GetInstance loads the asset lazily
 * and caches it, and Unload clears the cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class CharacterSkillAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.CharacterSkillDetail> detailList = new List<QmaTableTypes.CharacterSkillDetail>();

		private static CharacterSkillAccessor instance = null;
		private CharacterSkillAccessor() {}

		public static CharacterSkillAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<CharacterSkillAccessor>( "table", "Assets/Bundle/Table/ms_character_skill.asset" );
				if (instance != null)
				{
					instance.LoadExtension();
				}
			}

			return instance;
		}
		
		public static void Unload()
		{
			if (instance != null)
			{
				instance.UnloadExtension();
			}
			instance = null;
		}

		/// <summary>
		/// All four keys must match on the same row. The first such row is returned, otherwise the
		/// default value.
		/// </summary>
		public QmaTableTypes.CharacterSkillDetail Find( QmaEnums.CharaId _chara_id, uint _level, QmaEnums.LevelBonusType _category, uint _bonus )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.chara_id == _chara_id && item.level == _level && item.category == _category && item.bonus == _bonus)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.CharacterSkillDetail);
		}

		/// <summary>
		/// キャラのスキル全部
		/// </summary>
		public List < QmaTableTypes.CharacterSkillDetail > Find( QmaEnums.CharaId _charaId )
		{

			// Collects every row of _charaId in list order. A character with no rows yields an
			// empty list, not null.
			var res = new List<QmaTableTypes.CharacterSkillDetail>();

			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];

				if (item.chara_id != _charaId) continue;

				res.Add( item );
			}

			return res;
		}


		/// <summary>
		/// キャラのスキル取得
		/// </summary>
		public List < QmaTableTypes.CharacterSkillDetail > Find( QmaEnums.CharaId _charaId, QmaEnums.LevelBonusType _type )
		{

			// Same as the single-key overload, but a row must match both the character and the
			// LevelBonusType category.
			var res = new List<QmaTableTypes.CharacterSkillDetail>();

			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];

				if (item.chara_id != _charaId) continue;
				if (item.category != _type) continue;

				res.Add( item );
			}

			return res;
		}
	}}
