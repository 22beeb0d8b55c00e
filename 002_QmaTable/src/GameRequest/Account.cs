/*
 * Wraps the account commands sent to the server, plus one local check of stored credentials.
 * AlreadyRegist reads the player id and token held by the QmaRequest singleton and makes no
 * network call. Every other method builds a request table of a command name plus a "params" table
 * and queues it on the same singleton. Regist sends the platform and a device hash, while SignIn
 * sends the stored token, so QmaRequest must hold a token before SignIn is called. RegistAdId and
 * RegistDeviceToken go through SimpleReques; every other command here uses PushRequest.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // アカウント情報
    ///////////////////////////////////////////////////////
    public static class Account
    {
        /// <summary>
        /// アカウント登録しているかどうか.
        /// </summary>
        public static bool AlreadyRegist()
        {
            // Both values come from the QmaRequest singleton, so the answer reflects whatever id
            // and token it holds at the moment of the call.
            string _id = SingletonBehaviour<QmaRequest>.Instance.PlayerId;
            string _token = SingletonBehaviour<QmaRequest>.Instance.Token;

            bool _isAlreadyRegist = true;
            // Registration counts as present only when neither value equals string.Empty; either
            // one being empty is enough to return false.
            if (_id == string.Empty ||
               _token == string.Empty)
            {
                _isAlreadyRegist = false;
            }

            return _isAlreadyRegist;
        }

        /// <summary>
        /// アカウント登録命令.
        /// </summary>
        public static void Regist(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // Every account request passes true for this flag; only the dispatch method differs
            // between commands.
            bool _isArrangeableOnHttpError = true;
             
            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Only the platform id and the device hash are sent; this request carries no player id
            // or token.
            parameter["platform"] = Utils.GetPlatformId();
            parameter["device_id"] = SystemPlugin.Instance.GetDeviceHash();

            request["command_name"] = "account.Regist";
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
        /// サインイン.
        /// </summary>
        public static void SignIn(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The token is read when the request is built, so a token set on QmaRequest afterwards
            // does not change this request's table.
            parameter["token"] = SingletonBehaviour<QmaRequest>.Instance.Token;

            request["command_name"] = "account.SignIn";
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
        /// サインアウト.
        /// </summary>
        public static void SignOut(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // SignOut and the other parameterless commands still send an empty params table.
            request["command_name"] = "account.SignOut";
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
        /// 広告ID登録.
        /// </summary>
        public static void RegistAdId(string _adId, string _idfv, string _adjustId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The three identifiers are stored as given; none is checked for null or empty here.
            parameter["ad_id"] = _adId;
            parameter["idfv"] = _idfv;
            parameter["adjust_id"] = _adjustId;

            request["command_name"] = "account.RegistAdId";
            request["params"] = parameter;

            // Unlike most account commands, this one is queued through SimpleReques instead of
            // PushRequest, with the same arguments.
            SingletonBehaviour<QmaRequest>.Instance.SimpleReques(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// デバイストークン登録.
        /// </summary>
        public static void RegistDeviceToken(string _token, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["device_token"] = _token;

            request["command_name"] = "account.RegistDeviceToken";
            request["params"] = parameter;

            // Also queued through SimpleReques, matching RegistAdId, whereas UnregistDeviceToken
            // below uses PushRequest.
            SingletonBehaviour<QmaRequest>.Instance.SimpleReques(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// デバイストークン破棄.
        /// </summary>
        public static void UnregistDeviceToken(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // No token is sent when unregistering; the request names only the command.
            request["command_name"] = "account.UnregistDeviceToken";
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
        /// ワンタイムパスワード取得.
        /// </summary>
        public static void GetNonce(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            request["command_name"] = "account.GetNonce";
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
