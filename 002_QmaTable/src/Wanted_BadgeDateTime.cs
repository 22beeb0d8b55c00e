/*
 * Keeps the last update time of the daily, weekly and special missions. Awake reads them from
 * QmaSettingFile through three fixed keys, and SaveDateTime writes one back as a string and saves
 * the file. A key with no stored value leaves its field at DateTime.MinValue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Wanted_BadgeDateTime : MonoBehaviour
{
	#region 定数
    /// <summary>
    /// The same keys are used for reading in Awake and for writing in SaveDateTime.
    /// </summary>
    public const string SaveDataKey_Dairy_ = "SpecialMissionTimeStamp_Dairy";
    public const string SaveDataKey_Weekly_ = "SpecialMissionTimeStamp_Weekly";
    public const string SaveDataKey_Special_ = "SpecialMissionTimeStamp_Special";

    //デイリー挑戦状更新日
    public DateTime SaveDateTime_Dairy_ = System.DateTime.MinValue;
    //ウィークリー挑戦状更新日
    public DateTime SaveDateTime_Weekly_ = System.DateTime.MinValue;
    //スペシャル挑戦状更新日
    public DateTime SaveDateTime_Special_ = System.DateTime.MinValue;
	#endregion

    /// <summary>
    /// 日時の更新
    /// </summary> 
    public void SaveDateTime(QmaEnums.SpecialMissionPeriod period,System.DateTime dt)
    {
        switch (period)
        {
            // First shares the daily slot, so a First update overwrites the daily timestamp.
            case QmaEnums.SpecialMissionPeriod.Daily:
            case QmaEnums.SpecialMissionPeriod.First:
                SaveDateTime_Dairy_ = dt;
                // Default DateTime.ToString keeps whole seconds only, so the value Awake reads
                // back loses any fraction of a second.
                QmaSettingFile.GetInstance().SetSaveData(SaveDataKey_Dairy_, SaveDateTime_Dairy_.ToString());
                break;
            case QmaEnums.SpecialMissionPeriod.Weekly:
                SaveDateTime_Weekly_ = dt;
                QmaSettingFile.GetInstance().SetSaveData(SaveDataKey_Weekly_, SaveDateTime_Weekly_.ToString());
                break;
            case QmaEnums.SpecialMissionPeriod.Special:
                SaveDateTime_Special_ = dt;
                QmaSettingFile.GetInstance().SetSaveData(SaveDataKey_Special_, SaveDateTime_Special_.ToString());
                break;
            default:
                break;
        }
        // Save runs on every call, even for a period that matched no case.
        QmaSettingFile.GetInstance().Save();
    }

    #region MonoBehaviourイベント実装

    /// <summary>
    /// 初期化時に保存済みの日時を読み込みます
    /// </summary>
	void Awake()
	{
        object arg = QmaSettingFile.GetInstance().GetSaveData(SaveDataKey_Dairy_);
        if (arg != null)
        {
            // DateTime.Parse reads the text in the current culture, as ToString wrote it; a stored
            // string that does not parse throws FormatException.
            SaveDateTime_Dairy_ = DateTime.Parse(arg.ToString());
        }
        arg = QmaSettingFile.GetInstance().GetSaveData(SaveDataKey_Weekly_);
        if (arg != null)
        {
            SaveDateTime_Weekly_ = DateTime.Parse(arg.ToString());
        }
        arg = QmaSettingFile.GetInstance().GetSaveData(SaveDataKey_Special_);
        if (arg != null)
        {
            SaveDateTime_Special_ = DateTime.Parse(arg.ToString());
        }
    }
	#endregion
}
