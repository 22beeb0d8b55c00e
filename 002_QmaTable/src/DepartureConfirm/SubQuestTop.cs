/*
 * Builds the departure-confirm list of dungeon sub-missions. AddMission clones a node prefab under
 * a container and fills it with the mission's clear state, title and first reward, and
 * FinalizeMission removes one node from that container.
 */
using UnityEngine;
using QmaEnums;
using UnityEngine.UI;

namespace DepartureConfirm
{
    public class SubQuestTop : MonoBehaviour
    {
        [SerializeField]
        private Transform m_transformNodeMissionPos;

        [SerializeField]
        GameObject m_objNodeMission;


        public void AddMission(QmaDungeonMissionInstanceData _data)
        {
            GameObject node = GameObject.Instantiate(m_objNodeMission);
            node.transform.SetParent(m_transformNodeMissionPos, false);
            DungeonResult.SubQuestNode spNode = node.GetComponent<DungeonResult.SubQuestNode>();
            spNode.SetComplete(_data.Clear, false, false);
            spNode.SetTitle(_data.Title);
            // Only the first reward entry is shown; a mission with an empty reward list leaves the
            // node's reward untouched.
            if (0 < _data.RewardDetailList.Count)
            {
                spNode.SetReward(_data.RewardDetailList[0].category_type, _data.RewardDetailList[0].category_id, _data.RewardDetailList[0].num, _data.RewardDetailList[0].exparam1, false);
            }
        }

        public void FinalizeMission()
        {
            // Each call removes only the first child, and Destroy takes effect at the end of the
            // frame, so childCount does not drop at once.
            if (0 < m_transformNodeMissionPos.childCount)
            {
                Transform cTransform = m_transformNodeMissionPos.transform.GetChild(0);
                Destroy(cTransform.gameObject);
            }
        }
    }
}
