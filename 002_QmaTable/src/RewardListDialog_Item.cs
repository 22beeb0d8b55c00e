/*
 * Shows one reward row: a thumbnail under the given position plus the name text.
 */
using QmaEnums;
using UnityEngine;
using UnityEngine.UI;

public class RewardListDialog_Item : MonoBehaviour {
    [SerializeField]
    GameObject pf_ItemThumbnail_;
    [SerializeField]
    Transform ts_ItemThumbnail_pos_;
    [SerializeField]
    Text text_item_;

    void Awake() {
    }

    public void SetParameter(ItemCategory categoryType, uint id, ulong exparam1, uint num, string name) {

        // The thumbnail is always built as not new and directly received.
        Thumbnail.Factory.CreateRewardThumbnail(ts_ItemThumbnail_pos_, categoryType, id, exparam1, num, false, true, null);

        text_item_.text = name;
    }
}
