/*
 * Builds multiplayer command requests ("multi.X") and sends them through
 * QmaRequest.Instance.PushRequest with the start-push flag set to true. Disconnect and ExitRoom
 * send the tables returned by MakeParamDisconnect and MakeParamExitRoom. MakeParamEntry and
 * MakeParamEntryCheck only build tables; they send nothing themselves. The other senders fill
 * their params inline.
 */
using System.Collections;

namespace GameRequest
{
	public static class Multi
	{
		/// <summary>
		/// マルチ プレイルーム作成
		/// </summary>
		public static void CreateRoom( uint _dungeon_id, uint _hierarchy, uint _chara_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param[ "dungeon_id" ] = _dungeon_id;
			param[ "hierarchy" ] = _hierarchy;
			param[ "chara_id" ] = _chara_id;
			
			resultData[ "command_name" ] = "multi.CreateRoom";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// Builds the one-key payload naming the player whose disconnect is reported; the id is a
		/// string, not a number.
		/// </summary>
		public static Hashtable MakeParamDisconnect( string _player_id )
		{
			Hashtable param = new Hashtable();
			
			param[ "player_id" ] = _player_id;
			
			return param;
		}
		
		/// <summary>
		/// Sends multi.Disconnect with the table from MakeParamDisconnect.
		/// </summary>
		public static void Disconnect( string _player_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			
			resultData[ "command_name" ] = "multi.Disconnect";
			resultData[ "params" ] = MakeParamDisconnect( _player_id );
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// マルチ ルームへの参加モード
		/// </summary>
		public static Hashtable MakeParamEntry( QmaEnums.CharaId chara_id, uint idFragments )
		{
			Hashtable param = new Hashtable();

			param[ "fragments_id" ] = idFragments;
			param[ "chara_id" ] = (uint)chara_id;
			
			return param;
		}

		/// <summary>
		/// マルチ プレイの取りやめ
		/// </summary>
		/// <returns>The parameter exit room.</returns>
		public static Hashtable MakeParamExitRoom()
		{
			Hashtable param = new Hashtable();

			return param;
		}
		
		/// <summary>
		/// The params come from MakeParamExitRoom, so the request always carries an empty params
		/// table.
		/// </summary>
		public static void ExitRoom( string _pinCode, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();

			resultData[ "command_name" ] = "multi.ExitRoom";
			resultData[ "params" ] = MakeParamExitRoom();

			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// The quiz id is an int here, unlike the uint ids in the other multi senders.
		/// </summary>
		public static void SearchRoom(int _quizId, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param[ "quiz_id" ] = _quizId;
			
			resultData[ "command_name" ] = "multi.SearchRoom";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// ゲームスタートリクエスト送信
		/// </summary>
		public static void StartGame( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "multi.StartGame";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// マルチ用ダンジョンのメンバーIDを通知
		/// </summary>
		public static void CreateDungeon( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "multi.CreateDungeon";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// マルチソケット切断タイマー 送信用
		/// </summary>
		public static Hashtable MakeParamEntryCheck( int sec )
		{
			// Stores the timer length as the int given, with no lower or upper bound applied.
			Hashtable param = new Hashtable();

			param[ "sec" ] = sec;

			return param;
		}
	}
}
