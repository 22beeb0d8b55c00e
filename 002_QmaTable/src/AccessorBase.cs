using QmaTableTypes;

/// <summary>
/// テーブル
/// </summary>
public class AccessorBase : UnityEngine.ScriptableObject
{
	#region method
	/// <summary>
	/// ソート
	/// </summary>
	public virtual void Sort() { }

	/// <summary>
	/// 展開
	/// </summary>
	public virtual void LoadExtension() { }

	/// <summary>
	/// 解放
	/// </summary>
	public virtual void UnloadExtension() { }

	#endregion method
}
