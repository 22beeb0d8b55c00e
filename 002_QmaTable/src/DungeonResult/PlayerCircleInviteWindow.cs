/*
 * Fills the circle-invite window with one character panel per party member, rebuilding it from a
 * hidden template on each Init. For each member, Init picks an invite status, waits for the
 * panel's own setup coroutine, then records the panel so SetSkip can pass the skip flag on to
 * every panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class PlayerCircleInviteWindow : MonoBehaviour {
        [SerializeField] [ObjNullChecker.NotNull] private RectTransform m_transformCharaPanelRoot = null;
        [SerializeField] [ObjNullChecker.NotNull] private CircleInviteCharaPanel m_objSrcCircleInviteCharaPanel = null;

        private List<CircleInviteCharaPanel> m_charaPanels = new List<CircleInviteCharaPanel>();
        private bool m_bSkip = false;

        /// <summary>
        /// member and bAlterCom are indexed by the same position as charaDatas, so both need at
        /// least charaDatas.Count entries.
        /// </summary>
        public IEnumerator Init(uint userId_own, uint circleId_own, List<BattleMemberStatus> member, List<QmaCharacterInstanceData> charaDatas, bool[] bAlterCom) {
            m_bSkip = false;

            ClearAllCharaPanels();
            // Destroy takes effect at the end of the frame, so old panels may still be children
            // here. Clearing the list means SetSkip only reaches panels created by this call.
            m_charaPanels.Clear();

            for (int i = 0; i < charaDatas.Count; ++i) {
                var status = member[i];
                var charaData = charaDatas[i];
                GameObject obj = Instantiate(m_objSrcCircleInviteCharaPanel.gameObject);
                // Clones copy the template's inactive state set in Awake, so each one is switched
                // on before being parented.
                obj.SetActive(true);
                obj.transform.SetParent(m_transformCharaPanelRoot, false);

                var charaPanel = obj.GetComponent<CircleInviteCharaPanel>();
                {
                    var inviteStatus = CircleInviteCharaPanel.InviteStatus.NG_NOT_JOIN_CIRCLE;
                    // The checks run in priority order: having no circle (circleId_own 0) wins
                    // over being the own user, which wins over being a bot. Only a remaining human
                    // member gets OK.
                    if (circleId_own == 0) {
                        inviteStatus = CircleInviteCharaPanel.InviteStatus.NG_NOT_JOIN_CIRCLE;
                    } else if (status.idUser == userId_own) {
                        inviteStatus = CircleInviteCharaPanel.InviteStatus.NG_OWN;
                    } else if (bAlterCom[i]) {
                        inviteStatus = CircleInviteCharaPanel.InviteStatus.NG_BOT;
                    } else {
                        inviteStatus = CircleInviteCharaPanel.InviteStatus.OK;
                    }

                    // The own user's panel uses Init, while every other member's panel uses
                    // InitNoSerial and is also given that member's fragments.
                    if (status.idUser == userId_own) {
                        yield return charaPanel.Init(status.idUser, charaData, inviteStatus);
                    } else {
                        yield return charaPanel.InitNoSerial(status.idUser, charaData, status.fragments, inviteStatus);
                    }
                }
                m_charaPanels.Add(charaPanel);
            }
        }

        private void Awake() {
            m_objSrcCircleInviteCharaPanel.gameObject.SetActive(false);
        }

        public IEnumerator CoPlayExp() {
            List<Coroutine> coroutines = new List<Coroutine>();

            for (int i = 0; i < coroutines.Count; ++i) {
                yield return coroutines[i];
            }

            yield return null;
        }

        public void SetSkip(bool bSkip) {
            m_bSkip = bSkip;

            for (int i = 0; i < m_charaPanels.Count; ++i) {
                m_charaPanels[i].SetSkip(bSkip);
            }
        }

        private void ClearAllCharaPanels() {
            foreach (Transform transform in m_transformCharaPanelRoot) {
                // The template is skipped so it survives to be cloned again.
                if (m_objSrcCircleInviteCharaPanel.transform == transform) {
                    continue;
                }

                Destroy(transform.gameObject);
            }
        }
    }
}
