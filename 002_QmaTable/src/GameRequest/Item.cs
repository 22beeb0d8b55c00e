/*
 * Sends item.GetItemList with the caller's list of item kind ints under "kind_list" through
 * QmaRequest.Instance.PushRequest. The List object itself goes into the params, so it is not
 * copied.
 */
using System.Collections.Generic;
using System.Collections;

namespace GameRequest
{
	/// <summary>
	/// アイテムリクエスト
	/// </summary>
	public static class Item
	{
		/// <summary>
		/// 引数で指定した種類のアイテム一覧を算出
		/// </summary>
		public static void GetItemList(List<int> _kindList, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			param[ "kind_list" ] = _kindList;

			resultData[ "command_name" ] = "item.GetItemList";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}
		
	} // class Item
}
