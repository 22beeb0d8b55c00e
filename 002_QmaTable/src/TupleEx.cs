/// <summary>
/// 3つ組
/// </summary>
public class TupleEx<T1, T2, T3>
{
	public T1 flag;
	public T2 attribute;
	public T3 detailId;

	/// <summary>
	/// Stores the three arguments unchanged in public, writable fields.
	/// </summary>
	public TupleEx(T1 _flag, T2 _attribute, T3 _detailId)
	{
		flag = _flag;
		attribute = _attribute;
		detailId = _detailId;
	}
}
