/*
 * Dimension for missing values: CompareValue returns 0 only when the value is null and 1
 * otherwise; it has no lower boundary, LowerIncluded is false, and its type is Null.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    internal class DimensionNull : IDimension
    {
        public int CompareValue(object value)
        {
            if (value == null)
                return 0;

            return 1;
        }

        public IComparable LowerBoundary
        {
            get
            {
                return null;
            }
        }

        public bool LowerIncluded
        {
            get
            {
                return false;
            }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.Null; }
        }
    }
}
