/*
 * Shows one weekday-dungeon quest as a card and lets the caller react to its departure button.
 * Initialize must run first: it stores the quest data read by the getters and CheckPower, clears
 * earlier departure listeners, and fills the floor, background, experience and reward displays.
 * For that reason AddOnSelectEvent has to be called after Initialize. Whether the quest is open
 * depends on its stamina requirement, and CheckPower switches between the met and not-met
 * recommended-power labels.
 */
using static Master;
using QmaEnums;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SpecialDungeon
{
    /// <summary>
    /// 曜日ダンジョン専用のボタン
    /// </summary>
    public class SpecialDungeonButton : MonoBehaviour
    {
        // フロア名
        [SerializeField]
        private TMPro.TextMeshProUGUI m_textFloorName;
        [SerializeField]
        private Image m_imageWeekIcon;
        [SerializeField]
        private Image m_imageBossThumb;
        [SerializeField]
        private Image m_imageBgThumb;
        /// <summary>
        /// Reward slots; as many are filled as both the slot count and the reward count allow.
        /// </summary>
        [SerializeField]
        private Transform[] m_parentRewardThumb;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_textExperienceValue;
        /// <summary>
        /// Shares the recommended-power number with m_textRecommendLow; CheckPower shows one of the
        /// two.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI m_textRecommendPassed;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_textRecommendLow;
        [SerializeField]
        private Button m_buttonDeparture;
        /// <summary>
        /// Shown in place of the departure button when the quest is closed.
        /// </summary>
        [SerializeField]
        private GameObject m_objClosed;

        /// <summary>
        /// クエストのId
        /// </summary>
        public uint QuestId
        {
            get
            {
                // Reads the data set by Initialize.
                return m_questData.QuestId;
            }
        }

        /// <summary>
        /// クエストの難易度
        /// </summary>
        public DungeonDifficulty Difficulty
        {
            get
            {
                return m_questData.Difficulty;
            }
        }

        /// <summary>
        /// クエストのある曜日
        /// </summary>
        public WeekDay DayOfWeek
        {
            get
            {
                return m_questData.FloorDetail.week_day;
            }
        }

        /// <summary>
        /// スタミナ必要数
        /// </summary>
        public int RequireAmounts
        {
            get
            {
                return m_questData.NeedAmount;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="_questData">曜日ダンジョンの情報</param>
        public void Initialize(QmaDungeonInstanceWeekData.QuestData _questData)
        {
            // Dropping old listeners keeps handlers from an earlier quest from firing when the
            // card is reused. Listeners must be added after this call.
            m_buttonDeparture.onClick.RemoveAllListeners();

            m_questData = _questData;
            this.SetFloorDetail(_questData.FloorDetail);

            // 絵柄の設定
            uint _bgNumber = (uint)_questData.Difficulty;
            // The difficulty's numeric value picks the background; for example, a value of 2 loads
            // YoubiDungeonBG2.png.
            m_imageBgThumb.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/YoubiDungeonBG" + _bgNumber + ".png");

            // 経験値の設定
            QmaTableTypes.DungeonRoomDetail _detail = DungeonRoomAccessor.Find(_questData.QuestId, _questData.Difficulty, 1);
            // Experience comes from the room detail found with the quest id, the difficulty and
            // room 1.
            m_textExperienceValue.text = _detail.chara_exp.ToString();

            // 報酬サムネイルを全て非表示に
            for (int i = 0; i < m_parentRewardThumb.Length; i++)
            {
                // Slots start hidden so none left over from an earlier quest stay visible.
                m_parentRewardThumb[i].gameObject.SetActive(false);
            }
            // クリア報酬が無い場合は経験値に移行
            if (_questData.FloorDetail.clear_reward_id == 0)
            {
                // Without a clear reward, only the experience display is shown.
                m_textExperienceValue.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                // 報酬を複数持ちのケースをサポートサポートする
                List<QmaTableTypes.DungeonRewardDetail> _listRewardDetail = DungeonRewardAccessor.FindRewardList(_questData.FloorDetail.clear_reward_id);

                // A missing or empty reward list leaves the experience display as it was.
                if (_listRewardDetail != null && 0 < _listRewardDetail.Count)
                {
                    // サムネイルを表示
                    for (int i = 0; i < m_parentRewardThumb.Length; i++)
                    {
                        // Example: with three slots and two rewards, slots 0 and 1 are filled and
                        // slot 2 stays hidden. Rewards beyond the last slot are not shown.
                        if (_listRewardDetail.Count <= i) break;

                        m_parentRewardThumb[i].gameObject.SetActive(true);

                        Thumbnail.Factory.CreateRewardThumbnail(
                            _parent: m_parentRewardThumb[i]
                            , _categoryType: _listRewardDetail[i].category_type
                            , _id: _listRewardDetail[i].category_id
                            , _ex_id: 0
                            , _num: _listRewardDetail[i].num
                        );
                    }

                    // 経験値を非表示に
                    m_textExperienceValue.transform.parent.gameObject.SetActive(false);
                }
            }

            // A requirement of zero or more opens the quest. A negative value shows the closed
            // marker and hides the button.
            if (0 <= _questData.NeedAmount)
            {
                m_objClosed.SetActive(false);
                m_buttonDeparture.gameObject.SetActive(true);
            }
            else
            {
                m_objClosed.SetActive(true);
                m_buttonDeparture.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 記事で設定したフロア情報を受け取り、それについての情報を記載する
        /// </summary>
        /// <param name="_detail">曜日フロアの情報を</param>
        public void SetFloorDetail(QmaTableTypes.DungeonFloorDetail _detail)
        {
            // フロア名
            m_textFloorName.text = _detail.name;
            m_imageWeekIcon.sprite = IconUtility.attackType.GetSprite(_detail.weak_attack_type);
            m_imageBossThumb.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture/" + _detail.icon + ".png");
            m_textRecommendPassed.text = _detail.recommended_forces.ToString();
            // Both labels get the same number so that either one can be shown.
            m_textRecommendLow.text = _detail.recommended_forces.ToString();
        }

        /// <summary>
        /// 推奨戦闘力を表示を切り替える
        /// </summary>
        /// <param name="_power">ユーザーの現在の戦闘力</param>
        /// <returns>出撃可能判定</returns>
        public bool CheckPower(uint _power)
        {
            bool _isWithin;
            // The assignment sits inside the condition, so _isWithin keeps the comparison result.
            // Example: with a recommended 5000 and power 4800, the low label is shown and the
            // method returns false; a power of 5000 or more shows the passed label and returns
            // true.
            if (_isWithin = _power >= m_questData.FloorDetail.recommended_forces)
            {
                // 推奨戦闘力と釣り合っている場合は、合格の表示に切り替える
                m_textRecommendPassed.gameObject.SetActive(true);
                m_textRecommendLow.gameObject.SetActive(false);
            }
            else
            {
                // そうでない場合は、未達成の表示にしておく
                m_textRecommendPassed.gameObject.SetActive(false);
                m_textRecommendLow.gameObject.SetActive(true);
            }

            return _isWithin;
        }

        /// <summary>
        /// ボタン機能を不能にする
        /// </summary>
        public void DeactivateButton()
        {
            // Hides both the button and the closed marker, leaving neither visible.
            m_objClosed.SetActive(false);
            m_buttonDeparture.gameObject.SetActive(false);
        }

        /// <summary>
        /// ボタンが押されたときのealetの設置を加える
        /// </summary>
        /// <param name="_onSelect">ボタン押された際のイベント処理</param>
        public void AddOnSelectEvent(UnityAction<SpecialDungeonButton> _onSelect)
        {
            // Passes this card to the handler, so one handler can serve several cards.
            m_buttonDeparture.onClick.AddListener(() => _onSelect(this));
        }

        /// <summary>
        /// ボタンのCallbackを実行する
        /// </summary>
        public void SelectButtonInvoke()
        {
            // タップ時処理を実行
            m_buttonDeparture.onClick.Invoke();
            // onClick.Invoke only runs the listeners, so the pressed animation is triggered by
            // hand; this needs the button to have an Animator.
            m_buttonDeparture.animator.SetTrigger(m_buttonDeparture.animationTriggers.pressedTrigger);
        }

        /// <summary>
        /// 選択された際のUnityEvent
        /// </summary>
        private class OnSelectEvent : UnityEvent<QmaTableTypes.WorldDungeonDetail>
        { }

        /// <summary>
        /// クエストの情報
        /// </summary>
        private QmaDungeonInstanceWeekData.QuestData m_questData = new QmaDungeonInstanceWeekData.QuestData();
        /// <summary>
        /// 選ばれた際のイベント情報
        /// </summary>
        private OnSelectEvent m_onSelectEvent = new OnSelectEvent();
    }
}
