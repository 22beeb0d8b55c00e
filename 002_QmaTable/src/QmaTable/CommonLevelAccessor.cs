/*
 * Maps levels and experience totals to rows of the ms_common_level asset. Level lookups can clamp
 * to the lowest or highest level present. The three experience lookups compare against need_exp
 * and give sensible results only when rows are ordered by ascending need_exp. The instance is
 * created lazily by GetInstance and released by Unload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class CommonLevelAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.CommonLevelDetail> detailList = new List<QmaTableTypes.CommonLevelDetail>();

		private static CommonLevelAccessor instance = null;
		private CommonLevelAccessor() {}

		public static CommonLevelAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<CommonLevelAccessor>( "table", "Assets/Bundle/Table/ms_common_level.asset" );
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
		/// Returns the first row at exactly _level, or the default value.
		/// </summary>
		public QmaTableTypes.CommonLevelDetail Find( uint _level )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.level == _level)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.CommonLevelDetail);
		}

		public QmaTableTypes.CommonLevelDetail FindWithClamp( uint _level )
		{
			// Placeholders that the first row replaces. If the list is empty they remain
			// uint.MaxValue and 0, and the later Find call returns the default value.
			uint minLevel = uint.MaxValue;
			uint maxLevel = 0;

			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];

				if (item.level < minLevel)
				{
					minLevel = item.level;
				}
				if (maxLevel < item.level)
				{
					maxLevel = item.level;
				}
				
				if (item.level == _level)
				{
					return item;
				}
			}
			
			// Requests below the smallest level return that smallest level; anything else
			// unmatched, above the range or in a gap, returns the largest. With levels 1 to 30, 40
			// returns level 30.
			if (_level < minLevel) {
				return this.Find (minLevel);
			}
			return this.Find (maxLevel);
		}

		/// <summary>
		/// 指定経験値の一つ前のDetail
		/// </summary>
		public QmaTableTypes.CommonLevelDetail GetPrevDetail( uint _nowExp )
		{
			// Stays the result if the list is empty or _nowExp is below the first row's need_exp.
			var res = new QmaTableTypes.CommonLevelDetail();
			for (int i = 0, len = detailList.Count; i < len; i++)
			{
				// Breaks at the first row whose need_exp exceeds _nowExp, leaving the row before
				// it. With need_exp 0, 50 and 200 and an exp of 50, the 50 row is returned.
				if (_nowExp < detailList[i].need_exp) break;

				res = detailList[i];
			}
			return res;
		}

		/// <summary>
		/// 指定経験値の一つ後のDetail
		/// </summary>
		public QmaTableTypes.CommonLevelDetail GetNextDetail( uint _nowExp )
		{
			var res = new QmaTableTypes.CommonLevelDetail();
			for (int i = 0, len = detailList.Count; i < len; i++)
			{
				// The current row is taken before the comparison, so the loop exits holding the
				// first row needing more than _nowExp. With need_exp 0, 50 and 200 and an exp of
				// 50, the 200 row is returned; past the end, the last row is.
				res = detailList[i];
				if (_nowExp >= res.need_exp) continue;

				break;
			}
			return res;
		}

		/// <summary>
		/// Finds the highest-indexed row whose need_exp is at most _nowExp by walking from the end.
		/// With need_exp 0, 50 and 200 and an exp of 199, the 50 row is returned.
		/// </summary>
		public QmaTableTypes.CommonLevelDetail FindFromExp( uint _nowExp)
		{
			var res = new QmaTableTypes.CommonLevelDetail();

			// When no row qualifies, the loop finishes on index 0 and returns that row. Only an
			// empty list returns the new detail.
			for (int i = detailList.Count - 1; 0 <= i; i--)
			{
				res = detailList[i];
				if (res.need_exp > _nowExp) continue;

				break;
			}

			return res;
		}
	}}
