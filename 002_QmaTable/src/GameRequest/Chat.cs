/*
 * Queues the chat commands: fetching comments, posting a comment, and entering a chat by id. Each
 * method builds a "params" table keyed by chat_id plus its own fields. It sends the table through
 * QmaRequest.PushRequest with the caller's delegates.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // チャット関連処理
    ///////////////////////////////////////////////////////
    public static class Chat
    {
        /// <summary>
        /// コメント一覧を取得.
        /// </summary>
        public static void GetComments(int _chatId, int _limit, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // True for each chat request and passed straight to PushRequest.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["chat_id"] = _chatId;
            // The limit is sent as given; no bound or default is applied when it is zero or
            // negative.
            parameter["limit"] = _limit;

            // Command names are prefixed by feature with a dot, matching the other request
            // classes.
            request["command_name"] = "chat.GetComments";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// コメント投稿.
        /// </summary>
        public static void PostComment(int _chatId, int replyId, int _stampId, int _systemId, string _body, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // All five values are sent on every post; the body is not checked for null or length
            // here.
            parameter["chat_id"] = _chatId;
            parameter["reply_id"] = replyId;
            parameter["stamp_id"] = _stampId;
            parameter["system_id"] = _systemId;
            parameter["body"] = _body;

            request["command_name"] = "chat.PostComment";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }
        
        /// <summary>
        /// WebSocketで接続を始める、ユーザ情報のみ.
        /// </summary>
        public static void WebSocketChatIn(int _chatId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Only the chat id is sent; this method queues a request and does not itself open any
            // socket.
            parameter["chat_id"] = _chatId;

            request["command_name"] = "chat.WebSocketChatIn";
            request["params"] = parameter;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }
    }
}
