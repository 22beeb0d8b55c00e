/*
 * Controls how much of a RectMask2D shows by resizing this object's RectTransform along one axis
 * to fillAmount times the matching sizeDelta of a separate target rect. Setting either property
 * marks the component dirty and applies the change at once. Update reapplies only while dirty, so
 * the resize happens once per change.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RectMask2Dの表示割合制御
/// </summary>
[RequireComponent(typeof(RectMask2D))]
[ExecuteInEditMode]
public class RectMask2DFillAmount : MonoBehaviour {


    //変更されたかどうか
    bool m_isDirty = false;

    //マスク対象の領域
    [SerializeField]
    RectTransform m_targetRect = null;

    //表示開始の方向
    [SerializeField]
    FillMethod m_fillMethod = FillMethod.Horizontal;
    public FillMethod fillMethod { get { return m_fillMethod; } set { m_fillMethod = value; m_isDirty = true; UpdateFillAmount(); } }

    //表示割合
    [SerializeField]
    [Range(0f, 1f)]
    float m_fillAmount = 1f;
    /// <summary>
    /// Values are clamped to 0..1; with fill 0.25 and a target width of 400, the mask becomes 100
    /// wide.
    /// </summary>
    public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp(value, 0f, 1f); m_isDirty = true; UpdateFillAmount(); } }

    RectMask2D m_rectMask2D = null;
    public RectMask2D Mask { get { if (m_rectMask2D == null) { m_rectMask2D = GetComponent<RectMask2D>(); } return m_rectMask2D; } }

    public enum FillMethod {
        Horizontal = 0,
        Vertical = 1,
    }

    void Awake() {
        
    }

    /// <summary>
    /// インスペクターから呼ばれる
    /// </summary>
    void OnValidate() {
        // The target may not be this object or one of its descendants; such a choice is cleared.
        if (m_targetRect != null) {

            if (m_targetRect == this.transform as RectTransform) {
                m_targetRect = null;
            }else if (m_targetRect.IsChildOf(this.transform)){
                m_targetRect = null;
            }

        }

        //コンポーネント系の初期化が後なので。。
        m_isDirty = true;
    }
	
    void Update () {
        UpdateFillAmount();
	}


    /// <summary>
    /// マスク領域を更新
    /// </summary>
    void UpdateFillAmount() {
        //対象オブジェクトがない場合抜ける
        if (m_targetRect == null)
        {
            // Returning before the dirty flag is cleared keeps the change pending until a target
            // is set.
            return;
        }

        //変更されたかどうか
        if (m_isDirty == false)
        {
            return;
        }

        if (m_fillMethod == FillMethod.Horizontal)
        {
            //横
            Mask.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_fillAmount * m_targetRect.sizeDelta.x);
        }
        else
        {
            //縦
            Mask.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,  m_fillAmount * m_targetRect.sizeDelta.y);
        }

        m_isDirty = false;
    }



}
