/*
 * A list dialog of rewards. Create loads the prefab from its resource path and instantiates it
 * under the given parent. It fills the content with one cloned item row per array entry, removes
 * the template row and returns the object hidden. DialogOpen shows it with the in trigger, and the
 * close button plays the out trigger and destroys the object once that animation finishes.
 */
using QmaEnums;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 報酬一覧ダイアログ
/// </summary>
public class RewardListDialog : MonoBehaviour {
    /// <summary> リソースパス </summary>
    private const string PrefabEquipPath = "SceneData/MyPage/RewardListDialog.prefab";
    public struct T_RewardDialogList {
        public ItemCategory categoryType_;
        public uint id_;
        public ulong exparam1_;
        public uint num_;
    }
    public Button btn_Close_;
    [SerializeField]
    GameObject go_Item_;
    [SerializeField]
    Transform ts_Content_;
    /// <summary> ダイアログ出し入れるアニメーター </summary>
    [SerializeField]
    Animator myAnimator_;

    void Awake() {
    }


    /// <summary>
    /// 生成関数
    /// Instantiateと違い生成後にDialogを開くにはDialogOpen()を呼ぶ必要が有る
    /// </summary>
    /// <param name="parent">親Transform</param>
    /// <param name="arr">報酬リスト</param>
    /// <returns>生成されたスクリプト</returns>
    public static RewardListDialog Create(Transform parent, T_RewardDialogList[] arr) {
        //プレハブロード
        GameObject prefabObject = AbUtil.CreateResourceDefault<GameObject>(PrefabEquipPath);

        //プレハブからのオブジェクト生成
        var obj = Instantiate(prefabObject, parent, false) as GameObject;

        //スクリプト生成
        RewardListDialog cmp = obj.GetComponent<RewardListDialog>();

        //閉じるボタンに押された時の処理指定
        cmp.btn_Close_.onClick.AddListener(cmp.DialogClose);

        // An empty array still yields a dialog, with no rows.
        for ( int i=0;i< arr.Length;i++ ) {
            GameObject item = Instantiate(cmp.go_Item_,cmp.ts_Content_,false);
            RewardListDialog_Item component = item.GetComponent<RewardListDialog_Item>();
            var rewardData = arr[i];
            component.SetParameter(rewardData.categoryType_,rewardData.id_,rewardData.exparam1_, rewardData.num_, RewardUtils.GetRewardName(rewardData.categoryType_, rewardData.id_));
        }
        // The template row is destroyed after cloning so it does not appear as an extra entry.
        Destroy(cmp.go_Item_.gameObject);
        obj.SetActive(false);
        return cmp;
    }

    /// <summary>
    /// ダイアログを開く関数
    /// 親の設定が出来ていない状態で呼ばないこと!
    /// </summary>
    public void DialogOpen() {

        gameObject.SetActive(true);
        myAnimator_.SetTrigger("in");
    }

    /// <summary>
    /// ダイアログを閉じる関数
    /// </summary>
    void DialogClose() {
        StartCoroutine(co_dialog_close());
    }

    IEnumerator co_dialog_close() {
        myAnimator_.SetTrigger("out");
        // Waiting one frame lets the animator act on the out trigger before normalizedTime is read
        // on layer 0.
        yield return null;
        yield return new WaitWhile(() => myAnimator_.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
        Destroy(gameObject);
    }
}
