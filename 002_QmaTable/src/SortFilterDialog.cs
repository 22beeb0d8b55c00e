/*
 * Popup where the player picks a category, a sort key and a sort order, each from one toggle group
 * of SortFilterManager (groups 0, 1 and 2). The key and order selections are combined into a
 * SortFlag and mapped to the request's SortType. Deciding reports the choice to the callback only
 * when it differs from the last decided one, remembers it, and saves the toggle states. Cancelling
 * only hides the popup, and PopIn restores the saved states, so undecided changes are dropped.
 * CheckEnableDecideButton makes the decide button pressable only while the selection differs from
 * the last decided one.
 */
using GameRequest;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ダイアログ
/// </summary>
public class SortFilterDialog : MonoBehaviour
{
    /// <summary>
    /// Receives the newly decided category and sort type.
    /// </summary>
    public delegate void OnTappedDicideCallback(
        GameRequest.Present.SortCategory category
        , GameRequest.Present.SortType sortType
    );

    /// <summary> 並び替え＆絞り込みマネージャー</summary>
    [SerializeField] private SortFilterManager _sortFilterManager;

    /// <summary> キャンセルボタン</summary>
    [SerializeField] private Button _cancelButton;

    /// <summary> 決定ボタン</summary>
    [SerializeField] private Button _decideButton;

    /// <summary> ポップアップのアニメーター</summary>
    [SerializeField] private Animator _popAnimator;

    /// <summary> 決定ボタンのコールバック</summary>
    private OnTappedDicideCallback _callback;
    /// <summary> 更新前のカテゴリ</summary>
    private GameRequest.Present.SortCategory _oldSortCategory;
    /// <summary> 更新前の並び順</summary>
    private GameRequest.Present.SortType _oldSortType;

    /// <summary>
    /// 決定ボタンのコールバックを設定
    /// </summary>
    public OnTappedDicideCallback callback
    {
        set
        {
            _callback = value;
        }
    }

    /// <summary>
    /// ソートマネージャーの参照取得
    /// </summary>
    public SortFilterManager sortFilterManager
    {
        get { return _sortFilterManager; }
    }

    /// <summary>
    /// ソートフィルタのフラグ
    /// </summary>
    [System.Flags]
    enum SortType
    {
        /// <summary> 入手</summary>
        Obtain = 1 << 0,

        /// <summary> 期限</summary>
        Limit = 1 << 1,
    }

    /// <summary>
    /// ソートフィルタのフラグ
    /// </summary>
    [System.Flags]
    enum SortOrder
    {
        /// <summary> 昇順</summary>
        Ascend = 1 << 2,

        /// <summary> 降順</summary>
        Descend = 1 << 3,
    }

    /// <summary>
    /// ソートフィルタのフラグ
    /// </summary>
    [System.Flags]
    enum SortFlag
    {
        /// <summary> 入手</summary>
        Obtain = 1 << 0,

        /// <summary> 期限</summary>
        Limit = 1 << 1,

        /// <summary> 昇順</summary>
        Ascend = 1 << 2,

        /// <summary> 降順</summary>
        Descend = 1 << 3,

        /// <summary> 入手昇順</summary>
        Obtain_Ascend = Obtain | Ascend,

        /// <summary> 入手降順</summary>
        Obtain_Descend = Obtain | Descend,

        /// <summary> 期限昇順</summary>
        Limit_Ascend = Limit | Ascend,

        /// <summary> 期限降順</summary>
        Limit_Descend = Limit | Descend,
    }

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start()
    {
        _cancelButton.onClick.AddListener(OnTapCancel);
        _decideButton.onClick.AddListener(OnTapDicide);
    }

    /// <summary>
    /// 決定ボタンタップ
    /// </summary>
    private void OnTapDicide()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        GameRequest.Present.SortCategory _category = GameRequest.Present.SortCategory.All;
        GameRequest.Present.SortType _sortType = GameRequest.Present.SortType.Obtain_Ascend;

        GetSelectStatus(out _category, out _sortType);

