using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class EventBattleTests : GamePlayTest
	{
		/// <summary>The objects on an event scene's root are on, as its file holds them (not those of fields hidden from the inspector, nor the flying word the arrow event clones).</summary>
		public EventBattleTests()
		{
			var laying = SceneManager.Laying;
			SceneManager.Laying = s =>
			{
				laying?.Invoke(s);
				var root = s.GetRootGameObjects().FirstOrDefault();
				if (root == null || root.GetComponent<BattleEventBase>() == null) return;
				var hidden = root.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetFields(Any)).Where(f => f.IsDefined(typeof(HideInInspector), true)).Select(f => f.Name).ToList();
				foreach (Transform t in root.transform) t.gameObject.SetActive(!hidden.Contains(t.name) && t.GetComponent<ArrowObject>() == null);
			};
		}

		/// <summary>Departs on the weekday quest whose first room holds the event, with the dungeon seed given; returns the event battle once its scene is up.</summary>
		T Enter<T>(uint quest, long seed) where T : BattleEventBase
		{
			Player.DungeonSeed = seed;
			WorldMapScene.Result.questId = quest;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			return Find<T>(_ => true);
		}

		/// <summary>What the scene files hold inside their roots: the stage's scroll speed; the reward boxes (the chest prefab) and their parent, on; the quiz's magic circle and judge parents, on;
		/// in the event scenes, the objects that are instances of the event prefabs (the tarai template, each player's tarai and arrow, the spear or saw template), the flying word's text and speed, the chests by rarity,
		/// the tarai colours, the ground's collider, the chest's stage anchor and the navigator cut-in's animator, the quota areas' prop and safety places and the answer count's texts.</summary>
		protected override void Loaded(Scene s)
		{
			base.Loaded(s);
			var root = s.GetRootGameObjects()[0];
			if (root.GetComponent<GamePlayStage>() is GamePlayStage stage) Set(stage.stageBg, "speed", 3f);
			var chest = (GameObject)EngineLoop.LoadAsset("Assets/Prefabs/TreasureBox.prefab", typeof(GameObject));
			if (root.GetComponent<GamePlayScene>() is GamePlayScene play)
			{
				Set(play.rewardItemManager, "_objRewardModel", new[] { chest, chest, chest, chest });
				play.rewardItemManager.attach.gameObject.SetActive(true);
			}
			foreach (var q in root.GetComponents<QuizBase>())
				foreach (var f in new[] { "magicCircleParent", "judgeEffectParent" }) Get<Transform>(q, f).gameObject.SetActive(true);
			if (root.GetComponent<BattleTarai>() is BattleTarai tarai)
			{
				Replace(tarai, "objTaraiOrg", Instance(root, "Assets/Prefabs/TaraiObject.prefab").GetComponent<TaraiObject>());
				Set(tarai, "objTaraiPlayer", Instances(root, "Assets/Prefabs/TaraiPlayer.prefab"));
				Set(tarai, "taraiColorTexs", Enumerable.Range(0, 4).Select(_ => new Texture2D(1, 1)).ToArray<Texture>());
				var ground = Get<GameObject>(tarai, "objGround").AddComponent<BoxCollider>();
				ground.size = new Vector3(20f, 1f, 20f);
				ground.center = new Vector3(0f, -0.5f, 0f);
			}
			if (root.GetComponent<BattleTakarabako>() is BattleTakarabako box)
			{
				Set(box, "objTakarabakos", new[] { chest, chest, chest });
				box.objTaraiPlayer = Instances(root, "Assets/Prefabs/TaraiPlayer.prefab");
				box.objArrowPlayer = Instances(root, "Assets/Prefabs/ArrowPlayer.prefab");
				new GameObject("stage_attach").transform.SetParent(root.transform, false);
				Get<GameObject>(box, "objNaviCutin").AddComponent<Animator>();
			}
			if (root.GetComponent<BattleArrow>() is BattleArrow arrow)
			{
				Set(arrow, "_objArrowUsedPlayers", Instances(root, "Assets/Prefabs/ArrowPlayer.prefab"));
				Lay<UnityEngine.UI.Text>(Get<ArrowObject>(arrow, "_objArrowUiUsedQuestion").transform, "Text");
				Set(arrow, "_arrowSpeedPerFrame", 40f);
			}
			if (root.GetComponent<BattleContinuousQuiz>() is BattleContinuousQuiz quota)
			{
				foreach (var f in root.GetComponent<BattleLance>() != null ? new[] { "_objLanceOver", "_objLanceUnder" } : new[] { "_objSaw" })
					Replace(quota, f, Instance(root, root.GetComponent<BattleLance>() != null ? "Assets/Prefabs/Lance.prefab" : "Assets/Prefabs/Saw.prefab").GetComponent<EventAreaProp>());
				var holder = Get<GameObject>(quota, "_propHolder").transform;
				for (int n = 2; n <= 3; n++)
					for (int i = 1; i <= n; i++)
						for (int j = 1; j <= 4; j++)
						{
							Lay<Transform>(holder, $"Quota{n}/Prop{i}/prop{i}_position{j}");
							Lay<Transform>(holder, $"Quota{n}/Safety{i}/safety{i}_position{j}");
						}
				var count = Get<GameObject>(quota, "_objAnswerCount").transform;
				Lay<UnityEngine.UI.Text>(count, "CurCorrectNum");
				Lay<UnityEngine.UI.Text>(count, "MaxCorrectNum");
			}
		}

		/// <summary>Takes the choice at the index once the event's choices are offered.</summary>
		static void Choose(int index) => Click(Get<UnityEngine.UI.Button[]>(Find<EventChoices>(_ => true), "buttonChoices")[index]);

		/// <summary>Answers the OX or four-choice quiz that is asked, right or wrong, once its buttons open; returns its id once it is judged.</summary>
		static int Answer(bool right)
		{
			var quiz = Find<QuizBase>(q => (q is QuizOX || q is Quiz4taku) && !QuizBase.bIsQuizEnd);
			if (quiz is QuizOX ox)
			{
				Until(() => Get<UnityEngine.UI.Button>(ox, "btnMaru").enabled);
				if ((Get<int>(ox, "iAnswer") != 0) == right) ox.SetMaru(); else ox.SetBatsu();
			}
			else
			{
				var four = (Quiz4taku)quiz;
				Until(() => Get<UnityEngine.UI.Button[]>(four, "btnChoices")[0].enabled);
				int answer = Get<int>(four, "iAnswer");
				new System.Action[] { four.SetChoice1, four.SetChoice2, four.SetChoice3, four.SetChoice4 }[right ? answer : (answer + 1) % 4]();
			}
			Until(() => QuizBase.bIsQuizEnd);
			return quiz.GetQuizID();
		}

		/// <summary>Points the field at the scene's object in place of its blank.</summary>
		static void Replace(Component holder, string field, Component value)
		{
			Object.DestroyImmediate(Get<Component>(holder, field).gameObject);
			Set(holder, field, value);
		}

		static GameObject Instance(GameObject root, string prefab) => Object.Instantiate((GameObject)EngineLoop.LoadAsset(prefab, typeof(GameObject)), root.transform);
		static GameObject[] Instances(GameObject root, string prefab) => Enumerable.Range(0, 4).Select(_ => Instance(root, prefab)).ToArray();

		/// <summary>What the event reported for the rooms played so far (result, battle, reward count each), once the room of that number has ended.</summary>
		static object[] Reported(int room = 1)
		{
			var scene = Find<GamePlayScene>();
			Until(() => Get<BattleResumeData.MainData>(scene, "m_ResumeMainData")?.room_no >= room, 60);
			return Get<BattleResumeData.MainData>(scene, "m_ResumeMainData").challengeResult.ToArray();
		}

		static GameStatus Party => Find<GamePlayScene>().playerStatus;

		/// <summary>Sunday's washtub room, its damage pattern drawn (seed 2): the sign runs in, a washtub falls, one drops on each player, the party takes the fixed damage of the event's table (50) and the room reports no reward.</summary>
		[Fact]
		public void Tarai_TheDamagePattern_DropsAWashtubOnEachPlayer_AndTakesTheFixedDamage()
		{
			Enter<BattleTarai>(1010, 2);
			Assert.Equal(new object[] { "1", "none", "0" }, Reported());
			Assert.Equal(Party.maxHp - 50, Party.currentHp);
		}

		/// <summary>Sunday's washtub room, its gold-and-silver quiz drawn (seed 1): ten washtubs fall onto the ground's collider, each plays its question and goes, the quiz asks how many gold and silver fell (TARAI.xml's third), it is answered right, and the event's reward falls.</summary>
		[Fact]
		public void Tarai_TheGoldAndSilverQuiz_TheWashtubsLand_ARightAnswerRewards()
		{
			var tarai = Enter<BattleTarai>(1010, 1);
			Assert.Equal("TaraiQuiz_GoldAndSilver", Get<object>(tarai, "pattern").ToString());
			Assert.Equal(30003, Answer(true));
			Assert.Equal(10, Get<int>(tarai, "cntFallEnd"));
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
			Assert.Equal(Party.maxHp, Party.currentHp);
		}

		/// <summary>Monday's chest, a washtub trap drawn behind its lock (seed 5): the party chooses to open it, it is locked, the quiz to pick the lock is answered right, the chest opens and its ball brings a box to the footer; the room reports the event's reward.</summary>
		[Fact]
		public void Takarabako_Opened_ItsLockQuizAnsweredRight_OpensAndRewards()
		{
			Enter<BattleTakarabako>(1011, 5);
			Choose(0);
			Answer(true);
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
			Assert.Equal(Party.maxHp, Party.currentHp);
		}

		/// <summary>Monday's chest, the alarm drawn behind its lock (seed 23): the lock's quiz answered right opens the chest without a battle, and the room reports the event's reward alone.</summary>
		[Fact]
		public void Takarabako_TheAlarm_ItsLockQuizAnsweredRight_OpensAndRewards()
		{
			Enter<BattleTakarabako>(1011, 23);
			Choose(0);
			Answer(true);
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
		}

		/// <summary>Monday's chest, a washtub trap drawn and the upgrade roll passing (seed 10): the upgrade is the plain success's only, so the chest stays locked, the quiz answered wrong drops the washtubs and nothing falls.</summary>
		[Fact]
		public void Takarabako_ATrapDrawn_TheUpgradeRollPassing_StaysLocked()
		{
			Enter<BattleTakarabako>(1011, 10);
			Choose(0);
			Answer(false);
			Assert.Equal(new object[] { "1", "none", "0" }, Reported());
			Assert.True(Party.currentHp < Party.maxHp);
		}

		/// <summary>Monday's chest, the plain success drawn and the upgrade roll passing (seed 17): the navigator's cut-in turns the chest into an iron one, it opens unlocked and its ball brings an iron box to the footer.</summary>
		[Fact]
		public void Takarabako_ThePlainSuccess_TheUpgradeRollPassing_OpensAnIronBox()
		{
			Enter<BattleTakarabako>(1011, 17);
			Choose(0);
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Contains(QmaEnums.RewardRarity.Iron, Find<GamePlayScene>().footer.GetRewardList());
		}

		/// <summary>Tuesday's spear trap, two quizzes to answer (seed 1): both OX quizzes answered right, the four-choice one that follows runs out with the event's time; the party has passed every spear, takes no damage, and the event's reward falls.</summary>
		[Fact]
		public void Lance_TheQuotaAnsweredInTime_PassesTheSpears_AndRewards()
		{
			var lance = Enter<BattleLance>(1012, 1);
			Answer(true);
			Assert.Equal("/2", Get<GameObject>(lance, "_objAnswerCount").transform.Find("MaxCorrectNum").GetComponent<UnityEngine.UI.Text>().text);
			Answer(true);
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Contains("load Quiz4taku", UnityPlayer.Host.Scenes);
			Assert.Equal(Party.maxHp, Party.currentHp);
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
		}

		/// <summary>Wednesday's arrow trap, the count pattern drawn (seed 3): arrows fly past, the quiz asks how many (ARROW.xml's first), it is answered right, each player's arrow misses, and the event's reward falls.</summary>
		[Fact]
		public void Arrow_TheCountAnsweredRight_TheArrowsMiss_AndRewards()
		{
			Enter<BattleArrow>(1013, 3);
			Assert.Equal(31001, Answer(true));
			Assert.Equal(new object[] { "4", "none", "1" }, Reported());
			Assert.Equal(Party.maxHp, Party.currentHp);
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
		}

		/// <summary>Wednesday's arrow trap, the word pattern drawn (seed 1): the players' surprise balloons pop and go, a word flies across the screen, the quiz asks which it was, a wrong answer brings each player's arrow down on them.</summary>
		[Fact]
		public void Arrow_TheFlyingWordAnsweredWrong_TheArrowsHit()
		{
			var arrow = Enter<BattleArrow>(1013, 1);
			Assert.Equal(31003, Answer(false));
			int each = Party.CalcPercentDamageFromMaxHp(Get<BattleEventBase.EventParameter>(arrow, "eventParameter").GetDamage("failed").GetValue(0));
			Assert.Equal(new object[] { "4", "none", "0" }, Reported());
			Assert.True(each > 0);
			Assert.Equal(Party.maxHp - 4 * each, Party.currentHp);
			var balloon = Get<GameObject>(Find<GamePlayStage>(), "m_objBalloon").name + "(Clone)";
			Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == balloon);
		}

		/// <summary>Thursday's pickpocket: the party is asked whether to help and walks on; the event reports nothing for its room.</summary>
		[Fact]
		public void Pickpocket_AsksWhetherToHelp_AndWalkingOnEndsTheRoom()
		{
			Enter<BattlePickpocket>(1014, 1);
			var choices = Find<EventChoices>(_ => true);
			Assert.Equal("助けますか？", Get<UnityEngine.UI.Text>(choices, "textMain").text);
			Assert.Equal(new[] { "助ける", "助けない" }, Get<UnityEngine.UI.Text[]>(choices, "textChoices").Take(2).Select(t => t.text));
			Choose(1);
			Assert.Empty(Reported());
		}

		/// <summary>Friday's bonus enemy: the party walks in and the battle it leads to opens with the event's first monster.</summary>
		[Fact]
		public void BonusEnemy_LeadsToABattle_WithTheEventsMonster()
		{
			Enter<BattleBonusEnemy>(1015, 1);
			var common = Find<BattleStdCommon>(c => c.gameObject.scene.name == "BattleStd" && c.enemy != null);
			object At(object o, string key) => ((System.Collections.Generic.Dictionary<string, object>)o)[key];
			var room = ((System.Collections.IList)At(At(Player.Play["data"], "room_info"), "room"))[0];
			Assert.Equal((long)common.currentMonster.detail.monster_id, (long)At(At(At(At(room, "event"), "battle1"), "monster"), "monster_id"));
		}

		/// <summary>Saturday's saw blades, two quizzes to answer: answered right, the party passes the blades and the event's reward falls; answered wrong, the blades hit for the event's share of max HP (10%) and nothing falls.</summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void Sawtooth_TwoQuizzesToAnswer_RightPasses_WrongIsHit(bool right)
		{
			var saw = Enter<BattleSawtooth>(1016, 1);
			Answer(right);
			Assert.Equal("/2", Get<GameObject>(saw, "_objAnswerCount").transform.Find("MaxCorrectNum").GetComponent<UnityEngine.UI.Text>().text);
			Answer(right);
			Assert.Equal(new object[] { "4", "none", right ? "1" : "0" }, Reported());
			Assert.Equal(Party.maxHp - (right ? 0 : (uint)Party.CalcPercentDamageFromMaxHp(10)), Party.currentHp);
		}

		/// <summary>Sunday's second room, the script event (EventScript_0001.txt through the script engine): a voice asks whether to answer its riddle, the party answers, the quiz is answered right and the event's reward falls.</summary>
		[Fact]
		public void CustomizeEvent_ItsScriptAsksAndQuizzes_ARightAnswerRewards()
		{
			Enter<BattleTarai>(1010, 2);
			Find<BattleCustomizeEvent>(_ => true);
			Choose(0);
			Answer(true);
			Assert.Equal(new object[] { "4", "none", "1" }, Reported(2).Skip(3));
			Assert.Contains(QmaEnums.RewardRarity.Normal, Find<GamePlayScene>().footer.GetRewardList());
		}
	}
}
