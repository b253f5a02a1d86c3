/*
 * Lists pivot table scroll requests, the named screen areas of a pivot table, and a narrower set
 * of data areas. The scroll enum is internal to this assembly.
 */
namespace QBPOSShell.Presentation.PivotTable
{
    internal enum ScrollRequest
    {
        None,
        OnePlus,
        OneMinus,
        PagePlus,
        PageMinus,
        First,
        Last,
    }

    public enum PivotTableArea
    {
        GrandHeader,
        GrandTotal,
        TotalsHeaderX,
        TotalsHeaderY,
        HeaderX,
        HeaderY,
        TotalsX,
        TotalsY,
        Data,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner,
    }

    /// <summary>
    /// Repeats only the three PivotTableArea names for totals and data cells.
    /// </summary>
    public enum PivotTableDataArea
    {
        TotalsX,
        TotalsY,
        Data,
    }
}
