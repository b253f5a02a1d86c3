namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum RowType
    {
        /// <summary>
        /// None marks no row kind; Data, Subtotal and Total follow as 1, 2, 3.
        /// </summary>
        None = 0,

        // DATA - Report data rows
        Data,

        // SUBTOTAL - Report subtotal rows
        Subtotal,

        // TOTAL - Report Grand Total row
        Total,

        // The names the shell's report runner uses.
        Detail = Data,
        Grandtotal = Total,
        Other = None
    }
}
