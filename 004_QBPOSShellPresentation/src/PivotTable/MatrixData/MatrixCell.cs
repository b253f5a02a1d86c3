/*
 * Holds the source objects grouped under one key and the total that CalculateFacts computes from
 * them.
 */
namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    public class MatrixCell
    {
        public double? Value { get; set; }
        internal object[] Objects;
    }
}
