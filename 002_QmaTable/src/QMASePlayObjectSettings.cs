/*
 * Asset mapping sound-effect group names to playback labels. It is loaded lazily from Resources
 * under FileName and cached in a static field for all callers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Seの設定
/// </summary>
[CreateAssetMenu]
public class QMASePlayObjectSettings : ScriptableObject
{
    [Serializable]
    public class SeSet
    {
        public string group = string.Empty;
        public string label = string.Empty;
        public string comments = string.Empty;
    }

    [SerializeField]
    private List<SeSet> m_seSetList = new List<SeSet>();

    public const string FilePath = "Assets/Resources/SeSettings.asset";
    public const string FileName = "SeSettings";
    private static QMASePlayObjectSettings s_default = null;
    public static QMASePlayObjectSettings Instance
    {
        get
        {
            // Loads at most once while it succeeds. If the asset is missing, Resources.Load yields
            // null and the next access tries again.
            s_default = s_default ?? Resources.Load<QMASePlayObjectSettings>(FileName);
            return s_default;
        }
    }

    /// <summary>
    /// Seグループ名一覧を取得
    /// </summary>
    public List<string> GetGroupNames()
    {
        return m_seSetList.ConvertAll(data => data.group);
    }

    /// <summary>
    /// グループ名からラベルを取得
    /// </summary>
    public string GetLabel(string groupName)
    {
        // With duplicate group names, the first entry wins. An unknown group returns an empty
        // string rather than null.
        var index = m_seSetList.FindIndex(_set => _set.group == groupName);
        if (index < 0)
        {
            return string.Empty;
        }

        return m_seSetList[index].label;
    }
}
