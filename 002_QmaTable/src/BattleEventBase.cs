/*
 * Base for event-battle scenes. SetParameter stores the event's monster lists, reward settings and
 * random source, looks up the event record and builds an EventParameter from its prob and damage
 * JSON. Start waits until that parameter exists and, in multi mode, syncs with the room before
 * derived event logic runs. Derived classes then draw outcomes through EventParameter and run
 * choices, battles and party syncs with the helper coroutines. They append their result to the
 * caller's output list through SetOutput. The reward count, box rarity and random source are
 * static, so the last SetParameter call applies to every instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// イベントバトルの基底
/// </summary>
public class BattleEventBase : BattleBase
{
	public enum EventBattleType
	{
		NoBattle,
		Level1,
		Rand,
	}

	/// <summary>
	/// Text that SetOutput writes for each battle type; a type missing here would make the
	/// dictionary lookup there throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<EventBattleType, string> BattleTypeNames = new Dictionary<EventBattleType, string>()
	{
		{ EventBattleType.NoBattle, "none" },
		{ EventBattleType.Level1, "battle1" },
		{ EventBattleType.Rand, "rand" },
	};

	/// <summary>
	/// Seconds each speech bubble shows an answer, and also how long DisplayPlayersAnswer waits
	/// afterwards.
	/// </summary>
	private const float DisplayAnswerTime = 2.0f;
	private const float ShakeTime = 0.5f;
	private const string LoadingTag = "BattleEvent";

	public static uint s_FixedNum;
	public static QmaEnums.RewardRarity s_BoxRarity;
	public static System.Random s_Rand;

	protected EventParameter eventParameter;
	protected QmaTableTypes.DungeonEventDetail eventDetail;

	private List<BattleMonsterData> m_RandMonster;
	private List<BattleMonsterData>[] m_LevelMonster;
	private List<object> m_Output;

	/// <summary>
	/// Must run before Start can finish. level1 to level3 become m_LevelMonster[0..2], which
	/// CoExecBattleEventEnemy picks with levels 1 to 3. The same System.Random feeds both
	/// EventParameter and the battle seeds.
	/// </summary>
	public void SetParameter(uint eventId, uint boxRarity, List<BattleMonsterData> rand,
							 List<BattleMonsterData> level1, List<BattleMonsterData> level2, List<BattleMonsterData> level3,
							 uint rewardNum, System.Random rnd, List<object> output)
	{
		s_FixedNum = rewardNum;
		s_BoxRarity = (QmaEnums.RewardRarity)boxRarity;
		s_Rand = rnd;
		m_RandMonster = rand;
		m_LevelMonster = new List<BattleMonsterData>[] { level1, level2, level3 };
		m_Output = output;
		eventDetail = Master.DungeonEventAccessor.Find(eventId);
		eventParameter = new EventParameter(eventDetail, rnd);
	}

	protected new virtual IEnumerator Start()
	{
		base.Start();
		// Holds derived event logic back until SetParameter has built eventParameter.
		yield return new WaitWhile(() => eventParameter == null);
		if (multiMode)
		{
			yield return m_WsGameControl.CoSendSyncAndWait(QmaWsSyncName.RoomEvent.BattleEventInit);
		}
	}

	protected void SetOutput(QmaEnums.EventResult result, EventBattleType type, uint rewardNum = 0)
	{
		// Appends three strings in a fixed order: the result as its integer, the battle type name,
		// then the reward count. For example, Level1 with reward 3 adds "battle1" and "3" after
		// the result number.
		m_Output.Add(((int)result).ToString());
		m_Output.Add(BattleTypeNames[type]);
		m_Output.Add(rewardNum.ToString());
	}

	protected string GetString(string label)
	{
		return Master.StringAccessor.Get(label);
	}

	protected IEnumerator ShakeScreen()
	{
		return CoShakeScreen(1);
	}

	protected IEnumerator CoShakeScreen(uint type)
	{
		// Type 1 fires the trigger "shake_LV1"; the wait then gives the animation its fixed half
		// second.
		stage.stageCamera.stageCameraShakeAnimator.SetTrigger("shake_LV" + type);
		yield return new WaitForSeconds(ShakeTime);
	}

	protected IEnumerator WaitWhileNull(GameObject obj)
	{
		// Waits until obj compares equal to null, which for a Unity object also happens once it
		// has been destroyed.
		yield return new WaitWhile(() => obj != null);
	}

	protected void ShowLoadingView()
	{
		SingletonBehaviour<Loading>.Instance.SetText(GetString("LOADING_MESSAGE_WAIT_MEMBER"));
		SingletonBehaviour<Loading>.Instance.Show(LoadingTag, false);
	}

	protected void HideLoadingView()
	{
		SingletonBehaviour<Loading>.Instance.Hide(LoadingTag, true);
	}

	protected IEnumerator CoExecChoices(Transform parent, string message, string[] choices, float time, EventChoices.ChoiceState selectTimeout,
										CoroutineOutParameter<EventChoices.ChoiceState> result,
										CoroutineOutParameter<Dictionary<string, EventChoices.ChoiceState>> ptChoiceState = null)
	{
		EventChoices eventChoices = EventChoices.Create(parent, message, choices, time, selectTimeout, scene.party, scene.GetFukidashiList(), m_WsGameControl);
		yield return eventChoices.CoWaitForEnd(true, result, ptChoiceState);
	}

	/// <summary>
	/// level is 1-based, so level 2 takes m_LevelMonster[1]. Each battle draws a new seed from the
	/// shared s_Rand.
	/// </summary>
	protected IEnumerator CoExecBattleEventEnemy(int level)
	{
		yield return CoExecBattleEnemy(m_LevelMonster[level - 1], s_Rand.Next());
	}

	protected IEnumerator CoExecBattleNormalEnemy()
	{
		yield return CoExecBattleEnemy(m_RandMonster, s_Rand.Next());
	}

	protected IEnumerator DisplayPlayersAnswer(PartyRecvData partyData, string defaultText, string key, TextFormatFunc func)
	{
		string[] answers = GetHashValueWithFormat(partyData, defaultText, key, func);
		// Bubble i shows answer i, all at the same time; the loop does not wait between bubbles.
		for (int i = 0; i < answers.Length; i++)
		{
			scene.GetFukidashi(i).Play(answers[i], DisplayAnswerTime);
		}
		yield return new WaitForSeconds(DisplayAnswerTime);
	}

	protected IEnumerator WaitSyncData(QmaHashtable data, PartyRecvData ptData)
	{
		var choices = new PartyMemberChoices();
		choices.Setup(m_WsGameControl, QmaWsVarName.RoomEvent.WaitQuizAnswer);
		choices.SetChoices(data);
		ShowLoadingView();
		yield return choices.CoWaitSyncFinish();
		HideLoadingView();
		PartyRecvData recv = ParseRecvData(choices);
		// A coroutine cannot return a value, so the parsed data is copied into the caller's ptData
		// instead.
		ptData._data = recv._data;
		ptData._quizJudges = recv._quizJudges;
		ptData._correctCnt = recv._correctCnt;
	}

	protected void PlaySuccessVoice(int idxView)
	{
		scene.battleVoice.PlayVoiceFromViewIndex(idxView, QmaEnums.BattleVoiceSituationType.BattleWin);
	}

	protected void PlayFailedVoice(int idxView)
	{
		scene.battleVoice.PlayVoiceFromViewIndex(idxView, QmaEnums.BattleVoiceSituationType.Damage);
	}

	/// <summary>
	/// マスターデータ[ms_dungeon_event]の prob と damage。どちらも JSON で、prob は
	/// {"pattern":[50,30,20],"alter1":10}（表は重み、単独は百分率）、damage は {"failed":[10,5]}。
	/// </summary>
	public class EventParameter
	{
		private Dictionary<string, object> m_Prob;
		private Dictionary<string, object> m_Damage;
		private System.Random m_Rand;

		public EventParameter(QmaTableTypes.DungeonEventDetail detail, System.Random rand)
		{
			m_Prob = Parse(detail.prob);
			m_Damage = Parse(detail.damage);
			m_Rand = rand;
		}

		/// <summary>
		/// Maps the drawn index onto enum T by numeric value, so index 2 becomes the member whose
		/// value is 2.
		/// </summary>
		public T CalcProbTable<T>(string key)
		{
			return (T)System.Enum.ToObject(typeof(T), CalcProbTable(key));
		}

		public int CalcProbTable(string key)
		{
			// Makes a weighted draw. With weights [50,30,20] the total is 100 and Next gives
			// 0..99. For a draw of 65, subtracting 50 leaves 15 and subtracting 30 gives -15, so
			// index 1 is returned. A missing key yields an empty list, a total of 0 and a result
			// of 0.
			List<int> weights = GetList(m_Prob, key);
			int total = 0;
			foreach (int w in weights)
			{
				total += w;
			}
			if (total <= 0)
			{
				return 0;
			}
			int value = m_Rand.Next(total);
			for (int i = 0; i < weights.Count; i++)
			{
				value -= weights[i];
				if (value < 0)
				{
					return i;
				}
			}
			return weights.Count - 1;
		}

		public bool CalcProbSingle(string key)
		{
			object value;
			if (!m_Prob.TryGetValue(key, out value))
			{
				return false;
			}
			// The value is a percentage: 10 is true for draws 0..9, which is 10 of 100 outcomes. A
			// missing key gives false.
			return m_Rand.Next(100) < System.Convert.ToInt32(value);
		}

		public DamageTable GetDamage(string key)
		{
			return new DamageTable(GetList(m_Damage, key));
		}

		private static Dictionary<string, object> Parse(string json)
		{
			// Null, empty or non-object JSON all become an empty dictionary, so later lookups
			// simply miss.
			var dict = string.IsNullOrEmpty(json) ? null : MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			return dict ?? new Dictionary<string, object>();
		}

		private static List<int> GetList(Dictionary<string, object> dict, string key)
		{
			var list = new List<int>();
			object value;
			if (!dict.TryGetValue(key, out value))
			{
				Debug.LogWarningFormat("イベントパラメータ {0} がありません", key);
				return list;
			}
			// A single number becomes a one-element list, so a key may hold either a scalar or an
			// array.
			var values = value as IList;
			if (values == null)
			{
				list.Add(System.Convert.ToInt32(value));
				return list;
			}
			foreach (object v in values)
			{
				list.Add(System.Convert.ToInt32(v));
			}
			return list;
		}
	}

	public class DamageTable
	{
		private List<int> m_Values;

		public DamageTable(List<int> values)
		{
			m_Values = values;
		}

		public int GetValue(int index)
		{
			// An index at or past the end of the list gives 0 damage.
			return index < m_Values.Count ? m_Values[index] : 0;
		}
	}
}
