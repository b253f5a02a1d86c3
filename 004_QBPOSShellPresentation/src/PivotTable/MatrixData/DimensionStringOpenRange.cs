/*
 * String dimension bounded on one side only by _boundary, above when _upperBoundary is set and
 * below otherwise, with the boundary itself inside or outside the range according to
 * _includeBoundary. CompareValue compares case-insensitively in the current UI culture and returns
 * 0 for a value inside the range, a nonzero result for one outside, and 1 for null.
 */
using System;
using System.Globalization;

namespace QBPOSShell.Presentation.PivotTable.MatrixData
{
    internal class DimensionStringOpenRange : IDimension
    {
        private string _boundary;
        private bool _upperBoundary;
        private bool _includeBoundary;

        internal DimensionStringOpenRange(string boundary, bool upperBoundary, bool incBoundary)
        {
            _boundary = boundary;
            _upperBoundary = upperBoundary;
            _includeBoundary = incBoundary;
        }

        public int CompareValue(object value)
        {
            if (value == null)
                return 1;

            string val = value.GetType() == typeof(String) ? (String)value : value.ToString();
            int diff = String.Compare(_boundary, val, true, CultureInfo.CurrentUICulture);

            // Example with upper boundary "M": "Z" returns the negative diff, "A" falls through to
            // 0, and "m" returns 0 when the boundary is included and -1 otherwise.
            if (_upperBoundary)
            {
                if (diff < 0)
                    return diff;

                if (diff == 0)
                {
                    if (!_includeBoundary)
                        return -1;

                    return 0;
                }
            }
            else
            {
                // Lower-bound case mirrors the upper one: a value below the boundary returns the
                // positive diff, and a value above it falls through to 0.
                if (diff > 0)
                    return diff;

                if (diff == 0)
                {
                    if (!_includeBoundary)
                        return 1;

                    return 0;
                }
            }

            return 0;
        }


        /// <summary>
        /// Only a lower-bounded range exposes its boundary, upper-cased in the current UI culture;
        /// an upper-bounded range returns null.
        /// </summary>
        public IComparable LowerBoundary
        {
            get
            {
                if (!_upperBoundary)
                    return _boundary.ToUpper(CultureInfo.CurrentUICulture);

                return null;
            }
        }

        /// <summary>
        /// True for any upper-bounded range, and for a lower-bounded one only when the boundary is
        /// included.
        /// </summary>
        public bool LowerIncluded
        {
            get
            {
                return (_upperBoundary || _includeBoundary);
            }
        }

        public DimensionType DimensionType
        {
            get { return DimensionType.OpenRange; }
        }
    }
}
