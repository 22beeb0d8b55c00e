/*
 * Sends present-box requests ("present.X") through QmaRequest.Instance.PushRequest and defines the
 * sort and category codes used to list presents. GetPresentList takes those codes as plain ints,
 * while ReceivePresent takes the enums and casts them. Both therefore send the same numbers under
 * category_type and sort_type, together with the page.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameRequest
{
    public static class Present
    {
		// ソート順
		public enum SortType
		{
			/// <summary>
			/// The numeric values are what goes under "sort_type", so they must stay as they are.
			/// </summary>
			Obtain_Ascend	= 0,	// 新しい順ソート
			Obtain_Descend	= 1,	// 古い順ソート
			Limit_Ascend	= 2,	// 期限が迫る順ソート
			Limit_Descend	= 3,	// 期限が遠ざかる順ソート
		}

		/// <summary>
		/// Sent as its int value under "category_type"; All is 0.
		/// </summary>
		public enum SortCategory
		{
			All			= 0,	// 全てのカテゴリ
			Fragments	= 1,	// フラグメント
			Avatar		= 2,	// アバター
			Weapon		= 3,	// 武器
			Stone		= 4,	// 指輪石
			Item		= 5,	// 所持アイテム
			Magica		= 6,	// 魔法石
		}

        /// <summary>
        /// プレゼント一覧取得
        /// </summary>
        public static void GetPresentList( int _categoryType, int _sortType, int _page, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool isStartPush = true;
            
            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
			
			// The codes are sent unchecked; values outside the enums are not rejected here.
			param[ "category_type" ] = _categoryType;
            param[ "sort_type" ] = _sortType;
			param["page"] = _page;
            
            resultData["command_name"] = "present.GetPresentList";
            resultData["params"] = param;
            
            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }
		
		/// <summary>
		/// プレゼント受け取り
		/// </summary>
		public static void ReceivePresent( List<int> _presentIds, SortCategory _categoryType, SortType _sortType, uint _page, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			// The id list is stored as the caller's List object.
			param[ "present_ids" ] = _presentIds;
            param[ "category_type" ] = (int)_categoryType;
            param[ "sort_type" ] = (int)_sortType;
             param[ "page" ] = _page;           

			resultData[ "command_name" ] = "present.ReceivePresent";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// プレゼント履歴取得
		/// </summary>
		public static void GetHistory( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			// Fetches the history with an empty params table.
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "present.GetHistory";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}
    }
}
