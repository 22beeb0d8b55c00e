/*
 * Creates a DialogNon from a prefab under this object and wraps the caller's close callback so the
 * dialog's object is destroyed after it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 返事不要タイプダイアログを作成するマネージャ
/// </summary>
public class DialogNonManager : SingletonBehaviour<DialogNonManager>
{
    /// <summary>ダイアログのテンプレートのプレハブ</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private DialogNon basePrefab;

    void Awake()
    {
    }

    /// <summary>
    /// ダイアログオブジェクトを作成する
    /// </summary>
    /// <param name="_message">メッセージテキスト</param>
    public void Create(string _message, UnityEngine.Events.UnityAction _close, string _buttonLabel = "")
    {
        DialogNon _obj = Instantiate(basePrefab, this.gameObject.transform);
        string _name = basePrefab.name;
        // Uses the prefab name so the clone has no "(Clone)" suffix.
        _obj.transform.name = _name;
        _obj.name = _name;
        _obj.InitializeDialog(_message, 
            () => {
                if (_close != null &&
                    _close.Target != null &&
                    !_close.Target.Equals(null))
                {
                    _close();
                }

                // Runs whether or not the caller's callback was invoked, so the dialog always goes
                // away when closed.
                DestroyObject(_obj.gameObject);
            },
            _buttonLabel);
    }
}
