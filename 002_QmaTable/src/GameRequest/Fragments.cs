/*
 * Builds fragment command requests ("fragments.X") and passes each one to
 * QmaRequest.Instance.PushRequest with the start-push flag set to true and the caller's callbacks.
 * Individual owned fragments are addressed by 64-bit serial ids (ulong). MultiLevelUp instead
 * takes a 32-bit fragments id. Lists of serial ids and item ids are placed in the params as the
 * caller's List objects themselves, without copying, so the payload holds the same list instances.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameRequest
{
	/// <summary>
	/// 飾りアイテム 便利系
	/// </summary>
	public class Fragments
	{
		/// <summary>
		/// 飾りアイテムを取得
		/// </summary>
		public static void GetFragments( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			// No arguments are sent; the params table stays empty.
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "fragments.GetFragments";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// フラグメントのロック状態を変更する.
		/// シリアルIDからロック状態を反転させて送信.
		/// </summary>
		public static void ChangeLock( ulong serial_id ,RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param[ "serial_id" ] = serial_id;
			
			resultData[ "command_name" ] = "fragments.ChangeLock";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// フラグメントの合性
		/// </summary>
		/// <param name="base_serial_id">Base serial identifier.</param>
		/// <param name="sozai_serial_id_list">Sozai serial identifier list.</param>
		/// <param name="item_list">Item list.</param>
		/// <param name="_func">Func.</param>
		/// <param name="_data">Data.</param>
		/// <param name="_closeFunc">Close func.</param>
		public static void Composite( ulong base_serial_id, List<ulong> sozai_serial_id_list, List<uint> item_list, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			param[ "base_serial_id" ] = base_serial_id;
			// The material list, named sozai_serial_id_list, is sent under "erase_serial_id".
			// LimitBreak uses the same key, but here the value is a whole list rather than one id.
			param[ "erase_serial_id" ] = sozai_serial_id_list;
			// Item ids are uint here, while LimitBreak takes its item id as int.
			param[ "item_list" ] = item_list;

			resultData[ "command_name" ] = "fragments.Composite";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

        /// <summary>
        /// フラグメント売却
        /// </summary>
        /// <param name="serial_id_list">Serial identifier list.</param>
        /// <param name="_func">Func.</param>
        /// <param name="_data">Data.</param>
        /// <param name="_closeFunc">Close func.</param>
		public static void Sell( List<ulong> serial_id_list, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			// The key is singular ("sell_serial_id") even though the value is the full list of
			// serial ids.
			param[ "sell_serial_id" ] = serial_id_list;
			
			resultData[ "command_name" ] = "fragments.Sell";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// フラグメント限界突破
		/// </summary>
		/// <param name="base_serial_id">Base serial identifier.</param>
		/// <param name="erase_serial_id">Erase serial identifier.</param>
		/// <param name="item_id">Item identifier.</param>
		/// <param name="item_num">Item number.</param>
		/// <param name="_func">Func.</param>
		/// <param name="_data">Data.</param>
		/// <param name="_closeFunc">Close func.</param>
		public static void LimitBreak( ulong base_serial_id, ulong erase_serial_id, int item_id, int item_num, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			param[ "base_serial_id" ] = base_serial_id;
			param[ "erase_serial_id" ] = erase_serial_id;
			param[ "item_id" ] = item_id;
			// item_num is the quantity of the single item_id, for example item_id 5 with item_num
			// 2 sends both numbers as they are, with no range check.
			param[ "item_num" ] = item_num;

			resultData[ "command_name" ] = "fragments.LimitBreak";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// 飾りアイテム図鑑
		/// </summary>
		public static void GetAlbum( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			// Fetches the album with an empty params table.
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			resultData[ "command_name" ] = "fragments.GetAlbum";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

        /// <summary>
        /// 飾りアイテムをカンストさせる
        /// </summary>
        public static void MultiLevelUp( uint _fragmentsId, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
        {
            bool isStartPush = true;
            
            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            
            param[ "fragments_id" ] = _fragmentsId;

            resultData[ "command_name" ] = "fragments.MultiLevelUp";
            resultData[ "params" ] = param;
            
            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }
   }
}
