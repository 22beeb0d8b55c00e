/*
 * Queues the billing commands: registering a purchase, completing it with a receipt, listing
 * purchases, setting the user's age and paging through charge history. Each method builds a
 * command name plus a "params" table from its arguments. It hands the table to
 * QmaRequest.PushRequest with the caller's callback, data and close callback. None of the methods
 * checks its arguments, so values go into the table exactly as passed.
 */
using System.Collections;

namespace GameRequest
{
    ///////////////////////////////////////////////////////
    // 課金関連処理
    ///////////////////////////////////////////////////////
    public static class Billing
    {
        /// <summary>
        /// 購入情報登録情報登録.
        /// </summary>
        public static void Regist(uint _purchaseId, float _price, string _currency, float _incomplete, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            // True for every billing request and forwarded to PushRequest.
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Purchase id, price, currency and the incomplete value are stored under snake_case
            // keys; price and incomplete go in as floats.
            parameter["purchase_id"] = _purchaseId;
            parameter["price"] = _price;
            parameter["currency"] = _currency;
            parameter["incomplete"] = _incomplete;

            request["command_name"] = "billing.Regist";
            request["params"] = parameter;

            // The caller's _func is passed directly with no wrapper, so billing responses update
            // no local cache in this class.
            SingletonBehaviour<QmaRequest>.Instance.PushRequest(
                request,
                _isArrangeableOnHttpError,
                _func,
                _data,
                _closeFunc
                );
        }

        /// <summary>
        /// 購入情報使用完了.
        /// </summary>
        public static void Complete(string _receipt, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The receipt string is sent as given; Complete is the only billing command that
            // carries one.
            parameter["receipt"] = _receipt;

            request["command_name"] = "billing.Complete";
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
        /// 購入情報一覧の取得.
        /// </summary>
        public static void GetPurchases(RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // GetPurchases takes no arguments, so its params table is empty.
            request["command_name"] = "billing.GetPurchases";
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
        /// ユーザー年齢を設定する.
        /// </summary>
        public static void SetUserAge(int _age, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // The age is an int with no range check here, so any value, negative included, is
            // placed in the request.
            parameter["age"] = _age;

            request["command_name"] = "billing.SetUserAge";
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
        /// 課金履歴を取得する.
        /// </summary>
        public static void GetChargeHistory(string _month, int _page, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool _isArrangeableOnHttpError = true;

            Hashtable request = new Hashtable();
            Hashtable parameter = new Hashtable();

            // Month is a string and page an int, both sent unchanged; no format is enforced on
            // month here.
            parameter["month"] = _month;
            parameter["page"] = _page;

            request["command_name"] = "billing.GetChargeHistory";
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
