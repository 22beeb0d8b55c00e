/*
 * Builds a sample GamePlaySceneOutput from inspector settings and fixed values, hands it to the
 * game result window, then runs dungeon API calls in sequence. Initialize removes its own object
 * when a RootScene is present, so the rest runs only when no RootScene exists. Clear results get
 * three rooms and a longer quiz history than game-over results. Multiplayer gets four hand-made
 * members and two unison results, while solo copies the first four deck characters under the
 * user's name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResultPartsTest : MonoBehaviour
{
	public bool m_isMulti;
	public bool m_isTutorial;

	#region ref

	/// <summary>
	/// ゲーム結果リザルト
	/// </summary>
	public DungeonResult.GameResult m_resultMain;

	/// <summary>
	/// サブクエストリザルト
	/// </summary>
	public DungeonResult.SubQuestWindow m_subQuestWindow;

	/// <summary>
	/// 報酬リザルト
	/// </summary>
	public DungeonResult.RewardWindow m_rewardWindow;

	/// <summary>
	/// EXPリザルト
	/// </summary>
	public DungeonResult.ExpWindow m_expWindow;

	/// <summary>
	/// 試験結果
	/// </summary>
	public BattleBase.BattleResult result;

	/// <summary>
	/// シーン試験引数
	/// </summary>
	[Header("シーン引数")]
	public GamePlaySceneOutput gameResult = new GamePlaySceneOutput();

	/// <summary>
	/// クエストの指定
	/// </summary>
	public uint questId = 1;

	#endregion // ref

	/// <summary>
	/// 初期化
	/// </summary>
	public IEnumerator Initialize()
	{
		// DestroyImmediate removes this object at once and yield break ends the coroutine, so
		// nothing below runs and no result is set.
		RootScene rootMenuScene = FindObjectOfType<RootScene>();
		if (rootMenuScene != null)
		{
			DestroyImmediate(gameObject);
			yield break;
		}

		// ------- データ設定 --------
		gameResult.quest_id = questId;
		gameResult.difficulty = QmaEnums.DungeonDifficulty.Normal;
		gameResult.result = this.result;
		gameResult.is_multi    = m_isMulti;
		gameResult.is_tutorial = m_isTutorial;
		gameResult.multi_use_charaId = QmaEnums.CharaId.Maya;

		// クリアリザルト
		if (this.result == BattleBase.BattleResult.Clear)
		{
			gameResult.numRoom = 3;
			gameResult.challengeEvent = new List<object> { "3", "battle1", "0", "5", "rand", "1" };
			gameResult.quizHistory = "11211211";
		}
		// ゲームオーバーリザルト
		else
		{
			gameResult.numRoom = 2;
			gameResult.challengeEvent = new List<object> { "3", "battle1", "0", "5", "rand", "1" };
			gameResult.quizHistory = "11211";
		}

		gameResult.countCorrect = 5;
		gameResult.countWrong = 2;
		gameResult.countChainCorrect = 3;
		gameResult.msecTotalAnswerTime = 6489; // 平均解答時間 3.24秒
		gameResult.totalDamage = 76500;
		gameResult.countSpecialSkill = 666;

		// メンバー設定
		QmaUserInstanceData userData = ResponseCacheBase<UserDataCache>.Instance.Get();
		gameResult.member = new List<BattleMemberStatus>();


		// つよつよメンバー
		if (gameResult.is_multi)
		{
			{
				BattleMemberStatus member = new BattleMemberStatus();
				member.name  = userData.Name;
				member.idUser  = userData.UserId;
				member.comment = string.Empty;
				member.idChara = QmaEnums.CharaId.Media;
				member.idBody  = 30002;
				member.idWeapon = 111001;
				gameResult.member.Add(member);
			}
			{
				BattleMemberStatus member = new BattleMemberStatus();
				member.name  = "めんば～1";
				member.idUser  = 1;
				member.idChara = QmaEnums.CharaId.Leon;
				member.comment = string.Empty;
				member.idBody = 30001;
				member.idHead = 10299;
				member.fragments = new List<BattleFragmentsSkill>();
				BattleFragmentsSkill skillData = new BattleFragmentsSkill();
				skillData.fragments_id = 10507;
				member.fragments.Add(skillData);
				gameResult.member.Add(member);
			}
			{
				BattleMemberStatus member = new BattleMemberStatus();
				member.name  = "hogehoge2";
				member.idUser  = 2;
				member.idChara = QmaEnums.CharaId.Yuri;
				member.comment = string.Empty;
				member.idBody = 30002;
				member.fragments = new List<BattleFragmentsSkill>();
				for (int j = 0; j < 2; ++j)
				{
					BattleFragmentsSkill skillData = new BattleFragmentsSkill();
					skillData.fragments_id = 0;
					member.fragments.Add(skillData);
				}

				gameResult.member.Add(member);
			}
			{
				BattleMemberStatus member = new BattleMemberStatus();
				member.name  = "hogehoge3";
				member.idUser  = 3;
				member.idChara = QmaEnums.CharaId.Yuri;
				member.comment = string.Empty;
				member.idBody = 30002;
				member.fragments = new List<BattleFragmentsSkill>();
				for (int j = 0; j < 2; ++j)
				{
					BattleFragmentsSkill skillData = new BattleFragmentsSkill();
					skillData.fragments_id = 0;
					member.fragments.Add(skillData);
				}

				gameResult.member.Add(member);
			}

			// 共同.
			gameResult.unisonResult = new List<UnisonQuizResult>();
			{
				// Each entry holds four correct counts, the same number as the members added
				// above.
				UnisonQuizResult result0 = new UnisonQuizResult();
				result0.countCorrect = new uint[] { 10, 5, 8, 2, };
				gameResult.unisonResult.Add(result0);
			}
			{
				UnisonQuizResult result0 = new UnisonQuizResult();
				result0.countCorrect = new uint[] { 100, 4, 2, 4, };
				gameResult.unisonResult.Add(result0);
			}
		}
		// 強さそれっぽくしておくよ
		else
		{
			// メンバー
			List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.Deck;
			// Indexes deck entries 0 to 3 directly, so a deck with fewer than four characters
			// throws ArgumentOutOfRangeException.
			for (int i = 0; i < 4; ++i)
			{
				BattleMemberStatus member = new BattleMemberStatus();
				member.name    = userData.Name;
				member.idUser  = userData.UserId;
				member.idChara = deck[i].CharaId;
				member.idBody  = deck[i].EquipSet.BodyId;
				member.idFace  = deck[i].EquipSet.FaceId;
				member.idHead  = deck[i].EquipSet.HeadId;
				member.idAcc1  = deck[i].EquipSet.AvtAcc1Id;
				member.idAcc2  = deck[i].EquipSet.AvtAcc2Id;
				gameResult.member.Add(member);
			}
		}

		// The result window gets the data before any API call starts.
		m_resultMain.SetGameResult(this.gameResult);
		// Yielding the nested coroutine makes Initialize finish only after DummyQuestApiCall has
		// finished.
		yield return DummyQuestApiCall();
	}

	/// <summary>
	/// 追加報酬得るためにAPIを叩きたい時だけ呼ぶ!
	/// </summary>
	public IEnumerator DummyQuestApiCall()
	{
		// Runs only when the app was not booted from the root scene. It then issues three requests
		// strictly in order, each awaited before the next: Retire with zero, an empty list and an
		// empty string; Start for the configured quest on Normal difficulty; then Create.
		ResponseCallback responseCallback = new ResponseCallback();
		if (GameInfo.app.GetBootFromRootScene() == false)
		{
			// クエストの中断
			responseCallback = new ResponseCallback();
			GameRequest.Dungeon.Retire(0, new List<object>(), string.Empty, false,
				responseCallback.Callback, null, responseCallback.CloseCallback);
			yield return responseCallback.CoWaitForFinish();

			// クエストの開始
			responseCallback = new ResponseCallback();
			// Each step gets a fresh ResponseCallback, so each wait tracks only its own request.
			GameRequest.Dungeon.Start(gameResult.quest_id, QmaEnums.DungeonDifficulty.Normal,
				responseCallback.Callback, null, responseCallback.CloseCallback);
			yield return responseCallback.CoWaitForFinish();

			// クエストの終了
			responseCallback = new ResponseCallback();
			GameRequest.Dungeon.Create(responseCallback.Callback, null, responseCallback.CloseCallback);
			yield return responseCallback.CoWaitForFinish();
		}
	}
}
