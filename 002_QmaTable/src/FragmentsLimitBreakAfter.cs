/*
 * Shows a level cap on two text fields: either a base cap with an increase marked ▲, or a bare cap
 * with the increase cleared. The last cap given to either setter is kept, so ResetDisp can rewrite
 * the base text alone and leave the increase text as it was.
 */
using static ObjNullChecker;
using UnityEngine;
using TMPro;

/// <summary>
/// 限界突破コンポーネント
/// アタッチ場所：fragmentsLimitBreakAfter
/// </summary>
public class FragmentsLimitBreakAfter : MonoBehaviour
{
    [SerializeField, NotNull, Header("GameObjects")] private TextMeshProUGUI m_baseMaxLevelText;
    [SerializeField, NotNull] private TextMeshProUGUI m_upMaxLevelText;

    private uint m_baseMaxLevel;

    /// <summary>
    /// 上昇限界値情報をセットし、数値を表示します
    /// </summary>
    /// <param name="_baseLevel"></param>
    /// <param name="_afterLevel"></param>
    public void SetUpLimitBreakLevel(uint _baseLevel, uint _afterLevel)
    {
        m_baseMaxLevel = _baseLevel;
        // The difference is unsigned, so callers pass an after level no lower than the base; e.g.
        // 40 and 50 show 40 and ▲10.
        uint upLevel = _afterLevel - _baseLevel;

        m_baseMaxLevelText.text = _baseLevel.ToString();
        m_upMaxLevelText.text = "▲" + upLevel;
    }

    /// <summary>
    /// 現在のレベル上限値をセットします
    /// </summary>
    /// <param name="_maxLevel"></param>
    public void SetBaseMaxLevel(uint _maxLevel)
    {
        m_baseMaxLevel = _maxLevel;

        m_baseMaxLevelText.text = m_baseMaxLevel.ToString();
        m_upMaxLevelText.text   = string.Empty;
    }


    /// <summary>
    /// 限界値テキストをBaseMaxLevelの値でリセットします
    /// </summary>
    public void ResetDisp()
    {
        m_baseMaxLevelText.text = m_baseMaxLevel.ToString();
    }


	private void Start () {

	}


    private void Update () {

    }
}
