/*
 * Dimension whose CompareValue returns 1 for every value, so no value ever compares as 0; it has
 * no lower boundary, LowerIncluded is false, and its type is None.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    internal class DimensionNone : IDimension
    {
        public int CompareValue(object value)
        {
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
            get { return DimensionType.None; }
        }
    }
}
