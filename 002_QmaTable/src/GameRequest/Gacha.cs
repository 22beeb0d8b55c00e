/*
 * Builds gacha command requests ("gacha.X") and passes each one to QmaRequest.Instance.PushRequest
 * with the start-push flag set to true and the caller's callbacks. Exec draws using a gacha id
 * plus a list of mixer serial ids. ReceiveRetry pairs the gacha id with a caller-supplied nonce
 * string. The remaining senders fetch the gacha list for a layout type, marquee text, a
 * probability table, retry state and a paged history. No method keeps state between calls.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace GameRequest
{
	/// <summary>
	/// ガチャ系の通信
	/// </summary>
	public static class Gacha
	{
		/// <summary>
		/// ガチャを引く
		/// </summary>
		public static void Exec( uint _gachaId, List<ulong> mixer_serial_id_list, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;

			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			param[ "gacha_id" ] = _gachaId;
			param[ "mixer_serial_ids" ] = mixer_serial_id_list;

			resultData[ "command_name" ] = "gacha.Exec";
			resultData[ "params" ] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// ガチャ結果受取失敗時のリトライ処理
		/// </summary>
		/// <param name="_gachaId">ガチャID</param>
		/// <param name="_nonce">nonce</param>
		/// <param name="_func">Func.</param>
		/// <param name="_data">Data.</param>
		/// <param name="_closeFunc">Close func.</param>
		public static void ReceiveRetry( uint _gachaId, string _nonce, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;

			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			param["gacha_id"] = _gachaId;
			param["nonce"] = _nonce;

			resultData["command_name"] = "gacha.ReceiveRetry";
			resultData["params"] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// ガチャ一覧情報受け取り.
		/// </summary>
		public static void GachaList(int _layout_type, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param["layout_type"] = _layout_type;

			resultData["command_name"] = "gacha.GachaList";
			resultData["params"] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// 電光掲示版の情報を取得
		/// </summary>
		public static void GetMarquee(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();

			resultData["command_name"] = "gacha.GetMarquee";
			resultData["params"] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// ガチャ確率表取得.
		/// </summary>
		public static void GetProbInfo(uint _gachaId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param["gacha_id"] = _gachaId;

			resultData["command_name"] = "gacha.GetProbInfo";
			resultData["params"] = param;

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// 紙召喚のユーザ状態取得
		/// </summary>
		/// <param name="_func">Func.</param>
		/// <param name="_data">Data.</param>
		/// <param name="_closeFunc">Close func.</param>
		public static void GetUserRetryData( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData["command_name"] = "gacha.GetUserRetryData";
			resultData["params"] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc );
		}

		/// <summary>
		/// ガチャ履歴.
		/// </summary>
		public static void History( uint _start, uint _num, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			// start and num are sent unchanged with no range check, so any uint pair, including
			// num 0, reaches the request.
			param[ "start" ] = _start;
			param[ "num" ] = _num;
			
			resultData[ "command_name" ] = "gacha.History";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}
	}

}
