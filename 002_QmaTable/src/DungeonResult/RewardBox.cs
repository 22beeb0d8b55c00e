/*
 * One reward treasure box on the result screen. Awake creates a hidden ResultThumb child, and the
 * SetReward methods pass the reward data to it. PlayOpen or SetRewardNoBox then plays the open
 * animation, shows the thumb and builds its thumbnail from that data, so the setters must run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DungeonResult {
    public class RewardBox : MonoBehaviour {
        private bool m_playOpen = false;
        /// <summary>
        /// Created in Awake, so the setters work only once the box has been activated.
        /// </summary>
        private ResultThumb m_resultThumb = null;

        [SerializeField] [ObjNullChecker.NotNull][Header("GameObjects")] private Transform m_transformRewardParent = null;
        [SerializeField] [ObjNullChecker.NotNull] private Animator m_animatorEffect = null;
        [SerializeField] [ObjNullChecker.NotNull][Header("Assets")] private RewardPrefab m_prefabReward = null;
        [SerializeField] [ObjNullChecker.NotNull] private GameObject m_objBox = null;
        private QmaEnums.RewardRarity m_boxRarity;


        public void SetReward(QmaEnums.ItemCategory itemCategory, uint id) {
            m_resultThumb.setReward(itemCategory, id);
        }

        public void SetRewardNum(uint num) {
            m_resultThumb.setNum(num);
        }
        public void SetRewardExId(ulong ex_id) {
            m_resultThumb.setExId(ex_id);
        }

        public void SetRewardIsNew(bool is_new) {
            m_resultThumb.setIsNew(is_new);
        }

        public void SetRewardIsDirect(bool is_direct) {
            m_resultThumb.setIsDirect(is_direct);
        }

        public void SetRewardRewardExParam(RewardExParam exParam) {
            m_resultThumb.setRewardExParam(exParam);
        }

        public void SetRewardBoxRarity(QmaEnums.RewardRarity rarity) {
            m_boxRarity = rarity;

            string imagePath = null;
            // Iron uses the R icon and Magic the SR icon. Any other rarity leaves the box image as
            // it is.
            if (m_boxRarity == QmaEnums.RewardRarity.Iron) {
                imagePath = "SceneData/Common/texture/icon_treasure_R.png";
            } else if (m_boxRarity == QmaEnums.RewardRarity.Magic) {
                imagePath = "SceneData/Common/texture/icon_treasure_SR.png";
            }

            if (imagePath != null) {
                var boxImage = AbUtil.CreateResourceDefault<Sprite>(imagePath);
                if (boxImage != null) {
                    // The sprite goes to the first Image found under m_objBox.
                    var boxImageObj = m_objBox.GetComponentInChildren<Image>();
                    boxImageObj.sprite = boxImage;
                }
            } else {
                // レアリティが範囲外だった
            }
        }

        public void SetRewardNoBox() {
            // Marking the box as already opened makes later PlayOpen calls do nothing, so the box
            // shows its reward at once without the open sound.
            m_playOpen = true;
            
            m_animatorEffect.Play("tBox_open");
            m_resultThumb.gameObject.SetActive(true);
            m_resultThumb.makeThumb();
        }

        private void Awake() {
            var resultThumbObj = new GameObject("ResultThumb");
            resultThumbObj.transform.SetParent(m_transformRewardParent, false);
            resultThumbObj.SetActive(false);

            m_resultThumb = resultThumbObj.AddComponent<ResultThumb>();
            // The 0.65 scale is applied when makeThumb runs.
            m_resultThumb.setScale(0.65f); // サムネイルサイズ統一
        }

        public void SetScene(GameResult scene) {
            m_resultThumb.setScene(scene);
        }

        public void PlayOpen() {

            // PlayOpen itself does not set the flag, so calling it twice plays the sound and
            // rebuilds the thumbnail again.
            if (!m_playOpen) {


                SoundPlayer.PlaySe("SD_BOOTY");
                m_animatorEffect.Play("tBox_open");
                m_resultThumb.gameObject.SetActive(true);
                m_resultThumb.makeThumb();
            }
        }

        public bool isCallFragmentDetail() {
            // True only for a newly obtained fragments reward; RewardWindow uses this to decide
            // whether to wait for the fragment detail.
            if (m_resultThumb.getItemCategory() == QmaEnums.ItemCategory.Fragments && m_resultThumb.getIsNew() ) {
                return true;
            }
            return false;
        }

        public uint GetRewardId() {
            return m_resultThumb.getItemId();
        }

        public ulong GetRewardExId() {
            return m_resultThumb.getItemExId();
        }
    }
}
