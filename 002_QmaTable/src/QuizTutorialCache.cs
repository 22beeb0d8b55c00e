/*
 * Holds the quiz tutorial entries from a response list and reports whether a given quiz type's
 * tutorial is recorded. Each valid response replaces the whole list, and IsClear counts a type as
 * cleared when any entry carries it.
 */
using System.Collections;
using System.Collections.Generic;
using QmaEnums;

public class QuizTutorialCache : ResponseCacheBase<QuizTutorialCache>
{
    #region プロパティ
    private List<QmaQuizTutorialInstanceData> list;
    public List<QmaQuizTutorialInstanceData> List { get { return new List<QmaQuizTutorialInstanceData>(list); } }
    #endregion

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        list = new List<QmaQuizTutorialInstanceData>();
    }

    /// <summary>
    /// レスポンスをパースする
    /// </summary>
    /// <param name="_obj">パーサー</param>
    public override void Parse(object _obj)
    {

        // A null or non-list response returns early, so the previous entries remain.
        if(_obj == null)
        {
            return;
        }

        IList tutorial_list = _obj as IList;

        if (tutorial_list == null)
        {
            return;
        }

        list.Clear();

        for(int i = 0; i < tutorial_list.Count; i++)
        {
            var data = new QmaQuizTutorialInstanceData();
            data.Parse(tutorial_list[i]);
            list.Add(data);
        }
    }

    /// <summary>
    /// クリア状態を取得する
    /// </summary>
    public bool IsClear(QuizType _QuizeType)
    {
        // Presence alone decides the result; no other field of the entry is checked.
        foreach( var data in list)
        {
            if(data.QuizeType == _QuizeType)
            {
                return true;
            }
        }

        return false;
    }

}
