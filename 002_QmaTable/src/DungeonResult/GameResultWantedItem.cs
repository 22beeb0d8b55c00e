/*
 * Shows one wanted-target row: a title built from the enemy name and the target count, a
 * "(now/max)" progress text, and a completion marker whose active state is the complete flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class GameResultWantedItem : MonoBehaviour {
        [SerializeField] [ObjNullChecker.NotNull] private Text m_textTitle = null;
        [SerializeField] [ObjNullChecker.NotNull] private Text m_textNum = null;

        private int m_numNow = 0;
        public int numNow {
            set {
                m_numNow = value;
                SetGaugeNum(m_numNow, m_numMax);
            }
        }
        private int m_numMax = 0;
        public int numMax {
            set {
                m_numMax = value;
                SetGaugeNum(m_numNow, m_numMax);
            }
        }
        /// <summary>
        /// The title reads m_numMax when this is assigned, so numMax must be set before enemyName.
        /// Assigning numMax afterwards does not refresh the title.
        /// </summary>
        public string enemyName {
            set {
                m_textTitle.text = string.Format("{0}を{1, 2}体倒す", value, m_numMax);
            }
        }

        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_objComplete;
        public bool complete {
            get { return m_objComplete.activeSelf; }
            set { m_objComplete.SetActive(value); }
        }

        // Use this for initialization
        private void Awake() {
            enemyName = "ターゲット";
            complete = false;
        }

        public void SetGaugeNum(int now, int max) {
            // Each number is right-aligned in two characters, so now 3 and max 10 give "( 3/10)".
            m_textNum.text = string.Format("({0, 2}/{1, 2})", now, max);
        }
    }
}
