/*
 * Builds two lists of wanted-target rows, single and multi, by cloning a hidden template row into
 * one shared root. Each clone is placed right after its section label. Callers fill in each
 * returned row and then call UpdateCompleted, which turns on a section's completion marker only
 * when every row in that section is complete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class GameResultWantedWindow : MonoBehaviour {
        [SerializeField] [ObjNullChecker.NotNull] private GameResultWantedItem m_objSrcSpecialTask = null;
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformTaskRoot = null;
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformTaskForSingleLabel = null;
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformTaskForMultiLabel = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_objCompleteSingle = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_objCompleteMulti = null;

        private List<GameResultWantedItem> m_singleSpecialTasks = new List<GameResultWantedItem>();
        private List<GameResultWantedItem> m_multiSpecialTasks = new List<GameResultWantedItem>();

        // Use this for initialization
        private void Start() {
            m_objCompleteSingle.SetActive(false);
            m_objCompleteMulti.SetActive(false);
            // The template stays in the hierarchy but hidden. Each clone is switched on in
            // AddSingleTask or AddMultiTask because Instantiate copies this inactive state.
            m_objSrcSpecialTask.gameObject.SetActive(false);
        }

        public GameResultWantedItem AddSingleTask() {
            GameObject obj = Instantiate(m_objSrcSpecialTask.gameObject);
            obj.SetActive(true);
            obj.transform.SetParent(m_transformTaskRoot, false);
            // Each new row goes directly below the label, so later rows appear above earlier ones.
            // With the label at index 2, the first row lands at 3, and the second also lands at 3
            // and pushes the first to 4.
            obj.transform.SetSiblingIndex(m_transformTaskForSingleLabel.GetSiblingIndex() + 1);

            GameResultWantedItem specialTask = obj.GetComponent<GameResultWantedItem>();
            m_singleSpecialTasks.Add(specialTask);

            return specialTask;
        }

        public GameResultWantedItem AddMultiTask() {
            GameObject obj = Instantiate(m_objSrcSpecialTask.gameObject);
            obj.SetActive(true);
            obj.transform.SetParent(m_transformTaskRoot, false);
            obj.transform.SetSiblingIndex(m_transformTaskForMultiLabel.GetSiblingIndex() + 1);

            GameResultWantedItem specialTask = obj.GetComponent<GameResultWantedItem>();
            m_multiSpecialTasks.Add(specialTask);

            return specialTask;
        }

        public void UpdateCompleted() {
            // An empty list leaves allComplete true, so a section with no rows still shows its
            // marker.
            var allComplete = true;
            foreach (var task in m_singleSpecialTasks) {
                if (!task.complete) {
                    allComplete = false;
                    break;
                }
            }

            m_objCompleteSingle.SetActive(allComplete);

            allComplete = true;
            foreach (var task in m_multiSpecialTasks) {
                if (!task.complete) {
                    allComplete = false;
                    break;
                }
            }

            m_objCompleteMulti.SetActive(allComplete);
        }
    }
}
