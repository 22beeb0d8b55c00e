/*
 * Lists reward boxes in a grid inside a scroll view and opens them in turn. Init removes earlier
 * boxes and locks scrolling, and AddRewardBox clones a hidden template box into the grid content.
 * CoPlayOpen opens every box in child order, pausing between boxes and for new-fragment details
 * unless skip is set, then unlocks scrolling.
 */
using System.Collections;
using System.Collections.Generic;
using ScrollRectExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class RewardWindow : MonoBehaviour {
        [SerializeField] [ObjNullChecker.NotNull][Header("GameObjects")] private TextMeshProUGUI m_textGetMagica = null;
        [SerializeField] [ObjNullChecker.NotNull] private ScrollRect m_scrollRewards = null;
        [SerializeField] [ObjNullChecker.NotNull] private GridLayoutGroup m_gridLayoutGroup = null;
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformScrollContent = null;
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformViewport = null;
        [SerializeField] [ObjNullChecker.NotNull] private AnimationCurve m_scrollCurve = null;
        [SerializeField] [ObjNullChecker.NotNull][Header("Assets")] private RewardBox m_objSrcRewardBox = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameResult m_scene = null;

        private bool m_bSkip = false;

        public bool interactive {
            set {
                // Sets only the vertical flag, not the movement type that SetScrollEnable also
                // changes.
                m_scrollRewards.vertical = value;
            }
        }

        public float elementWidth {
            // Cell size plus half the spacing: a 200-wide cell with 20 spacing gives 210.
            get { return m_gridLayoutGroup.cellSize.x + 0.5f * m_gridLayoutGroup.spacing.x; }
        }

        public float elementHeight {
            get { return m_gridLayoutGroup.cellSize.y + 0.5f * m_gridLayoutGroup.spacing.y; }
        }

        public void Init() {
            m_bSkip = false;

            // Every child except the template is destroyed, so AddRewardBox can still clone it.
            foreach (Transform transform in m_transformScrollContent) {
                if (transform == m_objSrcRewardBox.transform) {
                    continue;
                }

                Destroy(transform.gameObject);
            }

            SetScrollEnable(false);
        }

        public RewardBox AddRewardBox() {
            GameObject obj = Instantiate(m_objSrcRewardBox.gameObject);
            obj.SetActive(true);
            obj.transform.SetParent(m_transformScrollContent, false);
            return obj.GetComponent<RewardBox>();
        }

        public IEnumerator SetScrollToItemIdx(int idx) {
            var targetWorldPos = m_scrollRewards.content.position;
            // idx is a child index of the content and counts the template too. x and z stay as
            // they are, and y comes from that child's world position plus half of spacing.x. The
            // coroutine ends when the scroll does.
            targetWorldPos.y = m_transformScrollContent.transform.GetChild(idx).position.y + 0.5f * m_gridLayoutGroup.spacing.x;
            yield return StartCoroutine(m_scrollRewards.CoStartScroll(targetWorldPos, m_scrollCurve, null));
        }

        public IEnumerator CoPlayOpen() {
            SetScrollEnable(false);
            var rewardBoxes = GetRewards();

           

            for (int i = 0; i < rewardBoxes.Length; ++i) {

                rewardBoxes[i].PlayOpen();
                // m_bSkip is read at each box, so SetSkip(true) mid-loop opens the remaining boxes
                // with no waits and no fragment detail.
                if (!m_bSkip) {
                    yield return new WaitForSeconds(0.1f);

                   
                    if ( rewardBoxes[i].isCallFragmentDetail() ) {
                        // Waits for the scene's fragment detail coroutine to finish before opening
                        // the next box.
                        yield return m_scene.CallFragmentDetail(rewardBoxes[i].GetRewardId(), rewardBoxes[i].GetRewardExId() );
                    }
                    
                }

            }

            SetScrollEnable(true);
        }

        public void SetSkip(bool bSkip) {
            m_bSkip = bSkip;
        }

        public void SetMagica(uint magica) { 
        }

        public IEnumerator CoSetMagica(uint magicaFrom, uint magicaTo, float time) {
            yield return null;
        }

        /* --------------------------------{
			private
		 }-------------------------------- */

        // Use this for initialization
        void Start() {
            // The template is inactive, so GetRewards, which finds only active boxes, leaves it
            // out.
            m_objSrcRewardBox.gameObject.SetActive(false);
        }

        private RewardBox[] GetRewards() {
            return m_transformScrollContent.GetComponentsInChildren<RewardBox>();
        }

        private int GetColumnCount() {
            // Uses truncated division, so a 650-wide content with 210-wide elements gives 3
            // columns.
            return (int)(m_transformScrollContent.rect.width / elementWidth);
        }

        private void SetScrollEnable( bool bEnable ) {
            if ( bEnable ) {
                m_scrollRewards.vertical = true;
                m_scrollRewards.movementType = ScrollRect.MovementType.Elastic;
            } else {
                m_scrollRewards.vertical = false;
                // While locked, vertical scrolling is off and movement is Unrestricted, so content
                // is not clamped to the viewport bounds.
                m_scrollRewards.movementType = ScrollRect.MovementType.Unrestricted;
            }

        }
    }
}
