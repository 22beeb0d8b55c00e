/*
 * Builds the four transit commands and queues each encrypted through QmaRequest with the caller's
 * callbacks. AssociateGarvetraId sends a code and an overwrite flag, and GetGarvetraIdURL sends no
 * parameters. ReserveGarvetraId and CompleteGarvetraId both send a code, with the latter adding
 * the user id.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;

namespace GameRequest{
    public static class Transit {
		// 引き継ぎコード連携
		public static void AssociateGarvetraId(string _code, int _overwrite = 0, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;

			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();

			paramHash["code"] = _code;
			// _overwrite defaults to 0 and goes out as an int, not a bool.
			paramHash["overwrite"] = _overwrite;

			jsonHash["command_name"] = "transit.AssociateGarvetraId";
			jsonHash["params"] = paramHash;

			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}

        // 引き継ぎ画面URL取得
		public static void GetGarvetraIdURL(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // There are no arguments, so params stays an empty table.
            jsonHash["command_name"] = "transit.GetGarvetraIdURL";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

        // 引き継ぎコード発行予約
		public static void ReserveGarvetraId(string _code, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The code is sent unchanged; this class keeps no record of it for a later
            // CompleteGarvetraId.
            paramHash["code"] = _code;

            jsonHash["command_name"] = "transit.ReserveGarvetraId";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

        // 引き継ぎコード発行確定
		public static void CompleteGarvetraId(uint _userId, string _code, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

			// user_id stays uint here, unlike QuizRecord.GetRecord, which narrows its user id to
			// int.
			paramHash["user_id"] = _userId;
            paramHash["code"] = _code;

            jsonHash["command_name"] = "transit.CompleteGarvetraId";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
    }
}
