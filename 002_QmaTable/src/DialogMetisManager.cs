/*
 * Creates a DialogMetis from a prefab under this object, substituting the master CONGRATS string
 * for a null or empty title. It hands the dialog a close callback that runs the caller's callback
 * and then destroys the dialog's object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// メティスダイアログを作成するマネージャ
/// </summary>
public class DialogMetisManager : SingletonBehaviour<DialogMetisManager>
{
    /// <summary>ダイアログのテンプレートのプレハブ</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private DialogMetis basePrefab;

    void Awake()
    {
    }

    /// <summary>
    /// ダイアログオブジェクトを作成する
    /// </summary>
    /// <param name="_title">ダイアログタイトル</param>
    /// <param name="_message">メッセージテキスト</param>
    public void Create(string _title, string _message, UnityEngine.Events.UnityAction _close, string _buttonLabel = "")
    {
        if (_title == null || _title.Length <= 0)
        {
            // タイトルが入力されていない場合のデフォルトタイトルは「おめでとう」
            _title = Master.StringAccessor.Get("CONGRATS");
        }

        DialogMetis _obj = Instantiate(basePrefab, this.gameObject.transform);
        string _name = basePrefab.name;
        // Renaming to the prefab name drops the "(Clone)" suffix that Instantiate adds.
        _obj.transform.name = _name;
        _obj.name = _name;
        _obj.InitializeDialog(_title, _message,
            () => {
                // The same live-target check as closeEvent, applied to the caller's own callback.
                if (_close != null &&
                    _close.Target != null &&
                    !_close.Target.Equals(null))
                {
                    _close();
                }

                DestroyObject(_obj.gameObject);
            },
            _buttonLabel);
    }
}
