/*
 * Declares a dimension that compares values against a comparable lower boundary, inclusive or not.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    public interface IDimension
    {
        int CompareValue(object value);
        IComparable LowerBoundary { get; }
        bool LowerIncluded { get; }
        DimensionType DimensionType { get; }
    }
}
