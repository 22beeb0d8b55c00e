using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class BattleTests : GamePlayTest
	{
		static void Depart()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
		}

		static QuizOX Asked()
		{
			QuizOX quiz = null;
			Until(() => (quiz = Find<QuizOX>()) != null && Get<Button>(quiz, "btnMaru").enabled, 60);
			return quiz;
		}

		/// <summary>Answers the OX quiz the room asks (101 ○, 102 ×) with its ○ or × button, right or wrong, and waits for its scene to close.</summary>
		static void Answer(bool right)
		{
			var quiz = Asked();
			if ((Get<System.Xml.XmlNode>(quiz, "nodeQuiz").SelectSingleNode("answer").InnerText == "1") == right) quiz.SetMaru(); else quiz.SetBatsu();
			Until(() => Find<QuizOX>() == null, 60);
		}

		/// <summary>Quest 1 from departure: the background and room number show, the Slime enters and an OX quiz is asked; a wrong answer brings its counter (the party loses the enemy-hit rule's damage while the attack motion plays, at its hit event),
		/// a right one the party's attack (the hit lands while the avatar's attack state plays, at its event), which defeats it; the next room; the boss Golem loses the party-hit rule's damage (atk − def, or its critical, with the early-answer bonus) per right answer until it falls; the result shows the clear, the rewards,
		/// the experience and the party, and its OK button ends the quest.</summary>
		[Fact]
		public void Quest_FromDeparture_FightsEachRoomsMonster_AndIsClearedToTheResult()
		{
			Depart();
			Asked();
			var scene = Find<GamePlayScene>();
			var stage = Find<GamePlayStage>();
			Assert.Equal("bg_forest_A(Clone)", Get<GameStageBg>(stage.stageBg, "m_BgCur").name);
			Assert.Equal("1 / 3", Get<TMPro.TextMeshProUGUI>(stage.roomNumber, "textRoomCnt").text);
			var common = Find<BattleStdCommon>();
			Assert.Equal("Slime", common.currentMonster.detail.name);
			Assert.Equal(EnemyBody.Anime.Loop, common.enemy.GetCurrentAnime());
			uint full = scene.playerStatus.maxHp, counter = common.CalcReceiveDamgeSingle(new MemberParamUpData(), null).damage;

			Answer(false);
			Until(() => scene.playerStatus.currentHp < full);
			Assert.Equal(EnemyBody.Anime.Attack, common.enemy.GetCurrentAnime());
			Asked();
			Assert.Equal(full - counter, scene.playerStatus.currentHp);
			Assert.Equal(100u, scene.enemyStatus.currentHp);

			Answer(true);
			Until(() => scene.enemyStatus.currentHp < 100);
			Assert.True(stage.GetBattlePlayerFromOriginIndex(0).GetMainAnimator().GetCurrentAnimatorStateInfo(0).IsName("attack"));
			Until(() => Get<TMPro.TextMeshProUGUI>(stage.roomNumber, "textRoomCnt").text == "2 / 3");
			Answer(true);
			Until(() => Find<BattleStdCommon>()?.currentMonster.detail.name == "Golem" && Find<QuizOX>() != null, 60);
			common = Find<BattleStdCommon>();
			while (!UnityPlayer.Host.Scenes.Contains("load GameResult"))
			{
				uint hp = scene.enemyStatus.currentHp;
				int attacker = scene.idxAttackPlayerCur, hit = (int)scene.party.GetStatusFromOrigin(attacker).atk - 10;
				Answer(true);
				Until(() => scene.enemyStatus.currentHp < hp);
				float early = Get<float>(Find<BattleStd>(), "m_earlyAnswerBonus");
				Assert.Contains(hp - scene.enemyStatus.currentHp, new[] { hit, hit * common.CalcCriticalScale(attacker) / 1000 }.Select(x => (uint)(int)(x + x * early)).Append(hp));
				Until(() => Find<QuizOX>() != null || UnityPlayer.Host.Scenes.Contains("load GameResult"), 60);
			}

			var result = Find<DungeonResult.GameResult>();
			var output = Get<GamePlaySceneOutput>(result, "m_gameResult");
			Assert.Equal(BattleBase.BattleResult.Clear, output.result);
			Assert.Equal((3u, 1u), (output.numRoom, output.countWrong));
			var party = Get<PartyObject>(result, "m_partyObj");
			Until(() => party.IsCreated() && party.GetComponentsInChildren<PartyMemberObject>().Length == 4);
			while (!Get<GameObject>(result, "m_objButtonOk").activeInHierarchy)
			{
				Frames(30);
				Click(Get<Button>(result, "m_buttonTapNext"));
			}
			Assert.Equal(3, Get<RectTransform>(Get<DungeonResult.RewardWindow>(result, "m_rewardWindow"), "m_transformScrollContent").GetComponentsInChildren<DungeonResult.RewardBox>().Length);
			Assert.Equal(50u, Get<uint>(Get<DungeonResult.ExpWindow>(result, "m_expWindow"), "m_addExp"));
			while (!UnityPlayer.Host.Scenes.Contains("unload GameResult"))
			{
				Click(Get<Button>(result, "m_buttonOk"));
				Frames(30);
			}
			Until(() => UnityPlayer.Host.Requests.Contains(("dungeon.End", "200")));
		}

		/// <summary>Taiga, a character past the starting four, received from the present box and put first in the party as the party screen sets it; quest 1 with a party of attack 6 (a hit takes the Slime 1 HP)
