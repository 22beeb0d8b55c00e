/*
 * Runs the result screen shown after a dungeon play, from the play output passed in through
 * SetGameResult. Start launches CoMain, which first runs CoInit: it snapshots the party and
 * currencies, sends the result to the server through CoApiCallResult and CoSendResult, takes a
 * second snapshot, then picks which pages (quest record, mission, reward, experience, circle
 * invite, wanted) to show and fills them. CoMain then plays each enabled page in a fixed order,
 * scrolling the adsorbing scroll view to that page's window by name and waiting for a tap between
 * pages. Running stone, kiseki and magica totals are carried from page to page so the header can
 * be stepped up. EndScroll unlocks free paging and the OK button, and the OK tap or back key sets
 * m_tapEnd, after which the scene wipes out and calls Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static ObjNullChecker;

namespace DungeonResult
{
	// ゲーム結果画面
	public class GameResult : MyPageSceneBase
	{
#region clasess

		// 自分と他人、それぞれのユーザデータ
		private class ResultDatas
		{
			/// <summary>
			/// One snapshot of magica, party and equipped fragments; GameResult keeps one taken
			/// before the result request and one taken after it, and ExpWindow compares the two.
			/// </summary>
			public class DifferedDatas
			{
				// 経験値計算等に使う前と後。
				public uint magica = 0;
				/// <summary>
				/// Replaced as a whole by UpdateFromCacheSingle or UpdateFromCacheMulti rather than
				/// added to.
				/// </summary>
				public List<QmaCharacterInstanceData> party     = new List<QmaCharacterInstanceData>();
				/// <summary>
				/// Only appended to here, by UpdateFromCacheSingle; in CoInit each of before and
				/// after gets one Update call per screen.
				/// </summary>
				public List<QmaFragmentsData>         fragments = new List<QmaFragmentsData>();

				/// <summary>
				/// Reads magica, takes the party from the character cache's Deck, gathers each
				/// member's nonzero fragment serials from slots 1 to 4, then looks each serial up
				/// in the fragments cache. For example, members with serials {10,0,0,0} and
				/// {11,12,0,0} give serialList [10,11,12]. gameResult is not read here.
				/// </summary>
				public void UpdateFromCacheSingle(GamePlaySceneOutput gameResult)
				{
					UpdateFromCacheCommon();

					this.party = ResponseCacheBase<CharacterCache>.Instance.Deck;
					//現在使用しているキャラ
					List<ulong> serialList = new List<ulong>();

					//現在使用している神機のシリアルを取ってくる
					if(this.party.Count > 0)
					{
						// Serials are gathered member by member and slot by slot, so fragments
						// keeps that order.
						foreach(QmaCharacterInstanceData data in this.party)
						{
							FragmentsSet fragmentsData = data.GetFragmentsSet();

							// A serial of 0 is skipped, so only filled slots are looked up.
							if(fragmentsData.Fragments1Serial > 0)
							{
								serialList.Add(fragmentsData.Fragments1Serial);
							}
							if(fragmentsData.Fragments2Serial > 0)
							{
								serialList.Add(fragmentsData.Fragments2Serial);
							}
							if(fragmentsData.Fragments3Serial > 0)
							{
								serialList.Add(fragmentsData.Fragments3Serial);
							}
							if(fragmentsData.Fragments4Serial > 0)
							{
								serialList.Add(fragmentsData.Fragments4Serial);
							}
						}

					}

					//シリアルに合致する神機をキャッシュからぶち込む
					if(0 < serialList.Count)
					{
						foreach(ulong item in serialList)
						{
							// Serials the cache cannot find are dropped without notice, so
							// fragments can end up shorter than serialList.
							QmaFragmentsData targetData = ResponseCacheBase<FragmentsCache>.Instance.Find(item);
							if(targetData != null)
							{
								fragments.Add(targetData);
							}
						}
					}
				}

				/// <summary>
				/// Builds a new party from gameResult.member. For each member the part, weapon and
				/// character ids are packed into the dictionary shape that
				/// QmaCharacterInstanceData.Parse reads. fragments is left as it was.
				/// </summary>
				public void UpdateFromCacheMulti(GamePlaySceneOutput gameResult)
				{
					UpdateFromCacheCommon();

					// キャッシュにないので、マルチ用リストから組み立てる

					this.party = new List<QmaCharacterInstanceData>();
					QmaUserInstanceData userCache = ResponseCacheBase<UserDataCache>.Instance.Get();

					foreach(BattleMemberStatus battleCharaStatus in gameResult.member)
					{
						QmaCharacterInstanceData charaData =  new QmaCharacterInstanceData();
						// Each entry pairs a fixed set_pos slot with one of the member's part ids,
						// cast to int to match the values Parse is given.
						var avatars = new[]
						{
							new Dictionary<string, object> { { "set_pos", 4 }, { "avatar_id", (int)battleCharaStatus.idBody} },
							new Dictionary<string, object> { { "set_pos", 1 }, { "avatar_id", (int)battleCharaStatus.idHead} },
							new Dictionary<string, object> { { "set_pos", 2 }, { "avatar_id", (int)battleCharaStatus.idFace} },
							new Dictionary<string, object> { { "set_pos", 5 }, { "avatar_id", (int)battleCharaStatus.idAcc1} },
							new Dictionary<string, object> { { "set_pos", 6 }, { "avatar_id", (int)battleCharaStatus.idAcc2} },
						};

						var weapon = new Dictionary<string, object> { { "weapon_id", (int)battleCharaStatus.idWeapon }, { "weapon_base_id", 0 } };
						// exp is fixed at 0 and weapon_base_id at 0, so multi snapshots carry no
						// experience of their own.
						var dict = new Dictionary<string, object> { { "chara_id", (int)battleCharaStatus.idChara }, { "avatar", avatars }, { "weapon", weapon }, {"exp", 0} };

						charaData.Parse(dict);

						party.Add(charaData);
					}
				}

				/// <summary>
				/// Magica is read from the user cache at call time, so the value depends on whether
				/// it is called before or after the result request.
				/// </summary>
				public void UpdateFromCacheCommon()
				{
					this.magica = ResponseCacheBase<UserDataCache>.Instance.Get().Magica;
				}
			}

			/// <summary>
			/// IsMulti tests only whether this is set; other code in this class branches on
			/// m_gameResult.is_multi instead.
			/// </summary>
			public QmaWsGameControl wsGameControl;

			/// <summary>
			/// Set from the response's dungeon_play_type in CoApiCallResult, falling back to Story
			/// when the key is missing. It decides where rewards are routed and which pages CoInit
			/// enables.
			/// </summary>
			public QmaEnums.DungeonPlayType DungeonPlayType;

			/// <summary>
			/// before is filled ahead of CoApiCallResult and after once it returns, both inside
			/// CoInit.
			/// </summary>
			public DifferedDatas before = new DifferedDatas();
			public DifferedDatas after  = new DifferedDatas();

			/// <summary>
			/// Rewards shown as boxes on the reward page. For Weekly play, first-clear and mission
			/// rewards are added here as well.
			/// </summary>
			public List<QmaRewardInstanceData> tresures = new List<QmaRewardInstanceData>();	// お宝
			/// <summary>
			/// Filled from rewards of the Chara category; a non-empty list triggers the
			/// new-character scenes in CoReward.
			/// </summary>
			public List<QmaEnums.CharaId> openChara = new List<QmaEnums.CharaId>();	//初めて開いたキャラ
			/// <summary>
			/// Read by index next to the mission nodes in CoInit, so node i shows missionNow[i].
			/// </summary>
			public List<QmaDungeonMissionInstanceData> missionNow = new List<QmaDungeonMissionInstanceData>();	//達成済みのミッション
			/// <summary>
			/// Mission numbers from the response's clear list; a node whose number appears here is
			/// drawn as earned this time.
			/// </summary>
			public List<uint> missionClearId = new List<uint>(); //今回達成したミッションのID
			public uint getMagica = 0;	//獲得経験値魔法ポイント
			public uint getExpChara = 0;	//獲得経験値キャラ
			public uint getExpFragments = 0;	//獲得経験値神機
			/// <summary>
			/// Sum of the Num values of EventDrop rewards, shown as one extra box rather than as
			/// separate treasures.
			/// </summary>
			public uint getEventItem = 0;	//獲得イベントアイテム
			/// <summary>
			/// Holds the raw chara_reward list only when it has entries; CoExp passes it to
			/// FragmentsSlotOpen.
			/// </summary>
			public System.Object charaReward;	//各キャラへの権限済み獲得経験値

			public bool IsMulti()
			{
				return wsGameControl != null;
			}
		}

		// 神機詳細の呼び出し管理用クラス
		private class FragmentsDetailCall
		{
			/// <summary>
			/// Resets the call flag, so a freshly initialised entry can open its detail once.
			/// </summary>
			public void Init( uint fid , QmaEnums.GetReason reason)
			{
				this.m_FragmentsId	= fid;
				m_IsCall			= false;
				m_reason			= reason;
			}

			/// <summary>
			/// True only while the entry has not been called and its reason matches. After
			/// FinCallFirst it returns false, so each entry opens at most one detail.
			/// </summary>
			public bool IsCallFirst(QmaEnums.GetReason reason)
			{
				if( m_reason == reason && !m_IsCall)
				{
					return true;
				}

				return false;
			}

			public void FinCallFirst()
			{
				m_IsCall		= true;
			}


			private uint m_FragmentsId;
			private bool m_IsCall;

			private QmaEnums.GetReason m_reason;
		}

#endregion	// clasess


#region consts

		// 報酬の合計の最大値
		private const int REWARD_MAX = 99;
		// 戻るキー用キー
		private const string BACK_KEY_GAME_RESULT = "game_result";
		// 属性チュートリアルスクリプト3　報酬画面中
		private const string FILENAME_TS_GAME_RESULT0 = "SceneData/Tutorial/TutorialScript/Tutorial3_0.txt";

#endregion	// consts


#region serialized

		/// <summary>
		/// Every serialized reference carries the NotNull checker attribute. The adsorbing scroll
		/// view holds the result windows as pages, and the Co* page coroutines target each window
		/// by its GameObject name.
		/// </summary>
		[SerializeField, ObjNullChecker.NotNull]
		private ScrollRectAdsorbEx m_scrollRectAdsorb;

		[SerializeField, ObjNullChecker.NotNull]
		private QMAFlick m_flickAll;

		[SerializeField, ObjNullChecker.NotNull]
		private Button m_buttonPrev;

		[SerializeField, ObjNullChecker.NotNull]
		private Button m_buttonNext;

		/// <summary>
		/// The OK object is toggled through this GameObject, while its Button below receives the
		/// click listener.
		/// </summary>
		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objButtonOk;
		[SerializeField, ObjNullChecker.NotNull]
		private Button m_buttonOk;

		/// <summary>
		/// Tap-to-next prompt shown between pages while CoWaitTouchObject waits.
		/// </summary>
		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objTapToNext;

		[SerializeField, ObjNullChecker.NotNull]
		private QuestRecordWindow m_questRecordWindow;

		[SerializeField, ObjNullChecker.NotNull]
		private SubQuestWindow m_subQuestWindow;

		[SerializeField, ObjNullChecker.NotNull]
		private RewardWindow m_rewardWindow;

		[SerializeField, ObjNullChecker.NotNull]
		private ExpWindow m_expWindow;

		[SerializeField, ObjNullChecker.NotNull]
		private PlayerCircleInviteWindow m_playerCircleInviteWindow;

		[SerializeField, ObjNullChecker.NotNull]
		private GameResultWantedWindow m_specialTaskWindow;

		/// <summary>
		/// Switched off each time CoWaitTouchObject starts waiting.
		/// </summary>
		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objAnyTouchArea;

		[SerializeField, ObjNullChecker.NotNull]
		private PartyObject m_partyObj;

		/// <summary>
		/// Clicking this ends CoWaitTouchObject and moves on to the next page.
		/// </summary>
		[SerializeField, ObjNullChecker.NotNull]
		private Button m_buttonTapNext;

#endregion	// serialized


		// 表示に使用する結果情報
		private GamePlaySceneOutput m_gameResult = new GamePlaySceneOutput();
		/// <summary>
		/// Shared by CoApiCallResult, which fills it from the response, CoInit, which builds the
		/// pages from it, and the page coroutines.
		/// </summary>
		private ResultDatas m_resultDatas = new ResultDatas();

		private QmaUserInstanceData m_userData;

		/// <summary>
		/// First-clear rewards and QuestClear-reason rewards for non-Weekly play; shown on the
		/// mission page as main quest rewards and added into the mission totals.
		/// </summary>
		List<QmaRewardInstanceData> m_rewardDataQuestClear		= new List<QmaRewardInstanceData>();
		
		public bool					m_callFragment			= false;
		/// <summary>
		/// Collects mission rewards for non-Weekly play; Weekly mission rewards go to tresures
		/// instead.
		/// </summary>
		List<QmaRewardInstanceData> m_rewardDataSubQuest	= new List<QmaRewardInstanceData>();
		/// <summary>
		/// Cleared in CoApiCallResult; CoSubQuest opens one fragment detail for each entry with the
		/// QuestClear reason.
		/// </summary>
		private List<FragmentsDetailCall> m_callFragmentList = new List<FragmentsDetailCall>();
		// 最初のクリアなら Trueになる
		private bool	m_clearFirst;
		/// <summary>
		/// When true, CoSubQuest ends with the item-full dialog; m_isRewardFull does the same for
		/// CoReward.
		/// </summary>
		private bool	m_isSubQuestRewardFull;
		private bool	m_isRewardFull;

		// スタートの宝石、奇跡ポイント、魔法ポイント
		private uint m_stoneStart;
		/// <summary>
		/// Together with m_stoneStart these hold the user's currencies read from the cache at the
		/// start of CoApiCallResult, before the result is sent.
		/// </summary>
		private uint m_kisekiStart;
		private uint m_magicaStart;

		/// <summary>
		/// Each page has a last-page flag and running totals, chained in CoInit: Record equals
		/// Start, Mission adds mission rewards, Reward adds treasures, Exp adds Reward onto the
		/// chara reward sums. For example, start magica 100, a mission magica reward of 20 and a
		/// treasure of 5 give 120 on the mission page and 125 on the reward page.
		/// </summary>
		private bool m_isLastQuestRecord;
		private uint m_stoneRecord;
		private uint m_kisekiRecord;
		private uint m_magicaRecord;

		private bool m_isLastMission;
		private uint m_stoneMission;
		private uint m_kisekiMission;
		private uint m_magicaMission;

		private bool m_isLastReward;
		private uint m_stoneReward;
		private uint m_kisekiReward;
		private uint m_magicaReward;

		/// <summary>
		/// These defaults are overwritten by CoInit's branches before any page is played.
		/// </summary>
		private bool m_bEnableQuestRecord = true;
		private bool m_bEnableMission = true;
		private bool m_bEnableReward = true;

		private bool m_bEnableExp = false;
		private bool m_isLastExp;
		private uint m_stoneExp;
		private uint m_kisekiExp;
		private uint m_magicaExp;

		private bool m_bEnableWanted = false;
		private bool m_isLastWanted;
		private bool m_bEnableCircleInvite = false;
		private bool m_isLastCircleInvite;

		/// <summary>
		/// CoMain waits on this after EndScroll; the OK listener sets it, or EndScroll sets it
		/// directly in the tutorial.
		/// </summary>
		private bool m_tapEnd = false;

		/// <summary>
		/// Tips kind chosen in CoInit and passed to the closing wipe in CoMain.
		/// </summary>
		private QmaEnums.TipsType m_tips = QmaEnums.TipsType.Other;

		// 表示切り替えられた時ヘッダーを増加させていく時間(秒)
		private float m_countTimeHeader = 1.0f;

		// チュートリアルスクリプト
		private TutorialScript m_tutorialScript = null;

		/// <summary>
		/// When true, CoInit skips both snapshots, the result request and the party models, and the
		/// party animations and show/hide calls are skipped too.
		/// </summary>
		bool partyObjDisenable = false;
		/// <summary>
		/// When true, each page pushes its running magica total to the header over
		/// m_countTimeHeader seconds.
		/// </summary>
		bool m_flagAddHeader = false;

		/// <summary>
		/// Starts CallFragmentDetail on this behaviour so the caller does not have to run the
		/// coroutine itself.
		/// </summary>
		public void CallOtherFragmentDetail( uint id , ulong serial )
		{
			StartCoroutine( CallFragmentDetail( id , serial ) );
		}

		/// <summary>
		/// Must be called before Start runs CoInit, since CoInit and every page read m_gameResult.
		/// </summary>
		public void SetGameResult(GamePlaySceneOutput gameResult)
		{
			this.m_gameResult = gameResult;
		}

		/// <summary>
		/// Turns off auto flush for notifications and total power so nothing pops up during the
		/// staged pages. EndScroll, CoExp and Exit turn it back on.
		/// </summary>
		public IEnumerator Start()
		{
			yield return base.Start();

			// オートフラッシュを切る
			SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = false;
			SingletonBehaviour<TotalPower>.Instance.IsAutoFlush = false;

			// ゲーム結果取得
			StartCoroutine(CoMain());
			yield return null;
		}

		/// <summary>
		/// Prepares every page before anything is played. The order matters: the before snapshot,
		/// then the server result, then the after snapshot and party models, then the page choice,
		/// and finally each window is filled while the running currency totals are chained from
		/// page to page.
		/// </summary>
		private IEnumerator CoInit()
		{
			BgmManager.instance.Play("BGM_RESULT");

			HeaderStatus.EnableGemBuyButton(false);
			HeaderStatus.EnableStaminBuyButton(false);

			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black);

			if( partyObjDisenable == false )
			{
				// Multi play builds both snapshots from m_gameResult.member through
				// UpdateFromCacheMulti when multi_use_charaId is valid.
				if( m_gameResult.is_multi )
				{
					//  マルチプレイはキャッシュが存在しないので、然るべき場所から直接入力
					if( m_gameResult.multi_use_charaId != QmaEnums.CharaId.Invalid )
					{
						m_resultDatas.before.UpdateFromCacheMulti(m_gameResult);
					}
					else
					{
						//ソートされてないとき
						Exit();
					}
				}
				else
				{
					m_resultDatas.before.UpdateFromCacheSingle(m_gameResult);
				}

				// Must sit between the two snapshots so before and after bracket the server
				// update. It also sets DungeonPlayType, the exp amounts and the reward lists that
				// the page choice below reads.
				yield return CoApiCallResult();

				// マルチプレイはキャッシュが存在しないので、然るべき場所から直接入力
				if( m_gameResult.is_multi )
				{
					if( m_gameResult.multi_use_charaId != QmaEnums.CharaId.Invalid )
					{
						m_resultDatas.after.UpdateFromCacheMulti( m_gameResult );
					}
					else
					{
						//ソートされてないとき
						Exit();
					}
				}
				else
				{
					m_resultDatas.after.UpdateFromCacheSingle( m_gameResult );
				}

				// Party models are built from the after snapshot; the wait holds until IsCreated
				// reports them ready.
				yield return m_partyObj.CoCreate( m_resultDatas.after.party );
				yield return new WaitWhile( () => !m_partyObj.IsCreated() );
			}

			// 送られている内容によって画面の構成を変える
			if( null == m_userData )
			{
				m_userData = ResponseCacheBase<UserDataCache>.Instance.Get();
			}

			// Tutorial steps take priority over the battle result when choosing the tips shown
			// during the closing wipe.
			if(ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.MypageToCharadetail)
			{
				m_tips = QmaEnums.TipsType.Tutorial004;
			}
			else if(ResponseCacheBase<TutorialCache>.Instance.Step == QmaEnums.TutorialStep.MypageToGacha)
			{
				m_tips = QmaEnums.TipsType.Tutorial003;
			}
			else if( m_gameResult.result == BattleBase.BattleResult.Clear )
			{
				m_tips = QmaEnums.TipsType.BattleEndWin;
			}
			else
			{
				m_tips = QmaEnums.TipsType.BattleEndLose;
			}

			// 戦闘か撤退によって枚数が異なる
			// 戦闘でクリアした場合
			if( m_gameResult.is_tutorial )
			{
				m_bEnableQuestRecord = false;
				m_bEnableMission = false;
				m_bEnableReward = true;
				m_bEnableExp = false;
				m_bEnableWanted = false;
				m_bEnableCircleInvite = false;
				m_isLastReward = true;
			}
			else
			{
				if( m_gameResult.result == BattleBase.BattleResult.Clear )
				{
					// Story clear: the mission page appears when there are main quest rewards or
					// mission nodes. Experience is skipped when both exp amounts are 0, and the
					// reward page then becomes the last page.
					if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Story )
					{
						List<SubQuestNode> listQuest = m_subQuestWindow.GetSubQuests();
						m_bEnableQuestRecord = false;
						if( ( 0 == m_rewardDataQuestClear.Count ) && ( 0 == listQuest.Count ) )
						{
							m_bEnableMission = false;
						}
						else
						{
							m_bEnableMission = true;
						}

						m_bEnableReward = true;

						if( ( 0 == m_resultDatas.getExpChara ) &&
						   ( 0 == m_resultDatas.getExpFragments ) )
						{
							//経験値獲得数が0の場合は経験値をスキップする
							m_bEnableExp = false;
							m_isLastReward = true;
						}
						else
						{
							m_bEnableExp = true;
							m_isLastExp = true;
						}

						m_bEnableWanted = false;
					}
					else if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Weekly )
					{
						m_bEnableQuestRecord = false;
						m_bEnableMission = false;

						if( m_resultDatas.tresures.Count > 0 )
						{
							m_bEnableReward = true;
						}
						else
						{
							m_bEnableReward = false;
						}

						if( ( 0 == m_resultDatas.getExpChara ) &&
						   ( 0 == m_resultDatas.getExpFragments ) )
						{
							//経験値獲得数が0の場合は経験値をスキップする
							m_bEnableExp = false;
							m_isLastReward = true;
						}
						else
						{
							m_bEnableExp = true;
							m_isLastExp = true;
						}

						m_bEnableWanted = false;
					}
					else if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Multi )
					{
						m_bEnableQuestRecord = false;
						m_bEnableMission = false;
						m_bEnableReward = false;
						m_bEnableExp = false;
						m_bEnableWanted = false;
						m_isLastQuestRecord = true;
					}
					else
					{
						m_bEnableQuestRecord = false;
						m_bEnableMission = true;
						m_bEnableReward = true;
						m_bEnableExp = true;
						m_bEnableWanted = false;
						m_isLastExp = true;
					}

					m_bEnableCircleInvite = false;
				}

					// 戦闘で負けた場合
				else
				{
					m_bEnableQuestRecord = false;
					m_bEnableMission = false;
					m_bEnableReward = false;
					m_bEnableExp = true;
					m_bEnableWanted = false;
					m_bEnableCircleInvite = false;
					m_isLastExp = true;
				}
			}

			// 記録

			m_stoneRecord = m_stoneStart;
			m_kisekiRecord = m_kisekiStart;
			m_magicaRecord = m_magicaStart;

			if( m_bEnableQuestRecord )
			{
				m_questRecordWindow.Init();
				m_questRecordWindow.SetRecord(m_gameResult);
			}
			else
			{
				m_questRecordWindow.gameObject.SetActive(false);
			}

			//今回獲得したサブクエストをおたから欄に加算する


			m_stoneMission		= m_stoneRecord;
			m_kisekiMission		= m_kisekiRecord;
			m_magicaMission		= m_magicaRecord;

			//
			// ミッションウインドウ
			//
			if( m_bEnableMission )
			{
				// The loop below indexes missionNow by node index, so the window must not hold
				// more nodes than missionNow has entries.
				m_subQuestWindow.Init(m_resultDatas.missionNow.Count);
				if( 0 < m_rewardDataQuestClear.Count )
				{
					// 最初のクリアかどうかを伝える
					m_subQuestWindow.SetIsFirstMainQuest(m_clearFirst);

					// Every main quest reward is listed, but only Stone, GachaPoint and Magica
					// amounts add to the running totals.
					for(int i = 0;i < m_rewardDataQuestClear.Count;++i )
					{
						m_subQuestWindow.AddRewardMainQuest( m_rewardDataQuestClear[i].Category , m_rewardDataQuestClear[i].Id , m_rewardDataQuestClear[i].Num );

						// お宝画面表記用に編集
						if( m_rewardDataQuestClear[i].Category == QmaEnums.ItemCategory.Stone)
						{
							m_stoneMission += m_rewardDataQuestClear[i].Num;
						}
						else if( m_rewardDataQuestClear[i].Category == QmaEnums.ItemCategory.GachaPoint)
						{
							m_kisekiMission += m_rewardDataQuestClear[i].Num;
						}
						else if( m_rewardDataQuestClear[i].Category == QmaEnums.ItemCategory.Magica)
						{
							m_magicaMission += m_rewardDataQuestClear[i].Num;
						}
					}
				}

				List<SubQuestNode> listQuest = m_subQuestWindow.GetSubQuests();

				bool isPlayPositive = false;
				for( int i = 0; i < listQuest.Count; ++i )
				{
					// Master mission row looked up by quest id, difficulty and mission number; its
					// reward_id gives the reward list.
					QmaTableTypes.DungeonMissionDetail missionDetail = Master.DungeonMissionAccessor.Find( m_gameResult.quest_id , m_gameResult.difficulty , m_resultDatas.missionNow[i].No );
					QmaDungeonMissionInstanceData missionClear = m_resultDatas.missionNow[i];
					List<QmaTableTypes.DungeonRewardDetail> rewards = Master.DungeonRewardAccessor.FindRewardList(missionDetail.reward_id);

					bool getMission = false;
					// getMission is true when this mission number was in the response's clear
					// list, meaning it was earned in this play.
					foreach(uint missionid in m_resultDatas.missionClearId)
					{
						if(missionid == m_resultDatas.missionNow[i].No)
							getMission = true;
					}
					listQuest[i].SetTitle( missionDetail.title );
					// isPlayPositive is passed from node to node: each SetComplete receives the
					// previous value and returns the next one.
					isPlayPositive = listQuest[i].SetComplete(missionClear.Clear , getMission, isPlayPositive);
					if( getMission )
					{
						//獲得報酬
						listQuest[i].SetReward( rewards[0].category_type, rewards[0].category_id, rewards[0].num , rewards[0].exparam1 , true);

						// お宝画面表記用に編集
						if( rewards[0].category_type == QmaEnums.ItemCategory.Stone )
						{
							m_stoneMission += rewards[0].num;
						}
						else if( rewards[0].category_type == QmaEnums.ItemCategory.GachaPoint )
						{
							m_kisekiMission += rewards[0].num;
						}
						else if( rewards[0].category_type == QmaEnums.ItemCategory.Magica )
						{
							m_magicaMission += rewards[0].num;
						}
					}
					else
					{
						//報酬
						listQuest[i].SetReward( rewards[0].category_type, rewards[0].category_id, rewards[0].num , rewards[0].exparam1 , false);
					}
				}
			}
			else
			{
				m_subQuestWindow.gameObject.SetActive(false);
			}

			//報酬
			m_stoneReward		= m_stoneMission;
			m_kisekiReward		= m_kisekiMission;
			m_magicaReward		= m_magicaMission;
			if( m_bEnableReward )
			{
				m_rewardWindow.Init();

				// お宝表示用に
				for(int i = 0;i < m_resultDatas.tresures.Count;++i)
				{
					RewardBox box = m_rewardWindow.AddRewardBox();
					box.SetReward( m_resultDatas.tresures[i].Category , m_resultDatas.tresures[i].Id );
					box.SetRewardNum( m_resultDatas.tresures[i].Num );
					box.SetRewardExId( m_resultDatas.tresures[i].ExId );
					box.SetRewardIsNew( m_resultDatas.tresures[i].IsNew );
					box.SetRewardIsDirect( m_resultDatas.tresures[i].IsDirect );
					box.SetRewardRewardExParam( m_resultDatas.tresures[i].ExParam );
					box.SetRewardBoxRarity( QmaEnums.RewardRarity.Normal );
					box.SetScene( this );

					// お宝画面表記用に編集
					if( m_resultDatas.tresures[i].Category == QmaEnums.ItemCategory.Stone )
					{
						m_stoneReward += m_resultDatas.tresures[i].Num;
					}
					else if( m_resultDatas.tresures[i].Category == QmaEnums.ItemCategory.GachaPoint )
					{
						m_kisekiReward += m_resultDatas.tresures[i].Num;
					}
					else if( m_resultDatas.tresures[i].Category == QmaEnums.ItemCategory.Magica )
					{
						m_magicaReward += m_resultDatas.tresures[i].Num;
					}
				}
				//今回期間限定宝を得たら報酬BOXを追加する

				if(0 < m_resultDatas.getEventItem)
				{
					RewardBox box = m_rewardWindow.AddRewardBox();
					box.SetReward( QmaEnums.ItemCategory.Item , 101 );
					box.SetRewardNum( m_resultDatas.getEventItem );
					box.SetRewardExId( 0 );
					box.SetRewardIsNew( false );
					box.SetRewardIsDirect( true );
					box.SetRewardRewardExParam( null );
					box.SetRewardNoBox();
					box.SetScene( this );
				}
			}
			else
			{
				m_rewardWindow.gameObject.SetActive(false);
			}

			//経験値
			m_stoneExp			+= m_stoneReward;
			m_kisekiExp			+= m_kisekiReward;
			m_magicaExp			+= m_magicaReward;
			if( m_bEnableExp )
			{
				// ExpWindow gets both party snapshots, the earlier fragments and the two exp
				// amounts. The level-up listener is added only after Init has finished.
				yield return m_expWindow.Init(
					m_userData.UserId,
					m_gameResult.member,
					m_resultDatas.before.party,
					m_resultDatas.after.party,
					m_resultDatas.before.fragments,
					m_resultDatas.getExpChara,
					m_resultDatas.getExpFragments
				);
				m_expWindow.OnLevelUp.AddListener(OnCharaLevelUp);
			}
			else
			{
				m_expWindow.gameObject.SetActive(false);
			}

			//
			//特命の表示
			//
			if( m_bEnableWanted )
			{
			}
			else
			{
				m_specialTaskWindow.gameObject.SetActive(false);
			}
			//
			// プレイヤー交流招待
			//
			if( m_bEnableCircleInvite )
			{
				UInt32 idCircle_own = 0;

				//  持ち主を見つける
				foreach( BattleMemberStatus bnms in m_gameResult.member )
				{
					if( bnms.idUser == m_userData.UserId )
					{
					}
				}

				// Gets the player's own user id, the match members, the after party and the is_com
				// flag; idCircle_own is passed as declared above.
				yield return m_playerCircleInviteWindow.Init
				(
					userId_own           : m_userData.UserId,
					circleId_own         : idCircle_own,
					member               : m_gameResult.member,
					charaDatas           : m_resultDatas.after.party,
					bAlterCom            : m_gameResult.is_com
				);
			}
			else
			{
				m_playerCircleInviteWindow.gameObject.SetActive(false);
			}

			// OK and paging buttons stay hidden while the pages are played; EndScroll brings them
			// back.
			m_objButtonOk.gameObject.SetActive(false);
			m_buttonPrev.gameObject.SetActive(false);
			m_buttonNext.gameObject.SetActive(false);

			// Prev and Next move the adsorbing scroll one page either way.
			m_buttonPrev.onClick.AddListener(() =>
			{
				SoundPlayer.PlaySe("SD_TOUCH");
				m_scrollRectAdsorb.SetTargetPrev();
			});
			m_buttonNext.onClick.AddListener(() =>
			{
				SoundPlayer.PlaySe("SD_TOUCH");
				m_scrollRectAdsorb.SetTargetNext();
			});

			// The first active page is read only after the end of this frame, once the windows
			// turned off above are no longer counted.
			yield return new WaitForEndOfFrame();

			// Snaps to the first active page by its sibling index, then waits until the adsorb
			// motion stops.
			m_scrollRectAdsorb.SetTarget(m_scrollRectAdsorb.GetChildrenWithoutNonActive()[0].GetSiblingIndex());
			yield return new WaitWhile( () => m_scrollRectAdsorb.IsAdsobing() );

			// User scrolling and flicking stay locked while the pages play; EndScroll unlocks them
			// when there is more than one page.
			m_scrollRectAdsorb.ScrollView.vertical = false;
			m_scrollRectAdsorb.ScrollView.horizontal = false;
			m_flickAll.enabled = false;

			m_objTapToNext.SetActive(false);

			ScreenInfo.WipeOut();

			yield return null;
		}

		/// <summary>
		/// Turns auto flush back on, syncs the header's user values and then ends the scene.
		/// Reached from the end of CoMain and from CoInit's multi checks.
		/// </summary>
		public override void Exit()
		{
			//オートフラッシュをオンにする
			SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;
			SingletonBehaviour<TotalPower>.Instance.IsAutoFlush = true;

			// プレイヤー情報取得
			HeaderStatus.SyncUserParameter ();

			// シーン終了
			base.Exit();
		}

		/// <summary>
		/// Disables Prev and Next while a scroll is moving; the OnAdsorbEnd listener added in
		/// EndScroll enables them again.
		/// </summary>
		public void scrollstart()
		{
			m_buttonPrev.interactable = false;
			m_buttonNext.interactable = false;
		}

		/// <summary>
		/// Releases the notifications held back since Start. Outside the tutorial it shows OK,
		/// allows paging when more than one page is active, keeps Prev and Next in step with the
		/// current page and maps the back key to OK. In the tutorial it only sets m_tapEnd so
		/// CoMain finishes right away.
		/// </summary>
		private void EndScroll()
		{
			SingletonBehaviour<GameNotification>.Instance.IsAutoFlush = true;
			SingletonBehaviour<GameNotification>.Instance.Flush();
			if( false == m_gameResult.is_tutorial )
			{
				m_objButtonOk.gameObject.SetActive(true);

				// With a single active page, paging stays locked and only OK is offered.
				if( 1 < m_scrollRectAdsorb.ChildCountWithoutNonActive() )
				{
					m_buttonPrev.gameObject.SetActive(true);
					m_scrollRectAdsorb.ScrollView.horizontal = true;
					m_flickAll.enabled = true;
				}
				else
				{
					m_scrollRectAdsorb.ScrollView.vertical = false;
					m_scrollRectAdsorb.ScrollView.horizontal = false;
					m_flickAll.enabled = false;
					m_buttonPrev.gameObject.SetActive(false);
				}
				m_objTapToNext.SetActive(false);
				m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform transform) => 
				{
					m_buttonPrev.interactable = true;
					m_buttonNext.interactable = true;                  
				});
				m_buttonPrev.interactable = true;
				m_buttonNext.interactable = true;
				// Keeps arrow visibility in step with position: on the head page only Next shows,
				// on the tail only Prev, with a single page neither, and in the middle both.
				m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform _pageTransform) => 
				{
					if(m_scrollRectAdsorb.IsCurrentHead())
					{
						if(m_scrollRectAdsorb.IsCurrentTail())
						{
							m_buttonPrev.gameObject.SetActive(false);
							m_buttonNext.gameObject.SetActive(false);
						}
						else
						{
							m_buttonPrev.gameObject.SetActive(false);
							m_buttonNext.gameObject.SetActive(true);
						}
					}
					else if(m_scrollRectAdsorb.IsCurrentTail())
					{
						if(m_scrollRectAdsorb.IsCurrentHead())
						{
							m_buttonNext.gameObject.SetActive(false);
							m_buttonPrev.gameObject.SetActive(false);
						}
						else
						{
							m_buttonNext.gameObject.SetActive(false);
							m_buttonPrev.gameObject.SetActive(true);
						}
					}
					else
					{
						m_buttonPrev.gameObject.SetActive(true);
						m_buttonNext.gameObject.SetActive(true);
					}
				});

				m_tapEnd = false;
				// Only the first OK tap plays the sound; m_tapEnd then lets CoMain move on to the
				// closing wipe.
				m_buttonOk.onClick.AddListener(() =>
				{
					if(!m_tapEnd)
					{
						SoundPlayer.PlaySe("SD_YES1");
					}
					m_tapEnd = true;
				});

				// 戻るキー対応
				SingletonBehaviour<BackKeyManager>.Instance.Regist( BACK_KEY_GAME_RESULT , () => { m_buttonOk.onClick.Invoke(); } );
			}
			else
			{
				m_tapEnd = true;
			}
		}

		/// <summary>
		/// Runs the whole screen: it waits for CoInit, plays the party entry, then plays each
		/// enabled page in order. After EndScroll it waits for OK, undoes the header and back key
		/// changes, and wipes out before Exit.
		/// </summary>
		private IEnumerator CoMain()
		{
			yield return CoInit();
			// 初期化が終わったので作るかぁ
			if( partyObjDisenable == false )
			{
				if( m_gameResult.result == BattleBase.BattleResult.Clear )
				{
					// Cleared runs play the enter animation; any other result plays wrong.
					m_partyObj.PlayAnimationAllMembers( "enter");
				}
				else
				{
					m_partyObj.PlayAnimationAllMembers( "wrong" );
				}
			}

			// Waits 0.5 seconds through Utils.CoTouchBreakWait before the first page.
			yield return Utils.CoTouchBreakWait(0.5f);

			// 各演出
			if(m_bEnableQuestRecord)
			{
				yield return StartCoroutine(CoQuestRecord());
			}
			if(m_bEnableMission)
			{
				yield return StartCoroutine(CoSubQuest());
			}
			if(m_bEnableReward)
			{
				yield return StartCoroutine(CoReward());
			}
			if(m_bEnableExp)
			{
				yield return StartCoroutine(CoExp());
			}
			if(m_bEnableCircleInvite)
			{
				yield return StartCoroutine(CoPlayerCircleInvite());
			}

			if(m_bEnableWanted)
			{
				yield return StartCoroutine(CoWanted());
			}

			// Runs even if a last page already called EndScroll, so paging and OK are always set
			// up before the wait below.
			EndScroll();

			yield return new WaitUntil(() => m_tapEnd == true);

			// 戻るキー対応解除
			SingletonBehaviour<BackKeyManager>.Instance.Unregist( BACK_KEY_GAME_RESULT );

			//プレイ結果でも、基本情報が変わらなくなったので、復帰させます。
			HeaderStatus.EnableGemBuyButton(true);
			HeaderStatus.EnableStaminBuyButton(true);
			BgmManager.instance.Stop();
			// The closing wipe shows the tips picked in CoInit, and Exit runs only after the wipe
			// has finished.
			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, true, m_tips);

			yield return ScreenInfo.WaitWipe();

			Exit();
		}

		/// <summary>
		/// The pattern every page follows: set the scroll target by window name, wait for
		/// OnAdsorbEnd through a local flag, pause, optionally step the header, then either end the
		/// scroll or wait for a tap.
		/// </summary>
		private IEnumerator CoQuestRecord()
		{
			m_objTapToNext.SetActive(false);
			m_scrollRectAdsorb.SetTarget(m_questRecordWindow.gameObject.name);

			bool bOk = false;
			m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform _) => { bOk = true; });
			yield return new WaitWhile(() => bOk == false);

			yield return Utils.CoTouchBreakWait(0.3f);

			if( m_flagAddHeader )
			{
				HeaderStatus.SetMagica( m_magicaRecord , m_countTimeHeader );
			}

			//最後のエントリーだった場合ならば、終わる
			if(m_isLastQuestRecord)
			{
				EndScroll();

				yield return null;
			}
			else
			{
				m_objTapToNext.SetActive(true);

				yield return StartCoroutine(CoWaitTouchObject());
			}
		}

		private IEnumerator CoSubQuest()
		{
			m_objTapToNext.SetActive(false);
			// 間が持たないからスクロールの演出を入れます
			m_scrollRectAdsorb.SetTarget(m_subQuestWindow.gameObject.name);
			bool bAdsorbed = false;
			m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform _) => { bAdsorbed = true; });
			yield return new WaitWhile(() => bAdsorbed == false);

			yield return Utils.CoTouchBreakWait(0.3f);

			// チュートリアル中
			if( m_gameResult.is_tutorial )
			{
				m_tutorialScript = TutorialScript.GetInstance();

				m_tutorialScript.Initialize();
				m_tutorialScript.LoadScript( FILENAME_TS_GAME_RESULT0 );
				yield return m_tutorialScript.IsLoadedScript();

				yield return m_tutorialScript.CoPlayCutOne();
				m_tutorialScript = null;
			}

			if( m_flagAddHeader )
			{
				HeaderStatus.SetMagica( m_magicaMission , m_countTimeHeader );
			}

			yield return m_subQuestWindow.CoPlay();

			// After the mission animation, each pending entry with the QuestClear reason opens one
			// fragment detail.
			for ( int i = 0 ; i < m_callFragmentList.Count ; ++i )
			{
				if ( m_callFragmentList[ i ].IsCallFirst ( QmaEnums.GetReason.QuestClear ) )
				{
					m_callFragmentList[ i ].FinCallFirst();
					// With serial 0, CallFragmentDetail takes the id branch and passes id 0.
					yield return CallFragmentDetail( 0 , 0 );
				}
			}

			//アイテムが満杯の時ダイアログを表示してあげましょう

			if( m_isSubQuestRewardFull)
			{
				bool bOk = false;

				Dialog d = Dialog.CreateWithoutCanvas(null);
				d.SetMessage(Master.StringAccessor.Get("DIALOG_ITEM_FULL_MSG"));
				d.AddButton( Master.StringAccessor.Get( "DIALOG_YES" ) ,  () => { bOk = true; } );
				yield return new WaitWhile( () => bOk == false);

				yield return null;
			}

			if( false == m_gameResult.is_tutorial )
			{
				if(m_isLastQuestRecord)
				{
					EndScroll();
					yield return null;
				}
				else
				{
					m_objTapToNext.SetActive(true);

					yield return StartCoroutine(CoWaitTouchObject());
				}
			}
		}

		/// <summary>
		/// Sets the magica label and scrolls to the reward window. In the tutorial one script cut
		/// plays first, and the rest play after the new-character scenes. It then opens the boxes,
		/// shows new characters and the item-full dialog, and ends the flow or waits for a tap.
		/// </summary>
		private IEnumerator CoReward()
		{
			m_rewardWindow.SetMagica( m_resultDatas.getMagica );
			m_objTapToNext.SetActive(false);
			m_scrollRectAdsorb.SetTarget(m_rewardWindow.gameObject.name);
			bool bAdsorbed = false;
			m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform _) => { bAdsorbed = true; });
			yield return new WaitWhile(() => bAdsorbed == false);

			yield return Utils.CoTouchBreakWait(0.3f);

			// チュートリアル中
			if( m_gameResult.is_tutorial )
			{
				m_tutorialScript = TutorialScript.GetInstance();

				m_tutorialScript.Initialize();
				m_tutorialScript.LoadScript( FILENAME_TS_GAME_RESULT0 );
				yield return m_tutorialScript.IsLoadedScript();

				yield return m_tutorialScript.CoPlayCutOne();
			}

			if( m_flagAddHeader )
			{
				HeaderStatus.SetMagica( m_magicaReward , m_countTimeHeader );
			}

			// 宝箱出現演出
			List<Coroutine> coroutineTreasureDispAndRarity = new List<Coroutine>();
			coroutineTreasureDispAndRarity.Add( StartCoroutine( m_rewardWindow.CoPlayOpen() ) );

			foreach( Coroutine cor in coroutineTreasureDispAndRarity )
			{
				yield return cor;
			}

			// 演出が短くなったので、少しだけ待たせる。
			yield return new WaitForSeconds( 0.3f );

			//初キャラの手に入れていたら生徒を表示
			if( m_resultDatas.openChara.Count > 0)
			{
				//先生が気づくアニメーション
				bool bOk = false;
				SingletonBehaviour<NewStudent>.Instance.Create( () => { bOk = true; } );
				yield return new WaitWhile(() => bOk == false);

				//生徒の自己紹介演出
				bOk = false;
				SingletonBehaviour<OpenCharacterMessage>.Instance.Create( m_resultDatas.openChara , () => { bOk = true; } );
				yield return new WaitWhile(() => bOk == false);
			}

			if( m_gameResult.is_tutorial )
			{
				// m_tutorialScript was set earlier in this coroutine under the same is_tutorial
				// check, so it is set here.
				yield return m_tutorialScript.CoPlayCutAll();
				m_tutorialScript = null;
			}

			//アイテムが満杯の時ダイアログを表示してあげましょう

			if( m_isRewardFull)
			{
				bool bOk = false;

				Dialog d = Dialog.CreateWithoutCanvas(null);
				d.SetMessage(Master.StringAccessor.Get("DIALOG_ITEM_FULL_MSG"));
				d.AddButton( Master.StringAccessor.Get( "DIALOG_YES" ) , () => { bOk = true; } );
				yield return new WaitWhile( () => bOk == false);

				yield return null;
			}

			// The tutorial always ends the flow on this page, whatever m_isLastReward says.
			if( false == m_gameResult.is_tutorial )
			{
				//最後のエントリーだった場合ならば、終わる
				if(m_isLastReward)
				{
					EndScroll();
					yield return null;
				}
				else
				{
					m_objTapToNext.SetActive(true);
					m_rewardWindow.interactive = true;
					yield return StartCoroutine(CoWaitTouchObject());
				}
			}
			else
			{
				EndScroll();
				yield return null;
			}
		}

		/// <summary>
		/// Scrolls to the experience window and plays the gain. It then shows slot unlock notices
		/// from charaReward and turns total power auto flush back on before ending or waiting for a
		/// tap.
		/// </summary>
		private IEnumerator CoExp()
		{
			m_objTapToNext.SetActive(false);
			m_scrollRectAdsorb.SetTarget(m_expWindow.gameObject.name);
			bool bOk = false;
			m_scrollRectAdsorb.OnAdsorbEnd.AddListener((Transform _) => { bOk = true; });
			yield return new WaitWhile(() => bOk == false);

			yield return Utils.CoTouchBreakWait(0.5f);

			yield return m_expWindow.CoPlayExp();

			if( m_flagAddHeader )
			{
			HeaderStatus.SetMagica( m_magicaExp , m_countTimeHeader );
			}

			// ここで権限の祭壇に入っているもののスロットが出現します
			if( null != m_resultDatas.charaReward )
			{
				FragmentsSlotOpen( m_resultDatas.charaReward );
			}

			//TOTALPOWERによってオートフラッシュをONにしているので、ExpWindowが終わったら戻す
			SingletonBehaviour<TotalPower>.Instance.IsAutoFlush = true;
			if(m_isLastExp)
			{
				EndScroll();
				yield return null;
			}
			else
			{
				m_objTapToNext.SetActive(true);
				m_rewardWindow.interactive = true;
				yield return StartCoroutine(CoWaitTouchObject());
			}
		}

		/// <summary>
		/// Plays the pleasure animation for a member that levelled up. Ids missing from the after
		/// party are ignored, and nothing plays when party models are disabled.
		/// </summary>
		private void OnCharaLevelUp(QmaEnums.CharaId charaId, uint uppedLv)
		{
			QmaCharacterInstanceData data = this.m_resultDatas.after.party.Find(i => i.CharaId == charaId);
			if(data == null)
			{
				return;
			}

			if(!partyObjDisenable)
			{
				m_partyObj.PlayAnimationByCharaId( data.CharaId , "pleasure" );
			}
		}

		/// <summary>
		/// Waits until the scroll reports it is adsorbing, pauses 0.3 seconds and returns without
		/// waiting for a tap.
		/// </summary>
		private IEnumerator CoWanted()
		{

			m_objTapToNext.SetActive(false);
			m_scrollRectAdsorb.SetTarget(m_specialTaskWindow.gameObject.name);
			yield return new WaitWhile(() => false == m_scrollRectAdsorb.IsAdsobing() );

			yield return Utils.CoTouchBreakWait(0.3f);

			yield return null;
		}

		/// <summary>
		/// Scrolls to the invite window, then always waits for a tap before moving on.
		/// </summary>
		private IEnumerator CoPlayerCircleInvite()
		{
			m_objTapToNext.SetActive(false);
			m_scrollRectAdsorb.SetTarget(m_playerCircleInviteWindow.gameObject.name);
			bool bOk = false;
			m_scrollRectAdsorb.OnAdsorbEnd.AddListener( (Transform _) => { bOk = true; } );
			yield return new WaitWhile( () => bOk == false );

			yield return Utils.CoTouchBreakWait(0.3f);

			m_objTapToNext.SetActive( true );

			// 招待ページへスクロールした後はタップ待ち
			yield return StartCoroutine( CoWaitTouchObject() );
		}

		/// <summary>
		/// Records the starting currencies and, for non-tutorial Story play, the dungeon state
		/// before the play, then sends the result. On error it shows the error dialog and stops;
		/// otherwise it reads the response into ResultDatas and routes each reward to the page that
		/// shows it.
		/// </summary>
		private IEnumerator CoApiCallResult()
		{
			QmaDungeonInstanceData preDungeonInstance = null;

			QmaUserInstanceData userCache = ResponseCacheBase<UserDataCache>.Instance.Get();

			//  開幕の宝石、奇跡ポイント、魔法ポイント
			m_stoneStart = userCache.Stone;
			m_kisekiStart = userCache.Kiseki;
			m_magicaStart = userCache.Magica;

			// バトル結果送信
			ResponseCallback responseCallback = new ResponseCallback();

			// ストーリークエストのチュートリアル以外の場合は残りミッションを調べておく
			if( false == m_gameResult.is_tutorial )
			{
				if ( m_gameResult.dungeonPlayType == QmaEnums.DungeonPlayType.Story )
				{
					// gameResultはこの時点ではまだ更新されてない。
					preDungeonInstance = ResponseCacheBase<DungeonCache>.Instance.FindQuest( this.m_gameResult.quest_id );
				}
			}

			foreach ( object task in m_gameResult.challengeEvent )
			{
			}

			//
			// 通常の結果を送る
			//
			responseCallback = new ResponseCallback();
			yield return CoSendResult(m_gameResult, responseCallback);
			if(responseCallback.isError)
			{
				yield return responseCallback.CoErrorDialog();
				// Stops before any response field is read; CoInit still continues with whatever
				// ResultDatas already held.
				yield break;
			}

			//
			// 結果データを保存しておく
			//
			IList rewardList       = Utils.FindDictionaryValueNested(responseCallback.responseResult, "reward_list"       , false) as IList;
			// The key is a nested path; mission/clear_mission reaches clear_mission inside
			// mission.
			IList clearMissionList = Utils.FindDictionaryValueNested(responseCallback.responseResult, "mission/clear_mission" , true) as IList;
			IList firstRewardList  = Utils.FindDictionaryValueNested(responseCallback.responseResult, "first_reward_list"  , false) as IList;
			IList missionRewardList= Utils.FindDictionaryValueNested(responseCallback.responseResult, "mission_reward_list", false) as IList;
			IList charaRewardList  = Utils.FindDictionaryValueNested(responseCallback.responseResult, "chara_reward"       , false) as IList;
			object getMagica       = Utils.FindDictionaryValueNested(responseCallback.responseResult, "get_magica"        , true);
			object charaExp        = Utils.FindDictionaryValueNested(responseCallback.responseResult, "chara_exp"         , true);
			object fragmentsExp    = Utils.FindDictionaryValueNested(responseCallback.responseResult, "fragments_exp"     , true);
			object dungeon_play_type = Utils.FindDictionaryValueNested(responseCallback.responseResult, "dungeon_play_type", true);
			// A missing dungeon_play_type gives Story; any other value goes through
			// Convert.ToInt32 and is cast to the enum.
			m_resultDatas.DungeonPlayType = (QmaEnums.DungeonPlayType)( null == dungeon_play_type ? (int)QmaEnums.DungeonPlayType.Story : System.Convert.ToInt32( dungeon_play_type ) );

			// Missing amounts become 0, which lets CoInit skip the experience page when both exp
			// values are 0.
			m_resultDatas.getMagica	= ( null == getMagica )    ? 0u : System.Convert.ToUInt32( getMagica    );
			m_resultDatas.getExpChara = (null == charaExp)		? 0u : System.Convert.ToUInt32(charaExp);
			m_resultDatas.getExpFragments = (null == fragmentsExp)	? 0u : System.Convert.ToUInt32(fragmentsExp);

			m_userData = ResponseCacheBase<UserDataCache>.Instance.Get();

			// These are cleared before being refilled from the response.
			m_resultDatas.missionNow.Clear();		// 見た目表示ように必要。
			m_resultDatas.missionClearId.Clear();
			m_callFragmentList.Clear();
			m_resultDatas.tresures.Clear();
			m_resultDatas.openChara.Clear();			// キャラ解放。

			m_resultDatas.charaReward = null;

			//
			// 残りミッションのリストを取得
			//

			if ( null != preDungeonInstance )
			{
				QmaDungeonInstanceData.QuestData questData = preDungeonInstance.GetQuestData( this.m_gameResult.difficulty );

				// missionNow copies the quest's mission list for the played difficulty, in its
				// stored order.
				for ( int i = 0 ; i < questData.MissionList.Count ; ++i )
				{
					QmaDungeonMissionInstanceData missionClear = new QmaDungeonMissionInstanceData();

					m_resultDatas.missionNow.Add( questData.MissionList[ i ] );
				}
			}

			if( null != clearMissionList )
			{
				foreach( object obj in clearMissionList )
				{
					QmaDungeonMissionInstanceData missionClear = new QmaDungeonMissionInstanceData();
					// Needs preDungeonInstance, which is set only for non-tutorial Story play.
					missionClear.Parse( obj , preDungeonInstance.QuestId , m_gameResult.difficulty );
					m_resultDatas.missionClearId.Add(missionClear.No);
				}
			}

			if(null != firstRewardList)
			{
				for(int i = 0;i < firstRewardList.Count ;++i)
				{
					// Any entry in first_reward_list marks this as a first clear for the mission
					// page.
					m_clearFirst = true;

					QmaRewardInstanceData rewardData = new QmaRewardInstanceData();
					rewardData.Parse(firstRewardList[i]);

					// Weekly play shows first-clear rewards as treasures; other types show them as
					// main quest rewards on the mission page.
					if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Weekly )
					{
						m_resultDatas.tresures.Add( rewardData );
					}
					else
					{
						m_rewardDataQuestClear.Add( rewardData );
					}
				}
			}
			if( null != missionRewardList )
			{
				for(int i = 0;i < missionRewardList.Count ;++i)
				{
					QmaRewardInstanceData rewardData = new QmaRewardInstanceData();
					rewardData.Parse(missionRewardList[i]);

					if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Weekly )
					{
						m_resultDatas.tresures.Add( rewardData );
					}
					else
					{
						m_rewardDataSubQuest.Add( rewardData );
					}
				}
			}
			if(null != rewardList)
			{
				for(int i = 0;i < rewardList.Count;++i)
				{
					QmaRewardInstanceData rewardData = new QmaRewardInstanceData();
					rewardData.Parse(rewardList[i]);

					//演出用に初キャラゲットを記録
					if(rewardData.Category == QmaEnums.ItemCategory.Chara)
					{
						m_resultDatas.openChara.Add( (QmaEnums.CharaId)rewardData.Id );
					}
					else if( m_resultDatas.DungeonPlayType == QmaEnums.DungeonPlayType.Weekly )
					{
						m_resultDatas.tresures.Add( rewardData );
					}
					else if( rewardData.Reason == QmaEnums.GetReason.QuestClear )
					{
						m_rewardDataQuestClear.Add( rewardData );
					}
					else if( rewardData.Reason == QmaEnums.GetReason.EventDrop )
					{
						//今回獲得している宝が イベントドロップの場合はトレジャーに並べず追加で表記
						m_resultDatas.getEventItem += rewardData.Num;
					}
					else
					{
						m_resultDatas.tresures.Add( rewardData );
					}
				}
			}

			// The exp totals restart at 0 and sum the chara rewards by currency; CoInit later adds
			// the reward totals to them.
			m_stoneExp = 0;
			m_kisekiExp = 0;
			m_magicaExp = 0;
			if(null != charaRewardList)
			{
				int i = 0;
				for(int j = 0;j < charaRewardList.Count;++j)
				{
					QmaRewardInstanceData rewardData = new QmaRewardInstanceData();
					rewardData.Parse(charaRewardList[j]);

					if(false == rewardData.IsDirect) ++i;

					// お宝画面表記用に編集
					if( rewardData.Category == QmaEnums.ItemCategory.Stone )
					{
						m_stoneExp += rewardData.Num;
					}
					else if( rewardData.Category == QmaEnums.ItemCategory.GachaPoint )
					{
						m_kisekiExp += rewardData.Num;
					}
					else if( rewardData.Category == QmaEnums.ItemCategory.Magica )
					{
						m_magicaExp += rewardData.Num;
					}
				}

				// Stored only when non-empty, so CoExp skips FragmentsSlotOpen for an empty list.
				if(0 < charaRewardList.Count)
				{
					m_resultDatas.charaReward = charaRewardList;
				}
			}
		}

		private void ResponseInviteCircle(RequestParameter _parameter)
		{
		}

		private void CloseInviteCircle(RequestParameter _parameter)
		{
		}

		/// <summary>
		/// Sends a circle invite for the user id cast to int; the response and close callbacks do
		/// nothing.
		/// </summary>
		public void InviteCircle(uint user_id)
		{
			GameRequest.Circle.Invite((int)user_id, true,
				new RequestDelegate(ResponseInviteCircle), null, new RequestDelegate(CloseInviteCircle)
			);
		}

		/// <summary>
		/// Hides the any-touch area and waits until the tap-next button is clicked, playing a sound
		/// on the click.
		/// </summary>
		private IEnumerator CoWaitTouchObject()
		{
			m_objAnyTouchArea.SetActive(false);
			bool bTouched = false;
			m_buttonTapNext.onClick.AddListener( () => {
				SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
				bTouched = true;
			});
			yield return new WaitWhile(() => false == bTouched);
		}

		//
		// 属性経験値でレベルアップするのをポップアップで出力
		//
		public void FragmentsSlotOpen( System.Object _obj )
		{
			IList charaRewardList = _obj as IList;

			if( null == charaRewardList )
			{
				return;
			}

			string strOneMessageText = "";

			for(int i = 0; i < charaRewardList.Count; ++i)
			{
				// Each entry is expected to be a string-keyed dictionary.
				Dictionary<string, object> id_pair = charaRewardList[i] as Dictionary<string, object>;

				QmaEnums.ItemCategory category = QmaEnums.ItemCategory.Fragments;
				uint id = 0;
				uint ex_id = 0;
				uint num = 0;
				QmaEnums.GetReason reason = QmaEnums.GetReason.Chara;

				bool is_direct = false;
				bool is_new = false;

				if(id_pair.ContainsKey("category"))
				{
					// The value is turned into a string first, so Enum.Parse accepts either a
					// member name or its number.
					category = (QmaEnums.ItemCategory)Enum.Parse(typeof(QmaEnums.ItemCategory), id_pair["category"]+"");
				}

				if(id_pair.ContainsKey("id"))
				{
					id = uint.Parse(id_pair["id"]+"");
				}

				if(id_pair.ContainsKey("ex_id"))
				{
					ex_id = uint.Parse(id_pair["ex_id"]+"");
				}

				if(id_pair.ContainsKey("num"))
				{
					num = uint.Parse(id_pair["num"]+"");
				}

				if(id_pair.ContainsKey("reason"))
				{
					reason = (QmaEnums.GetReason)Enum.Parse(typeof(QmaEnums.GetReason), id_pair["reason"]+"");
				}

				if(id_pair.ContainsKey("is_direct"))
				{
					int is_direct_int = int.Parse(id_pair["is_direct"]+"");
					// is_direct arrives as a number, with nonzero meaning true; is_new is read
					// through bool.Parse and so needs True or False text.
					is_direct = (is_direct_int != 0 ) ? true : false;
				}

				if(id_pair.ContainsKey("is_new"))
				{
					is_new = bool.Parse(id_pair["is_new"]+"");
				}

				// スロットが出る
				if( category != QmaEnums.ItemCategory.FragmentsSlot )
					continue;
				if( reason != QmaEnums.GetReason.Chara)
					continue;

				// For these entries the id is treated as a character id.
				QmaTableTypes.CharacterDetail charadata = Master.CharacterAccessor.Find( (QmaEnums.CharaId)id );

				strOneMessageText += Master.StringAccessor.GetFormat( "METIS_NOTIFICATION_FRAGMENTS_SLOT" , charadata.name , num ) + "\n";
			}


			// The dialog appears only when at least one slot line was built.
			if( 0 < strOneMessageText.Length )
			{
				strOneMessageText = Master.StringAccessor.Get( "CONGRATS" ) + "\n" + strOneMessageText;
				SingletonBehaviour<DialogMetisManager>.Instance.Create( Master.StringAccessor.Get( "METIS_NOTIFICATION_FRAGMENTS_SLOT_TITLE" ) , strOneMessageText , null , "" );
			}
		}

		//-------------------------------------------------
		// 神機の詳細を表示する
		//-------------------------------------------------
		public IEnumerator CallFragmentDetail( uint id , ulong serial )
		{
			// Does nothing in the tutorial. Otherwise it hides the party, opens the fragment
			// detail scene and waits for it to close, then shows the party again.
			if ( true == m_gameResult.is_tutorial )
			{
				yield return null;
			}
			else
			{
				bool bOk = false;

				// キャラを非表示にする。
				// メモリが足りないと落とされてしまうので、これで。

				if( partyObjDisenable == false )
				{
					m_partyObj.SetDisp( false );
				}

				Hashtable sceneArg = new Hashtable();
				// A nonzero serial passes the cached fragment data; a zero serial passes only the
				// id.
				if( 0 != serial )
				{
					QmaFragmentsData fragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find( serial );
					sceneArg["fragmentsData"] = fragmentsData;
				}
				else
				{
					sceneArg["fragmentsId"] = id;
				}

				sceneArg["enableLockButton"] = false;

				// The scene coroutine and its close callback are both awaited, and one more frame
				// passes before the party is shown again.
				var CoEventDetail = StartCoroutine(co_scene_stack("FragmentsDetials", sceneArg, (ud) => { bOk = true; }));

				yield return CoEventDetail;

				yield return new WaitWhile( () => bOk == false );

				yield return null;	// 次のフレームで次に進む。


				// キャラを表示スル

				if( partyObjDisenable == false )
				{
					m_partyObj.SetDisp( true );
				}
			}
		}

		/// <summary>
		/// 結果をサーバへ送信する
		/// </summary>
		/// <param name="playOutput"></param>
		/// <param name="responseCallback"></param>
		/// <returns></returns>
		public static IEnumerator CoSendResult( GamePlaySceneOutput playOutput, ResponseCallback responseCallback)
		{
			if(playOutput.result == BattleBase.BattleResult.Clear)
			{
				GameRequest.Dungeon.Result(
					playOutput.numRoom,
					playOutput.challengeEvent,
					playOutput.quizHistory,
					playOutput.is_mvp,
					new RequestDelegate(responseCallback.Callback),
					null,
					new RequestDelegate(responseCallback.CloseCallback));
			}
			else
			{
				GameRequest.Dungeon.Retire(
					playOutput.numRoom,
					playOutput.challengeEvent,
					playOutput.quizHistory,
					false,
					new RequestDelegate(responseCallback.Callback),
					null,
					new RequestDelegate(responseCallback.CloseCallback));
			}

			yield return responseCallback.CoWaitForFinish();
		}
	}
}
