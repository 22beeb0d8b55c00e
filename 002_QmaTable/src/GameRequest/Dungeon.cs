/*
 * Builds the dungeon command requests and hands each one to QmaRequest.Instance.PushRequest. Every
 * sender fills a Hashtable with a "command_name" string of the form "dungeon.X" and a "params"
 * Hashtable. It then passes that table with the start-push flag set to true, plus the caller's
 * result callback, user data object and close callback. Retire and UseItem take their params from
 * the public MakeParam helpers, so the same payload can be built without sending it. Start is the
 * only sender that reads shared state: it copies the Modified value of the cached user data into
 * its params.
 */
using System.Collections;

namespace GameRequest
{
	/// <summary>
	/// 冒険 フラグメントダンジョン関連の通信.
	/// </summary>
	public class Dungeon
	{
		/// <summary>
		/// Sends dungeon.Start with the quest id, the difficulty as its int value, and the user
		/// data cache's Modified value read at call time. If Get() returns null, dereferencing it
		/// throws before anything is pushed.
		/// </summary>
		public static void Start( uint quest_id, QmaEnums.DungeonDifficulty _difficulty, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
        {
            // PushRequest's second argument; every sender in these request classes passes true.
            bool isStartPush = true;

            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            param[ "quest_id" ]= quest_id;
            // The enum is cast so the payload carries a plain integer rather than an enum object.
            param[ "difficulty" ] = (int)_difficulty;
            param[ "modified" ] = ResponseCacheBase<UserDataCache>.Instance.Get().Modified;

            resultData[ "command_name" ] = "dungeon.Start";
            resultData[ "params" ] = param;

            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }

		/// <summary>
		/// Sends dungeon.Create with an empty params table. The table is still attached, so the
		/// payload has a "params" key in every case.
		/// </summary>
		public static void Create( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "dungeon.Create";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// Builds the Retire payload and sends nothing itself. The event list goes into the table
		/// as the same object the caller passed, not a copy.
		/// </summary>
		public static Hashtable MakeParamRetire( uint _room_num, IList _eventResult, string _quiz_log, bool _isUseStone )
		{
			Hashtable param = new Hashtable();
			
			param[ "room_num" ] = _room_num;
			param[ "event" ] = _eventResult;
			// use_stone is stored as a bool, whereas Result stores its mvp flag as 1 or 0.
			param[ "use_stone" ] = _isUseStone;
			param[ "quiz_log" ] = _quiz_log;
			
			return param;
		}

		/// <summary>
		/// Sends dungeon.Retire with the table from MakeParamRetire, so direct callers of the
		/// helper get exactly the same keys: room_num, event, use_stone and quiz_log.
		/// </summary>
		public static void Retire( uint _room_num, IList _eventResult, string _quiz_log, bool _isUseStone, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			
			resultData[ "command_name" ] = "dungeon.Retire";
			resultData[ "params" ] = MakeParamRetire( _room_num, _eventResult, _quiz_log, _isUseStone );
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// The command string sent is dungeon.DungeonContinue, which differs from the method name;
		/// the params table is empty.
		/// </summary>
		public static void Continue( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "dungeon.DungeonContinue";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// Sends dungeon.UseItem using MakeParamUseItem, so the only key is item_id.
		/// </summary>
		public static void UseItem( uint item_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
		
			resultData[ "command_name" ] = "dungeon.UseItem";
			resultData[ "params" ] = MakeParamUseItem( item_id );
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// Public so the single-key item payload can be built without sending it.
		/// </summary>
		public static Hashtable MakeParamUseItem(uint item_id)
		{
			Hashtable param = new Hashtable();
			
			param[ "item_id" ] = item_id;
			
			return param;
		}
		
		/// <summary>
		/// Sends dungeon.Resume with no arguments; nothing from local state is included.
		/// </summary>
		public static void Resume( RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			resultData[ "command_name" ] = "dungeon.Resume";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

		/// <summary>
		/// Sends the room number, the event list, the quiz log string and the MVP flag as
		/// dungeon.Result. The keys match Retire's, except that use_stone is replaced by mvp.
		/// </summary>
		public static void Result( uint _room_num, IList _event, string quiz_log, bool isMvp, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
		{
			bool isStartPush = true;
			
			Hashtable resultData = new Hashtable();
			Hashtable param = new Hashtable();
			
			param[ "room_num" ] = _room_num;
			param[ "event" ] = _event;
			param[ "quiz_log" ] = quiz_log;
			// The bool becomes an integer, for example true sends 1 and false sends 0.
			param["mvp"] = isMvp ? 1 : 0;
			
			resultData[ "command_name" ] = "dungeon.Result";
			resultData[ "params" ] = param;
			
			QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
		}

        /// <summary>
        /// Keyed by dungeon_id rather than the quest_id that Start sends; the difficulty is again
        /// cast to int.
        /// </summary>
        public static void CompleteReward(uint _dungeon_id, QmaEnums.DungeonDifficulty _difficulty, RequestDelegate _func, object _data, RequestDelegate _closeFunc)
        {
            bool isStartPush = true;

            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();

            param["dungeon_id"] = _dungeon_id;
            param[ "difficulty" ] = (int)_difficulty;

            resultData[ "command_name" ] = "dungeon.CompleteReward";
            resultData[ "params" ] = param;

            QmaRequest.Instance.PushRequest(resultData, isStartPush, _func, _data, _closeFunc);
        }

        /// <summary>
        /// フラグメントシナリオ既読登録リクエスト送信.
        /// </summary>
        public static void ReadScenario(uint quest_id, RequestDelegate _func, object _data, RequestDelegate _closeFunc )
        {
            // Only the quest id is sent, under "quest_id", the same key Start uses.
            bool isStartPush = true;

            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            param[ "quest_id" ] = quest_id;

            resultData[ "command_name" ] = "dungeon.ReadScenario";
            resultData[ "params" ] = param;

            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }

        /// <summary>
        /// Sends dungeon.End with an empty params table.
        /// </summary>
        public static void End(RequestDelegate _func, object _data, RequestDelegate _closeFunc )
        {
            bool isStartPush = true;
            
            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            
            resultData[ "command_name" ] = "dungeon.End";
            resultData[ "params" ] = param;
            
            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }

        /// <summary>
        /// フラグメントダンジョン一覧を取得する
        /// </summary>
        public static void GetDungeonList(RequestDelegate _func, object _data, RequestDelegate _closeFunc )
        {
            // Sends dungeon.GetDungeonList with no arguments.
            bool isStartPush = true;
            
            Hashtable resultData = new Hashtable();
            Hashtable param = new Hashtable();
            
            resultData[ "command_name" ] = "dungeon.GetDungeonList";
            resultData[ "params" ] = param;
            
            QmaRequest.Instance.PushRequest( resultData, isStartPush, _func, _data ,_closeFunc );
        }
	}
}
