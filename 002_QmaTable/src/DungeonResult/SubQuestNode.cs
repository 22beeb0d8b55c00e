/*
 * One sub-quest row with a title, a star and check mark for completion, and a reward thumbnail.
 * SetReward and SetComplete store state that Start and CoPlay use, so SetReward must run before
 * Start builds the thumbnail. CoPlay plays the achievement effect only when the row turns complete
 * during this result.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DungeonResult {
    public class SubQuestNode : MonoBehaviour {
        [SerializeField] [ObjNullChecker.NotNull][Header("GameObjects")] private TextMeshProUGUI m_textTitle = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_objStar = null;
        /// <summary>
        /// Optional; when set, Start spawns a copy as a child of the star.
        /// </summary>
        [SerializeField]                          private GameObject m_objStarEffect = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_thumb = null;
        [SerializeField] [ObjNullChecker.NotNull] private UnityEngine.UI.Image m_imageCheck = null;
        private bool m_bComplete = false;
        private bool m_bCompleteNow = false;

        private ResultThumb m_resultThumb = null;

        private QmaEnums.ItemCategory m_itemCategory;
        private uint m_id;
        private uint m_num;

        private bool m_playSe = true;

        public void SetTitle(string title) {
            m_textTitle.text = title;
        }

        public bool SetComplete(bool bComplete, bool bCompleteNow, bool isPlaySeAlready) {
            bool ret = false;
            m_bComplete = bComplete;
            m_bCompleteNow = bCompleteNow;

            // The star and check follow the previous completion state. A newly reached completion
            // shows its star later, in PlayComplete.
            m_objStar.SetActive(m_bComplete);
            m_imageCheck.gameObject.SetActive(m_bComplete);

            return ret;
        }

        public void SetReward(QmaEnums.ItemCategory itemCategory, uint id, uint num, ulong ex_id, bool is_new) {
            m_itemCategory = itemCategory;
            m_id = id;
            m_num = num;
        }

        // Use this for initialization
        void Start() {

            var resultThumbObj = new GameObject("ResultThumb");
            resultThumbObj.transform.SetParent(m_thumb.transform, false);
            resultThumbObj.SetActive(true);

            m_resultThumb = resultThumbObj.AddComponent<ResultThumb>();

            // Reads the values stored by SetReward, so SetReward calls made after Start do not
            // change the thumbnail.
            m_resultThumb.setReward(m_itemCategory, m_id);
            m_resultThumb.setNum(m_num);
            m_resultThumb.makeThumb();

            if (m_objStarEffect != null) {
                var effectInstance = GameObject.Instantiate(m_objStarEffect);
                effectInstance.transform.SetParent(m_objStar.transform, false);
                effectInstance.SetActive(true);
            }
        }

        public IEnumerator CoPlay() {

            if (isPlayComplete()) {
                PlayComplete();
            }
            yield return null;
        }

        void PlayComplete() {
            if (m_playSe) {
                // Plays only while m_playSe is true, which is its initial value.
                SoundPlayer.PlaySe("SD_RS_DAN_ACHIEVE1" );
            }
            

            m_objStar.SetActive(true);
        }

        public bool isPlayComplete() {
            // True only when bComplete is false and bCompleteNow is true. So (false, true) plays,
            // while (true, true) and (false, false) do not.
            if (m_bCompleteNow && m_bComplete != m_bCompleteNow) {
                return true;
            }

            return false;
        }
    }
}
