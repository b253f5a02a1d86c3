/*
 * Catch-all dimension: CompareValue returns 0 for every value, null included, so it compares equal
 * to anything; there is no lower boundary, LowerIncluded is false, and its type is Other.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    internal class DimensionOther : IDimension
    {
        public int CompareValue(object value)
        {
            return 0;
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
            get { return DimensionType.Other; }
        }
    }
}
