/*
 * Builds the three parameterless linkage commands: ac.GenerateLinkageCode, ac.GetACData and
 * ac.UnregistLinkage. Each method puts the command name and an empty parameter table into a
 * request table. It then queues the request through the QmaRequest singleton's PushRequest,
 * passing the caller's callback, user data and close callback through unchanged.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // 紐付け用関連処理.
    ///////////////////////////////////////////////////////
    public static class Ac
    {
        /// <summary>
        /// 紐付け用 返還コード取得.
        /// </summary>
        public static void GenerateLinkageCode(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // Passed as the second argument of PushRequest; every request in this class sets it to
            // true.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            // Left empty because these commands take no arguments, but the request still carries a
            // "params" entry.
            Hashtable parameter = new Hashtable();

            request["command_name"] = "ac.GenerateLinkageCode";
            request["params"] = parameter;

            // Nothing is returned here; _func, _data and _closeFunc are handed to PushRequest as
            // given, so any handling of the result lives in those delegates.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// 紐付け用 データ取得.
        /// </summary>
        public static void GetACData(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            request["command_name"] = "ac.GetACData";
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
        /// 紐付け用 紐付け解消.
        /// </summary>
        public static void UnregistLinkage(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            request["command_name"] = "ac.UnregistLinkage";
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
