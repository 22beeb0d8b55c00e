/*
 * Builds the shop.MerchandiseList and shop.Purchase commands, each as a command_name plus a params
 * table. It queues them encrypted through QmaRequest with the caller's callbacks and data.
 */
using UnityEngine;
using System.Collections;


namespace GameRequest{
	public static class Shop{
		//商品一覧
		public static void MerchandiseList(uint layout_id, RequestDelegate _func = null,  object _data = null, RequestDelegate _closeFunc = null){
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			// layout_id stays uint, unlike QuizRecord.GetRecord, which narrows its id to int.
			paramHash["layout_id"] = layout_id;
			jsonHash["command_name"] = "shop.MerchandiseList";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		//商品購入
		public static void Purchase(uint id, uint num, RequestDelegate _func = null,  object _data = null, RequestDelegate _closeFunc = null){
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			// Both values are already uint, so the casts leave them unchanged; id and num are sent
			// as uint.
			paramHash["id"] = (uint)id;
			paramHash["num"]= (uint)num;
			
			jsonHash["command_name"] = "shop.Purchase";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
	}
}
