/*
 * Lists what a character icon can display; None is value zero and the default.
 */
namespace Thumbnail
{
    //----< キャラアイコンの情報表示タイプ >----
    public enum CharaInfoType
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
    }
}
