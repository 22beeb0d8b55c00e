using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public static class GameInfo
{
	/// <summary>
	/// アプリケーションに関する情報
	/// </summary>
	[System.Serializable]
	public class App
	{
		/// <summary>
		/// タイトルシーンで起動された時はfalseで取得できる
		/// </summary>
		private bool bootFromRootScene = false;


		/// <summary>
		/// どのシーンから起動したか
		/// </summary>
		public void SetBootFromRootScene( bool isBootFromRoot )
		{
			// The field is false when the game started from the title scene.
			bootFromRootScene = isBootFromRoot;
		}

		/// <summary>
		/// どのシーンから起動したか
		/// </summary>
		public bool GetBootFromRootScene()
		{
			return bootFromRootScene;
		}


		public App()
		{
			Initialize();
		}


		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// Initialize resets the flag, so a boot-scene setting made before GameInfo.Initialize
			// is lost.
			SetBootFromRootScene( false );
		}
	}

	/// <summary>
	/// ステージシーンに関する情報
	/// </summary>
	[System.Serializable]
	public class Stage
	{
		/// <summary>
		/// 現在プレイ中の部屋の淘汰イベントID
		/// </summary>
		[SerializeField]
		private int currentEventId = 0;


		/// <summary>
		/// The event id currently being played, stored separately from the RoomEventManager
		/// entries.
		/// </summary>
		public void SetCurrentEventId( int id ) { currentEventId = id; }
		/// <summary>
		/// 現在プレイ中の部屋の淘汰イベントIDを取得
		/// </summary>
		/// <returns></returns>
		public int GetCurrentEventId() { return currentEventId; }

		/// <summary>
		/// 部屋のイベント情報を取得
		/// </summary>
		/// <returns></returns>
		public RoomEventManager GetRoomEventManager() { return roomEventManager; }
		/// <summary>
		/// 部屋のイベント情報
		/// </summary>
		private RoomEventManager roomEventManager = new RoomEventManager();

		/// <summary>
		/// 持ち込んだスキルリスト
		/// </summary>
		[SerializeField]
		private List<int> skillBringList = new List<int>();
		/// <summary>
		/// This also resets the unused list to a fresh copy, so the two lists never share storage
		/// and earlier removals are discarded.
		/// </summary>
		public void SetSkillBringList( List<int> list ) { skillBringList = list; SetSkillBringUnuseList( GetSkillBringList() ); }
		/// <summary>
		/// 持ち込んだスキルIDリストを取得
		/// </summary>
		/// <returns></returns>
		public List<int> GetSkillBringList() { return new List<int>( skillBringList ); }

		/// <summary>
		/// 持ち込んだ未使用スキルリスト
		/// </summary>
		[SerializeField]
		private List<int> skillBringUnuseList = new List<int>();
		/// <summary>
		/// The list passed in is stored as is. Callers here always pass a copy.
		/// </summary>
		private void SetSkillBringUnuseList( List<int> list ) { skillBringUnuseList = list; }
		/// <summary>
		/// 持ち込んだ未使用スキルIDを一つ削除
		/// </summary>
		/// <param name="id"></param>
		public void RemoveSkillFromBringUnuseList( int id ) { skillBringUnuseList.Remove( id ); }
		/// <summary>
		/// 持ち込んだ未使用スキルIDを複数削除
		/// </summary>
		/// <param name="idList"></param>
		public void RemoveSkillsFromBringUnuseList( List<int> idList ) { foreach ( var id in idList ) { RemoveSkillFromBringUnuseList( id ); } }
		/// <summary>
		/// 持ち込んだ未使用スキルIDリストを取得
		/// </summary>
		/// <returns></returns>
		public List<int> GetSkillBringUnuseList() { return new List<int>( skillBringUnuseList ); }

		/// <summary>
		/// スキル発動状態リスト
		/// 初めは持ち込みスキルのスキルIDリストそのもの
		/// </summary>
		[SerializeField]
		private List<int> skillActiveList = new List<int>();
		/// <summary>
		/// The list passed in is stored by reference, so changes the caller makes later show up
		/// here.
		/// </summary>
		public void SetSkillActiveList( List<int> list ) { skillActiveList = list; }
		/// <summary>
		/// 発動済スキルIDリストを取得
		/// </summary>
		/// <returns></returns>
		public List<int> GetSkillActiveList() { return new List<int>( skillActiveList ); }

		/// <summary>
		/// 部屋数
		/// </summary>
		private int roomNum = 3;
		public void SetRoomNum( int num ) { roomNum = num; }
		public int GetRoomNum() { return roomNum; }

		/// <summary>
		/// 現在プレイ中の部屋
		/// </summary>
		private int currentRoomIndex = GameDataPrototype.GetEventSetRoomNum( 0 );
		/// <summary>
		/// Not range-checked; valid indices run from 0 to GetRoomNum() - 1.
		/// </summary>
		public void SetCurrentRoomByIndex( int idx ) { currentRoomIndex = idx; }
		public int GetCurrentRoomByIndex() { return currentRoomIndex; }
		/// <summary>
		/// This is a 1-based room number; for example, index 0 gives room 1.
		/// </summary>
		public int GetCurrentRoomByNo() { return currentRoomIndex + 1; }

		/// <summary>
		/// 獲得済みコイン数
		/// </summary>
		int coinNum = 0;
		public void SetCoinNum( int num ) { coinNum = num; }
		public int GetCoinNum() { return coinNum; }

		/// <summary>
		/// 獲得済みアイテム数
		/// </summary>
		int itemNum = 0;
		public void SetItemNum( int num ) { itemNum = num; }
		public int GetItemNum() { return itemNum; }

		/// <summary>
		/// 獲得済み経験値数
		/// </summary>
		int expNum = 0;
		public void SetExpNum( int num ) { expNum = num; }
		public int GetExpNum() { return expNum; }


		/// <summary>
		/// The constructor fully initializes; GameInfo then calls Initialize a second time.
		/// </summary>
		public Stage()
		{
			Initialize();
		}


		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// 部屋イベント初期化
			GetRoomEventManager().Initialize( GameDataPrototype.GetEventSet( 0, 0 ) );
			// スキル初期化
			SetSkillBringList( new List<int>() { 1,2,3,4,5 } );
			SetSkillActiveList( new List<int>() { 1, 2, 3, 4, 5 } );
			// 部屋初期化
			SetRoomNum( GameDataPrototype.GetEventSetRoomNum( 0 ) );    // 適正イベントセットの部屋数で初期化
			// The field initializer set the index to the room count, which is 3; this resets it to
			// the first room.
			SetCurrentRoomByIndex( 0 );
			
			// 入手リソース数初期化
			SetCoinNum( 0 );
			// expNum is reset here as well, so it does not carry over across Initialize calls.
			SetExpNum( 0 );
			SetItemNum( 0 );
		}
	}

	/// <summary>
	/// ストーリーシーンに関する情報
	/// </summary>
	[System.Serializable]
	public class Story
	{
		private Queue<string> m_scriptQue = new Queue<string>();
		public Queue<string> scriptQue { get { return m_scriptQue; } }
	}


	/// <summary>
	/// 静的コンストラクタ
	/// </summary>
	static GameInfo()
	{
		// All three instances must exist before Initialize, because Initialize dereferences app
		// and stage.
		app = new App();
		stage = new Stage();
		story = new Story();

		Initialize();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public static void Initialize()
	{
		app.Initialize();
		stage.Initialize();
	}


	/// <summary>
	/// アプリケーションに関するインスタンス
	/// </summary>
	public static App app;

	/// <summary>
	/// ステージシーンに関するインスタンス
	/// </summary>
	public static Stage stage;

	/// <summary>
	/// ストーリーシーンに関するインスタンス
	/// </summary>
	public static Story story;
}
