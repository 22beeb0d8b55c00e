/// <summary>
/// States a charge skill update can report: no change, charging, or removal.
/// </summary>
public enum CHARGE_SKILL_UPDATE_STATE
{
	None,
	Charge,
	Remove,
}
