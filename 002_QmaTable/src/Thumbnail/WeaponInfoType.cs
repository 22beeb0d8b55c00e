/*
 * Numeric values differ from InfoType: Skill is 5 here but 10 there.
 */
namespace Thumbnail
{
    //----< 武器アイコンの情報表示タイプ >----
    public enum WeaponInfoType
    {
        None,
        Power,
        StatusAll,
        StatusHp,
        StatusAtk,
        Skill,
        Magic
    }
}
