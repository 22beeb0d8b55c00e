/// <summary>
/// Holds one quiz record, cleared at initialization and filled by Parse through its Perse method;
/// Data hands out a new instance built from the stored record.
/// </summary>
public class QuizRecordCache : ResponseCacheBase<QuizRecordCache>
{
    #region メンバー変数
    private QmaQuizRecordInstanceData m_data;
    #endregion
    public QmaQuizRecordInstanceData Data { get { return new QmaQuizRecordInstanceData(m_data); } }

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        m_data = new QmaQuizRecordInstanceData();
        m_data.Clear();
    }

    /// <summary>
    /// レスポンスをパースする
    /// </summary>
    /// <param name="_obj">パーサー</param>
    public override void Parse(object _obj)
    {
        m_data.Perse(_obj);
    }
}
