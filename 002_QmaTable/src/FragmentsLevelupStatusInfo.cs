/// <summary>
/// レベルアップ時の上昇ステータス
/// </summary>
public class FragmentsLevelupStatusInfo
{
	public uint Hp;
	public uint Atk;
	public uint Def;
	public uint Tec;
}

/// <summary>
/// 1レベルあたりの上昇ステータス(float値を保持する用)
/// </summary>
public class FragmentsLevelupStatusInfoFloat
{
	public float Atk;
	public float Def;
}
