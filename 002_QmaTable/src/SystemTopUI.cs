/*
 * Keeps one system bar canvas as a static instance and lets other code attach UI to it while the
 * header status stays the last child.
 */
using UnityEngine;

/// <summary>
/// システムバー描画専用クラス
/// ※GameObjectの有効、無効は他から行えない
///   ポップアップ発生で表示・非表示が切り替わる場合、
///   各ページにおいて、OnEnable/OnDisableを引っ掛ける必要がある
/// </summary>
public class SystemTopUI : SceneFlowBase
{
    /// <summary>
    /// Does nothing until an instance exists. Each added transform goes under the canvas, and the
    /// header status is then moved to the last sibling so it stays after anything added.
    /// </summary>
    static public void Add(Transform transform)
    {
        if (null == Instance)
        {
            return;
        }

        transform.SetParent(Instance.m_canvas.transform, false);

        Instance.m_headerStatus.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Rootになるキャンバス
    /// 場所は自分のGameObjectと一緒
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull()]
    private Canvas m_canvas;

    /// <summary>
    /// ステイタス
    /// </summary>
    [SerializeField, ObjNullChecker.NotNull()]
    private HeaderStatus m_headerStatus;

    static private SystemTopUI Instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Only the first instance to wake is kept; later instances do not replace it.
    /// </summary>
    private void Awake()
    {
        if (null != m_instance)
        {
            return;
        }

        m_instance = this;
    }

    static private SystemTopUI m_instance = null;
}
