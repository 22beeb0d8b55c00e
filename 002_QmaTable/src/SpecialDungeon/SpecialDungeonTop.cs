/*
 * Runs the weekly special-dungeon menu. Start sets up the quest list and its selection callback,
 * wipes the screen open and, on first access, shows a tutorial popup and waits for it to close. A
 * selection stores the quest id and difficulty in fields, which the confirm coroutine then reads
 * to find the cached week data, fill the departure panel with a copied quest button and run the
 * confirmation. Editing the party opens a sub-scene and rechecks power on return, and confirming
 * writes the choice into WorldMapScene.Result before a guarded exit to stage play.
 */
namespace SpecialDungeon
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.SceneManagement;
	using DepartureConfirm;

    public class SpecialDungeonTop : MyPageSceneBase
	{
		[SerializeField] SpecialDungeonButton m_copySpecialDungeonButton;
        [SerializeField] SpecialQuestList m_questList;
		[SerializeField] DepartureConfirm m_departureConfirm;


		uint m_dungeonId = 0;
		uint m_questId = 0;
		QmaEnums.DungeonDifficulty m_difficulty;


		protected override IEnumerator Start()
        {
            yield return base.Start();

			m_questList.Initialize();
			m_questList.SetOnSelectEvent(ReceiveSelectedInfo);
            SetBackButtonEvent(() => {
                // Started by name, so renaming CoBackMypage without changing this string breaks
                // the back button.
                StartCoroutine("CoBackMypage");
            });
			ScreenInfo.WipeOut();
			yield return ScreenInfo.WaitWipe();
			if (TutorialPopWindow.isFirstAccess(QmaEnums.TutorialInterruptType.WeeklyDungeon, true))
			{
                bool wait = true;
				TutorialPopWindow win = new TutorialPopWindow();
				win.OpenWindow(QmaEnums.TutorialInterruptType.WeeklyDungeon, () => 
                {
					wait = false;
				});
				// Checked once per frame until the popup's close callback clears the flag.
				while (wait)
                {
                    yield return null;
                }
                win = null;

			}
		}
  
		/// <summary>
		/// 画面が切り替わる時のコールバック
		/// </summary>
		/// <param name="_selectedButtonScript">選択したボタンのスクリプト</param>
		public void ReceiveSelectedInfo(SpecialDungeonButton _selectedButtonScript)
        {
            // These fields must be set before the coroutine starts, because it reads them rather
            // than taking parameters.
            m_questId = _selectedButtonScript.QuestId;
			m_difficulty = _selectedButtonScript.Difficulty;
            StartCoroutine("CoOpenQuestWeekComfirmExecute");
        }

		/// <summary>
		/// 編成画面へ
		/// </summary>
		/// <returns></returns>
		IEnumerator CoGosubEditParty()
		{
			SoundPlayer.PlaySe("SD_MODE_SELECT");
			ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
			yield return ScreenInfo.WaitWipe();
			bool flag_wait = true;
			// The callback refreshes party power before releasing the wait, so the panel is up to
			// date before the wipe opens.
			AddSubScene("PartyCreate", null, (data) =>
			{
				UpdataPartyInfo();
				flag_wait = false;
			});
			yield return new WaitWhile(() => flag_wait);
			ScreenInfo.WipeOut();
			yield return ScreenInfo.WaitWipe();

		}

		public override void Exit()
        {
	        base.Exit();
        }

		//出撃確認画面開く
		IEnumerator CoOpenQuestWeekComfirmExecute()
		{
			// Looks up the selected quest in the week cache and picks the entry whose difficulty
			// matches the stored one.
			QmaDungeonInstanceWeekData week_data = ResponseCacheBase<DungeonWeekCache>.Instance.FindQuest(this.m_questId);
			QmaDungeonInstanceWeekData.QuestData quest_data = week_data.QuestDataList.Find((data)=> { return m_difficulty == data.Difficulty; });

			//消費アイテムなし
			if (week_data.NeedAmount == -1)
			{ 
				// With NeedAmount at -1 the coroutine ends before the panel is touched, so nothing
				// opens.
				yield break;
			}

			//上部小バナー
			m_departureConfirm.Initialize(quest_data.FloorDetail.weak_attack_type);

			//クエスト情報をコピー
            m_departureConfirm.SetQuestInfo(m_difficulty, quest_data.FloorDetail.recommended_forces, 0,  quest_data.NeedAmount);
			// The copy is parented under the panel's week-quest anchor with worldPositionStays
			// false, so it keeps its local layout.
			GameObject go = GameObject.Instantiate(m_copySpecialDungeonButton.gameObject);
			m_departureConfirm.TransformWeekQuestPos.gameObject.SetActive(true);
			go.transform.SetParent(m_departureConfirm.TransformWeekQuestPos, false);
			SpecialDungeonButton question = go.GetComponent<SpecialDungeonButton>() as SpecialDungeonButton;
			question.Initialize(quest_data);
            // Compared against the panel's TotalPower; UpdataPartyInfo repeats this check after a
            // party edit.
            question.CheckPower(m_departureConfirm.TotalPower);
            question.DeactivateButton();
			//出撃確認パネル出す
			m_departureConfirm.gameObject.SetActive(true);

			yield return m_departureConfirm.CoPlayIn();
			// The edit-party handler is only attached after the play-in animation finishes.
			m_departureConfirm.SetOnEditPartyEvent(() => 
            {
                StartCoroutine("CoGosubEditParty");
            });

            //出撃確認シーケンス
			DepartureConfirm.Result confirm_result = new DepartureConfirm.Result();
			// CoConfirm reports its result through the callback, which replaces the default
			// Result.
			yield return m_departureConfirm.CoConfirm((result)=>{
				confirm_result = result;
			});

			if (confirm_result.bOk == true)
			{
				WorldMapScene.Result.questId = m_questId;
				WorldMapScene.Result.difficulty = this.m_difficulty;
				WorldMapScene.Result.nextScene = MyPage.NextScene.StagePlay;

				// Runs alongside the CoPlayOut below rather than after it, with the result fields
				// already set.
				StartCoroutine(CoExitWorldMap());
			}
			yield return m_departureConfirm.CoPlayOut();

			//キャンセル時クエスト情報削除
			if (confirm_result.bCancel == true)
			{
                // Only a cancel hides the panel; after OK it stays active while the exit coroutine
                // proceeds.
                m_departureConfirm.gameObject.SetActive(false);
			}
		}

        /// <summary>
        /// Does nothing until a copied button exists under the anchor, so it is safe to call before
        /// any panel has opened.
        /// </summary>
        public void UpdataPartyInfo()
		{
			//再表示
            if(0 < m_departureConfirm.TransformWeekQuestPos.childCount)
            {
                m_departureConfirm.SetCharacterInfo();
				SpecialDungeonButton question = m_departureConfirm.TransformWeekQuestPos.GetComponentInChildren<SpecialDungeonButton>() as SpecialDungeonButton;
                question.CheckPower(m_departureConfirm.TotalPower);
            }
		}

		IEnumerator CoBackMypage()
		{
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
			yield return ScreenInfo.WaitWipe();
			Exit();
		}

		/// <summary>
		/// ワールドマップシーンに移動するコルーチン
		/// </summary>
		/// <returns></returns>
		IEnumerator CoExitWorldMap()
		{
			//出撃確認パネルボタン連打禁止
			BackKeyManager.Instance.Regist("QuestDecideGuard:" + GetSceneName(), BackKeyEmptyFunction);

			//小少し待機
			yield return new WaitForSeconds(0.5f);

			//出撃確認画面消えたのち暗幕
            ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, true, true, QmaEnums.TipsType.StartWeeklyBattle);

            // Waits until IsWipeSync is true. Until then the back key goes to the empty handler
            // registered above, whose key includes the scene name and must match the Unregist call
            // below exactly.
            yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

			//出撃確認パネルボタン連打禁止解除
			BackKeyManager.Instance.Unregist("QuestDecideGuard:" + GetSceneName());

			//シーン遷移
			ExitWithMyPage(WorldMapScene.Result.nextScene);
        }

    }
}
