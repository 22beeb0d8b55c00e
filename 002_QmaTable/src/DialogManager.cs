/*
 * Holds the Dialog prefab and clones it on request, parenting each clone under this object and
 * optionally moving it to another parent afterwards. The first manager to wake is kept as the
 * static Instance used by Dialog.Create.
 */
using UnityEngine;

/// <summary>
/// ダイアログのマネージャー
/// </summary>
public class DialogManager : MonoBehaviour
{
    /// <summary>アセット</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    [Header("Assets")]
    private Dialog m_prefabDialog;

    /// <summary>インスタンスです。</summary>
    private static DialogManager m_self = null;

    /// <summary>インスタンス</summary>
    public static DialogManager Instance { get { return m_self; } }

    /// <summary>
    /// Awake
    /// </summary>
    public void Awake()
    {
        // Later managers leave the first one in place while it is set.
        if (m_self == null)
        {
            m_self = this;
        }
    }

    /// <summary>
    /// 作成
    /// </summary>
    /// <returns>Dialog</returns>
    public Dialog Create()
    {
        // GameObjectをPrefabからInstantiateする
        // 親を設定
        var obj = Instantiate(m_prefabDialog.gameObject);
        obj.transform.SetParent(this.transform, false);

        return obj.GetComponent<Dialog>();
    }

    /// <summary>
    /// 作成
    /// </summary>
    /// <param name="parent">親</param>
    /// <returns>Dialog</returns>
    public Dialog Create(Transform parent)
    {
        var dlg = Create();
        dlg.transform.SetParent(parent, false);
        return dlg;
    }

    /// <summary>
    /// Finds every loaded Dialog and calls Exit on it, so each one is destroyed by its own
    /// coroutine after its own wait time rather than at once.
    /// </summary>
    public void DialogAllDelete()
    {
        Dialog[] allDialog = Resources.FindObjectsOfTypeAll<Dialog>();
        for (int i = 0; i < allDialog.Length; i++)
        {
            allDialog[i].Exit();
        }
    }
}
