/*
 * Serves rows of the ms_chara_voice asset, either one by chara_voice_id or all rows whose date
 * window contains a given time. GetInstance loads and caches the asset and runs LoadExtension;
 * Unload reverses this. Both lookups scan the whole list each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{
	public class CharaVoiceAccessor : AccessorBase
	{
		[SerializeField]
		protected List<QmaTableTypes.CharaVoiceDetail> detailList = new List<QmaTableTypes.CharaVoiceDetail>();

		private static CharaVoiceAccessor instance = null;
		private CharaVoiceAccessor() {}

		public static CharaVoiceAccessor GetInstance()
		{
			if (instance == null)
			{
				instance = AssetBundleManager.CreateResource<CharaVoiceAccessor>( "table", "Assets/Bundle/Table/ms_chara_voice.asset" );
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
		/// Returns the first row with this id, or the default value when none has it.
		/// </summary>
		public QmaTableTypes.CharaVoiceDetail Find( uint _chara_voice_id )
		{
			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];
				
				if (item.chara_voice_id == _chara_voice_id)
				{
					return item;
				}
			}
			
			return default(QmaTableTypes.CharaVoiceDetail);
		}
		
		/// <summary>
		/// 再生可能なやつ
		/// </summary>
		public List < QmaTableTypes.CharaVoiceDetail > Find( System.DateTime _now )
		{
			// A new list is built on each call and stays empty when no row is in range.
			var res= new List<QmaTableTypes.CharaVoiceDetail> ();

			for( int i = 0; i < detailList.Count; ++i )
			{
				var item = detailList[i];

				// Both bounds are inclusive. A row is kept when open_date <= _now <= end_date, so
				// with an open date of 10:00 and an end date of 12:00, both 10:00 and 12:00
				// qualify.
				if( item.open_date > _now ) continue;
				if( item.end_date < _now ) continue;

				res.Add( item );
			}
		
			return res;
		}
	}}
