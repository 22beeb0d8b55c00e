/*
 * Displays one row of the gem purchase history. Every property is write-only: each setter formats
 * its value into a localized string fetched by key through StringAccessor and writes it to its
 * label, so the row keeps no state of its own.
 */
using System;
using static Master;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 履歴1件分
/// </summary>
public class ShopGemHistoryItem : MonoBehaviour
{
    /// <summary>
    /// 日付
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI day;

    /// <summary>
    /// 追加数
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI add;

    /// <summary>
    /// 残高
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI rest;

    /// <summary>
    /// 有料・無料
    /// </summary>
    [SerializeField]
    [ObjNullChecker.NotNull]
    private TMPro.TextMeshProUGUI kind;

    /// <summary>
    /// 日付
    /// </summary>
    public DateTime Day
    {
        set
        {
            // The timestamp is inserted as year/month/day followed by hour:minute:second.
            day.text = StringAccessor.GetFormat("STONE_HISTORY_GAIN", value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 追加数
    /// </summary>
    public uint Add
    {
        set
        {
            add.text = StringAccessor.GetFormat("STONE_HISTORY_ADD", value);
        }
    }

    /// <summary>
    /// 残高
    /// </summary>
    public uint Rest
    {
        set
        {
            rest.text = StringAccessor.GetFormat("STONE_HISTORY_REST", value);
        }
    }

    /// <summary>
    /// 有料・無料
    /// </summary>
    public bool IsFree
    {
        set
        {
            // true fills in the free label 無料, false the paid label 有料.
            kind.text = StringAccessor.GetFormat("STONE_HISTORY_KIND", value ? "無料" : "有料");
        }
    }

}
