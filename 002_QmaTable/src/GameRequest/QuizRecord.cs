/*
 * Builds the quiz_record.GetRecord command as a table holding command_name and a params table with
 * user_id, narrowed from uint to int. It queues the command through QmaRequest with encryption on
 * and the caller's callbacks.
 */
using UnityEngine;
using System.Collections;

namespace  GameRequest{
	public class QuizRecord{

		//クイズ履歴取得
		public static void GetRecord(uint userId, RequestDelegate _func = null,  object _data = null, RequestDelegate _closeFunc = null){
			bool isEncypt = true;

			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();

			paramHash["user_id"] = (int)userId;
			jsonHash["command_name"] = "quiz_record.GetRecord";
			jsonHash["params"] = paramHash;

			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
	}
}
