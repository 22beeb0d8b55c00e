/*
 * Builds an in-memory model of one dungeon run from a parsed key/value tree. Parse reads
 * room_info, hands quest_property to QuestProperty and each room entry to a new Room, and each
 * Room builds its optional ChallengeEvent and Battle objects, down to Monster and BoxReward
 * leaves. Every level parses itself from a Dictionary<string, object> and converts values through
 * their text form, so numbers and enum names may arrive as strings or as boxed numbers. A second
 * Parse clears and rebuilds the room list but fills the same QuestProperty object again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Dungeon Room Instance Data
/// </summary>
public class QmaDungeonRoomInstanceData
{
	/// <summary>
	/// ダンジョン情報
	/// </summary>
	public class QuestProperty
	{
		/// <summary>
		/// Set only by Parse; until then every field holds its default and MultiFragments is null.
		/// </summary>
		QmaEnums.DungeonPlayType m_dungeon_play_type;
		uint m_dungeon_id = 0;//ダンジョンID
		uint m_quest_id = 0;//クエストID
		QmaEnums.DungeonDifficulty m_difficulty;
		int m_rand_seed = 0;//ランダムシード値
		MultiFragmentsInstance[] m_multi_fragments = null;

		public QmaEnums.DungeonPlayType DungeonPlayType { get { return m_dungeon_play_type; } }
		public uint DungeonId { get { return m_dungeon_id; } }
		public uint QuestId { get { return m_quest_id; } }
		public QmaEnums.DungeonDifficulty Difficulty { get { return m_difficulty; } }
		public int RandSeed { get { return m_rand_seed; } }
		public MultiFragmentsInstance[] MultiFragments { get { return m_multi_fragments; } }

		public void Parse(object _obj)
		{
			var block = _obj as Dictionary<string, object>;
			// Enum.Parse accepts either the member name or its numeric text. Every key here is
			// read through the dictionary indexer, so a missing key throws KeyNotFoundException,
			// which makes all six keys required.
			m_dungeon_play_type = (QmaEnums.DungeonPlayType)System.Enum.Parse(typeof(QmaEnums.DungeonPlayType), block["play_type"].ToString());
			m_dungeon_id = uint.Parse(block["dungeon_id"].ToString());
			m_quest_id = uint.Parse(block["quest_id"].ToString());
			m_difficulty = (QmaEnums.DungeonDifficulty)System.Enum.Parse(typeof(QmaEnums.DungeonDifficulty), block["difficulty"].ToString());
			m_rand_seed = int.Parse(block["rand_seed"].ToString());
			var multiList = block["multi_fragments"] as IList;
			// The array is sized from the incoming list, so an empty list gives a zero-length
			// array rather than null, and entry order is kept.
			m_multi_fragments = new MultiFragmentsInstance[multiList.Count];
			for (var i = 0; i < multiList.Count; i++) {
				var fragment = new MultiFragmentsInstance();
				fragment.Parse (multiList [i]);
				m_multi_fragments [i] = fragment;
			}
		}

		/// <summary>
		/// share用かんたんインスタンス
		/// </summary>
		public class MultiFragmentsInstance
		{
			uint m_fragments_id;//かけらマスタID
			uint m_level;//かけらレベル

			//ゲッター
			public uint FragmentsId { get { return m_fragments_id; } }
			public uint Level { get { return m_level; } }

			//解析
			public void Parse(object _obj)
			{
				// Both values are read through the indexer, so each fragment entry must carry
				// fragments_id and level.
				Dictionary<string, object> block = _obj as Dictionary<string, object>;
				m_fragments_id = uint.Parse(block["fragments_id"].ToString());
				m_level = uint.Parse(block["level"].ToString());
			}
		}
	}

	QuestProperty m_quest_property = new QuestProperty();
	List<Room> m_room_list = new List<Room>();

	public List<Room> RoomList { get { return m_room_list; } }

	///<summary>
	///ダンジョン情報
	///</summary>
	public QuestProperty GetQuestProperty()
	{
		return m_quest_property;
	}

	///<summary>
	///ルーム情報
	///</summary>
	public Room GetRoom(int roomId)
	{
		// Room ids are one-based: roomId 1 returns the first parsed room at index 0, and 0 or a
		// value above the room count throws ArgumentOutOfRangeException.
		return m_room_list[roomId-1];
	}

	///<summary>
	///パース
	///</summary>
	public void Parse(object _obj)
	{
		Dictionary<string, object> dict = _obj as Dictionary<string, object>;
		// room_info must resolve to a dictionary that holds quest_property, and the quest property
		// is parsed before the rooms.
		var roomInfo = Utils.FindDictionaryValueNested(dict, "room_info", false) as IDictionary;
		m_quest_property.Parse(roomInfo["quest_property"]);
		//ルーム情報
		m_room_list.Clear();
		// Rooms are appended in incoming order, which is the order GetRoom's one-based index
		// follows.
		var room = Utils.FindDictionaryValueNested(roomInfo, "room", false) as IList;
		for (int i = 0; i < room.Count; ++i)
		{
			Room roomInstance = new Room();
			var roomblock = room[i];
			roomInstance.Parse(roomblock);
			m_room_list.Add(roomInstance);
		}
	}

	/// <summary>
	/// 部屋
	/// </summary>
	public class Room
	{
		/// <summary>
		/// イベントチャレンジ
		/// </summary>
		ChallengeEvent m_challege_event;
		
		/// <summary>
		/// 戦闘情報
		/// </summary>
		Battle m_battle;
		
		//ゲッター
		public ChallengeEvent Happening { get { return m_challege_event; } }
		public Battle Battle { get { return m_battle; } }
		/// <summary>
		/// Returns the same object as Happening.
		/// </summary>
		public ChallengeEvent ChallengeEvent{get{return m_challege_event;}}

		//解析
		public void Parse(object _obj)
		{
			Dictionary<string, object> block = _obj as Dictionary<string, object>;
			//イベント情報
			var happening = Utils.FindDictionaryValueNested(block, "event", true) as IDictionary;
			// event and battle are each optional, and a missing or non-dictionary value leaves the
			// field untouched. Because the fields are only ever assigned here, a Room parsed twice
			// keeps an earlier event or battle when the new data lacks one.
			if (happening != null){
				m_challege_event = new ChallengeEvent();
				m_challege_event.Parse(happening);
			}
			//戦闘情報
			var battle = Utils.FindDictionaryValueNested(block, "battle", true) as IDictionary;
			if (battle != null){
				m_battle = new Battle();
				m_battle.Parse(battle);
			}
		}

		public bool IsValid ()
		{
			// A room is valid when it has at least one of an event or a battle, and invalid when
			// its data carried neither.
			if (m_battle == null && m_challege_event == null) {
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Event content of a room: an event id, three levelled battles, one random battle and a reward
	/// list of its own.
	/// </summary>
	public class ChallengeEvent
	{
		/// <summary>
		/// イベントID
		/// </summary>
		uint m_event_id;//イベントID

		/// <summary>
		/// 戦闘情報
		/// </summary>
		Battle m_battle_level_1 = new Battle();
		/// <summary>
		/// All four battles start as empty Battle objects, and Parse swaps in a fresh one for each,
		/// so the getters never return null even when a battle key is missing; such a battle just
		/// has a null Monster and an empty reward list.
		/// </summary>
		Battle m_battle_level_2 = new Battle();
		Battle m_battle_level_3 = new Battle();
		
		/// <summary>
		/// ランダム戦闘情報
		/// </summary>
		Battle m_battle_rand = new Battle ();


		List<BoxReward> m_reward_list = new List<BoxReward>();//アイテムリスト

		//ゲッター
		public uint EventId { get { return m_event_id; } }
		public Battle BattleLevel1 { get { return m_battle_level_1; } }
		public Battle BattleLevel2 { get { return m_battle_level_2; } }
		public Battle BattleLevel3 { get { return m_battle_level_3; } }
		public Battle BattleRand { get { return m_battle_rand; } }
		public List<BoxReward> RewardList { get { return m_reward_list; } }

		//解析
		public void Parse(object _obj)
		{
			Dictionary<string, object> block = _obj as Dictionary<string, object>;
			// Concatenating with an empty string turns both boxed numbers and strings into text
			// before parsing.
			m_event_id = uint.Parse(Utils.FindDictionaryValueNested(block, "event_id", true) + "");//イベントID（借り実装）
			//戦闘1
			m_battle_level_1 = new Battle();
			var battle1 = Utils.FindDictionaryValueNested(block, "battle1", true) as IDictionary;
			if (battle1 != null) {
				m_battle_level_1.Parse(battle1);
			}
			//戦闘2
			m_battle_level_2 = new Battle();
			// The battle1 local is reused for the battle2, battle3 and rand lookups.
			battle1 = Utils.FindDictionaryValueNested(block, "battle2", true) as IDictionary;
			if (battle1 != null) {
				m_battle_level_2.Parse(battle1);
			}
			//戦闘3
			m_battle_level_3 = new Battle();
			battle1 = Utils.FindDictionaryValueNested(block, "battle3", true) as IDictionary;
			if (battle1 != null) {
				m_battle_level_3.Parse(battle1);
			}
			//ランダム戦闘
			m_battle_rand = new Battle ();
			battle1 = Utils.FindDictionaryValueNested (block, "rand", true) as IDictionary;
			if (battle1 != null) {
				m_battle_rand.Parse(battle1);
			}

			//アイテム
			m_reward_list.Clear();
			// Unlike the battles, the reward list is read unconditionally, so every event needs
			// one; an empty list leaves RewardList empty.
			var rewards = Utils.FindDictionaryValueNested(block, "reward", false) as IList;
			for (int i = 0; i < rewards.Count; ++i)
			{
				BoxReward reward = new BoxReward();
				reward.Parse(rewards[i]);
				m_reward_list.Add(reward);
			}
		}
	}

	public class Battle
	{
		Monster m_monster;//敵情報
		Monster m_monster2;//敵情報 ※予約
		Monster m_monster3;//敵情報 ※予約
		List<BoxReward> m_reward_list = new List<BoxReward>();//アイテムリスト
		
		//ゲッター
		public Monster Monster { get { return m_monster; } }
		public Monster Monster2 { get { return m_monster2; } }
		public Monster Monster3 { get { return m_monster3; } }
		public List<BoxReward> RewardList { get { return m_reward_list; } }

		//解析
		public void Parse(object _obj)
		{
			Dictionary<string, object> block = _obj as Dictionary<string, object>;
			//敵情報
			m_monster = new Monster();
			m_monster.Parse(Utils.FindDictionaryValueNested(block, "monster", false));
			//monster2
			if (block.ContainsKey("monster2"))
			{
				var monster2 = Utils.FindDictionaryValueNested(block, "monster2", false);
				if (monster2 != null)
				{
					m_monster2 = new Monster();
					m_monster2.Parse(monster2);
				}
			}
			//monster3
			if (block.ContainsKey("monster3"))
			{
				var monster3 = Utils.FindDictionaryValueNested(block, "monster3", false);
				if (monster3 != null)
				{
					m_monster3 = new Monster();
					m_monster3.Parse(monster3);
				}
			}
			//アイテム
			m_reward_list.Clear();
			// The list is cleared first so that a second Parse does not append to old entries, and
			// rewards keep their incoming order.
			var rewards = Utils.FindDictionaryValueNested(block, "reward", false) as IList;
			for (int i = 0; i < rewards.Count; ++i)
			{
				BoxReward reward = new BoxReward();
				reward.Parse(rewards[i]);
				m_reward_list.Add(reward);
			}
		}
	}

	/// <summary>
	/// 敵
	/// </summary>
	[System.Serializable]
	public class Monster
	{
		[System.Serializable]
		public class EmblemInfo
		{
			public uint hp;
			public QmaEnums.Emblem emblem;
		}

		/// <summary>
		/// These are public fields of a [System.Serializable] class, so Unity's serializer picks
		/// them up when the object sits in a serialized field.
		/// </summary>
		public uint m_monster_id;//敵ID
		public List<EmblemInfo> m_emblem;
		public uint m_hp;//HP
		public uint m_atk;//ATK
		public uint m_def;//DEF
		public uint m_first_counter;//先制カウンター
		public uint m_atk_counter;//攻撃カウンター
		
		//ゲッター
		public uint MonsterId { get { return m_monster_id; } }
		/// <summary>
		/// Exposes the emblem list that Parse builds.
		/// </summary>
		public List<EmblemInfo> Attribute { get { return m_emblem; } }
		public uint Hp { get { return m_hp; } }
		public uint Atk { get { return m_atk; } }
		public uint Def { get { return m_def; } }
		public uint FirstCounter { get { return m_first_counter; } }
		public uint AtkCounter { get { return m_atk_counter; } }

		//解析
		public void Parse(object _obj)
		{
			Dictionary<string, object> block = _obj as Dictionary<string, object>;
			m_monster_id = uint.Parse(Utils.FindDictionaryValueNested(block, "monster_id", false) + "");
			m_hp = uint.Parse(Utils.FindDictionaryValueNested(block, "hp", false) + "");
			m_atk = uint.Parse(Utils.FindDictionaryValueNested(block, "atk", false) + "");
			m_def = uint.Parse(Utils.FindDictionaryValueNested(block, "def", false) + "");
			m_first_counter = uint.Parse(Utils.FindDictionaryValueNested(block, "first_counter", false) + "");
			m_atk_counter = uint.Parse(Utils.FindDictionaryValueNested(block, "atk_counter", false) + "");

			// Each Parse creates a new emblem list in place of any earlier one. Each entry pairs
			// an hp value with an Emblem enum value, parsed from its name or number.
			m_emblem = new List<EmblemInfo>();
			var emblems = Utils.FindDictionaryValueNested(block, "emblem", false) as IList;
			for (int i = 0; i < emblems.Count; ++i)
			{
				var emblemData = emblems [i] as Dictionary<string, object>;
				var emblem = new EmblemInfo();
				emblem.hp = uint.Parse(Utils.FindDictionaryValueNested(emblemData, "hp", false) + "");
				emblem.emblem = (QmaEnums.Emblem)System.Enum.Parse(typeof(QmaEnums.Emblem), Utils.FindDictionaryValueNested(emblemData, "emblem", false) + "");
				m_emblem.Add(emblem);
			}
		}
	}

	public class BoxReward
	{
		/// <summary>
		/// Both values are parsed as unsigned integers, so negative or non-numeric text throws
		/// during Parse.
		/// </summary>
		uint m_drop_id;//アイテムリスト
		uint m_box_rarity;//アイテムリストクジ引きレア
		
		//ゲッター
		public uint DropId { get { return m_drop_id; } }
		public uint BoxRarity { get { return m_box_rarity; } }
		
		//解析
		public void Parse(object _obj)
		{
			Dictionary<string, object> block = _obj as Dictionary<string, object>;
			m_drop_id = uint.Parse(Utils.FindDictionaryValueNested(block, "drop_id", false) + "");
			m_box_rarity = uint.Parse(Utils.FindDictionaryValueNested(block, "box_rarity", false) + "");
		}
	}
}
