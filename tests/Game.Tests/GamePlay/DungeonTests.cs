/*
 * Covers departing on quest 1 up to the battle scene: each test sets the world map result and runs
 * the stage-play coroutine, then inspects what the client sent and built. The tests check the
 * dungeon start and create requests and the AP spent, the rooms and party, and how quiz answers
 * are tallied and written to the encrypted resume file. Others cover the two-step retire ending in
 * a failed result, loading of battle voices and avatar models, and the start error when AP is
 * short.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class DungeonTests : GamePlayTest
	{
		[Fact]
		public void StagePlay_StartsAndCreatesTheDungeon_ThenOpensGamePlayWithItsRoomsAndParty()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			// Only dungeon commands are compared, and Start must come before Create.
			Assert.Equal(new[] { "dungeon.Start", "dungeon.Create" }, Sent.Where(s => s.StartsWith("dungeon.")));
			Assert.Equal(45, Player.Ap);
			var scene = Find<GamePlayScene>();
			Assert.Equal(4, scene.party.GetMemberCount());
			var rooms = Get<QmaDungeonRoomInstanceData>(scene, "m_RoomInfo");
			Assert.Equal(3, rooms.RoomList.Count);
			// Rooms are looked up from 1, so room 3 is the last of the three; its monster has id
			// 2.
			Assert.Equal(2u, rooms.GetRoom(3).Battle.Monster.MonsterId);
			Assert.Equal(QmaEnums.DungeonPlayType.Story, rooms.GetQuestProperty().DungeonPlayType);
		}

		[Fact]
		public void QuizHistory_CountsTheChainOnlyOnCorrectAnswersInARow_AndSavesTheLogInTheResumeFile()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			string key = (string)Player.Play["key"];
			var scene = Find<GamePlayScene>();
			scene.AddQuizHistory(101, "○", QuizBase.JUDGE.CORRECT, 1500);
			scene.AddQuizHistory(102, "○", QuizBase.JUDGE.CORRECT, 2500);
			// A time-up counts as wrong and breaks the chain, so the chain ends at 1 from the last
			// answer rather than the earlier 2; the times sum to 1500 + 2500 + 20000 + 1000 =
			// 25000 ms.
			scene.AddQuizHistory(101, ";;", QuizBase.JUDGE.TIME_UP, 20000);
			scene.AddQuizHistory(102, "×", QuizBase.JUDGE.CORRECT, 1000);
			var main = Get<BattleResumeData.MainData>(scene, "m_ResumeMainData");
			Assert.Equal(3u, main.countCorrect);
			Assert.Equal(1u, main.countWrong);
			Assert.Equal(1u, main.countChainCorrect);
			Assert.Equal(25000ul, main.msecTotalAnswerTime);
			var saved = new BattleResumeData();
			// The resume file is opened with the play key the server returned at start.
			saved.SetCryptoPass(key);
			saved.Load();
			// The history holds 1 for a correct answer and 0 otherwise, and the log joins the
			// answers with ::.
			Assert.Equal("1101", saved.quizHistory);
			Assert.Equal("○::○::;;::×", saved.quizLog);
			Assert.Equal(new[] { 101, 102, 101, 102 }, saved.quizIdLog);
			Assert.Equal(1u, saved.startData.questId);
		}

		[Fact]
		public void Retire_AskedTwice_SendsTheQuizLog_AndOpensTheResultAsAFailure()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			var scene = Find<GamePlayScene>();
			scene.AddQuizHistory(101, "○", QuizBase.JUDGE.CORRECT, 1500);
			scene.OnRetireReqest();
			Dialog first = null, second = null;
			Until(() => (first = Find<Dialog>()) != null, 10, false);
			ClickDialog("DIALOG_YES");
			// The second dialog must be a new object, not the first one still closing.
			Until(() => (second = Find<Dialog>()) != null && second != first, 10, false);
			ClickDialog("DIALOG_YES");
			Until(() => Sent.Contains("quiz.SendLog"), 10, false);
			// The sent log holds the one answer recorded before retiring.
			Assert.Single((System.Collections.IList)Player.Extra["quiz_log"]);
			Until(() => UnityPlayer.Host.Scenes.Contains("load GameResult"), 10, false);
			Assert.Equal(BattleBase.BattleResult.Failed, Get<GamePlaySceneOutput>(Find<DungeonResult.GameResult>(), "m_gameResult").result);
		}

		/// <summary>The stage loads the deck's battle voices and its four avatar models (skeleton_*.prefab), then hands each model's Animators to the hit-stop manager.</summary>
		[Fact]
		public void StagePlay_LoadsTheBattleVoicesAndTheAvatarModelsOfTheFirstSetDeck()
		{
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			Assert.Equal(new[] { "Leon", "Serious", "Kaile", "Lask" }, Find<GamePlayScene>().party.GetArrayFromOrigin().Select(m => m.name));
			// There is one voice label per deck member, in deck order.
			var labels = new[] { "B00", "B01", "B02", "B03" }.Select(c => "VOM_" + c + "_BTL_001").ToList();
			Until(() => labels.All(USnd.UsndManager.FindLabel));
			Until(() => new[] { SoundPlayer.CharaId.leon, SoundPlayer.CharaId.serious, SoundPlayer.CharaId.kaile, SoundPlayer.CharaId.lask }.All(c => !SoundPlayer.IsBattleVoiceLoading(c)));
			var stop = Find<GameStopManager>();
			// The hit-stop manager's work list reaches four entries, one per avatar model, once
			// the models' animators are registered.
			Until(() => Get<System.Collections.IDictionary>(stop, "m_WorkList").Count == 4, 20, false);
			var stage = Find<GamePlayStage>();
			Assert.All(Enumerable.Range(0, 4), i => Assert.NotNull(stage.GetBattlePlayerFromViewIndex(i).GetMainAnimator().GetComponent<QmaAvatarFaceAnimReceiver>()));
		}

		[Fact]
		public void StagePlay_WithoutEnoughAp_StopsAtTheStartError()
		{
			Player.Ap = 2;
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			Until(() => UnityPlayer.Host.Requests.Any(r => r.command == "dungeon.Start"));
			// Thirty frames give the failed start time to go on before the test asserts that
			// nothing followed.
			for (int i = 0; i < 30; i++) EngineLoop.Frame();
			Assert.Contains(("dungeon.Start", "400"), UnityPlayer.Host.Requests);
			Assert.DoesNotContain("dungeon.Create", Sent);
			Assert.DoesNotContain("load GamePlay", UnityPlayer.Host.Scenes);
		}
	}
}
