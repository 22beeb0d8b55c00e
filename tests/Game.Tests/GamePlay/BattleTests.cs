using System.Linq;
using UnityEngine;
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

		/// <summary>From departure: the stage's background (bg_forest) and the first room's number show, the party runs in, the room's Slime (e001) enters and an OX quiz is asked in its scene.</summary>
		[Fact]
		public void Quest_ShowsTheStageAndRoomNumber_ThenTheRoomsMonsterEnters_AndAQuizIsAsked()
		{
			Depart();
			QuizOX quiz = null;
			Until(() => (quiz = Find<QuizOX>()) != null);
			var stage = Find<GamePlayStage>();
			Assert.Equal("bg_forest_A(Clone)", Get<GameStageBg>(stage.stageBg, "m_BgCur").name);
			Assert.Equal("1 / 3", Get<TMPro.TextMeshProUGUI>(stage.roomNumber, "textRoomCnt").text);
			var common = Find<BattleStdCommon>();
			Assert.Equal("Slime", common.currentMonster.detail.name);
			Assert.Equal(EnemyBody.Anime.Loop, common.enemy.GetCurrentAnime());
			Assert.Equal(100u, Find<GamePlayScene>().enemyStatus.currentHp);
			Assert.Contains("quiz.GetQuiz", Sent);
			Assert.Equal(101, quiz.GetQuizID());
		}
	}
}
