using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    /// <summary>
    /// None and Null are separate values, so an absent dimension and a null dimension are told
    /// apart.
    /// </summary>
    public enum DimensionType
    {
        None,
        Null,
        Other,
        Single,
        Range,
        OpenRange,
    }

    public interface IDimension
    {
        /// <summary>
        /// Returns an ordering result comparing the given value with this dimension.
        /// </summary>
        int CompareValue(object value);
        IComparable LowerBoundary { get; }
        bool LowerIncluded { get; }
        DimensionType DimensionType { get; }
    }
}
