/*
 * Queues the achievement commands: fetching the list, requesting the reward for one achievement by
 * id, and requesting rewards in bulk. Each method fills a request table with a command name and a
 * "params" table. It passes that table, with the caller's delegates, to QmaRequest.PushRequest.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // 実績関連
    ///////////////////////////////////////////////////////
    public static class Achievement
    {
        /// <summary>
        /// 実績一覧取得.
        /// </summary>
        public static void GetAchievementList(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // Set true for all three commands and passed straight to PushRequest.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Apart from the command name string, this request is identical to the other
            // parameterless ones.
            request["command_name"] = "achievement.GetAchievementList";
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
        /// 実績達成報酬取得.
        /// </summary>
        public static void GetReward(uint _achievementId, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The id is passed as a uint, so the table holds a boxed uint rather than an int; how
            // it is serialised depends on QmaRequest.
            parameter["achievement_id"] = _achievementId;

            request["command_name"] = "achievement.GetReward";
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
        /// 実績達成報酬一括.
        /// </summary>
        public static void GetBulkReward(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Unlike GetReward, the bulk request names no achievement, so its params table stays
            // empty.
            request["command_name"] = "achievement.GetBulkReward";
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
