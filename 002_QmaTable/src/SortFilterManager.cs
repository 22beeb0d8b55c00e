/*
 * Collects the SortFilterGroups under it in hierarchy order, so a group index here is that group's
 * position among them. It forwards selection queries and save/restore calls to the groups.
 * Initialize saves right after initializing the groups, so the first restore gives each group its
 * default of the first toggle.
 */
using System.Collections.Generic;
using UnityEngine;

public class SortFilterManager : MonoBehaviour
{
    private List<SortFilterGroup> _sortFilterGroups = new List<SortFilterGroup>();

    /// <summary>
    /// グループリストの参照渡し
    /// </summary>
    public  List<SortFilterGroup> sortFilterGroups
    {
        get { return _sortFilterGroups; }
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
        _sortFilterGroups.Clear();

        foreach (SortFilterGroup _group in GetComponentsInChildren<SortFilterGroup>())
        {
            _group.Initialize();
            _sortFilterGroups.Add(_group);
        }

        SaveChoiceToggles();
    }

    /// <summary>
    /// 選択済みのトグルグループのindexを返す
    /// </summary>
    public int[] GetSelectTogglesIndex( int groupIndex )
    {
        return _sortFilterGroups[groupIndex].ActiveTogglesIndex();
    }

    /// <summary>
    /// 選択済みのトグルグループをenumで返す
    /// </summary>
    public T[] GetSelectToggles<T> ( int groupIndex ) where T : struct
    {
        return _sortFilterGroups[groupIndex].ActiveTogglesEnum<T>();
    }

    public T GetSelectToggle<T>(int groupIndex) where T : struct
    {
        T[] values = this.GetSelectToggles<T>(groupIndex);
        // Returns only the first selected value. If no toggle in the group is on, the array is
        // empty and indexing it throws.
        return values[0];
    }

    public void SaveChoiceToggles()
    {
        for (int i = 0; i < this._sortFilterGroups.Count; i++)
        {
            this._sortFilterGroups[i].SaveChoiceToggles();
        }
    }

    public void ReflectSavedChoiceToggles()
    {
        for (int i = 0; i < this._sortFilterGroups.Count; i++)
        {
            this._sortFilterGroups[i].ReflectSavedChoiceToggles();
        }
    }
}
