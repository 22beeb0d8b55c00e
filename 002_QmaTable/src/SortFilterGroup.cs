/*
 * A ToggleGroup that gathers its child SortFilterToggles and decides how each tap is applied. In
 * single-choice mode the toggles join this group, so Unity keeps exactly one on. In multi-choice
 * mode they are only registered, and OnToggleTapCallback applies its own rules. Selections can be
 * read back as hierarchy indices or mapped to enum values, and saved and restored as a set of
 * toggle references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SortFilterGroup : ToggleGroup
{
    /// <summary>
    /// Set in the inspector; chooses between the two tap-handling rules below.
    /// </summary>
    [SerializeField] private bool _enableMultiChoice;

    private List<SortFilterToggle> _sortFilterToggles = new List<SortFilterToggle>();
    /// <summary>
    /// Toggles that were on at the last SaveChoiceToggles call, kept as references.
    /// </summary>
    private List<SortFilterToggle> _choicedToggles = new List<SortFilterToggle>();

    /// <summary>
    /// トグルリストの参照渡し
    /// </summary>
    public List<SortFilterToggle> sortFilterToggles
    {
        get { return _sortFilterToggles; }
    }

    /// <summary>
    /// Start
    /// </summary>
    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Initialize()
    {
        SortFilterToggle[] _toggles = GetComponentsInChildren<SortFilterToggle>();

        // Clearing first keeps one entry per child even when Initialize runs again from
        // SortFilterManager.
        _sortFilterToggles.Clear();
        foreach (SortFilterToggle _toggle in _toggles)
        {
            base.RegisterToggle(_toggle);
            _sortFilterToggles.Add(_toggle);

            _toggle.callback = OnToggleTapCallback;

            if (false == _enableMultiChoice)
            {
                // 複数選択可能でない場合は既にあるグループを再利用する
                _toggle.group = this;
            }
        }

        // Every group starts with only its first child toggle on.
        base.SetAllTogglesOff();
        if (0 < _toggles.Length) _toggles[0].isOn = true;
    }

    /// <summary>
    /// トグルがタップされた時のコールバック
    /// </summary>
    /// <param name="toggle">対象となったトグル</param>
    /// <param name="eventData">イベントデータ</param>
    private void OnToggleTapCallback(SortFilterToggle toggle, PointerEventData eventData)
    {
        // グループ切り替えの場合は呼び出しのみ行う
        if (false == _enableMultiChoice)
        {
            toggle.OnPointerClickBase(eventData);
        }
        else
        {
            //　選択解除は常に可
            if (base.allowSwitchOff)
            {
                toggle.OnPointerClickBase(eventData);
            }
            else if (1 >= ActiveTogglesCount())
            {
                // 最後のトグル＆別のトグルをタップした場合は何もしない
                // 現在掲示されているトグルをチェック
                foreach (Toggle _toggle in base.ActiveToggles())
                {

                    // 自分自身以外
                    if (_toggle != toggle)
                    {
                        // Reached only when at most one toggle is on. Tapping another toggle turns
                        // it on as well, while tapping the one toggle that is on is ignored, so at
                        // least one stays selected. With no toggle on, the loop does nothing.
                        toggle.OnPointerClickBase(eventData);
                    }
                }
            }
            else
            {
                // 現在表示されているトグルを表示していなければ表示を許容
                toggle.OnPointerClickBase(eventData);
            }
        }
    }

    /// <summary>
    /// 現在表示されているトグルの数
    /// </summary>
    private uint ActiveTogglesCount()
    {
        uint _count = 0;

        // 現在掲示されているトグルをチェック
        foreach (Toggle _toggle in base.ActiveToggles())
        {
            // ActiveToggles yields the registered toggles that are on.
            _count++;
        }

        return _count;
    }

    /// <summary>
    /// 選択中のトグルのindexを配列で返す
    /// </summary>
    /// <returns>
    /// 選択済みトグルのindexを格納した配列が返ってきます
    /// </returns>
    public int[] ActiveTogglesIndex()
    {
        List<int> _indices = new List<int>();

        // 現在掲示されているトグルをチェック
        for (int i = 0; i < _sortFilterToggles.Count; i++)
        {
            // トグルがONになっていればそのトグルが選択済みであると判定
            if (true == _sortFilterToggles[i].isOn)
            {
                // Indices follow the hierarchy order returned by GetComponentsInChildren.
                _indices.Add(i);
            }
        }

        return _indices.ToArray();
    }

    /// <summary>
    /// 選択中のトグルのindexをenumで渡す
    /// </summary>
    /// <remarks>
    /// トグルに割り当てた順番に注意してください
    /// </remarks>
    /// <returns>
    /// 選択済みトグルに指定したindexが返ってきます
    /// </returns>
    public T[] ActiveTogglesEnum<T>() where T : struct
    {
        List<T> _listIndex = new List<T>();

        // 指定したenumに合わせたindexを抜き出し
        Array _arrayValues = Enum.GetValues(typeof(T));

        // Enum.GetValues orders values by number, so toggle i maps to the i-th smallest value.
        // Example: with Ascend = 4 and Descend = 8, toggle 1 yields Descend. A toggle index past
        // the enum's value count throws.
        for (int i = 0; i < _sortFilterToggles.Count; i++)
        {
            // トグルがONになっているか判定
            if (true == _sortFilterToggles[i].isOn)
            {
                // 指定した列挙型に合わせた値を格納
                _listIndex.Add((T)_arrayValues.GetValue(i));
            }
        }

        return _listIndex.ToArray();
    }

    /// <summary>
    /// 状態を保存
    /// </summary>
    public void SaveChoiceToggles()
    {
        _choicedToggles.Clear();
        for (int i = 0; i < _sortFilterToggles.Count; i++)
        {
            // トグルがONになっているか判定
            if (true == _sortFilterToggles[i].isOn)
            {
                _choicedToggles.Add(_sortFilterToggles[i]);
            }
        }
    }

    /// <summary>
    /// 状態の反映
    /// </summary>
    public void ReflectSavedChoiceToggles()
    {
        // An empty saved list leaves every toggle off.
        base.SetAllTogglesOff();

        for (int i = 0; i < _choicedToggles.Count; i++)
        {
            _choicedToggles[i].isOn = true;
        }
    }
}
