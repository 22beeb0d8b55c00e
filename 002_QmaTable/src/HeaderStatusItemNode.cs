/*
 * Animates one item-gain popup in the header. After GetItemInner sets its icon, counts and target
 * holder, Start glides the holder to this node over half a second on an ease-in-out curve and then
 * hides it. An animation event starts a 0.3-second count between the two numbers. Once the
 * header_item state finishes, the node destroys itself half a second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ヘッダーステータスアイテムノード
/// </summary>
public class HeaderStatusItemNode : MonoBehaviour
{

    private const float COUNT_DOWN_TIME = 0.3f;     // カウントダウン時間
    private const float TARGET_MOVE_TIME = 0.5f;      // ターゲット移動時間

    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("GameObjects")]
    private Image m_imageIcon;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Text m_textNum;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Animator m_animator;    // アニメーター

    private uint m_fromNum; // 開始数
    private uint m_toNum;   // 終了数

    private GameObject m_targetObject;  // ターゲットオブジェクト

    /// <summary>
    /// 画像をセットする
    /// </summary>
    /// <param name="sprite">スプライト</param>
    public void SetImage(Sprite sprite)
    {
        m_imageIcon.sprite = sprite;
    }

    public void SetTargetObject(GameObject targetObject)
    {
        m_targetObject = targetObject;
    }

    /// <summary>
    /// 数を設定する
    /// </summary>
    /// <param name="fromNum">開始数</param>
    /// <param name="toNum">終了数</param>
    public void SetNum(uint fromNum, uint toNum)
    {
        m_fromNum = fromNum;
        m_toNum = toNum;
        // The start value is shown at once, before the count animation begins.
        SetNumDisp(m_fromNum);
    }

    /// <summary>
    /// アニメーションイベント：カウントダウン開始
    /// </summary>
    public void AnimEventCountDownStart()
    {
        StartCoroutine(CoPlayCountDownNum());
    }

    // Use this for initialization
    void Start()
    {
        // GetItemInner sets the target right after instantiation, before Start runs; with no
        // target the move is skipped.
        StartCoroutine(CoPlayTargetMove());
    }

    // Update is called once per frame
    void Update()
    {
        // アニメーションが終了したら
        if (IsAnimEnd())
        {
            // Destroy is delayed by the move time, and Update keeps calling it each frame while
            // the finished state holds.
            Object.Destroy(gameObject, TARGET_MOVE_TIME);
        }
    }

    /// <summary>
    /// 数の表示
    /// </summary>
    /// <param name="num"></param>
    private void SetNumDisp(uint num)
    {
        // {0,3} pads the number on the left to three characters, so 5 becomes "✕   5".
        m_textNum.text = string.Format("✕ {0,3}", num);
    }

    /// <summary>
    /// ターゲット移動のコルーチン再生
    /// </summary>
    /// <returns>コルーチン</returns>
    public IEnumerator CoPlayTargetMove()
    {
        if (m_targetObject == null)
        {
            yield break;
        }

        float time = TARGET_MOVE_TIME;
        Vector3 startPosition = m_targetObject.transform.position;
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, TARGET_MOVE_TIME, 1);
        yield return Utils.CoWaitTime(time, (elapsedTime) =>
        {

            // Interpolates toward this node's current position, so the holder still arrives if the
            // node moves during the glide.
            m_targetObject.transform.position = startPosition + (transform.position - startPosition) * curve.Evaluate(elapsedTime);
        });

        m_targetObject.SetActive(false);
    }

    /// <summary>
    /// カウントダウンのコルーチン再生
    /// </summary>
    /// <returns>コルーチン</returns>
    public IEnumerator CoPlayCountDownNum()
    {
        float time = COUNT_DOWN_TIME;
        AnimationCurve curve = AnimationCurve.Linear(0, m_fromNum, time, m_toNum);
        yield return Utils.CoWaitTime(time, (elapsedTime) =>
        {
            // Curve values are truncated to uint before display.
            uint num = (uint)curve.Evaluate(elapsedTime);
            SetNumDisp(num);
        });

    }

    /// <summary>
    /// アニメーションが終了しているかを取得する
    /// </summary>
    /// <returns>true:終了、false:未終了</returns>
    private bool IsAnimEnd()
    {
        AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        // Finished means layer 0 is in the header_item state with normalized time at least 1; any
        // other state counts as not finished.
        if (!stateInfo.IsName("header_item"))
        {
            return false;
        }

        if (stateInfo.normalizedTime < 1.0f)
        {
            return false;
        }

        return true;
    }
}
