/*
 * Cell coordinate made of two ushort axis indices, ordered by IndexX and then IndexY and equal
 * only when both match; CreateMatrix sorts by this order to group items into cells.
 */
using System;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    public struct MatrixKey : IComparable<MatrixKey>, IEquatable<MatrixKey>
    {
        public ushort IndexX;
        public ushort IndexY;

        public int CompareTo(MatrixKey other)
        {
            int xdiff = IndexX.CompareTo(other.IndexX);

            if (xdiff != 0)
                return xdiff;

            return IndexY.CompareTo(other.IndexY);
        }

        public bool Equals(MatrixKey other)
        {
            return this.IndexX == other.IndexX && this.IndexY == other.IndexY;
        }

    }


}
