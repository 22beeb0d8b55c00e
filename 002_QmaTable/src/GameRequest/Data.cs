/*
 * Queues data.GetServerURL, the only data command here, sending the app version and the stored
 * player id through QmaRequest.PushRequest.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // マスターデータ関連処理
    ///////////////////////////////////////////////////////
    public static class Data
    {
        /// <summary>
        /// サーバー向けURL取得（配信するお知らせ取得の依存関係を閉じ込めるため）.
        /// </summary>
        public static void GetServerURL(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["version"] = UnityEngine.Application.version;
            // The player id is read from QmaAccountFile rather than from QmaRequest, unlike the
            // account requests.
            parameter["player_id"] = QmaAccountFile.GetInstance().player_id;

            request["command_name"] = "data.GetServerURL";
            request["params"] = parameter;
            // The version is set both inside params and on the request table itself, so it is sent
            // at two levels.
            request["version"] = UnityEngine.Application.version;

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
