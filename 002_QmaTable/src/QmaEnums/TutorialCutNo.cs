/*
 * Named tutorial script cut numbers; each member's value is the number in its name, and the
 * numbers are not contiguous.
 */
namespace QmaEnums
{
    /// <summary>
    /// チュートリアルスクリプトのカット番号
    /// </summary>
    public enum TutorialCutNo
    {
        CutNo_601 = 601,
        CutNo_603 = 603,
        CutNo_605 = 605,
        CutNo_607 = 607,
        CutNo_608 = 608,
        CutNo_700 = 700,
        CutNo_702 = 702,
        CutNo_703 = 703,
        CutNo_706 = 706,
        CutNo_707 = 707,
        CutNo_708 = 708,
        CutNo_711 = 711,
        CutNo_714 = 714,
    }
}
