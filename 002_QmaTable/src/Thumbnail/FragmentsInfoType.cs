/*
 * Lists fragment icon display types: there is no HP entry, but there are StatusMnd and Skill.
 */
namespace Thumbnail
{
    //----< 欠片アイコンの情報表示タイプ >----
    public enum FragmentsInfoType
    {
        None,
        Power,
        StatusAll,
        StatusAtk,
        StatusDef,
        StatusTec,
        StatusMnd,
        Skill
    }
}
