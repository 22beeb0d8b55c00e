/*
 * Collects login bonus entries parsed from a response list and answers lookups by LoginBonusID and
 * by entry count. Parse only appends, so calling it twice with the same response leaves each bonus
 * in the list twice and doubles LoginBonusCount.
 */
using System.Collections.Generic;

public class LoginBonusListTypeCache : ResponseCacheBase<LoginBonusListTypeCache>
{
    #region プロパティ
    private List<QmaLoginBonusListInstanceData> list;
    public List<QmaLoginBonusListInstanceData> List { get { return new List<QmaLoginBonusListInstanceData>(list); } }
    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        list = new List<QmaLoginBonusListInstanceData>();
    }

    /// <summary>
    /// レスポンスをパースする
    /// </summary>
    /// <param name="_obj">パーサー</param>
    public override void Parse(object _obj)
    {
        List<object> ForceList = _obj as List<object>;
        for (int i = 0; i < ForceList.Count; i++)
        {
            Dictionary<string, object> dic = ForceList[i] as Dictionary<string, object>;
            // Stops at the first element that is not a dictionary, keeping the entries added
            // before it.
            if (dic == null) return;
            QmaLoginBonusListInstanceData p = new QmaLoginBonusListInstanceData();
            p.Parse(dic);
            list.Add(p);
        }
    }

    #region メソッド
    /// <summary>
    /// 取得
    /// </summary>
    /// <param name="_loginBonusId">取得したいログインボーナスのID</param>
    public QmaLoginBonusListInstanceData Find(uint _loginBonusId)
    {
        QmaLoginBonusListInstanceData result = null;
        // Linear scan; the first entry with the id is returned, or null if none has it.
        for (int i = 0; i < list.Count; i++)
        {
            QmaLoginBonusListInstanceData data = list[i];
            if (data.LoginBonusID != _loginBonusId) continue;
            result = data;
            break;
        }
        return result;
    }

    /// <summary>
    /// 保持しているログインボーナスの数を取得
    /// </summary>
    public int LoginBonusCount()
    {
        // Counts every parsed entry, duplicates included.
        int result = 0;
        result = list.Count;
        return result;
    }
    #endregion
}
