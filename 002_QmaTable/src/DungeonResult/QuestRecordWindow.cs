/*
 * Fills the quest record window with a two-column table of battle statistics. When the result
 * holds more than one unison round, it also shows a paged panel listing each member's
 * correct-answer count for the current round. SetRecord writes the battle table and stores the
 * unison data. UpdateUnisonInfo redraws the unison panel from the stored page state; it is called
 * again by Start and by the left and right arrow handlers, which keep the page within 0 to
 * m_page_max - 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class QuestRecordWindow : MonoBehaviour {
        [SerializeField][ObjNullChecker.NotNull] private Transform m_transUnison;
        [SerializeField] [ObjNullChecker.NotNull] private TMPro.TextMeshProUGUI m_textBattleResult;
        [SerializeField] [ObjNullChecker.NotNull] private TMPro.TextMeshProUGUI m_textBattleResultDetail;
        [SerializeField] [ObjNullChecker.NotNull] private TMPro.TextMeshProUGUI m_textUnisonResult;
        [SerializeField] [ObjNullChecker.NotNull] private TMPro.TextMeshProUGUI m_textUnisonResultDetail;
        [SerializeField] [ObjNullChecker.NotNull] private TMPro.TextMeshProUGUI m_textUnisonResultRound;
        [SerializeField] [ObjNullChecker.NotNull] private Text m_textUnisonPage;
        [SerializeField] [ObjNullChecker.NotNull] private Button m_textUnisonLeft;
        [SerializeField] [ObjNullChecker.NotNull] private Button m_textUnisonRight;
        [SerializeField] [ObjNullChecker.NotNull] private Image m_ImageUnisonTitle;
        /// <summary>
        /// m_page is the zero-based round being shown. m_page_max is the round count, or 0 when
        /// there is no unison data.
        /// </summary>
        private int m_page;
        private int m_page_max;
        private bool m_isUnison;
        private List<UnisonQuizResult> m_unisonResult;
        private List<BattleMemberStatus> m_member;
        private void Start() {
            UpdateUnisonInfo();
        }

        public void Init() {
            m_textUnisonPage.text = string.Empty;
        }

        public void SetRecord(GamePlaySceneOutput gameResult) {

            // Labels go to one text and values to the other. Both are joined with the same
            // newlines, so line N of each column belongs together.
            var battleDatas = new Dictionary<string, string>();
            battleDatas.Add("回答数", (gameResult.countCorrect + gameResult.countWrong).ToString());
            battleDatas.Add("正答数", gameResult.countCorrect.ToString());
            battleDatas.Add("誤当数", gameResult.countWrong.ToString());
            battleDatas.Add("連続正解数", gameResult.countChainCorrect.ToString());

            // Milliseconds become seconds rounded to two places, so 4567 gives 4.57.
            var avgAnswerTime = System.Math.Round(gameResult.msecTotalAnswerTime / 1000.0, 2);
            battleDatas.Add("平均回答時間", avgAnswerTime.ToString() + "秒");
            battleDatas.Add("与ダメージ", gameResult.totalDamage.ToString());
            battleDatas.Add("必殺技使用回数", gameResult.countSpecialSkill.ToString());
            
            m_textBattleResult.text = string.Empty;
            m_textBattleResultDetail.text = string.Empty;
            
            var i = 0;
            foreach (var data in battleDatas) {
                if (i != 0) {
                    m_textBattleResult.text += "\n";
                    m_textBattleResultDetail.text += "\n";
                }

                m_textBattleResult.text += data.Key;
                m_textBattleResultDetail.text += data.Value;
                ++i;
            }

            SetUnisonRecord(gameResult.unisonResult, gameResult.member);
        }
        void SetUnisonRecord(List<UnisonQuizResult> unisonResult, List<BattleMemberStatus> member) {
            // A single round counts as no unison data, so the panel only appears for two or more
            // rounds. A null result list or member list clears all unison state.
            if (unisonResult != null && member != null && unisonResult.Count > 1) {
                m_unisonResult = unisonResult;
                m_member = member;
                m_isUnison = true;
                m_page = 0;
                m_page_max = unisonResult.Count;

                
            }
            else {
                m_unisonResult = null;
                m_member = null;
                m_isUnison = false;
                m_page = 0;
                m_page_max = 0;
            }
            UpdateUnisonInfo();
        }

        void UpdateUnisonInfo() {
            if ( m_isUnison ) {
                m_transUnison.gameObject.SetActive(true);
                m_textUnisonResult.text = string.Empty;
                m_textUnisonResultDetail.text = string.Empty;
                if ( m_unisonResult != null ) {
                    // The round label uses m_page + 1, so page 0 shows as round 1.
                    m_textUnisonResultRound.text = string.Format("第{0}戦", m_page+1);
                    var idx = 0;
                    // countCorrect entries are paired with m_member by position, so m_member needs
                    // at least as many entries as the round's countCorrect, or the index throws.
                    foreach ( var result in m_unisonResult[m_page].countCorrect ) {
                        if ( idx != 0 ) {
                            m_textUnisonResult.text += "\n";
                            m_textUnisonResultDetail.text += "\n";
                        }
                        m_textUnisonResult.text += string.Format("{0}", m_member[idx].name);
                        m_textUnisonResultDetail.text += string.Format("{0}問正解", result);
                        ++idx;
                    }
                }

                // ページ辺りを更新
                m_textUnisonPage.text = string.Empty;
                // One dot per round, filled for the current page: with 3 rounds on page 1 the text
                // is "○ ● ○".
                for ( int i = 0; i < m_page_max; i++ ) {
                    if ( i != 0 ) {
                        m_textUnisonPage.text += " ";
                    }
                    if ( i == m_page ) {
                        m_textUnisonPage.text += "●";
                    }
                    else {
                        m_textUnisonPage.text += "○";
                    }
                }

                // 矢印表示
                if ( m_page_max <= 1 ) {
                    m_textUnisonLeft.gameObject.SetActive(false);
                    m_textUnisonRight.gameObject.SetActive(false);
                }
                // The first page shows only the right arrow, the last page only the left, and any
                // page in between shows both.
                if (m_page == 0) {
                    m_textUnisonLeft.gameObject.SetActive(false);
                    m_textUnisonRight.gameObject.SetActive(true);
                    
                    
                }
                else if (m_page == (m_page_max - 1)) {
                    m_textUnisonLeft.gameObject.SetActive(true);
                    m_textUnisonRight.gameObject.SetActive(false);
                    

                }
                else {
                    m_textUnisonLeft.gameObject.SetActive(true);
                    m_textUnisonRight.gameObject.SetActive(true);
                    
                }

                

                m_ImageUnisonTitle.gameObject.SetActive(true);
                m_textUnisonResult.gameObject.SetActive(true);
            }
            else {
                // Without unison data the whole panel is hidden, which is also what Start shows
                // before SetRecord runs.
                m_transUnison.gameObject.SetActive(false);
            }
            
        }

        public IEnumerator CoPlay() {
            yield return null;
        }

        public void UnisonPushLeft() {
            // The page moves and the touch sound plays only when there is a page to move to. The
            // panel is redrawn either way.
            if (m_page > 0) {
                m_page--;
                SoundPlayer.PlaySe("SD_TOUCH");
            }
            UpdateUnisonInfo();
        }
        public void UnisonPushRight() {
            // The page stops at the last one, m_page_max - 1.
            if (m_page < m_page_max-1) {
                m_page++;
                SoundPlayer.PlaySe("SD_TOUCH");
            }
            UpdateUnisonInfo();
        }

        public void UpdateCompleted() {
        }
    }
}
