/*
 * Shows the row of treasure boxes at the bottom of the screen. Each reward rarity added gets a
 * prefab instance under treasureParent. The rarity and the instance go into parallel lists, so
 * index i of each refers to the same box. Awake must create the lists before Init or AddItem is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 画面下部に設置されているフッター部分
/// </summary>
public class GameFooter : MonoBehaviour
{
    #region 定数
    private readonly string PrefabPath = "SceneData/GamePlay/tresure_icon/";
    private readonly List<string> PrefabName = new List<string>()
    {
        "treasure_N.prefab",
        "treasure_R.prefab",
        "treasure_SR.prefab"
    };
    #endregion

    #region シリアライズ変数
    /// <summary>  宝箱の親オブジェクト  </summary>
    [SerializeField]
    private RectTransform treasureParent = null;
    /// <summary>  宝箱のゴールポジション  </summary>
    [SerializeField]
    private RectTransform treasureTargetPos = null;
    #endregion

    #region プロパティ
    /// <summary>  報酬情報  </summary>
    private List<QmaEnums.RewardRarity> rewardList { get; set; }
    /// <summary>  報酬　オブジェクトリスト  </summary>
    private List<GameObject> treasureBoxList { get; set; }
    #endregion

    #region unityイベント
    private void Awake()
    {
        rewardList = new List<QmaEnums.RewardRarity>();
        treasureBoxList = new List<GameObject>();
    }
    #endregion

    #region メソッド
    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="_list"></param>
    public void Init(List<QmaEnums.RewardRarity> _list)
    {
        // Appends to any boxes already present; earlier boxes are not cleared.
        AddItem(_list);
    }
    /// <summary>
    /// 宝箱を一つ増やす
    /// </summary>
    /// <param name="_type"></param>
    public void AddItem(QmaEnums.RewardRarity _type)
    {
        // The rarity value minus one indexes PrefabName, so 1 loads treasure_N and 3 loads
        // treasure_SR; any value outside 1 to 3 throws.
        var name = PrefabPath + PrefabName[(int)_type - 1];
        GameObject obj = AbUtil.CreateResourceDefault<GameObject>(name);
        GameObject treasureBox = Object.Instantiate<GameObject>(obj, treasureParent);
        treasureBox.transform.localPosition = Vector3.zero;
        rewardList.Add(_type);
        treasureBoxList.Add(treasureBox);
        // Keeps the goal marker last among its siblings after every new box.
        treasureTargetPos.SetAsLastSibling();
    }
    /// <summary>
    /// 宝箱のリストを渡して一気に増やす
    /// </summary>
    /// <param name="_list"></param>
    public void AddItem(List<QmaEnums.RewardRarity> _list)
    {
        for(int i = 0; i < _list.Count; i++)
        {
            AddItem(_list[i]);
        }
    }
    /// <summary>
    /// 現在の宝箱リストを返す
    /// </summary>
    /// <returns></returns>
    public List<QmaEnums.RewardRarity> GetRewardList()
    {
        // Returns the live list rather than a copy, so changes made by the caller change this
        // footer's record.
        return rewardList;
    }
    /// <summary>
    /// 宝箱を増やす演出を行う
    /// </summary>
    public void PlayTreasureGetAnim()
    {
        if(treasureBoxList.Count <= 0)
        {
            return;
        }
        // Only the most recently added box animates, restarted from the first frame on layer 0; an
        // empty footer returns without doing anything.
        var anim = treasureBoxList[treasureBoxList.Count - 1].GetComponent<Animator>();
        anim.Play("treasure_get",0,0);
    }
    #endregion
}
