/*
 * Shows a half-transparent "limit break N required" label on a reward panel whose level is at or
 * above the current max level, and records whether the label is shown. Update copies the inspector
 * value sample_float into the text alpha whenever it changes.
 */
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 限界突破できる、、、、の文字が出来上がるプレハブに載せるクラス
/// </summary>
public class FragmentsDetailsRewardLimitedPanel : MonoBehaviour
{
    public bool LimitedTextEnable
    {
        set { m_limitedDispText.gameObject.SetActive(value); }
    }

    //限界突破数を見せる
    public uint LimitedText
    {
        set
        {
            m_limitedDispText.text = "限界突破" + value + "が必要";
        }
    }

    [SerializeField]
    [NotNull]
    [Header("GameObjects")]
    //リワードでないときに出てくる、限界突破を促すテキスト
    private TMPro.TextMeshProUGUI m_limitedDispText;
    [Range(0, 1)]
    public float sample_float;
    private float m_alfaCount;
    private bool m_bDispLimitBreak = true;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(m_alfaCount != sample_float)
        {
            m_alfaCount = sample_float;
            m_limitedDispText.color = new Color(m_limitedDispText.color.r, m_limitedDispText.color.g, m_limitedDispText.color.b, m_alfaCount);

        }
    }

    //リミテッドウィンドウの作成
    public void CreateRewardLimitedPanel(uint _limitedCount, uint _nowMaxLevel ,uint _limitedLevel)
    {
        // A level at or above the current max shows the label asking for one more limit break than
        // _limitedCount, so 1 gives 2, and IsDispLimitBreak then returns true.
        if(_nowMaxLevel <= _limitedLevel)
        {
            LimitedText = _limitedCount + 1;
            LimitedTextEnable = true;
            if (_nowMaxLevel <= _limitedLevel)
            {
                m_bDispLimitBreak = true;
            }
            else
            {
                m_bDispLimitBreak = false;
            }

            // Alpha is set to half, and m_alfaCount is synced so Update does not apply it again.
            sample_float = 0.5f;
            m_alfaCount = sample_float;
            m_limitedDispText.color = new Color(m_limitedDispText.color.r, m_limitedDispText.color.g, m_limitedDispText.color.b, m_alfaCount);
            
        }
        else
        {
            m_bDispLimitBreak = false;
            LimitedTextEnable = false;
        }
    }

    public bool IsDispLimitBreak()
    {
        return m_bDispLimitBreak;
    }
}
