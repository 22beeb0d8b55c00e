/*
 * Creates quantity-selection dialogs from a DialogNumberPrefab under this object, either from a
 * user's item instance or from item master data. Each id overload looks the item up (the response
 * cache or the item master) and passes the result to the matching overload. That overload rejects
 * missing data, clones and renames the prefab, and leaves the rest to the prefab's initializer
 * with the count values and callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 数量選択が可能なダイアログを作成するマネージャ
/// </summary>
public class DialogNumber : SingletonBehaviour<DialogNumber>
{
    /// <summary>プレハブ</summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private DialogNumberPrefab prefab;

    private void Awake()
    {
    }

    /// <summary>
    /// ユーザーアイテムのインスタンス情報を元に、ダイアログを表示する
    /// </summary>
    /// <param name="_itemId">アイテムマスターのID</param>
    /// <param name="_defaultCnt">初期表示数</param>
    public void CreateFromInstance(
        uint _itemId,
        uint _defaultCnt,
        DialogNumberPrefab.CloseCallback _endCallback)
    {
        // The cache result is passed on unchecked; a null result makes the next overload return
        // without a dialog.
        CreateFromInstance(ResponseCacheBase<ItemCache>.Instance.Find(_itemId), _defaultCnt, _endCallback);
    }

    /// <summary>
    /// ユーザーアイテムのインスタンス情報を元に、ダイアログを表示する
    /// </summary>
    /// <param name="_qmaItemInstanceData">アイテムのインスタンス情報</param>
    /// <param name="_defaultCnt">初期表示数</param>
    public void CreateFromInstance(
        QmaItemInstanceData _qmaItemInstanceData, 
        uint _defaultCnt,
        DialogNumberPrefab.CloseCallback _endCallback)
    {
        // With no instance data, no dialog is created and _endCallback is never called.
        if (_qmaItemInstanceData == null)
        {
            return;
        }

        DialogNumberPrefab dlg = Instantiate(prefab, this.gameObject.transform);
        GameObject obj = dlg.gameObject;
        string _name = prefab.name;
        // Renamed to the prefab name so the clone carries no "(Clone)" suffix.
        dlg.gameObject.transform.name = _name;
        obj.name = _name;

        // Default count and callback go to the prefab unchanged; this class does not check them.
        dlg.InitializeFromInstance(_qmaItemInstanceData, _defaultCnt, _endCallback);
    }

    /// <summary>
    /// アイテムのマスターデータを元に、ダイアログを表示する
    /// </summary>
    /// <param name="_itemId">アイテムマスターのID</param>
    /// <param name="_defaultCnt">初期表示数</param>
    /// <param name="_min">最小数</param>
    /// <param name="_max">最大数</param>
    public void CreateFromDetail(
        uint _itemId,
        uint _defaultCnt,
        uint _min,
        uint _max,
        DialogNumberPrefab.CloseCallback _endCallback)
    {
        // Looks the item up in the item master and delegates, passing the count range through.
        CreateFromDetail(Master.ItemAccessor.Find(_itemId), _defaultCnt, _min, _max, _endCallback);
    }

    /// <summary>
    /// アイテムのマスターデータを元に、ダイアログを表示する
    /// </summary>
    /// <param name="_itemDetail">アイテムマスターのデータ情報</param>
    /// <param name="_defaultCnt">初期表示数</param>
    /// <param name="_min">最小数</param>
    /// <param name="_max">最大数</param>
    public void CreateFromDetail(
        QmaTableTypes.ItemDetail _itemDetail,
        uint _defaultCnt,
        uint _min,
        uint _max,
        DialogNumberPrefab.CloseCallback _endCallback)
    {
        // An id of zero or less is rejected the same way: nothing is shown and the callback is not
        // called.
        if (_itemDetail.item_id <= 0)
        {
            return;
        }

        DialogNumberPrefab dlg = Instantiate(prefab, this.gameObject.transform);
        GameObject obj = dlg.gameObject;
        string _name = prefab.name;
        dlg.gameObject.transform.name = _name;
        obj.name = _name;

        // The default count, _min, _max and the callback are all handed to the prefab as given.
        dlg.InitializeFromDetail(_itemDetail, _defaultCnt, _min, _max, _endCallback);
    }
}
