/// <summary>
/// スキルの発動タイプ
/// </summary>
public enum SkillActivationType : int
{
	/// <summary>
	/// Values start at 1, so a default zero matches no member.
	/// </summary>
	Activation = 1,
	Unuse = 2,
	NoActivation = 3,
}
