/*
 * Builds the user commands for reading user data, room update info and profiles, and for
 * registering, changing the notification setting, comment and name, and AP recovery. Each one
 * fills a params table, wraps it with a command_name, and queues it through QmaRequest with
 * encryption on. The caller's callback, data and close callback are passed through unchanged.
 * GetMyRoomUpdateInfo and RecoveryAp send an empty params table.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;

namespace GameRequest{
    public static class User {
        // ユーザーデータ取得
        public static void GetUserData(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // last_comment_id is fixed at 0, and callers cannot pass another value.
            paramHash["last_comment_id"] = 0;

            jsonHash["command_name"] = "user.GetUserData";
            jsonHash["params"] = paramHash;

            // _func, _data and _closeFunc default to null, so the request can be queued without
            // any callback.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
        // マイルーム更新情報取得
        public static void GetMyRoomUpdateInfo(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            jsonHash["command_name"] = "user.GetMyRoomUpdateInfo";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
        // プロフィール取得
        public static void GetProfile(string _playerId, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The player id goes out as a string, unlike the numeric user ids elsewhere.
            paramHash["player_id"] = _playerId;

            jsonHash["command_name"] = "user.GetProfile";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
        // ユーザー新規登録
        public static void Regist(string _name, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The name is sent as given, with no trimming or length check here.
            paramHash["name"] = _name;

            jsonHash["command_name"] = "user.Regist";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
        // 通知設定変更
        public static void SetNotification(bool _notification, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The bool is sent as 1 or 0.
            paramHash["notification"] = _notification ? 1 : 0;

            jsonHash["command_name"] = "user.SetNotification";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

        // ひとことコメント編集
        public static void SetUserComment(string _comment, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The comment is sent as given; no length or content check happens here.
            paramHash["comment"] = _comment;

            jsonHash["command_name"] = "user.SetUserComment";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
        // プレイヤー名編集
        public static void SetUserName(string _name, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // The params shape matches Regist, with name only, but under a different command.
            paramHash["name"] = _name;

            jsonHash["command_name"] = "user.SetUserName";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }

		//AP回復の初期化を行う
		public static void RecoveryAp(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			// There are no parameters, so params is attached as an empty table.
			jsonHash["command_name"] = "user.RecoveryAp";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
    }
}
