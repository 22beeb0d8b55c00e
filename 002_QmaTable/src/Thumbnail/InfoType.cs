/*
 * The first ten members match CharaInfoType in order and value, followed by Skill and Magic.
 */
namespace Thumbnail
{
    public enum InfoType
    {
        None,
        Power,
        StatusAll,
        StatusHP,
        StatusATK,
        StatusDEF,
        StatusTEC,
        WeaponEquippable,
        SpellBook,
        CharaType,
        Skill,
        Magic
    }
}
