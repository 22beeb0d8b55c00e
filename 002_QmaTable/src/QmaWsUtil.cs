/// <summary>
/// Wraps one condition key and its reference value in a new QmaHashtable.
/// </summary>
class QmaWsUtil
{
  public static QmaHashtable MakeIfCondition( string condition, object refvalue )
  {
    QmaHashtable list = new QmaHashtable();
    list.AddHashValue( condition, refvalue );

    return list;
  }
}
