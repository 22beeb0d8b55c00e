/*
 * Drives the dungeon result flow against the in-process server. CreateDungeon opens a quest 1,
 * Normal dungeon through GamePlayUtil.CoCreateDungeon, and Send then posts a scene output through
 * DungeonResult.GameResult.CoSendResult, stepping frames until the callback finishes. A clear goes
 * out as dungeon.Result and a failure as dungeon.Retire, and the tests read the response's reward
 * lists and the user and item caches. The two calls must come in that order: sending with no
 * created dungeon gets a 400 and an error dialog, and the callback never finishes. One test
 * instead plays the stage scene and retires through its two dialogs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests.GamePlay
{
	public class ResultTests : GamePlayTest
	{
		void CreateDungeon()
		{
			// CoCreateDungeon fills created.output when it ends, so the assert below is only
			// meaningful after the done flag is set.
			var created = new CoroutineOutParameter<GamePlayUtil.CreateDungeonResult>();
			bool done = false;
			Run(Then(GamePlayUtil.CoCreateDungeon(1, QmaEnums.DungeonDifficulty.Normal, created, false), () => done = true));
			Until(() => done);
			Assert.False(created.output.isError);
		}

		ResponseCallback Send(BattleBase.BattleResult result, uint rooms)
		{
			// numRoom is the count of rooms reached, and the failure test shows that only those
			// rooms' drops are paid; quizHistory and challengeEvent are filled so the output is
			// complete.
			var output = new GamePlaySceneOutput { result = result, numRoom = rooms, quizHistory = "1", challengeEvent = new List<object>(), quest_id = 1, difficulty = QmaEnums.DungeonDifficulty.Normal };
			var cb = new ResponseCallback();
			Run(DungeonResult.GameResult.CoSendResult(output, cb));
			Until(() => cb.isFinish);
			return cb;
		}

		/// <summary>
		/// Yields the inner coroutine so that the runner resumes here only after it has ended, then
		/// raises the caller's flag.
		/// </summary>
		static IEnumerator Then(IEnumerator co, System.Action done)
		{
			yield return co;
			done();
		}

		/// <summary>
		/// Casts one response entry to a list, and throws if the key is missing or holds something
		/// else.
		/// </summary>
		static IList List(ResponseCallback cb, string key) => (IList)cb.responseResult[key];

		[Fact]
		public void Clear_SendsResult_PaysDropsClearAndFirstClearRewards_AndMagica_OnlyTheFirstTimeForFirstClear()
		{
			CreateDungeon();
			var cb = Send(BattleBase.BattleResult.Clear, 3);
			Assert.False(cb.isError);
			Assert.Equal("dungeon.Result", Sent.Last());
			Assert.Equal(4, List(cb, "reward_list").Count);
			Assert.Single(List(cb, "first_reward_list"));
			Assert.Equal(50L, cb.responseResult["chara_exp"]);
			var user = ResponseCacheBase<UserDataCache>.Instance.Get();
			// 150 Magica after the first clear; the second clear below brings it to 300, so each
			// clear pays 150 while the first-clear list is paid only once.
			Assert.Equal(150u, user.Magica);
			Assert.Equal(3u, ResponseCacheBase<ItemCache>.Instance.Find(1).Num);

			CreateDungeon();
			cb = Send(BattleBase.BattleResult.Clear, 3);
			Assert.Empty(List(cb, "first_reward_list"));
			Assert.Equal(300u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
		}

		[Fact]
		public void NewPlayer_OwnsTheFirstSetCharacters_WhoseDeckTheResultReadsAfterARetire()
		{
			var cache = ResponseCacheBase<CharacterCache>.Instance;
			// The ids 0-3 are already in both the list and the deck, although this test adds no
			// characters itself.
			Assert.Equal(new[] { 0, 1, 2, 3 }, cache.List.Select(c => (int)c.CharaId).OrderBy(i => i));
			Assert.Equal(new[] { 0, 1, 2, 3 }, cache.Deck.Select(c => (int)c.CharaId));
			WorldMapScene.Result.questId = 1;
			WorldMapScene.Result.difficulty = QmaEnums.DungeonDifficulty.Normal;
			Run(RootScene.CoStagePlay(false));
			// Retire is requested only after the stage scene has loaded and the battle sound label
			// has been found.
			Until(() => UnityPlayer.Host.Scenes.Contains("load GamePlayStage"));
			Until(() => USnd.UsndManager.FindLabel("VOM_B03_BTL_001"));
			Find<GamePlayScene>().OnRetireReqest();
			Dialog first = null, second = null;
			// Two confirm dialogs come in a row, and the second wait needs a Dialog other than the
			// first so the same one is not clicked twice; false keeps waiting through logged
			// exceptions.
			Until(() => (first = Find<Dialog>()) != null, 10, false);
			ClickDialog("DIALOG_YES");
			Until(() => (second = Find<Dialog>()) != null && second != first, 10, false);
			ClickDialog("DIALOG_YES");
			Until(() => UnityPlayer.Host.Requests.Contains(("dungeon.Retire", "200")), 10, false);
			// m_resultDatas is read by reflection; its after party fills only once the retire has
			// answered, so the wait comes before comparing both parties.
			var datas = Get<object>(Find<DungeonResult.GameResult>(), "m_resultDatas");
			Until(() => Get<List<QmaCharacterInstanceData>>(Get<object>(datas, "after"), "party").Count == 4, 10, false);
			Assert.Equal(new[] { 0, 1, 2, 3 }, Get<List<QmaCharacterInstanceData>>(Get<object>(datas, "before"), "party").Select(c => (int)c.CharaId));
			Assert.Equal(new[] { 0, 1, 2, 3 }, Get<List<QmaCharacterInstanceData>>(Get<object>(datas, "after"), "party").Select(c => (int)c.CharaId));
		}

		[Fact]
		public void Failure_SendsRetire_PaysOnlyTheDropsOfTheRoomsReached()
		{
			CreateDungeon();
			var cb = Send(BattleBase.BattleResult.Failed, 1);
			Assert.Equal("dungeon.Retire", Sent.Last());
			Assert.Single(List(cb, "reward_list"));
			Assert.Equal(0u, ResponseCacheBase<UserDataCache>.Instance.Get().Magica);
			// The retire leaves the server player with no open dungeon.
			Assert.Empty(Player.Dungeon);
		}

		[Fact]
		public void Result_WithoutACreatedDungeon_IsAnErrorShownInADialog()
		{
			var output = new GamePlaySceneOutput { result = BattleBase.BattleResult.Clear, numRoom = 3, quizHistory = "1", challengeEvent = new List<object>() };
			var cb = new ResponseCallback();
			Run(DungeonResult.GameResult.CoSendResult(output, cb));
			Until(() => Find<Dialog>() != null);
			// The 400 answer opens a dialog and leaves the callback unfinished.
			Assert.Contains(("dungeon.Result", "400"), UnityPlayer.Host.Requests);
			Assert.False(cb.isFinish);
		}
	}
}
