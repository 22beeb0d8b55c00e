/*
 * Queues the circle commands and keeps the local CircleInfoCache in step with the commands that
 * change the player's membership. Create, Dispersion, Join and Leave wrap the caller's callback in
 * a CircleInfoUpdater. Its Callback first parses a qualifying result into the cache and then
 * invokes the caller's delegate, so the caller sees the cache already updated. The remaining
 * commands pass the callback through unchanged. MakeLeaveParameter and MakePostCommentParameter
 * build parameter tables on their own, and Leave uses the first of them; every request is queued
 * through QmaRequest.PushRequest.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // サークル関連処理
    ///////////////////////////////////////////////////////
    public static class Circle
    {
        #region サークル情報更新ラッパー.

        /// <summary>
        /// One instance is made per request and holds only the caller's delegate; PushRequest
        /// receives its Callback method, so the instance lives as long as that delegate is
        /// referenced.
        /// </summary>
        private class CircleInfoUpdater
        {
            /// <summary>
            /// The caller's delegate, stored unchanged and invoked after any cache update.
            /// </summary>
            private RequestDelegate m_Callback;
            public CircleInfoUpdater(RequestDelegate cb)
            {
                m_Callback = cb;
            }

            /// <summary>
            /// キャッシュ情報を更新して、コールバック関数を呼び出す.
            /// </summary>
            public void Callback(RequestParameter _parameter)
            {
                // キャッシュ情報更新.
                if (_parameter.Response.ContainsKey("result") == true)
                {
                    // コマンド名取得.
                    string _commandName = _parameter.Parameter["command_name"].ToString();

                    // 結果情報を辞書配列として取得.
                    Dictionary<string, object> _result = _parameter.Response["result"]
                        as Dictionary<string, object>;

                    // 参加処理の際に"0: 不明なエラー"、"3: サークル満員"以外もここに来るので、
                    // "circle_id"を持っているかどうかで、成功を判別.
                    // それ以外は失敗と成功を明確に確認して、情報を更新する.
                    bool _cacheUpdate = true;
                    // For circle.Join the server's code decides. A result dictionary holding
                    // result 1 allows the update, while a result of 3, for example, sets
                    // _cacheUpdate false even if a circle_id were present. The value is parsed
                    // from its string form, so a number or a numeric string both work. Other
                    // commands skip this check and rely only on the circle_id test below.
                    if (_commandName.CompareTo("circle.Join") == 0)
                    {
                        // 結果番号取得.
                        int _error = int.Parse(_result["result"].ToString());

                        // 成功していなければ、キャッシュ情報を更新しない.
                        if (_error != 1)
                            _cacheUpdate = false;
                    }

                    // The as cast gives null when the result is not a Dictionary<string, object>,
                    // which skips the cache, as does any result lacking circle_id.
                    if (_cacheUpdate == true && _result != null && _result.ContainsKey("circle_id"))
                    {
                        // The whole result dictionary goes to the cache singleton's Parse, so the
                        // cache takes its fields straight from the server's response.
                        ResponseCacheBase<CircleInfoCache>.Instance.Parse(_result);
                    }
                }

                // コールバック関数呼び出し.
                if (m_Callback != null && m_Callback.Target != null)
                {
                    // A delegate bound to a static method has a null Target, so such a callback is
                    // skipped here along with a null one. In every other case the caller's
                    // callback runs after the cache step, including for failed joins.
                    m_Callback.Invoke(_parameter);
                }
            }
        }
        #endregion

        /// <summary>
        /// サークルのレベルと公開状態を変更.
        /// </summary>
        public static void ChangeCircle(QmaEnums.CircleType _circle_type, string _description, int _need_level, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // Every circle request passes true for this flag to PushRequest.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The circle type enum is cast to int; description and need_level are sent as given.
            parameter["circle_type"] = (int)_circle_type;
            parameter["description"] = _description;
            parameter["need_level"] = _need_level;

            request["command_name"] = "circle.ChangeCircle";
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
        /// メンバーの役割を変更.
        /// </summary>
        public static void ChangePost(int _user_id, QmaEnums.CirclePost _post, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["user_id"] = _user_id;
            // The post enum is sent as its int value alongside the target user id.
            parameter["post"] = (int)_post;

            request["command_name"] = "circle.ChangePost";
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
        /// サークル作成.
        /// </summary>
        public static void Create(string _circle_name, string _description, QmaEnums.CircleType _circle_type, int _level, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["circle_name"] = _circle_name;
            parameter["description"] = _description;
            parameter["circle_type"] = (int)_circle_type;
            parameter["level"] = _level;

            request["command_name"] = "circle.Create";
            request["params"] = parameter;

            // A new CircleInfoUpdater wraps _func, so a result carrying circle_id refreshes the
            // cache before the caller is notified.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                new CircleInfoUpdater(_func).Callback,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// サークルの解散.
        /// </summary>
        public static void Dispersion(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            request["command_name"] = "circle.Dispersion";
            request["params"] = parameter;

            // Dispersion also goes through the updater; the cache is refreshed only if its result
            // carries a circle_id.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                new CircleInfoUpdater(_func).Callback,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// ユーザの所属サークル情報取得.
        /// </summary>
        public static void GetCircle(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            request["command_name"] = "circle.GetCircle";
            request["params"] = parameter;

            // GetCircle passes _func directly, so its response does not refresh CircleInfoCache
            // here.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// メンバーを招待する.
        /// </summary>
        public static void Invite(int _user_id, bool _error_skip, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["user_id"] = _user_id;
            // The error_skip flag goes into the table as a bool, unchanged.
            parameter["error_skip"] = _error_skip;

            request["command_name"] = "circle.Invite";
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
        /// サークルに参加する.
        /// </summary>
        public static void Join(uint _circle_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            parameter["circle_id"] = _circle_id;

            request["command_name"] = "circle.Join";
            request["params"] = parameter;

            // Join is the only wrapped command whose cache update also requires result code 1,
            // checked inside CircleInfoUpdater.Callback.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                new CircleInfoUpdater(_func).Callback,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// サークルの脱退/除名のパラメータを生成.
        /// </summary>
        public static Hashtable MakeLeaveParameter(int _leave_user_id)
        {
            // Returns a fresh table each call holding only leave_user_id; Leave uses it as its
            // params, so a change here alters what Leave sends.
            Hashtable parameter = new Hashtable();
            parameter["leave_user_id"] = _leave_user_id;
            return parameter;
        }

        /// <summary>
        /// サークルの脱退/除名.
        /// </summary>
        public static void Leave(int _leave_user_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();

            request["command_name"] = "circle.Leave";
            // The params table comes from MakeLeaveParameter, so Leave and any other caller of
            // that helper send the same key.
            request["params"] = MakeLeaveParameter(_leave_user_id);

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                new CircleInfoUpdater(_func).Callback,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// サークル掲示板に投稿するパラメータを生成.
        /// </summary>
        public static Hashtable MakePostCommentParameter(string _body)
        {
            // Builds a table holding only the body string; this method sends no request.
            Hashtable parameter = new Hashtable();
            parameter["body"] = _body;
            return parameter;
        }

        /// <summary>
        /// サークルメンバーの返答用.
        /// </summary>
        public static void Reply(int _circle_id, int _user_id, int _reply, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Here circle_id is an int, while Join and GetCircleDetail take it as a uint, so the
            // boxed type in the table differs between commands.
            parameter["circle_id"] = _circle_id;
            parameter["user_id"] = _user_id;
            // The reply value is an int sent unchanged; its meaning is not checked here.
            parameter["reply"] = _reply;

            request["command_name"] = "circle.Reply";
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
        /// サークル名検索用.
        /// </summary>
        public static void NameSearch(string _name, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The name is sent as given; no trimming or empty check happens before the request.
            parameter["name"] = _name;

            request["command_name"] = "circle.NameSearch";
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
        /// サークル推奨一覧.
        /// </summary>
        public static void RecommendSearch(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // RecommendSearch takes no arguments and sends an empty params table.
            request["command_name"] = "circle.RecommendSearch";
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
        /// サークルの詳細情報を取得.
        /// </summary>
        public static void GetCircleDetail(uint _circle_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The circle id is stored as a uint, matching Join.
            parameter["circle_id"] = _circle_id;

            request["command_name"] = "circle.GetCircleDetail";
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
