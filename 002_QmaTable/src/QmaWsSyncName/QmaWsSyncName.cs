/// <summary>
/// システム上、あらかじめ使われることが決まっている Sync の名前一覧
/// </summary>
namespace QmaWsSyncName
{
	/// <summary>
	/// The class holds only names. Each value is a dotted string whose prefix matches its group,
	/// such as "matching." here, so names from different phases never collide as keys in
	/// QmaWsSync's dictionaries.
	/// </summary>
	public class Matching
	{
		public static readonly string	StartGame = "matching.start_game";

		public static readonly string	CreateDungeon = "matching.create_dungeon";
	}

	public class GamePlay
	{
		public static readonly string	GameInit = "game_play.game_init";
		public static readonly string	GameStart = "game_play.game_start";
		public static readonly string	EventLotStart = "game_play.event_lot_start";
		public static readonly string	EventLotRoulette = "game_play.event_lot_roulette";
		public static readonly string	RoomEnd = "game_play.room_end";
	}

	/// <summary>
	/// QmaWsSync.SendSync rejects a name that was already sent and not cleared. So barriers that
	/// must be open at once, such as BattleStart and BattleStart2, need distinct names.
	/// </summary>
	public class GamePlayBattle
	{
		public static readonly string	Load = "game_play_battle.load";
		public static readonly string	BattleStart = "game_play_battle.battle_start";
		public static readonly string	BattleStart2 = "game_play_battle.battle_start2";
		/// <summary>
		/// The value "enemy_atk" does not spell out the member name, so search by value when
		/// tracing messages.
		/// </summary>
		public static readonly string	EnemyAttack = "game_play_battle.enemy_atk";
		public static readonly string	EnemySerifEntry = "game_play_battle.enemy_serif_entry";
		public static readonly string	EnemySerifHp60 = "game_play_battle.enemy_serif_hp60";
		public static readonly string	EnemySerifHp30 = "game_play_battle.enemy_serif_hp30";
		public static readonly string	EnemySerifHp0 = "game_play_battle.enemy_serif_hp0";
		public static readonly string	EnemySerifUnison = "game_play_battle.enemy_serif_unison";
		public static readonly string	BattleFinish = "game_play_battle.battle_finish";
		public static readonly string	BattleEnd = "game_play_battle.battle_end";
		public static readonly string	UnisonQuiz = "game_play_battle.unison_quiz";
		public static readonly string	InsertEvent = "game_play_battle.insert_event";
	}

	public class RoomEvent
	{
		public static readonly string	BattleEventInit = "room_event.battle_event_init";
		/// <summary>
		/// The value ends in "party_choice", not the member name, and it is the value that the sync
		/// dictionaries are keyed by.
		/// </summary>
		public static readonly string	PartyMemberChoices = "room_event.party_choice";
	}
}