        // With no callback set, the choice is still remembered and saved below.
        if (null != _callback)
        {
            // 更新状態チェック
            if (_oldSortCategory != _category || _oldSortType != _sortType)
            {
                _callback(_category, _sortType);
            }
        }

        // 更新後の状態更新
        _oldSortCategory = _category;
        _oldSortType = _sortType;

        // The saved states are what PopIn later restores; cancel does not save.
        _sortFilterManager.SaveChoiceToggles();

        gameObject.SetActive(false);

        // Clears the in trigger so that a trigger left unconsumed does not fire on a later
        // activation.
        _popAnimator.ResetTrigger("in");
    }

    /// <summary>
    /// フィルタ・並び順状態を参照で返す
    /// </summary>
    /// <param name="category">カテゴリ</param>
    /// <param name="sortType">ソートの並び順</param>
    private void GetSelectStatus(out GameRequest.Present.SortCategory category, out GameRequest.Present.SortType sortType)
    {
        // 選択中のトグル番号を取得
        category = _sortFilterManager.GetSelectToggle<GameRequest.Present.SortCategory>(0);

        {
            // Group 1 holds the sort key and group 2 the order. Each call yields the enum value
            // that matches the index of the first selected toggle in that group.
            SortType _sortType = this._sortFilterManager.GetSelectToggle<SortType>(1);
            SortOrder _sortOrder = this._sortFilterManager.GetSelectToggle<SortOrder>(2);

            // The key bits (1, 2) and the order bits (4, 8) do not overlap, so OR gives one
            // distinct flag per pair. Example: Limit (2) | Descend (8) = 10 = Limit_Descend.
            SortFlag _sortFlag = (SortFlag)((int)_sortType | (int)_sortOrder);

            Dictionary<SortFlag, GameRequest.Present.SortType> _table = this.GetSortTypeTable();

            // A value outside the four table entries throws KeyNotFoundException.
            sortType = _table[_sortFlag];
        }
    }

    /// <summary>
    /// フィルタと応答の並び方を整理して格納
    /// </summary>
    private Dictionary<SortFlag, GameRequest.Present.SortType> GetSortTypeTable()
    {
        // The table is rebuilt on every call.
        Dictionary<SortFlag, GameRequest.Present.SortType> _table = new Dictionary<SortFlag, GameRequest.Present.SortType>();
        _table.Add(SortFlag.Obtain_Ascend, GameRequest.Present.SortType.Obtain_Ascend);
        _table.Add(SortFlag.Obtain_Descend, GameRequest.Present.SortType.Obtain_Descend);
        _table.Add(SortFlag.Limit_Ascend, GameRequest.Present.SortType.Limit_Ascend);
        _table.Add(SortFlag.Limit_Descend, GameRequest.Present.SortType.Limit_Descend);

        return _table;
    }

    /// <summary>
    /// キャンセルボタンのタップ
    /// </summary>
    private void OnTapCancel()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        // Toggle states are not saved here, so the next PopIn puts back the last decided ones.
        gameObject.SetActive(false);

        _popAnimator.ResetTrigger("in");
    }

    /// <summary>
    /// ポップイン
    /// </summary>
    public void PopIn()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        gameObject.SetActive(true);

        // Discards toggle changes made since the last decide and shows the last saved selection.
        this._sortFilterManager.ReflectSavedChoiceToggles();

        _popAnimator.SetTrigger("in");
    }

    /// <summary>
    /// トグルの状態が変化する状態か判定
    /// </summary>
    public void CheckEnableDecideButton()
    {
        GameRequest.Present.SortCategory _category = GameRequest.Present.SortCategory.All;
        GameRequest.Present.SortType _sortType = GameRequest.Present.SortType.Obtain_Ascend;

        GetSelectStatus(out _category, out _sortType);

        // 変更前と後で判定
        if (_category != _oldSortCategory || _sortType != _oldSortType)
        {
            _decideButton.interactable = true;
        }
        else
        {
            _decideButton.interactable = false;
        }
    }
}
