/*
 * Runs the quest selection screen. Create instantiates its prefab, Initialize fills the embedded
 * QuestList, and PlayIn and PlayOut animate the screen and handle its back-key registration.
 * CoStepSelectQuest waits for either a quest pick or a back press and passes the result to a
 * callback. CreateDepartureConfirm builds a separate confirmation menu, which must exist before
 * CreateQuestConfirm or UpdataPartyInfo is called, since both use it directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DepartureConfirm;

namespace QuestSelect
{
    public class QuestSelect : MonoBehaviour
    {
        public struct Result
        {
            public QmaDungeonInstanceData instanceData;
            public QmaEnums.DungeonDifficulty difficulty;
        }
        /// <summary>
        /// Null until CreateDepartureConfirm runs.
        /// </summary>
        public DepartureConfirm.DepartureConfirm DepartureConfirm { get { return m_departureConfirm; } }

        #region Field
        #region Inspectorで設定しているUI
        [SerializeField]
        QuestList m_questList;
        [SerializeField]
        GameObject m_objDropComplete;
        [SerializeField]
        Animator m_animator;
        /// <summary>
        /// Quest button prefab that is copied into the confirmation menu as a display-only button.
        /// </summary>
        [SerializeField]
        GameObject m_objQuestButton;
        #endregion //Inspectorで設定しているUI

        #region コードで初めて生成するもの
        DepartureConfirm.DepartureConfirm m_departureConfirm = null;
        #endregion

        [SerializeField]
        Button[] m_buttonBack;
        [SerializeField]
        Button m_buttonPartyEdit;
        [SerializeField]
        Button  m_buttonNewQuest;

        GameObject m_subQuest;
        #endregion

        //クエストExitで戻ったSceneStackBase取得のためのmember
        private SceneStackBase m_sceneStackBase = null;

        /// <summary>
        /// クエスト出撃UI生成
        /// </summary>
        /// <param name="_parent"></param>
        /// <returns></returns>
        public static QuestSelect Create(Transform _parent)
        {
            // Loads the prefab, instantiates it under the parent without keeping its world
            // position, and returns its QuestSelect component.
            var ab = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/Syuppatu.prefab");
            var go = Instantiate(ab);
            go.transform.SetParent(_parent, false);
            return go.GetComponent<QuestSelect>();
        }

        /// <summary>
        /// 出撃確認メニュー生成
        /// </summary>
        /// <param name="_parent"></param>
        public void CreateDepartureConfirm(Transform _parent)
        {
            var ab = AbUtil.CreateResourceDefault<GameObject>("SceneData/MyPage/Floor_confirmAll.prefab");
            var go = Instantiate(ab);
            go.transform.SetParent(_parent, false);
            // Stored here; CreateQuestConfirm, UpdataPartyInfo and the DepartureConfirm property
            // all read this reference.
            m_departureConfirm = go.GetComponent<DepartureConfirm.DepartureConfirm>();
        }
        /// <summary>
        /// サブクエスト生成
        /// </summary>
        /// <param name="_parent"></param>
        GameObject createSubQuest(Transform _parent)
        {
            var ab = AbUtil.CreateResourceDefault<GameObject>("SceneData/Common/subQuest.prefab");
            var go = Instantiate(ab);
            go.transform.SetParent(_parent, false);
            return go;
        }

        /// <summary>
        /// 踏破報酬表示の切り替え
        /// </summary>
        /// <param name="_value"></param>
        public void SetActiveDropComplete(bool _value)
        {
            m_objDropComplete.SetActive(_value);
        }

        private bool m_bBreak = false;
        private bool m_bOpenList = false;

        /// <summary>
        /// クエスト一覧初期化
        /// </summary>
        /// <param name="_dungeonInstanceList">絞り込んでいるダンジョンIDの設定されたリスト</param>
        /// <param name="_sceneStackBase"></param>
        public void Initialize(List<QmaDungeonInstanceData> _dungeonInstanceList, SceneStackBase _sceneStackBase)
        {
            // The list counts as closed until PlayIn finishes.
            m_bOpenList = false;
            //クエストリストの初期化
            m_questList.Initialize(_dungeonInstanceList);

            // Listeners are removed first, so repeated Initialize calls leave a single handler,
            // which selects the last-added quest of the current tab.
            m_buttonNewQuest.onClick.RemoveAllListeners();
            m_buttonNewQuest.onClick.AddListener(() =>
            {
                m_questList.SelectNewestQuest();
            });

        }

        /// <summary>
        /// クエスト情報から出撃確認メニューを生成
        /// </summary>
        /// <param name="_storyData"></param>
        /// <param name="_questData"></param>
        public void CreateQuestConfirm(QmaDungeonInstanceData _storyData, QmaDungeonInstanceData.QuestData _questData)
        {
            // 確認メニュー
            m_departureConfirm.Initialize(_questData.FloorDetail.weak_attack_type);
            m_departureConfirm.SetQuestInfo(
                _questData.Difficulty,
                _questData.FloorDetail.recommended_forces,
                _questData.FloorDetail.need_ap,
                0
                );

            //ボタンつくる
            GameObject questBtn = Instantiate(m_objQuestButton);
            // The copied button is placed in the confirmation menu's story-quest slot, and the
            // first Button among its children is made non-interactable so it only shows the quest.
            m_departureConfirm.TransformStoryQuestPos.gameObject.SetActive(true);
            questBtn.transform.SetParent(m_departureConfirm.TransformStoryQuestPos, false);
            //ボタンを押せないように
            questBtn.GetComponentInChildren<UnityEngine.UI.Button>().interactable = false;

            questBtn.SetActive(true);

            //クエストボタンの情報付与
            QuestButton qb = questBtn.GetComponent<QuestButton>();
            qb.Initialize(_storyData, _questData.Difficulty);
            // The power check here uses the confirmation menu's TotalPower, not the deck sum that
            // QuestList uses.
            qb.CheckPower(m_departureConfirm.TotalPower);

            //サブクエスト(ミッション)があるとき
            if (_questData.MissionList.Count > 0)
            {
                // The sub-quest slot is enabled only when the quest has missions; missions are
                // added in list order, and FinalizeMission runs once after all of them.
                m_departureConfirm.TransformSubQuestPos.gameObject.SetActive(true);

                //Prefabを作って,クエスト情報を渡して,情報のセッティングをして,表示
                GameObject subQuestGo = createSubQuest(m_departureConfirm.TransformSubQuestPos);
                SubQuestTop st = subQuestGo.GetComponent<SubQuestTop>();
                for (int i = 0; i < _questData.MissionList.Count; i++)
                {
                    st.AddMission(_questData.MissionList[i]);
                }
                st.FinalizeMission();
            }
        }

        /// <summary>
        /// 開く演出
        /// </summary>
        public IEnumerator PlayIn()
        {
            m_animator.SetTrigger("in");
            // Waits one frame so the animator has entered the triggered state; reading
            // normalizedTime at once could still see the previous state, which may already be at 1
            // or more.
            yield return null;
            yield return new WaitWhile(() => m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);

            // The back key is registered only after the open animation ends, and it acts like a
            // click on the first back button.
            SingletonBehaviour<BackKeyManager>.Instance
                .Regist("QuestSelect", () => {
                    m_buttonBack[0].onClick.Invoke();
                });

            m_bOpenList = true;
        }

        /// <summary>
        /// 閉じる演出
        /// </summary>
        public IEnumerator PlayOut()
        {
            m_animator.SetTrigger("out");

            SingletonBehaviour<BackKeyManager>.Instance
                .Unregist("QuestSelect");

            // Closing is marked immediately and the coroutine ends at once; it does not wait for
            // the out animation.
            m_bOpenList = false;
            yield break;
        }

        /// <summary>
        /// 開いているかどうか
        /// </summary>
        /// <returns></returns>
        public bool IsOpened()
        {
            return m_bOpenList;
        }

        /// <summary>
        /// クエスト選択ステップ
        /// </summary>
        /// <returns></returns>
        public IEnumerator CoStepSelectQuest(UnityAction<QuestButtonBase> _onSelect, QmaEnums.DungeonDifficulty _defaultOpenTab = QmaEnums.DungeonDifficulty.Normal)
        {
            // ボタンを登録
            bool bBack = false;
            // These locals are captured by the listeners below, and the wait ends when either of
            // them is set.
            QuestButtonBase selected = null;
            for (int i = 0; i < m_buttonBack.Length; i++)
            {
                // Old listeners are removed so only this step's handler runs; every back button
                // sets the same flag.
                m_buttonBack[i].onClick.RemoveAllListeners();
                m_buttonBack[i].onClick.AddListener(() =>
                {
                    SoundPlayer.PlaySe("SD_TEACHER2");
                    bBack = true;
                });
            }

            m_questList.SetScrollEnable(true);
            m_questList.SetAllButtonInteractable(true);
            m_questList.SetOnSelectEvent((QuestButtonBase _selectedBtn) =>
            {
                selected = _selectedBtn;
            });
            // ChangeDifficulty ignores an empty tab, so in that case the previously shown tab
            // stays.
            m_questList.ChangeDifficulty(_defaultOpenTab);

            yield return new WaitWhile(() => (!bBack) && (selected == null));

            // After the wait, the back buttons lose all their listeners and the list is locked
            // until the next step, while the selection listener set above stays registered.
            for (int i = 0; i < m_buttonBack.Length; i++)
            {
                m_buttonBack[i].onClick.RemoveAllListeners();
            }
            m_questList.SetAllButtonInteractable(false);
            m_questList.SetScrollEnable(false);

            // Receives null when back ended the wait, and the chosen button otherwise; if both
            // happen before the check, the button is passed.
            _onSelect(selected);
        }

        /// <summary>
        /// 指定したクエストボタンを選択
        /// ルート表示用
        /// </summary>
        public void SelectQuestFromList(uint _questId)
        {
            m_questList.SelectQuest(_questId);
        }

        /// <summary>
        /// パーティ情報の更新
        /// </summary>
        public void UpdataPartyInfo()
        {
            //クエストの全ステータスチェック
            m_questList.CheckPower();

            // 確認メニュー側のステータス更新
            if (0 < m_departureConfirm.TransformStoryQuestPos.childCount)
            {
                // A child in the story-quest slot means CreateQuestConfirm has placed a button
                // there, so the menu's character info and that button's power check are refreshed.
                m_departureConfirm.SetCharacterInfo();

                //確認メニュー側のクエストボタンを取り出して戦闘力表記チェックを走らせる
                QuestButton button = m_departureConfirm.TransformStoryQuestPos.GetComponentInChildren<QuestButton>();
                button.CheckPower(m_departureConfirm.TotalPower);
            }
        }

        /// <summary>
        /// 編成サブシーンの起動
        /// </summary>
        /// <param name="_addSubScene"></param>
        public void SetOnEditPartyEvent(UnityAction _addSubScene)
        {
            // Replaces any earlier handler, so the edit button runs only the latest sub-scene
            // action.
            m_buttonPartyEdit.onClick.RemoveAllListeners();
            m_buttonPartyEdit.onClick.AddListener(_addSubScene);
        }

        /// <summary>
        /// チュートリアルでの報酬取得アイコン非表示
        /// </summary>
        public void patchTutorial()
        {
            m_questList.patchTutorial();
        }
    };
}
