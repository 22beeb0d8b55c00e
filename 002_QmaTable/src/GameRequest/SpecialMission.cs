/*
 * Builds the three special_mission commands, each as a command_name plus a params table, and
 * queues them encrypted through QmaRequest with the caller's callbacks. GetMissionList and
 * GetRewardInBulk take no arguments and send an empty params table. GetReward sends the schedule
 * id and the start date.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;

namespace GameRequest{
    public static class SpecialMission {
        // ミッション一覧情報取得
        public static void GetMissionList(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
        {
            bool isEncypt = true;

            Hashtable jsonHash = new Hashtable();
            Hashtable paramHash = new Hashtable();

            // params is still attached, as an empty table.
            jsonHash["command_name"] = "special_mission.GetMissionList";
            jsonHash["params"] = paramHash;

            SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
        }
		//ミッション達成報酬を受け取る
		public static void GetReward(uint _schedule_id, string _start_date, RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			paramHash["schedule_id"] = _schedule_id;
			// start_date is passed through as the caller's string, unparsed and unchecked.
			paramHash["start_date"] = _start_date;
			
			jsonHash["command_name"] = "special_mission.GetReward";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
		// スペシャルミッション 一括報酬受取
		public static void GetRewardInBulk(RequestDelegate _func = null, object _data = null, RequestDelegate _closeFunc = null)
		{
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			// Like GetMissionList, this sends no parameters at all; only the command name differs.
			jsonHash["command_name"] = "special_mission.GetRewardInBulk";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}

    }
}
