/*
 * Sends a single request marking an item-drop event scenario as read: the scenario id goes under
 * "scenario_id", the command is "event.item_drop.ReadScenario", and both go with the caller's
 * callbacks to QmaRequest.Instance.PushRequest.
 */
using System.Collections;

namespace GameRequest
{
    public static class EventItemDrop
    {
        /// <summary>
        /// シナリオ既読登録リクエスト送信.
        /// </summary>
        public static void ReadScenario(uint _scenario_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool isStartPush = true;

            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            param[ "scenario_id" ] = _scenario_id;

            resultData[ "command_name" ] = "event.item_drop.ReadScenario";
            resultData[ "params" ] = param;

            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data, _closeFunc);
        }
    } // class EventItemDrop
}
