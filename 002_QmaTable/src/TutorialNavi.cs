using QScript.Function.ADV;
using UnityEngine;
using UnityEngine.UI;

//*********************************************************************************
/// <summary>
/// チュートリアルナビ.
/// </summary>
//*********************************************************************************
public class TutorialNavi : MonoBehaviour
{
    //=========================================================================
    //=========================================================================
    // prefabからセットする
    [SerializeField] private Canvas m_canvas = null;

    [SerializeField] private Animator m_animator = null;

    [SerializeField] private StoryMessageBox m_messageBox = null;
    
    [SerializeField] private Transform m_transformMetisParent = null;

    [SerializeField] private GameObject m_objMessageZabuton = null;

    [SerializeField] private GameObject m_objPopup = null;

    [SerializeField] private Image m_imagePopup = null;

    [SerializeField]
    [Header("Prefab")]
    private GameObject m_prefabMetis = null;

    private MetisModel m_metisModelCtrl = null;


    //-------------------------------------------------------------------------
    /// <summary>
    /// 初期化処理
    /// </summary>
    //-------------------------------------------------------------------------
    public void Initialize()
    {
        // Initialize may be called again; any previously created model is destroyed first so only
        // one instance lives under the parent.
        Destroy();

        var metis = Instantiate(m_prefabMetis);
        // worldPositionStays is false so the model takes the parent's local layout instead of
        // keeping its prefab world position.
        metis.transform.SetParent(m_transformMetisParent, false);
        m_metisModelCtrl = metis.GetComponent<MetisModel>();
        // Layer is made to follow the parent after parenting, so the model renders with this
        // canvas's camera.
        m_metisModelCtrl.SetLayerFollowParent();
        m_metisModelCtrl.SetVisible(false);
            
        // Called again after the message box is initialized, so the popup is hidden whatever the
        // initialization did.
        SetEnablePopupImage(false);
        m_messageBox.Initialize();
        SetMessageBoxVisible(false);
        SetEnablePopupImage(false);
        SetEnable(true);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// 終了処理
    /// </summary>
    //-------------------------------------------------------------------------
    public void Destroy()
    {
        // Guards the first Initialize, when no model has been created yet.
        if(m_metisModelCtrl != null)
        {
            m_metisModelCtrl.Destroy();
        }
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// アクティブ設定
    /// </summary>
    //-------------------------------------------------------------------------
    public void SetEnable(bool _enable)
    {
        m_canvas.enabled = _enable;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メティスの動作設定
    /// </summary>
    /// <param name="_visible"></param>
    //-------------------------------------------------------------------------
    public void SetMetisVisible(bool _visible)
    {
        m_metisModelCtrl.SetVisible(_visible);
    }

    public void SetMetisMotion(string _tirigger, MetisModel.Face _face = MetisModel.Face.None)
    {
        m_metisModelCtrl.PlayMotion(_tirigger, _face);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メッセージボックスの表示設定
    /// </summary>
    /// <param name="_visible"></param>
    //-------------------------------------------------------------------------
    public void SetMessageBoxVisible(bool _visible)
    {
        m_messageBox.SetVisible(_visible);
        // The message box and its backing object are always shown and hidden together.
        m_objMessageZabuton.SetActive(_visible);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メッセージボックスの指表示設定
    /// </summary>
    /// <param name="_visible"></param>
    //-------------------------------------------------------------------------
    public void SetMessageBoxFingerVisible(bool _visible)
    {
        m_messageBox.SetFingerVisible(_visible);
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メッセージボックスの吹き出しとメッセージ設定
    /// </summary>
    /// <param name="_baloonTYpe"></param>
    /// <param name="_message"></param>
    //-------------------------------------------------------------------------
    public void PlayMessage(BaloonType _baloonTYpe, TextSize _textSize, string _message)
    {
        // Text size and balloon are set before the message so the text is laid out with the new
        // size.
        SetMessageBoxVisible(true);

        m_messageBox.SetTextSize(_textSize);
        m_messageBox.PlayBaloon(_baloonTYpe, false);
        m_messageBox.SetMessage(_message);
        m_messageBox.PlayMessage();
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メッセージメッセージボックスのメッセージ試聴完了判定
    /// </summary>
    //-------------------------------------------------------------------------
    public bool IsEndMessage()
    {
        return m_messageBox.IsEndMessage();
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// メッセージメッセージボックスのメッセージスキップ処理
    /// </summary>
    //-------------------------------------------------------------------------
    public void SkipMessage()
    {
        m_messageBox.SkipMessage();
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// ガイド表示場所の設定
    /// </summary>
    /// <param name="_dispPos"></param>
    //-------------------------------------------------------------------------
    public void SetDispPos(DispPos _dispPos)
    {
        switch(_dispPos)
        {
        case DispPos.Bottom: m_animator.SetTrigger("bottom"); break;
        case DispPos.Center: m_animator.SetTrigger("center"); break;
        case DispPos.Top:    m_animator.SetTrigger("top");    break;
        // Any other value leaves the current position unchanged.
        default: break;
        }
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// ポップアップ画像の設定
    /// </summary>
    /// <param name="sprite"></param>
    //-------------------------------------------------------------------------
    public void SetPopupImage(Sprite sprite)
    {
        m_imagePopup.sprite = sprite;
    }

    //-------------------------------------------------------------------------
    /// <summary>
    /// ポップアップ画像有効の設定
    /// </summary>
    /// <param name="enable"></param>
    //-------------------------------------------------------------------------
    public void SetEnablePopupImage(bool enable)
    {
        m_objPopup.SetActive(enable);
    }

    public enum DispPos
    {
        Top,
        Center,
        Bottom,
    }
}
