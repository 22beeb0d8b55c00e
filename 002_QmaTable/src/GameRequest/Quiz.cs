/*
 * Builds quiz command requests ("quiz.X") and sends them through QmaRequest.Instance.PushRequest
 * with the start-push flag set to true. GetQuiz and GetTargetQuiz send tables built by public
 * MakeParam helpers, so the same payloads can be built without sending. SendLog sends a list of
 * answered quiz ids together with a single answer string.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameRequest
{
	/// <summary>
	/// クイズ系の通信
	/// </summary>
	public static class Quiz
	{
		/// <summary>
		/// クイズ取得リクエスト用パラメータ作成
		/// </summary>
		public static Hashtable MakeParamGetQuiz( QmaEnums.QuizGenre genre, uint difficulty, uint num )
		{
			Hashtable param = new Hashtable();
			
			// Nongenre is always sent as 0 rather than its own enum value; any other genre sends
			// its int value, for example a genre with value 3 sends 3.
			if( genre == QmaEnums.QuizGenre.Nongenre)
			{
				param["genre"] = 0;
			}
			else
			{
				param["genre"] = (int)genre;
			}
			// difficulty and num are passed through with no range check, so num 0 is sent as is.
			param["difficulty"] =difficulty;
			param["num"] = num;
			
			return param;
		}
		
		/// <summary>
		/// クイズ取得リクエスト送信
		/// </summary>
		public static void GetQuiz( QmaEnums.QuizGenre genre, uint difficulty, uint num, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			
			resultData[ "command_name" ] = "quiz.GetQuiz";
			resultData[ "params" ] = MakeParamGetQuiz( genre, difficulty, num );
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// クイズ取得リクエスト用パラメータ作成
		/// target_quiz_id：quiz_id
		/// </summary>
		public static Hashtable MakeParamGetTargetQuiz( uint quiz_id )
		{
			// Builds a one-key table naming the single quiz to fetch.
			Hashtable param = new Hashtable();
			
			param[ "quiz_id" ] = quiz_id;
			
			return param;
		}
		
		/// <summary>
		/// クイズ取得リクエスト送信
		/// target_quiz_id：quiz_id
		/// </summary>
		public static void GetTargetQuiz( uint quiz_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			
			resultData[ "command_name" ] = "quiz.GetTargetQuiz";
			// Uses MakeParamGetTargetQuiz, so its only key is quiz_id.
			resultData[ "params" ] = MakeParamGetTargetQuiz( quiz_id );
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// 回答ログの送信
		/// </summary>
		public static void SendLog( List<int> idList, string answerList, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			// Here quiz_id holds the whole id list, while GetTargetQuiz uses the same key for one
			// id. All answers travel as one string under "answer".
			param["quiz_id"] = idList;
			param["answer"] = answerList;
			
			resultData[ "command_name" ] = "quiz.SendLog";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

	}
}
