/*
 * Builds the scrollable weekly quest list. Initialize clears old buttons, creates one button for
 * each cached quest with non-zero ids and records the weekday of the entry marked Today. Weekday
 * tabs wired in Awake filter which buttons are visible, move the cursor and set the cost label.
 * Button taps scroll to the button and go to the single listener set through SetOnSelectEvent. The
 * weekday arrays are indexed by position in m_weekList and by the WeekDay value cast to int, so
 * each needs at least seven entries.
 */
namespace SpecialDungeon
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

	using static ObjNullChecker;
	using ScrollRectExtensions;

    /// <summary>
    /// A concrete subclass of the generic UnityEvent carrying the tapped button.
    /// </summary>
    public class QuestSelectEvent : UnityEngine.Events.UnityEvent<SpecialDungeonButton>{}
    public class SpecialQuestList : MonoBehaviour
    {
        [SerializeField] GameObject m_objQuestButton;
        [SerializeField] ScrollRect m_scrollRect;
		//必要アイテムテキスト
		[SerializeField, NotNull]
		TextMeshProUGUI m_textCost;

		//曜日切替ボタン
		[SerializeField]
		Button[] m_buttonDayOfWeek;
		//日付切替ボタンのカーソル
		[SerializeField]
		GameObject[] m_objWeekCursor;
		//日付切替のテキスト
		[SerializeField]
		GameObject[] m_objWeekText;

		/// <summary>
		/// If no entry has Today set, this keeps its previous value, which is the enum's zero value
		/// on the first run.
		/// </summary>
		QmaEnums.WeekDay m_todayOfWeek;


        List<QmaEnums.WeekDay> m_weekList = new List<QmaEnums.WeekDay>();//リストの中身関係なく全部
		List<SpecialDungeonButton> m_buttonList = new List<SpecialDungeonButton>();//ボタンリスト
		QuestSelectEvent m_onSelect = new QuestSelectEvent();


		private void Awake()
        {
            m_weekList.Add(QmaEnums.WeekDay.Sunday);
            m_weekList.Add(QmaEnums.WeekDay.Monday);
            m_weekList.Add(QmaEnums.WeekDay.Tuesday);
            m_weekList.Add(QmaEnums.WeekDay.Wednesday);
            m_weekList.Add(QmaEnums.WeekDay.Thursday);
            m_weekList.Add(QmaEnums.WeekDay.Friday);
            m_weekList.Add(QmaEnums.WeekDay.Saturday);
            for (int i = 0; i < m_weekList.Count; i++)
            {
                // Copied to a local so each listener captures its own day; capturing i would leave
                // every listener seeing 7 after the loop.
                QmaEnums.WeekDay dayOfWeek = m_weekList[i];
				m_buttonDayOfWeek[i].onClick.AddListener(() =>
				{
					SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
					ChangeDayOfWeek(dayOfWeek);
				});
            }

        }


        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Clearing first keeps a repeated Initialize from duplicating buttons.
            Clear();
            List<QmaDungeonInstanceWeekData> dataList = ResponseCacheBase<DungeonWeekCache>.Instance.List;
            for(int i = 0; i < dataList.Count; i++)
            {
                for(int j = 0; j < dataList[i].QuestDataList.Count; j++)
                {
                    QmaDungeonInstanceWeekData.QuestData quest = dataList[i].QuestDataList[j];
                    // Entries whose dungeon and quest ids are both 0 get no button.
                    if(quest.FloorDetail.dungeon_id == 0 && quest.FloorDetail.quest_id == 0)
                        continue;
					var go = Instantiate(m_objQuestButton) as GameObject;
					go.transform.SetParent(m_scrollRect.content, false);
					var split_quest = go.GetComponent<SpecialDungeonButton>();
					split_quest.Initialize(quest);
					split_quest.AddOnSelectEvent(onSelectEvent);
					m_buttonList.Add(split_quest);
					// If several entries are marked Today, the last one processed wins.
					if (dataList[i].Today == true)
						m_todayOfWeek = split_quest.DayOfWeek;
                }

            }

			CheckPower();
			//todayOfWeek
			for (int i = 0; i < m_weekList.Count; i++)
			{
				m_objWeekText[i].SetActive(false);
			}
			m_objWeekText[(int)m_todayOfWeek].SetActive(true);
			ChangeDayOfWeek(m_todayOfWeek);

        }

		public void CheckPower()
		{
			// Sums five deck stats as uint, e.g. 1200+300+250+150+100 gives 2000, and that total
			// goes to every button.
			uint hp = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Hp);
			uint atk = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Atk);
			uint def = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Def);
			uint tec = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Tec);
			uint mnd = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Mnd);
			uint totalPower = hp + atk + def + tec + mnd;
			for (int i = 0; i < m_buttonList.Count; i++)
			{
				m_buttonList[i].CheckPower(totalPower);
			}
		}

        /// <summary>
        /// すべてのボタンの削除
        /// </summary>
        void Clear()
        {
            // Copied to an array before destroying; Unity destroys the objects at the end of the
            // frame, and the list is emptied right away.
            SpecialDungeonButton[] buttonList = m_buttonList.ToArray();
            for (int i = 0; i < buttonList.Length; i++)
                Destroy(buttonList[i].gameObject);
            m_buttonList.Clear();
        }

        public void ChangeDayOfWeek(QmaEnums.WeekDay _dayOfWeek)
		{
			for (int i = 0; i < m_buttonList.Count; i++)
			{
                // Buttons for other days are hidden. For matching buttons, 0 shows "1回無料" (one
                // free try), a positive amount shows the number and -1 shows "本日終了" (finished for
                // today). Other negative values leave the old text, and with several matches the
                // last one sets the label.
                bool bSame = _dayOfWeek == m_buttonList[i].DayOfWeek;
				m_buttonList[i].gameObject.SetActive(bSame);
                if(bSame == true)
                {
                    if(m_buttonList[i].RequireAmounts == 0)
                        m_textCost.text = "1回無料";
                    if(0 < m_buttonList[i].RequireAmounts)
                        m_textCost.text = string.Format("{0}", m_buttonList[i].RequireAmounts);
                    if(m_buttonList[i].RequireAmounts == -1)
                        m_textCost.text = "本日終了";
                }
			}

			// All cursors are turned off first, so only the chosen day's cursor stays lit.
			for (int i = 0; i < m_objWeekCursor.Length; i++ )
			{
				m_objWeekCursor[i].SetActive(false);
			}
			m_objWeekCursor[(int)_dayOfWeek].SetActive(true);
		}

		public void SetScrollEnable(bool _enable)
		{
			// Only vertical scrolling is toggled.
			m_scrollRect.vertical = _enable;
		}

		/// <summary>
		/// クエストボタンを選択して、出撃の準備を整える
		/// </summary>
		/// <param name="_questId"></param>
		public void SelectQuest(uint _questId)
		{
			// Only the first button with a matching QuestId is triggered.
			for(int i = 0; i < m_buttonList.Count; i++)
			{
				if(_questId == m_buttonList[i].QuestId)
				{
					m_buttonList[i].SelectButtonInvoke();
					break;
				}
			}

		}

		public void SetOnSelectEvent(UnityEngine.Events.UnityAction<SpecialDungeonButton> _receiveMethod)
		{
			// Any previous listener is removed, so there is only ever one receiver.
			m_onSelect.RemoveAllListeners();
			m_onSelect.AddListener(_receiveMethod);
		}

		/// <summary>
		/// タッチ時
		/// </summary>
		/// <param name="_selectedButtonScript"></param>
		void onSelectEvent(SpecialDungeonButton _selectedButtonScript)
		{
			// Order: sound, then the scroll to the button, then forwarding to the external
			// receiver.
			SoundPlayer.PlaySe("SD_MODE_SELECT");
			SetFocusButton(_selectedButtonScript);
			m_onSelect.Invoke(_selectedButtonScript);
		}

		//選択したボタンをフォーカス
		void SetFocusButton(SpecialDungeonButton _selectedButton)
		{
			// Buttons not held in m_buttonList are ignored.
			if (m_buttonList.Contains(_selectedButton) == false)
				return;

			// Scrolls the content to the button using an ease-in-out curve that rises from 0 to 1
			// over the time range 0 to 0.2.
			StartCoroutine(
				m_scrollRect.CoStartScroll(
					_selectedButton.transform,
					AnimationCurve.EaseInOut(0, 0, 0.2f, 1),
					null
				)
			);

		}

	}

}
