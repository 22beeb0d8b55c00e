/*
 * Holds data passed into and out of the gameplay scene. GamePlaySceneInput fills dungeon name,
 * floor, quiz difficulty, weekday and each room's background and BGM from master tables, either
 * for a normal quest or for a multi quest built from four fragments plus a boss room.
 * GamePlaySceneOutput carries results back, and CoroutineOutParameter lets a coroutine return a
 * value through a holder the caller reads once it ends.
 */
using System;
using System.Collections.Generic;

public class CoroutineOutParameter<Type>
{
	public Type output = default(Type);
}

class GamePlaySceneInput
{
	public class RoomInfo
	{
		public QmaEnums.DungeonRoomType roomType;
		public uint bg_id;
		public string bgm_id;
	}

	public string dungeonName;
	public string floorName;
	public uint quizDifficulty;
	public QmaEnums.WeekDay weekDay;
	public RoomInfo[] room;

	/// <summary>
	/// Keyed by the rarity of the first multi fragment; a rarity missing here throws
	/// KeyNotFoundException when the floor name is looked up.
	/// </summary>
	static readonly Dictionary<QmaEnums.Rarity, string> questNameKey = new Dictionary<QmaEnums.Rarity, string>()
	{
		{ QmaEnums.Rarity.Normal,			"BATTLE_MULTI_QUEST_NAME_N"},
		{ QmaEnums.Rarity.Rare,				"BATTLE_MULTI_QUEST_NAME_R"},
		{ QmaEnums.Rarity.SuperRare,		"BATTLE_MULTI_QUEST_NAME_SR"},
		{ QmaEnums.Rarity.SuperSuperRare,	"BATTLE_MULTI_QUEST_NAME_SSR"},
		{ QmaEnums.Rarity.UltimateRare,		"BATTLE_MULTI_QUEST_NAME_UR"},
	};

	public void Setup(uint _questId, QmaEnums.DungeonDifficulty _difficulty)
	{
		var floor = Master.DungeonFloorAccessor.GetFromQuestIdDifficulty(_questId, _difficulty);
		var dungeon = Master.WorldDungeonAccessor.FindDungeon(floor.dungeon_id);
		dungeonName = dungeon.name;
		floorName = floor.name;
		quizDifficulty = floor.quiz_difficulty;
		weekDay = floor.week_day;

		// Room numbers in the master table start at 1, so a floor with room_num 3 reads rooms 1, 2
		// and 3 into slots 0 to 2.
		room = new RoomInfo[floor.room_num];
		for(int loop = 0; loop < floor.room_num; ++loop)
		{
			var roomDetail = Master.DungeonRoomAccessor.Find(
				_questId, _difficulty, ( uint )loop + 1 );
			room[loop] = new RoomInfo();
			room[loop].roomType = roomDetail.type;
			room[loop].bg_id = roomDetail.bg_id;
			room[loop].bgm_id = roomDetail.bgm_id;
		}
	}

	public void SetupFromDungeonData(QmaDungeonRoomInstanceData dungeonRoomInstance)
	{
		var qp = dungeonRoomInstance.GetQuestProperty();

		// Multi quests build rooms from fragments; every other play type uses the quest id and
		// difficulty.
		if(qp.DungeonPlayType == QmaEnums.DungeonPlayType.Multi)
		{
			SetupFromDungeonDataMulti(dungeonRoomInstance);
		}
		else
		{
			Setup(qp.QuestId, qp.Difficulty);
		}
	}

	private void SetupFromDungeonDataMulti(QmaDungeonRoomInstanceData dungeonRoomInstance)
	{
		var qp = dungeonRoomInstance.GetQuestProperty();
			
		// Rarity comes from the first fragment only and drives the name, quiz difficulty and every
		// room lookup.
		var rarity = Master.FragmentsAccessor.Find(qp.MultiFragments[0].FragmentsId).rarity;

		dungeonName = Master.StringAccessor.Get("BATTLE_MULTI_DUNGEON_NAME");
		floorName	= Master.StringAccessor.Get(questNameKey[rarity]);
		quizDifficulty = Master.MultiQuizLevelAccessor.Find(rarity).quiz_difficulty;
			
		weekDay = QmaEnums.WeekDay.All;	// 毎日OK

		// Five rooms: slots 0 to 3 come from the first four fragments' level and emblem, so
		// MultiFragments needs at least four entries; slot 4 is the boss room reusing room 0's
		// background with a fixed boss BGM.
		room = new RoomInfo[5];
		for(int loop = 0; loop < 4; ++loop)
		{
			var fragments = Master.FragmentsAccessor.Find(qp.MultiFragments[loop].FragmentsId);
			var roomDetail = Master.MultiRoomAccessor.Find(
				rarity,
				qp.MultiFragments[loop].Level,
				fragments.emblem);
			room[loop] = new RoomInfo();
			room[loop].roomType = QmaEnums.DungeonRoomType.Monster;
			room[loop].bg_id	= roomDetail.bg_id;
			room[loop].bgm_id	= roomDetail.bgm_id;
		}
		room[4] = new RoomInfo();
		room[4].roomType	= QmaEnums.DungeonRoomType.Monster;
		room[4].bg_id		= room[0].bg_id;
		room[4].bgm_id		= "BGM_BOSS01";

	}
}

/// <summary>
/// GamePlaySceneからのOutputDataを受け持つ
/// </summary>
public class GamePlaySceneOutput
{
	//ゲームモード
	public QmaEnums.DungeonPlayType	dungeonPlayType;

	//チュートリアルかどうか
	public bool is_tutorial;
	//マルチかどうか
	public bool is_multi;
	//MVP（マルチでのみ有効）
	public bool is_mvp;
	//マルチで使用したキャラID（マルチでのみ有効）
	public QmaEnums.CharaId multi_use_charaId;

	//エリアコンプチェック用にクエストIDと難易度も渡す
	public uint quest_id;
	public QmaEnums.DungeonDifficulty difficulty;

	//クリア、ファイル結果
	public BattleBase.BattleResult result;

	//攻略済み部屋数
	public uint numRoom;

	//クイズログ(/l:<lv> /q:<問題番号> /c:<正解:true/false> /t:<解答時間>
	public string quizHistory;

	public List<object> challengeEvent;

	//正解回数
	public uint countCorrect;
	//不正解回数
	public uint countWrong;
	//連続正解状態でのクリア
	public uint countChainCorrect;
	//解答までにかかった時間
	public ulong msecTotalAnswerTime;
	//フィールド全体で受けたダメージ量
	public ulong totalDamage;
	//✪スキルの発動回数
	public uint countSpecialSkill;
	//合体魔法情報
	public List<UnisonQuizResult> unisonResult;
	//参加メンバー
	public List<BattleMemberStatus> member;
	public bool[] is_com;
}

public class RoomEventResult
{
	public List<object> happeningResult = new List<object>();
}
