/*
 * Exposes a dropdown list's parts through read-only properties so other code can fill and drive
 * the list: the scroll view, the content container, the node template, the animator, the close
 * button and the title. It also reports how long the closing animation lasts, read from the
 * animator's controller, so a caller can wait that long before acting.
 */
using UnityEngine;
using UnityEngine.UI;

//====================================================
/// <summary>
/// ドロップダウンリスト
/// </summary>
//====================================================
public class DropdownList : MonoBehaviour
{
    //====================================================
    // header =ソースコード上から割当
    //====================================================
    // スクロール
    [SerializeField, ObjNullChecker.NotNull]
    [Header("GameObject")]
    private GameObject scrollView;

    // スクロールの要素を格納
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject content;

    // ノードベース
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject nodeBase;

    // アニメーター
    [SerializeField, ObjNullChecker.NotNull]
    private Animator animator;

    // 閉じるボタン
    [SerializeField, ObjNullChecker.NotNull]
    private Button closeButton;

    /// <summary>
    /// The label shown as the list's title.
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull]
    private Text title;

    // スクロールビューゲッター
    public GameObject ScrollView
    {
        get
        {
            return scrollView;
        }
    }

    // コンテントゲッター
    public GameObject Content
    {
        get
        {
            return content;
        }
    }

    // ノードベース
    public GameObject NodeBase
    {
        get
        {
            return nodeBase;
        }
    }

    //アニメーター
    public Animator Animator
    {
        get
        {
            return animator;
        }
    }


    // 閉じるボタン
    public Button CloseButton
    {
        get
        {
            return closeButton;
        }
    }

    // タイトル
    public Text Title
    {
        get
        {
            return title;
        }
    }

    //====================================================
    /// <summary>
    /// コンストラクタ
    /// </summary>
    //====================================================
    public DropdownList()
    {

    }

    //====================================================
    /// <summary>
    /// 起動時
    /// </summary>
    //====================================================
    private void Awake()
    {
       
    }

    /// <summary>
    /// 閉じるときのアニマーションの時間
    /// </summary>
    public float GetOutTime()
    {
        // Stays 0 when the controller has no clip named DropDownList_out.
        float outTime = 0.0f;
        RuntimeAnimatorController rController = animator.runtimeAnimatorController;

        // Scans the controller's clips by name and takes the length in seconds of the first match,
        // so a 0.25 s clip gives 0.25.
        for (int i = 0; i < rController.animationClips.Length; ++i)
        {
            if (rController.animationClips[i].name == "DropDownList_out")
            {
                outTime = rController.animationClips[i].length;
                break;
            }
        }

        return outTime;
    }
}