/// and no defence: a wrong answer takes the party the Slime's counter; right answers fill her gauge (10 SP as the attacker, 5 otherwise, against 100); its skill button, pressed during the next quiz,
/// plays the special skill's cut-in (her name and the skill's, the cut-in of her gender, her avatar in its cut-in pose inside it) and, once it ends and the avatar is back in place, her Healing Light gives the party back her mind × 500‰; the quizzes go on.</summary>
		[Fact]
		public void FullGauge_SpecialSkill_OfACharacterPastTheStartingFour_PlaysItsCutin_AndTakesEffect()
		{
			var present = Player.SendPresent(Server.State, 9, (long)QmaEnums.CharaId.Taiga, 1, "Taiga");
			Send(f => GameRequest.Present.ReceivePresent(new List<int> { (int)(long)present["present_id"] }, GameRequest.Present.SortCategory.All, GameRequest.Present.SortType.Obtain_Ascend, 1, f, null, null));
			Send(f => GameRequest.Character.SetDeck(QmaEnums.CharaId.Taiga, 1, f, null, null));
			foreach (var ch in Player.Characters) { ch["atk"] = 6L; ch["def"] = 0L; }
			Depart();
			Answer(false);
			Asked();
			var scene = Find<GamePlayScene>();
			var gauge = scene.skillGauge;
			int answers = 0;
			for (; gauge.GetSkillGaugeValue(0) < gauge.GetSkillGaugeMax(0); answers++)
			{
				Answer(true);
				Asked();
				Until(() => !scene.skillGramManager.isActiveSkillGram);
				if (answers == 0) Assert.Equal(new[] { 10, 5, 5, 5 }, Enumerable.Range(0, 4).Select(gauge.GetSkillGaugeValue));
			}
			Assert.Equal((16, 100), (answers, gauge.GetSkillGaugeMax(0)));
			uint hp = scene.playerStatus.currentHp;
			var unit = Find<GamePlayStage>().GetBattlePlayerFromOriginIndex(0);
			var home = unit.transform.parent;
			var button = Get<Button>(gauge.skillGaugeButtons[0], "m_BtnSkill");
			Assert.True(button.enabled);
			Click(button);
			GameObject cutin = null;
			Until(() => (cutin = GameObject.Find("Hissatuwaza(Clone)")) != null);
			var status = scene.party.GetStatusFromOrigin(0);
			Assert.Equal(status.name, cutin.transform.Find("player/PlayerName/NamePlate").GetComponent<Text>().text);
			Assert.Equal(("Taiga", "Healing Light"), (status.name, cutin.transform.Find("player/Text/MagicName").GetComponent<Text>().text));
			Assert.Equal("Hissatuwaza_b05(Clone)", cutin.transform.Find("player/cutIn").GetChild(0).name);
			Until(() => unit.transform.parent == cutin.transform.Find("player/model/root") && unit.GetMainAnimator().GetCurrentAnimatorStateInfo(0).IsName("cutin"));
			Assert.Equal(hp, scene.playerStatus.currentHp);
			Until(() => scene.playerStatus.currentHp > hp);
			Assert.Equal(home, unit.transform.parent);
			Assert.Equal(hp + status.mnd / 2, scene.playerStatus.currentHp);
			Assert.False(cutin);
			Assert.Equal(0, gauge.GetSkillGaugeValue(0));
			Asked();
		}

		/// <summary>A party of 40 HP without defence falls to the Slime's counter: the continue dialog offers to continue; with 50 gems it says 100 are needed; once the player has 150 it asks to use 100,
		/// the server takes them and the party's HP is full again, and the battle goes on with the next quiz.</summary>
		[Fact]
		public void PartyDefeated_ContinueAsksForGems_TooFew_ThenEnough_RefillsHpAndTheBattleGoesOn()
		{
			foreach (var ch in Player.Characters) { ch["hp"] = 10L; ch["def"] = 0L; }
			Player.StoneFree = 50;
			Depart();
			Answer(false);
			Press(Master.StringAccessor.Get("DIALOG_BATTLE_CONTINUE_ASK1_MESSAGE"), "Continue");
			Assert.Equal(0u, Find<GamePlayScene>().playerStatus.currentHp);
			Press("100 gems are needed to continue. You have 50.", "No");
			Player.StoneFree = 150;
			Send(f => GameRequest.User.GetUserData(f, null, null));
			Press(Master.StringAccessor.Get("DIALOG_BATTLE_CONTINUE_ASK1_MESSAGE"), "Continue");
			Press("Use 100 gems to continue? (You have 150.)", "Use");
			Asked();
			Assert.Contains(("dungeon.DungeonContinue", "200"), UnityPlayer.Host.Requests);
			Assert.Equal(50, Player.StoneFree);
			Assert.Equal(40u, Find<GamePlayScene>().playerStatus.currentHp);
		}
	}
}
