/*
 * Builds the quiz_tutorial.Clear command with the quiz type in params, kept as uint, and queues it
 * encrypted through QmaRequest together with the caller's callbacks.
 */
using UnityEngine;
using System.Collections;

namespace GameRequest{
	public static class QuizTutorial{
		//クイズ・チュートリアル終了
		public static void Clear(uint _quiz_type, RequestDelegate _func = null,  object _data = null, RequestDelegate _closeFunc = null){
			bool isEncypt = true;
			
			Hashtable jsonHash = new Hashtable();
			Hashtable paramHash = new Hashtable();
			
			paramHash["type"] = _quiz_type;
			jsonHash["command_name"] = "quiz_tutorial.Clear";
			jsonHash["params"] = paramHash;
			
			SingletonBehaviour<QmaRequest>.Instance.PushRequest(jsonHash, isEncypt, _func, _data, _closeFunc);
		}
	}
}
